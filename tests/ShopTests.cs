/*
 * Exercises shop listing, shop detail, bookmarks and reviews against a local server. Most calls go
 * through Post, which prefixes the Shop controller and keeps the first element of the answer.
 * Review alone bypasses Api: it sends multipart form data through its own HttpClient, as the photo
 * upload needs, and parses the reply itself. Shop lists are cut to shop_idx 1 to 3 before
 * comparing, whatever other shops exist. Each test makes new users. NewReview chains a stay at
 * shop 3, a review and a database lookup of the new review_idx.
 */
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Xunit;

namespace Velveria.Tests
{
    // Shops, bookmarks and reviews (review photos in blob storage).
    public class ShopTests
    {
        /// <summary>
        /// Static client that Review posts through; the photo download passes an absolute address,
        /// so BaseAddress does not apply there.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };

        // Shop actions answer a one-element array.
        private static JsonNode Post(string path, params (string Name, object Value)[] form)
        {
            return Api.Post("Shop/" + path, form)[0];
        }

        private static int[] Shops(JsonNode list)
        {
            // Keeps the order and drops ids above 3, so [2, 5, 1, 3] becomes [2, 1, 3].
            return list.AsArray().Select(r => (int)r["shop_idx"]).Where(s => s <= 3).ToArray();
        }

        // Set_ShopReview_Image_Insert as the app posts it: multipart, with the photo when given.
        private static JsonNode Review(int u_idx, int shop_idx, int grade, byte[] photo = null)
        {
            using var form = new MultipartFormDataContent
            {
                { new StringContent(u_idx.ToString()), "u_idx" },
                { new StringContent(shop_idx.ToString()), "shop_idx" },
                { new StringContent(grade.ToString()), "grade" },
                { new StringContent("리뷰 " + grade), "review_contents" }
            };
            // Without a photo no review_image part is sent, and the stored review_image is then
            // empty, as the review check test asserts.
            if (photo != null)
            {
                var file = new ByteArrayContent(photo);
                file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                form.Add(file, "review_image", "photo.png");
            }
            // .Result blocks on both async calls so the helper stays synchronous like Post.
            string text = Http.PostAsync("Shop/Set_ShopReview_Image_Insert", form).Result.Content.ReadAsStringAsync().Result;
            // The endpoint answers an array; only its first element is used.
            return JsonNode.Parse(text)[0];
        }

        private static int LastReview(int u_idx)
        {
            // The largest review_idx of the user is taken as the review just written.
            return Convert.ToInt32(Api.Sql($"SELECT MAX(review_idx) FROM shop_review WHERE u_idx = {u_idx}"));
        }

        // A review by a new user after a stay at shop 3; answers (writer, review_idx).
        private static (int User, int Review) NewReview()
        {
            int user = Api.NewUser();
            // A stay is needed before a review is accepted, as the review check test shows.
            Api.Stay(user, 3, 5);
            Assert.Equal(1, (int)Review(user, 3, 3)["ResultCode"]);
            return (user, LastReview(user));
        }

        [Fact]
        public void Shop_list_near_a_point_is_nearest_first_with_totalpage_and_the_search_centre_orders_it()
        {
            int user = Api.NewUser();

            // Distance 0 for the first row shows this point is at shop 2.
            var near = Post("Get_Shopinfo_list", ("u_idx", user), ("latitude", "37.5563"), ("longitude", "126.9236"), ("page", 1));
            // Latitude and longitude are empty, so the order follows the search centre, which sits
            // at shop 3.
            var centre = Post("Get_Shopinfo_list", ("u_idx", user), ("latitude", ""), ("longitude", ""),
                ("search_latitude", "35.1631"), ("search_longitude", "129.1636"));
            // A type filter combined with searchText leaves only shop 3.
            var food = Post("Get_Shopinfo_list", ("u_idx", user), ("shop_type", "food"), ("searchText", "해운대"));

            Assert.Equal(1, (int)near["ResultCode"]);
            Assert.True((int)near["totalpage"] >= 1);
            Assert.Equal(new[] { 2, 1, 3 }, Shops(near["ResultData"]));
            Assert.Equal(0.0, (double)near["ResultData"][0]["distance"]);
            // The second nearest, shop 1, lies between 11.0 and 11.5 from the point.
            Assert.InRange((double)near["ResultData"][1]["distance"], 11.0, 11.5);
            // A new user has no bookmarks, so bookmark_yn is N.
            Assert.Equal("N", (string)near["ResultData"][0]["bookmark_yn"]);
            Assert.Equal(new[] { 3, 1, 2 }, Shops(centre["ResultData"]));
            Assert.Equal(0.0, (double)centre["ResultData"][1]["distance"]);
            Assert.Equal(new[] { 3 }, Shops(food["ResultData"]));
        }

