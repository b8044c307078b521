/*
 * Serves donation data over HTTP POST as JSON for client pages: a paged donation list, one
 * donation's detail, a donation's paged history, and spending coins on a donation. Each action
 * builds a single result dictionary, fills it from DonationDac when model binding succeeded, and
 * otherwise or on an exception stores an error code and writes a log row through LogDac. The
 * response is always a one-element JSON array wrapping that dictionary. ResultCode is the field
 * clients check first; ResultData and the page count appear only on success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using System.Reflection;
using Velveria.Framework.Manager;
using Velveria.Framework.DataValue.Donation;
using Velveria.Framework.DataValue.Log;

namespace web.velveria.co.kr.Controllers
{
    /// <summary>
    /// Every action repeats the same shape: capture caller address and controller name, validate,
    /// query, log failures, serialize.
    /// </summary>
    public class DonationController : Controller
    {
        /// <summary>
        /// Returns [{ totalpage, ResultCode, ResultData }] on success, where ResultData is the
        /// DataTable serialized by Newtonsoft as an array of row objects.
        /// </summary>
        [HttpPost]
        public ContentResult Get_Donation_list(int page = 1)
        {
            // Read before the try so the log calls in both failure branches can record the caller
            // address.
            string strHostAddr = this.Request.UserHostAddress;
            // Combined with the current method name to give log rows a "Donation/ActionName"
            // source string.
            string Controller = this.ControllerContext.RouteData.Values["controller"].ToString();

            // The single record is wrapped in a list so the JSON top level is an array, matching
            // the other actions.
            List<object> ResultList = new List<object>();
            Dictionary<string, object> record = new Dictionary<string, object>();
            int totalpage = 0;

            try
            {
                // ModelState is invalid when a posted value cannot bind, for example page=abc to
                // an int.
                if (ModelState.IsValid)
                {
                    DonationDac obj_dac = new DonationDac();
                    // The DAC fills totalpage through the out parameter while returning the
                    // current page's rows.
                    DataTable obj_dt = obj_dac.Usp_Web_Get_Donation_list(page, out totalpage);
                    record.Add("totalpage", totalpage);                     //총 페이지
                    record.Add("ResultCode", (int)EnumMgr.ErrorCode.Succeed);    //메서드 성공
                    record.Add("ResultData", obj_dt);                       //결과값 전송
                }
                else
                {
                    //잘못된 파리미터 전송시
                    record.Add("ResultCode", EnumMgr.ErrorCode.InvalidParameter);
                    // The enum value here serializes as its underlying number, just like the cast
                    // int on success. The log row stores the error code, the response JSON, the
                    // ModelState errors, the form and query strings, and the caller address.
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.InvalidParameter, JsonConvert.SerializeObject(record, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", Controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strHostAddr);
                }
            }
            catch (System.Exception e)
            {
                //System.Exception발생시
                record["ResultCode"] = EnumMgr.ErrorCode.TryCatchException;
                // The indexer overwrites ResultCode if the success branch already added it before
                // failing, so the response never carries a stale Succeed code.
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.TryCatchException, JsonConvert.SerializeObject(record, Formatting.Indented), e.Message, "web", "Exception", Controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strHostAddr);
            }

            // Reached on every path, so the caller always gets a JSON reply, even after an
            // exception.
            ResultList.Add(record);

            // Unlike the other actions, this one serializes without indentation.
            return Content(JsonConvert.SerializeObject(ResultList));
        }

        [HttpPost]
        public ContentResult Get_Donation_detail(int d_idx)
        {
            string strHostAddr = this.Request.UserHostAddress;
            string Controller = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> ResultList = new List<object>();
            Dictionary<string, object> record = new Dictionary<string, object>();
            string strResult = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {
                    DonationDac obj_dac = new DonationDac();
                    // Returns the rows for one donation by d_idx. The page count is not part of
                    // this reply.
                    DataTable obj_dt = obj_dac.Usp_Web_Get_Donation_detail(d_idx);
                    record.Add("ResultCode", (int)EnumMgr.ErrorCode.Succeed);    //메서드 성공
                    record.Add("ResultData", obj_dt);                       //결과값 전송
                }
                else
                {
                    //잘못된 파리미터 전송시
                    record.Add("ResultCode", EnumMgr.ErrorCode.InvalidParameter);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.InvalidParameter, JsonConvert.SerializeObject(record, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", Controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strHostAddr);
                }
            }
            catch (System.Exception e)
            {
                //System.Exception발생시
                record.Add("ResultCode", EnumMgr.ErrorCode.TryCatchException);
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.TryCatchException, JsonConvert.SerializeObject(record, Formatting.Indented), e.Message, "web", "Exception", Controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strHostAddr);
            }

            ResultList.Add(record);
            // Indented output produces the same data as compact JSON, only with more whitespace.
            strResult = JsonConvert.SerializeObject(ResultList, Formatting.Indented);

            return Content(strResult);
        }
        /// <summary>
        /// Same pattern as the list action, but the page count key is spelled "totalPage" with a
        /// capital P, so clients must read a different key here.
        /// </summary>
        [HttpPost]
        public ActionResult Get_Donation_History(int d_idx, int page = 1)
        {
            string strHostAddr = this.Request.UserHostAddress;
            string Controller = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> ResultList = new List<object>();
            Dictionary<string, object> record = new Dictionary<string, object>();
            string strResult = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {
                    int totalPage = 0;

                    DonationDac obj_dac = new DonationDac();
                    // totalPage is declared inside the valid branch, so it appears only in
                    // successful responses.
                    DataTable obj_dt = obj_dac.Usp_Web_Get_Donation_History(d_idx, page,out totalPage);

                    record.Add("totalPage", totalPage);
                    record.Add("ResultCode", (int)EnumMgr.ErrorCode.Succeed);    //메서드 성공
                    record.Add("ResultData", obj_dt);                       //결과값 전송
                }
                else
                {
                    //잘못된 파리미터 전송시
                    record.Add("ResultCode", EnumMgr.ErrorCode.InvalidParameter);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.InvalidParameter, JsonConvert.SerializeObject(record, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", Controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strHostAddr);
                }
            }
            catch (System.Exception e)
            {
                //System.Exception발생시
                record.Add("ResultCode", EnumMgr.ErrorCode.TryCatchException);
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.TryCatchException, JsonConvert.SerializeObject(record, Formatting.Indented), e.Message, "web", "Exception", Controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strHostAddr);
            }

            ResultList.Add(record);
            strResult = JsonConvert.SerializeObject(ResultList, Formatting.Indented);

            return Content(strResult);
        }

        /// <summary>
        /// Spends coin from user u_idx on donation d_idx. The stored procedure's own result code is
        /// passed straight back as ResultCode, and a success reply carries no ResultData.
        /// </summary>
        [HttpPost]
        public ActionResult Set_Donation_Use(int u_idx,int d_idx,int coin)
        {
            string strHostAddr = this.Request.UserHostAddress;
            string Controller = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> ResultList = new List<object>();
            Dictionary<string, object> record = new Dictionary<string, object>();
            string strResult = string.Empty;
            try
            {
                if (ModelState.IsValid)
                {
                    DonationDac obj_dac = new DonationDac();
                    // The DAC returns a status integer rather than rows. Any value other than
                    // Succeed counts as a refusal, with the specific reason left in the code.
                    int nResult = obj_dac.Usp_Web_Set_Donation_Use(u_idx, d_idx,coin);

                    record.Add("ResultCode", nResult);                       //결과값 전송
                    // A refusal is answered and logged right here, and the method returns early.
                    if (nResult != (int)EnumMgr.ErrorCode.Succeed)
                    {
                        ResultList.Add(record);
                        strResult = JsonConvert.SerializeObject(ResultList, Formatting.Indented);

                        // Logged under the fixed code -30000 with a "param" category, while the
                        // client still gets the procedure's actual nResult.
                        new LogDac().Usp_Web_Log_insert(-30000, JsonConvert.SerializeObject(record, Formatting.Indented), "ResultCode != 1", "web", "param", Controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strHostAddr);
                        // The early return keeps the record from being added to ResultList a
                        // second time further down.
                        return Content(strResult);
                    }
                }
                else
                {
                    //잘못된 파리미터 전송시
                    record.Add("ResultCode", EnumMgr.ErrorCode.InvalidParameter);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.InvalidParameter, JsonConvert.SerializeObject(record, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", Controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strHostAddr);
                }
            }
            catch (System.Exception e)
            {
                //System.Exception발생시
                record["ResultCode"] = EnumMgr.ErrorCode.TryCatchException;
                // The exception message goes into the log detail; the client sees only the
                // TryCatchException code.
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.TryCatchException, JsonConvert.SerializeObject(record, Formatting.Indented), e.Message, "web", "Exception", Controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strHostAddr);
            }

            // Reached on success, on invalid parameters, or after an exception. On success the
            // reply is just [{ ResultCode }].
            ResultList.Add(record);
            strResult = JsonConvert.SerializeObject(ResultList, Formatting.Indented);

            return Content(strResult);
        }
    }

}
