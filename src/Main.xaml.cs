/*
 * Holds the state behind the main window's tabbed sales screen: the title line, the account code,
 * the warehouse name, whether admin controls are visible, and an observable list of tabs with the
 * selected one. The constructor reads the Database and Version entries from
 * Application.Current.Properties and the shared Resources.Account values, so those must be filled
 * before it runs. Add and remove commands change TabCollection. A collection-changed handler
 * selects the remaining tab once only one is left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using medicine.MVVM.View;
using medicine.MVVM.ViewModel;
using medicine.MVVM;
using RestSharp;
using medicine.Resources;
using medicine.DataContext;
using Npgsql;
using medicine.Dialog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;
using System.Text.Json;
using System.Collections.ObjectModel;
using medicine.MVVM.Model;


namespace medicine
{
    public class WindowVM: INotifyPropertyChanged
    {
        /// <summary>
        /// Sequence number passed to each new tab. The constructor gives the first tab 0 and sets
        /// this to 1, and every add command then uses the current value and increments it, so tabs
        /// get 1, 2, 3 and so on.
        /// </summary>
        private int stt = 0;
        private System.Windows.Visibility _IsAdmin;
        private Guid _warehouseid;

        public System.Windows.Visibility IsAdmin
        {
            get { return _IsAdmin; }
            set { _IsAdmin = value; OnPropertyChanged(); }
        }

        public Guid warehouseid
        {
            get { return _warehouseid; }
            set { _warehouseid = value; OnPropertyChanged(); }
        }

        private string _Title;
        private string _Warehousename;
        private string _Accountcode;
        public string Title {
            get { return _Title; }
            set { _Title = value;OnPropertyChanged(); }
        }
        public string Warehousename
        {
            get { return _Warehousename; }
            set { _Warehousename = value; OnPropertyChanged(); }
        }
        public string Accountcode
        {
            get { return _Accountcode; }
            set { _Accountcode = value; OnPropertyChanged(); }
        }

        private ObservableCollection<BanThuocModel> _TabCollection;

        /// <summary>
        /// Both BanThuocViewModel and TraThuocViewModel are added here, so each must be assignable
        /// to BanThuocModel.
        /// </summary>
        public ObservableCollection<BanThuocModel> TabCollection
        {
            get => _TabCollection;
            set { _TabCollection = value; OnPropertyChanged(); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private BanThuocModel _Tab;

        public BanThuocModel Tab
        {
            get => _Tab;
            set { _Tab = value; OnPropertyChanged(); }
        }
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void Init()
        {
           
        }

        public System.Windows.Input.ICommand CommandAddTab
        {
            get
            {
                // A new RelayCommand is built on every read of the property. The parameter picks
                // the tab kind: "bannhanh" adds a sales tab and "hoannhanh" adds a return tab.
                return new RelayCommand(obj =>
                {
                    var sobanhoan = obj as String;
                    if (sobanhoan == "bannhanh")
                    {
                        TabCollection.Add(new BanThuocViewModel(stt, warehouseid));
                    }
                    if (sobanhoan == "hoannhanh")
                    {
                        TabCollection.Add(new TraThuocViewModel(stt, warehouseid));
                    }
                    // Runs for any parameter. With an unknown string no tab is added, but stt
                    // still advances and Tab is set to the existing last tab.
                    stt++;
                    this.Tab = TabCollection.Last();

                }, arg => true);
            }
        }

        public System.Windows.Input.ICommand CommandRemoveTab
        {
            get
            {
                return new RelayCommand(obj =>
                {
                    var dataGrid = obj as BanThuocModel;
                    TabCollection.Remove(dataGrid);

                }, arg => (TabCollection?.Count ?? 0) > 1);
            }
        }
        public WindowVM(int _isAdmin = 0, Guid _whid = new Guid())
        {
            // Only the value 1 makes the admin controls Visible. Every other value uses Hidden,
            // which keeps their layout space.
            if (_isAdmin == 1) this.IsAdmin = System.Windows.Visibility.Visible;
            else this.IsAdmin = System.Windows.Visibility.Hidden;

            this.warehouseid = _whid;

            // Looks up the warehouse by id and stores its name in the shared static Account, which
            // the title and Warehousename below then read.
            Resources.Account.warehousename = tb_warehouse.getwarehousebyid(warehouseid).warehousename;

            TabCollection = new ObservableCollection<BanThuocModel>();
            TabCollection.Add(new BanThuocViewModel(0, warehouseid));
            this.stt = 1;
            // The handler is attached after the first tab is added, so that add does not run it,
            // and the constructor leaves Tab unset.
            TabCollection.CollectionChanged += TabCollection_CollectionChanged;

            this.Title = $"{Resources.Account.accountName}({Resources.Account.accountCode}) - {System.Windows.Application.Current.Properties["Database"].ToString()} - {System.Windows.Application.Current.Properties["Version"].ToString()} ({Resources.Account.applicationType}) - {Resources.Account.warehousename}";
            this.Accountcode = Resources.Account.accountCode;
            this.Warehousename = Resources.Account.warehousename;
        }

        private void TabCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // After any add or remove that leaves exactly one tab, that tab becomes the selected
            // Tab.
            if (TabCollection?.Count == 1)
            {
                Tab = TabCollection.First();
            }
        }
    }
}
