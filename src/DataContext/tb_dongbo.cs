using Dapper;
using Npgsql;
using System;
using System.Linq;
using System.Windows;

namespace medicine.DataContext
{
    public class tb_dongbo
    {
        public int dongboiid { get; set; }
        public DateTime dongbodate { get; set; }

        /// <summary>
        /// số lượng
        /// </summary>
        public int soluong { get; set; }

        /// <summary>
        /// 1: đang đồng bộ, 2: đã hoàn thành
        /// </summary>
        public int trangthai { get; set; }

        /// <summary>
        /// Thêm lần đồng bộ
        /// </summary>
        /// <returns></returns>
        public static tb_dongbo themlanDongBo()
        {
            // A run starts with soluong 0 and trangthai 1. RETURNING * hands back the generated
            // dongboiid that hoanthanhdongbo matches on.
            string sql = @"INSERT INTO tb_dongbo(soluong,trangthai) VALUES(@soluong,1) RETURNING *;";
            using (NpgsqlConnection connection = dcCore.Connect())
            {
                return connection.QueryFirst<tb_dongbo>(sql, new { soluong = 0 });
            }
        }

        /// <summary>
        /// Kiểm tra xem có đang đồng bộ
        /// </summary>
        /// <returns></returns>
        public static bool ktradongbo()
        {
            string sql = @"SELECT * FROM tb_dongbo WHERE trangthai = 1;";
            using (NpgsqlConnection connection = dcCore.Connect())
            {
                // Returns true when no run has trangthai 1, meaning a new run may start.
                return !connection.Query<tb_dongbo>(sql).Any();
            }
        }

        /// <summary>
        /// Hoàn thành đồng bộ
        /// </summary>
        /// <param name="_dongbo"></param>
        public static void hoanthanhdongbo(tb_dongbo _dongbo)
        {
            // soluong is taken from the passed object, so set the final count on it before
            // calling.
            string sql = @"UPDATE tb_dongbo SET trangthai = 2, soluong = @soluong WHERE dongboiid = @dongboiid;";
            using (NpgsqlConnection connection = dcCore.Connect())
            {
                connection.Execute(sql, _dongbo);
            }
        }

    }
}
