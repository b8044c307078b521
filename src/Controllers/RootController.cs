/*
 * Returns views for the site's top-level pages without passing any model data.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace web.velveria.co.kr.Controllers
{
    public class RootController : Controller
    {
        public ActionResult Index()
        {
            // Names the view explicitly, so the root page and the Velveria action render the same
            // view.
            return View("Velveria");
        }

        public ActionResult Join()
        {
            // View() looks up a view named after the action, so each action here needs a matching
            // view file or rendering throws.
            return View();
        }

        public ActionResult Login()
        {
            return View();
        }

        public ActionResult TempUser()
        {
            return View();
        }

        public ActionResult Velveria()
        {
            return View();
        }

        public ActionResult dev()
        {
            return View();
        }
      
    }

}
