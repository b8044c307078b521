/*
 * Handles member data through stored procedures: lookups by index or phone, SMS auth codes,
 * sign-up, login, temporary device users and their conversion, password and profile changes, hold,
 * leave and zip-code lists. Sign-up and the temporary-user join share the eleven profile inputs
 * through Profile, which appends them to a procedure that has not run yet. The auth insert returns
 * auth_idx, which the check, completion and temporary-password calls take as input.
 */
using System.Data;

namespace Velveria.Framework.DataValue.User
{
    public class UserDac
    {
        // 회원 조회 (u_idx)
        public DataTable Usp_Web_Get_Userinfo_By_idx(int u_idx)
        {
            // Callers get an empty DataTable, not null, when the procedure returns no result set.
            return new DbProcedure("Usp_Web_Get_Userinfo_By_idx").In("p_u_idx", u_idx).Table();
        }

        // 회원 조회 (전화번호)
        public DataTable Usp_Web_Get_Userinfo_By_phone(string phone)
        {
            return new DbProcedure("Usp_Web_Get_Userinfo_By_phone").In("p_phone", phone).Table();
        }

        // 인증번호 등록
        public int Usp_Web_Set_Auth_Insert(int auth_type, string auth_phone, string auth_num, ref int auth_idx, ref int auth_count, ref string block_endDate)
        {
            // The three ref values go in as InOut parameters, so the caller's current auth_idx,
            // auth_count and block_endDate are sent and then overwritten with what the procedure
            // returns.
            var proc = new DbProcedure("Usp_Web_Set_Auth_Insert")
                .In("p_auth_type", auth_type).In("p_auth_phone", auth_phone).In("p_auth_num", auth_num)
                .InOut("p_auth_idx", auth_idx).InOut("p_auth_count", auth_count).InOut("p_block_endDate", block_endDate).Out("p_result");
            int result = proc.Result();
            // After the call, a null auth_idx or auth_count becomes 0 and a null block_endDate
            // becomes an empty string, replacing whatever the caller passed in.
            auth_idx = proc.Int("p_auth_idx");
            auth_count = proc.Int("p_auth_count");
            block_endDate = proc.Str("p_block_endDate");
            return result;
        }

        // 인증번호 확인
        public int Usp_Web_Set_Auth_CheckProcess(int auth_idx, string auth_type, string auth_phone, string auth_num, out int auth_count, out string block_endDate)
        {
            // auth_type is a string here but an int in the insert; AddWithValue types each
            // parameter from its .NET value.
            var proc = new DbProcedure("Usp_Web_Set_Auth_CheckProcess")
                .In("p_auth_idx", auth_idx).In("p_auth_type", auth_type).In("p_auth_phone", auth_phone).In("p_auth_num", auth_num)
                .Out("p_auth_count").Out("p_block_endDate").Out("p_result");
            int result = proc.Result();
            auth_count = proc.Int("p_auth_count");
            block_endDate = proc.Str("p_block_endDate");
            return result;
        }

        // 인증 완료 여부
        public int Usp_Web_Get_Auth_Check(int auth_idx, string auth_phone, string auth_num)
        {
            // Returns p_result only; no attempt count or block data is read here.
            return new DbProcedure("Usp_Web_Get_Auth_Check")
                .In("p_auth_idx", auth_idx).In("p_auth_phone", auth_phone).In("p_auth_num", auth_num).Out("p_result").Result();
        }

        // 회원가입
        public int Usp_Web_Set_Userinfo_Insert(string pwd, string phone, string birth_year, string birth_month, string birth_day, string email, string sex, string addr,
            string device_id, string app_id, string os_type, out int u_idx)
        {
            // Profile adds the eleven profile inputs, and the new member's index then comes back
            // through p_u_idx_out; a null index reads as 0.
            var proc = Profile(new DbProcedure("Usp_Web_Set_Userinfo_Insert"), pwd, phone, birth_year, birth_month, birth_day, email, sex, addr, device_id, app_id, os_type)
                .Out("p_u_idx_out").Out("p_result");
            int result = proc.Result();
            u_idx = proc.Int("p_u_idx_out");
            return result;
        }

        // 로그인
        public int Usp_Web_Set_Userinfo_Login(string pwd, string phone, string new_phone, string device_id, string app_id, string os_type, out int ResultData)
        {
            // Both phone and new_phone are sent; the index returned through p_u_idx_out is handed
            // back as ResultData, or 0 when it is null.
            var proc = new DbProcedure("Usp_Web_Set_Userinfo_Login")
                .In("p_pwd", pwd).In("p_phone", phone).In("p_new_phone", new_phone).In("p_device_id", device_id).In("p_app_id", app_id).In("p_os_type", os_type)
                .Out("p_u_idx_out").Out("p_result");
            int result = proc.Result();
            ResultData = proc.Int("p_u_idx_out");
            return result;
        }

        // 임시회원 등록 (기기별)
        public DataTable Usp_Web_Set_Userinfo_Tempuser_Insert(string device_id, string app_id, string os_type, out int u_idx, out int Otype)
        {
            // Uses Table instead of Result, so no p_result is declared; the rows, the index and
            // Otype all come from this one execution, and Otype reads as 0 when null.
            var proc = new DbProcedure("Usp_Web_Set_Userinfo_Tempuser_Insert")
                .In("p_device_id", device_id).In("p_app_id", app_id).In("p_os_type", os_type).Out("p_u_idx_out").Out("p_Otype");
            DataTable dt = proc.Table();
            u_idx = proc.Int("p_u_idx_out");
            Otype = proc.Int("p_Otype");
            return dt;
        }

