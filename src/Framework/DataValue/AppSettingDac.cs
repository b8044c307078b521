/*
 * Saves one user's automatic coin-exchange setting through a single stored procedure call and
 * returns its p_result code unchanged.
 */
namespace Velveria.Framework.DataValue.AppSetting
{
    public class AppSettingDac
    {
        // 코인 자동 전환 설정
        public int Usp_Web_Set_CoinAutoExchange_Update(int u_idx, string coin_auto_exchange)
        {
            return new DbProcedure("Usp_Web_Set_CoinAutoExchange_Update")
                .In("p_u_idx", u_idx).In("p_coin_auto_exchange", coin_auto_exchange).Out("p_result").Result();
        }
    }
}
