/*
 * Drives the running site's user and wallet actions through form posts and checks the JSON result
 * codes. Mail and SMS codes are read back from the run folder, and the database is queried to
 * confirm stored state. Each test makes its own member with a fresh phone number, so tests do not
 * share accounts.
 */
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Velveria.Tests
{
    // Temporary password by mail, my-wallet account changes, address lookup.
    public class AccountTests
    {
        // A member with the phone and password; answers its u_idx and a confirmed login code for later logins.
        private static (int U_idx, (int Idx, string Code) Auth) Member(string phone, string pwd)
        {
            // The join code and the login code are separate confirmations. Later logins reuse the
            // login code returned here.
            return (Api.Member(phone, pwd), Api.Confirmed("send_sms_for_login", phone));
        }

        private static int Login(string phone, string pwd, (int Idx, string Code) auth)
        {
            // The tests expect 1 for a good login, -60002 for a wrong password, and -60004 after
            // the member has left.
            return (int)Api.Post("User/Set_Userinfo_Login", ("pwd", pwd), ("phone", phone), ("auth_idx", auth.Idx), ("auth_num", auth.Code))[0]["ResultCode"];
        }

        [Fact]
        public void Temporary_password_arrives_by_mail_and_replaces_the_old_one()
        {
            // A random mail address lets the test pick out its own mail among all the files in the
            // mail folder.
            string phone = Api.NewPhone(), to = Guid.NewGuid().ToString("N") + "@mail.example";
            var member = Member(phone, "old-pw");
            var auth = Api.Confirmed("send_sms_for_password", phone);
            (string, object)[] form = { ("auth_phone", phone), ("auth_idx", auth.Idx), ("auth_num", auth.Code), ("userMail", to) };

            // The code "00000" is refused with -30000, and a code too long to store makes the call
            // fail with -20000. Neither attempt uses up the confirmed code, which the form below
            // then sends.
            Assert.Equal(-30000, (int)Api.Post("User/Set_Userinfo_TempPassword_update", ("auth_phone", phone), ("auth_idx", auth.Idx), ("auth_num", "00000"), ("userMail", to))[0]["ResultCode"]);
            Assert.Equal(-20000, (int)Api.Post("User/Set_Userinfo_TempPassword_update", ("auth_phone", phone), ("auth_idx", auth.Idx), ("auth_num", "000000000000"), ("userMail", to))[0]["ResultCode"]);
            // This action answers a single object, not an array, so ResultCode is read without
            // [0].
            Assert.Equal(1, (int)Api.Post("User/Set_Userinfo_TempPassword_update", form)["ResultCode"]);

            string mail = Directory.GetFiles(Path.Combine(Api.RunFolder, "mail")).Select(File.ReadAllText).Single(m => m.Contains("To: " + to));
            // The body starts after the first blank line of the mail file and is base64-encoded
            // UTF-8 HTML.
            string html = Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(mail.IndexOf("\r\n\r\n") + 4)));
            // The temporary password is the first span holding only word characters, and it is
            // expected to be eight long.
            string temp = Regex.Match(html, @"<span>(\w+)</span>").Groups[1].Value;
            Assert.Equal(8, temp.Length);
            Assert.Equal(-60002, Login(phone, "old-pw", member.Auth));
            Assert.Equal(1, Login(phone, temp, member.Auth));
        }

        [Fact]
        public void Password_change_needs_the_old_password_then_login_takes_the_new_one()
        {
            string phone = Api.NewPhone();
            var member = Member(phone, "old-pw");
            // newPwd is always "new-pw", so the second argument acts as the confirmation: any
            // other value is refused with -10006 once the old password matches.
            JsonNode Change(string pwd, string newPwd2) =>
                Api.Post("MyWallet/Set_Userinfo_Password_update", ("u_idx", member.U_idx), ("pwd", pwd), ("newPwd", "new-pw"), ("newPwd2", newPwd2))[0];

            Assert.Equal(-60002, (int)Change("wrong", "new-pw")["ResultCode"]);
            Assert.Equal(-10006, (int)Change("old-pw", "other")["ResultCode"]);
            Assert.Equal(1, (int)Change("old-pw", "new-pw")["ResultCode"]);
            Assert.Equal(1, Login(phone, "new-pw", member.Auth));
            Assert.Equal(-60002, Login(phone, "old-pw", member.Auth));
        }

        [Fact]
        public void Profile_change_shows_in_User_Get_Userinfo()
        {
            var member = Member(Api.NewPhone(), "pw");

            var answer = Api.Post("MyWallet/Set_Userinfo_update", ("u_idx", member.U_idx), ("sex", "F"), ("birth_Year", "1985"), ("birth_Month", "07"),
                ("Birth_Day", "15"), ("addr", "부산광역시 해운대구"));
            var row = Api.Post("User/Get_Userinfo", ("u_idx", member.U_idx))[0]["ResultData"][0];

            Assert.Equal(1, (int)answer[0]["ResultCode"]);
            Assert.Equal(("F", "1985", "07", "15", "부산광역시 해운대구"),
                ((string)row["sex"], (string)row["birth_Year"], (string)row["birth_Month"], (string)row["birth_Day"], (string)row["addr"]));
            // A u_idx that matches no user is refused with -60001.
            Assert.Equal(-60001, (int)Api.Post("MyWallet/Set_Userinfo_update", ("u_idx", int.MaxValue), ("sex", "F"))[0]["ResultCode"]);
        }

        [Fact]
        public void Leave_needs_the_password_answers_the_deleteDate_and_ends_login()
        {
            string phone = Api.NewPhone();
            var member = Member(phone, "pw");
            // Leaving needs a confirmed SMS code for this user before the password is checked.
            Api.Confirmed("send_sms_for_leave", phone, ("u_idx", member.U_idx));

            var refused = Api.Post("MyWallet/Set_User_Leave", ("u_idx", member.U_idx), ("pwd", "wrong"))[0];
            // A refused leave still answers a deleteDate field, but it is empty.
            Assert.Equal((-60002, ""), ((int)refused["ResultCode"], (string)refused["deleteDate"]));

            var left = Api.Post("MyWallet/Set_User_Leave", ("u_idx", member.U_idx), ("pwd", "pw"))[0];
            Assert.Equal(1, (int)left["ResultCode"]);
            // The member is marked with status 2, and the stored delete date equals the answered
            // deleteDate and lies more than six days ahead.
            Assert.Equal(1L, Convert.ToInt64(Api.Sql(
                $"SELECT COUNT(*) FROM userinfo WHERE u_idx = {member.U_idx} AND u_status = 2 AND DeleteCompleteDate = '{(string)left["deleteDate"]}' AND DeleteCompleteDate > NOW() + INTERVAL 6 DAY")));
            // After leaving, asking for a leave code is refused with -40008.
            Assert.Equal(-40008, (int)Api.Post("User/send_sms_for_leave", ("u_idx", member.U_idx), ("auth_phone", phone))[0]["ResultCode"]);
            Assert.Equal(-60004, Login(phone, "pw", member.Auth));
        }

        [Fact]
        public void Address_lookup_lists_zip_codes_si_and_the_gu_of_one_si()
        {
            var zips = Api.Post("Post/Get_ZipCode_List")[0];
            var si = Api.Post("Post/ZipCode_Si_List")[0];
            var gu = Api.Post("Post/ZipCode_GU_List", ("si", "서울특별시"))[0];

            Assert.Equal(1, (int)zips["ResultCode"]);
            Assert.Contains(zips["ResultData"].AsArray(), z => (string)z["zipcode"] == "06236" && (string)z["dong"] == "역삼동");
            // The si list holds exactly three entries in this order, and the gu list of one si
            // holds exactly three. An si with no rows gives an empty list, not an error.
            Assert.Equal(new[] { "경기도", "부산광역시", "서울특별시" }, si["ResultData"].AsArray().Select(r => (string)r["si"]));
            Assert.Equal(new[] { "강남구", "마포구", "종로구" }, gu["ResultData"].AsArray().Select(r => (string)r["gu"]));
            Assert.Empty(Api.Post("Post/ZipCode_GU_List", ("si", "없는시"))[0]["ResultData"].AsArray());
        }
    }
}
