/*
 * Holds the state for a bill screen: lists of suppliers, representatives and items, each paired
 * with a currently selected entry, plus a typed quantity, a quantity ceiling, the bill and its
 * detail lines. Every setter hands the new value to ModelBase's SetProperty, so all writes share
 * that one path. The class has no methods of its own; filling the lists and moving selections into
 * the bill happen outside it.
 */
using medicine.DataContext;
using medicine.MVVM.Model;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace medicine.MVVM.View
{
    public class UCAdminTraHoadonVM : ModelBase
    {
        private IEnumerable<tb_supplier> _suppliers;
        public IEnumerable<tb_supplier> suppliers
        {
            get { return _suppliers; }
            set { SetProperty(ref _suppliers, value); }
        }

        private tb_supplier _supplier;
        public tb_supplier supplier
        {
            get { return _supplier; }
            set { SetProperty(ref _supplier, value); }
        }

        private IEnumerable<tb_represent> _represents;
        public IEnumerable<tb_represent> represents
        {
            get { return _represents; }
            set { SetProperty(ref _represents, value); }
        }

        private tb_represent _represent;
        public tb_represent represent
        {
            get { return _represent; }
            set { SetProperty(ref _represent, value); }
        }

        private IEnumerable<tb_item> _items;
        public IEnumerable<tb_item> items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        private tb_item _item;
        public tb_item item
        {
            get { return _item; }
            set { SetProperty(ref _item, value); }
        }

        /// <summary>
        /// The quantity is kept as raw text; nothing in this class parses it or checks it against
        /// maxQuantity.
        /// </summary>
        private string _itemquantityString;
        public string itemquantityString
        {
            get { return _itemquantityString; }
            set { SetProperty(ref _itemquantityString, value); }
        }

        private double _maxQuantity;
        public double maxQuantity
        {
            get { return _maxQuantity; }
            set { SetProperty(ref _maxQuantity, value); }
        }

        private tb_bill _bill;
        public tb_bill bill
        {
            get { return _bill; }
            set { SetProperty(ref _bill, value); }
        }

        /// <summary>
        /// Unlike the IEnumerable lists, adding or removing lines in this collection raises change
        /// events without reassigning the property.
        /// </summary>
        private ObservableCollection<tb_billdetal> _billdetals;
        public ObservableCollection<tb_billdetal> billdetals
        {
            get { return _billdetals; }
            set { SetProperty(ref _billdetals, value); }
        }

        private tb_billdetal _billdetal;
        public tb_billdetal billdetal
        {
            get { return _billdetal; }
            set { SetProperty(ref _billdetal, value); }
        }

    }
}