        [Fact]
        public void Shop_detail_answers_its_five_tables_and_the_first_review_page()
        {
            int user = Api.NewUser();
            // The 30 minutes stayed at shop 2 come back as user_min.
            Api.Stay(user, 2, 30);

            var detail = Post("Get_Shopinfo_Detail", ("u_idx", user), ("shop_idx", 2), ("latitude", "37.4979"), ("longitude", "127.0276"));

            Assert.Equal(1, (int)detail["ResultCode"]);
            Assert.Equal("타임 북카페 홍대점", (string)detail["shop_info"][0]["shop_name"]);
            Assert.InRange((double)detail["shop_info"][0]["distance"], 11.0, 11.5);
            // shop_pwd must be absent from the answer.
            Assert.Null(detail["shop_info"][0]["shop_pwd"]);
            Assert.Contains("/shop/2_1.png", (string)detail["Shop_Image"][0]["image_url"]);
            Assert.Equal("서점", (string)detail["shop_category"][0]["category_name"]);
            // One coupon must be listed and another left out, so the coupon table is filtered, not
            // copied whole.
            var coupons = detail["shop_coupon"].AsArray().Select(c => (string)c["coupon_title"]).ToArray();
            Assert.Contains("음료 20% 할인", coupons);
            Assert.DoesNotContain("지난 행사 쿠폰", coupons);
            Assert.Equal(30, (int)detail["user_min"][0]["min"]);
            // tcnt is checked against the review list, so reviews added by other tests do not
            // break the count.
            int tcnt = (int)Post("Get_ShopReview_List", ("shop_idx", 2))["tcnt"];
            Assert.Equal(tcnt, (int)detail["tcnt"]);
            // The first review page holds at most ten reviews.
            Assert.Equal(Math.Min(tcnt, 10), detail["shop_review"].AsArray().Count);

            var failed = Post("Get_Shopinfo_Detail", ("u_idx", user), ("shop_idx", 2), ("page", 300000000));   // the review page query fails
            // The failure answers -20004 with errorLog as a JSON string.
            Assert.Equal((-20004, System.Text.Json.JsonValueKind.String), ((int)failed["ResultCode"], failed["errorLog"].GetValueKind()));
        }

        [Fact]
        public void Shop_view_answers_the_one_shop()
        {
            // The point is shop 3's own location, so its distance is 0.
            var view = Post("Get_Shopinfo_View", ("u_idx", Api.NewUser()), ("shop_idx", 3), ("latitude", "35.1631"), ("longitude", "129.1636"));

            Assert.Equal(1, (int)view["ResultCode"]);
            var shop = Assert.Single(view["ResultData"].AsArray());
            Assert.Equal(3, (int)shop["shop_idx"]);
            Assert.Equal(0.0, (double)shop["distance"]);
        }

        [Fact]
        public void Bookmarks_insert_list_mark_the_shop_list_and_delete_two_at_once()
        {
            int user = Api.NewUser();

            var insert = Post("Set_ShopBookmark_Insert", ("u_idx", user), ("shop_idx", 1));
            Post("Set_ShopBookmark_Insert", ("u_idx", user), ("shop_idx", 3));
            // An unknown shop is refused with -70001.
            var unknown = Post("Set_ShopBookmark_Insert", ("u_idx", user), ("shop_idx", 999999));
            var list = Post("Get_ShopBookmark_List", ("u_idx", user), ("latitude", "37.4979"), ("longitude", "127.0276"));
            // Listed without coordinates; only bookmark_yn is checked.
            var shops = Post("Get_Shopinfo_list", ("u_idx", user));
            // shop_idx takes a comma-separated list, deleting shops 1 and 3 in one call.
            var delete = Post("Set_ShopBookmark_Delete", ("u_idx", user), ("shop_idx", "1,3"));
            // An empty list answers -70012.
            var empty = Post("Set_ShopBookmark_Delete", ("u_idx", user), ("shop_idx", ""));
            var after = Post("Get_ShopBookmark_List", ("u_idx", user));

            Assert.Equal(1, (int)insert["ResultCode"]);
            Assert.Equal(-70001, (int)unknown["ResultCode"]);
            Assert.Equal(1, (int)list["totalPage"]);
            Assert.Equal(new[] { 1, 3 }, Shops(list["ResultData"]));
            // Ordered by shop_idx: shops 1 and 3 are marked Y, shop 2 N.
            Assert.Equal(new[] { "Y", "N", "Y" }, shops["ResultData"].AsArray().Where(r => (int)r["shop_idx"] <= 3)
                .OrderBy(r => (int)r["shop_idx"]).Select(r => (string)r["bookmark_yn"]).ToArray());
            Assert.Equal(1, (int)delete["ResultCode"]);
            Assert.Equal(-70012, (int)empty["ResultCode"]);
            Assert.Empty(after["ResultData"].AsArray());
            Assert.Equal(0, (int)after["totalPage"]);
        }

