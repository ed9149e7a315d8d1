/*
 * Maps a sell-type row with an integer id, a name and a config string, raising PropertyChanged
 * from each setter for data binding. getitemselltype reads all rows ordered by ascending id
 * through dcCore.query and returns what that call writes to its out parameter.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace medicine.DataContext
{
    public class tb_itemselltype : INotifyPropertyChanged
    {

        private int _itemselltypeid;

        public int itemselltypeid
        {
            get { return _itemselltypeid; }
            set
            {
                _itemselltypeid = value;
                OnPropertyChanged("itemselltypeid");
            }
        }
        private string _itemselltypename;

        public string itemselltypename
        {
            get { return _itemselltypename; }
            set
            {
                _itemselltypename = value;
                OnPropertyChanged("itemselltypename");
            }
        }
        private string _itemselltypeconfig;

        /// <summary>
        /// Kept as raw text; nothing in this class parses or checks it.
        /// </summary>
        public string itemselltypeconfig
        {
            get { return _itemselltypeconfig; }
            set
            {
                _itemselltypeconfig = value;
                OnPropertyChanged("itemselltypeconfig");
            }
        }

        #region "Thuộc tính"
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        /// <summary>
        /// No filtering is applied, so the result holds every sell type in the table, smallest id
        /// first.
        /// </summary>
        public static IEnumerable<tb_itemselltype> getitemselltype()
        {
            string sql = "SELECT * FROM tb_itemselltype ORDER BY itemselltypeid ASC;";
            dcCore.query<tb_itemselltype>(sql, out IEnumerable<tb_itemselltype> _item);
            return _item;
        }
    }
}
