/*
 * Prepares a contract annex from an existing contract. The constructor formats the source
 * contract's code and dates for display and builds a new type 2 contract that copies the supplier
 * details, the decision and the expiry date, with contract_masterid pointing at the source. The
 * user's effective date and decision date strings are parsed into that new contract. The command
 * then saves it through tb_contract.insertContractAppendix and closes the window passed in.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.Resources;
using System;
using System.Windows;
using System.Windows.Input;

namespace medicine.Dialog
{
    public class WindowContractAppendixVM:ModelBase
    {
        /// <summary>
        /// Display values taken from the source contract and set in the constructor, with dates
        /// formatted as dd/MM/yyyy.
        /// </summary>
        public string hopdongso { get; set; }
        public string kyngay { get; set; }
        public string hieuluctu { get; set; }
        public string hieulucden { get; set; }

        private string _contracteffectivedatestring;

        public string contracteffectivedatestring
        {
            get { return _contracteffectivedatestring; }
            set 
            { 
                SetProperty(ref _contracteffectivedatestring, value);
                // An unparsable date becomes DateTime.MinValue, which the command's guard reads as
                // not entered.
                if (Date.tryConvertDatetime(value, out DateTime result))
                {
                    contract.contracteffectivedate = result;
                }
                else
                {
                    contract.contracteffectivedate = DateTime.MinValue;
                }
            }
        }
        private string _ct_decisiondatestring;

        public string ct_decisiondatestring
        {
            get { return _ct_decisiondatestring; }
            set
            {
                SetProperty(ref _ct_decisiondatestring, value);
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
        private Window WD { get; set; }
        private tb_contract _contract;

        public tb_contract contract
        {
            get { return _contract; }
            set { SetProperty(ref _contract, value); }
        }
        public ICommand commandContractAppendix
        {
            get
            {
                return new RelayCommand(obj => {
                    tb_contract.insertContractAppendix(contract);
                   
                    WD.Close();
                },
                    arg =>{
                        // The expiry date is copied from the source contract, so the annex must
                        // take effect strictly before it. An effective date equal to the expiry
                        // date disables saving.
                        if (contract.contracteffectivedate >= contract.contractexpirydate)
                            return false;
                        // This check is needed separately because MinValue is earlier than any
                        // real expiry date and would pass the first check.
                        if (contract.contracteffectivedate == DateTime.MinValue)
                            return false;
                        if (contract.ct_decisiondate == DateTime.MinValue)
                        return false;
                        return true;
                    });
            }
        }
        /// <summary>
        /// The window should be the one bound to this view model, since the command closes it after
        /// saving.
        /// </summary>
        public WindowContractAppendixVM( Window _wd,tb_contract _contract)
        {
            WD = _wd;
            hopdongso = _contract.contractcode;
            kyngay= _contract.ct_decisiondate.ToString("dd/MM/yyyy");
            hieuluctu = _contract.contracteffectivedate.ToString("dd/MM/yyyy");
            hieulucden= _contract.contractexpirydate.ToString("dd/MM/yyyy");
            // Effective and decision dates are not copied, so the new contract gets them only
            // through the two string properties.
            contract = new tb_contract()
            {
                contractexpirydate = _contract.contractexpirydate,
                ct_suppliername = _contract.ct_suppliername,
                supplierid = _contract.supplierid,
                ct_suppliercode = _contract.ct_suppliercode,
                ct_suppliertaxcode = _contract.ct_suppliertaxcode,
                ct_supplierbankname = _contract.ct_supplierbankname,
                ct_supplieraddress = _contract.ct_supplieraddress,
                ct_supplierphonenumber = _contract.ct_supplierphonenumber,
                ct_representative = _contract.ct_representative,
                ct_resentativeposition=_contract.ct_resentativeposition,
                ct_authority=_contract.ct_authority,
                ct_supplierbankaccount=_contract.ct_supplierbankaccount,
                ct_decision=_contract.ct_decision,
                contract_masterid = _contract.contractid,
                contracttypeid = 2
            };
        }

    }
}
