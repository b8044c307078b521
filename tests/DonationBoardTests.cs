/*
 * Drives the donation, notice and FAQ endpoints through Api.Post and checks their JSON answers.
 * Where an answer does not show an effect, it reads the database through Api.Sql. Each gift test
 * makes a new user and funds it with a stay and a minute-to-coin exchange at shop 3, so gifts
 * start from a known balance. Campaign totals are compared before and after a gift, not against
 * fixed numbers. The notice and FAQ tests rely on fixed rows: exact titles, counts and page
 * totals.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Velveria.Tests
{
    // Donations (campaigns, gifts, the user's donation history), notices and FAQ.
    public class DonationBoardTests
    {
        // A new user with coins earned through a stay at shop 3 (30 minutes a coin, no welcome coin).
        private static int UserWithCoins(int coins)
        {
            int user = Api.NewUser();
            Api.Stay(user, 3, coins * 30);
            // Exchanges exactly the minutes just stayed: for coins = 3 that is 90 minutes, and
            // totalCoin must then be 3. The test stops here if the rate or the starting balance
            // differs.
            var exchange = Api.Post("Coin/Set_Coin_Exchange", ("u_idx", user), ("shop_idx", 3), ("setMin", coins * 30))[0];
            Assert.Equal(coins, (int)exchange["totalCoin"]);
            return user;
        }

        private static JsonNode Detail(int d_idx)
        {
            // Takes the first row of ResultData in the first element; the tests read total_coin
            // from it before and after gifts.
            return Api.Post("Donation/Get_Donation_detail", ("d_idx", d_idx))[0]["ResultData"][0];
        }

        private static int Give(int user, int d_idx, int coin)
        {
            // Answers only the ResultCode, 1 on success, so callers compare it with the code they
            // expect.
            return (int)Api.Post("Donation/Set_Donation_Use", ("u_idx", user), ("d_idx", d_idx), ("coin", coin))[0]["ResultCode"];
        }

        private static int Coin(int user)
        {
            // Reads the balance from userinfo directly, so it also shows whether a refused gift
            // left the coins untouched.
            return Convert.ToInt32(Api.Sql($"SELECT coin FROM userinfo WHERE u_idx = {user}"));
        }

        [Fact]
        public void Donation_list_answers_the_campaigns_with_their_goal()
        {
            var answer = Api.Post("Donation/Get_Donation_list", ("page", 1))[0];

            Assert.Equal(1, (int)answer["ResultCode"]);
            // All campaigns fit on one page.
            Assert.Equal(1, (int)answer["totalpage"]);
            // Single finds campaign 1 in any order and fails if it appears twice.
            var campaign = answer["ResultData"].AsArray().Single(c => (int)c["d_idx"] == 1);
            Assert.Equal("아이들에게 책을", (string)campaign["d_title"]);
            Assert.Equal(1000, (int)campaign["goal_coin"]);
        }

        [Fact]
        public void Gift_of_earned_coins_shows_in_the_campaign_its_history_and_the_users_donation_history()
        {
            int user = UserWithCoins(3);
            // Totals are captured first because other tests also give to campaigns 1 and 2; only
            // the difference is checked.
            int before1 = (int)Detail(1)["total_coin"], before2 = (int)Detail(2)["total_coin"];

            Assert.Equal(1, Give(user, 1, 2));
            Assert.Equal(1, Give(user, 2, 1));

            Assert.Equal(before1 + 2, (int)Detail(1)["total_coin"]);
            Assert.Equal(before2 + 1, (int)Detail(2)["total_coin"]);
            // 3 coins earned, 2 + 1 given, so the balance is 0.
            Assert.Equal(0, Coin(user));

            var history = Api.Post("Donation/Get_Donation_History", ("d_idx", 1), ("page", 1))[0];
            Assert.Equal(1, (int)history["ResultCode"]);
            Assert.True((int)history["totalPage"] >= 1);
            // The campaign history is taken as newest first, so row 0 is the gift just made.
            var newest = history["ResultData"][0];
            Assert.Equal(user, (int)newest["u_idx"]);
            Assert.Equal(2, (int)newest["coin"]);

            var mine = Api.Post("History/Get_History_Donation_List", ("u_idx", user), ("page", 1))[0];
            Assert.Equal(1, (int)mine["ResultCode"]);
            // SumCoin totals this user's gifts across campaigns: 2 + 1 = 3.
            Assert.Equal(3, (int)mine["SumCoin"]);
            Assert.Equal(1, (int)mine["totalpage"]);
            // The user's own list is newest first: campaign 2 was given to last.
            Assert.Equal(new[] { 2, 1 }, mine["ResultData"].AsArray().Select(r => (int)r["d_idx"]));

            // Each gift is also a negative coin movement of kind 'donation'; the two movements sum
            // to -3.
            Assert.Equal(-3, Convert.ToInt32(Api.Sql($"SELECT SUM(coin) FROM history_coin WHERE u_idx = {user} AND kind = 'donation'")));
            // The ref_idx of the -2 movement is campaign 1.
            Assert.Equal(1, Convert.ToInt32(Api.Sql($"SELECT ref_idx FROM history_coin WHERE u_idx = {user} AND kind = 'donation' AND coin = -2")));
        }

        [Fact]
        public void Gift_is_refused_past_the_users_coins_for_an_unknown_campaign_or_user_and_for_no_coins()
        {
            int user = UserWithCoins(2);
            int before = (int)Detail(1)["total_coin"];

            // With 2 coins, asking for 3 answers -70004; campaign 999999 answers -70011; 0 coins
            // answers -70012; an unknown user answers -60001.
            Assert.Equal(-70004, Give(user, 1, 3));
            Assert.Equal(-70011, Give(user, 999999, 1));
            Assert.Equal(-70012, Give(user, 1, 0));
            Assert.Equal(-60001, Give(999999999, 1, 1));

            // No refusal may change the campaign total or the balance, or write donation or coin
            // history rows.
            Assert.Equal(before, (int)Detail(1)["total_coin"]);
            Assert.Equal(2, Coin(user));
            Assert.Equal(0, Convert.ToInt32(Api.Sql($"SELECT COUNT(*) FROM donation_history WHERE u_idx = {user}")));
            Assert.Equal(0, Convert.ToInt32(Api.Sql($"SELECT COUNT(*) FROM history_coin WHERE u_idx = {user} AND kind = 'donation'")));
        }

        [Fact]
        public void Notices_are_board_type_2_newest_first_and_found_by_search_text()
        {
            var all = Api.Post("Board/NoticeList", ("page", 1))[0];
            // Searches are posted without a page parameter.
            var found = Api.Post("Board/NoticeList", ("searchText", "쿠폰"))[0];
            var other = Api.Post("Board/NoticeList", ("searchText", "이벤트"))[0];

            Assert.Equal(1, (int)all["ResultCode"]);
            // Exactly three notices, newest first.
            Assert.Equal(new[] { "기부 캠페인 시작", "쿠폰 기능 업데이트", "타임월렛 서비스 오픈 안내" },
                all["ResultData"].AsArray().Select(r => (string)r["title"]));
            Assert.Equal(1, (int)all["totalpage"]);
            Assert.Equal("쿠폰 기능 업데이트", (string)Assert.Single(found["ResultData"].AsArray())["title"]);
            Assert.Empty(other["ResultData"].AsArray());
            // A search with no hit answers totalpage 0, not 1.
            Assert.Equal(0, (int)other["totalpage"]);
        }

        [Fact]
        public void FAQ_is_paged_by_ten_and_found_by_search_text()
        {
            var first = Api.Post("Board/FAQList", ("page", 1))[0];
            var second = Api.Post("Board/FAQList", ("page", 2))[0];
            var noPage = Api.Post("Board/FAQList")[0];
            var found = Api.Post("Board/FAQList", ("searchText", "기부"))[0];

            Assert.Equal(1, (int)first["ResultCode"]);
            // 11 questions at ten a page: 2 pages, 10 on the first and 1 on the second.
            Assert.Equal(2, (int)first["totalpage"]);
            Assert.Equal(10, first["ResultData"].AsArray().Count);
            Assert.Equal("min 은 사라지나요?", (string)Assert.Single(second["ResultData"].AsArray())["question"]);
            // Without a page parameter the first page is served.
            Assert.Equal(10, noPage["ResultData"].AsArray().Count);
            Assert.Equal("기부는 어떻게 하나요?", (string)Assert.Single(found["ResultData"].AsArray())["question"]);
            Assert.Equal(1, (int)found["totalpage"]);
        }
    }
}
