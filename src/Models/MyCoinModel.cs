/*
 * Holds request models for the coin history: paging a user's history, deleting entries, and
 * querying exchangeable coins per shop. HistoryModel has no members.
 */
using System.Web;

namespace web.velveria.co.kr.Models
{
    public class HistoryModel
    {

    }

    public class HistoryListModel
    {
        public int u_idx { get; set; }
        public int page { get; set; }
    }

    public class HistoryDeleteModel
    {
        public int u_idx { get; set; }
        /// <summary>
        /// history_idx is a string rather than an int, so binding accepts any text here.
        /// </summary>
        public string history_idx { get; set; }
    }

    public class ExchangeableCoinHistoryModel
    {
        public int u_idx { get; set; }
        public int shop_idx { get; set; }
    }
}
