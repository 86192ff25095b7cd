/*
 * Holds the logged-in user in one static property shared by the whole process; getCurrentUser
 * returns null before init and after destroy.
 */
using Model.Entities;

namespace ViewDesktop
{
    public class Session
    {
        public static void init(User user)
        {
            CurrentUser = user;
        }
        public static void destroy()
        {
            CurrentUser = null;
        }
        public static User getCurrentUser()
        {
            return CurrentUser;
        }
        private static User CurrentUser { get; set; }
    }
}
