/*
 * Tests coin exchange and spending against the running site. Stays made through Api.Stay put
 * minutes on a user for one shop. Exchange turns whole coins' worth of those minutes into coins,
 * and spending is confirmed by the shop's password or named by its beacon. Results are checked in
 * the answers, in the user row read as min/coin, and in the minute and coin history lists.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Velveria.Tests
{
    // Minutes to coins, coins spent at a shop, the minute and coin lists and the history deletes.
    // Seed shops: 1 (rate 10 min/coin, password 1234), 2 (rate 20, 5678), 3 (rate 30, 0000, no welcome coin).
    public class CoinTests
    {
        /// <summary>
        /// These actions answer a one-element array, so the first element is taken.
        /// </summary>
        private static JsonNode Call(string path, params (string, object)[] form) => Api.Post(path, form)[0];

        private static JsonNode Exchange(int u_idx, int shop_idx, int setMin) =>
            Call("Coin/Set_Coin_Exchange", ("u_idx", u_idx), ("shop_idx", shop_idx), ("setMin", setMin));

        private static JsonNode UseByPassword(int u_idx, int shop_idx, string pwd, int setCoin) =>
            Call("Coin/Set_Coin_Use_password", ("u_idx", u_idx), ("shop_idx", shop_idx), ("pwd", pwd), ("setCoin", setCoin));

        private static JsonNode UseByBeacon(int u_idx, string major, string minor, int setCoin) =>
            Call("Coin/Set_Coin_Use_Beacon", ("u_idx", u_idx), ("beacon_uuid", Api.BeaconUuid), ("beacon_major", major), ("beacon_minor", minor), ("setCoin", setCoin));

        /// <summary>
        /// u_idx goes first in the form, before any extra fields.
        /// </summary>
        private static JsonArray Rows(string path, int u_idx, params (string, object)[] more) =>
            Call(path, more.Prepend(("u_idx", (object)u_idx)).ToArray())["ResultData"].AsArray();

        // A user with the coins of a stay at shop 3 (30 minutes a coin) exchanged.
        private static int UserWithCoins(int coins)
        {
            int u = Api.NewUser();
            // At 30 minutes a coin, coins * 30 minutes exchange with nothing left over. Shop 3
            // gives no welcome coin, so the user ends with exactly the requested coins and 0
            // minutes.
            Api.Stay(u, 3, coins * 30);
            Assert.Equal(1, (int)Exchange(u, 3, coins * 30)["ResultCode"]);
            return u;
        }

        private static string UserRow(int u_idx) => (string)Api.Sql($"SELECT CONCAT(`min`, '/', coin) FROM userinfo WHERE u_idx = {u_idx}");

        [Fact]
        public void Exchange_turns_whole_coins_of_minutes_into_coins_and_the_lists_and_histories_show_it()
        {
            int u = Api.NewUser();
            // 50 minutes at 20 a coin list as 2 exchangeable coins. Exchanging takes 40 minutes
            // and leaves 10, which is why the user row reads 10/2.
            Api.Stay(u, 2, 50);

            var before = Assert.Single(Rows("Coin/Get_ExchangeableCoin_List", u));
            Assert.Equal((2, 50, 2), ((int)before["shop_idx"], (int)before["min"], (int)before["exchangeCoin"]));

            var answer = Exchange(u, 2, 50);

            Assert.Equal((1, 2, 2), ((int)answer["ResultCode"], (int)answer["exchangeCoin"], (int)answer["totalCoin"]));
            Assert.Equal("10/2", UserRow(u));
            // 10 minutes are less than a coin at shop 2, so the shop moves from the exchangeable
            // list to the non-exchangeable list.
            Assert.Empty(Rows("Coin/Get_ExchangeableCoin_List", u));
            var rest = Assert.Single(Rows("Coin/Get_NonExchangeableCoin_List", u));
            Assert.Equal((2, 10), ((int)rest["shop_idx"], (int)rest["min"]));
            foreach (string path in new[] { "Coin/Get_ExchangeableCoin_History", "Coin/Get_NonExchangeableCoin_History" })
            {
                var moves = Rows(path, u, ("shop_idx", 2)).Select(r => ((string)r["kind"], (int)r["min"]));
                // Both minute histories list newest first: the exchange's -40, then the stay's 50.
                Assert.Equal(new[] { ("exchange", -40), ("stay", 50) }, moves);
            }
            var coin = Assert.Single(Rows("History/Get_History_Coin_List", u));
            Assert.Equal(("exchange", 2, 2), ((string)coin["kind"], (int)coin["coin"], (int)coin["shop_idx"]));
            var minutes = Rows("History/Get_History_min_List", u).Select(r => ((string)r["kind"], (int)r["min"]));
            Assert.Equal(new[] { ("exchange", -40), ("stay", 50) }, minutes);
        }

        [Fact]
        public void Exchange_past_the_minutes_at_the_shop_is_refused()
        {
            int u = Api.NewUser();
            Api.Stay(u, 1, 15);

            // 20 minutes asked against 15 held is refused with -70003 and no coin, and neither the
            // user row nor the coin history changes.
            var answer = Exchange(u, 1, 20);

            Assert.Equal((-70003, 0), ((int)answer["ResultCode"], (int)answer["exchangeCoin"]));
            Assert.Equal("15/0", UserRow(u));
            Assert.Empty(Rows("History/Get_History_Coin_List", u));
        }

        [Fact]
        public void Coins_are_spent_at_a_shop_confirmed_by_its_password_then_named_by_its_beacon()
        {
            // Starting with 4 coins, paying 1 at shop 2 leaves 3, and then paying 2 by shop 1's
            // beacon leaves 1.
            int u = UserWithCoins(4);

            var byPassword = UseByPassword(u, 2, "5678", 1);
            Assert.Equal((1, 3, 2), ((int)byPassword["ResultCode"], (int)byPassword["totalCoin"], (int)byPassword["shop_idx"]));
            Assert.Equal("타임 북카페 홍대점", (string)byPassword["shopName"]);

            var (major, minor) = Api.Beacon(1);
            var byBeacon = UseByBeacon(u, major, minor, 2);
            Assert.Equal((1, 1, 1), ((int)byBeacon["ResultCode"], (int)byBeacon["totalCoin"], (int)byBeacon["shop_idx"]));
            Assert.Equal("벨베리아 카페 강남점", (string)byBeacon["shopName"]);

            Assert.Equal("0/1", UserRow(u));
            var uses = Rows("History/Get_History_Coin_List", u).Where(r => (string)r["kind"] == "use").Select(r => ((int)r["shop_idx"], (int)r["coin"]));
            // Coin history lists newest first, with spent coins as negative numbers.
            Assert.Equal(new[] { (1, -2), (2, -1) }, uses);
        }

        [Fact]
        public void Spending_is_refused_for_a_wrong_password_an_unknown_beacon_or_more_coins_than_the_user_has()
        {
            int u = UserWithCoins(1);

            // Shop 1's password at shop 2 is refused with -70005.
            Assert.Equal(-70005, (int)UseByPassword(u, 2, "1234", 1)["ResultCode"]);
            Assert.Equal(-20000, (int)UseByPassword(u, 2, new string('1', 101), 1)["ResultCode"]);   // longer than a shop password can be: the call fails
            Assert.Equal(-70001, (int)UseByBeacon(u, "999", "9", 1)["ResultCode"]);
            var tooMany = UseByPassword(u, 2, "5678", 2);
            // Asking for 2 coins with 1 held is refused with -70004, and the answer still shows
            // the 1 coin held.
            Assert.Equal((-70004, 1), ((int)tooMany["ResultCode"], (int)tooMany["totalCoin"]));

            Assert.Equal("0/1", UserRow(u));
            Assert.DoesNotContain(Rows("History/Get_History_Coin_List", u), r => (string)r["kind"] == "use");
        }

        [Fact]
        public void History_deletes_hide_the_listed_rows_of_the_user_only()
        {
            // The user has 2 coins from 60 minutes at shop 3 and then spends 1. That leaves two
            // minute rows (stay and exchange) and two coin rows (exchange and use).
            int u = UserWithCoins(2);
            UseByPassword(u, 3, "0000", 1);
            int other = UserWithCoins(1);
            string Ids(string list, int user) => string.Join(",", Rows(list, user).Select(r => (int)r["history_idx"]));

            string otherMin = Ids("History/Get_History_min_List", other), otherCoin = Ids("History/Get_History_Coin_List", other);
            string mine = Ids("History/Get_History_min_List", u), myCoins = Ids("History/Get_History_Coin_List", u);
            Assert.Equal(2, mine.Split(',').Length);
            Assert.Equal(2, myCoins.Split(',').Length);

            // The id list mixes this user's rows with the other user's rows. Only this user's rows
            // are hidden, and the other's lists stay the same.
            var minAnswer = Call("History/Set_History_Min_Delete", ("u_idx", u), ("history_idx", mine + "," + otherMin));
            var coinAnswer = Call("History/Set_History_Coin_Delete", ("u_idx", u), ("history_idx", myCoins + "," + otherCoin));

            Assert.Equal((1, 1), ((int)minAnswer["ResultCode"], (int)coinAnswer["ResultCode"]));
            Assert.Empty(Rows("History/Get_History_min_List", u));
            Assert.Empty(Rows("History/Get_History_Coin_List", u));
            Assert.Equal(otherMin, Ids("History/Get_History_min_List", other));
            Assert.Equal(otherCoin, Ids("History/Get_History_Coin_List", other));
        }
    }
}
