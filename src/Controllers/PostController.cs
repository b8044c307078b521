/*
 * Serves three POST actions for an address popup: the full zip code list, the list of regions
 * (si/do), and the districts of one region given in AreaModel.si. Each action follows the same
 * path. It checks ModelState, asks UserDac for a DataTable, puts ResultCode and ResultData into a
 * dictionary, wraps that in a one-element list and returns it as indented JSON text. A validation
 * failure returns ErrorWebParam early, an exception returns ErrorUnknown, and both are logged
 * through LogDac together with the request form, query string and client address.
 */
using Velveria.Framework.DataValue.Log;
using Velveria.Framework.DataValue.User;
using Velveria.Framework.Manager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web.Mvc;
using web.velveria.co.kr.Models;


namespace web.velveria.co.kr.Controllers
{
    public class PostController : Controller
    {

        // 주소 관련 팝업 처리
        // 우편번호 조회
        [HttpPost]
        public ActionResult Get_ZipCode_List()
        {
            // Read before the try block so that both failure branches can log the client address
            // and the "Post/ActionName" path.
            string strUserHostAddress = Request.UserHostAddress;
            string strControllerName = ControllerContext.RouteData.Values["controller"].ToString();

            // The response is always a JSON array holding one object, e.g.
            // [{"ResultCode":1,"ResultData":[{...row...}]}]; Json.NET writes the DataTable as an
            // array of row objects.
            List<object> lstResult = new List<object>();
            var dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;

            try
            {


                // Returns before any database call; without the early return the code would go on
                // to query and append a second ResultCode.
                if (!ModelState.IsValid) // Validation error.
                {
                    // Json.NET writes this enum as its number by default, so clients compare
                    // numeric codes here as on the success path.
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.ErrorWebParam);
                    lstResult.Add(dicResult);
                    strResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

                    // The log entry records the serialized error response, the ModelState entries,
                    // "web"/"param" tags, the path built from the controller route value and the
                    // method name (e.g. "Post/Get_ZipCode_List"), and the raw form, query string
                    // and client address.
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ErrorWebParam, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strControllerName + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strUserHostAddress);

                    return Content(strResult);
                }

                UserDac dbDac = new UserDac();

                DataTable dt = dbDac.usp_Web_Get_ZipCode_List();


                // 1 is the success code that clients check before reading ResultData.
                dicResult.Add("ResultCode", 1);
                dicResult.Add("ResultData", dt);

            }
            catch (Exception projectError)
            {
                // On an exception ResultData is never added, so the client receives only the error
                // code.
                dicResult.Add("ResultCode", EnumMgr.ErrorCode.ErrorUnknown);
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ErrorUnknown, JsonConvert.SerializeObject(dicResult, Formatting.Indented), projectError.Message,
                        "web", "Exception", strControllerName + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strUserHostAddress);

            }

            // The success and exception paths meet here; the validation path has already returned.
            lstResult.Add(dicResult);

            strResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(strResult);



        }
        // 주소 관련 팝업 처리
        // 지역(Si/도) 조회
        [HttpPost]
        public ActionResult ZipCode_Si_List()
        {

            string strUserHostAddress = Request.UserHostAddress;
            string strControllerName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            var dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;

            try
            {


                // Same validation, logging and early return as Get_ZipCode_List.
                if (!ModelState.IsValid) // Validation error.
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.ErrorWebParam);
                    lstResult.Add(dicResult);
                    strResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ErrorWebParam, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strControllerName + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strUserHostAddress);

                    return Content(strResult);
                }

                UserDac dbDac = new UserDac();

                // Returns the regions whose values are later sent back as model.si to
                // ZipCode_GU_List.
                DataTable dt = dbDac.usp_Web_Get_ZipCode_Si_List();


                dicResult.Add("ResultCode", 1);
                dicResult.Add("ResultData", dt);
            }
            catch (Exception projectError)
            {
                dicResult.Add("ResultCode", EnumMgr.ErrorCode.ErrorUnknown);
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ErrorUnknown, JsonConvert.SerializeObject(dicResult, Formatting.Indented), projectError.Message,
                        "web", "Exception", strControllerName + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strUserHostAddress);
            }

            lstResult.Add(dicResult);

            strResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(strResult);

        }
        // 주소 관련 팝업 처리
        // 지역(Si/도) > 구군 조회
        [HttpPost]
        public ActionResult ZipCode_GU_List(AreaModel model)
        {
            string strUserHostAddress = Request.UserHostAddress;
            string strControllerName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            var dicResult = new Dictionary<string, object>();

            string strResult = string.Empty;

            try
            {


                // Same validation branch; it is the one action with a bound model, so binding
                // errors on AreaModel make ModelState invalid here.
                if (!ModelState.IsValid) // Validation error.
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.ErrorWebParam);
                    lstResult.Add(dicResult);
                    strResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ErrorWebParam, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strControllerName + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strUserHostAddress);

                    return Content(strResult);
                }

                UserDac dbDac = new UserDac();
                // model.si selects the region, and the procedure returns only that region's
                // districts.
                DataTable dt = dbDac.usp_Web_Get_ZipCode_GU_List(model.si);


                dicResult.Add("ResultCode", 1);
                dicResult.Add("ResultData", dt);

            }
            catch (Exception projectError)
            {
                dicResult.Add("ResultCode", EnumMgr.ErrorCode.ErrorUnknown);
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ErrorUnknown, JsonConvert.SerializeObject(dicResult, Formatting.Indented), projectError.Message,
                        "web", "Exception", strControllerName + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), strUserHostAddress);
            }

            lstResult.Add(dicResult);

            strResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(strResult);
        }


    }
}
