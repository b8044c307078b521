/*
 * Exposes coupon operations as POST actions that return JSON. They list and detail coupons,
 * exchange a coupon for a user, redeem it by password or by beacon, and list or delete a user's
 * own coupons. Every action checks ModelState, calls one CouponDac method and puts ResultCode and
 * any ResultData into a dictionary. It then returns, as the content, a serialized one-element
 * array holding that dictionary. Write actions that get a status other than 1 from the data layer
 * log it and return early with their own serialized reply.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Velveria.Framework.DataValue.Coupon;
using Velveria.Framework.DataValue.Log;
using web.velveria.co.kr.Models;

namespace web.velveria.co.kr.Controllers
{
    public class CouponController : Controller
    {
        // 쿠폰리스트조회
        [HttpPost]
        public ActionResult Get_Coupon_List(int u_idx, string latitude = "0", string longitude = "0", string coupon_category = "", string sort = "", string available = "N", string searchText = "", int page = 1)
        {
            // Lists coupons for u_idx. Every other filter has a default, so a request may send
            // u_idx alone. latitude and longitude arrive as strings defaulting to "0", available
            // defaults to "N" and page to 1, and all of them go to the data layer unchanged.
            string clientIP = Request.UserHostAddress;
            // The route's controller value is joined with MethodBase.GetCurrentMethod().Name to
            // make the controller/method path stored with each log entry.
            string controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> objReturn = new List<object>();
            Dictionary<string, object> objlist = new Dictionary<string, object>();
            string result = string.Empty;
            // totalpage is set through the out argument and stays 0 when the data layer is not
            // called, for example when the model is invalid.
            var totalpage = 0;
            try
            {
                // ModelState holds the binding and validation results for the action's parameters.
                // The data layer is called only when it is valid.
                if (ModelState.IsValid)
                {
                    CouponDac ServiceLayer = new CouponDac();
                    DataTable ResultDataList = ServiceLayer.Usp_Web_Get_Coupon_List( u_idx, latitude, longitude, coupon_category, sort, available, searchText, page, out totalpage);
                    
                    // A literal 1 marks success for the read actions, while the write actions pass
                    // on whatever code the data layer returns.
                    objlist.Add("ResultCode", 1);
                    // Json.NET writes a DataTable as an array of row objects keyed by column name.
                    objlist.Add("ResultData", ResultDataList);
                }
                else
                {
                    // The dictionary stores the enum value itself, while the log call below
                    // receives it cast to int.
                    objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror);
                    LogDac logServerLayer = new LogDac();
                    // Log arguments in order: error code, reply serialized so far, detail (here
                    // the serialized ModelState values), source "web", category "param",
                    // controller/method path, raw form, raw query string and client IP.
                    logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                // On an exception, ResultCode becomes exceptionerror and ex.Message is logged as
                // the detail. The reply is still built by the tail below.
                objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror);
                LogDac logServerLayer = new LogDac();
                logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            // totalpage is written on every path of this action, failures included.
            objlist.Add("totalpage", totalpage);
            objReturn.Add(objlist);
            result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);

            return Content(result);
        }

        //쿠폰상세조회
        [HttpPost]
        public ActionResult Get_Coupon_Detail(int coupon_master_idx)
        {
            // Returns the detail rows for one coupon master. The reply carries ResultCode and
            // ResultData but no totalpage.
            string clientIP = Request.UserHostAddress;
            string controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> objReturn = new List<object>();
            Dictionary<string, object> objlist = new Dictionary<string, object>();
            string result = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac ServiceLayer = new CouponDac();
                    DataTable ResultDataList = ServiceLayer.Usp_Web_Get_Coupon_Detail(coupon_master_idx);
                    
                    objlist.Add("ResultCode", 1);
                    objlist.Add("ResultData", ResultDataList);
                }
                else
                {
                    objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror);
                    LogDac logServerLayer = new LogDac();
                    logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror);
                LogDac logServerLayer = new LogDac();
                logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            // Only ResultCode and, on success, ResultData end up in the reply.
            objReturn.Add(objlist);
            result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);

            return Content(result);
        }
        
        // 마이쿠폰 상세 조회
        [HttpPost]
        public ContentResult Get_MyCoupon_Detail(int coupon_idx)
        {
            // Follows the same flow as Get_Coupon_Detail but is keyed by coupon_idx and reads
            // through Usp_Web_Get_MyCoupon_Detail. It is declared as ContentResult, the type that
            // Content returns.
            string clientIP = Request.UserHostAddress;
            string controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> objReturn = new List<object>();
            Dictionary<string, object> objlist = new Dictionary<string, object>();
            string result = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac ServiceLayer = new CouponDac();
                    DataTable ResultDataList = ServiceLayer.Usp_Web_Get_MyCoupon_Detail( coupon_idx);

                    objlist.Add("ResultCode", 1);
                    objlist.Add("ResultData", ResultDataList);
                }
                else
                {
                    objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror);
                    LogDac logServerLayer = new LogDac();
                    logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror);
                LogDac logServerLayer = new LogDac();
                logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            objReturn.Add(objlist);
            result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);

            return Content(result);
        }

        // 쿠폰 교환
        [HttpPost]
        public ActionResult Set_Coupon_Exchange(int u_idx, int coupon_master_idx)
        {
            // Exchanges a coupon master for u_idx. On success the reply carries ResultCode 1 and
            // the new coupon_idx taken from the out argument.
            string clientIP = Request.UserHostAddress;
            string controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> objReturn = new List<object>();
            Dictionary<string, object> objlist = new Dictionary<string, object>();
            string result = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac ServiceLayer = new CouponDac();
                    int coupon_idx;
                    // The status returned by the data layer decides the branch, and any value
                    // other than 1 is treated as a failure.
                    int ResultCode = ServiceLayer.Usp_Web_Set_Coupon_Exchange(u_idx, coupon_master_idx, out coupon_idx);
                    
                    if (ResultCode == 1)
                    {
                        objlist.Add("ResultCode", ResultCode);
                        // coupon_idx goes into the reply only when ResultCode is 1.
                        objlist.Add("coupon_idx", coupon_idx);
                    }
                    else
                    {
                        objlist.Add("ResultCode", ResultCode);
                        // The failure branch serializes and returns its own reply. Falling through
                        // to the tail would add objlist to objReturn a second time and give a
                        // two-element array.
                        objReturn.Add(objlist);
                        result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);
                        LogDac logServerLayer = new LogDac();
                        // Logged with the returned code itself, the fixed detail "ResultCode != 1"
                        // and the category "ResultCode".
                        logServerLayer.Usp_Web_Log_insert(ResultCode, JsonConvert.SerializeObject(objlist, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                        return Content(result);
                    }
                }
                else
                {
                    objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror);
                    LogDac logServerLayer = new LogDac();
                    logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror);
                LogDac logServerLayer = new LogDac();
                logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            // Reached on success, on an invalid model or on an exception, each with one ResultCode
            // already in objlist.
            objReturn.Add(objlist);
            result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);

            return Content(result);
        }

        // 쿠폰 사용 비밀번호 사용
        [HttpPost]
        public ActionResult Set_Coupon_Use_password(CouponUsePwdParam model)
        {
            // Redeems coupon_idx at shop_idx for u_idx with a password. The data layer returns
            // both rows and a status code.
            string clientIP = Request.UserHostAddress;
            string controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> objReturn = new List<object>();
            Dictionary<string, object> objlist = new Dictionary<string, object>();
            string result = string.Empty;

            // Parses the posted form again into a collection and removes the pwd field, so every
            // log call in this action records the form without it. For example,
            // "u_idx=5&pwd=1234&shop_idx=9" is logged as "u_idx=5&shop_idx=9".
            var logForm = HttpUtility.ParseQueryString(Request.Form.ToString());
            logForm.Remove("pwd");

            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac ServiceLayer = new CouponDac();
                    int ResultCode;
                    DataTable ResultDataList = ServiceLayer.Usp_Web_Set_Coupon_Use_Password(model.u_idx, model.coupon_idx, model.shop_idx, model.pwd, out ResultCode);
                    // ResultData is added before the status check, so the reply includes the rows
                    // even when ResultCode is not 1.
                    objlist.Add("ResultData", ResultDataList);
                    
                    if (ResultCode == 1)
                    {
                       objlist.Add("ResultCode", ResultCode);
                    }
                    else
                    {
                        objlist.Add("ResultCode", ResultCode);
                        // Builds and returns its own reply here, so the tail does not append
                        // objlist a second time.
                        objReturn.Add(objlist);
                        result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);
                        LogDac logServerLayer = new LogDac();
                        // logForm rather than Request.Form is passed, which keeps the pwd value
                        // out of this log entry.
                        logServerLayer.Usp_Web_Log_insert(ResultCode, JsonConvert.SerializeObject(objlist, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", controllername + "/" + MethodBase.GetCurrentMethod().Name, logForm.ToString(), Request.QueryString.ToString(), clientIP);
                        return Content(result);
                    }
                }
                else
                {
                    objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror);
                    LogDac logServerLayer = new LogDac();
                    // The invalid-model log also uses the form with pwd removed.
                    logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + MethodBase.GetCurrentMethod().Name, logForm.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror);
                LogDac logServerLayer = new LogDac();
                logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + MethodBase.GetCurrentMethod().Name, logForm.ToString(), Request.QueryString.ToString(), clientIP);
            }

            objReturn.Add(objlist);
            result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);

            return Content(result);
        }

        // 쿠폰 사용 비콘 사용
        [HttpPost]
        public ActionResult Set_Coupon_Use_Beacon(web.velveria.co.kr.Models.CouponUseBeaconModel model)
        {
            // Redeems a coupon using the beacon uuid, major and minor from the model. The flow and
            // reply match Set_Coupon_Use_password, except that the full raw form is logged.
            string clientIP = Request.UserHostAddress;
            string controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> objReturn = new List<object>();
            Dictionary<string, object> objlist = new Dictionary<string, object>();
            string result = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac ServiceLayer = new CouponDac();
                    int ResultCode;
                    DataTable ResultDataList = ServiceLayer.Usp_Web_Set_Coupon_Use_Beacon(model.u_idx, model.coupon_idx, model.shop_idx, model.beacon_uuid, model.beacon_major, model.beacon_minor, out ResultCode);
                    // As in the password action, the rows are included whether or not ResultCode
                    // is 1.
                    objlist.Add("ResultData", ResultDataList);
                    
                    if (ResultCode == 1)
                    {
                       objlist.Add("ResultCode", ResultCode);
                    }
                    else
                    {
                        objlist.Add("ResultCode", ResultCode);
                        // Early return with its own reply, so objlist appears only once in the
                        // array.
                        objReturn.Add(objlist);
                        result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);
                        LogDac logServerLayer = new LogDac();
                        logServerLayer.Usp_Web_Log_insert(ResultCode, JsonConvert.SerializeObject(objlist, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                        return Content(result);
                    }
                }
                else
                {
                    objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror);
                    LogDac logServerLayer = new LogDac();
                    logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror);
                LogDac logServerLayer = new LogDac();
                logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            objReturn.Add(objlist);
            result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);

            return Content(result);
        }

        // 마이쿠폰리스트조회
        [HttpPost]
        public ActionResult Get_MyCoupon_List(int u_idx, string category = "", int page = 1)
        {
            // Lists u_idx's own coupons filtered by category, one page at a time.
            string clientIP = Request.UserHostAddress;
            string controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> objReturn = new List<object>();
            Dictionary<string, object> objlist = new Dictionary<string, object>();
            string result = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    // totalPage is declared inside the valid branch, so totalpage appears in the
                    // reply only on success. Error replies carry ResultCode alone.
                    int totalPage;
                    CouponDac ServiceLayer = new CouponDac();
                    DataTable ResultDataList = ServiceLayer.Usp_Web_Get_MyCoupon_List( u_idx, category, page, out totalPage);
                    
                    // On success the keys are written in the order ResultCode, totalpage,
                    // ResultData.
                    objlist.Add("ResultCode", 1);
                    objlist.Add("totalpage", totalPage);
                    objlist.Add("ResultData", ResultDataList);
                }
                else
                {
                    objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror);
                    LogDac logServerLayer = new LogDac();
                    logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror);
                LogDac logServerLayer = new LogDac();
                logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            objReturn.Add(objlist);
            result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);

            return Content(result);
        }

        //마이쿠폰리스트 삭제
        [HttpPost]
        public ActionResult Set_MyCoupon_Delete(int u_idx)
        {
            // Deletes coupons for u_idx in a single data layer call, and only a status code comes
            // back.
            string clientIP = Request.UserHostAddress;
            string controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> objReturn = new List<object>();
            Dictionary<string, object> objlist = new Dictionary<string, object>();
            string result = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac ServiceLayer = new CouponDac();
                    // The single integer returned is the status: 1 falls through to the tail, and
                    // anything else takes the logging branch below.
                    int ResultCode = ServiceLayer.Usp_Web_Set_MyCoupon_Delete(u_idx);

                    // Added before the check, so that both the success reply and the failure log
                    // carry the returned value.
                    objlist.Add("ResultCode", ResultCode);

                    if (ResultCode != 1)
                    {
                        // Serializes and returns here, so the tail does not append objlist to
                        // objReturn a second time.
                        objReturn.Add(objlist);
                        result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);
                        LogDac logServerLayer = new LogDac();
                        logServerLayer.Usp_Web_Log_insert(ResultCode, JsonConvert.SerializeObject(objlist, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                        return Content(result);
                    }
                }
                else
                {
                    objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror);
                    LogDac logServerLayer = new LogDac();
                    logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                // The indexer replaces a ResultCode already added by the try block instead of
                // adding a second key.
                objlist["ResultCode"] = Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror;
                LogDac logServerLayer = new LogDac();
                logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            // Success, an invalid model and an exception all end here with a single dictionary in
            // the array.
            objReturn.Add(objlist);
            result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);

            return Content(result);
        }
    }
}
