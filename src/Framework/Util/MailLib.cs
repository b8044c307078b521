/*
 * Sends HTML mail using the smtp section of the configuration, copying its delivery method and
 * pickup directory onto each SmtpClient. Both public methods build a MailMessage and pass it to
 * Send, which returns 1 on success and -1 on any exception, discarding the exception.
 */
using System;
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;

namespace Velveria.Framework.Util
{
    /// <summary>
    /// 메일 발송 (Web.config system.net/mailSettings; Mono 의 SmtpClient 는 deliveryMethod 를 읽지 않으므로 직접 넘긴다)
    /// </summary>
    public class MailLib
    {
        public int sendGoogleSmtp(string toMail, string fromMail, string fromName, string subject, string body)
        {
            // An invalid address throws here, while the message is being built, so Send's catch
            // cannot turn it into -1.
            return Send(new MailMessage(new MailAddress(fromMail, fromName), new MailAddress(toMail)) { Subject = subject, Body = body, IsBodyHtml = true });
        }

        public int sendMsSmtp(string toMail, string subject, string body)
        {
            return Send(new MailMessage(Settings.From, toMail) { Subject = subject, Body = body, IsBodyHtml = true });
        }

        private static SmtpSection Settings
        {
            get { return (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp"); }
        }

        private int Send(MailMessage mail)
        {
            try
            {
                using (mail)
                using (var client = new SmtpClient { DeliveryMethod = Settings.DeliveryMethod, PickupDirectoryLocation = Settings.SpecifiedPickupDirectory.PickupDirectoryLocation })
                {
                    client.Send(mail);
                }
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
