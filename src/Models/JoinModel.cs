/*
 * Holds request models for account creation, login, temporary accounts, SMS verification, account
 * hold and temporary password reset. Most of them carry an auth_idx and auth_num pair, tying the
 * request to an earlier SMS verification. Device_id, app_id and os_type recur in many of them to
 * identify the installed app.
 */
using System.Web;

namespace web.velveria.co.kr.Models
{
    public class JoinModel
    {
        public string pwd { get; set; }
        /// <summary>
        /// Both password fields are bound as given; no attribute or code in this class requires
        /// them to match.
        /// </summary>
        public string pwd2 { get; set; }
        public string phone { get; set; }
        public string birth_year { get; set; }
        public string birth_month { get; set; }
        public string birth_day { get; set; }
        public string email { get; set; }
        public string sex { get; set; }
        public string addr { get; set; }
        public string device_id { get; set; }
        public string app_id { get; set; }
        public string os_type { get; set; }
        /// <summary>
        /// auth_idx defaults to 0 when absent, so a request that skips the SMS step still binds
        /// successfully.
        /// </summary>
        public int auth_idx { get; set; }
        public string auth_num { get; set; }
    }

    public class LoginModel
    {
        public string pwd { get; set; }
        public string phone { get; set; }
        /// <summary>
        /// phone and new_phone sit side by side, letting one login request name both a current
        /// number and a replacement.
        /// </summary>
        public string new_phone { get; set; }
        public string device_id { get; set; }
        public string app_id { get; set; }
        public string os_type { get; set; }
        public int auth_idx { get; set; }
        public string auth_num { get; set; }
    }
    /// <summary>
    /// Carries only the device identity, with no user fields.
    /// </summary>
    public class JoinTempInsertModel
    {
        public string device_id { get; set; }
        public string app_id { get; set; }
        public string os_type { get; set; }
    }

    public class AppIDUpdateModel
    {
        public string device_id { get; set; }
        public string app_id { get; set; }
        public int u_idx { get; set; }
    }

    /// <summary>
    /// Shares LoginModel's fields and adds u_idx, so the request names an existing user by index as
    /// well as by phone.
    /// </summary>
    public class JoinTemptransferModel
    {
        public int u_idx { get; set; }
        public string pwd { get; set; }
        public string phone { get; set; }
        public string new_phone { get; set; }
        public string device_id { get; set; }
        public string app_id { get; set; }
        public string os_type { get; set; }
        public int auth_idx { get; set; }
        public string auth_num { get; set; }
    }

    /// <summary>
    /// Has the same fields as JoinModel plus u_idx, so the full registration data travels together
    /// with a user index.
    /// </summary>
    public class JoinTempModel
    {
        public int u_idx { get; set; }
        public string pwd { get; set; }
        public string pwd2 { get; set; }
        public string phone { get; set; }
        public string birth_year { get; set; }
        public string birth_month { get; set; }
        public string birth_day { get; set; }
        public string email { get; set; }
        public string sex { get; set; }
        public string addr { get; set; }
        public string device_id { get; set; }
        public string app_id { get; set; }
        public string os_type { get; set; }
        public int auth_idx { get; set; }
        public string auth_num { get; set; }
    }

    public class SendSMSModel
    {
        public int u_idx { get; set; }
        public string auth_phone { get; set; }
    }

    /// <summary>
    /// Has the fields needed to check a code: the auth_idx that identifies the verification, the
    /// phone and the number entered. SendSMSModel only names the phone and user.
    /// </summary>
    public class CheckSMSModel
    {
        public int auth_idx { get; set; }
        public string auth_type { get; set; }
        public string auth_phone { get; set; }
        public string auth_num { get; set; }
    }

    public class UserHoldModel
    {
        public string phone { get; set; }
        public int auth_idx { get; set; }
        public string auth_num { get; set; }
    }

    public class UserTempPwdUpdateModel
    {
        public string auth_phone { get; set; }
        public int auth_idx { get; set; }
        public string auth_num { get; set; }
        /// <summary>
        /// Only this verification model carries a mail address alongside the SMS proof.
        /// </summary>
        public string userMail { get; set; }

    }



}
