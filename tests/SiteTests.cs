/*
 * Checks the app version lookup, request logging, the join page's HTML and the mail actions, which
 * are verified through files in the mail folder under Api.RunFolder.
 */
using Xunit;

namespace Velveria.Tests
{
    // App version, the log, the pages and mail.
    public class SiteTests
    {
        [Fact]
        public void AppVersionCheck_answers_the_current_row_of_the_os()
        {
            // App endpoints answer an object, not an array.
            var answer = Api.Post("App/Get_AppVersionCheck", ("os_type", "android"));

            Assert.Equal(1, (int)answer["ResultCode"]);
            Assert.Equal("android", (string)answer["item"]["os_type"]);
            Assert.Equal("1.2.0", (string)answer["item"]["version"]);
        }

        [Fact]
        public void AppVersionCheck_without_os_type_answers_ParameterNULL_and_logs_it()
        {
            // The probe value makes this request unique; the log for this URL must then contain
            // the os_type error.
            var answer = Api.Post("App/Get_AppVersionCheck", ("os_type", ""), ("probe", "log-" + Guid.NewGuid()));
            var log = Api.Get("Test/LogSelect?url=App/Get_AppVersionCheck");

            Assert.Equal(-10001, (int)answer["ResultCode"]);
            Assert.Contains("os_type error", log);
        }

        [Fact]
        public void Join_page_renders_its_forms()
        {
            string page = Api.Get("Root/Join");

            Assert.Contains("action=\"/User/send_sms_for_join\"", page);
            Assert.Contains("action=\"/User/Set_Userinfo_Insert\"", page);
        }

        [Theory]
        [InlineData("Test/MailTest", "receiver@mail.example")]
        [InlineData("User/email", "tester@mail.example")]
        public void Mail_actions_leave_one_mail_in_the_pickup_folder(string path, string to)
        {
            string folder = Path.Combine(Api.RunFolder, "mail");
            // Files present before the call are set aside, and Single fails unless exactly one new
            // file appears.
            var before = Directory.GetFiles(folder).ToHashSet();

            Api.Get(path);

            string mail = Assert.Single(Directory.GetFiles(folder), f => !before.Contains(f));
            Assert.Contains("To: " + to, File.ReadAllText(mail));
        }
    }
}
