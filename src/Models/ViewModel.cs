/*
 * Holds output shapes: the result of sending an SMS, and a flat view of one user's account,
 * profile, balances, cafe and settings.
 */
using System;
using System.Web;

namespace web.velveria.co.kr.Models
{
    public class SMSViewModel
    {
        public int ResultCode { get; set; }
        /// <summary>
        /// ResultCode is an int, and CertCode holds the issued certificate code as text.
        /// </summary>
        public string CertCode { get; set; }
    }

    public class UserInfoViewModel
    {
        public int u_idx { get; set; }
        public string email { get; set; }
        public DateTime regdate { get; set; }
        public string phone { get; set; }
        public string device_id { get; set; }  
        public string app_id { get; set; }   
        public int u_status { get; set; }
        /// <summary>
        /// Both deletion dates are non-nullable DateTime, so an account with no deletion reads
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DeleteRequestDate { get; set; }
        public DateTime DeleteCompleteDate { get; set; }
        public string addr { get; set; }
        public string birth_Year { get; set; }
        public string birth_Month { get; set; }
        public string birth_Day { get; set; }
        public string sex { get; set; }
        public string os_type { get; set; }
        /// <summary>
        /// min and coin are plain ints holding the user's balances.
        /// </summary>
        public int min { get; set; }
        public int coin { get; set; }
        public int cafe_idx { get; set; }
        public string cafe_logo { get; set; }
        /// <summary>
        /// The four setting flags are strings rather than bools, so a consumer must compare text
        /// values.
        /// </summary>
        public string isNotice { get; set; }
        public string isPush { get; set; }
        public string isAutoExchangeCoin { get; set; }
        public string isAutoCheckin { get; set; }
        
    }
}
