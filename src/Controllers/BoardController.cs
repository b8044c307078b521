/*
 * Serves the notice-board list and the FAQ list as JSON to POST requests. Each action reads one
 * page of rows through BoardDac and wraps them in a one-element array. That array holds a single
 * dictionary with ResultCode, ResultData and totalpage. Both actions clear up the search text,
 * check ModelState and call the data layer, then fall through to a shared tail that adds totalpage
 * and serializes the reply, so a reply is built even after a failure. LogDac records failures with
 * the controller/method path, the raw form and query strings, and the client address.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Velveria.Framework.DataValue.Board;
using Velveria.Framework.DataValue.Log;
using web.velveria.co.kr.Models;

namespace web.velveria.co.kr.Controllers
{
    public class BoardController : Controller
    {
        // 공지사항 리스트
        [HttpPost]
        public ActionResult NoticeList(BoardNoticeListModel model)
        {
            // Read once at the start so that every log call below records the same caller address
            // and the same controller name.
            string clientIP = Request.UserHostAddress;
            string controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> objReturn = new List<object>();
            Dictionary<string, object> objlist = new Dictionary<string, object>();
            string result = string.Empty;
            int totalPage = 0;

            // A null or empty search becomes an empty string, so the data layer is never handed
            // null for the search text.
            if (String.IsNullOrEmpty(model.searchText)) model.searchText = "";
            // A page left out of the request binds to the int default 0, so it is raised to 1 and
            // the first request reads page 1.
            if (model.page == 0) model.page = 1;

            try
            {
                if (ModelState.IsValid)
                {
                    BoardDac ServiceLayer = new BoardDac();
                    // totalPage is filled through the out argument. If this call is never reached,
                    // it stays 0, and the shared tail reports that 0.
                    DataTable ResultDataList = ServiceLayer.usp_Web_Get_Board_List(2, model.page, model.searchText, out totalPage);

                    objlist.Add("ResultCode", 1);
                    objlist.Add("ResultData", ResultDataList);
                }
                else
                {
                    objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror);
                    LogDac logServerLayer = new LogDac();
                    // Logs the reply serialized so far with the serialized ModelState values as
                    // the detail, under the category "param".
                    logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                // The indexer sets ResultCode whether or not the try block had already added it.
                objlist["ResultCode"] = Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror;
                LogDac logServerLayer = new LogDac();
                logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            // Added after the try/catch so that totalpage appears in the reply on every path,
            // errors included.
            objlist.Add("totalpage", totalPage);
            objReturn.Add(objlist);

            result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);

            return Content(result);
        }

        // FAQ
        [HttpPost]
        public ActionResult FAQList(BoardFAQListModel model)
        {
            string clientIP = Request.UserHostAddress;
            string controllername = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> objReturn = new List<object>();
            Dictionary<string, object> objlist = new Dictionary<string, object>();
            string result = string.Empty;
            int totalPage = 0;

            if (String.IsNullOrEmpty(model.searchText)) model.searchText = "";

            try
            {
                if (ModelState.IsValid)
                {
                    BoardDac ServiceLayer = new BoardDac();
                    // Here page is passed as it was bound, and the first argument is an empty
                    // string rather than a number.
                    DataTable ResultDataList = ServiceLayer.usp_Web_Get_FAQ_List("", model.page, model.searchText, out totalPage);

                    objlist.Add("ResultCode", 1);
                    objlist.Add("ResultData", ResultDataList);
                }
                else
                {
                    // An invalid model on this path only records the error code, with no log
                    // entry.
                    objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.parammodelerror);
                }
            }
            catch (Exception ex)
            {
                objlist.Add("ResultCode", Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror);
                LogDac logServerLayer = new LogDac();
                logServerLayer.Usp_Web_Log_insert((int)Velveria.Framework.Manager.EnumMgr.ErrorCode.exceptionerror, JsonConvert.SerializeObject(objlist, Formatting.Indented), ex.Message, "web", "Exception", controllername + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            objlist.Add("totalpage", totalPage);
            objReturn.Add(objlist);

            result = JsonConvert.SerializeObject(objReturn, Formatting.Indented);

            return Content(result);
        }
    }
}
