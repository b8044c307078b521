/*
 * Handles the wallet account actions: password change, profile update, leaving the account and the
 * auto coin exchange setting. Each action binds a model, forwards its fields to one UserDac or
 * AppSettingDac procedure and returns a one-element JSON array with a ResultCode dictionary,
 * passing the procedure's code through on success. Invalid models and exceptions are logged
 * through LogDac, and Set_User_Leave also logs any result other than 1. The password change and
 * leave actions route the logged form through FormWithoutPasswords, so pwd, newPwd and newPwd2 are
 * stored as "***".
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Web.Mvc;
using Velveria.Framework.DataValue;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;
using web.velveria.co.kr.Models;
using Velveria.Framework.Manager;

namespace web.velveria.co.kr.Controllers
{
    /// <summary>
    /// The controller has no fields. Each action builds its own DAC and result objects, so nothing
    /// carries over between requests.
    /// </summary>
    public class MyWalletController : Controller
    {
        // 로그용 폼 데이터 (비밀번호 가림)
        private string FormWithoutPasswords()
        {
            // Request.Form is read-only, so the raw form body is re-parsed into a new writable
            // collection. Masking that copy never changes the request itself.
            System.Collections.Specialized.NameValueCollection form = HttpUtility.ParseQueryString(Request.Form.ToString());
            // Only these three keys are masked. Every other posted field is logged exactly as
            // sent.
            foreach (string key in new[] { "pwd", "newPwd", "newPwd2" })
            {
                // Keys absent from the form are skipped, so the logged form never gains a password
                // entry that was not posted.
                if (form[key] != null)
                {
                    // Setting by key replaces every value stored under it. A repeated pwd=a&pwd=b
                    // therefore collapses to a single pwd=***.
                    form[key] = "***";
                }
            }
            // ToString rebuilds the URL-encoded form string. For example, u_idx=5&pwd=abc becomes
            // u_idx=5&pwd=***.
            return form.ToString();
        }

        // 마이월렛 > 회원 비밀번호 변경
        [HttpPost]
        public ContentResult Set_Userinfo_Password_update(MyWalletUserPasswordUpdate model)
        {
            // Changes the password only when newPwd and newPwd2 match. The procedure receives
            // u_idx, the current pwd and newPwd, and its return code goes to the client unchanged.
            string clientIP = Request.UserHostAddress;
            string controllerName = this.ControllerContext.RouteData.Values["controller"].ToString(); // 컨트롤러 이름
            List<object> contentResult = new List<object>();
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            string contentData = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    // This is an ordinal string comparison, so "Abc" and "abc" count as a
                    // mismatch. A mismatch is rejected before any database call.
                    if (model.newPwd != model.newPwd2)
                    {
                        // The mismatch reuses the parameter error code, so the client cannot tell
                        // it apart from a binding failure by ResultCode alone.
                        resultJson.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS_PARAM);
                        contentResult.Add(resultJson);
                        contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
                        // Returns early without writing a log entry, unlike the invalid-model
                        // branch.
                        return this.Content(contentData);
                    }

                    Velveria.Framework.DataValue.User.UserDac dac = new Velveria.Framework.DataValue.User.UserDac();
                    // newPwd2 is not forwarded; it is used only for the equality check above.
                    int result = dac.Usp_Web_Set_Userinfo_Password_update(model.u_idx, model.pwd, model.newPwd);
                    // There is no result check after this call. A non-1 code from the procedure is
                    // returned to the client but not logged.
                    resultJson.Add("ResultCode", result);
                }
                else
                {
                    resultJson.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS_PARAM);
                    // Only the Errors collection of each ModelState entry is serialized. The
                    // attempted values, which would include the posted passwords, stay out of the
                    // log.
                    new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS_PARAM
                                                                                      , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                      , JsonConvert.SerializeObject(ModelState.Values.Select(v => v.Errors), Formatting.Indented)
                                                                                      , "web"
                                                                                      , "param"
                                                                                      , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                      , FormWithoutPasswords()
                                                                                      , Request.QueryString.ToString()
                                                                                      , clientIP
                    );
                }
            }
            catch (Exception exception)
            {
                // An exception thrown by the password procedure ends up here with the generic
                // error code.
                resultJson.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS);
                // FormWithoutPasswords is used here too, so exception logs from this action do not
                // carry the raw password fields.
                new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS
                                                                                  , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                  , exception.Message
                                                                                  , "web"
                                                                                  , "Exception"
                                                                                  , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                  , FormWithoutPasswords()
                                                                                  , Request.QueryString.ToString()
                                                                                  , clientIP
                );
            }

            contentResult.Add(resultJson);
            contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
            return this.Content(contentData);
        }

        // 마이윌렛 > 회원 정보 변경
        [HttpPost]
        public ContentResult Set_Userinfo_update(MyWalletUserinfoUpdate model)
        {
            // Updates sex, birth year, month and day, and address for u_idx in one procedure call,
            // and returns that procedure's code. This model has no password fields, so the logs
            // below take the raw form and the full ModelState values.
            string clientIP = Request.UserHostAddress;
            string controllerName = this.ControllerContext.RouteData.Values["controller"].ToString(); // 컨트롤러 이름
            List<object> contentResult = new List<object>();
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            string contentData = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    Velveria.Framework.DataValue.User.UserDac dac = new Velveria.Framework.DataValue.User.UserDac();
                    // The values are forwarded as bound. Any validation the model declares has
                    // already run through ModelState before this call.
                    int result = dac.Usp_Web_Set_Userinfo_update(model.u_idx, model.sex, model.birth_Year, model.birth_Month, model.Birth_Day, model.addr);
                    // The procedure's code is returned as is, and this action writes no log entry
                    // for a non-1 result.
                    resultJson.Add("ResultCode", result);
                }
                else
                {
                    // A bad birth field that fails binding stops the update before the database is
                    // touched.
                    resultJson.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS_PARAM);
                    new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS_PARAM
                                                                                      , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                      , JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented)
                                                                                      , "web"
                                                                                      , "param"
                                                                                      , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                      , Request.Form.ToString()
                                                                                      , Request.QueryString.ToString()
                                                                                      , clientIP
                    );
                }
            }
            catch (Exception exception)
            {
                resultJson.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS);
                new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS
                                                                                  , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                  , exception.Message
                                                                                  , "web"
                                                                                  , "Exception"
                                                                                  , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                  , Request.Form.ToString()
                                                                                  , Request.QueryString.ToString()
                                                                                  , clientIP
                );
            }

            contentResult.Add(resultJson);
            contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
            return this.Content(contentData);
        }

        // 마이월렛 > 회원 탈퇴
        [HttpPost]
        public ContentResult Set_User_Leave(MyWalletUserLeave model)
        {
            // Asks the procedure to remove the account for u_idx after checking pwd. Along with
            // the code, it returns deleteDate, which the DAC supplies through an out parameter.
            string clientIP = Request.UserHostAddress;
            string controllerName = this.ControllerContext.RouteData.Values["controller"].ToString(); // 컨트롤러 이름
            List<object> contentResult = new List<object>();
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            string contentData = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    Velveria.Framework.DataValue.User.UserDac dac = new Velveria.Framework.DataValue.User.UserDac();
                    // Declared without a value because the out parameter requires the DAC to
                    // assign it before returning normally.
                    string deleteDate;
                    int result = dac.Usp_Web_Set_User_Leave(model.u_idx, model.pwd, out deleteDate);
                    resultJson.Add("ResultCode", result);
                    // deleteDate is added whatever the result, so it also appears in failure
                    // responses.
                    resultJson.Add("deleteDate", deleteDate);
                    // Any code other than 1 is logged with the masked form and returned early, in
                    // the same way as the history delete actions.
                    if (result != 1)
                    { 
                        contentResult.Add(resultJson);
                        contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
                        // The fixed detail "ResultCode != 1" is logged beside the serialized
                        // result, which includes both the code and deleteDate.
                        new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_METHOD_STATUS
                                                                                           , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                           , "ResultCode != 1"
                                                                                           , "web"
                                                                                           , "param"
                                                                                           , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                           , FormWithoutPasswords()
                                                                                           , Request.QueryString.ToString()
                                                                                           , clientIP
                        );


                        return this.Content(contentData);
                    }
                }
                else
                {
                    // Invalid binding never calls the leave procedure, so no deleteDate key is
                    // present in this response.
                    resultJson.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS_PARAM);
                    new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS_PARAM
                                                                                      , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                      , JsonConvert.SerializeObject(ModelState.Values.Select(v => v.Errors), Formatting.Indented)
                                                                                      , "web"
                                                                                      , "param"
                                                                                      , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                      , FormWithoutPasswords()
                                                                                      , Request.QueryString.ToString()
                                                                                      , clientIP
                    );
                }
            }
            catch (Exception exception)
            {
                // The indexer overwrites a ResultCode that may already hold the procedure's
                // result. A deleteDate that was already added stays in the response.
                resultJson["ResultCode"] = Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS;
                new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS
                                                                                  , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                  , exception.Message
                                                                                  , "web"
                                                                                  , "Exception"
                                                                                  , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                  , FormWithoutPasswords()
                                                                                  , Request.QueryString.ToString()
                                                                                  , clientIP
                );
            }

            contentResult.Add(resultJson);
            contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
            return this.Content(contentData);
        }

        //마이월렛 > 자동코인 전환 update
        [HttpPost]
        public ContentResult Set_CoinAutoExchange_Update(CoinAutoExchangeLeave model)
        {
            // Stores the user's coin_auto_exchange setting through AppSettingDac and returns the
            // procedure's code.
            string clientIP = Request.UserHostAddress;
            string controllerName = this.ControllerContext.RouteData.Values["controller"].ToString(); // 컨트롤러 이름
            List<object> contentResult = new List<object>();
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            string contentData = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    Velveria.Framework.DataValue.AppSetting.AppSettingDac dac = new Velveria.Framework.DataValue.AppSetting.AppSettingDac();
                    // coin_auto_exchange is passed on unchanged. The values it may take are
                    // decided by the procedure, not checked here.
                    int result = dac.Usp_Web_Set_CoinAutoExchange_Update(model.u_idx, model.coin_auto_exchange);
                    resultJson.Add("ResultCode", result);
                }
                else
                {
                    // EnumMgr is the same Velveria.Framework.Manager enum used in the other
                    // actions, reached through the using directive.
                    resultJson.Add("ResultCode", EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS_PARAM);
                    new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS_PARAM
                                                                                      , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                      , JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented)
                                                                                      , "web"
                                                                                      , "param"
                                                                                      , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                      , Request.Form.ToString()
                                                                                      , Request.QueryString.ToString()
                                                                                      , clientIP
                    );
                }
            }
            catch (Exception exception)
            {
                // With the DAC failing before anything is added, this creates the response's only
                // ResultCode.
                resultJson.Add("ResultCode", EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS);
                new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS
                                                                                  , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                  , exception.Message
                                                                                  , "web"
                                                                                  , "Exception"
                                                                                  , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                  , Request.Form.ToString()
                                                                                  , Request.QueryString.ToString()
                                                                                  , clientIP
                );
            }

            // Every path of this action returns the same one-element array shape.
            contentResult.Add(resultJson);
            contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
            return this.Content(contentData);
        }

    }
}
