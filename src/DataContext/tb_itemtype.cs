/*
 * Maps an item type row with an integer id, code, name and a report type id, each setter raising
 * PropertyChanged for data binding. The class has no insert or update; getitemtype is its only
 * database call.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace medicine.DataContext
{
    public class tb_itemtype : INotifyPropertyChanged
    {

        private int _itemtypeid;

        public int itemtypeid
        {
            get { return _itemtypeid; }
            set
            {
                _itemtypeid = value;
                OnPropertyChanged("itemtypeid");
            }
        }
        private string _itemtypecode;

        public string itemtypecode
        {
            get { return _itemtypecode; }
            set
            {
                _itemtypecode = value;
                OnPropertyChanged("itemtypecode");
            }
        }
        private string _itemtypename;

        public string itemtypename
        {
            get { return _itemtypename; }
            set
            {
                _itemtypename = value;
                OnPropertyChanged("itemtypename");
            }
        }
        private int _reporttypeid;

        /// <summary>
        /// An integer link to a report type; this class only stores it and notifies on change.
        /// </summary>
        public int reporttypeid
        {
            get { return _reporttypeid; }
            set
            {
                _reporttypeid = value;
                OnPropertyChanged("reporttypeid");
            }
        }

        #region "Thuộc tính"
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers the null-conditional invoke makes raising the event do nothing.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        /// <summary>
        /// Returns every item type with no filter, reading through dcCore.query, which fills the
        /// out variable that is returned as it is.
        /// </summary>
        public static IEnumerable<tb_itemtype> getitemtype()
        {
            string sql = @"SELECT * FROM tb_itemtype ORDER BY tb_itemtype ASC;";
            dcCore.query<tb_itemtype>(sql, out IEnumerable<tb_itemtype> _item);
            return _item;
        }
    }
}
