/*
 * Sends a verification code by SMS. It POSTs form data to a gateway whose URL comes from the
 * SmsGatewayUrl app setting, with the message text sent as hex digits of its UTF-16 big-endian
 * bytes. SendCertificationCode returns an SMSViewModel that carries the code and a ResultCode.
 * SmsResult maps the gateway's reply text to that code, and -1 marks any exception or an
 * unrecognised reply.
 */
using System;
using System.Web;
using System.Net;
using System.IO;
using web.velveria.co.kr.Models;
using System.Text;

namespace web.velveria.co.kr.Controllers
{
    public class NihSms
    {
        // 인증번호 전송
        public SMSViewModel SendCertificationCode(string phoneNum, string code)
        {
            // The code is inserted as is, so any characters in it become part of the SMS text.
            string Msg = string.Format("[타임월렛] 인증번호는 {0}입니다.정확히 입력해 주세요.", code);

            Encoding utf = Encoding.BigEndianUnicode; //utf-16아닌 utf-16BE String.
            // GetBytes writes no byte-order mark, so the hex string starts directly with the first
            // character.
            byte[] msgByte = utf.GetBytes(Msg);
            string strHexMsg = string.Empty;

            // ResultCode 0 is only a placeholder; inside the try either the mapped result or -1
            // replaces it before return.
            SMSViewModel SmsModel = new SMSViewModel()
            {
                ResultCode = 0,
                CertCode = code
            };

            foreach (byte tempByte in msgByte)
            {
                // "X2" gives two uppercase hex digits per byte; for example '[' (U+005B) yields
                // bytes 00 5B, which become "005B", so every character adds four hex digits.
                strHexMsg += tempByte.ToString("X2"); // Hex String으로 바꿔준다.
            }

            //message request
            string urlInfo = "";            //회신번호를 넘어가는 주소

            // Created outside the try, so a missing or malformed SmsGatewayUrl setting throws to
            // the caller rather than giving ResultCode -1.
            Uri serverUri = new Uri(System.Configuration.ConfigurationManager.AppSettings["SmsGatewayUrl"]);

            string responsedata = string.Empty;
            try
            {

                HttpWebRequest serverRequest = (HttpWebRequest)WebRequest.Create(serverUri);
                serverRequest.Method = "POST";
                // With Expect100Continue off, the body is sent together with the headers instead
                // of waiting for a 100-Continue reply.
                serverRequest.ServicePoint.Expect100Continue = false;

                // Only phoneNum is URL-encoded; the hex message holds just 0-9 and A-F and needs
                // no escaping, and rurl is sent empty.
                string post_param = string.Format("usercode=YOUR_USERCODE&deptcode=YOUR_DEPTCODE&group_name={0}&from_num1=02&from_num2=000&from_num3=0000&member=YOUR_MEMBER_ID&rurl={1}&to_message={2}&Encoding=UNICODE", HttpUtility.UrlEncode(phoneNum), urlInfo, strHexMsg);

                byte[] btPostParam = System.Text.Encoding.UTF8.GetBytes(post_param);

                serverRequest.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                // ContentLength must equal the number of UTF-8 bytes written below, or the request
                // fails.
                serverRequest.ContentLength = btPostParam.Length;

                using (Stream OutStream = serverRequest.GetRequestStream())
                {
                    OutStream.Write(btPostParam, 0, btPostParam.Length);
                }

                using (HttpWebResponse serverResponse = (HttpWebResponse)serverRequest.GetResponse())
                {
                    Stream dataStream = serverResponse.GetResponseStream();
                    // The reply is decoded with the system default encoding and then only searched
                    // for keywords.
                    StreamReader reader = new StreamReader(dataStream, System.Text.Encoding.Default);
                    responsedata = reader.ReadToEnd();
                }

                SmsModel.ResultCode = SmsResult(responsedata);
            }
            catch
            {
                // GetResponse throws WebException for HTTP error statuses, so those end up here as
                // -1 along with network failures.
                SmsModel.ResultCode = -1;
            }          

            return SmsModel;

        }

        /// <summary>
        /// Checks substrings in order and the first match wins, so "FAIL NEEDCASH" maps to 10000
        /// and a reply containing both SUCCESS and a FAIL marker maps to 1. IndexOf is
        /// case-sensitive, so "success" in lowercase falls through to -1.
        /// </summary>
        private int SmsResult(string code)
        {
            int codeVal;

            if (code.IndexOf("SUCCESS") >= 0)
            {
                codeVal = 1;
            }
            else if (code.IndexOf("FAIL NEEDCASH") >= 0)
            {
                codeVal = 10000;
               
            }
            else if (code.IndexOf("FAIL CALLDATAREJECT") >= 0)
            {
                //수신번호가 DNC 등록번호를경우 발송이제한됩니다.
                codeVal = 10001;

            }
            else
                codeVal = -1;

            return codeVal;

        }      


    }
}
