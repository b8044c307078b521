/*
 * Serves shop lookups, bookmarks and reviews, with each method making one stored procedure call.
 * Coordinates arrive as strings and are passed through unparsed. Lists end with Paged, single-shop
 * reads with Table, and the detail read returns the whole DataSet so every result set is kept.
 * Writes return p_result, and the review list and report methods also read extra outputs that are
 * declared before execution.
 */
using System.Data;

namespace Velveria.Framework.DataValue.Shop
{
    public class ShopDac
    {
        // 가맹점 리스트
        public DataTable Usp_Web_Get_Shopinfo_list(string latitude, string longitude, string search_latitude, string search_longitude, int u_idx, int page,
            string shop_category, string searchText, string sort, string shop_type, out int totalpage)
        {
            // None of the position, category, text, sort or shop_type filters is checked here;
            // they reach the procedure as given, with nulls sent as SQL NULL.
            return new DbProcedure("Usp_Web_Get_Shopinfo_list")
                .In("p_latitude", latitude).In("p_longitude", longitude).In("p_search_latitude", search_latitude).In("p_search_longitude", search_longitude)
                .In("p_u_idx", u_idx).In("p_shop_category", shop_category).In("p_searchText", searchText).In("p_sort", sort).In("p_shop_type", shop_type)
                .Paged(page, out totalpage);
        }

        // 가맹점 상세 (shop_info, Shop_Image, shop_category, shop_coupon, user_min)
        public DataSet Usp_Web_Get_Shopinfo_Detail(int u_idx, string latitude, string longitude, int shop_idx)
        {
            // Uses Run rather than Table so that every result set stays in the returned DataSet,
            // in the order the procedure produces them; Table would keep only the first.
            return new DbProcedure("Usp_Web_Get_Shopinfo_Detail")
                .In("p_u_idx", u_idx).In("p_latitude", latitude).In("p_longitude", longitude).In("p_shop_idx", shop_idx).Run();
        }

        // 가맹점 조회
        public DataTable Usp_Web_Get_Shopinfo_View(int u_idx, string latitude, string longitude, int shop_idx)
        {
            return new DbProcedure("Usp_Web_Get_Shopinfo_View")
                .In("p_u_idx", u_idx).In("p_latitude", latitude).In("p_longitude", longitude).In("p_shop_idx", shop_idx).Table();
        }

        // 리뷰 작성 가능 여부
        public int Usp_Web_Get_ShopReview_Check(int u_idx, int shop_idx)
        {
            // Returns p_result as the answer to the check; a null result reads as 0.
            return new DbProcedure("Usp_Web_Get_ShopReview_Check").In("p_u_idx", u_idx).In("p_shop_idx", shop_idx).Out("p_result").Result();
        }

        // 북마크 리스트
        public DataTable Usp_Web_Get_ShopBookmark_List(string latitude, string longitude, int u_idx, int page, string searchText, string sort, out int totalpage)
        {
            return new DbProcedure("Usp_Web_Get_ShopBookmark_List")
                .In("p_latitude", latitude).In("p_longitude", longitude).In("p_u_idx", u_idx).In("p_searchText", searchText).In("p_sort", sort)
                .Paged(page, out totalpage);
        }

        // 북마크 등록
        public int Usp_Web_Set_ShopBookmark_Insert(int u_idx, int shop_idx)
        {
            return new DbProcedure("Usp_Web_Set_ShopBookmark_Insert").In("p_u_idx", u_idx).In("p_shop_idx", shop_idx).Out("p_result").Result();
        }

        // 북마크 삭제 (shop_idx: 콤마 구분)
        public int Usp_Web_Set_ShopBookmark_Delete(int u_idx, string shop_idx)
        {
            // shop_idx is a string here, unlike in the insert, so several ids can go in one call;
            // it is sent without parsing.
            return new DbProcedure("Usp_Web_Set_ShopBookmark_Delete").In("p_u_idx", u_idx).In("p_shop_idx", shop_idx).Out("p_result").Result();
        }

        // 리뷰 리스트
        public DataTable Usp_Web_Get_ShopReview_List(int shop_idx, int page, out int totalPage, out int Avg, out int tcnt)
        {
            // p_Avg and p_tcnt are declared before Paged, which runs the call. Int uses
            // Convert.ToInt32, so a decimal average of 3.6 comes back rounded to 4, not truncated.
            var proc = new DbProcedure("Usp_Web_Get_ShopReview_List").In("p_shop_idx", shop_idx).Out("p_Avg").Out("p_tcnt");
            DataTable dt = proc.Paged(page, out totalPage);
            Avg = proc.Int("p_Avg");
            tcnt = proc.Int("p_tcnt");
            return dt;
        }

        // 리뷰 등록
        public int Usp_Web_Set_ShopReview_Insert(int shop_idx, int u_idx, string review_contents, int grade, string review_image)
        {
            return new DbProcedure("Usp_Web_Set_ShopReview_Insert")
                .In("p_shop_idx", shop_idx).In("p_u_idx", u_idx).In("p_review_contents", review_contents).In("p_grade", grade).In("p_review_image", review_image)
                .Out("p_result").Result();
        }

        // 리뷰 신고
        public int Usp_Web_Set_ShopReviewReport_Insert(int review_idx, int u_idx, string reason_category, string reason_contents, out int ReportCnt)
        {
            // ReportCnt is read from the same instance after Result; a null count gives 0.
            var proc = new DbProcedure("Usp_Web_Set_ShopReviewReport_Insert")
                .In("p_review_idx", review_idx).In("p_u_idx", u_idx).In("p_reason_category", reason_category).In("p_reason_contents", reason_contents)
                .Out("p_ReportCnt").Out("p_result");
            int result = proc.Result();
            ReportCnt = proc.Int("p_ReportCnt");
            return result;
        }

        // 리뷰 삭제 (작성자만)
        public int Usp_Web_Set_ShopReview_Delete(int shop_idx, int u_idx, int review_idx)
        {
            // Returns the procedure's code unchanged; nothing here checks that u_idx wrote the
            // review.
            return new DbProcedure("Usp_Web_Set_ShopReview_Delete")
                .In("p_shop_idx", shop_idx).In("p_u_idx", u_idx).In("p_review_idx", review_idx).Out("p_result").Result();
        }
    }
}
