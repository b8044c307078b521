/*
 * Lists donations page by page, loads one donation's details and its paged history by d_idx, and
 * records a user's coin donation. Reads end with Table or Paged; the donation write returns the
 * procedure's p_result code, read as 0 if the procedure leaves it null.
 */
using System.Data;

namespace Velveria.Framework.DataValue.Donation
{
    public class DonationDac
    {
        // 기부 리스트
        public DataTable Usp_Web_Get_Donation_list(int page, out int totalpage)
        {
            return new DbProcedure("Usp_Web_Get_Donation_list").Paged(page, out totalpage);
        }

        // 기부 상세
        public DataTable Usp_Web_Get_Donation_detail(int d_idx)
        {
            return new DbProcedure("Usp_Web_Get_Donation_detail").In("p_d_idx", d_idx).Table();
        }

        // 기부 내역
        public DataTable Usp_Web_Get_Donation_History(int d_idx, int page, out int totalPage)
        {
            return new DbProcedure("Usp_Web_Get_Donation_History").In("p_d_idx", d_idx).Paged(page, out totalPage);
        }

        // 기부하기
        public int Usp_Web_Set_Donation_Use(int u_idx, int d_idx, int coin)
        {
            return new DbProcedure("Usp_Web_Set_Donation_Use")
                .In("p_u_idx", u_idx).In("p_d_idx", d_idx).In("p_coin", coin).Out("p_result").Result();
        }
    }
}
