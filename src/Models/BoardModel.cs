/*
 * Holds request models for paged, searchable notice and FAQ lists. BoardModel has no members.
 */
using System.Web;

namespace web.velveria.co.kr.Models
{
    public class BoardModel
    {

    }

    public class BoardNoticeListModel
    {
        /// <summary>
        /// When the request omits page, or sends a value that is not numeric, model binding leaves
        /// it at 0.
        /// </summary>
        public int page { get; set; }
        public string searchText { get; set; }
    }

    public class BoardFAQListModel
    {
        public string faq_category { get; set; }
        public int page { get; set; }
        public string searchText { get; set; }
    }

}
