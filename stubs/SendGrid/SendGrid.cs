// Stand-in for the old SendGrid library API (SendGridMessage, Web) that NihEmail calls.
// NuGet serves only SendGrid 9, whose API differs; this stand-in delivers the message as
// HTML mail through System.Net.Mail with the site's system.net/mailSettings.
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.Threading.Tasks;

namespace SendGrid
{
    public class SendGridMessage
    {
        private readonly List<string> to = new List<string>();

        public MailAddress From { get; set; }
        public string Subject { get; set; }
        public string Html { get; set; }
        public IEnumerable<string> To { get { return to; } }

        public void AddTo(string address)
        {
            to.Add(address);
        }
    }

    public class Web
    {
        public Web(NetworkCredential credentials)
        {
        }

        // Sends at once; Mono's SmtpClient does not read deliveryMethod from the config, so it is handed over.
        public Task DeliverAsync(SendGridMessage message)
        {
            var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var mail = new MailMessage { From = message.From, Subject = message.Subject, Body = message.Html, IsBodyHtml = true })
            using (var client = new SmtpClient { DeliveryMethod = smtp.DeliveryMethod, PickupDirectoryLocation = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation })
            {
                foreach (string address in message.To)
                {
                    mail.To.Add(address);
                }
                client.Send(mail);
            }
            return Task.FromResult(0);
        }
    }
}
