/*
 * Serves POST endpoints that page through a user's min, coin, coupon and donation history and
 * delete single entries from the coupon, min and coin lists. Each action reads u_idx and either
 * page or history_idx, checks ModelState, calls one HistoryDac stored-procedure wrapper and fills
 * a dictionary that always gets a ResultCode, plus data on success. Invalid input and thrown
 * exceptions both become an error ResultCode in the body, and are logged through LogDac with the
 * route, form, query string and client IP. Every response is a JSON array with that one dictionary
 * inside. Nothing is shared between actions: each call builds its own DAC, dictionary and list.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Web.Mvc;
using Velveria.Framework.DataValue;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;

namespace web.velveria.co.kr.Controllers
{
    /// <summary>
    /// The controller declares no fields, so it holds no state between requests. Every action
    /// creates its own HistoryDac and LogDac instances for the call it is serving.
    /// </summary>
    public class HistoryController : Controller
    {
        // min 이체 거래 내역
        [HttpPost]
        public ContentResult Get_History_min_List(int u_idx, int page = 1)
        {
            // Returns one page of min transfer history as
            // [{"ResultCode":1,"ResultData":[rows],"totalpage":n}]. This action only passes u_idx
            // and page through, so the paging and the page count come from the procedure behind
            // the DAC. page defaults to 1 when the request omits it. Request.UserHostAddress is
            // the address the server sees the request coming from, and it is kept only for the log
            // calls.
            string clientIP = Request.UserHostAddress;
            // Reads the controller token from the route, e.g. "History". It is joined with the
            // reflected method name into a log tag such as "History/Get_History_min_List".
            string controllerName = this.ControllerContext.RouteData.Values["controller"].ToString(); // 컨트롤러 이름
            // The body is always an array holding the single result dictionary, so clients read
            // element 0 rather than a bare object.
            List<object> contentResult = new List<object>();
            // Keys added here become the JSON property names. ResultCode is set on every path
            // through the method, so a caller can branch on it alone.
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            string contentData = string.Empty;

            // Any exception is caught below and reported as UNDEFINED_ERROR_STATUS in a normal
            // response instead of an error page. This covers the DAC call, the serialization, and
            // the log call in the invalid branch.
            try
            {
                // ModelState holds the binding result for u_idx and page. A value that cannot be
                // converted to int, such as page=abc, makes it invalid, and then the DAC is never
                // called.
                if (ModelState.IsValid)
                {
                    // The DAC fills this through the out parameter, so the starting 0 is always
                    // replaced when the call returns normally.
                    int totalpage = 0;
                    Velveria.Framework.DataValue.History.HistoryDac dac = new Velveria.Framework.DataValue.History.HistoryDac();
                    // Json.NET serializes a DataTable as an array of row objects keyed by column
                    // name. A page with no rows therefore becomes "ResultData":[] and is still a
                    // success response.
                    System.Data.DataTable dt = dac.Usp_Web_Get_History_min_List(u_idx, page, out totalpage);
                    // ResultCode 1 is set whatever the table holds. Once the DAC call has
                    // returned, only a later exception can change the outcome.
                    resultJson.Add("ResultCode", 1);
                    resultJson.Add("ResultData", dt);
                    resultJson.Add("totalpage", totalpage);
                }
                else
                {
                    // The code is added before the log call so that the serialized resultJson
                    // stored in the log already shows what the client receives. Json.NET writes
                    // the enum as its numeric value because no string converter is configured.
                    resultJson.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS_PARAM);
                    // Logs the full ModelState entries, with their attempted values and errors,
                    // under category "param". The raw form, query string and client IP are stored
                    // with them so the failing request can be reconstructed.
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
                // When the DAC call throws, resultJson is still empty here, so this Add creates
                // the only ResultCode key.
                resultJson.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS);
                // Only exception.Message is logged, not the stack trace. The category "Exception"
                // keeps these entries apart from the "param" ones written for invalid input.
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

            // The dictionary is wrapped only after every branch has settled its keys. Success,
            // invalid input and exceptions therefore all produce the same one-element array shape.
            contentResult.Add(resultJson);
            // Indented formatting only adds whitespace to the response text. It does not change
            // the data the client parses.
            contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
            // Content(string) writes the JSON text as given, without a special status code. Errors
            // reach the client only through ResultCode.
            return this.Content(contentData);
        }

        // 코인 거래 내역 리스트
        [HttpPost]
        public ContentResult Get_History_Coin_List(int u_idx, int page = 1)
        {
            // Same contract as the min list, but the data comes from the coin transaction
            // procedure. A success returns [{"ResultCode":1,"ResultData":[rows],"totalpage":n}].
            string clientIP = Request.UserHostAddress;
            string controllerName = this.ControllerContext.RouteData.Values["controller"].ToString(); // 컨트롤러 이름
            List<object> contentResult = new List<object>();
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            string contentData = string.Empty;

            try
            {
                // When page is omitted, the default of 1 is bound. A request carrying only u_idx=7
                // therefore asks for the first page.
                if (ModelState.IsValid)
                {
                    int totalpage = 0;
                    Velveria.Framework.DataValue.History.HistoryDac dac = new Velveria.Framework.DataValue.History.HistoryDac();
                    // u_idx and page are forwarded without range checks. How page 0, negative
                    // pages or pages past the end behave is decided by the procedure.
                    System.Data.DataTable dt = dac.Usp_Web_Get_History_Coin_List(u_idx, page, out totalpage);
                    resultJson.Add("ResultCode", 1);
                    resultJson.Add("ResultData", dt);
                    resultJson.Add("totalpage", totalpage);
                }
                else
                {
                    // An invalid request gets only ResultCode, with no ResultData or totalpage
                    // keys. Clients must test the code before reading the data fields.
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
                // Reached when anything in the try throws. If the DAC call failed, no key has been
                // added yet and the body will hold just this code.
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

            // One tail is shared by the success, invalid-input and exception outcomes.
            contentResult.Add(resultJson);
            contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
            return this.Content(contentData);
        }

        // 쿠폰 거래 내역
        [HttpPost]
        public ContentResult Get_History_Coupon_List(int u_idx, int page = 1)
        {
            // Lists the user's coupon history one page at a time. The response keys and error
            // handling are the same as in the coin and min lists.
            string clientIP = Request.UserHostAddress;
            string controllerName = this.ControllerContext.RouteData.Values["controller"].ToString(); // 컨트롤러 이름
            List<object> contentResult = new List<object>();
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            string contentData = string.Empty;

            try
            {
                // Invalid binding skips the coupon procedure entirely and goes straight to the
                // parameter-error branch.
                if (ModelState.IsValid)
                {
                    int totalpage = 0;
                    Velveria.Framework.DataValue.History.HistoryDac dac = new Velveria.Framework.DataValue.History.HistoryDac();
                    // Example: u_idx=12&page=2 calls the coupon procedure with (12, 2). It returns
                    // that procedure's rows plus the page count it reports through totalpage.
                    System.Data.DataTable dt = dac.Usp_Web_Get_History_Coupon_List(u_idx, page, out totalpage);
                    resultJson.Add("ResultCode", 1);
                    resultJson.Add("ResultData", dt);
                    resultJson.Add("totalpage", totalpage);
                }
                else
                {
                    // UNDEFINED_ERROR_STATUS_PARAM is different from the UNDEFINED_ERROR_STATUS
                    // used for exceptions. This lets a client tell rejected input apart from a
                    // failure during processing.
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
                // Exceptions from the coupon procedure are reported with the same code and log
                // category as in the other list actions.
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

            // The coupon list result, or the error code, is wrapped and serialized here like every
            // other action.
            contentResult.Add(resultJson);
            contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
            return this.Content(contentData);
        }


        // 기부 거래 내역
        [HttpPost]
        public ContentResult Get_History_Donation_List(int u_idx, int page = 1)
        {
            // Donation history returns one extra value beside the page of rows:
            // [{"ResultCode":1,"ResultData":[...],"totalpage":n,"SumCoin":s}].
            string clientIP = Request.UserHostAddress;
            string controllerName = this.ControllerContext.RouteData.Values["controller"].ToString(); // 컨트롤러 이름
            List<object> contentResult = new List<object>();
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            string contentData = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    int totalpage = 0;
                    // Filled by the DAC through a second out parameter. Because it is an int, the
                    // sum reaches the client as a whole number.
                    int SumCoin = 0;
                    Velveria.Framework.DataValue.History.HistoryDac dac = new Velveria.Framework.DataValue.History.HistoryDac();
                    // Both out values are assigned by the same procedure call, so totalpage and
                    // SumCoin always come from one query.
                    System.Data.DataTable dt = dac.Usp_Web_Get_History_Donation_List(u_idx, page, out totalpage, out SumCoin);
                    resultJson.Add("ResultCode", 1);
                    resultJson.Add("ResultData", dt);
                    resultJson.Add("totalpage", totalpage);
                    // SumCoin is only present on success. Invalid-input and exception responses
                    // carry ResultCode alone.
                    resultJson.Add("SumCoin", SumCoin);
                }
                else
                {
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

        // 마이월렛 > 거래내역 > 쿠폰 리스트 삭제
        [HttpPost]
        public ContentResult Set_History_Coupon_Delete(int u_idx, string history_idx)
        {
            // Deletes one coupon history entry for u_idx. ResultCode is the procedure's own return
            // value rather than a fixed 1, so the client sees exactly what the procedure reported.
            string clientIP = Request.UserHostAddress;
            string controllerName = this.ControllerContext.RouteData.Values["controller"].ToString(); // 컨트롤러 이름
            List<object> contentResult = new List<object>();
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            string contentData = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    Velveria.Framework.DataValue.History.HistoryDac dac = new Velveria.Framework.DataValue.History.HistoryDac();
                    // history_idx is bound as a string and handed to the DAC unchanged. Its
                    // accepted format is whatever the procedure takes, because nothing here parses
                    // it.
                    int result = dac.Usp_Web_Set_History_Coupon_Delete(u_idx, history_idx);
                    resultJson.Add("ResultCode", result);
                    // Any result other than 1 counts as a failed delete. The response is built and
                    // logged inside this block, and the method returns early without reaching the
                    // shared tail.
                    if (result != 1)
                    {
                        contentResult.Add(resultJson);
                        // The early return builds the same one-element array as the shared tail,
                        // so failures keep the usual response shape.
                        contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
                        // Logged as UNDEFINED_ERROR_METHOD_STATUS with the fixed detail
                        // "ResultCode != 1". The procedure's actual code can be read from the
                        // serialized resultJson passed alongside.
                        new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_METHOD_STATUS
                                                                                           , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                           , "ResultCode != 1"
                                                                                           , "web"
                                                                                           , "param"
                                                                                           , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                           , Request.Form.ToString()
                                                                                           , Request.QueryString.ToString()
                                                                                           , clientIP
                        );


                        // Returns the array holding the procedure's non-1 code, e.g.
                        // [{"ResultCode":0}] when the procedure returned 0.
                        return this.Content(contentData);
                    }
                }
                else
                {
                    // Invalid binding, such as a non-numeric u_idx, never reaches the delete
                    // procedure.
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
                // The indexer is used instead of Add, so a ResultCode already stored from the
                // delete result is overwritten with UNDEFINED_ERROR_STATUS.
                resultJson["ResultCode"] = Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_STATUS;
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

            // Reached after a delete that returned 1, after invalid input, or after a caught
            // exception.
            contentResult.Add(resultJson);
            contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
            return this.Content(contentData);
        }

        // 마이월렛 > 거래내역 > min 리스트 삭제
        [HttpPost]
        public ContentResult Set_History_Min_Delete(int u_idx, string history_idx)
        {
            // Deletes one min history entry. The flow matches the coupon delete: the procedure's
            // code is returned, and anything but 1 is logged and returned early.
            string clientIP = Request.UserHostAddress;
            string controllerName = this.ControllerContext.RouteData.Values["controller"].ToString(); // 컨트롤러 이름
            List<object> contentResult = new List<object>();
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            string contentData = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    Velveria.Framework.DataValue.History.HistoryDac dac = new Velveria.Framework.DataValue.History.HistoryDac();
                    // Example: u_idx=3&history_idx=15 calls the min delete procedure with (3,
                    // "15"). If it returns 0, the client receives [{"ResultCode":0}] and a log row
                    // is written.
                    int result = dac.Usp_Web_Set_History_Min_Delete(u_idx, history_idx);
                    resultJson.Add("ResultCode", result);
                    // A return value of 1 is the only one treated as success. It skips this block
                    // and goes on to the shared tail.
                    if (result != 1)
                    {
                        contentResult.Add(resultJson);
                        contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
                        new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_METHOD_STATUS
                                                                                           , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                           , "ResultCode != 1"
                                                                                           , "web"
                                                                                           , "param"
                                                                                           , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                           , Request.Form.ToString()
                                                                                           , Request.QueryString.ToString()
                                                                                           , clientIP
                        );


                        // The early return keeps the shared tail from adding the dictionary to
                        // contentResult a second time.
                        return this.Content(contentData);
                    }
                }
                else
                {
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
                // When the delete procedure itself throws, resultJson is still empty, so this Add
                // creates the only ResultCode key.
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

            // The successful delete's code 1, or the parameter error code, is serialized here.
            contentResult.Add(resultJson);
            contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
            return this.Content(contentData);
        }

        // 마이월렛 > 거래내역 > 코인 리스트 삭제
        [HttpPost]
        public ContentResult Set_History_Coin_Delete(int u_idx, string history_idx)
        {
            // Deletes one coin history entry in the same pattern as the other two delete actions.
            // The procedure's code is returned, and a non-1 result is logged under
            // UNDEFINED_ERROR_METHOD_STATUS.
            string clientIP = Request.UserHostAddress;
            string controllerName = this.ControllerContext.RouteData.Values["controller"].ToString(); // 컨트롤러 이름
            List<object> contentResult = new List<object>();
            Dictionary<string, object> resultJson = new Dictionary<string, object>();
            string contentData = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    Velveria.Framework.DataValue.History.HistoryDac dac = new Velveria.Framework.DataValue.History.HistoryDac();
                    // The procedure alone decides whether the entry exists and belongs to u_idx.
                    // This action reacts only to the number it returns.
                    int result = dac.Usp_Web_Set_History_Coin_Delete(u_idx, history_idx);
                    resultJson.Add("ResultCode", result);
                    // A failed coin delete is logged with the raw form, because this action posts
                    // no password fields.
                    if (result != 1)
                    {
                        contentResult.Add(resultJson);
                        contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
                        new Velveria.Framework.DataValue.Log.LogDac().Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.UNDEFINED_ERROR_METHOD_STATUS
                                                                                           , JsonConvert.SerializeObject(resultJson, Formatting.Indented)
                                                                                           , "ResultCode != 1"
                                                                                           , "web"
                                                                                           , "param"
                                                                                           , controllerName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name
                                                                                           , Request.Form.ToString()
                                                                                           , Request.QueryString.ToString()
                                                                                           , clientIP
                        );


                        return this.Content(contentData);
                    }
                }
                else
                {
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
                // Exceptions during the coin delete get the same code and log layout as everywhere
                // else in this controller.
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

            // Shared tail for a successful coin delete, invalid input and caught exceptions.
            contentResult.Add(resultJson);
            contentData = JsonConvert.SerializeObject(contentResult, Newtonsoft.Json.Formatting.Indented);
            return this.Content(contentData);
        }

    }
}
