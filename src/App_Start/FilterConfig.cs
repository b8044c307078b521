/*
 * Registers MVC filters that apply to every controller action in the site.
 */
using System.Web;
using System.Web.Mvc;

namespace web.velveria.co.kr
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            // HandleErrorAttribute catches unhandled exceptions thrown by actions and renders the
            // shared Error view, but only when custom errors are enabled in configuration.
            filters.Add(new HandleErrorAttribute());
        }
    }
}
