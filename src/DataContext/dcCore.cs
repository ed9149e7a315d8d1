/*
 * Supplies PostgreSQL connections through Npgsql and wraps Dapper calls so that failures come back
 * as false instead of exceptions. query opens a fresh connection for each attempt, while Execute
 * runs on the shared static connectDB, so a dcCore must be constructed first. Both retry up to 20
 * times. dcbanhang and dcBaoCao each hold a separate connection string for their own Connect
 * factories.
 */
using Dapper;
using Npgsql;
using System.Collections.Generic;
using System.Data;

namespace medicine.DataContext
{
    public class dcCore
    {
        /// <summary>
        /// Read by Connect and ConnectAsyn. The constructor leaves it untouched, so it must be
        /// assigned directly before either factory is used.
        /// </summary>
        public static string connectString;
        private static NpgsqlConnection _ConnectDB;

        public static NpgsqlConnection connectDB
        {
            get
            {
                return _ConnectDB;
            }
            set
            {
                _ConnectDB = value;
            }

        }

        /// <summary>
        /// Replaces the process-wide connectDB with an unopened connection for the given string,
        /// and every instance shares it.
        /// </summary>
        public dcCore(string connectString)
        {
            connectDB = new NpgsqlConnection(connectString);
        }
        public static NpgsqlConnection Connect()
        {
            return new NpgsqlConnection(connectString);
        }
        public static NpgsqlConnection ConnectAsyn()
        {
            // Appending Pooling=false gives each returned connection its own physical session
            // rather than one taken from the pool.
            return new NpgsqlConnection(connectString + ";Pooling=false");
        }
        /// <summary>
        /// Each attempt uses a new connection. Dapper buffers all rows by default, so the result is
        /// still readable after the connection is disposed. Any exception is swallowed and the
        /// attempt is repeated until 20 failures, or until connectDB reports Open, which ends the
        /// loop after that failed attempt. On giving up, dataReturn is null and the method returns
        /// false.
        /// </summary>
        public static bool query<T>(string sqlquerry, out IEnumerable<T> dataReturn, object data = null)
        {
            int stt = 0;
            do
            {
                try
                {
                    if (data == null)
                    {
                        using (NpgsqlConnection connect = Connect())
                        {
                            dataReturn = SqlMapper.Query<T>(connect, sqlquerry);
                        }
                    }
                    else
                    {
                        using (NpgsqlConnection connect = Connect())
                        {
                            dataReturn = SqlMapper.Query<T>(connect, sqlquerry, data);
                        }
                    }
                    return true;
                }
                catch
                {

                }
                stt = stt + 1;
                if (stt == 20) break;
            }
            while (connectDB.State != System.Data.ConnectionState.Open);
            dataReturn = null;
            return false;
        }
        /// <summary>
        /// Follows the same retry rule as query, but every attempt runs on the shared connectDB,
        /// which Dapper opens for the call when it is closed.
        /// </summary>
        public static bool Execute(string sql, object data = null)
        {
            int stt = 0;
            do
            {
                try
                {
                    if (data == null)
                    {
                        connectDB.Execute(sql);
                    }
                    else
                    {
                        connectDB.Execute(sql, data);
                    }
                    return true;
                }
                catch
                {

                }
                stt = stt + 1;
                if (stt == 20) break;
            }
            while (connectDB.State != System.Data.ConnectionState.Open);
            return false;
        }
    }
    /// <summary>
    /// dcbanhang and dcBaoCao each keep one static connection string, so the most recently
    /// constructed instance sets it for all callers of their Connect.
    /// </summary>
    public class dcbanhang
    {
        private static string connectString;
        public static NpgsqlConnection Connect()
        {
            return new NpgsqlConnection(connectString);
        }
        public dcbanhang(string _connectString)
        {
            connectString = _connectString;
        }
    }
    public class dcBaoCao
    {
        private static string connectString;
        public static NpgsqlConnection Connect()
        {
            return new NpgsqlConnection(connectString);
        }
        public dcBaoCao(string _connectString)
        {
            connectString = _connectString;
        }
    }
}
