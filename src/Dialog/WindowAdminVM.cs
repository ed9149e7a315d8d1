/*
 * Builds the admin window's menu and tracks which page it shows. The constructor creates one
 * ButtonMain per page, each with its own UserControl made up front and a command that puts that
 * control into ControlValue; the order of the Add calls is the menu order. Six pages are always
 * added, an E-Invoice page follows for account type 1, and two more pages come last for
 * application type 1.
 */
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.MVVM.View;
using medicine.Resources;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace medicine.Dialog
{
    /// <summary>
    /// Constructed by WindowAdmin with the window itself once that window has loaded.
    /// </summary>
    public class WindowAdminVM : ModelBase
    {
        private Window window;

        public WindowAdminVM(Window _wd)
        {
            window = _wd;
            // The collection exists before any button is added, so the CollectionChanged handler
            // is attached first and sees every addition.
            ButtonMains = new System.Collections.ObjectModel.ObservableCollection<ButtonMain>();

            ButtonMains.CollectionChanged += ButtonMains_CollectionChanged;

            // Page controls are built here in the constructor, so their constructors run when this
            // view model is created, and each control keeps its state while the user switches
            // between pages.
            ButtonMain thongke = new ButtonMain
            {
                Icon = new PathGeometry(),
                NameBtn = "Báo cáo",
                PopupValue = "Báo cáo",
                ControlValue = new UCAdminReport()
            };
            // FindResource throws if the key is not in the application's resources; AddGeometry
            // copies the found geometry into the button's own PathGeometry as figures.
            thongke.Icon.AddGeometry(Application.Current.FindResource("square-poll") as PathGeometry);
            // Each command captures its own ButtonMain local, so a click shows that button's
            // control; it can always execute.
            thongke.CommandClick = new RelayCommand(
                obj =>
                {
                    ControlValue = thongke.ControlValue;
                },
            arg => true);
            ButtonMains.Add(thongke);

            // This page receives the admin window itself, unlike the other pages.
            ButtonMain upLoadData = new ButtonMain
            {
                Icon = new PathGeometry(),
                NameBtn = "Kho",
                PopupValue = "Kho",
                ControlValue = new UCAdminNhap(_wd)
            };

            // The icon comes from inline path markup parsed by Geometry.Parse instead of an
            // application resource.
            upLoadData.Icon.AddGeometry(Geometry.Parse("M128,341.333c-23.573,0-42.453,19.093-42.453,42.667s18.88,42.667,42.453,42.667c23.573,0,42.667-19.093,42.667-42.667     S151.573,341.333,128,341.333z M151.467,234.667H310.4c16,0,29.973-8.853,37.333-21.973L424,74.24c1.707-2.987,2.667-6.507,2.667-10.24     c0-11.84-9.6-21.333-21.333-21.333H89.92L69.653,0H0v42.667h42.667L119.36,204.48l-28.8,52.267     c-3.307,6.187-5.227,13.12-5.227,20.587C85.333,300.907,104.427,320,128,320h256v-42.667H137.067     c-2.987,0-5.333-2.347-5.333-5.333c0-0.96,0.213-1.813,0.64-2.56L151.467,234.667z M341.333,341.333c-23.573,0-42.453,19.093-42.453,42.667s18.88,42.667,42.453,42.667     C364.907,426.667,384,407.573,384,384S364.907,341.333,341.333,341.333z"));

            upLoadData.CommandClick = new RelayCommand(
                obj =>
                {
                    ControlValue = upLoadData.ControlValue;
                },
            arg => true);
            ButtonMains.Add(upLoadData);

            ButtonMain adminData = new ButtonMain
            {
                Icon = new PathGeometry(),
                NameBtn = "Danh mục",
                PopupValue = "Danh mục",
                ControlValue = new UCAdminSystem()
            };
            adminData.Icon.AddGeometry(Application.Current.FindResource("clipboard-list") as PathGeometry);
            adminData.CommandClick = new RelayCommand(
                obj =>
                {
                    ControlValue = adminData.ControlValue;
                },
            arg => true);
            ButtonMains.Add(adminData);
            ButtonMain HDN = new ButtonMain
            {
                Icon = new PathGeometry(),
                NameBtn = "Hóa đơn nhập",
                PopupValue = "Hóa đơn nhập",
                ControlValue = new UCAdminHDNhap()
            };

            HDN.Icon.AddGeometry(Application.Current.FindResource("file-invoice-dollar") as PathGeometry);
            HDN.CommandClick = new RelayCommand(
                obj =>
                {
                    ControlValue = HDN.ControlValue;
                },
            arg => true);
            ButtonMains.Add(HDN);
            ButtonMain hopdong = new ButtonMain
            {
                Icon = new PathGeometry(),
                NameBtn = "Hợp đồng",
                PopupValue = "Hợp đồng",
                ControlValue = new UCAdminContract()
            };

            hopdong.Icon.AddGeometry(Application.Current.FindResource("handshake") as PathGeometry);
            hopdong.CommandClick = new RelayCommand(
                obj =>
                {
                    ControlValue = hopdong.ControlValue;
                },
            arg => true);
            ButtonMains.Add(hopdong);
            ButtonMain tender = new ButtonMain
            {
                Icon = new PathGeometry(),
                NameBtn = "Thầu",
                PopupValue = "Thầu",
                ControlValue = new UCAdminTender()
            };

            tender.Icon.AddGeometry(Application.Current.FindResource("gavel") as PathGeometry);
            tender.CommandClick = new RelayCommand(
                obj =>
                {
                    ControlValue = tender.ControlValue;
                },
            arg => true);
            ButtonMains.Add(tender);

            // Only account type 1 gets the E-Invoice page, appended after the six pages above; its
            // icon reuses the same path markup as the Kho button.
            if (Account.accounttype == 1)
            {
                ButtonMain einvoice = new ButtonMain
                {
                    Icon = new PathGeometry(),
                    NameBtn = "E-Invoice",
                    PopupValue = "E-Invoice",
                    ControlValue = new UCE_Invoice()
                };
                einvoice.Icon.AddGeometry(Geometry.Parse("M128,341.333c-23.573,0-42.453,19.093-42.453,42.667s18.88,42.667,42.453,42.667c23.573,0,42.667-19.093,42.667-42.667     S151.573,341.333,128,341.333z M151.467,234.667H310.4c16,0,29.973-8.853,37.333-21.973L424,74.24c1.707-2.987,2.667-6.507,2.667-10.24     c0-11.84-9.6-21.333-21.333-21.333H89.92L69.653,0H0v42.667h42.667L119.36,204.48l-28.8,52.267     c-3.307,6.187-5.227,13.12-5.227,20.587C85.333,300.907,104.427,320,128,320h256v-42.667H137.067     c-2.987,0-5.333-2.347-5.333-5.333c0-0.96,0.213-1.813,0.64-2.56L151.467,234.667z M341.333,341.333c-23.573,0-42.453,19.093-42.453,42.667s18.88,42.667,42.453,42.667     C364.907,426.667,384,407.573,384,384S364.907,341.333,341.333,341.333z"));
                einvoice.CommandClick = new RelayCommand(
                    obj =>
                    {
                        ControlValue = einvoice.ControlValue;
                    },
                arg => true);
                ButtonMains.Add(einvoice);
            }

            // Application type 1 adds the two data pages last, both using the filter icon
            // resource.
            if (Account.applicationType == 1)
            {
                ButtonMain itemDongbo = new ButtonMain
                {
                    Icon = new PathGeometry(),
                    NameBtn = "Đồng bộ",
                    PopupValue = "Đồng bộ",
                    ControlValue = new UCDongBo()
                };
                itemDongbo.Icon.AddGeometry(Application.Current.FindResource("filter") as PathGeometry);

                itemDongbo.CommandClick = new RelayCommand(
                obj =>
                {
                    ControlValue = itemDongbo.ControlValue;
                },
            arg => true);
                ButtonMains.Add(itemDongbo);

                ButtonMain itemChuyenDL = new ButtonMain
                {
                    Icon = new PathGeometry(),
                    NameBtn = "Chuyển đữ liệu",
                    PopupValue = "Chuyển dữ liệu",
                    ControlValue = new UCMoveDB()
                };
                itemChuyenDL.Icon.AddGeometry(Application.Current.FindResource("filter") as PathGeometry);

                itemChuyenDL.CommandClick = new RelayCommand(
                obj =>
                {
                    ControlValue = itemChuyenDL.ControlValue;
                },
            arg => true);
                ButtonMains.Add(itemChuyenDL);
            }
        }

        private void ButtonMains_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        private System.Collections.ObjectModel.ObservableCollection<ButtonMain> _ButtonMains;

        public System.Collections.ObjectModel.ObservableCollection<ButtonMain> ButtonMains
        {
            get
            {
                return _ButtonMains;
            }
            set
            {
                SetProperty(ref _ButtonMains, value, "ButtonMains");
            }
        }

        private UserControl _ControlValue;

        /// <summary>
        /// Stays null until a menu button is clicked, since the constructor never sets it;
        /// afterwards it holds the control of the last clicked button.
        /// </summary>
        public UserControl ControlValue
        {
            get
            {
                return _ControlValue;
            }
            set
            {
                SetProperty(ref _ControlValue, value, "ControlValue");
            }
        }

        private bool _Toggle;

        public bool Toggle
        {
            get
            {
                return _Toggle;
            }
            set
            {
                SetProperty(ref _Toggle, value, "Toggle");
            }
        }

        private string _Info;

        public string Info
        {
            get
            {
                return _Info;
            }
            set
            {
                SetProperty(ref _Info, value, "Info");
            }
        }
    }
}
