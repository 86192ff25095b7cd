using System;

namespace Model.Concrete
{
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
