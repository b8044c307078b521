/*
 * Holds request and response shapes for app-level calls. MVC model binding fills these properties
 * by matching request field names.
 */
using System;
using System.Web;

namespace web.velveria.co.kr.Models
{
    public class AppModel
    {
        public string si { get; set; }
    }

    public class OsVersionViewModel
    {
        public string version { get; set; }
        /// <summary>
        /// This is a non-nullable DateTime, so it reads as DateTime.MinValue whenever no value has
        /// been assigned.
        /// </summary>
        public DateTime version_update_date { get; set; }
        public string version_description { get; set; }
        public string os_type { get; set; }
        public string version_status { get; set; }
        public string version_display { get; set; }
    }
}
