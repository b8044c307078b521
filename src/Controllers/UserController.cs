/*
 * Handles account requests over HTTP POST: it sends SMS verification codes for join, login, leave,
 * rejoin and password recovery, checks those codes, and creates, logs in, transfers, holds and
 * resets accounts. Most actions fill one dictionary, wrap it in a one-element list and return it
 * as indented JSON text through Content, with ResultCode holding either a stored-procedure result
 * or an ErrorCode value. Database work goes through UserDac, sending through NihSms and NihEmail,
 * and failures are recorded through LogDac. Clients first call a send action to get auth_idx, then
 * pass auth_idx, phone and code to an action that checks them before it changes the account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using Velveria.Framework.DataValue.User;
using Newtonsoft.Json.Linq;
using Velveria.Framework.Util;
using static Velveria.Framework.Manager.EnumMgr;
using System.Reflection;

using Newtonsoft.Json;
using Velveria.Framework.DataValue.Log;
using web.velveria.co.kr.Models;

namespace web.velveria.co.kr.Controllers
{
    /// <summary>
    /// Each action creates its own UserDac, LogDac and sender objects per request; the controller
    /// itself holds no state beyond the static SecretFormKeys array.
    /// </summary>
    public class UserController : Controller
    {
        /// <summary>
        /// Keys whose values GetFormForLog masks and GetModelStateForLog drops, so password fields
        /// posted to the join and temp-user actions stay out of log rows. Matching is exact, so a
        /// password posted under any other key name is logged as sent.
        /// </summary>
        private static readonly string[] SecretFormKeys = { "pwd", "pwd2" };

        #region SMS 전송
        /// <summary>
        /// 회원가입_SMS
        /// </summary>
        /// <param name="auth_phone">핸드폰 </param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult send_sms_for_join(string auth_phone)
        {
            // The client IP and route controller name are read before the try block so that both
            // the normal paths and the catch block can pass them to the log call.
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            // The response body is objList serialized as a JSON array; every return path adds
            // tempDic to it first, so the client always receives a single object inside an array.
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;

            try
            {

                // Binding errors for auth_phone make ModelState invalid; the method then logs the
                // serialized ModelState.Values and answers INVALID_ARGUMENT without touching the
                // database.
                if (!ModelState.IsValid)
                {
                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    // Log arguments in order: the numeric code, the response JSON, a detail text,
                    // the source tag, a category, "controller/action" built from the route value
                    // and the running method's name, the raw form, the query string and the client
                    // IP.
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", string.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }
                UserDac user = new UserDac();
                // Joining requires that the phone is not yet registered. If the lookup returns any
                // row, the request stops with RESULT_ALREADY_COMPLETED_TRANSACTION and no code is
                // sent.
                System.Data.DataTable dt = user.Usp_Web_Get_Userinfo_By_phone(auth_phone);
                if (dt.Rows.Count > 0)
                {
                    int t_status = Convert.ToInt32(dt.Rows[0]["u_status"]);
                    tempDic.Add("ResultCode", ErrorCode.RESULT_ALREADY_COMPLETED_TRANSACTION);
                    // ToTable(false, ...) projects the lookup to the u_idx and u_status columns
                    // without removing duplicate rows, so only those two columns reach the client.
                    tempDic.Add("ResultData", dt.DefaultView.ToTable(false, "u_idx", "u_status"));
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    return Content(resultCont);
                }
                // The draw covers 1 to 99939 and the current second adds 0 to 59, so num lies
                // between 1 and 99998 and fits the five-digit format below. Example: a draw of 123
                // at second 7 gives 130, formatted as "00130".
                int num = SecureRandomNext(1, 99940) + DateTime.Now.Second;
                string cert = string.Format("{0:0000#}", num);
                int auth_idx = 0, auth_count = 0;
                string block_endDate = string.Empty;
                // Stores the code under AuthType.JOIN; the procedure fills auth_idx, auth_count
                // and block_endDate through the ref arguments, and its return value drives the
                // branch below.
                int result = user.Usp_Web_Set_Auth_Insert((int)AuthType.JOIN, auth_phone, cert, ref auth_idx, ref auth_count, ref block_endDate);

                // The preset -1 result is replaced by the sender's reply whenever the send branch
                // runs; when it does not run, the model is not read again.
                SMSViewModel model = new SMSViewModel() { CertCode = cert, ResultCode = -1 };
                // A procedure result of -50001 skips the SMS send and goes to the auth_count
                // check; any other result sends the code to auth_phone.
                if (result != -50001)
                {

                    ///인증번호 2인청 접속 , 또는 예외 처리 
                    NihSms sms = new NihSms();
                    model = sms.SendCertificationCode(auth_phone, cert);
                    // The sender's codes 10000, 10001 and -1 map to LZP_CANT_SENDSMS,
                    // LZP_RECEPTION_DENIED and LZP_SMS_SENDFAIL. AddModelError only serves as a
                    // flag for the IsValid check below; any other sender code leaves ModelState
                    // valid and the insert result is reported.
                    if (model.ResultCode == 10000)
                    {
                        ModelState.AddModelError("", "잔액부족");
                        tempDic.Add("ResultCode", ErrorCode.LZP_CANT_SENDSMS);//-30002 
                        tempDic.Add("ResultData", "잔액부족");
                    }
                    else if (model.ResultCode == 10001)
                    {
                        ModelState.AddModelError("", "수신거부 번호");
                        tempDic.Add("ResultCode", ErrorCode.LZP_RECEPTION_DENIED);//-30003  
                        tempDic.Add("ResultData", "수신거부 번호");
                    }
                    else if (model.ResultCode == -1)
                    {
                        ModelState.AddModelError("", "실패");
                        tempDic.Add("ResultCode", ErrorCode.LZP_SMS_SENDFAIL);//-30004 
                        tempDic.Add("ResultData", "기타원인실패");
                    }

                }
                else
                {
                    // Only on the skipped-send path: when more than five attempts are counted, the
                    // reported result becomes LZP_AUTH_TIMEOVER. For example, auth_count 6 reports
                    // that code, while auth_count 5 reports the procedure's own result.
                    if (auth_count > 5)
                    {
                        result = (int)ErrorCode.LZP_AUTH_TIMEOVER; //-30005
                    }
                }
                // After a send failure, the response holds only the ResultCode and ResultData set
                // above, without auth_idx, auth_count or block_endDate.
                if (!ModelState.IsValid)
                {
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    return Content(resultCont);
                }

                // A null out value becomes "", so the JSON shows an empty string rather than null.
                if (String.IsNullOrEmpty(block_endDate)) block_endDate = "";
                // The client needs auth_idx, together with the phone and the received code, for
                // Set_Auth_CheckProcess or for the account actions that call
                // Usp_Web_Get_Auth_Check.
                tempDic.Add("ResultCode", result);
                tempDic.Add("auth_idx", auth_idx);
                tempDic.Add("auth_count", auth_count);
                tempDic.Add("block_endDate", block_endDate);






            }
            catch (Exception ex)
            {

                // Exceptions are logged with their message and then fall through to the shared
                // tail, so the client still gets the one-element array with SYSTEM_ERROR.
                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", String.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }

        /// <summary>
        ///  로그인 _ SMS
        /// </summary>
        /// <param name="auth_phone"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult send_sms_for_login(string auth_phone)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;
            try
            {

                if (!ModelState.IsValid)
                {
                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", string.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }
                // The code is generated as in send_sms_for_join. There is no phone lookup here, so
                // a code is stored and sent whether or not the number belongs to an account.
                int num = SecureRandomNext(1, 99940) + DateTime.Now.Second;
                string cert = string.Format("{0:0000#}", num);
                string block_endDate = string.Empty;

                UserDac user = new UserDac();

                int auth_idx = 0, auth_count = 0;
                // The code is stored under AuthType.LOGIN; the same auth_idx, auth_count and
                // block_endDate outputs come back through ref.
                int result = user.Usp_Web_Set_Auth_Insert((int)AuthType.LOGIN, auth_phone, cert, ref auth_idx, ref auth_count, ref block_endDate);



                SMSViewModel model = new SMSViewModel() { CertCode = cert, ResultCode = -1 };
                // As in the join flow, -50001 skips sending and every other result triggers the
                // SMS. Here the skipped path has no auth_count override.
                if (result != -50001)
                {
                    ///인증번호 2인청 접속 , 또는 예외 처리 
                    NihSms sms = new NihSms();
                    model = sms.SendCertificationCode(auth_phone, cert);
                    if (model.ResultCode == 10000)
                    {
                        ModelState.AddModelError("", "잔액부족");
                        tempDic.Add("ResultCode", ErrorCode.LZP_CANT_SENDSMS);//-30002 
                        tempDic.Add("ResultData", "잔액부족");
                    }
                    else if (model.ResultCode == 10001)
                    {
                        ModelState.AddModelError("", "수신거부 번호");
                        tempDic.Add("ResultCode", ErrorCode.LZP_RECEPTION_DENIED);//-30003  
                        tempDic.Add("ResultData", "수신거부 번호");
                    }
                    else if (model.ResultCode == -1)
                    {
                        ModelState.AddModelError("", "실패");
                        tempDic.Add("ResultCode", ErrorCode.LZP_SMS_SENDFAIL);//-30004 
                        tempDic.Add("ResultData", "기타원인실패");
                    }
                }
                // After an SMS failure, the response carries the mapped failure code and message
                // only.
                if (!ModelState.IsValid)
                {
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    return Content(resultCont);
                }
                // auth_idx is returned only when the procedure reports 1; any other result is
                // hidden behind RESULT_SMS_AUTH. auth_count and block_endDate are included in both
                // cases, and block_endDate may serialize as null because, unlike the join flow, it
                // is not normalized.
                if (result == 1)
                {
                    tempDic.Add("ResultCode", result);
                    tempDic.Add("auth_idx", auth_idx);
                }
                else { tempDic.Add("ResultCode", ErrorCode.RESULT_SMS_AUTH); }

                tempDic.Add("auth_count", auth_count);
                tempDic.Add("block_endDate", block_endDate);






            }
            catch (Exception ex)
            {

                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", String.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }




        /// <summary>
        ///  탈퇴 _ SMS
        /// </summary>
        /// <param name="u_idx,auth_phone"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult send_sms_for_leave(SendSMSModel model)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;
            try
            {
                // A zero u_idx, the int default when none is bound, is rejected before any code is
                // generated, and is logged with the detail "u_idx error".
                if (model.u_idx == 0)
                {

                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "u_idx error", "web", "param", string.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }
                int num = SecureRandomNext(1, 99940) + DateTime.Now.Second;
                string cert = string.Format("{0:0000#}", num);
                string block_endDate = string.Empty;
                int auth_idx = 0; int auth_count = 0;
                UserDac user = new UserDac();
                // The leave code is stored under AuthType.LOGIN, the same type used by the login,
                // rejoin and password flows.
                int result = user.Usp_Web_Set_Auth_Insert((int)AuthType.LOGIN, model.auth_phone, cert, ref auth_idx, ref auth_count, ref block_endDate);


                SMSViewModel m = new SMSViewModel() { CertCode = cert, ResultCode = -1 };
                // In this flow only -50003 skips the send; every other procedure result sends the
                // SMS.
                if (result != -50003)
                {
                    ///인증번호 2인청 접속 , 또는 예외 처리 
                    NihSms sms = new NihSms();
                    m = sms.SendCertificationCode(model.auth_phone, cert);
                    if (m.ResultCode == 10000)
                    {
                        ModelState.AddModelError("", "잔액부족");
                        tempDic.Add("ResultCode", ErrorCode.LZP_CANT_SENDSMS);//-30002 
                        tempDic.Add("ResultData", "잔액부족");
                    }
                    else if (m.ResultCode == 10001)
                    {
                        ModelState.AddModelError("", "수신거부 번호");
                        tempDic.Add("ResultCode", ErrorCode.LZP_RECEPTION_DENIED);//-30003  
                        tempDic.Add("ResultData", "수신거부 번호");
                    }
                    else if (m.ResultCode == -1)
                    {
                        ModelState.AddModelError("", "실패");
                        tempDic.Add("ResultCode", ErrorCode.LZP_SMS_SENDFAIL);//-30004 
                        tempDic.Add("ResultData", "기타원인실패");
                    }
                }
                if (!ModelState.IsValid)
                {
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    return Content(resultCont);
                }

                // An empty auth_phone is answered with INVALID_ARGUMENT and logged with the detail
                // "auth_phone error". This check runs after the insert and send steps above.
                if (String.IsNullOrEmpty(model.auth_phone))
                {

                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "auth_phone error", "web", "param", string.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }

                // The account is found by u_idx; no row means RESULT_USER_IS_NOT_FOUND with no
                // further fields.
                System.Data.DataTable dt = user.Usp_Web_Get_Userinfo_By_idx(model.u_idx);
                if (dt.Rows.Count == 0)
                {
                    tempDic.Add("ResultCode", ErrorCode.RESULT_USER_IS_NOT_FOUND);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    return Content(resultCont);
                }

                int t_status = Convert.ToInt32(dt.Rows[0]["u_status"]);
                var phone = dt.Rows[0]["phone"].ToString();
                // The stored phone must equal the posted auth_phone character for character, so
                // any difference in formatting, such as hyphens, gives LZP_USER_HP_DIFF.
                if (phone != model.auth_phone)
                {
                    tempDic.Add("ResultCode", ErrorCode.LZP_USER_HP_DIFF);//-30001 
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    return Content(resultCont);
                }
                // The u_status value is compared with the int values of the LZP_USER_SLEEPING,
                // LZP_USER_HOLDING and LZP_USER_BLOCKED members, and a matching RESULT_USER_* code
                // is reported; any other status reports RESULT_USER_LEAVE.
                if (t_status == (int)ErrorCode.LZP_USER_SLEEPING)
                {
                    tempDic.Add("ResultCode", ErrorCode.RESULT_USER_SLEEPING);
                }
                else if (t_status == (int)ErrorCode.LZP_USER_HOLDING)
                {
                    tempDic.Add("ResultCode", ErrorCode.RESULT_USER_HOLDING);
                }
                else if (t_status == (int)ErrorCode.LZP_USER_BLOCKED)
                {
                    tempDic.Add("ResultCode", ErrorCode.RESULT_USER_BLOCKED);
                }
                else
                {
                    tempDic.Add("ResultCode", ErrorCode.RESULT_USER_LEAVE);
                }
                // The response carries auth_idx for the later check, plus the whole user table
                // with every column the idx lookup returns.
                tempDic.Add("auth_idx", auth_idx);
                tempDic.Add("ResultData", dt);

            }
            catch (Exception ex)
            {

                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", String.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }



        /// <summary>
        ///  재가입  _ SMS
        /// </summary>
        /// <param name="auth_phone"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult send_sms_for_rejoin(string auth_phone)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;
            try
            {

                if (!ModelState.IsValid)
                {
                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", string.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }
                UserDac user = new UserDac();
                // Rejoining is the reverse of joining: the phone must already belong to an
                // account, otherwise the else branch answers RESULT_USER_IS_NOT_FOUND without
                // sending.
                System.Data.DataTable dt = user.Usp_Web_Get_Userinfo_By_phone(auth_phone);
                if (dt.Rows.Count > 0)
                {

                    int num = SecureRandomNext(1, 99940) + DateTime.Now.Second;
                    string cert = string.Format("{0:0000#}", num);
                    string block_endDate = string.Empty;
                    int auth_idx = 0, auth_count = 0;
                    // Rejoin codes are stored under AuthType.LOGIN, not JOIN.
                    int result = user.Usp_Web_Set_Auth_Insert((int)AuthType.LOGIN, auth_phone, cert, ref auth_idx, ref auth_count, ref block_endDate);

                    SMSViewModel model = new SMSViewModel() { CertCode = cert, ResultCode = -1 };

                    // In this flow only -50004 skips the send.
                    if (result != -50004)
                    {
                        ///인증번호 2인청 접속 , 또는 예외 처리 
                        NihSms sms = new NihSms();
                        model = sms.SendCertificationCode(auth_phone, cert);
                        if (model.ResultCode == 10000)
                        {
                            ModelState.AddModelError("", "잔액부족");
                            tempDic.Add("ResultCode", ErrorCode.LZP_CANT_SENDSMS);//-30002 
                            tempDic.Add("ResultData", "잔액부족");
                        }
                        else if (model.ResultCode == 10001)
                        {
                            ModelState.AddModelError("", "수신거부 번호");
                            tempDic.Add("ResultCode", ErrorCode.LZP_RECEPTION_DENIED);//-30003  
                            tempDic.Add("ResultData", "수신거부 번호");
                        }
                        else if (model.ResultCode == -1)
                        {
                            ModelState.AddModelError("", "실패");
                            tempDic.Add("ResultCode", ErrorCode.LZP_SMS_SENDFAIL);//-30004 
                            tempDic.Add("ResultData", "기타원인실패");
                        }
                    }
                    if (!ModelState.IsValid)
                    {

                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        return Content(resultCont);

                    }

                    // The success response matches send_sms_for_join: the procedure result,
                    // auth_idx, auth_count and a non-null block_endDate.
                    if (String.IsNullOrEmpty(block_endDate)) block_endDate = "";

                    tempDic.Add("ResultCode", result);
                    tempDic.Add("auth_idx", auth_idx);
                    tempDic.Add("auth_count", auth_count);
                    tempDic.Add("block_endDate", block_endDate);
                }
                else
                {
                    tempDic.Add("ResultCode", ErrorCode.RESULT_USER_IS_NOT_FOUND);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    return Content(resultCont);
                }



            }
            catch (Exception ex)
            {
                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", String.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }




        /// <summary>
        ///  비밀번호찾기 _ SMS
        /// </summary>
        /// <param name="u_idx,auth_phone"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult send_sms_for_password(SendSMSModel model)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;
            try
            {

                if (!ModelState.IsValid)
                {
                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", string.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }
                UserDac user = new UserDac();
                // The phone comes from the posted model, and an account must exist for it;
                // model.u_idx is bound but not used here.
                System.Data.DataTable dt = user.Usp_Web_Get_Userinfo_By_phone(model.auth_phone);
                if (dt.Rows.Count > 0)
                {
                    int num = SecureRandomNext(1, 99940) + DateTime.Now.Second;
                    string cert = string.Format("{0:0000#}", num);

                    string block_endDate = string.Empty;
                    int auth_idx = 0, auth_count = 0;
                    // Password-recovery codes are also stored under AuthType.LOGIN.
                    int result = user.Usp_Web_Set_Auth_Insert((int)AuthType.LOGIN, model.auth_phone, cert, ref auth_idx, ref auth_count, ref block_endDate);
                    SMSViewModel m = new SMSViewModel() { CertCode = cert, ResultCode = -1 };

                    // In this flow only -50002 skips the send.
                    if (result != -50002)
                    {
                        ///인증번호 2인청 접속 , 또는 예외 처리 
                        NihSms sms = new NihSms();
                        m = sms.SendCertificationCode(model.auth_phone, cert);
                        if (m.ResultCode == 10000)
                        {
                            ModelState.AddModelError("", "잔액부족");
                            tempDic.Add("ResultCode", ErrorCode.LZP_CANT_SENDSMS);//-30002 
                            tempDic.Add("ResultData", "잔액부족");
                        }
                        else if (m.ResultCode == 10001)
                        {
                            ModelState.AddModelError("", "수신거부 번호");
                            tempDic.Add("ResultCode", ErrorCode.LZP_RECEPTION_DENIED);//-30003  
                            tempDic.Add("ResultData", "수신거부 번호");
                        }
                        else if (m.ResultCode == -1)
                        {
                            ModelState.AddModelError("", "실패");
                            tempDic.Add("ResultCode", ErrorCode.LZP_SMS_SENDFAIL);//-30004 
                            tempDic.Add("ResultData", "기타원인실패");
                        }
                    }
                    if (!ModelState.IsValid)
                    {
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        return Content(resultCont);
                    }

                    if (String.IsNullOrEmpty(block_endDate)) block_endDate = "";

                    // All four fields are added first, so a non-1 result still returns auth_count
                    // and block_endDate alongside the replaced code.
                    tempDic.Add("ResultCode", result);
                    tempDic.Add("auth_idx", auth_idx);
                    tempDic.Add("auth_count", auth_count);
                    tempDic.Add("block_endDate", block_endDate);
                    if (result != 1)
                    {
                        // The indexer is needed because ResultCode already exists; Dictionary.Add
                        // would throw on the duplicate key. The raw procedure result is kept only
                        // in the log row.
                        tempDic["ResultCode"] = ErrorCode.RESULT_SMS_AUTH;
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert(result, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "resultCode != 1", "web", "resultCode", string.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                        return Content(resultCont);
                    }
                }
                else
                {
                    tempDic.Add("ResultCode", ErrorCode.RESULT_USER_IS_NOT_FOUND);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    return Content(resultCont);
                }

            }
            catch (Exception ex)
            {

                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", String.Concat(requestController, "/", MethodBase.GetCurrentMethod().Name), Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }







        #endregion


        /// <summary>
        /// SMS 체크
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Set_Auth_CheckProcess(CheckSMSModel model)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;
            try
            {

                UserDac user = new UserDac();
                int auth_count;
                string block_endDate = string.Empty;

                // No ModelState check runs here, so whatever CheckSMSModel bound is passed
                // straight to the procedure. The procedure's return value and its two out values
                // go to the client unchanged, and attempt counting and blocking are left to the
                // procedure.
                int result = user.Usp_Web_Set_Auth_CheckProcess(model.auth_idx, model.auth_type, model.auth_phone, model.auth_num, out auth_count, out block_endDate);

                tempDic.Add("ResultCode", result);
                tempDic.Add("auth_count", auth_count);
                tempDic.Add("block_endDate", block_endDate);

            }
            catch (Exception ex)
            {

                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }
        /// <summary>
        /// 회원가입
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Set_Userinfo_Insert(JoinModel model)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;



            try
            {
                // Invalid input is logged through GetModelStateForLog and GetFormForLog, so pwd
                // and pwd2 are masked or dropped, unlike the SMS actions that log Request.Form as
                // received.
                if (!ModelState.IsValid)
                {
                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), GetModelStateForLog(), "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }
                // Empty passwords or an empty phone are rejected even when binding succeeded.
                if (String.IsNullOrEmpty(model.pwd) || String.IsNullOrEmpty(model.pwd2) || String.IsNullOrEmpty(model.phone))
                {
                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), GetModelStateForLog(), "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }
                // The two password fields must match exactly; a mismatch gives
                // RESULT_NOT_CHECK_PASSWORD and a log row with the detail "pwd error".
                if (model.pwd != model.pwd2)
                {
                    tempDic.Add("ResultCode", ErrorCode.RESULT_NOT_CHECK_PASSWORD);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.RESULT_NOT_CHECK_PASSWORD, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "pwd error", "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }

                UserDac user = new UserDac();
                // The SMS code must be confirmed for this auth_idx and phone before an account is
                // created. Any procedure result other than 1 is reported as RESULT_SMS_AUTH, while
                // the raw value goes into the log row.
                int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);
                if (auth_result != 1)
                {
                    tempDic.Add("ResultCode", ErrorCode.RESULT_SMS_AUTH);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert(auth_result, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "auth_result != 1", "web", "auth_result", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }
                // Null email and app_id are turned into empty strings before the insert procedure
                // receives them.
                if (String.IsNullOrEmpty(model.email)) model.email = "";
                model.app_id = String.IsNullOrEmpty(model.app_id) ? "" : model.app_id;

                int u_idx;
                // The password is passed to the insert procedure as posted; u_idx comes back
                // through the out argument and is only read when the result is 1.
                int result = user.Usp_Web_Set_Userinfo_Insert(model.pwd, model.phone, model.birth_year, model.birth_month, model.birth_day, model.email, model.sex, model.addr, model.device_id, model.app_id, model.os_type, out u_idx);
                // A failed insert returns the procedure's own code, not an ErrorCode mapping, and
                // logs it.
                if (result != 1)
                {
                    tempDic.Add("ResultCode", result);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert(result, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);
                    return Content(resultCont);
                }
                tempDic.Add("ResultCode", result);
                tempDic.Add("u_idx", u_idx);
                


            }
            catch (Exception ex)
            {
                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(),clientIP);
            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }
        /// <summary>
        /// 로그인
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Set_Userinfo_Login(LoginModel model)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;
            try
            {

                if (!ModelState.IsValid)
                {
                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), GetModelStateForLog(), "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }

                UserDac user = new UserDac();

                // Login always requires a confirmed SMS code in addition to the password.
                int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);


                // This rejection returns RESULT_SMS_AUTH without writing a log row, unlike the
                // check failure in Set_Userinfo_Insert.
                if (auth_result != 1)
                {
                    tempDic.Add("ResultCode", ErrorCode.RESULT_SMS_AUTH);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    return Content(resultCont);
                }
                // ResultData starts at -1 and receives the account index from the login procedure;
                // it is returned only on success.
                int ResultData = -1;
                model.app_id = String.IsNullOrEmpty(model.app_id) ? "" : model.app_id;
                // new_phone is passed next to phone, so the login procedure receives both numbers
                // from the request.
                int result = user.Usp_Web_Set_Userinfo_Login(model.pwd, model.phone, model.new_phone, model.device_id, model.app_id, model.os_type, out ResultData);



                // ResultCode is added before the branch so that a failure response carries the
                // procedure's raw code.
                tempDic.Add("ResultCode", result);
                if (result != 1)
                {
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert(result, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);
                    return Content(resultCont);
                }
                tempDic.Add("u_idx", ResultData);



            }
            catch (Exception ex)
            {
                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);
            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }
        /// <summary>
        /// 임시회원가입
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ContentResult Set_Userinfo_Tempuser_Join(JoinTempModel model)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;
            try
            {
                // An invalid model does not return early: the else branch logs it and falls
                // through to the shared tail, which still returns the array with INVALID_ARGUMENT.
                if (ModelState.IsValid)
                {
                    // Unlike Set_Userinfo_Insert, there is no empty-value check before this
                    // comparison; two null passwords compare equal and pass it.
                    if (model.pwd != model.pwd2)
                    {

                        tempDic.Add("ResultCode", ErrorCode.RESULT_NOT_CHECK_PASSWORD);
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert((int)ErrorCode.RESULT_NOT_CHECK_PASSWORD, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "pwd error", "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);

                        return Content(resultCont);
                    }

                    UserDac user = new UserDac();

                    // A failed SMS check returns RESULT_SMS_AUTH without a log row.
                    int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);

                    if (auth_result != 1)
                    {
                        tempDic.Add("ResultCode", ErrorCode.RESULT_SMS_AUTH);
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        return Content(resultCont);
                    }
                    model.app_id = String.IsNullOrEmpty(model.app_id) ? "" : model.app_id;
                    // The existing temporary account identified by model.u_idx receives the
                    // profile, password and device fields; the procedure returns only a status
                    // code.
                    int result = user.Usp_Web_Set_Userinfo_Tempuser_Join(model.u_idx, model.pwd, model.phone, model.birth_year, model.birth_month, model.birth_day, model.email, model.sex, model.addr, model.device_id, model.app_id, model.os_type);
                    if (result != 1)
                    {
                        tempDic.Add("ResultCode", result);
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert(result, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "ResultCode != 1", "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);
                        return Content(resultCont);
                    }

                    tempDic.Add("ResultCode", result);
                    // The echoed u_idx is the one the client posted, since the procedure gives
                    // back no index.
                    tempDic.Add("u_idx", model.u_idx);
                }
                else
                {
                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented),GetModelStateForLog(), "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);
                }



            }
            catch (Exception ex)
            {
                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);
            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }
        /// <summary>
        /// 임시회원 전활번호변경
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ContentResult Set_Userinfo_Tempuser_Transfer(JoinTemptransferModel model)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {


                    UserDac user = new UserDac();

                    // The code is checked against the current phone, the one that received the
                    // SMS, before the account is moved to new_phone.
                    int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);

                    if (auth_result != 1)
                    {
                        tempDic.Add("ResultCode", ErrorCode.RESULT_SMS_AUTH);
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        return Content(resultCont);
                    }

                    model.app_id = String.IsNullOrEmpty(model.app_id) ? "" : model.app_id;
                    int u_idx;
                    // The result is returned whatever its value, together with the out u_idx, so
                    // the client must inspect ResultCode itself. No failure log row is written
                    // here.
                    int result = user.Usp_Web_Set_Userinfo_Tempuser_Transfer(model.u_idx, model.pwd, model.phone, model.new_phone, model.device_id, model.app_id, model.os_type, out u_idx);
                    tempDic.Add("ResultCode", result);
                    tempDic.Add("u_idx", u_idx);
                }
                else
                {
                    // As in the temp join, an invalid model is logged and then reaches the shared
                    // tail with INVALID_ARGUMENT.
                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented),GetModelStateForLog(), "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);
                }

            }
            catch (Exception ex)
            {
                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", requestController + "/" + MethodBase.GetCurrentMethod().Name, GetFormForLog(), Request.QueryString.ToString(), clientIP);
            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }

        /// <summary>
        /// 회원정보 검색
        /// </summary>
        /// <param name="u_idx"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Get_Userinfo(int u_idx)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;
            try
            {
                // Zero is the only u_idx rejected here; any other value is queried as is.
                if (u_idx == 0)
                {

                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    objList.Add(tempDic);
                    resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "idx error", "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                    return Content(resultCont);
                }

                UserDac user = new UserDac();
                // ResultCode is 1 whatever the row count, so an unknown u_idx yields 1 with an
                // empty ResultData table; callers must check that the table has rows.
                System.Data.DataTable dt = user.Usp_Web_Get_Userinfo_By_idx(u_idx);
                tempDic.Add("ResultCode", 1);
                tempDic.Add("ResultData", dt);

            }
            catch (Exception ex)
            {
                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }
        /// <summary>
        /// 유저 hold
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Set_Userinfo_Hold(UserHoldModel model)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;
            try
            {

                if (ModelState.IsValid)
                {
                    // The SMS fields are required even when binding succeeded: a zero auth_idx or
                    // an empty code or phone gives INVALID_ARGUMENT.
                    if (model.auth_idx == 0 || String.IsNullOrEmpty(model.auth_num) || String.IsNullOrEmpty(model.phone))
                    {
                        tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                        return Content(resultCont);
                    }
                    UserDac user = new UserDac();

                    // The hold request needs a confirmed SMS code for this auth_idx and phone.
                    int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);

                    if (auth_result != 1)
                    {
                        // This action reports a failed check as LZP_AUTHSMS_FAIL, while the join
                        // and login flows use RESULT_SMS_AUTH.
                        tempDic.Add("ResultCode", ErrorCode.LZP_AUTHSMS_FAIL);//-30000
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert((int)ErrorCode.LZP_AUTHSMS_FAIL, JsonConvert.SerializeObject(tempDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                        return Content(resultCont);
                    }
                    // The hold procedure identifies the account by phone only; ResultCode is set
                    // before the branch so that failures report the procedure's code.
                    int result = user.Usp_Web_Set_Userinfo_Hold(model.phone);
                    tempDic.Add("ResultCode", result);
                    if (result != 1)
                    {
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        // The log row for a failed hold uses the literal -30000 as its code, not
                        // the procedure result; the result appears only inside the logged response
                        // JSON.
                        new LogDac().Usp_Web_Log_insert(-30000, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "ResultCode != 1", "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                        return Content(resultCont);
                    }
                }
                else
                {
                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }

            }
            catch (Exception ex)
            {
                tempDic.Add("ResultCode", ErrorCode.SYSTEM_ERROR);
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }

        /// <summary>
        /// 임시비밀번호변경
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_Userinfo_TempPassword_update(UserTempPwdUpdateModel model)
        {
            var clientIP = Request.UserHostAddress;
            var requestController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> objList = new List<object>();
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            string resultCont = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {
                    // These are the same required-field rules as Set_Userinfo_Hold, but the phone
                    // comes from auth_phone.
                    if (model.auth_idx == 0 || String.IsNullOrEmpty(model.auth_num) || String.IsNullOrEmpty(model.auth_phone))
                    {
                        tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                        return Content(resultCont);
                    }
                    UserDac user = new UserDac();

                    // The password is only reset after the SMS code for auth_idx and auth_phone is
                    // confirmed.
                    int auth_result = user.Usp_Web_Get_Auth_Check(model.auth_idx, model.auth_phone, model.auth_num);

                    if (auth_result != 1)
                    {
                        tempDic.Add("ResultCode", ErrorCode.LZP_AUTHSMS_FAIL);//-30000
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert((int)ErrorCode.LZP_AUTHSMS_FAIL, JsonConvert.SerializeObject(tempDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                        return Content(resultCont);
                    }

                    string tempPassword = string.Empty;
                    // The procedure receives the same auth values again and returns the new
                    // temporary password through the out argument; the password is not placed in
                    // the response.
                    int result = user.Usp_Web_Set_Userinfo_TempPassword_update(model.auth_idx, model.auth_phone, model.auth_num, out tempPassword);
                    tempDic.Add("ResultCode", result);
                    if (result != 1)
                    {
                        objList.Add(tempDic);
                        resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
                        // As in the hold action, the failure log row uses the literal -30000 as
                        // its code.
                        new LogDac().Usp_Web_Log_insert(-30000, JsonConvert.SerializeObject(tempDic, Formatting.Indented), "ResultCode != 1", "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);

                        return Content(resultCont);
                    }
                    ///이메일발송
                    NihEmail email = new NihEmail();
                    // The temporary password is mailed to model.userMail. That address comes from
                    // the request and is not compared with any stored account data here.
                    int sendEmail = email.SendTempPassword(model.userMail, tempPassword);
                    // A negative mail result is reported through ResultCode after the password has
                    // already been changed; otherwise ResultCode becomes the mail sender's return
                    // value.
                    if (sendEmail < 0)
                    {
                        tempDic["ResultCode"] = "이메일 발솔 실패";
                        return Content(JsonConvert.SerializeObject(tempDic));
                    }
                    tempDic["ResultCode"] = sendEmail;
                    return Content(JsonConvert.SerializeObject(tempDic));
                }
                else
                {
                    // Invalid input is logged and then reaches the shared tail below, which
                    // returns the array form with INVALID_ARGUMENT.
                    tempDic.Add("ResultCode", ErrorCode.INVALID_ARGUMENT);
                    new LogDac().Usp_Web_Log_insert((int)ErrorCode.INVALID_ARGUMENT, JsonConvert.SerializeObject(tempDic, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                // The indexer is used instead of Add, so an exception thrown after ResultCode was
                // set replaces that value rather than failing on a duplicate key.
                tempDic["ResultCode"] = ErrorCode.SYSTEM_ERROR;
                new LogDac().Usp_Web_Log_insert((int)ErrorCode.SYSTEM_ERROR, JsonConvert.SerializeObject(tempDic, Formatting.Indented), ex.Message, "web", "Exception", requestController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }
            objList.Add(tempDic);
            resultCont = JsonConvert.SerializeObject(objList, Formatting.Indented);
            return Content(resultCont);
        }
        /// <summary>
        /// Sends a fixed message through MailLib.sendMsSmtp and returns either its result or the
        /// exception message as JSON. AllowGet is needed because MVC refuses to write a JsonResult
        /// to a GET request without it.
        /// </summary>
        public JsonResult email()
        {
            try
            {
                MailLib ml = new MailLib();
                int result = ml.sendMsSmtp("tester@mail.example", "샘플앱 임시 비밀번호", "임시 비밀번호 [aaaaaa]</br> 로그인 후 비밀번호를 변경 해 주세요.");
                return Json(new { ResultCode = result }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { ResultCode = ex.Message }, JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// 보안 난수 (minValue 이상 maxValue 미만)
        /// </summary>
        private static int SecureRandomNext(int minValue, int maxValue)
        {
            // The maxValue bound is exclusive, and callers must pass maxValue above minValue,
            // since the difference is cast to uint. Every call site uses (1, 99940), giving range
            // 99939 and results from 1 to 99939.
            uint range = (uint)(maxValue - minValue);
            if (range == 0) return minValue;
            // limit is the largest multiple of range that does not exceed uint.MaxValue, so values
            // below it spread evenly over every residue. For range 99939: uint.MaxValue % 99939 is
            // 88770, limit is 4294878525, and the 88770 highest values are redrawn to avoid bias
            // toward small results.
            uint limit = uint.MaxValue - uint.MaxValue % range;
            byte[] buffer = new byte[4];
            uint value;
            // A new RNGCryptoServiceProvider is created for each call and disposed when the loop
            // ends; each pass draws four random bytes and reads them as one unsigned 32-bit value.
            using (var rng = new RNGCryptoServiceProvider())
            {
                // Rejection loop: a draw at or above limit is discarded and replaced. With range
                // 99939, a draw is rejected with a chance of about 1 in 48000.
                do
                {
                    rng.GetBytes(buffer);
                    value = BitConverter.ToUInt32(buffer, 0);
                } while (value >= limit);
            }
            // The remainder lies in 0 to range-1, so adding minValue gives minValue to maxValue-1.
            // For example, a draw of 99940 with range 99939 gives remainder 1, so the result is 2.
            return (int)(value % range) + minValue;
        }

        /// <summary>
        /// 로그용 Form (비밀번호 제외)
        /// </summary>
        private string GetFormForLog()
        {
            // ParseQueryString(string.Empty) yields an empty writable collection whose ToString
            // renders URL-encoded key=value pairs, the same text form Request.Form.ToString()
            // gives. Copying into it leaves the request's own form untouched.
            var form = HttpUtility.ParseQueryString(string.Empty);
            form.Add(Request.Form);
            foreach (var key in SecretFormKeys)
            {
                // Setting a key replaces all of its values with the mask; keys that were not
                // posted stay absent instead of being added with "***".
                if (form[key] != null) form[key] = "***";
            }
            return form.ToString();
        }

        /// <summary>
        /// 로그용 ModelState (비밀번호 제외)
        /// </summary>
        private string GetModelStateForLog()
        {
            // ModelState entries whose key is exactly pwd or pwd2 are skipped, because their
            // values hold the attempted raw input. The remaining values, with their attempted
            // values and errors, are serialized as indented JSON without their keys.
            var values = ModelState.Where(s => Array.IndexOf(SecretFormKeys, s.Key) < 0).Select(s => s.Value);
            return JsonConvert.SerializeObject(values, Formatting.Indented);
        }

    }
}
