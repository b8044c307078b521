/*
 * Pages through a user's minute, coin, coupon and donation histories and deletes selected entries
 * from the first three. Every list passes u_idx and lets Paged add the page, run the call and
 * report the total pages; the delete methods pass history_idx through as one string and return
 * p_result.
 */
using System.Data;

namespace Velveria.Framework.DataValue.History
{
    public class HistoryDac
    {
        // min 거래 내역
        public DataTable Usp_Web_Get_History_min_List(int u_idx, int page, out int totalpage)
        {
            return new DbProcedure("Usp_Web_Get_History_min_List").In("p_u_idx", u_idx).Paged(page, out totalpage);
        }

        // 코인 거래 내역
        public DataTable Usp_Web_Get_History_Coin_List(int u_idx, int page, out int totalpage)
        {
            return new DbProcedure("Usp_Web_Get_History_Coin_List").In("p_u_idx", u_idx).Paged(page, out totalpage);
        }

        // 쿠폰 거래 내역
        public DataTable Usp_Web_Get_History_Coupon_List(int u_idx, int page, out int totalpage)
        {
            return new DbProcedure("Usp_Web_Get_History_Coupon_List").In("p_u_idx", u_idx).Paged(page, out totalpage);
        }

        // 기부 거래 내역
        public DataTable Usp_Web_Get_History_Donation_List(int u_idx, int page, out int totalpage, out int SumCoin)
        {
            // p_SumCoin is declared before Paged because Paged executes the call, and it is read
            // afterwards from the same instance. The rows, the page count and the sum therefore
            // all come from one execution.
            var proc = new DbProcedure("Usp_Web_Get_History_Donation_List").In("p_u_idx", u_idx).Out("p_SumCoin");
            DataTable dt = proc.Paged(page, out totalpage);
            SumCoin = proc.Int("p_SumCoin");
            return dt;
        }

        // min 내역 삭제 (history_idx: 콤마 구분)
        public int Usp_Web_Set_History_Min_Delete(int u_idx, string history_idx)
        {
            // Nothing here checks or splits the comma list; an empty list is sent as it is, and a
            // null list is sent as SQL NULL.
            return new DbProcedure("Usp_Web_Set_History_Min_Delete").In("p_u_idx", u_idx).In("p_history_idx", history_idx).Out("p_result").Result();
        }

        // 코인 내역 삭제
        public int Usp_Web_Set_History_Coin_Delete(int u_idx, string history_idx)
        {
            return new DbProcedure("Usp_Web_Set_History_Coin_Delete").In("p_u_idx", u_idx).In("p_history_idx", history_idx).Out("p_result").Result();
        }

        // 쿠폰 내역 삭제
        public int Usp_Web_Set_History_Coupon_Delete(int u_idx, string history_idx)
        {
            return new DbProcedure("Usp_Web_Set_History_Coupon_Delete").In("p_u_idx", u_idx).In("p_history_idx", history_idx).Out("p_result").Result();
        }
    }
}
