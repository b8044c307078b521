/*
 * Wraps one stored-procedure command: chained In, Out and InOut calls add parameters, and Run,
 * Table, Paged or Result execute it. Output values remain on the command's parameters after
 * execution, so Int and Str give real values only after one of the run methods has been called.
 */
using System;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace Velveria.Framework.DataValue
{
    /// <summary>
    /// MariaDB 프로시저 실행 (연결 문자열: Web.config DBConnection)
    /// </summary>
    public class DbProcedure
    {
        private readonly MySqlCommand command;

        public DbProcedure(string name)
        {
            command = new MySqlCommand(name) { CommandType = CommandType.StoredProcedure };
        }

        public DbProcedure In(string name, object value)
        {
            // Null is sent as DBNull, which is SQL NULL.
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return this;
        }

        public DbProcedure Out(string name)
        {
            command.Parameters.Add(new MySqlParameter(name, null) { Direction = ParameterDirection.Output });
            return this;
        }

        public DbProcedure InOut(string name, object value)
        {
            command.Parameters.Add(new MySqlParameter(name, value ?? DBNull.Value) { Direction = ParameterDirection.InputOutput });
            return this;
        }

        public DataSet Run()
        {
            // Each run uses its own connection from the DBConnection string, and that connection
            // is disposed when the call ends.
            using (var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString))
            {
                command.Connection = connection;
                var ds = new DataSet();
                new MySqlDataAdapter(command).Fill(ds);
                return ds;
            }
        }

        public DataTable Table()
        {
            DataSet ds = Run();
            // No result set gives an empty DataTable instead of null.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        // 페이지 조회: p_page 를 넘기고 p_totalpage 를 받는다
        public DataTable Paged(int page, out int totalpage)
        {
            // Runs at once, so any other outputs must already be declared; page 3 sends p_page =
            // 3.
            DataTable dt = In("p_page", page).Out("p_totalpage").Table();
            totalpage = Int("p_totalpage");
            return dt;
        }

        public int Result()
        {
            Run();
            return Int("p_result");
        }

        public int Int(string name)
        {
            object value = command.Parameters[name].Value;
            // Null or DBNull gives 0, so a real 0 cannot be told apart from a missing value; a
            // long 7 converts to 7.
            return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
        }

        public string Str(string name)
        {
            object value = command.Parameters[name].Value;
            return value == null || value is DBNull ? "" : Convert.ToString(value);
        }
    }
}