        [Fact]
        public async Task Review_with_a_photo_is_listed_and_its_saved_address_answers_the_uploaded_bytes()
        {
            int user = Api.NewUser();
            Api.Stay(user, 2, 5);
            // The count before the insert, for the +1 check.
            int before = (int)Post("Get_ShopReview_List", ("shop_idx", 2))["tcnt"];
            // Guid bytes make each upload unique, so the downloaded bytes can match only this
            // test's upload.
            byte[] photo = Guid.NewGuid().ToByteArray().Concat(new byte[] { 0x89, 0x50, 0x4E, 0x47 }).ToArray();

            var insert = Review(user, 2, 5, photo);
            var list = Post("Get_ShopReview_List", ("shop_idx", 2), ("page", 1));

            Assert.Equal(1, (int)insert["ResultCode"]);
            Assert.Equal(before + 1, (int)list["tcnt"]);
            Assert.InRange((int)list["Avg"], 1, 5);
            // LastReview reads this user's review id from the database to pick the row out of the
            // list.
            var review = list["ResultData"].AsArray().Single(r => (int)r["review_idx"] == LastReview(user));
            string address = (string)review["review_image"];
            // The address points at local blob storage on port 10000 under velveria/review. It is
            // named from shop 2, the user and a number.
            Assert.Matches($"^http://127.0.0.1:10000/devstoreaccount1/velveria/review/2_{user}_\\d+\\.png$", address);
            // Downloading the address shows the bytes were stored unchanged.
            Assert.Equal(photo, await Http.GetByteArrayAsync(address));
        }

        [Fact]
        public void Review_check_needs_a_stay_and_allows_one_review_per_stay()
        {
            int user = Api.NewUser();

            // Before any stay the check answers -70008, and the insert reports the same code in
            // checkResult.
            var noStay = Post("Get_ShopReview_Check", ("u_idx", user), ("shop_idx", 1));
            var refused = Review(user, 1, 4);
            Api.Stay(user, 1, 5);
            var allowed = Post("Get_ShopReview_Check", ("u_idx", user), ("shop_idx", 1));
            var plain = Review(user, 1, 4);
            // A second review after one stay is refused.
            var second = Review(user, 1, 2);
            var reviewed = Post("Get_ShopReview_Check", ("u_idx", user), ("shop_idx", 1));

            Assert.Equal(-70008, (int)noStay["ResultCode"]);
            Assert.Equal(-70008, (int)refused["checkResult"]);
            Assert.Equal(1, (int)allowed["ResultCode"]);
            Assert.Equal(1, (int)plain["ResultCode"]);
            // A review without a photo stores an empty review_image.
            Assert.Equal("", Convert.ToString(Api.Sql($"SELECT review_image FROM shop_review WHERE review_idx = {LastReview(user)}")));
            Assert.Equal(-70008, (int)second["checkResult"]);
            Assert.Equal(-70009, (int)reviewed["ResultCode"]);
            // Only the first review was written.
            Assert.Equal(1L, Convert.ToInt64(Api.Sql($"SELECT COUNT(*) FROM shop_review WHERE u_idx = {user}")));
        }

        [Fact]
        public void Reports_raise_the_review_report_count_and_an_unknown_review_is_refused()
        {
            var (_, review) = NewReview();
            int reporter = Api.NewUser();

            // ReportCnt counts the reports on the review: 1 after the first, 2 after a second from
            // another user.
            var first = Post("Set_ShopReviewReport_Insert", ("review_idx", review), ("u_idx", reporter), ("reason_category", "spam"), ("reason_contents", "광고"));
            var second = Post("Set_ShopReviewReport_Insert", ("review_idx", review), ("u_idx", Api.NewUser()), ("reason_category", "abuse"));
            // An unknown review_idx answers -70010.
            var unknown = Post("Set_ShopReviewReport_Insert", ("review_idx", 999999999), ("u_idx", reporter));

            Assert.Equal(1, (int)first["ResultCode"]);
            Assert.Equal(1, (int)first["ReportCnt"]);
            Assert.Equal(2, (int)second["ReportCnt"]);
            Assert.Equal(-70010, (int)unknown["ResultCode"]);
        }

        [Fact]
        public void Review_delete_by_someone_else_is_refused_and_the_writer_deletes_it_and_may_review_again()
        {
            var (writer, review) = NewReview();

            // Another user's delete answers -70010, the same code as deleting a review already
            // deleted.
            var other = Post("Set_ShopReview_Delete", ("review_idx", review), ("u_idx", Api.NewUser()), ("shop_idx", 3));
            var own = Post("Set_ShopReview_Delete", ("review_idx", review), ("u_idx", writer), ("shop_idx", 3));
            var again = Post("Set_ShopReview_Delete", ("review_idx", review), ("u_idx", writer), ("shop_idx", 3));
            var list = Post("Get_ShopReview_List", ("shop_idx", 3));
            // After deletion the check answers 1 again, so the writer may review shop 3 again.
            var check = Post("Get_ShopReview_Check", ("u_idx", writer), ("shop_idx", 3));

            Assert.Equal(-70010, (int)other["ResultCode"]);
            Assert.Equal(1, (int)own["ResultCode"]);
            Assert.Equal(-70010, (int)again["ResultCode"]);
            Assert.DoesNotContain(list["ResultData"].AsArray(), r => (int)r["review_idx"] == review);
            Assert.Equal(1, (int)check["ResultCode"]);
        }
    }
}
