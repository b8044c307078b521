/*
 * Holds the parameters for listing coupons and for redeeming one. A coupon is redeemed either with
 * a password or with a beacon's identifiers, following the same two-way pattern used for coin
 * spending.
 */
using System.Web;

namespace web.velveria.co.kr.Models
{
    public class CouponListParamModel
    {
        public int u_idx { get; set; }
        /// <summary>
        /// Coordinates arrive as text. The sort, available and category filters are also free
        /// strings, so this class does not restrict them to fixed values.
        /// </summary>
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string coupon_category { get; set; }
        public string sort { get; set; }
        public string available { get; set; }
        public int page { get; set; }
        public string searchText { get; set; }
    }

    public class CouponUsePwdParam
    {
        public int u_idx { get; set; }
        public int coupon_idx { get; set; }
        public int shop_idx { get; set; }
        public string pwd { get; set; }
    }

    /// <summary>
    /// Carries the same identity fields as CouponUsePwdParam, with pwd replaced by the three beacon
    /// identifiers.
    /// </summary>
    public class CouponUseBeaconModel
    {
        public int u_idx { get; set; }
        public int coupon_idx { get; set; }
        public int shop_idx { get; set; }
        public string beacon_uuid { get; set; }
        public string beacon_major { get; set; }
        public string beacon_minor { get; set; }
    }
}
