/*
 * Exposes POST endpoints that read paged coin lists and histories, and that exchange or spend a
 * user's coins. Each action hands its work to a CoinDac stored-procedure call. Every action
 * follows the same path: check ModelState, call the data layer, fill a dictionary with ResultCode
 * and the outputs, then wrap that dictionary in a one-element list and serialize it. Failed
 * binding, a non-1 result from a write procedure, and any caught exception are each written
 * through LogDac with the request's form, query string and client address. The password endpoint
 * passes those request strings through WithoutPassword so the pwd value is dropped before logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using Velveria.Framework.DataValue.Coin;
using Velveria.Framework.Manager;
using Velveria.Framework.DataValue.Log;

namespace web.velveria.co.kr.Controllers
{
    /// <summary>
    /// MVC controller with no fields; each action creates its own CoinDac and LogDac, so no state
    /// is shared between requests.
    /// </summary>
    public class CoinController : Controller
    {
        /// <summary>
        /// Returns the user's exchangeable coin rows for one page. The response is a JSON array
        /// holding one object, e.g. [{"ResultCode":1,"ResultData":[...],"totalpage":3}]; on a bad
        /// request or a caught exception the object holds only ResultCode.
        /// </summary>
        [HttpPost]
        public ContentResult Get_ExchangeableCoin_List(int u_idx, int page = 1)
        {
            // 기본 정보
            System.Collections.Generic.Dictionary<string, object> jsonItem = new Dictionary<string, object>();
            // The outer list is the serialized root, so clients read element 0 rather than a bare
            // object.
            List<object> item = new List<object>();
            try
            {
                // False when binding recorded errors for the action's parameters, such as a u_idx
                // value that is not an integer; the data layer is then skipped.
                if (ModelState.IsValid)
                {
                    int totalpage;

                    CoinDac dac = new CoinDac();
                    // totalpage is an out parameter filled by the data layer alongside the
                    // DataTable of rows for the requested page; page defaults to 1 when the
                    // request omits it.
                    System.Data.DataTable dt = dac.usp_Web_Get_ExchangeableCoin_List(u_idx, page, out totalpage);

                    // Newtonsoft serializes a DataTable as an array of row objects keyed by column
                    // name, so ResultData reaches the client as plain JSON rows.
                    jsonItem.Add("ResultCode", 1);
                    jsonItem.Add("ResultData", dt);
                    jsonItem.Add("totalpage", totalpage);
                }
                else
                {
                    // The enum value is stored as-is; Newtonsoft writes enums as their numeric
                    // value by default, which matches the int cast used for the log code below.
                    jsonItem.Add("ResultCode", EnumMgr.ErrorCode.BadRequest);

                    // Logs the bad request with the error code, the response built so far, the
                    // ModelState entries with their errors, the "web" and "param" tags, and the
                    // route's controller value joined to the method name, e.g.
                    // Coin/Get_ExchangeableCoin_List. It also logs the raw form and query strings
                    // and the client address.
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.BadRequest,
                        Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                        Newtonsoft.Json.JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        Request.UserHostAddress);
                }

            }
            catch (Exception ex)
            {
                // The indexer sets ResultCode whether or not an earlier step already added it.
                // Only ex.Message is logged, not the stack trace.
                jsonItem["ResultCode"] = EnumMgr.ErrorCode.ServerError;

                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ServerError,
                    Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                    ex.Message,
                    "web",
                    "Exception",
                    ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    Request.UserHostAddress);
            }

            // A successful call, a bad request and a caught exception all reach this line and wrap
            // the same dictionary once.
            item.Add(jsonItem);

            // Serialized without indentation, unlike the sibling actions; this changes only
            // whitespace in the response.
            return Content(Newtonsoft.Json.JsonConvert.SerializeObject(item));
        }

        /// <summary>
        /// Pages through the user's exchangeable coin history for one shop. The response has the
        /// same shape as the list action, and shop_idx is passed through to the data layer as a
        /// filter.
        /// </summary>
        [HttpPost]
        public ContentResult Get_ExchangeableCoin_History(int u_idx, int shop_idx, int page = 1)
        {
            // 기본 정보
            System.Collections.Generic.Dictionary<string, object> jsonItem = new Dictionary<string, object>();
            List<object> item = new List<object>();
            string jsonstr = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    // 교환 금액 보여줌
                    CoinDac dac = new CoinDac();
                    int totalpage = 0;
                    // The history procedure takes both the user and the shop, so its rows and
                    // totalpage are scoped to that pair.
                    System.Data.DataTable dt = dac.usp_Web_Get_ExchangeableCoin_History(u_idx, shop_idx, page, out totalpage);

                    jsonItem.Add("ResultCode", 1);
                    jsonItem.Add("ResultData", dt);
                    jsonItem.Add("totalpage", totalpage);
                }
                else
                {
                    jsonItem.Add("ResultCode", EnumMgr.ErrorCode.BadRequest);

                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.BadRequest,
                        Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                        Newtonsoft.Json.JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        Request.UserHostAddress);
                }

            }
            catch (Exception ex)
            {
                jsonItem.Add("ResultCode", EnumMgr.ErrorCode.ServerError);

                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ServerError,
                    Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                    ex.Message,
                    "web",
                    "Exception",
                    ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    Request.UserHostAddress);
            }

            item.Add(jsonItem);

            // Indented formatting only adds whitespace; clients parsing the JSON see the same
            // structure.
            jsonstr = Newtonsoft.Json.JsonConvert.SerializeObject(item, Newtonsoft.Json.Formatting.Indented);
            return Content(jsonstr);
        }

        /// <summary>
        /// Non-exchangeable counterpart of the list action, with the same validation, logging and
        /// one-element array response, backed by a different procedure.
        /// </summary>
        [HttpPost]
        public ContentResult Get_NonExchangeableCoin_List(int u_idx, int page = 1)
        {
            // 기본 정보
            System.Collections.Generic.Dictionary<string, object> jsonItem = new Dictionary<string, object>();
            List<object> item = new List<object>();
            string jsonstr = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    // 비교환 금액 보여줌
                    int totalpage;
                    CoinDac dac = new CoinDac();
                    // totalpage has no initializer; passing it as an out argument guarantees it is
                    // assigned before it is added below.
                    System.Data.DataTable dt = dac.usp_Web_Get_NonExchangeableCoin_List(u_idx, page, out totalpage);

                    jsonItem.Add("ResultCode", 1);
                    jsonItem.Add("ResultData", dt);
                    jsonItem.Add("totalpage", totalpage);
                }
                else
                {
                    jsonItem.Add("ResultCode", EnumMgr.ErrorCode.BadRequest);

                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.BadRequest,
                        Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                        Newtonsoft.Json.JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        Request.UserHostAddress);
                }
            }
            catch (Exception ex)
            {
                jsonItem.Add("ResultCode", EnumMgr.ErrorCode.ServerError);

                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ServerError,
                    Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                    ex.Message,
                    "web",
                    "Exception",
                    ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    Request.UserHostAddress);
            }

            item.Add(jsonItem);

            jsonstr = Newtonsoft.Json.JsonConvert.SerializeObject(item, Newtonsoft.Json.Formatting.Indented);
            return Content(jsonstr);
        }

        /// <summary>
        /// Non-exchangeable history for one shop, mirroring Get_ExchangeableCoin_History, including
        /// its default page of 1.
        /// </summary>
        [HttpPost]
        public ContentResult Get_NonExchangeableCoin_History(int u_idx, int shop_idx, int page = 1)
        {
            // 기본 정보
            System.Collections.Generic.Dictionary<string, object> jsonItem = new Dictionary<string, object>();
            List<object> item = new List<object>();
            string jsonstr = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    CoinDac dac = new CoinDac();
                    int totalpage = 0;
                    System.Data.DataTable dt = dac.usp_Web_Get_NonExchangeableCoin_History(u_idx, shop_idx, page, out totalpage);

                    jsonItem.Add("ResultCode", 1);
                    jsonItem.Add("ResultData", dt);
                    jsonItem.Add("totalpage", totalpage);
                }
                else
                {
                    jsonItem.Add("ResultCode", EnumMgr.ErrorCode.BadRequest);

                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.BadRequest,
                        Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                        Newtonsoft.Json.JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        Request.UserHostAddress);
                }

            }
            catch (Exception ex)
            {
                jsonItem.Add("ResultCode", EnumMgr.ErrorCode.ServerError);

                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ServerError,
                    Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                    ex.Message,
                    "web",
                    "Exception",
                    ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    Request.UserHostAddress);
            }

            item.Add(jsonItem);

            jsonstr = Newtonsoft.Json.JsonConvert.SerializeObject(item, Newtonsoft.Json.Formatting.Indented);
            return Content(jsonstr);
        }

        /// <summary>
        /// Exchanges coins for the user at a shop, passing setMin to the procedure and reporting
        /// exchangeCoin and totalCoin from its out values. Unlike the read actions, success depends
        /// on the procedure's own return code, and only 1 is treated as success.
        /// </summary>
        [HttpPost]
        public ContentResult Set_Coin_Exchange(int u_idx, int shop_idx, int setMin)
        {
            // 기본 정보
            System.Collections.Generic.Dictionary<string, object> jsonItem = new Dictionary<string, object>();
            List<object> item = new List<object>();
            string jsonstr = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    // 코인 교환
                    CoinDac dac = new CoinDac();
                    int exchangeCoin;
                    int totalCoin;
                    // The return value becomes ResultCode directly, so procedure-specific codes
                    // reach the client unchanged; a return of 3 would yield
                    // [{"ResultCode":3,"exchangeCoin":...,"totalCoin":...}].
                    int resultCode = dac.Usp_Web_Set_Coin_Exchange(u_idx, shop_idx, setMin, out exchangeCoin, out totalCoin);

                    jsonItem.Add("ResultCode", resultCode);
                    jsonItem.Add("exchangeCoin", exchangeCoin);
                    jsonItem.Add("totalCoin", totalCoin);

                    // A non-1 result is handled here: the response is built, logged with the
                    // "ResultCode" tag and returned, instead of falling through to the common
                    // tail.
                    if (resultCode != 1)
                    {
                        // The body is serialized before logging, so the logged dictionary is the
                        // one the client receives.
                        item.Add(jsonItem);
                        jsonstr = Newtonsoft.Json.JsonConvert.SerializeObject(item, Newtonsoft.Json.Formatting.Indented);

                        // 에러 로그 리턴
                        new LogDac().Usp_Web_Log_insert(resultCode,
                            Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                            "ResultCode != 1",
                            "web",
                            "ResultCode",
                            ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                            Request.Form.ToString(),
                            Request.QueryString.ToString(),
                            Request.UserHostAddress);

                        // The early return skips the item.Add at the end, so the array holds the
                        // dictionary only once on this path.
                        return Content(jsonstr);
                    }
                }
                else
                {
                    jsonItem.Add("ResultCode", EnumMgr.ErrorCode.BadRequest);

                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.BadRequest,
                        Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                        Newtonsoft.Json.JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        Request.UserHostAddress);
                }
            }
            catch (Exception ex)
            {
                // Overwrites any ResultCode already taken from the procedure's return value, so a
                // failure after the call still reports ServerError.
                jsonItem["ResultCode"] = EnumMgr.ErrorCode.ServerError;

                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ServerError,
                    Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                    ex.Message,
                    "web",
                    "Exception",
                    ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    Request.UserHostAddress);
            }

            item.Add(jsonItem);

            jsonstr = Newtonsoft.Json.JsonConvert.SerializeObject(item, Newtonsoft.Json.Formatting.Indented);
            return Content(jsonstr);
        }

        /// <summary>
        /// Spends setCoin coins at a shop, passing pwd to the procedure. It returns the remaining
        /// totalCoin plus the shop name and index that the procedure reports.
        /// </summary>
        [HttpPost]
        public ContentResult Set_Coin_Use_password(int u_idx, int shop_idx, string pwd, int setCoin)
        {
            // 기본 정보
            System.Collections.Generic.Dictionary<string, object> jsonItem = new Dictionary<string, object>();
            List<object> item = new List<object>();
            string jsonstr = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    CoinDac dac = new CoinDac();
                    int totalCoin;
                    string shopName;
                    int resultShopIdx;

                    // The shop_idx in the response comes from the procedure's out value, not from
                    // the request argument.
                    int resultCode = dac.Usp_Web_Set_Coin_Use_password(u_idx, shop_idx, pwd, setCoin, out totalCoin, out shopName, out resultShopIdx);

                    jsonItem.Add("ResultCode", resultCode);
                    jsonItem.Add("totalCoin", totalCoin);
                    jsonItem.Add("shopName", shopName);
                    jsonItem.Add("shop_idx", resultShopIdx);

                    if (resultCode != 1)
                    {
                        item.Add(jsonItem);
                        // Form and query strings go through WithoutPassword in each log call of
                        // this action, so the pwd field is removed from the logged request
                        // strings.
                        jsonstr = Newtonsoft.Json.JsonConvert.SerializeObject(item, Newtonsoft.Json.Formatting.Indented);

                        // 에러 로그 리턴
                        new LogDac().Usp_Web_Log_insert(resultCode,
                            Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                            "ResultCode != 1",
                            "web",
                            "ResultCode",
                            ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                            WithoutPassword(Request.Form.ToString()),
                            WithoutPassword(Request.QueryString.ToString()),
                            Request.UserHostAddress);

                        return Content(jsonstr);
                    }
                }
                else
                {
                    jsonItem.Add("ResultCode", EnumMgr.ErrorCode.BadRequest);

                    // ModelState entries are filtered by key before serializing, because each
                    // entry carries the attempted raw value and the pwd entry would otherwise be
                    // logged.
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.BadRequest,
                        Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                        Newtonsoft.Json.JsonConvert.SerializeObject(ModelState.Where(m => m.Key != "pwd").Select(m => m.Value), Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                        WithoutPassword(Request.Form.ToString()),
                        WithoutPassword(Request.QueryString.ToString()),
                        Request.UserHostAddress);
                }
            }
            catch (Exception ex)
            {
                jsonItem["ResultCode"] = EnumMgr.ErrorCode.ServerError;

                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ServerError,
                    Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                    ex.Message,
                    "web",
                    "Exception",
                    ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                    WithoutPassword(Request.Form.ToString()),
                    WithoutPassword(Request.QueryString.ToString()),
                    Request.UserHostAddress);
            }

            item.Add(jsonItem);

            jsonstr = Newtonsoft.Json.JsonConvert.SerializeObject(item, Newtonsoft.Json.Formatting.Indented);
            return Content(jsonstr);
        }


        /// <summary>
        /// Spends coins at the shop resolved from a beacon's uuid, major and minor values, with
        /// response fields matching Set_Coin_Use_password. It returns a JsonResult, so MVC's Json
        /// helper writes the body rather than Newtonsoft.
        /// </summary>
        [HttpPost]
        public JsonResult Set_Coin_Use_Beacon(int u_idx, string beacon_uuid, string beacon_major, string beacon_minor, int setCoin)
        {
            // 기본 정보
            System.Collections.Generic.Dictionary<string, object> jsonItem = new Dictionary<string, object>();
            List<object> item = new List<object>();
            string jsonstr = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    CoinDac dac = new CoinDac();
                    int totalCoin;
                    string shopName;
                    int resultShopIdx;

                    // The beacon identifiers are passed as strings unchanged; the procedure
                    // reports the matched shop through shopName and resultShopIdx.
                    int resultCode = dac.Usp_Web_Set_Coin_Use_Beacon(u_idx, beacon_uuid, beacon_major, beacon_minor, setCoin, out totalCoin, out shopName, out resultShopIdx);

                    jsonItem.Add("ResultCode", resultCode);
                    jsonItem.Add("totalCoin", totalCoin);
                    jsonItem.Add("shopName", shopName);
                    jsonItem.Add("shop_idx", resultShopIdx);

                    if (resultCode != 1)
                    {
                        item.Add(jsonItem);
                        jsonstr = Newtonsoft.Json.JsonConvert.SerializeObject(item, Newtonsoft.Json.Formatting.Indented);

                        // 에러 로그 리턴
                        new LogDac().Usp_Web_Log_insert(resultCode,
                            Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                            "ResultCode != 1",
                            "web",
                            "ResultCode",
                            ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                            Request.Form.ToString(),
                            Request.QueryString.ToString(),
                            Request.UserHostAddress);

                        // AllowGet only lifts JsonResult's GET guard; the HttpPost attribute still
                        // limits the action to POST.
                        return Json(item, JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    jsonItem.Add("ResultCode", EnumMgr.ErrorCode.BadRequest);

                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.BadRequest,
                        Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                        Newtonsoft.Json.JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        Request.UserHostAddress);
                }
            }
            catch (Exception ex)
            {
                jsonItem.Add("ResultCode", EnumMgr.ErrorCode.ServerError);

                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ServerError,
                    Newtonsoft.Json.JsonConvert.SerializeObject(jsonItem, Newtonsoft.Json.Formatting.Indented),
                    ex.Message,
                    "web",
                    "Exception",
                    ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodInfo.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    Request.UserHostAddress);
            }

            item.Add(jsonItem);

            // Success, bad-request and caught-exception paths all end here with the one-element
            // list.
            return Json(item, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Removes the pwd key from URL-encoded text and re-encodes the rest, e.g.
        /// "u_idx=3&amp;pwd=abc&amp;setCoin=10" becomes "u_idx=3&amp;setCoin=10".
        /// </summary>
        private static string WithoutPassword(string data)
        {
            // Null input is treated as empty, giving an empty collection and an empty result
            // string.
            System.Collections.Specialized.NameValueCollection values = HttpUtility.ParseQueryString(data ?? string.Empty);
            // Remove drops every value stored under pwd, so repeated pwd fields all go; a missing
            // key is a no-op.
            values.Remove("pwd");
            // ToString on the parsed collection rebuilds a URL-encoded string, so the escaping may
            // differ from the input even though the remaining pairs are the same.
            return values.ToString();
        }
    }
}
