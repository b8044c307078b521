/*
 * Exposes each coupon stored procedure as one method, passing the method's arguments under
 * p_-prefixed parameter names. List methods return a page of rows and set the total page count
 * through an out parameter. Detail methods return the rows as a DataTable. Set methods report an
 * integer result from the p_result output, either as the return value or beside a returned
 * DataTable. The exchange method also reads the new coupon's index from a second output.
 */
using System.Data;

namespace Velveria.Framework.DataValue.Coupon
{
    public class CouponDac
    {
        // 쿠폰 리스트
        public DataTable Usp_Web_Get_Coupon_List(int u_idx, string latitude, string longitude, string coupon_category, string sort, string available, string searchText, int page, out int totalpage)
        {
            // Every filter is a string, so callers that post no latitude, category or available
            // value still reach the procedure. The tests expect available "Y" to keep only offers
            // the user can take now: an offer whose dates have ended is left out, and so is an
            // offer the user's coins cannot pay for.
            return new DbProcedure("Usp_Web_Get_Coupon_List")
                .In("p_u_idx", u_idx).In("p_latitude", latitude).In("p_longitude", longitude).In("p_coupon_category", coupon_category)
                .In("p_sort", sort).In("p_available", available).In("p_searchText", searchText).Paged(page, out totalpage);
        }

        // 쿠폰 상세
        public DataTable Usp_Web_Get_Coupon_Detail(int coupon_master_idx)
        {
            return new DbProcedure("Usp_Web_Get_Coupon_Detail").In("p_coupon_master_idx", coupon_master_idx).Table();
        }

        // 마이쿠폰 상세
        public DataTable Usp_Web_Get_MyCoupon_Detail(int coupon_idx)
        {
            return new DbProcedure("Usp_Web_Get_MyCoupon_Detail").In("p_coupon_idx", coupon_idx).Table();
        }

        // 쿠폰 교환 (coin -> coupon)
        public int Usp_Web_Set_Coupon_Exchange(int u_idx, int coupon_master_idx, out int coupon_idx)
        {
            var proc = new DbProcedure("Usp_Web_Set_Coupon_Exchange")
                .In("p_u_idx", u_idx).In("p_coupon_master_idx", coupon_master_idx).Out("p_coupon_idx").Out("p_result");
            // Result() comes first and the p_coupon_idx output is read afterwards from the same
            // object. The tests expect 1 with the new coupon's index, -70004 when coins are short,
            // and -70006 when no coupon is left or the offer's dates have ended.
            int result = proc.Result();
            coupon_idx = proc.Int("p_coupon_idx");
            return result;
        }

        // 쿠폰 사용 (가맹점 비밀번호)
        public DataTable Usp_Web_Set_Coupon_Use_Password(int u_idx, int coupon_idx, int shop_idx, string pwd, out int ResultCode)
        {
            var proc = new DbProcedure("Usp_Web_Set_Coupon_Use_Password")
                .In("p_u_idx", u_idx).In("p_coupon_idx", coupon_idx).In("p_shop_idx", shop_idx).In("p_pwd", pwd).Out("p_result");
            // The table is produced before p_result is read from the same object. The tests expect
            // result 1 with the used coupon's row, -70005 for a wrong shop password, and -70007
            // for a coupon of another shop or user, or one that is used or expired.
            DataTable dt = proc.Table();
            ResultCode = proc.Int("p_result");
            return dt;
        }

        // 쿠폰 사용 (비콘)
        public DataTable Usp_Web_Set_Coupon_Use_Beacon(int u_idx, int coupon_idx, int shop_idx, string beacon_uuid, string beacon_major, string beacon_minor, out int ResultCode)
        {
            var proc = new DbProcedure("Usp_Web_Set_Coupon_Use_Beacon")
                .In("p_u_idx", u_idx).In("p_coupon_idx", coupon_idx).In("p_shop_idx", shop_idx)
                .In("p_beacon_uuid", beacon_uuid).In("p_beacon_major", beacon_major).In("p_beacon_minor", beacon_minor).Out("p_result");
            // The tests expect -70001 when the beacon is not the given shop's, even if it belongs
            // to another shop. A beacon that is right for the shop but used with another shop's
            // coupon gives -70007.
            DataTable dt = proc.Table();
            ResultCode = proc.Int("p_result");
            return dt;
        }

        // 마이쿠폰 리스트
        public DataTable Usp_Web_Get_MyCoupon_List(int u_idx, string category, int page, out int totalPage)
        {
            // The tests show newest coupons first, with used and expired coupons still listed
            // until the delete method is called.
            return new DbProcedure("Usp_Web_Get_MyCoupon_List").In("p_u_idx", u_idx).In("p_category", category).Paged(page, out totalPage);
        }

        // 마이쿠폰 삭제 (사용, 만료 쿠폰)
        public int Usp_Web_Set_MyCoupon_Delete(int u_idx)
        {
            // The tests show that this removes only the user's used and expired coupons and leaves
            // open ones listed.
            return new DbProcedure("Usp_Web_Set_MyCoupon_Delete").In("p_u_idx", u_idx).Out("p_result").Result();
        }
    }
}
