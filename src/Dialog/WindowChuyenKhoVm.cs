/*
 * Backs the stock transfer dialog. Picking a source warehouse loads its stock rows and offers the
 * other warehouses as destinations, the search text narrows the visible rows, and the execute
 * command sends rows with slChuyen above zero to tb_bill.insertChuyenKho. Most row lists are
 * deferred LINQ queries over storedetals, so they reflect the rows' current values whenever they
 * are re-enumerated. The constructor creates the window and selects the first warehouse, which
 * triggers the first load; init then shows the window modally.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace medicine.Dialog
{
    public class WindowChuyenKhoVm:ModelBase
    {
        private Window WD;
        public WindowChuyenKhoVm()
        {
            WD = new WindowChuyenKho();
            WD.DataContext = this;
            // Assigning warehouse below runs its setter, which loads the stock rows and fills the
            // destination list. With no warehouses nothing loads, and storedetals stays null.
            warehouses=tb_warehouse.getwarehouse();
            if(warehouses.Any())
            {
                warehouse = warehouses.First();
            }


        }

        private System.Collections.ObjectModel.ObservableCollection<tb_storedetal> _storedetals;
        public System.Collections.ObjectModel.ObservableCollection<tb_storedetal> storedetals
        {
            get { return _storedetals; }
            set { SetProperty(ref _storedetals, value); }
        }
        private IEnumerable<tb_storedetal> _storedetalShows;
        public IEnumerable<tb_storedetal> storedetalShows
        {
            get { return _storedetalShows; }
            set { SetProperty(ref _storedetalShows, value); }
        }
        private IEnumerable<tb_storedetal> _storedetalNhaps;
        public IEnumerable<tb_storedetal> storedetalNhaps
        {
            get { return _storedetalNhaps; }
            set { SetProperty(ref _storedetalNhaps, value); }
        }
        private IEnumerable<tb_warehouse> _warehouses;
        public IEnumerable<tb_warehouse> warehouses
        {
            get { return _warehouses; }
            set { SetProperty(ref _warehouses, value); }
        }
        private tb_warehouse _warehouse;

        public tb_warehouse warehouse
        {
            get { return _warehouse; }
            set 
            { 
                SetProperty(ref _warehouse, value);
                if(value!=null)
                {
                    storedetals = new System.Collections.ObjectModel.ObservableCollection<tb_storedetal>(tb_storedetal.getStores(value.warehouseid));
                    // Both lists are deferred queries: storedetalNhaps keeps only the rows whose
                    // slChuyen is positive at the moment it is enumerated.
                    storedetalShows = storedetals.Where(x => x.sd_itemremainingquantity != 0);
                    storedetalNhaps = storedetals.Where(x => x.slChuyen > 0);
                    // Excluding the source means any destination picked from this list differs
                    // from the source. With a single warehouse the list is empty and
                    // warehousechuyen keeps its previous value, which is null on the first load,
                    // so the execute command stays disabled.
                    warehousechuyens =  warehouses.Where(x=>x.warehouseid!=value.warehouseid);
                    if (warehousechuyens.Any())
                    {
                        warehousechuyen = warehousechuyens.First();
                    }
                }
            }
        }
        private IEnumerable<tb_warehouse> _warehousechuyens;
        public IEnumerable<tb_warehouse> warehousechuyens
        {
            get { return _warehousechuyens; }
            set { SetProperty(ref _warehousechuyens, value); }
        }
        private tb_warehouse _warehousechuyen;
        public tb_warehouse warehousechuyen
        {
            get { return _warehousechuyen; }
            set { SetProperty(ref _warehousechuyen, value); }
        }
        private string _findItem;
        public string findItem
        {
            get { return _findItem; }
            set
            {
                SetProperty(ref _findItem, value);
                // Blank text shows every loaded row, including rows with zero remaining quantity
                // that the warehouse setter hides. Otherwise rows are matched by
                // tb_storedetal.filter.
                if (string.IsNullOrWhiteSpace(value))
                {
                    storedetalShows = storedetals;
                }
                else
                {
                    storedetalShows = storedetals?.Where(x => x.filter(value));
                }
            }
        }
        public ICommand CommandRefresh
        {
            get
            {
                return new RelayCommand(obj =>
                {
                    // Each call builds a new query object, so the property value changes and bound
                    // views re-enumerate, picking up slChuyen values edited since the last load.
                    storedetalNhaps = storedetals.Where(x => x.slChuyen > 0);
                },
                    arg => (storedetals != null));
            }
        }
        public ICommand CommandExecute
        {
            get
            {
                return new RelayCommand(obj => {
                    // On success the window closes. On failure the error message is shown and the
                    // dialog stays open with its data intact.
                    if (tb_bill.insertChuyenKho(storedetalNhaps, warehouse.warehouseid, warehousechuyen.warehouseid))
                    {
                        MessageBox.Show("Chuyển kho thành công");
                        WD.Close();
                    }
                    else
                    {
                        MessageBox.Show("Lỗi");
                    }
                },
                    arg => (storedetalNhaps != null && storedetalNhaps.Any() && warehousechuyen != null));
            }
        }

        public void init()
        {
            WD.ShowDialog();
        }

        
    }
}
