/*
 * Tests coupon offers and coupons against the running site. Users get coins by a stay and exchange
 * through Coupon/Set_Coupon_Exchange, then exchange coins for coupons of the seeded offers.
 * Coupons are used by the shop's password or beacon, and deletes act on lists and history. Coin
 * counts and coupon state are read straight from the database to confirm what the answers report.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Velveria.Tests
{
    // Coupons: the shops' offers, exchange for coins, use at the shop, my coupons, coupon history.
    // Seed offers: 1 shop 1 '음료' 3 coins, 2 shop 1 '디저트' 6 coins (one only), 3 shop 2 '음료' 2 coins, 4 shop 2 dates ended.
    public class CouponTests
    {
        private static readonly (string Major, string Minor) Shop1Beacon = Api.Beacon(1), Shop2Beacon = Api.Beacon(2);

        // The coupon actions answer a one-element array.
        private static JsonNode Post(string path, params (string Name, object Value)[] form) => Api.Post(path, form)[0];

        /// <summary>
        /// Reads the coin count from the user row in the database, not from an action answer.
        /// </summary>
        private static int Coin(int u_idx) => Convert.ToInt32(Api.Sql($"SELECT coin FROM userinfo WHERE u_idx = {u_idx}"));

        // A new user with coins earned by a 100 minute stay at shop 1 (10 exchanged coins and the welcome coin).
        private static int UserWithCoins()
        {
            int u = Api.NewUser();
            Api.Stay(u, 1, 100);
            // All 100 minutes are exchanged, so the user holds coins and no minutes.
            Assert.Equal(1, (int)Post("Coin/Set_Coin_Exchange", ("u_idx", u), ("shop_idx", 1), ("setMin", 100))["ResultCode"]);
            return u;
        }

        /// <summary>
        /// Fails the test unless the exchange succeeds, and returns the new coupon's index.
        /// </summary>
        private static int Exchange(int u_idx, int coupon_master_idx)
        {
            var answer = Post("Coupon/Set_Coupon_Exchange", ("u_idx", u_idx), ("coupon_master_idx", coupon_master_idx));
            Assert.Equal(1, (int)answer["ResultCode"]);
            return (int)answer["coupon_idx"];
        }

        private static int UsePassword(int u_idx, int coupon_idx, int shop_idx, string pwd) =>
            (int)Post("Coupon/Set_Coupon_Use_password", ("u_idx", u_idx), ("coupon_idx", coupon_idx), ("shop_idx", shop_idx), ("pwd", pwd))["ResultCode"];

        private static JsonNode UseBeacon(int u_idx, int coupon_idx, int shop_idx, (string Major, string Minor) beacon) =>
            Post("Coupon/Set_Coupon_Use_Beacon", ("u_idx", u_idx), ("coupon_idx", coupon_idx), ("shop_idx", shop_idx),
                ("beacon_uuid", Api.BeaconUuid), ("beacon_major", beacon.Major), ("beacon_minor", beacon.Minor));

        private static JsonArray List(string path, params (string Name, object Value)[] form) => Post(path, form)["ResultData"].AsArray();

        private static List<int> Ids(JsonArray rows, string column) => rows.Select(r => (int)r[column]).ToList();

        [Fact]
        public void Coupon_list_available_Y_shows_what_the_user_can_take_now_in_the_category()
        {
            int rich = UserWithCoins(), poor = Api.NewUser();

            // The first listed offer is at distance 0 from the given point, to two decimal places.
            // The ended offer 4 is still listed, but with available N.
            var all = List("Coupon/Get_Coupon_List", ("u_idx", rich), ("latitude", "37.4979"), ("longitude", "127.0276"), ("coupon_category", "음료"));
            var now = List("Coupon/Get_Coupon_List", ("u_idx", rich), ("coupon_category", "음료"), ("available", "Y"));
            var poorNow = List("Coupon/Get_Coupon_List", ("u_idx", poor), ("available", "Y"));

            Assert.All(all, r => Assert.Equal("음료", (string)r["coupon_category"]));
            Assert.Equal("N", (string)all.Single(r => (int)r["coupon_master_idx"] == 4)["available"]);
            Assert.Equal(0.0, (double)all.First()["distance"], 2);
            Assert.Contains(1, Ids(now, "coupon_master_idx"));
            Assert.Contains(3, Ids(now, "coupon_master_idx"));
            Assert.DoesNotContain(4, Ids(now, "coupon_master_idx"));
            // A new user without coins cannot pay offer 1's 3 coins, so offer 1 is not listed for
            // that user.
            Assert.DoesNotContain(1, Ids(poorNow, "coupon_master_idx"));
        }

        [Fact]
        public void Coupon_detail_answers_the_offer()
        {
            var row = List("Coupon/Get_Coupon_Detail", ("coupon_master_idx", 1)).Single();

            Assert.Equal(1, (int)row["shop_idx"]);
            Assert.Equal(3, (int)row["coupon_coin"]);
        }

        [Fact]
        public void Exchange_takes_the_coin_price_and_writes_the_coin_history()
        {
            int u = UserWithCoins();
            int before = Coin(u);

            int coupon = Exchange(u, 1);

            Assert.Equal(before - 3, Coin(u));
            // The coin history row for the coupon has kind coupon, ref_idx equal to the coupon's
            // index, and the price as -3.
            Assert.Equal(-3, Convert.ToInt32(Api.Sql($"SELECT coin FROM history_coin WHERE u_idx = {u} AND kind = 'coupon' AND ref_idx = {coupon}")));
            var mine = List("Coupon/Get_MyCoupon_Detail", ("coupon_idx", coupon)).Single();
            Assert.Equal(u, (int)mine["u_idx"]);
            Assert.Equal("Y", (string)mine["usable"]);
        }

        [Fact]
        public void Exchange_is_refused_without_enough_coins_when_none_is_left_or_out_of_its_dates()
        {
            int poor = Api.NewUser(), rich = UserWithCoins(), other = UserWithCoins();
            // Offer 2 has one coupon: whoever takes it first, none is left afterwards.
            if ((int)List("Coupon/Get_Coupon_Detail", ("coupon_master_idx", 2)).Single()["remain_count"] > 0)
            {
                Exchange(other, 2);
            }
            int coins = Coin(rich);

            // With no coins the exchange is refused with -70004. Both the offer with none left and
            // the offer whose dates have ended are refused with -70006.
            Assert.Equal(-70004, (int)Post("Coupon/Set_Coupon_Exchange", ("u_idx", poor), ("coupon_master_idx", 1))["ResultCode"]);
            Assert.Equal(-70006, (int)Post("Coupon/Set_Coupon_Exchange", ("u_idx", rich), ("coupon_master_idx", 2))["ResultCode"]);
            Assert.Equal(-70006, (int)Post("Coupon/Set_Coupon_Exchange", ("u_idx", rich), ("coupon_master_idx", 4))["ResultCode"]);
            Assert.Equal(coins, Coin(rich));
            // COUNT(*) comes back as a long, hence 0L. No coupon row was written for either user.
            Assert.Equal(0L, Api.Sql($"SELECT COUNT(*) FROM coupon WHERE u_idx IN ({poor}, {rich})"));
        }

        [Fact]
        public void Use_by_password_marks_the_coupon_used_and_answers_its_row()
        {
            int u = UserWithCoins();
            int coupon = Exchange(u, 1);

            var answer = Post("Coupon/Set_Coupon_Use_password", ("u_idx", u), ("coupon_idx", coupon), ("shop_idx", 1), ("pwd", "1234"));

            Assert.Equal(1, (int)answer["ResultCode"]);
            Assert.Equal(coupon, (int)answer["ResultData"][0]["coupon_idx"]);
            Assert.Equal("Y", (string)answer["ResultData"][0]["use_yn"]);
            Assert.Equal("Y", Api.Sql($"SELECT use_yn FROM coupon WHERE coupon_idx = {coupon}"));
        }

        [Fact]
        public void Use_by_beacon_marks_the_coupon_used_and_answers_its_row()
        {
            int u = UserWithCoins();
            // Offer 3 belongs to shop 2, so shop 2's beacon is used.
            int coupon = Exchange(u, 3);

            var answer = UseBeacon(u, coupon, 2, Shop2Beacon);

            Assert.Equal(1, (int)answer["ResultCode"]);
            Assert.Equal(coupon, (int)answer["ResultData"][0]["coupon_idx"]);
            Assert.Equal("Y", Api.Sql($"SELECT use_yn FROM coupon WHERE coupon_idx = {coupon}"));
        }

        [Fact]
        public void Use_is_refused_for_a_wrong_password_or_beacon_another_shop_or_user_a_used_or_expired_coupon()
        {
            int u = UserWithCoins(), stranger = Api.NewUser();
            int coupon = Exchange(u, 1), expired = Exchange(u, 1);
            // Moving expire_date a day back makes the second coupon expired.
            Api.Sql($"UPDATE coupon SET expire_date = NOW() - INTERVAL 1 DAY WHERE coupon_idx = {expired}");

            // Shop 2's password at shop 1 is refused with -70005, and shop 2's beacon at shop 1
            // with -70001.
            Assert.Equal(-70005, UsePassword(u, coupon, 1, "5678"));
            Assert.Equal(-70001, (int)UseBeacon(u, coupon, 1, Shop2Beacon)["ResultCode"]);
            // Valid credentials of shop 2 still give -70007 for a coupon of shop 1, as do another
            // user's request and an expired coupon.
            Assert.Equal(-70007, UsePassword(u, coupon, 2, "5678"));
            Assert.Equal(-70007, (int)UseBeacon(u, coupon, 2, Shop2Beacon)["ResultCode"]);
            Assert.Equal(-70007, UsePassword(stranger, coupon, 1, "1234"));
            Assert.Equal(-70007, UsePassword(u, expired, 1, "1234"));
            Assert.Equal("N", Api.Sql($"SELECT use_yn FROM coupon WHERE coupon_idx = {coupon}"));

            // Only the right shop's beacon uses the coupon. A second use of the same coupon is
            // then refused with -70007.
            Assert.Equal(1, (int)UseBeacon(u, coupon, 1, Shop1Beacon)["ResultCode"]);
            Assert.Equal(-70007, UsePassword(u, coupon, 1, "1234"));
        }

        [Fact]
        public void My_coupon_list_by_category_and_delete_removes_used_and_expired_ones()
        {
            int u = UserWithCoins();
            // The three coupons cost 2 + 3 + 3 = 8 coins, which the user holds after the exchange.
            int used = Exchange(u, 3), expired = Exchange(u, 1), open = Exchange(u, 1);
            Assert.Equal(1, UsePassword(u, used, 2, "5678"));
            Api.Sql($"UPDATE coupon SET expire_date = NOW() - INTERVAL 1 DAY WHERE coupon_idx = {expired}");

            var before = List("Coupon/Get_MyCoupon_List", ("u_idx", u), ("category", "음료"));
            Assert.Empty(List("Coupon/Get_MyCoupon_List", ("u_idx", u), ("category", "디저트")));
            Assert.Equal(1, (int)Post("Coupon/Set_MyCoupon_Delete", ("u_idx", u))["ResultCode"]);
            var after = List("Coupon/Get_MyCoupon_List", ("u_idx", u));

            // The list shows newest first, the reverse of the exchange order. Delete leaves only
            // the coupon that is neither used nor expired.
            Assert.Equal(new[] { open, expired, used }, Ids(before, "coupon_idx"));
            Assert.Equal(new[] { open }, Ids(after, "coupon_idx"));
        }

        [Fact]
        public void Coupon_history_lists_exchange_and_use_and_delete_hides_only_the_users_named_rows()
        {
            int u = UserWithCoins(), other = Api.NewUser();
            int coupon = Exchange(u, 1);
            Assert.Equal(1, UsePassword(u, coupon, 1, "1234"));

            var rows = List("History/Get_History_Coupon_List", ("u_idx", u));
            // Coupon history lists newest first, and both rows name the same coupon.
            Assert.Equal(new[] { "use", "exchange" }, rows.Select(r => (string)r["kind"]));
            Assert.All(rows, r => Assert.Equal(coupon, (int)r["coupon_idx"]));
            var ids = Ids(rows, "history_idx");

            // Another user's delete answers 1 but hides none of this user's rows.
            Assert.Equal(1, (int)Post("History/Set_History_Coupon_Delete", ("u_idx", other), ("history_idx", ids[0] + "," + ids[1]))["ResultCode"]);
            Assert.Equal(2, List("History/Get_History_Coupon_List", ("u_idx", u)).Count);
            Assert.Equal(1, (int)Post("History/Set_History_Coupon_Delete", ("u_idx", u), ("history_idx", ids[1].ToString()))["ResultCode"]);
            Assert.Equal(new[] { ids[0] }, Ids(List("History/Get_History_Coupon_List", ("u_idx", u)), "history_idx"));
            // An empty id list is refused with -70012.
            Assert.Equal(-70012, (int)Post("History/Set_History_Coupon_Delete", ("u_idx", u), ("history_idx", ""))["ResultCode"]);
        }
    }
}
