/*
 * Serves POST actions for a client app: a version lookup by OS type, reading and creating user
 * records, updating an app id, check-in, check-update and check-out calls, and user setting
 * updates. Each action first reads the caller's address and the controller's route name, then
 * checks its input (an empty string, a zero id, or ModelState). It then calls a new AppDac or
 * UserDac and answers with an anonymous JSON object whose ResultCode field carries the outcome, 1
 * being treated as success. Failures, and rejected input in most actions, go to
 * LogDac.Usp_Web_Log_insert with a code, a category, "controller/action", the raw form and query
 * strings and the caller's address. User rows are turned into UserInfoViewModel by the one shared
 * private helper, and no other state is kept between requests.
 */
using web.velveria.co.kr.Models;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Security.Principal;
using Velveria.Framework.DataValue.App;
using Velveria.Framework.DataValue.Log;
using Velveria.Framework.DataValue.User;

namespace web.velveria.co.kr.Controllers
{
    /// <summary>
    /// Actions hold no fields, so every request builds its own data-access and log objects and
    /// nothing carries over between calls.
    /// </summary>
    public class AppController : Controller
    {

        /// <summary>
        /// Returns the first version row for os_type, or a ParameterNULL code when os_type is
        /// missing or empty.
        /// </summary>
        [HttpPost]
        public JsonResult Get_AppVersionCheck(string os_type)
        {
            // The address and the route's controller name are read before the try so the
            // validation branch and the catch can both put them in the log entry.
            string user_ip = Request.UserHostAddress;
            string path = ControllerContext.RouteData.Values["controller"].ToString();

            // Starts at 1 and is only changed to the Exception code in the catch, so a successful
            // lookup always reports 1 even when no row is found.
            int ResultCode = 1;

            // Both null and "" count as missing here, so a client sending an empty form field gets
            // the same answer as one sending nothing.
            if(string.IsNullOrEmpty(os_type))
            {
                // The message category is "param" for input errors and "Exception" for thrown
                // ones; the location string is built as controller name plus "/" plus this
                // action's name, for example "App/Get_AppVersionCheck".
                new LogDac().Usp_Web_Log_insert(
               (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL,
               Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL.ToString(),
               "os_type error",
               "web", "param", path + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), user_ip);

                // The enum member itself is placed in the response, unlike the success path, which
                // sends the plain int.
                return Json(new { ResultCode = Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL }, JsonRequestBehavior.AllowGet);
            }

            try
            {
                AppDac app = new AppDac();               

                // FirstOrDefault keeps only the first row; an empty result gives a null model,
                // which is sent as a null item with ResultCode 1. Field<DateTime> throws on a
                // DBNull version_update_date, which lands in the catch below.
                OsVersionViewModel model = app.Usp_Web_Get_AppVersionCheck(os_type).AsEnumerable()
                    .Select(row => new OsVersionViewModel
                    {
                        version = row.Field<string>("version"),
                        version_update_date = row.Field<DateTime>("version_update_date"),
                        version_description = row.Field<string>("version_description"),
                        os_type = row.Field<string>("os_type"),
                        version_status = row.Field<string>("version_status"),
                        version_display = row.Field<string>("version_display")
                    }).FirstOrDefault();

                // Returning inside the try means the final return below is reached only after the
                // catch has run.
                return Json(new
                {
                    ResultCode = ResultCode,
                    item = model
                }, JsonRequestBehavior.AllowGet);
            }
            catch(Exception ex)
            {
                // Set before logging so the shared return at the end sends the Exception code.
                ResultCode = (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception;
                new LogDac().Usp_Web_Log_insert(
                  (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception,
                  Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception.ToString(),
                  ex.Message,
                  "web",
                  "Exception",
                  path + "/" + MethodBase.GetCurrentMethod().Name,
                  Request.Form.ToString(),
                  Request.QueryString.ToString(),
                  user_ip);
            }

            // Reached only from the catch, so this response never carries an item field.
            return Json(new { ResultCode = ResultCode }, JsonRequestBehavior.AllowGet);
        }

        
        /// <summary>
        /// Looks up one user by index and maps the row through GetUserInfoViewModel.
        /// </summary>
        [HttpPost]
        public ActionResult Get_Userinfo(int u_idx)
        {
            // Stays 1 on success, whether or not a user row exists.
            int ResultCode = 1;

            string user_ip = Request.UserHostAddress;
            string path = ControllerContext.RouteData.Values["controller"].ToString();

            // Zero is the default for an int action parameter, so a request that leaves out u_idx
            // is turned away here; unlike the other checks, this branch writes no log entry.
            if(u_idx == 0)
            {
                return Json(new { ResultCode = Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL }, JsonRequestBehavior.AllowGet);
            }

            try
            {
                UserDac user = new UserDac();

                // The same helper is used by Set_Userinfo_Tempuser_Insert, so a change to the
                // mapped columns affects both actions.
                DataTable dt = user.Usp_Web_Get_Userinfo_By_idx(u_idx);
                // An empty table yields a null model rather than an error.
                UserInfoViewModel model = GetUserInfoViewModel(dt);
                
                return Json(new
                {
                    ResultCode = ResultCode,
                    item = model
                }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ResultCode = (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception;
                // Here the second argument is the numeric code as text rather than the enum name
                // used by the sibling actions.
                new LogDac().Usp_Web_Log_insert(
                (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception,
                ResultCode.ToString(),
                ex.Message,
                "web",
                "Exception",
                path + "/" + MethodBase.GetCurrentMethod().Name,
                Request.Form.ToString(),
                Request.QueryString.ToString(), 
                user_ip);

            }

            // Only the catch path falls through to this return.
            return Json(new { ResultCode = ResultCode }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Registers or finds a temporary user for a device and OS type, with app_id defaulting to
        /// "" when the client leaves it out.
        /// </summary>
        [HttpPost]
        public JsonResult Set_Userinfo_Tempuser_Insert(string device_id, string os_type, string app_id = "")
        {
            string user_ip = Request.UserHostAddress;
            string path = ControllerContext.RouteData.Values["controller"].ToString();

            // With plain string parameters ModelState can only fail on binding problems, so a
            // missing device_id or os_type still passes and reaches the procedure as null.
            if (ModelState.IsValid)
            {
                try
                {
                    UserDac user = new UserDac();

                    int Otype = 0;
                    int uIdx = 0;

                    // The procedure fills uIdx and Otype through out parameters and also returns
                    // the user rows; the argument order here is device_id, app_id, os_type, which
                    // differs from the action's own parameter order.
                    DataTable dt = user.Usp_Web_Set_Userinfo_Tempuser_Insert(device_id,app_id, os_type, out uIdx, out Otype);
                    // Mapping happens after the out values are set, so a mapping error loses them
                    // and ends in the catch.
                    UserInfoViewModel model = GetUserInfoViewModel(dt);

                    // ResultCode here is the user index from the procedure, not a fixed status
                    // code, so a client reads the new or found user's id from this field.
                    return Json(new
                    {
                        ResultCode = uIdx,
                        Otype = Otype,
                        user = model
                    }, JsonRequestBehavior.AllowGet);

                }
                catch (Exception ex)
                {
                    new LogDac().Usp_Web_Log_insert(
                    (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception,
                    Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception.ToString(),
                    ex.Message,
                    "web",
                    "Exception",
                    path + "/" + MethodBase.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    user_ip);

                    // Every branch of this action returns directly, so no shared return follows
                    // the if/else.
                    return Json(new { ResultCode = Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception }, JsonRequestBehavior.AllowGet);
                }
            }
            else
            {
                // The invalid ModelState entries are serialized to indented JSON and stored as the
                // log message, giving the binding errors for each field.
                new LogDac().Usp_Web_Log_insert(
                  (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL,
                  Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL.ToString(),
                  JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                  "web",
                  "param",
                  path + "/" + MethodBase.GetCurrentMethod().Name,
                  Request.Form.ToString(),
                  Request.QueryString.ToString(),
                  user_ip);

                return Json(new { ResultCode = Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Sets the app id for a user and reports the procedure's own return value.
        /// </summary>
        [HttpPost]
        public JsonResult Set_Appid_update(string app_id, int u_idx)
        {
            string user_ip = Request.UserHostAddress;
            string path = ControllerContext.RouteData.Values["controller"].ToString();

            // Starts at 0; if the procedure throws before assigning, the final return sends 0,
            // while a throw after assignment sends whatever the procedure had returned.
            int ResultCode = 0;

            if (ModelState.IsValid)
            {
                try
                {
                    UserDac user = new UserDac();

                    // Any value other than 1 is logged below but still sent back unchanged to the
                    // client.
                    ResultCode = user.Usp_Web_Set_Appid_update(u_idx, app_id);

                    // The procedure's result is used as both the numeric code and the text code in
                    // the log entry.
                    if (ResultCode != 1)
                    {
                        new LogDac().Usp_Web_Log_insert(
                                    ResultCode,
                                    ResultCode.ToString(),
                                    "ResultCode != 1",
                                    "web",
                                    "param",
                                    path + "/" + MethodBase.GetCurrentMethod().Name,
                                    Request.Form.ToString(),
                                    Request.QueryString.ToString(),
                                    user_ip);
                    }

                    return Json(new { ResultCode = ResultCode }, JsonRequestBehavior.AllowGet);   
                }
                catch (Exception ex)
                {
                    // This catch sets no code of its own, so the response at the end carries the
                    // current ResultCode.
                    new LogDac().Usp_Web_Log_insert(
                    (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception,
                    Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception.ToString(),
                    ex.Message,
                    "web",
                    "Exception",
                    path + "/" + MethodBase.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    user_ip);
                }
            }
            else
            {
                // Assigned before logging so both the log entry and the final response use the
                // ParameterNULL value.
                ResultCode = (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL;
                new LogDac().Usp_Web_Log_insert(
                  ResultCode,
                  ResultCode.ToString(),
                  JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                  "web",
                  "param",
                  path + "/" + MethodBase.GetCurrentMethod().Name,
                  Request.Form.ToString(),
                  Request.QueryString.ToString(),
                  user_ip
                  );
            }

            // Shared exit for the exception and invalid-input paths; the success path has already
            // returned inside the try.
            return Json(new { ResultCode = ResultCode }, JsonRequestBehavior.AllowGet);
        }
        
        /// <summary>
        /// Records a check-in from a beacon (uuid, major, minor) plus client IP, latitude,
        /// longitude and GPS flag, and returns the procedure's outcome with its out values.
        /// </summary>
        [HttpPost]
        public JsonResult Set_Check_Insert(CheckinModel model)
        {
            string user_ip = Request.UserHostAddress;
            string path = ControllerContext.RouteData.Values["controller"].ToString();

            // Declared outside the try and passed as an out argument, so the procedure always sets
            // it before it is read.
            string cardKey = string.Empty;

            if (ModelState.IsValid)
            {
                try
                {
                    AppDac app = new AppDac();

                    int Otype = 0;
                    string message = string.Empty;
                    string cafeName = string.Empty;

                    // The procedure returns the status code and fills Otype, message, cardKey and
                    // cafeName; all four reach the client even when the status is not 1.
                    int ResultCode = app.Usp_Web_Set_Check_Insert(model.u_idx, model.beacon_uuid, model.Major, model.Minor, model.check_ip, model.la, model.lo, model.gps_enable, out Otype, out message, out cardKey, out cafeName);

                    // A non-1 status is logged with an empty code string but does not stop the
                    // full response below.
                    if (ResultCode != 1)
                    {
                        new LogDac().Usp_Web_Log_insert(ResultCode,
                            "",
                            "ResultCode != 1",
                            "web",
                            "param",
                            path + "/" + MethodBase.GetCurrentMethod().Name,
                            Request.Form.ToString(),
                            Request.QueryString.ToString(),
                            user_ip);
                    }

                    return Json(new
                    {
                        ResultCode = ResultCode,
                        message = message,
                        cardKey = cardKey,
                        Otype = Otype,
                        cafeName = cafeName
                    }, JsonRequestBehavior.AllowGet);
                }
                catch (Exception ex)
                {
                    // Logs the Exception code and text without returning, so control falls to the
                    // final return.
                    new LogDac().Usp_Web_Log_insert(
                    (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception,string.Format("ResultCode = {0}",Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception),
                    ex.Message,
                    "web",
                    "Exception",
                    path + "/" + MethodBase.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    user_ip);
                }
            }
            else
            {
                // The code text is written as "ResultCode = " followed by the enum name, for
                // example "ResultCode = ParameterNULL".
                new LogDac().Usp_Web_Log_insert(
                  (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL,
                  string.Format("ResultCode = {0}", Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL),
                  JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                  "web",
                  "param",
                  path + "/" + MethodBase.GetCurrentMethod().Name,
                  Request.Form.ToString(),
                  Request.QueryString.ToString(),
                  user_ip);

                return Json(new { ResultCode = Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL }, JsonRequestBehavior.AllowGet);
            }

            // Reached only after the catch, answering with the Exception enum value.
            return Json(new { ResultCode = Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Updates an existing check-in, adding check_certkey to the check-in inputs, and reports
        /// coin totals and welcome-bonus values from the procedure.
        /// </summary>
        [HttpPost]
        public JsonResult Set_Check_Update(CheckUpdateModel model)
        {

            string user_ip = Request.UserHostAddress;
            string path = ControllerContext.RouteData.Values["controller"].ToString();

            string cardKey = string.Empty;

            if (ModelState.IsValid)
            {
                try
                {
                    AppDac app = new AppDac();                 
                
                    int Otype = 0;
                    string message = string.Empty;
                    string cafeName = string.Empty;
                    int coin;
                    int todayCoin;
                    int accCoin;
                    string welcomeMsgYn;
                    int welcomeMinute;
                    int welcomeAddCoin;
                    string email;

                    // Ten out values come back: email, Otype, cafeName, three coin counts, the
                    // welcome flag, minutes and bonus coins, cardKey and message; their order here
                    // must match the data-access method's signature.
                    int ResultCode = app.Usp_Web_Set_Check_Update(model.u_idx, model.beacon_uuid, model.Major, model.Minor, model.check_ip, model.check_certkey, model.la, model.lo, model.gps_enable, 
                        out email, out Otype, out cafeName, out coin, out todayCoin, out accCoin, out welcomeMsgYn, out welcomeMinute, out welcomeAddCoin, out cardKey, out message);

                    // On a non-1 status the procedure's message is put into the log text, for
                    // example "ResultCode = 3, error = <message>".
                    if (ResultCode != 1)
                    {
                        new LogDac().Usp_Web_Log_insert(
                            ResultCode,
                            string.Format("ResultCode = {0}, error = {1}", ResultCode, message),
                            "ResultCode != 1",
                            "web",
                            "param",
                            path + "/" + MethodBase.GetCurrentMethod().Name,
                            Request.Form.ToString(),
                            Request.QueryString.ToString(),
                            user_ip);

                        // A failed update sends only the status and message, so clients must not
                        // expect coin or cafe fields unless ResultCode is 1.
                        return Json(new {ResultCode = ResultCode, message = message }, JsonRequestBehavior.AllowGet);
                    }


                    // Full response only on status 1.
                    return Json(new
                    {
                        ResultCode = ResultCode,
                        Otype = Otype,
                        cafeName = cafeName,
                        coin = coin,
                        todayCoin = todayCoin,
                        accCoin = accCoin,
                        welcomeMsgYn = welcomeMsgYn,
                        welcomeMinute = welcomeMinute,
                        welcomeAddCoin = welcomeAddCoin,
                        cardKey = cardKey,
                        email = email
                    }, JsonRequestBehavior.AllowGet);
                }
                catch (Exception ex)
                {
                    // No return here; the Exception response is sent by the line after the
                    // if/else.
                    new LogDac().Usp_Web_Log_insert(
                        (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, "", ex.Message, "web","Exception",
                                 path + "/" + MethodBase.GetCurrentMethod().Name,
                                  Request.Form.ToString(),
                                  Request.QueryString.ToString(), user_ip);
                }
            }
            else
            {
                new LogDac().Usp_Web_Log_insert(
                  (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL,
                  string.Format("ResultCode = {0}", Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL),
                  JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                  "web",
                  "param",
                  path + "/" + MethodBase.GetCurrentMethod().Name,
                  Request.Form.ToString(),
                  Request.QueryString.ToString(),
                  user_ip);

                return Json(new { ResultCode = Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL }, JsonRequestBehavior.AllowGet);
            }

            // Shared exit after a caught exception.
            return Json(new { ResultCode = Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Ends a check-in with the same location and certificate inputs as the update and reports
        /// the time used and coins added.
        /// </summary>
        [HttpPost]
        public JsonResult Set_Check_Out(CheckOutModel model)
        {
            string user_ip = Request.UserHostAddress;
            string path = ControllerContext.RouteData.Values["controller"].ToString();

            if (ModelState.IsValid)
            {
                try
                {
                    AppDac app = new AppDac();

                    int coin;
                    string Otype;
                    int todayCoin;
                    int accCoin;
                    int useMinute;
                    string cafeName;
                    int addCoin;
                    string cardKey;
                    string message;

                    // Otype is a string in this action, while the check-in and update actions
                    // receive it as an int.
                    int ResultCode = app.Usp_Web_Set_Check_Out(model.u_idx, model.beacon_uuid, model.Major, model.Minor, model.check_ip, model.check_certkey, model.la, model.lo, model.gps_enable,out message, out coin,out Otype, out todayCoin, out accCoin, out useMinute, out cafeName, out addCoin, out cardKey);

                    // A non-1 status is logged with the numeric code only; the procedure's message
                    // is not written to the log here.
                    if (ResultCode != 1)
                    {
                        new LogDac().Usp_Web_Log_insert(
                            ResultCode,
                            string.Format("ResultCode = {0}", ResultCode),
                            "ResultCode != 1",
                            "web",
                            "param",
                            path + "/" + MethodBase.GetCurrentMethod().Name,
                            Request.Form.ToString(),
                            Request.QueryString.ToString(),
                            user_ip);

                        // Unlike the update action, a failed check-out sends back only ResultCode,
                        // without the message.
                        return Json(new { ResultCode = ResultCode }, JsonRequestBehavior.AllowGet);
                    }

                    // Sent only when the procedure returns 1.
                    return Json(new
                    {
                        ResultCode = ResultCode,
                        coin = coin,
                        Otype = Otype,
                        todayCoin = todayCoin,
                        accCoin = accCoin,
                        useMinute = useMinute,
                        cafeName = cafeName,
                        addCoin = addCoin,
                        cardKey = cardKey,
                        message = message 
                    }, JsonRequestBehavior.AllowGet);
                }
                catch (Exception ex)
                {
                    new LogDac().Usp_Web_Log_insert(
                    (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, 
                    "",
                    ex.Message,
                    "web",
                    "Exception",
                    path + "/" + MethodBase.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    user_ip);
                }
            }
            else
            {
                new LogDac().Usp_Web_Log_insert(
                  (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL,"",
                  JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                  "web",
                  "param",
                  path + "/" + MethodBase.GetCurrentMethod().Name,
                  Request.Form.ToString(),
                  Request.QueryString.ToString(),
                  user_ip);

                return Json(new { ResultCode = Velveria.Framework.Manager.EnumMgr.ErrorCode.ParameterNULL }, JsonRequestBehavior.AllowGet);
            }

            // Reached only after the catch has logged an exception.
            return Json(new { ResultCode = Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Updates a user's setting flags; each flag defaults to "" when the client leaves it out,
        /// and no ModelState check is made before calling the procedure.
        /// </summary>
        [HttpPost]
        public JsonResult Usp_Web_Set_User_Config_Update(int u_idx, string isNotice= "", string isPush = "", string isAutoExchangeCoin = "", string isAutoCheckin = "")
        {

            // 0 is sent only if the procedure itself returns 0; success and failure values
            // otherwise come from the procedure or the catch.
            int ResultCode = 0;
            string message = string.Empty;
            try
            {
                AppDac app = new AppDac();

                // The flags are passed through as received, so how an empty value is treated is up
                // to the procedure.
                ResultCode = app.Usp_Web_Set_User_Config_Update(u_idx, isNotice, isPush, isAutoExchangeCoin, isAutoCheckin);
            }
            catch(Exception ex)
            {
                // Uses -1 as the failure code rather than the shared Exception enum, and the
                // exception text is returned to the client in message.
                ResultCode = -1;
                message = ex.Message;
                new LogDac().Usp_Web_Log_insert(
                    (int)Velveria.Framework.Manager.EnumMgr.ErrorCode.Exception, 
                    "",
                    ex.Message,
                    "web",
                    "Exception",
                    "AppController/" + MethodBase.GetCurrentMethod().Name,
                     Request.Form.ToString(),
                     Request.QueryString.ToString(),
                     Request.UserHostAddress);
            }

            // message is empty unless an exception was caught.
            return Json(new { ResultCode = ResultCode, message = message }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// DataTable -> ViewModel
        /// </summary>
        private UserInfoViewModel GetUserInfoViewModel(DataTable dt)
        {
            // Only the first row is mapped; an empty table returns null. Field<int> and
            // Field<DateTime> throw on DBNull, so a null in u_status, min, coin, cafe_idx, regdate
            // or either delete date raises an exception that the calling action catches and logs.
            UserInfoViewModel model = dt.AsEnumerable()
                    .Select(row => new UserInfoViewModel
                    {
                        u_idx = row.Field<int>("u_idx"),
                        email = row.Field<string>("email"),
                        regdate = row.Field<DateTime>("regdate"),
                        phone = row.Field<string>("phone"),
                        device_id = row.Field<string>("device_id"),
                        app_id = row.Field<string>("app_id"),
                        u_status = row.Field<int>("u_status"),
                        DeleteRequestDate = row.Field<DateTime>("DeleteRequestDate"),
                        DeleteCompleteDate = row.Field<DateTime>("DeleteCompleteDate"),
                        addr = row.Field<string>("addr"),
                        birth_Year = row.Field<string>("birth_Year"),
                        birth_Month = row.Field<string>("birth_Month"),
                        birth_Day = row.Field<string>("birth_Day"),
                        sex = row.Field<string>("sex"),
                        os_type = row.Field<string>("os_type"),
                        min = row.Field<int>("min"),
                        coin = row.Field<int>("coin"),
                        cafe_idx = row.Field<int>("cafe_idx"),
                        cafe_logo = row.Field<string>("cafe_logo"),
                        isNotice = row.Field<string>("isNotice"),
                        isPush = row.Field<string>("isPush"),
                        isAutoExchangeCoin = row.Field<string>("isAutoExchangeCoin"),
                        isAutoCheckin = row.Field<string>("isAutoCheckin")
                    }).FirstOrDefault();
            

            return model;
        }
    }
}
