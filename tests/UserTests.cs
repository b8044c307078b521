/*
 * Covers sign-up, login, temporary users, leaving and rejoining, settings, account hold and the
 * SMS code rules through the User, App and MyWallet endpoints. Most flows first get a confirmed
 * code from Api.Confirmed and pass its Idx and Code as auth_idx and auth_num; Login wraps this for
 * send_sms_for_login. The code-rule tests go lower: they request a code, read it with Api.SmsCode,
 * and shift regdate or confirm_date in the auth table through Api.Sql to reach the expiry cases.
 * User endpoints answer an array indexed with [0]. App endpoints answer an object directly.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Velveria.Tests
{
    // Users and SMS authentication: codes come from the SMS gateway stand-in's outbox.
    public class UserTests
    {
        private static JsonNode Login(string phone, string pwd, string new_phone = "")
        {
            // A fresh code is confirmed for phone on each call, even when the account moves to
            // new_phone.
            var auth = Api.Confirmed("send_sms_for_login", phone);
            return Api.Post("User/Set_Userinfo_Login", ("pwd", pwd), ("phone", phone), ("new_phone", new_phone), ("device_id", "dev-login"),
                ("os_type", "ios"), ("auth_idx", auth.Idx), ("auth_num", auth.Code))[0];
        }

        /// <summary>
        /// item holds the user's fields.
        /// </summary>
        private static JsonNode Info(int u_idx) => Api.Post("App/Get_Userinfo", ("u_idx", u_idx))["item"];

        [Fact]
        public void Sign_up_from_sms_to_Get_Userinfo_shows_the_member_and_no_clear_password()
        {
            string phone = Api.NewPhone();
            int u_idx = Api.Member(phone, "secret-1");

            var row = Api.Post("User/Get_Userinfo", ("u_idx", u_idx))[0]["ResultData"][0];
            Assert.Equal(phone, (string)row["phone"]);
            Assert.Equal(1, (int)row["u_status"]);
            Assert.Equal("1990", (string)row["birth_Year"]);
            // The row matches only if pwd_hash is SHA-256 of pwd_salt followed by the password, so
            // the password is stored salted and hashed.
            Assert.Equal(1L, Convert.ToInt64(Api.Sql($"SELECT COUNT(*) FROM userinfo WHERE u_idx = {u_idx} AND pwd_hash = SHA2(CONCAT(pwd_salt, 'secret-1'), 256)")));
        }

        [Fact]
        public void Login_needs_the_password_and_moves_the_account_to_new_phone()
        {
            string phone = Api.NewPhone(), newPhone = Api.NewPhone();
            int u_idx = Api.Member(phone, "pw");

            // A wrong password answers -60002; an unregistered phone answers -60001.
            Assert.Equal(-60002, (int)Login(phone, "wrong")["ResultCode"]);
            Assert.Equal(-60001, (int)Login(Api.NewPhone(), "pw")["ResultCode"]);
            // A login with new_phone moves the account; Get_Userinfo then shows newPhone and this
            // login's os_type.
            var ok = Login(phone, "pw", newPhone);
            Assert.Equal(1, (int)ok["ResultCode"]);
            Assert.Equal(u_idx, (int)ok["u_idx"]);
            Assert.Equal(newPhone, (string)Info(u_idx)["phone"]);
            Assert.Equal("ios", (string)Info(u_idx)["os_type"]);
            Api.Confirmed("send_sms_for_login", "+82" + Api.NewPhone().Substring(1));   // the code reaches "+82..." as typed
        }

        [Fact]
        public void Temporary_user_joins_and_keeps_its_u_idx()
        {
            string device = "device-" + Guid.NewGuid(), phone = Api.NewPhone();
            var temp = Api.Post("App/Set_Userinfo_Tempuser_Insert", ("device_id", device), ("os_type", "android"));
            int u_idx = (int)temp["user"]["u_idx"];
            // Otype is 1 on the first insert for a device and 2 when the same device is inserted
            // again.
            Assert.Equal(1, (int)temp["Otype"]);
            Assert.Equal(2, (int)Api.Post("App/Set_Userinfo_Tempuser_Insert", ("device_id", device), ("os_type", "android"))["Otype"]);

            var auth = Api.Confirmed("send_sms_for_join", phone);
            (string, object)[] form = { ("u_idx", u_idx), ("pwd", "pw"), ("pwd2", "pw"), ("phone", phone), ("sex", "F"), ("auth_idx", auth.Idx), ("auth_num", auth.Code) };
            // Joining keeps the temporary u_idx.
            var joined = Api.Post("User/Set_Userinfo_Tempuser_Join", form)[0];

            Assert.Equal(1, (int)joined["ResultCode"]);
            Assert.Equal(u_idx, (int)joined["u_idx"]);
            Assert.Equal(1, (int)Info(u_idx)["u_status"]);
            Assert.Equal(phone, (string)Info(u_idx)["phone"]);
            // Posting the same join form again is refused with -60005.
            Assert.Equal(-60005, (int)Api.Post("User/Set_Userinfo_Tempuser_Join", form)[0]["ResultCode"]);
            Assert.Equal(1, (int)Login(phone, "pw")["ResultCode"]);
        }

        [Fact]
        public void Transfer_hands_the_device_to_the_member_whose_u_idx_comes_back()
        {
            string phone = Api.NewPhone(), device = "device-" + Guid.NewGuid();
            int member = Api.Member(phone, "pw");
            int temp = (int)Api.Post("App/Set_Userinfo_Tempuser_Insert", ("device_id", device), ("os_type", "ios"))["user"]["u_idx"];
            // One confirmed code serves both attempts; the wrong password does not use it up, as
            // the second call succeeds.
            var auth = Api.Confirmed("send_sms_for_login", phone);
            JsonNode Transfer(string pwd) => Api.Post("User/Set_Userinfo_Tempuser_Transfer", ("u_idx", temp), ("pwd", pwd), ("phone", phone),
                ("device_id", device), ("os_type", "ios"), ("auth_idx", auth.Idx), ("auth_num", auth.Code))[0];

            var refused = Transfer("wrong");
            Assert.Equal(-60002, (int)refused["ResultCode"]);
            // A refused transfer answers u_idx 0.
            Assert.Equal(0, (int)refused["u_idx"]);
            var done = Transfer("pw");
            Assert.Equal(1, (int)done["ResultCode"]);
            // Success answers the member's u_idx, not the temporary one, and the member then holds
            // the device.
            Assert.Equal(member, (int)done["u_idx"]);
            Assert.Equal(device, (string)Info(member)["device_id"]);
        }

        [Fact]
        public void A_member_who_left_rejoins_on_the_same_phone_as_a_new_member()
        {
            string phone = Api.NewPhone();
            int old = Api.Member(phone, "old-pw");
            // Leaving needs the password.
            Assert.Equal(1, (int)Api.Post("MyWallet/Set_User_Leave", ("u_idx", old), ("pwd", "old-pw"))[0]["ResultCode"]);

            // A rejoin code is requested for the phone of the member who left.
            var auth = Api.Confirmed("send_sms_for_rejoin", phone);
            JsonNode SignUp() => Api.Post("User/Set_Userinfo_Insert", ("pwd", "new-pw"), ("pwd2", "new-pw"), ("phone", phone),
                ("os_type", "android"), ("auth_idx", auth.Idx), ("auth_num", auth.Code))[0];
            var joined = SignUp();
            Assert.Equal(1, (int)joined["ResultCode"]);
            int u_idx = (int)joined["u_idx"];
            // A new u_idx is issued, not the old one.
            Assert.NotEqual(old, u_idx);

            Assert.Equal(u_idx, (int)Login(phone, "new-pw")["u_idx"]);
            // The phone now counts as taken (-40002), and the answer carries only u_idx and
            // u_status of the new member, in that order.
            var lookup = Api.Post("User/send_sms_for_join", ("auth_phone", phone))[0];
            Assert.Equal((-40002, u_idx), ((int)lookup["ResultCode"], (int)lookup["ResultData"][0]["u_idx"]));
            Assert.Equal(new[] { "u_idx", "u_status" }, lookup["ResultData"][0].AsObject().Select(c => c.Key));
            Assert.Equal(-60003, (int)SignUp()["ResultCode"]);   // the new member is active
        }

        [Fact]
        public void Settings_change_only_the_flags_given_and_show_in_App_Get_Userinfo()
        {
            int u_idx = Api.NewUser();

            // Only isPush and isAutoCheckin are given, so isNotice stays Y.
            Assert.Equal(1, (int)Api.Post("App/Usp_Web_Set_User_Config_Update", ("u_idx", u_idx), ("isPush", "N"), ("isAutoCheckin", "N"))["ResultCode"]);
            // coin_auto_exchange shows as isAutoExchangeCoin.
            Assert.Equal(1, (int)Api.Post("MyWallet/Set_CoinAutoExchange_Update", ("u_idx", u_idx), ("coin_auto_exchange", "Y"))[0]["ResultCode"]);
            Assert.Equal(1, (int)Api.Post("App/Set_Appid_update", ("u_idx", u_idx), ("app_id", "push-token"))["ResultCode"]);
            // An unknown u_idx answers -60001.
            Assert.Equal(-60001, (int)Api.Post("App/Set_Appid_update", ("u_idx", int.MaxValue), ("app_id", "x"))["ResultCode"]);

            var info = Info(u_idx);
            Assert.Equal(("Y", "N", "Y", "N", "push-token"),
                ((string)info["isNotice"], (string)info["isPush"], (string)info["isAutoExchangeCoin"], (string)info["isAutoCheckin"], (string)info["app_id"]));
        }

        [Fact]
        public void Hold_needs_a_confirmed_code_and_then_login_is_refused()
        {
            string phone = Api.NewPhone();
            Api.Member(phone, "pw");
            var auth = Api.Confirmed("send_sms_for_login", phone);

            // A wrong auth_num is refused with -30000; the right code then holds the account.
            Assert.Equal(-30000, (int)Api.Post("User/Set_Userinfo_Hold", ("phone", phone), ("auth_idx", auth.Idx), ("auth_num", "00000"))[0]["ResultCode"]);
            Assert.Equal(1, (int)Api.Post("User/Set_Userinfo_Hold", ("phone", phone), ("auth_idx", auth.Idx), ("auth_num", auth.Code))[0]["ResultCode"]);
            // A held account cannot log in (-60004) even with a confirmed code, and its phone
            // cannot sign up (-60003).
            Assert.Equal(-60004, (int)Api.Post("User/Set_Userinfo_Login", ("pwd", "pw"), ("phone", phone), ("auth_idx", auth.Idx), ("auth_num", auth.Code))[0]["ResultCode"]);
            Assert.Equal(-60003, (int)Api.Post("User/Set_Userinfo_Insert", ("pwd", "pw"), ("pwd2", "pw"), ("phone", phone), ("auth_idx", auth.Idx), ("auth_num", auth.Code))[0]["ResultCode"]);
        }

        [Fact]
        public void A_code_is_good_only_for_its_auth_idx_and_phone_once_confirmed_and_in_time()
        {
            string phone = Api.NewPhone(), other = Api.NewPhone();
            int idx = (int)Api.Post("User/send_sms_for_join", ("auth_phone", phone))[0]["auth_idx"];
            string code = Api.SmsCode(phone);
            JsonNode Check(string p, string num) => Api.Post("User/Set_Auth_CheckProcess", ("auth_idx", idx), ("auth_phone", p), ("auth_num", num))[0];
            JsonNode SignUp() => Api.Post("User/Set_Userinfo_Insert", ("pwd", "pw"), ("pwd2", "pw"), ("phone", phone), ("auth_idx", idx), ("auth_num", code))[0];

            Assert.Equal(-40001, (int)SignUp()["ResultCode"]);             // not confirmed yet
            Assert.Equal(-50012, (int)Check(other, code)["ResultCode"]);  // another phone
            // Moving regdate back 5 minutes puts the code out of time, and the check answers
            // -50011.
            Api.Sql($"UPDATE auth SET regdate = regdate - INTERVAL 5 MINUTE WHERE auth_idx = {idx}");
            Assert.Equal(-50011, (int)Check(phone, code)["ResultCode"]);  // expired
            // Resetting regdate makes the same code valid again.
            Api.Sql($"UPDATE auth SET regdate = NOW() WHERE auth_idx = {idx}");
            Assert.Equal(1, (int)Check(phone, code)["ResultCode"]);
            // Moving the confirmation back 31 minutes puts it past 30 minutes.
            Api.Sql($"UPDATE auth SET confirm_date = confirm_date - INTERVAL 31 MINUTE WHERE auth_idx = {idx}");
            Assert.Equal(-40001, (int)SignUp()["ResultCode"]);             // confirmed too long ago
        }

        [Fact]
        public void Wrong_codes_are_counted_and_the_sixth_blocks_the_phone()
        {
            string phone = Api.NewPhone();
            int idx = (int)Api.Post("User/send_sms_for_login", ("auth_phone", phone))[0]["auth_idx"];
            JsonNode Check(string num) => Api.Post("User/Set_Auth_CheckProcess", ("auth_idx", idx), ("auth_phone", phone), ("auth_num", num))[0];

            // Each wrong code answers -50010, with auth_count rising from 1 to 5.
            for (int i = 1; i <= 5; i++)
            {
                var wrong = Check("00000");
                Assert.Equal((-50010, i), ((int)wrong["ResultCode"], (int)wrong["auth_count"]));
            }
            // The sixth wrong code blocks the phone, with block_endDate more than 30 minutes
            // ahead.
            var blocked = Check("00000");
            Assert.Equal(-50001, (int)blocked["ResultCode"]);
            Assert.Equal(1L, Convert.ToInt64(Api.Sql($"SELECT COUNT(*) FROM auth_block WHERE auth_phone = '{phone}' AND block_endDate > NOW() + INTERVAL 30 MINUTE")));
            // While the phone is blocked, the right code and a new join request both answer
            // -50001.
            Assert.Equal(-50001, (int)Check(Api.SmsCode(phone))["ResultCode"]);
            Assert.Equal(-50001, (int)Api.Post("User/send_sms_for_join", ("auth_phone", phone))[0]["ResultCode"]);
        }

        [Fact]
        public void Repeated_requests_block_the_phone_with_a_block_endDate()
        {
            string phone = Api.NewPhone();
            for (int i = 1; i <= 5; i++)
            {
                // auth_count counts the requests for the phone: 1 to 5.
                Assert.Equal(i, (int)Api.Post("User/send_sms_for_join", ("auth_phone", phone))[0]["auth_count"]);
            }
            // The sixth join request answers -30005 with a block_endDate; a login request then
            // answers -40001.
            var join = Api.Post("User/send_sms_for_join", ("auth_phone", phone))[0];
            var login = Api.Post("User/send_sms_for_login", ("auth_phone", phone))[0];

            Assert.Equal(-30005, (int)join["ResultCode"]);
            Assert.Equal(6, (int)join["auth_count"]);
            Assert.NotEqual("", (string)join["block_endDate"]);
            Assert.Equal(-40001, (int)login["ResultCode"]);
            Assert.Equal(1L, Convert.ToInt64(Api.Sql($"SELECT COUNT(*) FROM auth_block WHERE auth_phone = '{phone}' AND block_endDate > NOW()")));
        }

        [Fact]
        public void A_members_phone_is_refused_for_sign_up()
        {
            string phone = Api.NewPhone();
            Api.Member(phone, "pw");

            // A member's phone answers -40002 to a join request.
            Assert.Equal(-40002, (int)Api.Post("User/send_sms_for_join", ("auth_phone", phone))[0]["ResultCode"]);
        }

        [Theory]
        [InlineData("User/Set_Userinfo_Insert")]
        [InlineData("User/Set_Userinfo_Tempuser_Join")]
        public void Different_pwd_and_pwd2_answer_RESULT_NOT_CHECK_PASSWORD(string path)
        {
            // Only pwd and pwd2 differ from a valid request; both paths answer -40006 even with
            // auth_idx 1 and auth_num "1".
            var answer = Api.Post(path, ("u_idx", 1), ("pwd", "a"), ("pwd2", "b"), ("phone", Api.NewPhone()), ("auth_idx", 1), ("auth_num", "1"));

            Assert.Equal(-40006, (int)answer[0]["ResultCode"]);
        }

        [Fact]
        public void U_idx_0_answers_INVALID_ARGUMENT()
        {
            // User/Get_Userinfo answers -10000 inside an array; App/Get_Userinfo answers -10001 as
            // an object.
            Assert.Equal(-10000, (int)Api.Post("User/Get_Userinfo", ("u_idx", 0))[0]["ResultCode"]);
            Assert.Equal(-10001, (int)Api.Post("App/Get_Userinfo", ("u_idx", 0))["ResultCode"]);
        }
    }
}
