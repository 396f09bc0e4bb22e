using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenriVel
{
    /// <summary>
    /// 数据库操作(SQL Server)
    /// </summary>
    public class DBOperation : IDisposable
    {
        private SqlConnection conn;

        public DBOperation()
        {
            conn = new SqlConnection(new MyConfig().connStr);
            conn.Open();
        }

        /// <summary>
        /// 第一行记录:列名->文本;无记录时为{}
        /// </summary>
        public string GetMultiColumnRecord(string sql)
        {
            JObject record = new JObject();
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        record[reader.GetName(i)] = reader.IsDBNull(i) ? "" : Convert.ToString(reader.GetValue(i));
                    }
                }
            }
            return record.ToString(Formatting.None);
        }

        /// <summary>
        /// 一个事务内执行全部语句;出错时回滚,返回-1和数据库的信息
        /// </summary>
        public string ExecuteSqlWithTran(List<string> listSql)
        {
            SqlTransaction tran = conn.BeginTransaction();
            try
            {
                foreach (string sql in listSql)
                {
                    using (SqlCommand cmd = new SqlCommand(sql, conn, tran))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                tran.Commit();
                return Result("0", "");
            }
            catch (Exception ex)
            {
                tran.Rollback();
                string message = ex is SqlException sqlEx ? sqlEx.Errors[0].Message : ex.Message;
                Global.log4.Error("[数据库]事务回滚:" + message);
                return Result("-1", message);
            }
        }

        private static string Result(string code, string message)
        {
            return new JObject { { "code", code }, { "message", message } }.ToString(Formatting.None);
        }

        public void Dispose()
        {
            conn.Close();
        }
    }
}
