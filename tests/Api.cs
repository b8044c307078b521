using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velveria.Tests
{
    /// <summary>
    /// The running site (scripts/start.sh): form posts, JSON answers, and the files and database it writes to.
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// This is the fixed address of the site that scripts/start.sh runs.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };

        /// <summary>
        /// This is set once when Api is first used; with no .run folder that use fails with a
        /// TypeInitializationException wrapping the message below.
        /// </summary>
        public static readonly string RunFolder = FindRunFolder();

        // Posts the form and answers the JSON the action wrote.
        public static JsonNode Post(string path, params (string Name, object Value)[] form)
        {
            return JsonNode.Parse(PostText(path, form));
        }

        public static string PostText(string path, params (string Name, object Value)[] form)
        {
            // Every value goes as text through Convert.ToString, so ints and JsonNodes such as
            // sent["auth_idx"] can be passed as they are.
            var content = new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Name, Convert.ToString(f.Value))));
            // The status code is not checked: an error body reaches the caller or fails in
            // JsonNode.Parse.
            HttpResponseMessage response = Http.PostAsync(path, content).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        public static string Get(string path)
        {
            return Http.GetStringAsync(path).Result;
        }

        // A new phone number, so that each test has its own accounts.
        public static string NewPhone()
        {
            // The upper bound is exclusive, so this gives "010" followed by 8 digits from 10000000
            // to 99999998, 11 characters in all.
            return "010" + Random.Shared.Next(10000000, 99999999);
        }

        // A new temporary user made from a new device (App/Set_Userinfo_Tempuser_Insert); answers its u_idx.
        public static int NewUser()
        {
            var answer = Post("App/Set_Userinfo_Tempuser_Insert", ("device_id", "device-" + Guid.NewGuid()), ("os_type", "android"));
            return (int)answer["user"]["u_idx"];
        }

        // Asks for a code with the send_sms action (and the form's other fields) and confirms it; answers (auth_idx, code).
        public static (int Idx, string Code) Confirmed(string action, string phone, params (string Name, object Value)[] form)
        {
            // auth_phone is added after the caller's fields.
            var sent = Post("User/" + action, form.Append(("auth_phone", phone)).ToArray())[0];
            // The outbox is read only after the send, so the code found is the one this request
            // produced.
            string code = SmsCode(phone);
            var check = Post("User/Set_Auth_CheckProcess", ("auth_idx", sent["auth_idx"]), ("auth_type", "1"), ("auth_phone", phone), ("auth_num", code));
            Assert.Equal(1, (int)check[0]["ResultCode"]);
            return ((int)sent["auth_idx"], code);
        }

        // A member signed up through SMS authentication and User/Set_Userinfo_Insert; answers its u_idx.
        public static int Member(string phone, string pwd)
        {
            var auth = Confirmed("send_sms_for_join", phone);
            var answer = Post("User/Set_Userinfo_Insert", ("pwd", pwd), ("pwd2", pwd), ("phone", phone), ("sex", "M"), ("birth_year", "1990"),
                ("device_id", "dev-" + phone), ("os_type", "android"), ("auth_idx", auth.Idx), ("auth_num", auth.Code))[0];
            Assert.Equal(1, (int)answer["ResultCode"]);
            return (int)answer["u_idx"];
        }

        public const string BeaconUuid = "E2C56DB5-DFFB-48D2-B060-D0F5A71096E0";

        // The beacon (major, minor) of each shop in db/90_data.sql.
        public static (string Major, string Minor) Beacon(int shop_idx)
        {
            // Every shop other than 1 and 2, shop 3 among them, gets ("200", "1").
            return shop_idx switch { 1 => ("100", "1"), 2 => ("100", "2"), _ => ("200", "1") };
        }

        // A stay of the given minutes at the shop: check-in, its start moved back in the database, check-out.
        // Answers the App/Set_Check_Out answer.
        public static JsonNode Stay(int u_idx, int shop_idx, int minutes)
        {
            var beacon = Beacon(shop_idx);
            var checkin = Post("App/Set_Check_Insert", ("u_idx", u_idx), ("beacon_uuid", BeaconUuid), ("Major", beacon.Major), ("Minor", beacon.Minor));
            string key = (string)checkin["cardKey"];
            // Both columns move back together, so the check-out counts the minutes as if they had
            // passed.
            Sql($"UPDATE shop_check SET check_in_date = check_in_date - INTERVAL {minutes} MINUTE, last_update_date = last_update_date - INTERVAL {minutes} MINUTE WHERE check_certkey = '{key}'");
            return Post("App/Set_Check_Out", ("u_idx", u_idx), ("beacon_uuid", BeaconUuid), ("Major", beacon.Major), ("Minor", beacon.Minor), ("check_certkey", key));
        }

        // The last code that the SMS gateway stand-in sent to the phone.
        public static string SmsCode(string phone)
        {
            // Lines are phone, tab, message; Last takes the newest line for this phone.
            string line = File.ReadAllLines(Path.Combine(RunFolder, "sms_outbox.txt")).Last(l => l.StartsWith(phone + "\t"));
            // The code is the first run of five digits in the message.
            return Regex.Match(line.Split('\t')[1], @"\d{5}").Value;
        }

        // Runs SQL on the site's database through the test's own connection.
        public static object Sql(string sql)
        {
            // A new connection is opened for each call and closed by the using.
            using var connection = new MySqlConnection("Server=127.0.0.1;Port=3307;Database=velveria;User ID=velveria;Password=velveria;CharSet=utf8mb4");
            connection.Open();
            return new MySqlCommand(sql, connection).ExecuteScalar();
        }

        private static string FindRunFolder()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // This walks up from the test binaries' folder; at the root Parent is null and the
            // throw ends the search.
            while (!Directory.Exists(Path.Combine(dir.FullName, ".run")))
            {
                dir = dir.Parent ?? throw new InvalidOperationException("no .run folder: start the site with scripts/start.sh");
            }
            return Path.Combine(dir.FullName, ".run");
        }
    }
}
