/*
 * Serves the Index action by rendering its default view with no model.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace web.velveria.co.kr.Controllers
{
    public class ErrorController : Controller
    {
        // GET: Error
        public ActionResult Index()
        {
            return View();
        }
    }
}
