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
        /// The MD5 of the password, in lowercase hex.
        /// </summary>
        public string Password { get; set; }
        public UserType UserType { get; set; }
        public PersonalInformation PersonalInformation { get; set; } = new PersonalInformation();

        public string GetPasswordInMD5(string password)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(password ?? ""));
                StringBuilder hex = new StringBuilder();
                foreach (byte b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
