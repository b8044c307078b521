/*
 * An MVC controller of diagnostic actions. One sends a fixed mail, one echoes the request headers
 * as HTML, one returns log rows as JSON to local callers only, and one renders a view. The actions
 * share no state; each builds its result from the current request alone.
 */
using Velveria.Framework.DataValue.Log;
using Velveria.Framework.Util;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.Mvc;

namespace Velveria.Api.Controllers
{
    public class TestController : Controller
    {
        public ActionResult MailTest()
        {
            MailLib mail = new MailLib();
            // Every argument is a literal, so each call sends the same message; nothing checks the
            // outcome.
            mail.sendGoogleSmtp("receiver@mail.example", "sender@mail.example", "1", "MailTest", "테스트");

            // The action answers "1" whenever sendGoogleSmtp returns without throwing.
            return Content("1");
        }

        public ActionResult httpRequest()
        {
            string strList = string.Empty;
            System.Collections.Specialized.NameValueCollection coll;
            // Get Header collection 
            coll = Request.Headers;
            // Get the keys from the collection 
            String[] arr1 = coll.AllKeys;
            
            // Iterate through arrays 
            for (int i = 0; i < arr1.Length; i++)
            {
                // Each header key gets one "Key:" line, followed by one numbered "Value j:" line
                // per value. For example, a header with two values produces Value 0 and Value 1.
                strList = strList + "Key: "+arr1[i]+"<br>";
                // Get values stored under each key 
                String[] arr2 = coll.GetValues(arr1[i]);
                for (int j = 0; j < arr2.Length; j++)
                {
                    // Only the values pass through HtmlEncode; the key on the line above is
                    // inserted as it is.
                    strList = strList + "Value "+j+": " + Server.HtmlEncode(arr2[j]) +"<br>";
                }
            }

            return Content(strList);
        }

        //로그 조회
        public ActionResult LogSelect(string url = "")
        {
            // Requests not coming from the local machine get 403 Forbidden before any log query
            // runs.
            if (!Request.IsLocal) return new HttpStatusCodeResult(System.Net.HttpStatusCode.Forbidden);
            LogDac log = new LogDac();
            DataTable dt = log.Usp_Web_Get_Log_list(url);
            // Json.NET writes a DataTable as an array with one object per row, keyed by column
            // name, so an empty table yields "[]".
            string recordsJson = JsonConvert.SerializeObject(dt, Formatting.Indented);
            return Content(recordsJson);
        }

        
        public ActionResult ajaxFormData()
        {
            return View();
        }
    }
}