        // 임시회원 -> 회원가입
        public int Usp_Web_Set_Userinfo_Tempuser_Join(int u_idx, string pwd, string phone, string birth_year, string birth_month, string birth_day, string email, string sex, string addr,
            string device_id, string app_id, string os_type)
        {
            // p_u_idx is added first so that the temporary user's index travels with the eleven
            // Profile inputs; only p_result comes back.
            return Profile(new DbProcedure("Usp_Web_Set_Userinfo_Tempuser_Join").In("p_u_idx", u_idx), pwd, phone, birth_year, birth_month, birth_day, email, sex, addr, device_id, app_id, os_type)
                .Out("p_result").Result();
        }

        // 임시회원 -> 기존 회원으로 이전
        public int Usp_Web_Set_Userinfo_Tempuser_Transfer(int u_idx, string pwd, string phone, string new_phone, string device_id, string app_id, string os_type, out int u_idx_out)
        {
            // Sends the temporary index with login-style inputs and returns the index from
            // p_u_idx_out separately from the input u_idx.
            var proc = new DbProcedure("Usp_Web_Set_Userinfo_Tempuser_Transfer")
                .In("p_u_idx", u_idx).In("p_pwd", pwd).In("p_phone", phone).In("p_new_phone", new_phone).In("p_device_id", device_id).In("p_app_id", app_id).In("p_os_type", os_type)
                .Out("p_u_idx_out").Out("p_result");
            int result = proc.Result();
            u_idx_out = proc.Int("p_u_idx_out");
            return result;
        }

        // 푸시 app_id 변경
        public int Usp_Web_Set_Appid_update(int u_idx, string app_id)
        {
            return new DbProcedure("Usp_Web_Set_Appid_update").In("p_u_idx", u_idx).In("p_app_id", app_id).Out("p_result").Result();
        }

        // 회원 휴면(hold)
        public int Usp_Web_Set_Userinfo_Hold(string phone)
        {
            // The hold is keyed on phone alone, not on u_idx.
            return new DbProcedure("Usp_Web_Set_Userinfo_Hold").In("p_phone", phone).Out("p_result").Result();
        }

        // 임시 비밀번호 발급
        public int Usp_Web_Set_Userinfo_TempPassword_update(int auth_idx, string auth_phone, string auth_num, out string tempPassword)
        {
            // The temporary password comes back as text through p_tempPassword; a null output
            // gives an empty string.
            var proc = new DbProcedure("Usp_Web_Set_Userinfo_TempPassword_update")
                .In("p_auth_idx", auth_idx).In("p_auth_phone", auth_phone).In("p_auth_num", auth_num).Out("p_tempPassword").Out("p_result");
            int result = proc.Result();
            tempPassword = proc.Str("p_tempPassword");
            return result;
        }

        // 비밀번호 변경
        public int Usp_Web_Set_Userinfo_Password_update(int u_idx, string pwd, string newPwd)
        {
            // The current and new passwords are passed as given with no check here; the outcome is
            // the p_result code.
            return new DbProcedure("Usp_Web_Set_Userinfo_Password_update").In("p_u_idx", u_idx).In("p_pwd", pwd).In("p_newPwd", newPwd).Out("p_result").Result();
        }

        // 회원 정보 변경
        public int Usp_Web_Set_Userinfo_update(int u_idx, string sex, string birth_Year, string birth_Month, string birth_Day, string addr)
        {
            return new DbProcedure("Usp_Web_Set_Userinfo_update")
                .In("p_u_idx", u_idx).In("p_sex", sex).In("p_birth_Year", birth_Year).In("p_birth_Month", birth_Month).In("p_birth_Day", birth_Day).In("p_addr", addr)
                .Out("p_result").Result();
        }

        // 회원 탈퇴
        public int Usp_Web_Set_User_Leave(int u_idx, string pwd, out string deleteDate)
        {
            // deleteDate is read as text after Result; an empty string means the procedure
            // returned NULL.
            var proc = new DbProcedure("Usp_Web_Set_User_Leave").In("p_u_idx", u_idx).In("p_pwd", pwd).Out("p_deleteDate").Out("p_result");
            int result = proc.Result();
            deleteDate = proc.Str("p_deleteDate");
            return result;
        }

        // 우편번호 리스트
        public DataTable usp_Web_Get_ZipCode_List()
        {
            // The three zip-code reads return the first result set, or an empty table.
            return new DbProcedure("usp_Web_Get_ZipCode_List").Table();
        }

        // 시/도 리스트
        public DataTable usp_Web_Get_ZipCode_Si_List()
        {
            return new DbProcedure("usp_Web_Get_ZipCode_Si_List").Table();
        }

        // 구/군 리스트
        public DataTable usp_Web_Get_ZipCode_GU_List(string si)
        {
            // si narrows the district list; a null si is sent as SQL NULL.
            return new DbProcedure("usp_Web_Get_ZipCode_GU_List").In("p_si", si).Table();
        }

        /// <summary>
        /// Appends the shared profile inputs to a procedure the caller created, without running it,
        /// so callers still add outputs and call Result.
        /// </summary>
        private DbProcedure Profile(DbProcedure proc, string pwd, string phone, string birth_year, string birth_month, string birth_day, string email, string sex, string addr,
            string device_id, string app_id, string os_type)
        {
            return proc.In("p_pwd", pwd).In("p_phone", phone).In("p_birth_year", birth_year).In("p_birth_month", birth_month).In("p_birth_day", birth_day)
                .In("p_email", email).In("p_sex", sex).In("p_addr", addr).In("p_device_id", device_id).In("p_app_id", app_id).In("p_os_type", os_type);
        }
    }
}
