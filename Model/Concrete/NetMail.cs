using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;

namespace Model.Concrete
{
    /// <summary>
    /// An HTML mail sent as App.config's system.net/mailSettings say, from its sender shown as
    /// NameMail. AddressTo and CC may each hold several addresses.
    /// </summary>
    public class NetMail
    {
        private List<string> attachments = new List<string>();

        public string Subject { get; set; }
        public string AddressTo { get; set; }
        public string CC { get; set; }
        public string NameMail { get; set; }

        public void addAttachmentFile(string path)
        {
            this.attachments.Add(path);
        }

        /// <summary>
        /// True when the message went; false, with the reason written out, when it did not.
        /// </summary>
        public bool send(string body)
        {
            bool result = false;
            try
            {
                var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                using (var message = new MailMessage())
                using (var client = new SmtpClient())
                {
                    // Mono's SmtpClient reads only the network part of mailSettings.
                    client.DeliveryMethod = settings.DeliveryMethod;
                    client.PickupDirectoryLocation = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
                    message.From = new MailAddress(settings.From, this.NameMail ?? "");
                    MailsAndCC.split(this.AddressTo).ForEach(a => message.To.Add(a));
                    MailsAndCC.split(this.CC).ForEach(a => message.CC.Add(a));
                    if (message.To.Count == 0)
                    {
                        throw new InvalidOperationException("El correo no tiene destinatario.");
                    }
                    message.Subject = this.Subject;
                    message.Body = body;
                    message.IsBodyHtml = true;
                    this.attachments.ForEach(a => message.Attachments.Add(new Attachment(a)));
                    client.Send(message);
                    result = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return result;
        }
    }

    /// <summary>
    /// A customer's e-mail field holds several addresses separated by ';' or ','.
    /// </summary>
    public static class MailsAndCC
    {
        public static string FirstMail(string mails)
        {
            return split(mails).FirstOrDefault() ?? "";
        }

        public static string SecondsMail(string mails)
        {
            return string.Join(",", split(mails).Skip(1));
        }

        internal static List<string> split(string mails)
        {
            return (mails ?? "").Split(';', ',').Select(m => m.Trim()).Where(m => m.Length > 0).ToList();
        }
    }
}
