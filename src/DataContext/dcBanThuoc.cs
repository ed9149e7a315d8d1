using Dapper;
using Npgsql;
using System;
using System.Collections.Generic;

namespace medicine.DataContext
{
    /// <summary>
    /// Holds one shared connection for Execute and hands out fresh connections for Connect and
    /// query; all members are static, so every instance writes the same connection.
    /// </summary>
    public class dcBanThuoc
    {
        public static string connectString;
        static NpgsqlConnection _ConnectDB;
        public static NpgsqlConnection connectDB
        {
            get { return _ConnectDB; }
            set { _ConnectDB = value; }
        }

        public dcBanThuoc(string connectString)
        {
            // Replaces the shared static connection for every caller, so the last constructed
            // instance decides where Execute runs.
            connectDB = new NpgsqlConnection(connectString);
        }

        /// <summary>
        /// Kết nối CSDL theo các thông tin đã cấu hình 
        /// </summary>
        /// <returns> Trả về kết nối mà không connection người khác nhìn thấy thông tin </returns>
        public static NpgsqlConnection Connect()
        {
            // Each call builds a new connection from the static connectString, so callers must set
            // it first and must open and dispose what they get.
            return new NpgsqlConnection(connectString);
        }

        /// <summary>
        /// Thực hiện truy vấn lấy dữ liệu
        /// </summary>
        /// <typeparam name="T"> biểu kiểu dữ liệu trả về sẽ đc ánh xạ từ class T </typeparam>
        /// <param name="sqlquerry"> Câu truy vấn </param>
        /// <param name="dataReturn"> Dữ liệu được trả về sẽ chứa ở biến này </param>
        /// <param name="data"> Biến đầu vào cho query </param>
        /// <returns></returns>
        public static bool query<T>(string sqlquerry, out IEnumerable<T> dataReturn, object data = null)
        {
            try
            {
                if (data == null)
                {
                    // Reads the settings from Application.Current.Properties, not connectString,
                    // so it needs a running WPF application with Host, Port, Database, UserId and
                    // Password stored.
                    NpgsqlConnection conn = new NpgsqlConnection(string.Format("Host={0};Port={1};Database={2};User Id={3};Password={4};Pooling=false", System.Windows.Application.Current.Properties["Host"],
                        System.Windows.Application.Current.Properties["Port"],
                        System.Windows.Application.Current.Properties["Database"],
                        System.Windows.Application.Current.Properties["UserId"],
                        System.Windows.Application.Current.Properties["Password"]));
                    using (conn)
                    {
                        // Dapper buffers rows by default, so the results stay usable after the
                        // using block closes the connection.
                        dataReturn = conn.Query<T>(sqlquerry);
                    }
                }
                else
                {
                    NpgsqlConnection conn = new NpgsqlConnection(string.Format("Host={0};Port={1};Database={2};User Id={3};Password={4};Pooling=false", System.Windows.Application.Current.Properties["Host"],
                        System.Windows.Application.Current.Properties["Port"],
                        System.Windows.Application.Current.Properties["Database"],
                        System.Windows.Application.Current.Properties["UserId"],
                        System.Windows.Application.Current.Properties["Password"]));
                    using (conn)
                    {
                        dataReturn = conn.Query<T>(sqlquerry, data);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // Rethrowing keeps the original stack trace, so failures surface as exceptions and
                // false is never returned.
                throw;
            }
        }

        /// <summary>
        /// Thực hiện kịch bản tạo có trả về giá trị hoặc không
        /// </summary>
        /// <param name="sql"> Kịch bản </param>
        /// <param name="data"> Dữ liệu đầu vào cho dịch bảncho script </param>
        /// <returns></returns>
        public static bool Execute(string sql, object data = null)
        {
            try
            {
                // Uses the shared connection, so a dcBanThuoc must have been constructed
                // beforehand.
                if (data == null)
                    connectDB.Execute(sql);
                else
                    connectDB.Execute(sql, data);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
