/*
 * Simulates stays at a shop's beacon: check-in returns a cardKey, then updates and check-out pass
 * that key. Instead of waiting, Wait moves the stay's stored timestamps back, so the minutes the
 * server counts can be chosen exactly. Results are checked in the action answers, in the user info
 * and in the minute history.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Velveria.Tests
{
    // Stays: beacon check-in, stay updates and check-out.
    public class CheckTests
    {
        /// <summary>
        /// The shop's beacon major and minor come from Api.Beacon. The key stays empty for
        /// check-in, which has none yet.
        /// </summary>
        private static JsonNode Check(string action, int u_idx, int shop_idx, string key = "")
        {
            var beacon = Api.Beacon(shop_idx);
            return Api.Post("App/" + action, ("u_idx", u_idx), ("beacon_uuid", Api.BeaconUuid), ("Major", beacon.Major), ("Minor", beacon.Minor), ("check_certkey", key));
        }

        // Moves the stay's last update back, as if the minutes had passed.
        private static void Wait(string key, int minutes)
        {
            // Both the check-in time and the last update move back, so the elapsed time is counted
            // from either of them.
            Api.Sql($"UPDATE shop_check SET check_in_date = check_in_date - INTERVAL {minutes} MINUTE, last_update_date = last_update_date - INTERVAL {minutes} MINUTE WHERE check_certkey = '{key}'");
        }

        private static JsonNode User(int u_idx)
        {
            // This action answers an object holding the user under item, not an array.
            return Api.Post("App/Get_Userinfo", ("u_idx", u_idx))["item"];
        }

        [Fact]
        public void Stay_of_a_member_earns_its_minutes_from_check_in_to_check_out()
        {
            int user = Api.Member(Api.NewPhone(), "pw");

            var checkin = Check("Set_Check_Insert", user, 3);
            string key = (string)checkin["cardKey"];
            // After 25 minutes the update shows min 25 and cafe_idx 3 while the stay is open. The
            // further 10 minutes make a check-out total of 35.
            Wait(key, 25);
            var update = Check("Set_Check_Update", user, 3, key);
            var during = User(user);
            Wait(key, 10);
            var checkout = Check("Set_Check_Out", user, 3, key);
            var after = User(user);

            Assert.Equal(1, (int)checkin["ResultCode"]);
            Assert.Equal(1, (int)checkin["Otype"]);
            Assert.Equal("해운대 브런치", (string)checkin["cafeName"]);
            Assert.Equal(1, (int)update["ResultCode"]);
            Assert.Equal(25, (int)during["min"]);
            Assert.Equal(3, (int)during["cafe_idx"]);
            Assert.Equal(1, (int)checkout["ResultCode"]);
            // No coin is added at check-out at shop 3. Once the stay closes, min keeps the 35
            // minutes and cafe_idx returns to 0.
            Assert.Equal(35, (int)checkout["useMinute"]);
            Assert.Equal(0, (int)checkout["addCoin"]);
            Assert.Equal(35, (int)after["min"]);
            Assert.Equal(0, (int)after["cafe_idx"]);
            Assert.Equal(35, Convert.ToInt32(Api.Sql($"SELECT SUM(`min`) FROM history_min WHERE u_idx = {user} AND kind = 'stay'")));
        }

        [Fact]
        public void Check_in_refuses_an_unknown_beacon_and_answers_the_open_stay_again()
        {
            int user = Api.NewUser();

            // Minor 99 is not a seeded beacon, so check-in is refused with -70001.
            var unknown = Api.Post("App/Set_Check_Insert", ("u_idx", user), ("beacon_uuid", Api.BeaconUuid), ("Major", "100"), ("Minor", "99"));
            var first = Check("Set_Check_Insert", user, 1);
            // A second check-in while a stay is open answers Otype 2 and the same cardKey, not a
            // new stay. The first check-in answered Otype 1.
            var second = Check("Set_Check_Insert", user, 1);

            Assert.Equal(-70001, (int)unknown["ResultCode"]);
            Assert.Equal(2, (int)second["Otype"]);
            Assert.Equal((string)first["cardKey"], (string)second["cardKey"]);
        }

        [Fact]
        public void Update_and_check_out_refuse_a_key_that_is_not_the_users_open_stay()
        {
            int user = Api.NewUser();
            int other = Api.NewUser();
            string key = (string)Check("Set_Check_Insert", user, 1)["cardKey"];

            // -70002 comes back for an unknown key, for another user's key, and for a stay that
            // has already checked out.
            Assert.Equal(-70002, (int)Check("Set_Check_Update", user, 1, "no-such-key")["ResultCode"]);
            Assert.Equal(-70002, (int)Check("Set_Check_Out", other, 1, key)["ResultCode"]);
            Assert.Equal(1, (int)Check("Set_Check_Out", user, 1, key)["ResultCode"]);
            Assert.Equal(-70002, (int)Check("Set_Check_Out", user, 1, key)["ResultCode"]);
        }

        [Fact]
        public void Welcome_coin_is_given_once_when_the_first_stay_reaches_the_welcome_minute()
        {
            int user = Api.NewUser();
            string key = (string)Check("Set_Check_Insert", user, 1)["cardKey"];

            // After 20 minutes there is no welcome yet. By 30 it comes with 5 coins, and by 35
            // welcomeMsgYn is back to N, so the welcome minute lies after 20 and at most 30.
            Wait(key, 20);
            var before = Check("Set_Check_Update", user, 1, key);
            Wait(key, 10);
            var reached = Check("Set_Check_Update", user, 1, key);
            Wait(key, 5);
            var later = Check("Set_Check_Update", user, 1, key);
            Check("Set_Check_Out", user, 1, key);
            // A second 40 minute stay adds no coin, and the coin total stays at the welcome's 5.
            var secondStay = Api.Stay(user, 1, 40);

            Assert.Equal("N", (string)before["welcomeMsgYn"]);
            Assert.Equal("Y", (string)reached["welcomeMsgYn"]);
            Assert.Equal(5, (int)reached["coin"]);
            Assert.Equal(5, (int)reached["accCoin"]);
            Assert.Equal(5, (int)reached["todayCoin"]);
            Assert.Equal("N", (string)later["welcomeMsgYn"]);
            Assert.Equal(0, (int)secondStay["addCoin"]);
            Assert.Equal(5, (int)User(user)["coin"]);
        }

        [Fact]
        public void Auto_exchange_turns_the_stays_minutes_into_coins_at_check_out()
        {
            int user = Api.NewUser();
            Api.Post("App/Usp_Web_Set_User_Config_Update", ("u_idx", user), ("isAutoExchangeCoin", "Y"));

            // Shop 2 gives one coin per 20 minutes: 45 minutes make 2 coins for 40 minutes, and
            // the other 5 minutes stay on the user.
            var checkout = Api.Stay(user, 2, 45);

            Assert.Equal(45, (int)checkout["useMinute"]);
            Assert.Equal(2, (int)checkout["addCoin"]);
            Assert.Equal(2, (int)checkout["coin"]);
            Assert.Equal(5, (int)User(user)["min"]);
        }
    }
}
