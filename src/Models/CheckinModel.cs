/*
 * Holds the request shapes for three beacon actions: check-in, check update and check-out. Each
 * identifies the user by u_idx and the beacon by UUID with Major and Minor, and also carries the
 * caller's IP, coordinates and GPS flag.
 */
using System.Web;

namespace web.velveria.co.kr.Models
{
    public class CheckinModel
    {
        public int u_idx { get; set; }
        public string beacon_uuid { get; set; }
        public string Major { get; set; }
        public string Minor { get; set; }
        public string check_ip { get; set; }
        /// <summary>
        /// Latitude and longitude are kept as strings, so binding accepts any text and nothing here
        /// parses or range-checks them.
        /// </summary>
        public string la { get; set; }
        public string lo { get; set; }
        public string gps_enable { get; set; }
    }

    /// <summary>
    /// Unlike CheckinModel, this model and CheckOutModel also carry check_certkey. Apart from that
    /// field, the two share the same fields as CheckinModel.
    /// </summary>
    public class CheckUpdateModel
    {
        public int u_idx { get; set; }
        public string beacon_uuid { get; set; }
        public string Major { get; set; }
        public string Minor { get; set; }
        public string check_ip { get; set; }
        public string check_certkey { get; set; }
        public string la { get; set; }
        public string lo { get; set; }
        public string gps_enable { get; set; }
    }

    public class CheckOutModel
    {
        public int u_idx { get; set; }
        public string beacon_uuid { get; set; }
        public string Major { get; set; }
        public string Minor { get; set; }
        public string check_ip { get; set; }
        public string check_certkey { get; set; }
        public string la { get; set; }
        public string lo { get; set; }
        public string gps_enable { get; set; }
    }

   
}
