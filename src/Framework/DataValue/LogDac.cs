/*
 * Writes one log row through a stored procedure and reads the log rows for a URL. The insert runs
 * with Run and drops the returned DataSet, so it gives no result code; Run has no catch, so a
 * failing call reaches the caller as an exception.
 */
using System.Data;

namespace Velveria.Framework.DataValue.Log
{
    public class LogDac
    {
        // 로그 등록
        public void Usp_Web_Log_insert(int error_code, string result, string message, string site, string kind, string path, string form, string query, string ip)
        {
            new DbProcedure("Usp_Web_Log_insert")
                .In("p_error_code", error_code).In("p_result", result).In("p_message", message).In("p_site", site).In("p_kind", kind)
                .In("p_path", path).In("p_form", form).In("p_query", query).In("p_ip", ip)
                .Run();
        }

        // 로그 조회
        public DataTable Usp_Web_Get_Log_list(string url)
        {
            return new DbProcedure("Usp_Web_Get_Log_list").In("p_url", url).Table();
        }
    }
}
