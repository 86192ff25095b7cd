using System;

namespace Model.Concrete
{
    public class TokenHacienda
    {
        public void consultar(string usuario, string clave, bool produccion) { throw new NotImplementedException(); }
        public bool IsFail { get; set; }
        public string FailDescription { get; set; }
        public string accessToken { get; set; }
    }

    public class NetMail
    {
        public string Subject { get; set; }
        public string AddressTo { get; set; }
        public string CC { get; set; }
        public string NameMail { get; set; }
        public void addAttachmentFile(string path) { throw new NotImplementedException(); }
        public bool send(string body) { throw new NotImplementedException(); }
    }

    public static class MailsAndCC
    {
        public static string FirstMail(string mails) { throw new NotImplementedException(); }
        public static string SecondsMail(string mails) { throw new NotImplementedException(); }
    }
}
