/*
 * Reads exchangeable and non-exchangeable coin lists and histories page by page, converts minutes
 * into coins, and spends coins at a shop identified either by shop password or by beacon. The two
 * spend methods differ only in their inputs: each builds a procedure that has not run yet and
 * hands it to CoinUse, which appends the shared outputs, runs it and unpacks the results. The
 * shop-specific histories add p_shop_idx before Paged, because Paged runs the call.
 */
using System.Data;

namespace Velveria.Framework.DataValue.Coin
{
    public class CoinDac
    {
        // 교환 가능 코인 리스트
        public DataTable usp_Web_Get_ExchangeableCoin_List(int u_idx, int page, out int totalpage)
        {
            return new DbProcedure("usp_Web_Get_ExchangeableCoin_List").In("p_u_idx", u_idx).Paged(page, out totalpage);
        }

        // 교환 가능 코인 내역
        public DataTable usp_Web_Get_ExchangeableCoin_History(int u_idx, int shop_idx, int page, out int totalpage)
        {
            return new DbProcedure("usp_Web_Get_ExchangeableCoin_History").In("p_u_idx", u_idx).In("p_shop_idx", shop_idx).Paged(page, out totalpage);
        }

        // 교환 불가 코인 리스트
        public DataTable usp_Web_Get_NonExchangeableCoin_List(int u_idx, int page, out int totalpage)
        {
            return new DbProcedure("usp_Web_Get_NonExchangeableCoin_List").In("p_u_idx", u_idx).Paged(page, out totalpage);
        }

        // 교환 불가 코인 내역
        public DataTable usp_Web_Get_NonExchangeableCoin_History(int u_idx, int shop_idx, int page, out int totalpage)
        {
            return new DbProcedure("usp_Web_Get_NonExchangeableCoin_History").In("p_u_idx", u_idx).In("p_shop_idx", shop_idx).Paged(page, out totalpage);
        }

        // 코인 교환 (min -> coin)
        public int Usp_Web_Set_Coin_Exchange(int u_idx, int shop_idx, int setMin, out int exchangeCoin, out int totalCoin)
        {
            // setMin is the number of minutes to convert; the coins gained and the new balance
            // come back as outputs, which are read only after Result has executed.
            var proc = new DbProcedure("Usp_Web_Set_Coin_Exchange")
                .In("p_u_idx", u_idx).In("p_shop_idx", shop_idx).In("p_setMin", setMin)
                .Out("p_exchangeCoin").Out("p_totalCoin").Out("p_result");
            int result = proc.Result();
            exchangeCoin = proc.Int("p_exchangeCoin");
            totalCoin = proc.Int("p_totalCoin");
            return result;
        }

        // 코인 사용 (가맹점 비밀번호)
        public int Usp_Web_Set_Coin_Use_password(int u_idx, int shop_idx, string pwd, int setCoin, out int totalCoin, out string shopName, out int resultShopIdx)
        {
            // The procedure is left unrun here so that CoinUse can attach the outputs before
            // execution.
            var proc = new DbProcedure("Usp_Web_Set_Coin_Use_password")
                .In("p_u_idx", u_idx).In("p_shop_idx", shop_idx).In("p_pwd", pwd).In("p_setCoin", setCoin);
            return CoinUse(proc, out totalCoin, out shopName, out resultShopIdx);
        }

        // 코인 사용 (비콘)
        public int Usp_Web_Set_Coin_Use_Beacon(int u_idx, string beacon_uuid, string beacon_major, string beacon_minor, int setCoin, out int totalCoin, out string shopName, out int resultShopIdx)
        {
            var proc = new DbProcedure("Usp_Web_Set_Coin_Use_Beacon")
                .In("p_u_idx", u_idx).In("p_beacon_uuid", beacon_uuid).In("p_beacon_major", beacon_major).In("p_beacon_minor", beacon_minor).In("p_setCoin", setCoin);
            return CoinUse(proc, out totalCoin, out shopName, out resultShopIdx);
        }

        /// <summary>
        /// Shared tail of both spend paths: it declares p_totalCoin, p_shopName, p_resultShopIdx
        /// and p_result, runs the call once, then reads them. A null shop name comes back as an
        /// empty string and null numbers as 0.
        /// </summary>
        private int CoinUse(DbProcedure proc, out int totalCoin, out string shopName, out int resultShopIdx)
        {
            int result = proc.Out("p_totalCoin").Out("p_shopName").Out("p_resultShopIdx").Out("p_result").Result();
            totalCoin = proc.Int("p_totalCoin");
            shopName = proc.Str("p_shopName");
            resultShopIdx = proc.Int("p_resultShopIdx");
            return result;
        }
    }
}
