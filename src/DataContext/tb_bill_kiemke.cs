using Dapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace medicine.DataContext
{
    /// <summary>
    /// Header of a stock count. Its lines live in tb_billdetal_kiemke.
    /// </summary>
    public class tb_bill_kiemke : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private Guid _bill_kiemkeid;

        public Guid bill_kiemkeid
        {
            get { return _bill_kiemkeid; }
            set
            {
                _bill_kiemkeid = value;
                OnPropertyChanged(nameof(bill_kiemkeid));
            }
        }

        private int _dm_billstatusid;

        public int dm_billstatusid
        {
            get { return _dm_billstatusid; }
            set
            {
                _dm_billstatusid = value;
                OnPropertyChanged(nameof(dm_billstatusid));
            }
        }

        private Guid _userid;

        public Guid userid
        {
            get { return _userid; }
            set
            {
                _userid = value;
                OnPropertyChanged(nameof(userid));
            }
        }

        private DateTime _bill_kiemkedate;

        public DateTime bill_kiemkedate
        {
            get { return _bill_kiemkedate; }
            set
            {
                _bill_kiemkedate = value;
                OnPropertyChanged(nameof(bill_kiemkedate));
            }
        }

        private DateTime _bill_kiemkeusedate;

        public DateTime bill_kiemkeusedate
        {
            get { return _bill_kiemkeusedate; }
            set
            {
                _bill_kiemkeusedate = value;
                OnPropertyChanged(nameof(bill_kiemkeusedate));
            }
        }

        private Guid _warehouseid;

        public Guid warehouseid
        {
            get { return _warehouseid; }
            set
            {
                _warehouseid = value;
                OnPropertyChanged(nameof(warehouseid));
            }
        }

        private string _ketquakiemke;

        public string ketquakiemke
        {
            get { return _ketquakiemke; }
            set
            {
                _ketquakiemke = value;
                OnPropertyChanged(nameof(ketquakiemke));
            }
        }

        private string _ykiendexuat;

        public string ykiendexuat
        {
            get { return _ykiendexuat; }
            set
            {
                _ykiendexuat = value;
                OnPropertyChanged(nameof(ykiendexuat));
            }
        }

        private Guid _finish_userid;

        public Guid finish_userid
        {
            get { return _finish_userid; }
            set
            {
                _finish_userid = value;
                OnPropertyChanged(nameof(finish_userid));
            }
        }

        private string _username;

        public string username
        {
            get { return _username; }
            set
            {
                _username = value;
                OnPropertyChanged(nameof(username));
            }
        }

        private string _usercode;

        public string usercode
        {
            get { return _usercode; }
            set
            {
                _usercode = value;
                OnPropertyChanged(nameof(usercode));
            }
        }

        public static tb_bill_kiemke insertKiemke(tb_bill_kiemke _bill)
        {
            // One statement inserts the header and its detail lines. Expected stock per
            // (storedetalid, itemid) starts from the counted quantity of the latest count with
            // status 3 dated before @bill_kiemkeusedate. To that it adds net bill quantities dated
            // after that count and before the new date: types 2, 3 and 8 add, and types 1, 4 and 7
            // subtract. Without such a count, every earlier bill is summed from zero. The full
            // join keeps items found on only one side, and COALESCE treats the missing side as 0.
            // Example: counted 10, bills adding 5 and removing 3 give 12.
            var sql = @"with inskiemkle as (INSERT INTO tb_bill_kiemke(dm_billstatusid, userid, bill_kiemkeusedate)  VALUES(@dm_billstatusid, @userid, @bill_kiemkeusedate) returning bill_kiemkeid) INSERT INTO tb_billdetal_kiemke(bill_kiemkeid, storedetalid, itemid, soluong_tonkho) select bill_kiemkeid, storedetalid, itemid, soluong_tonkho from (with kiemke as ( select storedetalid, itemid, soluong_thucte, bill_kiemkeusedate from tb_billdetal_kiemke join
(select * from tb_bill_kiemke where bill_kiemkeusedate < @bill_kiemkeusedate and dm_billstatusid = 3 order by bill_kiemkeusedate desc limit 1) k using (bill_kiemkeid)), tong as (select billdetalstoredetalid storedetalid, billdetalitemid
itemid, sum(case when billtypeid in (2,3,8) then billdetalitemquantity else 0 - billdetalitemquantity end) billdetalitemquantity from tb_bill join tb_billdetal using (billid) where billtypeid in (1,2,3,4,7,8) and
billdate < @bill_kiemkeusedate and case when exists(select 1  from  kiemke limit 1) then billdate > (select bill_kiemkeusedate from kiemke limit 1) else true end group by billdetalstoredetalid, billdetalitemid)
select storedetalid,itemid, sum(COALESCE(soluong_thucte,0) + COALESCE(billdetalitemquantity,0)) soluong_tonkho from kiemke full join tong using
(storedetalid, itemid) group by itemid, storedetalid order by itemid) sd join inskiemkle on true returning bill_kiemkeid;";

            // RETURNING gives one row per detail line, all carrying the same id. With no detail
            // lines nothing comes back and a blank object with an empty Guid is returned, though
            // PostgreSQL still runs the header insert.
            dcCore.query(sql, out IEnumerable<tb_bill_kiemke> kmkes, _bill);
            if (kmkes.Any())
            {
                return kmkes.First();
            }
            return new tb_bill_kiemke();
        }

        public static IEnumerable<tb_bill_kiemke> selectkiemke(int _warehouseid, int offset = 0, int limit = 0)
        {
            // Returns the counts of every warehouse (counts are saved without one), newest first,
            // with user columns joined, skipping offset rows; a limit of 0 means no limit. Counts
            // whose userid has no tb_user row are left out.
            String sql = @"select * from tb_bill_kiemke join tb_user using (userid) order by bill_kiemkeusedate desc offset @offset limit NULLIF(@limit, 0);";
            dcCore.query(sql, out IEnumerable<tb_bill_kiemke> res, new { offset, limit });
            return res;
        }
    }
}
