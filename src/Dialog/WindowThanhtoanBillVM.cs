/*
 * Runs the modal dialog for paying off or repricing a bill's lines. The constructor picks a mode
 * from ViewBilldetalNhap, builds the window, the column layout and a card item template, then
 * reloads the bill and its lines by id and calls updateBill to set the totals. Row selection lives
 * in ischecked on each tb_billdetal, and the toggle command, the row mouse handler and the
 * check-change command all recompute payall and sotien the same way. CommandPayBill then either
 * saves edited prices and may insert a new bill, or writes the payment for the checked lines, and
 * closes the window. Callers construct the view model and then call showDiaglog.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace medicine.Dialog
{
    /// <summary>
    /// View model that owns its window: the constructor creates WD and makes itself the
    /// DataContext, and showDiaglog opens it.
    /// </summary>
    public class WindowThanhtoanBillVM : ModelBase
    {
        #region Fields
        /// <summary>
        /// Column set for the grid view. The constructor chooses it once, based on
        /// Account.applicationType and on whether the mode is payBillChietKhau.
        /// </summary>
        private ObservableCollection<ColumnDescriptor> _columns;
        /// <summary>
        /// Item template built in code by CreateCustomBillTemplate. It shows each line as a card
        /// with a checkbox, the order number, the name, the total and the remaining debt.
        /// </summary>
        private DataTemplate _dataTemplateListviewItem;
        /// <summary>
        /// Visible only when canShowAD is true, which means Account.accounttype is below 3.
        /// </summary>
        private Visibility _visiAD;
        /// <summary>
        /// Shown in priceChange mode and hidden in both payment modes. Any other mode leaves it at
        /// Visible, the enum default.
        /// </summary>
        private Visibility _visibilityEditPrice;
        /// <summary>
        /// Visible in payBill and payBillChietKhau and hidden in priceChange, so it is the reverse
        /// of visibilityEditPrice.
        /// </summary>
        private Visibility _visibilityPay;
        /// <summary>
        /// Collapsed unless Account.applicationType is 1.
        /// </summary>
        private Visibility _visiCore;

        /// <summary>
        /// Set to 100 when canShowAD holds and to 0 otherwise, so a bound width can shrink to
        /// nothing.
        /// </summary>
        private int _widthAD;
        /// <summary>
        /// Amount to pay now. It is the sum of conno over the checked lines, or over all lines when
        /// payall is set, and on payment it becomes the bill total.
        /// </summary>
        private decimal _sotien;
        private bool _payall;
        /// <summary>
        /// Bill reloaded by id in the constructor. Payment writes the user, the totals, the amount
        /// in words and billtypeid onto this instance before saving it.
        /// </summary>
        private tb_bill _bill;
        /// <summary>
        /// Lines loaded for the bill. Every total in this class is recomputed by enumerating this
        /// collection again.
        /// </summary>
        private IEnumerable<tb_billdetal> _billdetals;
        /// <summary>
        /// Currently selected line. CommandSuaGiaAD can run only while it is set.
        /// </summary>
        private tb_billdetal _billdetal;
        #endregion

        #region Properties

        public ObservableCollection<ColumnDescriptor> columns
        {
            get => _columns;
            set
            {
                SetProperty(ref _columns, value);
            }
        }
        public DataTemplate dataTemplateListviewItem
        {
            get => _dataTemplateListviewItem;
            set
            {
                SetProperty(ref _dataTemplateListviewItem, value);
            }
        }

        #region Visible
        /// <summary>
        /// Computed once from Account.accounttype, and drives both visiAD and widthAD.
        /// </summary>
        private bool canShowAD { get; set; }

        public Visibility visiAD
        {
            get => _visiAD;
            set
            {
                SetProperty(ref _visiAD, value);
            }
        }
        public Visibility visibilityEditPrice
        {
            get => _visibilityEditPrice;
            set
            {
                SetProperty(ref _visibilityEditPrice, value);
            }
        }
        public Visibility visibilityPay
        {
            get => _visibilityPay;
            set
            {
                SetProperty(ref _visibilityPay, value);
            }
        }
        public Visibility visiCore
        {
            get => _visiCore;
            set
            {
                SetProperty(ref _visiCore, value);
            }
        }
        #endregion

        public int widthAD
        {
            get => _widthAD;
            set
            {
                SetProperty(ref _widthAD, value);
            }
        }
        decimal sotiendatra;


        public decimal sotien
        {
            get => _sotien;
            set
            {
                SetProperty(ref _sotien, value);
            }
        }
        /// <summary>
        /// Setting this to true checks every line and sets sotien to the full remaining debt: conno
        /// values of 100, 50 and 0 give 150. Setting it to false only stores the flag and leaves
        /// the checks and sotien unchanged, so callers recompute sotien themselves.
        /// </summary>
        public bool payall
        {
            get => _payall;
            set
            {
                SetProperty(ref _payall, value);
                if (value)
                {
                    sotien = billdetals.Sum(x => x.conno);
                    // Marks each line as checked, so the list and a later payment see every line
                    // as selected.
                    foreach (tb_billdetal item in billdetals)
                    {
                        item.ischecked = true;
                    }
                }
            }
        }
        public tb_bill bill
        {
            get => _bill;
            set
            {
                SetProperty(ref _bill, value);
            }
        }
        public IEnumerable<tb_billdetal> billdetals
        {
            get => _billdetals;
            set
            {
                SetProperty(ref _billdetals, value);
            }
        }
        public tb_billdetal billdetal
        {
            get => _billdetal;
            set
            {
                SetProperty(ref _billdetal, value);
            }
        }
        #endregion

        #region Commands



        /// <summary>
        /// Opens the price editor for the selected line. Only a confirmed dialog sets updateB,
        /// which is what enables CommandPayBill in priceChange mode. updateBill runs either way and
        /// refreshes the totals from whatever the line now holds.
        /// </summary>
        public ICommand CommandSuaGiaAD
            => new RelayCommand(obj =>
            {
                WindowEditPrice dialog = new WindowEditPrice(billdetal);
                if (dialog.ShowDialog() == true)
                {
                    updateB = true;
                }
                updateBill();
            }, arg => billdetal != null);
        /// <summary>
        /// Like the other commands, this property returns a new RelayCommand on every read. It is
        /// bound to the checkbox column and runs after the checkbox has already changed ischecked,
        /// so it only resyncs payall and sotien.
        /// </summary>
        public ICommand CommandCheckChange
            => new RelayCommand(obj =>
            {
                // When all lines are checked, the payall setter does the summing. Otherwise sotien
                // is the sum over the checked lines, so checked conno values of 100 and 40 give
                // 140. On an empty list All returns true, so payall becomes true and sotien
                // becomes 0.
                if (billdetals.All(x => x.ischecked))
                {
                    payall = true;
                }
                else
                {
                    payall = false;
                    sotien = billdetals.Where(x => x.ischecked).Sum(x => x.conno);
                }
            }, arg => true);
        /// <summary>
        /// Flips ischecked on the line passed as the parameter, then resyncs exactly as
        /// CommandCheckChange does. A null parameter is ignored, and a parameter of any other type
        /// makes the cast throw.
        /// </summary>
        public ICommand CommandToggleCheck
            => new RelayCommand(obj =>
            {
                tb_billdetal item = (tb_billdetal)obj;
                if (item != null)
                {
                    item.ischecked = !item.ischecked;
                    if (billdetals.All(x => x.ischecked))
                    {
                        payall = true;
                    }
                    else
                    {
                        payall = false;
                        sotien = billdetals.Where(x => x.ischecked).Sum(x => x.conno);
                    }
                }
            }, arg => true);
        /// <summary>
        /// Mouse handler for list rows: flips ischecked on the clicked row's tb_billdetal and
        /// resyncs payall and sotien. A sender that is not a ListViewItem, or whose Content is not
        /// a line, is ignored, and the event is not marked handled.
        /// </summary>
        public void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            var selectedRow = item?.Content as tb_billdetal;
            if (selectedRow != null)
            {
                selectedRow.ischecked = !selectedRow.ischecked;
                if (billdetals.All(x => x.ischecked))
                {
                    payall = true;
                }
                else
                {
                    payall = false;
                    sotien = billdetals.Where(x => x.ischecked).Sum(x => x.conno);
                }
            }
        }

        /// <summary>
        /// Mode fixed in the constructor. It picks the visible panels, the loader for the lines,
        /// and what CommandPayBill does and when it may run.
        /// </summary>
        ViewBilldetalNhap typeShow;
        /// <summary>
        /// Saves according to typeShow, then closes the window in every mode.
        /// </summary>
        public ICommand CommandPayBill
            => new RelayCommand(obj =>
            {
                switch (typeShow)
                {
                    case ViewBilldetalNhap.priceChange:
                        // Saves only when a price edit was confirmed. Without one, priceChange
                        // does nothing but close.
                        if (updateB)
                        {
                            // Writes all lines back for this bill, edited or not, before any new
                            // bill is built.
                            tb_bill.updateBilldetals(bill, billdetals.ToList());

                            if (MessageBox.Show("Thay đổi nhớ giá mới nhất", "Tùy chọn", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                // On OK, builds a new bill with billtypeid 3 that copies only the
                                // supplier and represent fields. Its amounts and user are left
                                // unset.
                                tb_bill newi = new tb_bill()
                                {
                                    supplierid = bill.supplierid,
                                    sp_suppliercode = bill.sp_suppliercode,
                                    sp_suppliername = bill.sp_suppliername,
                                    representid = bill.representid,
                                    rp_representcode = bill.rp_representcode,
                                    rp_representname = bill.rp_representname,
                                    billtypeid = 3,
                                    billdetals = new List<tb_billdetal> { }
                                };
                                // OK here adds two lines per item, one with a fresh contractdataid
                                // and one with Guid.Empty, so three items give six lines. Cancel
                                // adds one line per item instead.
                                if (MessageBox.Show("Thay đổi nhớ giá tất cả", "Tùy chọn", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                {
                                    foreach (var item in billdetals)
                                    {
                                        newi.billdetals.Add(new tb_billdetal()
                                        {
                                            contractdataid = Guid.NewGuid(),
                                            billdetalitemid = item.billdetalitemid,
                                            billdetalitemcode = item.billdetalitemcode,
                                            billdetalitemname = item.billdetalitemname,
                                            billdetalitemunit = item.billdetalitemunit,
                                            billdetalitemprice = item.billdetalitemprice
                                        });
                                        newi.billdetals.Add(new tb_billdetal()
                                        {
                                            contractdataid = Guid.Empty,
                                            billdetalitemid = item.billdetalitemid,
                                            billdetalitemcode = item.billdetalitemcode,
                                            billdetalitemname = item.billdetalitemname,
                                            billdetalitemunit = item.billdetalitemunit,
                                            billdetalitemprice = item.billdetalitemprice
                                        });
                                    }
                                }
                                else
                                {
                                    foreach (var item in billdetals)
                                    {
                                        // A line gets a contract id only if the source line had
                                        // one, and it then gets a new Guid instead of the old
                                        // value.
                                        newi.billdetals.Add(new tb_billdetal()
                                        {
                                            contractdataid = item.contractdataid != Guid.Empty ? Guid.NewGuid() : Guid.Empty,
                                            billdetalitemid = item.billdetalitemid,
                                            billdetalitemcode = item.billdetalitemcode,
                                            billdetalitemname = item.billdetalitemname,
                                            billdetalitemunit = item.billdetalitemunit,
                                            billdetalitemprice = item.billdetalitemprice
                                        });
                                    }
                                }
                                // Inserts the new bill with the lines built above. This happens
                                // after the update to the current bill.
                                tb_bill.insertBill(newi, newi.billdetals);
                            }

                        }
                        break;
                    // Both payment modes share this block. They differ only in billtypeid, which
                    // is 6 for payBillChietKhau and 5 for payBill.
                    case ViewBilldetalNhap.payBill:
                    case ViewBilldetalNhap.payBillChietKhau:
                        {
                            // Records the current Account as the payer and sets both the plain and
                            // VAT totals to sotien. The saved total is therefore the amount paid
                            // now, not the sum of the line totals.
                            bill.billuserid = Account.accountid;
                            bill.billusername = Account.accountName;
                            bill.billtotalamount = sotien;
                            bill.billtotalamountvat = sotien;
                            // Cast to long drops the fraction, so the words cover only the whole
                            // part of the amount.
                            string amwords = Money.AmountInWords((long)bill.billtotalamount);
                            bill.billtotalamountinwords = amwords;
                            bill.billtotalamountinwordsshow = amwords;
                            if (typeShow == ViewBilldetalNhap.payBillChietKhau)
                            {
                                bill.billtypeid = 6;
                            }
                            else
                            {
                                bill.billtypeid = 5;
                            }
                            // Builds the payment lines from checked lines that still have debt.
                            // Each one copies the identity and display fields and carries conno as
                            // its billdetalitemtotalamount. Checked lines with conno 100 and 0
                            // give a single line of 100.
                            List<tb_billdetal> b = new List<tb_billdetal>() { };
                            foreach (var item in billdetals)
                            {
                                if (item.ischecked)
                                {
                                    if (item.conno != 0)
                                    {
                                        b.Add(new tb_billdetal()
                                        {
                                            billdetalid = item.billdetalid,
                                            billdetalitemname = item.billdetalitemname,
                                            billdetalitemunit = item.billdetalitemunit,
                                            billdetalitemprice = item.billdetalitemprice,
                                            billdetalitemtotalamount = item.conno,
                                            billdetalstoredetalid = item.billdetalstoredetalid,
                                            billdetalnote = item.billdetalnote
                                           ,
                                            billdetalitemid = item.billdetalitemid,
                                            billdetalitemcode = item.billdetalitemcode
                                        });
                                    }
                                }

                            }
                            // Saves the bill fields set above together with the payment lines.
                            tb_bill.payBill(bill, b);
                        }
                        break;
                    default:
                        break;
                }
                // Closes the window in every mode, which also returns the ShowDialog call made in
                // showDiaglog.
                WD.Close();
            }, arg =>
            {
                // Payment is enabled only for a non-zero sotien, so a negative value also passes.
                // Price saving is enabled only after a confirmed edit, and unknown modes stay
                // disabled.
                switch (typeShow)
                {
                    case ViewBilldetalNhap.priceChange:
                        return updateB;
                    case ViewBilldetalNhap.payBill:
                        if (sotien != 0)
                        {
                            return true;
                        }
                        return false;
                    case ViewBilldetalNhap.payBillChietKhau:
                        if (sotien != 0)
                        {
                            return true;
                        }
                        return false;
                    default:
                        return false;
                }
            });


        #endregion

        /// <summary>
        /// Set only when the price editor returns true. The constructor starts it at false.
        /// </summary>
        private bool updateB { get; set; }
        /// <summary>
        /// Recomputes bill.billtotalamount and billtotalamountvat from all lines, then sotien from
        /// the checked lines, and payall overrides that with the full conno sum. With conno 80 and
        /// 20 and only the first line checked, sotien is 80, or 100 if payall is true. Needs bill
        /// and billdetals to be set.
        /// </summary>
        public void updateBill()
        {
            bill.billtotalamount = billdetals.Sum(x => x.billdetalitemtotalamount);
            bill.billtotalamountvat = billdetals.Sum(x => x.billdetalitemtotalamountvat);
            sotien = billdetals.Where(x => x.ischecked).Sum(x => x.conno);
            if (payall)
            {
                sotien = billdetals.Sum(x => x.conno);
            }
        }
        /// <summary>
        /// Blocks until the window closes, which CommandPayBill does after saving.
        /// </summary>
        public void showDiaglog()
        {
            WD.ShowDialog();
        }
        /// <summary>
        /// Window created in the constructor, with this view model as its DataContext.
        /// </summary>
        Window WD;
        /// <summary>
        /// Builds the list item template in code with FrameworkElementFactory: a white rounded card
        /// with a light drop shadow around a DockPanel row.
        /// </summary>
        private DataTemplate CreateCustomBillTemplate()
        {
            // Card Visual Style
            var borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.SetValue(Border.BackgroundProperty, Brushes.White);
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            borderFactory.SetValue(Border.PaddingProperty, new Thickness(15, 10, 15, 10));
            borderFactory.SetValue(Border.MarginProperty, new Thickness(10, 5, 10, 5));
            borderFactory.SetValue(Border.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

            var dropShadow = new DropShadowEffect
            {
                BlurRadius = 5,
                ShadowDepth = 1,
                Opacity = 0.5
            };
            borderFactory.SetValue(Border.EffectProperty, dropShadow);

            // Container Grid
            var gridFactory = new FrameworkElementFactory(typeof(Grid));

            // Content Panel (Dock: Left = Checkbox + STT, Right = Tiền)
            var dockPanelFactory = new FrameworkElementFactory(typeof(DockPanel));

            // Checkbox (Icon style)
            var checkFactory = new FrameworkElementFactory(typeof(CheckBox));
            // TwoWay, so the box both shows and writes ischecked, although clicks on the box
            // itself are blocked just below.
            checkFactory.SetBinding(CheckBox.IsCheckedProperty, new Binding("ischecked") { Mode = BindingMode.TwoWay });
            checkFactory.SetValue(CheckBox.IsHitTestVisibleProperty, false); // Let click pass through for row selection logic
            checkFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            checkFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 0, 15, 0));
            checkFactory.SetValue(DockPanel.DockProperty, Dock.Left);

            // STT Binding
            var sttFactory = new FrameworkElementFactory(typeof(TextBlock));
            sttFactory.SetBinding(TextBlock.TextProperty, new Binding("billdetalordernumber"));
            sttFactory.SetValue(FrameworkElement.WidthProperty, 40.0);
            sttFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            sttFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            sttFactory.SetValue(TextBlock.ForegroundProperty, (Brush)new BrushConverter().ConvertFromString("#95a5a6"));
            sttFactory.SetValue(DockPanel.DockProperty, Dock.Left);

            // Money Info (Right Side)
            var moneyPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
            moneyPanelFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            moneyPanelFactory.SetValue(DockPanel.DockProperty, Dock.Right);

            // Total Amount (Big)
            var totalTextFactory = new FrameworkElementFactory(typeof(TextBlock));
            // N0 shows the total with group separators and no decimals, so 1234567.5 appears as
            // 1,234,568 under en-US formatting.
            totalTextFactory.SetBinding(TextBlock.TextProperty, new Binding("billdetalitemtotalamount") { StringFormat = "{0:N0}" });
            totalTextFactory.SetValue(TextBlock.FontSizeProperty, 16.0);
            totalTextFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            totalTextFactory.SetValue(TextBlock.ForegroundProperty, (Brush)new BrushConverter().ConvertFromString("#27ae60")); // Green
            totalTextFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);

            // Remaining/Debt (Small)
            var debtTextFactory = new FrameworkElementFactory(typeof(TextBlock));
            // Shows conno in the same number format behind a fixed label.
            debtTextFactory.SetBinding(TextBlock.TextProperty, new Binding("conno") { StringFormat = "Nợ: {0:N0}" });
            debtTextFactory.SetValue(TextBlock.FontSizeProperty, 12.0);
            debtTextFactory.SetValue(TextBlock.ForegroundProperty, (Brush)new BrushConverter().ConvertFromString("#c0392b")); // Red
            debtTextFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);

            moneyPanelFactory.AppendChild(totalTextFactory);
            moneyPanelFactory.AppendChild(debtTextFactory);

            // Item Name (Fill Middle)
            var nameStack = new FrameworkElementFactory(typeof(StackPanel));
            nameStack.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            var nameFactory = new FrameworkElementFactory(typeof(TextBlock));
            nameFactory.SetBinding(TextBlock.TextProperty, new Binding("billdetalitemname"));
            nameFactory.SetValue(TextBlock.FontSizeProperty, 16.0);
            nameFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
            nameStack.AppendChild(nameFactory);

            // Order matters here: DockPanel fills its last child, so the left and right items are
            // appended first and nameStack, added last, takes the middle width.
            dockPanelFactory.AppendChild(checkFactory);
            dockPanelFactory.AppendChild(sttFactory);
            dockPanelFactory.AppendChild(moneyPanelFactory);
            dockPanelFactory.AppendChild(nameStack);

            borderFactory.AppendChild(dockPanelFactory);

            // VisualTree roots the template at the card border, and each list item gets its own
            // instance of this tree.
            return new DataTemplate { VisualTree = borderFactory };
        }
        #region Constructor

        /// <summary>
        /// Order matters: typeShow is set before the mode switch, the window and template exist
        /// before the columns, and the bill and lines are loaded before updateBill runs. Only
        /// billid is read from _b; the rest of the bill is fetched again.
        /// </summary>
        public WindowThanhtoanBillVM(tb_bill _b, ViewBilldetalNhap _typeShow)
        {
            updateB = false;
            typeShow = _typeShow;
            switch (typeShow)
            {
                case ViewBilldetalNhap.priceChange:
                    visibilityEditPrice = Visibility.Visible;
                    visibilityPay = Visibility.Hidden;
                    break;
                case ViewBilldetalNhap.payBill:
                    visibilityEditPrice = Visibility.Hidden;
                    visibilityPay = Visibility.Visible;
                    break;
                case ViewBilldetalNhap.payBillChietKhau:
                    visibilityEditPrice = Visibility.Hidden;
                    visibilityPay = Visibility.Visible;
                    break;
            }
            WD = new WindowThanhtoanBill();
            // From here on, bindings on the window resolve against this view model, including the
            // columns and template set below.
            WD.DataContext = this;

            visiCore = Visibility.Collapsed;
            dataTemplateListviewItem = CreateCustomBillTemplate();
            // applicationType 1 adds the VAT price and VAT total columns and makes visiCore
            // visible. The payBillChietKhau layout differs from the other only in the header of
            // the conno column.
            if (Account.applicationType == 1)
            {
                visiCore = Visibility.Visible;
                if (_typeShow == ViewBilldetalNhap.payBillChietKhau)
                {
                    // The checkbox column carries CommandCheckChange, so a check made directly in
                    // the grid keeps payall and sotien in step.
                    columns = new ObservableCollection<ColumnDescriptor>()
             {
                 new ColumnDescriptor(){DisplayMember = "ischecked", HeaderText = "Check",ColumnType=ColumnType.checkbox,Command=CommandCheckChange},
                 new ColumnDescriptor(){DisplayMember = "contractdataid", HeaderText = "CT"},
                new ColumnDescriptor(){DisplayMember="billdetalitemid",HeaderText="#"},
                new ColumnDescriptor(){DisplayMember="billdetalordernumber",HeaderText="STT"},
                new ColumnDescriptor(){DisplayMember="billdetalitemcode",HeaderText="Mã item"},
                new ColumnDescriptor(){DisplayMember="billdetalitemname",HeaderText="Tên item"},
                new ColumnDescriptor(){DisplayMember="sd_itemregistrationnumber",HeaderText="Số lô"},
                new ColumnDescriptor(){DisplayMember="billdetalitemunit",HeaderText="ĐVT"},
                new ColumnDescriptor(){DisplayMember="billdetalitemprice",HeaderText="Mã số",ColumnType=ColumnType.number},
                new ColumnDescriptor(){DisplayMember="billdetalitempricevat",HeaderText="Giá nhập",ColumnType=ColumnType.money},
                new ColumnDescriptor(){DisplayMember="billdetalitemquantity",HeaderText="Số lượng",ColumnType=ColumnType.number},
                new ColumnDescriptor(){DisplayMember="billdetalreturnitemquantity",HeaderText="SL trả",ColumnType=ColumnType.number},
                new ColumnDescriptor(){DisplayMember="billdetalitemtotalamount",HeaderText="Tổng",ColumnType=ColumnType.money},
                new ColumnDescriptor(){DisplayMember="billdetalitemtotalamountvat",HeaderText="Thành tiền",ColumnType=ColumnType.money},
                new ColumnDescriptor(){DisplayMember="conno",HeaderText="Còn nợ Lan",ColumnType=ColumnType.money}
             };
                }
                else
                {
                    columns = new ObservableCollection<ColumnDescriptor>()
             {
                 new ColumnDescriptor(){DisplayMember = "ischecked", HeaderText = "Check",ColumnType=ColumnType.checkbox,Command=CommandCheckChange},
                 new ColumnDescriptor(){DisplayMember = "contractdataid", HeaderText = "CT"},
                new ColumnDescriptor(){DisplayMember="billdetalitemid",HeaderText="#"},
                new ColumnDescriptor(){DisplayMember="billdetalordernumber",HeaderText="STT"},
                new ColumnDescriptor(){DisplayMember="billdetalitemcode",HeaderText="Mã item"},
                new ColumnDescriptor(){DisplayMember="billdetalitemname",HeaderText="Tên item"},
                new ColumnDescriptor(){DisplayMember="sd_itemregistrationnumber",HeaderText="Số lô"},
                new ColumnDescriptor(){DisplayMember="billdetalitemunit",HeaderText="ĐVT"},
                new ColumnDescriptor(){DisplayMember="billdetalitemprice",HeaderText="Mã số",ColumnType=ColumnType.number},
                new ColumnDescriptor(){DisplayMember="billdetalitempricevat",HeaderText="Giá nhập",ColumnType=ColumnType.money},
                new ColumnDescriptor(){DisplayMember="billdetalitemquantity",HeaderText="Số lượng",ColumnType=ColumnType.number},
                new ColumnDescriptor(){DisplayMember="billdetalreturnitemquantity",HeaderText="SL trả",ColumnType=ColumnType.number},
                new ColumnDescriptor(){DisplayMember="billdetalitemtotalamount",HeaderText="Tổng",ColumnType=ColumnType.money},
                new ColumnDescriptor(){DisplayMember="billdetalitemtotalamountvat",HeaderText="Thành tiền",ColumnType=ColumnType.money},
                new ColumnDescriptor(){DisplayMember="conno",HeaderText="Còn nợ",ColumnType=ColumnType.money}
             };
                }
            }
            else
            {
                // Layout without VAT columns. Here billdetalitemprice takes the purchase-price
                // header, and billdetalitemtotalamount is the last money column before conno.
                columns = new ObservableCollection<ColumnDescriptor>()
             {
                 new ColumnDescriptor(){DisplayMember = "ischecked", HeaderText = "Check",ColumnType=ColumnType.checkbox,Command=CommandCheckChange},
                 new ColumnDescriptor(){DisplayMember = "contractdataid", HeaderText = "CT"},
                new ColumnDescriptor(){DisplayMember="billdetalitemid",HeaderText="#"},
                new ColumnDescriptor(){DisplayMember="billdetalordernumber",HeaderText="STT"},
                new ColumnDescriptor(){DisplayMember="billdetalitemcode",HeaderText="Mã item"},
                new ColumnDescriptor(){DisplayMember="billdetalitemname",HeaderText="Tên item"},
                new ColumnDescriptor(){DisplayMember="sd_itemregistrationnumber",HeaderText="Số lô"},
                new ColumnDescriptor(){DisplayMember="billdetalitemunit",HeaderText="ĐVT"},
                new ColumnDescriptor(){DisplayMember="billdetalitemprice",HeaderText="Giá nhập",ColumnType=ColumnType.number},
                new ColumnDescriptor(){DisplayMember="billdetalitemquantity",HeaderText="Số lượng",ColumnType=ColumnType.number},
                new ColumnDescriptor(){DisplayMember="billdetalreturnitemquantity",HeaderText="SL trả",ColumnType=ColumnType.number},
                new ColumnDescriptor(){DisplayMember="billdetalitemtotalamount",HeaderText="Thành tiền",ColumnType=ColumnType.money},
                new ColumnDescriptor(){DisplayMember="conno",HeaderText="Còn nợ",ColumnType=ColumnType.money}
             };
            }

            // accounttype 0 through 2 gets the AD column at width 100. Hidden still reserves
            // layout space, so for other types widthAD also drops to 0.
            canShowAD = Account.accounttype < 3;
            visiAD = canShowAD ? Visibility.Visible : Visibility.Hidden;
            widthAD = canShowAD ? 100 : 0;
            bill = tb_bill.getBillByID(_b.billid);
            // payBillChietKhau lines come from their own loader, and both other modes use
            // getBilldetalPay.
            if (_typeShow == ViewBilldetalNhap.payBillChietKhau)
            {
                billdetals = tb_billdetal.getBilldetalPayChietKhauuu(bill.billid);
            }
            else
            {
                billdetals = tb_billdetal.getBilldetalPay(bill.billid);
            }
            sotiendatra = bill.bill_paid;
            // Marks lines with no debt left as paid and every other line as unpaid, so a negative
            // conno counts as unpaid.
            foreach (tb_billdetal item in billdetals)
            {
                if (item.conno == 0)
                {
                    item.billdetalpayed = true;
                }
                else
                    item.billdetalpayed = false;
            }
            // Sets the bill totals and the first sotien, which is the conno sum of any lines that
            // arrive already checked, or 0.
            updateBill();
        }
        #endregion
    }
}
