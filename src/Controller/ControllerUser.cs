/*
 * Manages application users through IUserRepository: login by name and password check, uniqueness
 * checks for email and username, creating placeholder users, and resetting a password by emailing
 * a generated one. A successful login starts the session by calling Session.init with the matching
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
namespace ViewDesktop.Controller
{
    public class ControllerUser
    {
        IUserRepository repository;

        public ControllerUser(IUserRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Users whose UserType is SYSTEM are left out of this listing.
        /// </summary>
        public IEnumerable<User> getUserExceptSystem()
        {
            return this.repository.Users.Where(u=> !u.UserType.Equals(UserType.SYSTEM));
        }

        /// <summary>
        /// With no stored users, login returns false without searching.
        /// </summary>
        public bool login(string name,string password)
        {
            User user = new User { Name = name, Password = password};
            bool result = false;
            if (this.repository.Users.Count() > 0)
            {
                result = this.validUser(user);
            }
            return result;
        }

        private bool validUser(User userSearch)
        {
            bool result;
            // compareUser checks the name first and only then verifies the supplied plain password
            // through VerifyPassword; the first matching user starts the session.
            User currentUser = this.repository.Users.Where(u => compareUser(u,userSearch))
                .FirstOrDefault();
            result = currentUser != null;
            if(result)Session.init(currentUser);
            return result;
        }

        public bool compareUser(User currentUser, User userSearch) {
            bool result = false;
            if (currentUser.Name.Equals(userSearch.Name))
            {
                result = currentUser.VerifyPassword(userSearch.Password);
            }
            return result;
        }

        /// <summary>
        /// An email is accepted when nobody uses it or when its only holder found is the same user
        /// by UserId, so saving a user without changing the email still passes; isValidUsername
        /// applies the same rule to Name.
        /// </summary>
        public bool isValidEmail(User user) {
            User tempUser = this.repository.Users.Where(u => u.PersonalInformation.Email == user.PersonalInformation.Email)
                .FirstOrDefault();
            if (tempUser == null) return true;
            else
            {
                if (tempUser.UserId == user.UserId) return true;
                else
                {
                    return false;
                }
            }
        }

        public bool isValidUsername(User user)
        {
            User tempUser = this.repository.Users.Where(u => u.Name == user.Name)
                .FirstOrDefault();
            if (tempUser == null) return true;
            else
            {
                if (tempUser.UserId == user.UserId) return true;
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The user is saved immediately with placeholder name, Usuario type and placeholder email,
        /// for the caller to edit and later pass to update.
        /// </summary>
        public User addUser()
        {
            User user = new User();
            user.Name = "N/D";
            user.UserType = UserType.Usuario;
            user.PersonalInformation = new PersonalInformation();
            user.PersonalInformation.Email = "nombre@dominio.com";
            this.repository.save(user);
            return user;
        }

        public void removeUser(User user)
        {
            this.repository.remove(user);
        }

        public void update(User user) { 
            this.repository.update(user);
        }

        /// <summary>
        /// A password is generated from a new GUID and mailed. The stored password is replaced with
        /// its hash only after the mail reports success, so a failed send leaves the old password
        /// in place. Any exception returns false.
        /// </summary>
        public bool sendMail(User user) {
            bool send = false;
            try {
                string newPassword = Guid.NewGuid().ToString("");
                var body = "Estimado Cliente: <br>"+
                    "<br>Por este conducto se le ha hecho llegar su nombre de usuario y contraseña del sistema Facturacion Electronica" +
                   "<br>Usuario: "+user.Name +
                   "<br>Contraseña: "+ newPassword +
                   "<br>Para cualquier duda o comentario, te invitamos a comunicarte con el emisor de este comprobante. "+
                   "<br><br>Saludos cordiales.";
                NetMail mail = new NetMail();
                mail.Subject = "Facturacion electronica";
                mail.AddressTo = user.PersonalInformation.Email;
                send = mail.send(body);
                if (send) {
                    user.Password = user.HashPassword(newPassword);
                    update(user);
                }
            } catch (Exception e) {
                Console.WriteLine(e);
                send = false;
            }
            return send;
        }
    }
}
