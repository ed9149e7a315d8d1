/*
 * Edits a contract or contract annex. The view model loads catalogue items, the contract's
 * existing rows and the suppliers, then narrows the selectable items and sets the four annex flags
 * according to contracttypeid. Selecting an item fills the current draft row, and for some types
 * it copies price and quantity from the matching existing row. The quantity text is parsed into
 * that row, and adding the draft to contractdatas recomputes the contract totals. Date strings and
 * the chosen supplier are written straight into the contract. The save command stores the contract
 * with its rows and then closes the window.
 */
using medicine.DataContext;
using medicine.MVVM.Model;
using medicine.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowContract.xaml
    /// </summary>
    public partial class WindowContract : Window
    {
        public WindowContract()
        {
            InitializeComponent();
        }
    }
    public class WindowContractVM : ModelBase
    {
        private Window WD;
        private tb_contract _contract;
        /// <summary>
        /// Rows already stored for this contract. They are used to filter the selectable items, to
        /// link new rows through ctd_masterid and, for type 5, to cap added quantities.
        /// </summary>
        private IEnumerable<tb_contractdata> oldContractData;
        public bool themphuluc { get; set; }
        public bool phulucthemhanghoa { get; set; }
        public bool phulucthaydoigia { get; set; }
        public bool phulucthaydoisoluong { get; set; }

        public tb_contract contract
        {
            get { return _contract; }
            set { SetProperty(ref _contract, value); }
        }
        private System.Collections.ObjectModel.ObservableCollection<tb_contractdata> _contractdatas;
        public System.Collections.ObjectModel.ObservableCollection<tb_contractdata> contractdatas
        {
            get { return _contractdatas; }
            set { SetProperty(ref _contractdatas, value); }
        }
        private tb_contractdata _contractdata;

        public tb_contractdata contractdata
        {
            get { return _contractdata; }
            set { SetProperty(ref _contractdata, value); }
        }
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
            set { 
                SetProperty(ref _supplier, value);
                // Copies the supplier's identity, bank, representative and contact details onto
                // the contract, so the contract carries its own copy of these fields. Clearing the
                // selection leaves the previously copied values in place.
                if(value!=null)
                {
                    contract.supplierid = value.supplierid;
                    contract.ct_suppliercode = value.suppliercode;
                    contract.ct_suppliername = value.suppliername;
                    contract.ct_supplieraddress = value.supplieraddress;
                    contract.ct_suppliertaxcode=value.suppliertaxcode;
                    contract.ct_supplierbankaccount = value.supplierbankaccount;
                    contract.ct_supplierbankname = value.supplierbankname;
                    contract.ct_authority = value.powerofattorney;
                    contract.ct_representative = value.representative;
                    contract.ct_resentativeposition = value.resentativeposition;
                    contract.ct_supplierphonenumber = value.supplierphonenumber;
                }
            }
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
            set {
                SetProperty(ref _item, value);
               
                // This block writes into the current draft contractdata, so that row must exist.
                // loadnewdata clears item before replacing the draft, and a null item skips this
                // block.
                if(value != null)
                {

                    contractdata.itemid = value.itemid;
                    contractdata.ctd_itemunit = value.itemunit;
                   
                    contractdata.ctd_itemname = value.itemname;
                    contractdata.ctd_typeid = contract.contracttypeid;
                    // Looks up an existing contract row for the same item. When one is found,
                    // ctd_masterid points the draft at that row's contractdataid.
                    tb_contractdata old = oldContractData.FirstOrDefault(x => x.itemid == contractdata.itemid);
                    if (old != null)
                    {
                        contractdata.ctd_masterid = old.contractdataid;
                        // Type 5 keeps the old price and carries over the imported quantity worked
                        // out in the constructor, which the itemquantity setter then uses for its
                        // cap.
                        if (contract.contracttypeid == 5)
                        {

                            contractdata.ctd_itemprice = old.ctd_itemprice;
                            contractdata.ctd_itemquantityimported = old.ctd_itemquantityimported;
                        }
                        // Type 4 records the old price and sets the quantity to what is still
                        // open. For example, 100 ordered minus 40 imported gives 60.
                        if (contract.contracttypeid == 4)
                        {
                            contractdata.ctd_itemoldprice = old.ctd_itemprice;
                            contractdata.ctd_itemquantityimported = old.ctd_itemquantityimported;
                            contractdata.ctd_itemquantity = old.ctd_itemquantity-old.ctd_itemquantityimported;
                        }
                    }
                    else
                    {
                        
                        contractdata.ctd_masterid =Guid.Empty;
                    }
                }
            }
        }
        private string _effectivedate;

        public string effectivedate
        {
            get { return _effectivedate; }
            set 
            { 
                SetProperty(ref _effectivedate, value);
                // An unparsable or empty date becomes DateTime.MinValue, which the save command's
                // guard treats as missing, so save stays disabled.
                if(Date.tryConvertDatetime(value,out DateTime result))
                {
                    contract.contracteffectivedate = result;
                }
                else
                {
                    contract.contracteffectivedate = DateTime.MinValue;
                }
            }
        }
        private string _expirydate;

        public string expirydate
        {
            get { return _expirydate; }
            set
            {
                SetProperty(ref _expirydate, value);
                if (Date.tryConvertDatetime(value, out DateTime result))
                {
                    contract.contractexpirydate = result;
                }
                else
                {
                    contract.contractexpirydate = DateTime.MinValue;
                }
            }
        }
        private string _decisiondate;

        public string decisiondate
        {
            get { return _decisiondate; }
            set
            {
                SetProperty(ref _decisiondate, value);
                if (Date.tryConvertDatetime(value, out DateTime result))
                {
                    contract.ct_decisiondate = result;
                }
                else
                {
                    contract.ct_decisiondate = DateTime.MinValue;
                }
            }
        }
        private string _itemquantity;
        public string itemquantity
        {
            get { return _itemquantity; }
            set 
            {
                SetProperty(ref _itemquantity, value);
                // Blank text or a missing draft row leaves ctd_itemquantity unchanged. Resetting
                // the text to empty further down re-enters this setter and stops here.
                if(!string.IsNullOrWhiteSpace(value)&&contractdata!=null)
                {
                    if(double.TryParse(value,out double result))
                    {
                        if(contract.contracttypeid == 5)
                        {
                            tb_contractdata find = oldContractData.FirstOrDefault(x => x.itemid == contractdata.itemid);
                            if (find != null)
                            {
                                // The new quantity plus what was already imported may not exceed
                                // 30% of the original quantity. With 100 ordered and 0 imported
                                // the limit is 30, so 25 passes and 31 is rejected. A row already
                                // marked fully imported (100 of 100) rejects any non-negative
                                // amount.
                                if (result + find.ctd_itemquantityimported > (find.ctd_itemquantity * 0.3))
                                {
                                    MessageBox.Show("Vượt quá số lượng 30%");
                                    itemquantity = "";
                                    contractdata.ctd_itemquantity = 0;
                                    
                                }
                                else
                                {
                                    contractdata.ctd_itemquantity = result;
                                }
                            }
                            else
                            {
                                // For type 5, a quantity is accepted only for an item that already
                                // has a contract row.
                                MessageBox.Show("Không tìm thấy hàng hóa đã nhập");
                                itemquantity = "";
                                contractdata.ctd_itemquantity = 0;
                                
                            }
                        }
                        else
                        {
                            contractdata.ctd_itemquantity = result;
                        }
                    }
                    else
                    {
                        itemquantity = "";
                        contractdata.ctd_itemquantity = 0;
                    }
                }
            }
        }

        public WindowContractVM(tb_contract _contract)
        {
            contract = _contract;
            // items is narrowed below with deferred Where queries over oldContractData, so the
            // filter is re-applied each time the list is enumerated.
            items = tb_item.getItems(1);
            oldContractData = tb_contract.getContractdatas(contract.contractid);
            switch (contract.contracttypeid)
            {
                case 1:
                    themphuluc = true;
                    phulucthemhanghoa = true;
                    phulucthaydoigia = true;
                    phulucthaydoisoluong = true;
                    break;
                case 3:
                    // Type 3 offers only items not yet in the contract, and types 4 and 5 offer
                    // only items already in it. Type 1 and other types keep the full list, and
                    // other types leave all four flags false.
                    items = items.Where(y => !oldContractData.Select(x => x.itemid).Contains(y.itemid));
                    themphuluc = false;
                    phulucthemhanghoa = true;
                    phulucthaydoigia = true;
                    phulucthaydoisoluong = true;
                    break;
                case 4:
                    items = items.Where(y => oldContractData.Select(x => x.itemid).Contains(y.itemid));
                    themphuluc = false;
                    phulucthemhanghoa = true;
                    phulucthaydoigia = true;
                    phulucthaydoisoluong = false;
                    break;
                case 5:
                    items = items.Where(y => oldContractData.Select(x => x.itemid).Contains(y.itemid));
                    var newContractdatas = tb_contract.getContractdatathemsoluongs(contract.contractid);
                    int countnewContractdatas = newContractdatas.Count();
                    themphuluc = false;
                    phulucthemhanghoa = true;
                    phulucthaydoigia = false;
                    phulucthaydoisoluong = true;
                    // Marks each existing row as fully imported when some row from
                    // getContractdatathemsoluongs has a ctd_masterid equal to its contractdataid,
                    // and as zero otherwise. The loop index reaching the count means no match was
                    // found.
                    foreach(var cd in oldContractData)
                    {
                        int i = 0;
                        for(i = 0; i < countnewContractdatas; i++)
                        {
                            if(newContractdatas.ElementAt(i).ctd_masterid==cd.contractdataid)
                            {
                                cd.ctd_itemquantityimported = cd.ctd_itemquantity;
                                break;
                            }
                        }
                        if (i == countnewContractdatas)
                            cd.ctd_itemquantityimported = 0;
                    }
                    break;
                default:
                    break;
            }
            contractdatas = new System.Collections.ObjectModel.ObservableCollection<tb_contractdata>();
            // Subscribed before any row is added, so every Add recomputes the contract totals.
            contractdatas.CollectionChanged += Contractdatas_CollectionChanged;
            suppliers = tb_supplier.getall();
            // Runs before any draft exists: item and itemquantity are reset while contractdata is
            // still null, which both setters tolerate, and only then is the first draft row
            // created.
            loadnewdata();
            WD=new WindowContract();
            WD.Loaded += WD_Loaded;
        }

        /// <summary>
        /// Runs once. It binds the window to this view model, then selects the contract's current
        /// supplier, whose setter copies that supplier's details back onto the contract, and
        /// finally unsubscribes.
        /// </summary>
        private void WD_Loaded(object sender, RoutedEventArgs e)
        {
            WD.DataContext = this;
            supplier=suppliers.FirstOrDefault(x=>x.supplierid==contract.supplierid);
            WD.Loaded -= WD_Loaded;
        }

        public void ShowDialog()
        {
            WD.ShowDialog();
        }

        /// <summary>
        /// Totals are recomputed from scratch only on collection changes. Editing a row already in
        /// the list does not update them until the next add.
        /// </summary>
        private void Contractdatas_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            contract.contractsubtotal = contractdatas.Sum(x => x.ctd_itemsubamount);
            contract.contractvatamount = contractdatas.Sum(x => x.ctd_itemvatmount);
            contract.contracttotalamount = contractdatas.Sum(x => x.ctd_itemtotalamount);

        }

        /// <summary>
        /// Gives the next row a new instance, so the row just added to contractdatas is not changed
        /// by later edits.
        /// </summary>
        private void loadnewdata()
        {
            item = null;
            itemquantity = "";
            contractdata = new DataContext.tb_contractdata();

        }

        public System.Windows.Input.ICommand CommanderAddContractdata
        {
            get
            {
                return new MVVM.RelayCommand(obj =>
                {
                    // Adds the draft instance itself. The command is enabled as soon as an item is
                    // selected, so the quantity may still be zero.
                    contractdatas.Add(contractdata);
                    loadnewdata();
                },
                    arg => (item!=null));
            }
        }
        public System.Windows.Input.ICommand CommanderAddContract
        {
            get
            {
                return new MVVM.RelayCommand(obj =>
                {
                    tb_contract.insertContract(contract, contractdatas);
                    WD.Close();
                },
                    arg => {
                        if (contract == null)
                            return false;
                        // Saving requires all three dates to have parsed, a supplier to be chosen,
                        // and both the contract code and the decision text to be filled in.
                        if ( contract.contractexpirydate == DateTime.MinValue ||  contract.contracteffectivedate == DateTime.MinValue || contract.ct_decisiondate == DateTime.MinValue)
                            return false;
                        if ( contract.supplierid == Guid.Empty)
                            return false;
                        if ( string.IsNullOrWhiteSpace(contract.contractcode)||string.IsNullOrWhiteSpace(contract.ct_decision))
                            return false;
                        return true;
                    });
            }
        }
    }
}
