// Stand-in for the maker's COSystemLib framework: the data access that MessageLib calls, run on
// SQLite by COSystemLib.Ado.SqliteSource in place of SQL Server.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using COSystemLib.Ado;

namespace COSystemLib
{
    public static class DataSource
    {
        /// <returns>Code above 0 on success, even with no row; on failure a negative Code and the error as Summary</returns>
        public static ReturnCode Query(string Sql, ParameterList Param, DataTable Dt)
        {
            return Run(Param, Source =>
            {
                Source.Fill(Sql, Dt);
                return 1;
            });
        }

        /// <returns>Code: the count of rows changed; on failure a negative Code and the error as Summary</returns>
        public static ReturnCode Execute(string Sql, ParameterList Param)
        {
            return Run(Param, Source => Source.Execute(Sql));
        }

        private static ReturnCode Run(ParameterList Param, Func<SqliteSource, int> Work)
        {
            try
            {
                using (SqliteSource Source = new SqliteSource(Param))
                    return new ReturnCode { Code = Work(Source), Summary = string.Empty };
            }
            catch (Exception Ex)
            {
                return new ReturnCode { Code = -1, Summary = Ex.Message };
            }
        }
    }

    public class ParameterList
    {
        internal readonly List<SqlParameter> Items = new List<SqlParameter>();

        public void addParameter(string Name, SqlDbType Type, int Size, object Value)
        {
            Items.Add(new SqlParameter(Name, Type, Size) { Value = Value ?? DBNull.Value });
        }
    }

    public class ReturnCode
    {
        public int Code { get; set; }
        public string Summary { get; set; }
    }
}
