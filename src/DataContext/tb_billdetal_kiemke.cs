/*
 * Represents one line of a stock count. It holds the expected stock saved when the count was
 * created, the quantity the user counted, and item and storage columns joined in for display.
 * selectbilldetal loads the lines of one count. The user edits soluong_thuctetext, whose setter
 * parses it into soluong_thucte, and updateSoluong writes that number back one line at a time.
 * Every setter raises PropertyChanged after storing, even for an unchanged value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace medicine.DataContext
{
    public class tb_billdetal_kiemke : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private Guid _billdetal_kiemkeid;

        public Guid billdetal_kiemkeid
        {
            get { return _billdetal_kiemkeid; }
            set
            {
                _billdetal_kiemkeid = value;
                OnPropertyChanged(nameof(billdetal_kiemkeid));
            }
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

        private Guid _storedetalid;

        public Guid storedetalid
        {
            get { return _storedetalid; }
            set
            {
                _storedetalid = value;
                OnPropertyChanged(nameof(storedetalid));
            }
        }

        private Guid _itemid;

        public Guid itemid
        {
            get { return _itemid; }
            set
            {
                _itemid = value;
                OnPropertyChanged(nameof(itemid));
            }
        }

        /// <summary>
        /// Filled when the count header is inserted; updateSoluong never changes it.
        /// </summary>
        private double _soluong_tonkho;

        public double soluong_tonkho
        {
            get { return _soluong_tonkho; }
            set
            {
                _soluong_tonkho = value;
                OnPropertyChanged(nameof(soluong_tonkho));
            }
        }

        /// <summary>
        /// Only updateSoluong writes this back. soluong_hongvo and soluong_chenhlech are read by
        /// selectbilldetal but saved by no method in this class.
        /// </summary>
        private double _soluong_thucte;

        public double soluong_thucte
        {
            get { return _soluong_thucte; }
            set
            {
                _soluong_thucte = value;
                OnPropertyChanged(nameof(soluong_thucte));
            }
        }

        private double _soluong_hongvo;

        public double soluong_hongvo
        {
            get { return _soluong_hongvo; }
            set
            {
                _soluong_hongvo = value;
                OnPropertyChanged(nameof(soluong_hongvo));
            }
        }

        private double _soluong_chenhlech;

        public double soluong_chenhlech
        {
            get { return _soluong_chenhlech; }
            set
            {
                _soluong_chenhlech = value;
                OnPropertyChanged(nameof(soluong_chenhlech));
            }
        }

        private string _itemcode;

        public string itemcode
        {
            get { return _itemcode; }
            set
            {
                _itemcode = value;
                OnPropertyChanged(nameof(itemcode));
            }
        }

        private string _itemname;

        public string itemname
        {
            get { return _itemname; }
            set
            {
                _itemname = value;
                OnPropertyChanged(nameof(itemname));
            }
        }

        private string _itemunit;

        public string itemunit
        {
            get { return _itemunit; }
            set
            {
                _itemunit = value;
                OnPropertyChanged(nameof(itemunit));
            }
        }

        private string _sd_itemregistrationnumber;

        public string sd_itemregistrationnumber
        {
            get { return _sd_itemregistrationnumber; }
            set
            {
                _sd_itemregistrationnumber = value;
                OnPropertyChanged(nameof(sd_itemregistrationnumber));
            }
        }

        private DateTime _sd_itemexpiry;

        public DateTime sd_itemexpiry
        {
            get { return _sd_itemexpiry; }
            set
            {
                _sd_itemexpiry = value;
                OnPropertyChanged(nameof(sd_itemexpiry));
            }
        }

        /// <summary>
        /// Text-box value for soluong_thucte. Parsing runs only from this text to the number, so
        /// setting soluong_thucte directly leaves this text unchanged.
        /// </summary>
        private string _soluong_thuctetext;

        public string soluong_thuctetext
        {
            get { return _soluong_thuctetext; }
            set
            {
                _soluong_thuctetext = value;
                OnPropertyChanged(nameof(soluong_thuctetext));
                // Blank or whitespace-only input counts as zero.
                if (string.IsNullOrWhiteSpace(value))
                {
                    soluong_thucte = 0;
                }
                else
                {
                    // double.TryParse without a culture argument uses the current culture, so the
                    // decimal separator follows the machine settings.
                    if (double.TryParse(value, out double dv))
                    {
                        // A negative value such as "-2" re-enters this setter with an empty
                        // string. That call takes the blank branch and sets soluong_thucte to 0.
                        if (dv >= 0) soluong_thucte = dv;
                        else soluong_thuctetext = "";
                    }
                    else
                    {
                        // Unparsable text such as "abc" is cleared the same way, so the text ends
                        // empty and the number at 0.
                        soluong_thuctetext = "";
                    }
                }
            }
        }

        /// <summary>
        /// Loads the lines of one count by its bill_kiemkeid, which Dapper takes from the kk
        /// object. The inner joins to tb_item and tb_storedetal drop any line whose item or storage
        /// row is missing.
        /// </summary>
        public static IEnumerable<tb_billdetal_kiemke> selectbilldetal(tb_bill_kiemke kk)
        {
            var sql = @"select storedetalid,itemid,billdetal_kiemkeid, bill_kiemkeid,soluong_tonkho, soluong_thucte, soluong_hongvo,soluong_chenhlech, itemcode, itemname, itemunit, sd_itemregistrationnumber, sd_itemexpiry   from tb_billdetal_kiemke join tb_item using (itemid) join tb_storedetal using (storedetalid) where bill_kiemkeid = @bill_kiemkeid;";
            dcCore.query<tb_billdetal_kiemke>(sql, out IEnumerable<tb_billdetal_kiemke> res, kk);
            return res;
        }

        /// <summary>
        /// Saves only soluong_thucte for the line matched by billdetal_kiemkeid, so each edited
        /// line has to be saved with its own call.
        /// </summary>
        public static void updateSoluong(tb_billdetal_kiemke kk)
        {
            string sql = "update tb_billdetal_kiemke set soluong_thucte = @soluong_thucte where billdetal_kiemkeid = @billdetal_kiemkeid;";
            dcCore.Execute(sql, kk);
        }
    }
}
