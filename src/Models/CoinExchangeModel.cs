/*
 * Holds request models for coin operations on a shop. One exchanges a minute amount, and two spend
 * coins. The spending pair differ only in how the user proves presence at the shop: a shop
 * password or a beacon's UUID, major and minor.
 */
using System.Web;

namespace web.velveria.co.kr.Models
{
    public class CoinExchangeModel
    {
        public int u_idx { get; set; }
        public int shop_idx { get; set; }
        /// <summary>
        /// An int with no range limits here, so zero and negative values bind without error.
        /// </summary>
        public int setMin { get; set; }
    }

    public class CoinUsePwdModel
    {
        public int u_idx { get; set; }
        public int shop_idx { get; set; }
        public string shop_password { get; set; }
        public int setCoin { get; set; }
    }

    public class CoinUseBeaconModel
    {
        public int u_idx { get; set; }
        public int shop_idx { get; set; }
        public string beacon_uuid { get; set; }
        public string beacon_major { get; set; }
        public string beacon_minor { get; set; }
        public int setCoin { get; set; }
    }
}
