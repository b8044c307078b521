/*
 * Serves POST endpoints for shops: listing and viewing them, bookmarking them, and listing,
 * writing, reporting and deleting their reviews. Each action fills a result dictionary, hands the
 * data work to a ShopDac method, then wraps the dictionary in a one-element list and returns it as
 * indented JSON text, so the client receives an array holding a single object. Read actions set
 * ResultCode to 1 on success, while write actions pass on the code the data layer returns. When a
 * model fails validation or an exception is thrown, the action answers with a code from
 * EnumMgr.ErrorCode and writes a log row through LogDac with the form, query string and client
 * address. No state is shared between calls, because every action creates its own data-access
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Reflection;
using System.Data;
using NIHAzure.Storage;
using Velveria.Framework.DataValue.Shop;
using Velveria.Framework.DataValue.Log;
using Velveria.Framework.Manager;

using Newtonsoft.Json;
using web.velveria.co.kr.Models;

namespace web.velveria.co.kr.Controllers
{
    /// <summary>
    /// 상점(가맹점)
    /// </summary>
    public class ShopController : Controller
    {

        #region 가맹점 공통
        /// <summary>
        /// 가맹점 조회
        /// </summary>
        /// <param name="latitude">위도</param>
        /// <param name="longitude">경도</param>
        /// <param name="search_latitude">중앙위치(위도)</param>
        /// <param name="search_longitude">중앙위치(경도)</param>
        /// <returns></returns>
        [HttpPost()]
        public ActionResult Get_Shopinfo_list(
            int u_idx,
            String latitude = "0",
            String longitude = "0",
            String search_latitude = "0",
            String search_longitude = "0",
            string shop_category = "",
            string searchText = "",
            string sort = "",
            string shop_type = "",
            int page = 1)
        {
            // The client address and the controller route name are read once at the start so that
            // any log row written later in this action can reuse them.
            string clientips = Request.UserHostAddress;
            string controller = ControllerContext.RouteData.Values["controller"].ToString();
            // The outer list always holds exactly one dictionary, so the client receives a JSON
            // array with a single result object.
            List<Object> data = new List<Object>();
            Dictionary<String, Object> dicRes = new Dictionary<string, object>();
            String strData = String.Empty;
            try
            {
                // This is an out parameter filled by the data layer. It stays 0 only when the call
                // throws, and then the catch reports 0 on its own.
                int totalpage = 0;
                ShopDac _shopDac = new ShopDac();
                // The coordinates reach the data layer as strings without being parsed here, and
                // the "0" defaults are passed on unchanged. Paging, category, search text, sort
                // and shop type are forwarded in the order the ShopDac signature expects.
                DataTable dtResult = _shopDac.Usp_Web_Get_Shopinfo_list(
                    latitude
                    , longitude
                    , search_latitude
                    , search_longitude
                    , u_idx
                    , page, shop_category
                    , searchText, sort, shop_type
                    , out totalpage
                );

                // Newtonsoft serializes the DataTable as an array of row objects whose keys are
                // the column names, so the client sees the stored procedure's columns directly.
                dicRes.Add("ResultCode", 1);
                dicRes.Add("ResultData", dtResult);
                dicRes.Add("totalpage", totalpage);
                dicRes.Add("page", page);
            }
            catch (Exception e)
            {
                // Newtonsoft writes the enum as its number by default, so the client receives the
                // numeric error code in the same field a success uses for 1.
                dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_System);
                dicRes.Add("totalpage", 0);
                dicRes.Add("page", page);

                // The error response is serialized into the log after its fields are filled, so
                // the log row holds exactly what the client is about to receive. The current
                // method name is found through reflection.
                LogDac _logDac = new LogDac();
                _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_System, JsonConvert.SerializeObject(dicRes, Formatting.Indented), e.Message, "web", "Exception", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
            }
            // The success path and the error path both end here, so the response shape stays the
            // same whether or not the call threw.
            data.Add(dicRes);
            strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
            return Content(strData);
        }

        /// <summary>
        /// Returns the shop's detail tables together with the first requested page of its reviews.
        /// Of the optional filters, only latitude and longitude are passed on.
        /// </summary>
        [HttpPost()]
        public ActionResult Get_Shopinfo_Detail(
            int u_idx,
            int shop_idx,
            String latitude = "",
            String longitude = "",
            string shop_category = "",
            string searchText = "",
            string sort = "",
            string shop_type = "",
            int page = 1)
        {
            string clientips = Request.UserHostAddress;
            string controller = ControllerContext.RouteData.Values["controller"].ToString();
            List<Object> data = new List<Object>();
            Dictionary<String, Object> dicRes = new Dictionary<string, object>();
            String strData = String.Empty;
            try
            {
                ShopDac _shopDac = new ShopDac();
                // The DataSet has to contain at least five tables, read by position. With fewer
                // tables the indexing below throws and the error path runs.
                DataSet dsResult = _shopDac.Usp_Web_Get_Shopinfo_Detail(u_idx, latitude, longitude, shop_idx);
                dicRes.Add("ResultCode", 1);
                // Each table is mapped to a fixed key by its position: 0 info, 1 images, 2
                // categories, 3 coupons, 4 user_min. Changing the procedure's result order would
                // silently move data between these keys.
                dicRes.Add("shop_info", dsResult.Tables[0]);
                dicRes.Add("Shop_Image", dsResult.Tables[1]);
                dicRes.Add("shop_category", dsResult.Tables[2]);
                dicRes.Add("shop_coupon", dsResult.Tables[3]);
                dicRes.Add("user_min", dsResult.Tables[4]);
                // These are out values for the review query: the page count, an average and a
                // total count. They start at 0 so they have a value even though the call assigns
                // them.
                Int32 totalPage = 0;
                Int32 Avg = 0;
                Int32 tcnt = 0;
                // Only a page of 0 is changed to 1. Negative pages are passed through unchanged.
                if (page == 0)
                {
                    page = 1;
                }
                // The review list is fetched with a second, separate data call after the detail
                // call has succeeded, so a failure here still lands in the catch, where ResultCode
                // has already been added.
                DataTable dtReview = _shopDac.Usp_Web_Get_ShopReview_List(shop_idx, page, out totalPage, out Avg, out tcnt);
                dicRes.Add("shop_review", dtReview);
                dicRes.Add("totalPage", totalPage);
                dicRes.Add("Avg", Avg);
                dicRes.Add("tcnt", tcnt);
            }
            catch (Exception e)
            {
                // The indexer is used instead of Add because ResultCode may already hold 1 when a
                // later step throws, for example a missing table or a failing review query. Add
                // would throw on that duplicate key inside the catch.
                dicRes["ResultCode"] = EnumMgr.ErrorCode.Err_System;
                // The exception message is also returned to the client under errorLog, not only
                // written to the log.
                dicRes.Add("errorLog", e.Message);
                LogDac _logDac = new LogDac();
                _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_System, JsonConvert.SerializeObject(dicRes, Formatting.Indented), e.Message, "web", "Exception", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
            }
            data.Add(dicRes);
            strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
            return Content(strData);
        }

        #region NEW_VIEW
        /// <summary>
        /// 가맹점 조회
        /// </summary>
        /// <param name="latitude">위도</param>
        /// <param name="longitude">경도</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Get_Shopinfo_View(
            int u_idx,
            int shop_idx,
            String latitude = "",
            String longitude = "",
            string shop_category = "",
            string searchText = "",
            string sort = "",
            string shop_type = "",
            int page = 1)
        {
            // Unlike the actions above, this one reads the client address and route name directly
            // inside the log call, because they are needed only on failure.
            List<Object> data = new List<Object>();
            Dictionary<String, Object> dicRes = new Dictionary<string, object>();
            String strData = String.Empty;
            try
            {
                ShopDac _shopDac = new ShopDac();
                // This takes the same coordinates and shop index as the detail call but returns a
                // single table, with no images, coupons or reviews attached.
                DataTable dtResult = _shopDac.Usp_Web_Get_Shopinfo_View(u_idx, latitude, longitude, shop_idx);
                dicRes.Add("ResultCode", 1);
                dicRes.Add("ResultData", dtResult);
            }
            catch (Exception e)
            {
                dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_System);
                dicRes.Add("errorLog", e.Message);
                LogDac _logDac = new LogDac();
                _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_System, JsonConvert.SerializeObject(dicRes, Formatting.Indented), e.Message, "web", "Exception", ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), Request.UserHostAddress);
            }
            data.Add(dicRes);
            strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
            return Content(strData);
        }

        /// <summary>
        /// 가맹점 리뷰 작성 가능 여부 조회
        /// </summary>
        /// <param name="u_idx">회원번호</param>
        /// <param name="shop_idx">가맹점 인덱스</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Get_ShopReview_Check(
            int u_idx,
            int shop_idx)
        {
            List<Object> data = new List<Object>();
            Dictionary<String, Object> dicRes = new Dictionary<string, object>();
            String strData = String.Empty;
            try
            {
                ShopDac _shopDac = new ShopDac();
                // The data layer's integer is sent as ResultCode unchanged.
                // Set_ShopReview_Image_Insert treats only the value 1 as permission to write a
                // review.
                int intResult = _shopDac.Usp_Web_Get_ShopReview_Check(u_idx, shop_idx);
                dicRes.Add("ResultCode", intResult);
            }
            catch (Exception e)
            {
                // The error code replaces the check result, so a client cannot tell a refused
                // review apart from a failed call except by the numeric value.
                dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_System);
                LogDac _logDac = new LogDac();
                _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_System, JsonConvert.SerializeObject(dicRes, Formatting.Indented), e.Message, "web", "Exception", ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), Request.UserHostAddress);
            }
            data.Add(dicRes);
            strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
            return Content(strData);
        }

        /// <summary>
        /// 가맹점 좋아요(코인전) 리스트
        /// </summary>
        /// <param name="latitude">위도</param>
        /// <param name="longitude">경도</param>
        /// <returns></returns>
        [HttpPost()]
        public ActionResult Get_ShopBookmark_List(
            int u_idx,
            String latitude = "",
            String longitude = "",
            String searchText = "",
            String sort = "",
            int page = 1)
        {
            List<Object> data = new List<Object>();
            Dictionary<String, Object> dicRes = new Dictionary<string, object>();
            String strData = String.Empty;
            try
            {
                int totalpage = 0;
                ShopDac _shopDac = new ShopDac();
                // The argument order here differs from the shop list: there are no search-centre
                // coordinates, category or shop type, and u_idx comes right after the coordinates.
                DataTable dtResult = _shopDac.Usp_Web_Get_ShopBookmark_List(
                    latitude
                    , longitude
                    , u_idx
                    , page
                    , searchText
                    , sort
                    , out totalpage
                );
                dicRes.Add("ResultCode", 1);
                dicRes.Add("ResultData", dtResult);
                // The page count is written under totalPage here but under totalpage in the catch
                // below, so the key's casing depends on which path ran.
                dicRes.Add("totalPage", totalpage);
                dicRes.Add("page", page);
            }
            catch (Exception e)
            {
                // On failure the requested page is echoed back with a page count of 0.
                dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_System);
                dicRes.Add("totalpage", 0);
                dicRes.Add("page", page);
                LogDac _logDac = new LogDac();
                _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_System, JsonConvert.SerializeObject(dicRes, Formatting.Indented), e.Message, "web", "Exception", ControllerContext.RouteData.Values["controller"].ToString() + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), Request.UserHostAddress);
            }
            data.Add(dicRes);
            strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
            return Content(strData);
        }
        #endregion ///NEW_VIEW
        #endregion

        #region 북마크
        /// <summary>
        /// 가맹점 북마크 등록
        /// </summary>
        /// <param name="u_idx">회원번호</param>
        /// <param name="shop_idx">가맹점 인덱스</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Set_ShopBookmark_Insert(Models.ShopBookmakrInsert model)
        {
            // Bookmark, review and report actions take a bound model class, so MVC model
            // validation fills ModelState before the action runs.
            string clientips = Request.UserHostAddress;
            string controller = ControllerContext.RouteData.Values["controller"].ToString();
            List<Object> data = new List<Object>();
            Dictionary<String, Object> dicRes = new Dictionary<string, object>();
            String strData = String.Empty;
            try
            {
                // A model that fails validation is answered at once with Err_NotParameter, and
                // ShopDac is never called. The response is built and returned inside this branch
                // so it does not reach the shared ending below, which would add the dictionary to
                // the list a second time.
                if (!ModelState.IsValid)
                {
                    dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_NotParameter);
                    data.Add(dicRes);
                    strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
                    LogDac _logDac = new LogDac();
                    // The serialized ModelState values are stored as the log message, which
                    // records the binding and validation errors for each field.
                    _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_NotParameter, JsonConvert.SerializeObject(dicRes, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                    return Content(strData);
                }
                ShopDac _shopDac = new ShopDac();
                // The data layer's result is returned as is. This action gives no special meaning
                // to any value other than what the client reads.
                int intResult = _shopDac.Usp_Web_Set_ShopBookmark_Insert(model.u_idx, model.shop_idx);
                dicRes.Add("ResultCode", intResult);
            }
            catch (Exception e)
            {
                // Add is safe here because ResultCode is written only after the insert call
                // returns. An exception from that call leaves the key unset.
                dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_System);
                LogDac _logDac = new LogDac();
                _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_System, JsonConvert.SerializeObject(dicRes, Formatting.Indented), e.Message, "web", "Exception", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
            }
            data.Add(dicRes);
            strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
            return Content(strData);
        }

        /// <summary>
        /// 가맹점 북마크 제거
        /// </summary>
        /// <param name="u_idx">회원번호</param>
        /// <param name="shop_idx">가맹점 인덱스</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Set_ShopBookmark_Delete(Models.ShopBookmakrDelete model)
        {
            string clientips = Request.UserHostAddress;
            string controller = ControllerContext.RouteData.Values["controller"].ToString();
            List<Object> data = new List<Object>();
            Dictionary<String, Object> dicRes = new Dictionary<string, object>();
            String strData = String.Empty;
            try
            {
                // The same validation-first pattern as the insert: an invalid model returns
                // Err_NotParameter without touching the data.
                if (!ModelState.IsValid)
                {
                    dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_NotParameter);
                    data.Add(dicRes);
                    strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
                    LogDac _logDac = new LogDac();
                    _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_NotParameter, JsonConvert.SerializeObject(dicRes, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                    return Content(strData);
                }
                ShopDac _shopDac = new ShopDac();
                // The delete is keyed by user and shop, not by a bookmark id, so it removes that
                // pairing.
                int intResult = _shopDac.Usp_Web_Set_ShopBookmark_Delete(model.u_idx, model.shop_idx);
                dicRes.Add("ResultCode", intResult);
            }
            catch (Exception e)
            {
                dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_System);
                LogDac _logDac = new LogDac();
                _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_System, JsonConvert.SerializeObject(dicRes, Formatting.Indented), e.Message, "web", "Exception", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
            }
            data.Add(dicRes);
            strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
            return Content(strData);
        }
        #endregion

        #region 리뷰
        /// <summary>
        /// 리뷰 리스트 조회
        /// </summary>
        /// <param name="u_idx">회원번호</param>
        /// <param name="page">페이지</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Get_ShopReview_List(Models.ShopReviewListModel model)
        {
            string clientips = Request.UserHostAddress;
            string controller = ControllerContext.RouteData.Values["controller"].ToString();
            List<Object> data = new List<Object>();
            Dictionary<String, Object> dicRes = new Dictionary<string, object>();
            String strData = String.Empty;
            try
            {
                // The model is validated before its page is read, so a request that fails binding
                // never reaches the paging default below.
                if (!ModelState.IsValid)
                {
                    dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_NotParameter);
                    data.Add(dicRes);
                    strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
                    LogDac _logDac = new LogDac();
                    _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_NotParameter, JsonConvert.SerializeObject(dicRes, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                    return Content(strData);
                }
                // A bound page of 0, such as a missing or unparsable integer field, is treated as
                // the first page. Negative values are not changed.
                if (model.page == 0)
                {
                    model.page = 1;
                }
                Int32 totalPage = 0;
                Int32 Avg = 0;
                Int32 tcnt = 0;
                ShopDac _shopDac = new ShopDac();
                // Returns one page of reviews and, through out parameters, the page count, an
                // average and a total count for the shop given by model.shop_idx.
                DataTable dtResult = _shopDac.Usp_Web_Get_ShopReview_List(model.shop_idx, model.page, out totalPage,out Avg,out tcnt);
                dicRes.Add("ResultCode", 1);
                dicRes.Add("ResultData", dtResult);
                // On success totalpage and page reflect the request. For example, asking for page
                // 0 comes back as page 1 with the count from the data layer.
                dicRes.Add("totalpage", totalPage);
                dicRes.Add("page", model.page);
                dicRes.Add("Avg", Avg);
                dicRes.Add("tcnt", tcnt);
            }
            catch (Exception e)
            {
                // The error response repeats every success key with empty or zero values
                // (ResultData as an empty string, page 1), so a client reading fixed keys still
                // finds them all.
                dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_System);
                dicRes.Add("ResultData", "");
                dicRes.Add("totalpage", 0);
                dicRes.Add("page", 1);
                dicRes.Add("Avg", 0);
                dicRes.Add("tcnt", 0);
                LogDac _logDac = new LogDac();
                _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_System, JsonConvert.SerializeObject(dicRes, Formatting.Indented), e.Message, "web", "Exception", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
            }
            data.Add(dicRes);
            strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
            return Content(strData);
        }

        /// <summary>
        /// 가맹점 리뷰 등록
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Set_ShopReview_Image_Insert(Models.ShopReviewUploadModel model)
        {
            string clientips = Request.UserHostAddress;
            string controller = ControllerContext.RouteData.Values["controller"].ToString();


            List<Object> data = new List<Object>();
            Dictionary<String, Object> dicRes = new Dictionary<string, object>();
            String strData = String.Empty;
            try
            {
                if (!ModelState.IsValid)
                {
                    dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_NotParameter);
                    data.Add(dicRes);
                    strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
                    LogDac _logDac = new LogDac();
                    _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_NotParameter, JsonConvert.SerializeObject(dicRes, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                    return Content(strData);
                }
                #region Check
                // Steps run in a fixed order: eligibility check, optional image upload, then the
                // database insert. A refused user therefore never causes a blob to be written.
                ShopDac _shopDac = new ShopDac();
                int check = _shopDac.Usp_Web_Get_ShopReview_Check(model.u_idx, model.shop_idx);
                // Any value other than 1 from the eligibility check stops the write. The check
                // value itself goes into the log, not into the response.
                if (check != 1)
                {
                    // This path returns the key checkResult instead of ResultCode, so a client
                    // that checks only ResultCode finds no code in this case.
                    dicRes.Add("checkResult", EnumMgr.ErrorCode.Err_ReviewWrite);
                    data.Add(dicRes);
                    strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
                    LogDac _logDac = new LogDac();
                    _logDac.Usp_Web_Log_insert(check, JsonConvert.SerializeObject(dicRes, Formatting.Indented), "checkResult != 1", "web", "checkResult", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                    return Content(strData);
                }
                #endregion
                #region Upload
                // This stays an empty string when no image is sent, and the insert below then
                // stores an empty path.
                String FullPath = "";
                if (model.review_image != null)
                {
                    // The Azure storage client is built from the connection string named
                    // StorageConnection in the application configuration. If that entry is
                    // missing, reading ConnectionString throws and the catch runs.
                    BlobManager bm = new BlobManager(System.Configuration.ConfigurationManager.ConnectionStrings["StorageConnection"].ConnectionString);
                    // The current tick count is added to the file name so that repeated uploads by
                    // the same user to the same shop get different names.
                    long paySeed = DateTime.Now.Ticks;
                    // This is the public URL stored with the review: for shop 12, user 34 and tick
                    // count T it ends in review/12_34_T.png, placed under image_url and the
                    // container name.
                    FullPath = String.Format("{0}/{1}/{2}/{3}_{4}_{5}.png", Velveria.API.Resource.image_url, Velveria.API.Resource.container_name, "review", model.shop_idx, model.u_idx, paySeed);
                    // The blob name omits the URL prefix and folder, which are supplied as
                    // separate arguments. Its shop_user_tick.png form matches the last segment of
                    // FullPath, so the stored URL and the uploaded blob share a name.
                    bm.PutBlob(Velveria.API.Resource.container_name, String.Format("{0}_{1}_{2}.png", model.shop_idx, model.u_idx, paySeed), model.review_image, "review");
                    LogDac _logDac = new LogDac();
                    // Even a successful upload writes a log row, recording the container, the tick
                    // seed and the built URL under the category checkResult.
                    _logDac.Usp_Web_Log_insert(check, JsonConvert.SerializeObject(dicRes, Formatting.Indented), String.Format("container : {0}, filename : {1}, rename : {2}", Velveria.API.Resource.container_name, paySeed, FullPath), "web", "checkResult", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                }
                else
                {
                    LogDac _logDac = new LogDac();
                    // When no image is attached, a row is also logged with a fixed Korean message,
                    // and the review is still inserted without a picture.
                    _logDac.Usp_Web_Log_insert(check, JsonConvert.SerializeObject(dicRes, Formatting.Indented), "파일이 없습니다.", "web", "checkResult", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                }
                #endregion

                // The shop index comes before the user index here, the reverse of the check call
                // above, and the grade and the possibly empty image URL are passed with the text.
                int resultCode = _shopDac.Usp_Web_Set_ShopReview_Insert(model.shop_idx, model.u_idx, model.review_contents, model.grade, FullPath);
                dicRes.Add("ResultCode", resultCode);
                // Any result other than 1 is returned to the client as ResultCode and logged. An
                // upload that already happened is not undone.
                if (resultCode != 1)
                {
                    data.Add(dicRes);
                    strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
                    LogDac _logDac = new LogDac();
                    _logDac.Usp_Web_Log_insert(resultCode, JsonConvert.SerializeObject(dicRes, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                    return Content(strData);
                }
            }
            catch (Exception e)
            {
                // The catch fills the same set of keys as the review list error response except
                // tcnt, so a failed write looks like an empty review page.
                dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_System);
                dicRes.Add("ResultData", "");
                dicRes.Add("totalpage", 0);
                dicRes.Add("page", 1);
                dicRes.Add("Avg", 0);
                LogDac _logDac = new LogDac();
                _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_System, JsonConvert.SerializeObject(dicRes, Formatting.Indented), e.Message, "web", "Exception", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
            }
            data.Add(dicRes);
            strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
            return Content(strData);
        }

        /// <summary>
        /// 리뷰 신고
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Set_ShopReviewReport_Insert(Models.ShopReviewReportModel model)
        {
            string clientips = Request.UserHostAddress;
            string controller = ControllerContext.RouteData.Values["controller"].ToString();


            List<Object> data = new List<Object>();
            Dictionary<String, Object> dicRes = new Dictionary<string, object>();
            String strData = String.Empty;
            try
            {
                if (!ModelState.IsValid)
                {
                    dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_NotParameter);
                    data.Add(dicRes);
                    strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
                    LogDac _logDac = new LogDac();
                    _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_NotParameter, JsonConvert.SerializeObject(dicRes, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                    return Content(strData);
                }
                // This is filled by the data layer through an out parameter and returned to the
                // client next to the result code.
                int ReportCnt;
                ShopDac _shopDac = new ShopDac();
                // The report is tied to the review, the reporting user, a reason category and free
                // text. Nothing here checks whether the user has already reported the review.
                int resultCode = _shopDac.Usp_Web_Set_ShopReviewReport_Insert(model.review_idx, model.u_idx, model.reason_category, model.reason_contents, out ReportCnt);
                dicRes.Add("ResultCode", resultCode);
                // ReportCnt is sent back even when resultCode is not 1, because the early return
                // below reuses this dictionary.
                dicRes.Add("ReportCnt", ReportCnt);

                // A non-success code goes back through its own early return and log row. Success
                // falls through to the shared ending with the same keys.
                if (resultCode != 1)
                {
                    data.Add(dicRes);
                    strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
                    LogDac _logDac = new LogDac();
                    _logDac.Usp_Web_Log_insert(resultCode, JsonConvert.SerializeObject(dicRes, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                    return Content(strData);
                }
            }
            catch (Exception e)
            {
                dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_System);
                LogDac _logDac = new LogDac();
                _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_System, JsonConvert.SerializeObject(dicRes, Formatting.Indented), e.Message, "web", "Exception", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
            }
            data.Add(dicRes);
            strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
            return Content(strData);
        }

        /// <summary>
        /// 리뷰 삭제
        /// </summary>
        /// <param name="u_idx">회원번호</param>
        /// <param name="shop_idx">가맹점 인덱스</param>
        /// <param name="review_idx">리뷰 인덱스</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Set_ShopReview_Delete(Models.ShopReviewDeleteModel model)
        {
            string clientips = Request.UserHostAddress;
            string controller = ControllerContext.RouteData.Values["controller"].ToString();
            List<Object> data = new List<Object>();
            Dictionary<String, Object> dicRes = new Dictionary<string, object>();
            String strData = String.Empty;
            try
            {
                if (!ModelState.IsValid)
                {
                    dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_NotParameter);
                    data.Add(dicRes);
                    strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
                    LogDac _logDac = new LogDac();
                    _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_NotParameter, JsonConvert.SerializeObject(dicRes, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                    return Content(strData);
                }
                ShopDac _shopDac = new ShopDac();
                // The delete needs shop, user and review indexes together, and the result code
                // decides whether the removal is reported as successful.
                int resultCode = _shopDac.Usp_Web_Set_ShopReview_Delete(model.shop_idx, model.u_idx, model.review_idx);
                dicRes.Add("ResultCode", resultCode);
                // Any code other than 1 is returned unchanged and logged with the category
                // ResultCode, so the client sees the data layer's own reason code.
                if (resultCode != 1)
                {
                    data.Add(dicRes);
                    strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
                    LogDac _logDac = new LogDac();
                    _logDac.Usp_Web_Log_insert(resultCode, JsonConvert.SerializeObject(dicRes, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
                    return Content(strData);
                }
            }
            catch (Exception e)
            {
                // The error response for a delete carries only ResultCode, without the paging
                // fields the list actions add.
                dicRes.Add("ResultCode", EnumMgr.ErrorCode.Err_System);
                LogDac _logDac = new LogDac();
                _logDac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Err_System, JsonConvert.SerializeObject(dicRes, Formatting.Indented), e.Message, "web", "Exception", controller + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientips);
            }
            data.Add(dicRes);
            strData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);
            return Content(strData);
        }
        #endregion
    }
}
