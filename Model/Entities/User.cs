/*
 * The application user with a role and a password hash. HashPassword builds a salted PBKDF2 string
 * to store in Password; VerifyPassword reads whichever form Password holds, recomputing with the
 * stored salt and iteration count for the pbkdf2 form and comparing the MD5 hex otherwise.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography;
using System.Text;

namespace Model.Entities
{
    public enum UserType
    {
        SYSTEM,
        ADMINISTRADOR,
        Usuario
    }

    [ComplexType]
    public class PersonalInformation
    {
        public string Email { get; set; }
    }

    public class User
    {
        public int UserId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The password's salted PBKDF2 hash (HashPassword); rows stored before it hold the MD5 in
        /// lowercase hex.
        /// </summary>
        public string Password { get; set; }
        public UserType UserType { get; set; }
        public PersonalInformation PersonalInformation { get; set; } = new PersonalInformation();

        /// <summary>
        /// Used only for new hashes; verification reads the count from the stored string, so
        /// raising this keeps existing hashes valid.
        /// </summary>
        private const int Iteraciones = 100000;

        /// <summary>
        /// "pbkdf2$iterations$salt$hash": PBKDF2 with HMAC-SHA256 and a random salt, in Base64.
        /// </summary>
        public string HashPassword(string password)
        {
            // A fresh 16-byte salt per call, so hashing the same password twice gives different
            // strings.
            byte[] salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            return "pbkdf2$" + Iteraciones + "$" + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(derive(password, salt, Iteraciones));
        }

        /// <summary>
        /// Whether password is the stored one, salted or, for rows stored before, as its MD5.
        /// </summary>
        public bool VerifyPassword(string password)
        {
            string[] parts = (Password ?? "").Split('$');
            // A null Password becomes "", which splits into one part; anything not exactly four
            // parts tagged pbkdf2 goes to the MD5 comparison.
            if (parts.Length != 4 || parts[0] != "pbkdf2")
                return Password == GetPasswordInMD5(password);
            // Malformed Base64 or a non-numeric count throws FormatException here.
            byte[] expected = Convert.FromBase64String(parts[3]);
            byte[] actual = derive(password, Convert.FromBase64String(parts[2]), int.Parse(parts[1]));
            // Different lengths already make diff nonzero; the loop then ORs every byte difference
            // without stopping early.
            int diff = expected.Length ^ actual.Length;
            for (int i = 0; i < Math.Min(expected.Length, actual.Length); i++)
                diff |= expected[i] ^ actual[i];
            return diff == 0;
        }

        private static byte[] derive(string password, byte[] salt, int iterations)
        {
            // Yields 32 bytes, matching the stored hash length from HashPassword.
            using (var pbkdf2 = new Rfc2898DeriveBytes(password ?? "", salt, iterations, HashAlgorithmName.SHA256))
                return pbkdf2.GetBytes(32);
        }

        public string GetPasswordInMD5(string password)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Null hashes as the empty string; the loop below writes each byte as two
                // lowercase hex digits.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(password ?? ""));
                StringBuilder hex = new StringBuilder();
                foreach (byte b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
