/*
 * Holds one detail line of a debt confirmation: the header it belongs to, the bill and bill line
 * it refers to, and the debt still owed on that line. Setters raise PropertyChanged with the
 * property name so bound views refresh.
 */
using System;
using System.ComponentModel;

namespace medicine.DataContext
{
    public class tb_debtconfirmationinfo : INotifyPropertyChanged
    {

        private Guid _debtconfirmationinfoid;

        public Guid debtconfirmationinfoid
        {
            get { return _debtconfirmationinfoid; }
            set
            {
                _debtconfirmationinfoid = value;
                OnPropertyChanged("debtconfirmationinfoid");
            }
        }
        private Guid _debtconfirmationid;

        public Guid debtconfirmationid
        {
            get { return _debtconfirmationid; }
            set
            {
                _debtconfirmationid = value;
                OnPropertyChanged("debtconfirmationid");
            }
        }
        private Guid _billid;

        public Guid billid
        {
            get { return _billid; }
            set
            {
                _billid = value;
                OnPropertyChanged("billid");
            }
        }
        private Guid _billdetalid;

        public Guid billdetalid
        {
            get { return _billdetalid; }
            set
            {
                _billdetalid = value;
                OnPropertyChanged("billdetalid");
            }
        }
        private decimal _debtvalue;

        /// <summary>
        /// Holds the amount computed by insert in tb_debtconfirmation: carried or purchase value
        /// less returned quantity times price and less payments.
        /// </summary>
        public decimal debtvalue
        {
            get { return _debtvalue; }
            set
            {
                _debtvalue = value;
                OnPropertyChanged("debtvalue");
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
    }
}
