/*
 * Holds request models for the area lookup, the paged donation list, single donation detail and
 * donating coins.
 */
using System.Web;

namespace web.velveria.co.kr.Models
{
    public class AreaModel
    {
        public string si { get; set; }
    }

    public class DonationListModel
    {
        public int page { get; set; }
    }

    public class DonationDetailModel
    {
        public int d_idx { get; set; }
    }

    public class DonationUselModel
    {
        public int u_idx { get; set; }
        /// <summary>
        /// coin is a plain int; zero or negative amounts are not rejected by this class.
        /// </summary>
        public int d_idx { get; set; }
        public int coin { get; set; }
    }
}
