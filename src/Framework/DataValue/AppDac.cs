/*
 * Wraps the app-side stored procedures for version lookup, check-in, stay update, check-out and
 * user settings, and copies each call's output parameters into out arguments. The stay update and
 * check-out share the same nine inputs through Stay, which returns a procedure that has not run
 * yet, so each caller can append its own outputs before calling Result. Output values exist only
 * after Result has run, so every Int or Str read here comes after it.
 */
using System.Data;

namespace Velveria.Framework.DataValue.App
{
    public class AppDac
    {
        // 앱 버전 확인
        public DataTable Usp_Web_Get_AppVersionCheck(string os_type)
        {
            // Returns the first result set, or an empty table when the procedure yields none; no
            // output parameters are declared.
            return new DbProcedure("Usp_Web_Get_AppVersionCheck").In("p_os_type", os_type).Table();
        }

        // 체크인
        public int Usp_Web_Set_Check_Insert(int u_idx, string beacon_uuid, string Major, string Minor, string check_ip, string la, string lo, string gps_enable,
            out int Otype, out string message, out string cardKey, out string cafeName)
        {
            // Outputs are declared in the same chain because Result executes at once and reads
            // p_result, so it must be among them. Null outputs come back as 0 for numbers and as
            // an empty string for text, so a missing cafeName reads as an empty string.
            var proc = new DbProcedure("Usp_Web_Set_Check_Insert")
                .In("p_u_idx", u_idx).In("p_beacon_uuid", beacon_uuid).In("p_major", Major).In("p_minor", Minor)
                .In("p_check_ip", check_ip).In("p_la", la).In("p_lo", lo).In("p_gps_enable", gps_enable)
                .Out("p_Otype").Out("p_message").Out("p_cardKey").Out("p_cafeName").Out("p_result");
            int result = proc.Result();
            Otype = proc.Int("p_Otype");
            message = proc.Str("p_message");
            cardKey = proc.Str("p_cardKey");
            cafeName = proc.Str("p_cafeName");
            return result;
        }

        // 체크 업데이트
        public int Usp_Web_Set_Check_Update(int u_idx, string beacon_uuid, string Major, string Minor, string check_ip, string check_certkey, string la, string lo, string gps_enable,
            out string email, out int Otype, out string cafeName, out int coin, out int todayCoin, out int accCoin, out string welcomeMsgYn, out int welcomeMinute, out int welcomeAddCoin, out string cardKey, out string message)
        {
            // Stay supplies the inputs, including check_certkey, which check-in does not send; the
            // twelve outputs are appended before Result runs the call.
            var proc = Stay("Usp_Web_Set_Check_Update", u_idx, beacon_uuid, Major, Minor, check_ip, check_certkey, la, lo, gps_enable)
                .Out("p_email").Out("p_Otype").Out("p_cafeName").Out("p_coin").Out("p_todayCoin").Out("p_accCoin")
                .Out("p_welcomeMsgYn").Out("p_welcomeMinute").Out("p_welcomeAddCoin").Out("p_cardKey").Out("p_message").Out("p_result");
            int result = proc.Result();
            email = proc.Str("p_email");
            Otype = proc.Int("p_Otype");
            cafeName = proc.Str("p_cafeName");
            coin = proc.Int("p_coin");
            todayCoin = proc.Int("p_todayCoin");
            accCoin = proc.Int("p_accCoin");
            // welcomeMsgYn is read as text with Str, so a null output gives an empty string rather
            // than a flag value.
            welcomeMsgYn = proc.Str("p_welcomeMsgYn");
            welcomeMinute = proc.Int("p_welcomeMinute");
            welcomeAddCoin = proc.Int("p_welcomeAddCoin");
            cardKey = proc.Str("p_cardKey");
            message = proc.Str("p_message");
            return result;
        }

        // 체크 아웃
        public int Usp_Web_Set_Check_Out(int u_idx, string beacon_uuid, string Major, string Minor, string check_ip, string check_certkey, string la, string lo, string gps_enable,
            out string message, out int coin, out string Otype, out int todayCoin, out int accCoin, out int useMinute, out string cafeName, out int addCoin, out string cardKey)
        {
            var proc = Stay("Usp_Web_Set_Check_Out", u_idx, beacon_uuid, Major, Minor, check_ip, check_certkey, la, lo, gps_enable)
                .Out("p_message").Out("p_coin").Out("p_Otype").Out("p_todayCoin").Out("p_accCoin").Out("p_useMinute")
                .Out("p_cafeName").Out("p_addCoin").Out("p_cardKey").Out("p_result");
            int result = proc.Result();
            message = proc.Str("p_message");
            coin = proc.Int("p_coin");
            // Unlike the stay update, Otype is read here as text with Str, so a null output
            // becomes an empty string, not 0.
            Otype = proc.Str("p_Otype");
            todayCoin = proc.Int("p_todayCoin");
            accCoin = proc.Int("p_accCoin");
            useMinute = proc.Int("p_useMinute");
            cafeName = proc.Str("p_cafeName");
            addCoin = proc.Int("p_addCoin");
            cardKey = proc.Str("p_cardKey");
            return result;
        }

        // 앱 설정 변경
        public int Usp_Web_Set_User_Config_Update(int u_idx, string isNotice, string isPush, string isAutoExchangeCoin, string isAutoCheckin)
        {
            // The four settings are passed through as strings without any check, and the
            // procedure's code is returned directly.
            return new DbProcedure("Usp_Web_Set_User_Config_Update")
                .In("p_u_idx", u_idx).In("p_isNotice", isNotice).In("p_isPush", isPush).In("p_isAutoExchangeCoin", isAutoExchangeCoin).In("p_isAutoCheckin", isAutoCheckin)
                .Out("p_result").Result();
        }

        // 체류 업데이트, 체크아웃 공통 파라미터
        private DbProcedure Stay(string name, int u_idx, string beacon_uuid, string Major, string Minor, string check_ip, string check_certkey, string la, string lo, string gps_enable)
        {
            // Builds the procedure but does not run it; the caller must add p_result and any other
            // outputs and then call Result, or nothing executes.
            return new DbProcedure(name)
                .In("p_u_idx", u_idx).In("p_beacon_uuid", beacon_uuid).In("p_major", Major).In("p_minor", Minor)
                .In("p_check_ip", check_ip).In("p_check_certkey", check_certkey).In("p_la", la).In("p_lo", lo).In("p_gps_enable", gps_enable);
        }
    }
}
