/*
 * Sends a temporary password by email through the SendGrid Web transport, with an HTML body built
 * from a fixed template. SendTempPassword fills in the recipient, sender, subject and body, then
 * delivers the message synchronously. It returns 1 when delivery completes and -1 after logging
 * any exception through LogDac. MailBody holds the template and substitutes the address and
 * password with string.Format.
 */
using SendGrid;
using System;
using System.Web;

namespace web.velveria.co.kr.Controllers
{
    /// <summary>
    /// Holds no fields, so nothing carries over between calls; each call creates its own message,
    /// credentials and transport.
    /// </summary>
    public class NihEmail
    {
        // 임시 비밀번호 전송
        public int SendTempPassword(string email, string pwd)
        {
            // The message is built outside the try block, so an exception raised while setting the
            // recipient, sender or body is not caught here and goes to the caller instead of
            // producing -1.
            var myMessage = new SendGridMessage();

            myMessage.AddTo(email);
            // The sender address is fixed, and its display name is the bracketed label that also
            // opens the subject line.
            myMessage.From = new System.Net.Mail.MailAddress("noreply@mail.example", "[타임월렛]");
            myMessage.Subject = "[타임월렛]임시비밀번호를 알려드립니다.";
            // The body comes from MailBody, which puts email in the greeting line and pwd in the
            // temporary-password line.
            myMessage.Html = MailBody(email, pwd);

            // Starts as success; only the catch block changes it, to -1.
            int resultVal = 1;

            try
            {
                // Create a Web transport for sending email.
                var credentials = new System.Net.NetworkCredential("SENDGRID_USERNAME", "SENDGRID_PASSWORD");
                var transportWeb = new Web(credentials);
                // DeliverAsync runs as a thread-pool task and this request thread blocks until it
                // finishes; GetAwaiter().GetResult() rethrows the delivery's own exception, not an
                // AggregateException, so the catch below logs the real message.
                System.Threading.Tasks.Task.Run(() => transportWeb.DeliverAsync(myMessage)).GetAwaiter().GetResult();
            }
            catch (Exception projectError)
            {
                // The log entry records the exception's HResult, a "SendGrid" source label, its
                // message, the method path and the recipient address; the password is not passed
                // to the log.
                resultVal = -1;
                new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert(projectError.HResult, "SendGrid",
                    projectError.Message, "", "", "NihEmail/SendTempPassword", "", string.Format("email : {0}", email), "");
            }

            return resultVal;
        }

        /// <summary>
        /// Returns one 600px-wide centered HTML table: a logo row, the headline rows, an inner
        /// table with the notice and the password, and a grey footer with contact and company
        /// lines.
        /// </summary>
        private string MailBody(string email, string pwd)
        {
            // string.Format treats braces as placeholders, so {0} (the email, in the colored span)
            // and {1} (the password) are the only braces allowed; adding CSS or text with literal
            // { or } would throw FormatException unless written as {{ or }}.
            string body = string.Format(
               "<table cellpadding='0' cellspacing='0' border='0' width='600px' align='center' style='border:1px solid #ccc;'>" +
                   "<tr>" +
                       "<td style='text-align:center;padding:33px 0 30px 0;'><img src='http://mail-assets.example/email_velveria3.gif' width='139px' height='114px' /></td>" +
                   "</tr>" +
                   "<tr>" +
                       "<td valign='top' style='text-align:center;font-size:45px;font-weight:bold;color:#1a1a1a;font-family:Malgun Gothic,dotum;padding-bottom:7px;'>타임월렛 고객센터입니다.</td>" +
                   "</tr>" +
                   "<tr>" +
                       "<td valign='top' style='text-align:center;font-size:20px;font-family:Malgun Gothic,dotum;'>고객님의 궁금증이나 불편한 점을 해결해 드리겠습니다.</td>" +
                   "</tr>" +
                   "<tr>" +
                       "<td style='padding:84px 0 0 60px;text-align:left;'>" +
                           "<table cellpadding='0' cellspacing='0' border='0' width='600'>" +
                               "<tbody>" +
                                   "<tr>" +
                                       "<td style='padding-bottom:20px;font-size:15px;color:#lalala;font-family:Malgun Gothic,dotum;'>[타임월렛]에서 임시비밀번호가 발급되었습니다.</td>" +
                                   "</tr>" +
                                   "<tr>" +
                                       "<td style='padding-bottom:20px;line-height:22px;font-size:15px;color:#lalala;font-family:Malgun Gothic,dotum;'><span style='color:#323cfc;text-decoration:none;'>{0}</span>님 비밀번호 찾기를 통해서 임시비밀번호가 생성되었습니다. <br /> 지금 바로 로그인하셔서 비밀번호를 수정해 주시기 바랍니다.</td>" +
                                   "</tr>" +
                                   "<tr>" +
                                       "<td style='padding-bottom:20px;font-size:15px;color:#lalala;font-family:Malgun Gothic,dotum;'>임시비밀번호 : <span>{1}</span></td>" +
                                   "</tr>" +
                                   "<tr>" +
                                       "<td style='padding-bottom:107px;font-size:15px;color:#lalala;font-family:Malgun Gothic,dotum;'>항상 타임월렛을 이용해주셔서 감사합니다.</td>" +
                                   "</tr>" +
                               "</tbody>" +
                           "</table>" +
                       "</td>" +
                   "</tr>" +
                   "<tr>" +
                       "<td style='text-align:left;background:#e5e5e5;padding:17px 0 17px 30px;'>" +
                           "<table cellpadding='0' cellspacing='0' border='0' width='600'>" +
                               "<tbody>" +
                               "<tr>" +
                                   "<td style='font-size:13px;color:#1a1a1a;font-family:Malgun Gothic,dotum;line-height:20px;'>본 메일은 발신 전용으로 추가 문의사항이나 궁금사항은 서비스센터(0000-0000) 또는 <br /><a href='mailto:support@mail.example' style='color:#656565;text-decoration:none;'>support@mail.example</a>로 문의주시기 바랍니다.</td>" +

                               "</tr>" +

                               "<tr>" +
                                   "<td style='padding:8px 0;'>" +
                                       "<table>" +
                                           "<tr>" +
                                               "<td style='height:13px;font-size:11px;color:#656565;padding:0 25px 0 0;font-family:Malgun Gothic,dotum;'>(주) 예시회사</td>" +
                                               "<td style='height:13px;font-size:11px;color:#656565;padding:0 25px 0 25px;border-left:2px solid #ccc;font-family:Malgun Gothic,dotum;'>대표이사 : 홍길동</td>" +
                                               "<td style='height:13px;font-size:11px;color:#656565;padding:0 25px 0 25px;border-left:2px solid #ccc;font-family:Malgun Gothic,dotum;'>사업자번호 : 000-00-00000</td>" +
                                           "</tr>" +
                                       "</table>" +
                                   "</td>" +
                               "</tr>" +
                               "<tr>" +
                                   "<td style='padding-top:14px 0 0 0;font-size:11px; color:#656565;font-family:Malgun Gothic,dotum;'>서울시 예시구 예시대로 000 예시빌딩 000호</td>" +
                               "</tr>" +
                               "</tbody>" +
                           "</table>" +
                       "</td>" +
                   "</tr>" +
               "</table>"
            , email, pwd);

            return body;

        }

    }
}
