/*
 * Holds request models for wallet account management: password change, profile edit, account
 * withdrawal and the automatic coin exchange setting.
 */
using System.Web;

namespace web.velveria.co.kr.Models
{
    public class MyWalletModel
    {
    }

    public class MyWalletUserPasswordUpdate
    {
        public int u_idx { get; set; }
        public string pwd { get; set; }
        /// <summary>
        /// newPwd and newPwd2 bind independently; nothing here compares them with each other or
        /// with pwd.
        /// </summary>
        public string newPwd { get; set; }
        public string newPwd2 { get; set; }
    }

    public class MyWalletUserinfoUpdate
    {
        public int u_idx { get; set; }
        public string sex { get; set; }
        public string birth_Year { get; set; }
        public string birth_Month { get; set; }
        /// <summary>
        /// The capital B differs from birth_Year and birth_Month. The default MVC binder matches
        /// names without regard to case, but a case-sensitive JSON serializer would emit this name
        /// with its casing as written.
        /// </summary>
        public string Birth_Day { get; set; }
        public string addr { get; set; }
    }

    public class MyWalletUserLeave
    {
        public int u_idx { get; set; }
        public string pwd { get; set; }
        public string phone { get; set; }
        /// <summary>
        /// Withdrawal asks for the password and also the SMS verification pair, like the join
        /// models.
        /// </summary>
        public int auth_idx { get; set; }
        public string auth_num { get; set; }
    }

    public class CoinAutoExchangeLeave
    {
        public int u_idx { get; set; }
        /// <summary>
        /// The setting travels as a string, not a bool, so any text binds.
        /// </summary>
        public string coin_auto_exchange { get; set; }
    }
}
