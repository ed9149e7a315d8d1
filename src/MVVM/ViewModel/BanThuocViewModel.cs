/*
 * Runs one sales tab of a pharmacy point-of-sale screen: it loads a prescription from an HTTP
 * service, fills the bill lines from warehouse stock batches, and takes payment in cash, by bank
 * transfer or as a mix of the two. GetBillEHCExec and addItem both feed funAddItem, which reads
 * the storedetal and storedetals state set just before it and clears that state after each call.
 * Every change to billdetals recomputes the bill totals in Billdetals_CollectionChanged, and it
 * also cancels any QR code waiting for payment. NotWaitCharge switches the tab between editing and
 * waiting for a QR transfer: PayItemsExec sets it false once a QR is shown, and payCharge,
 * payChargeWithCustomAccount or cancelItems then close the sale or cancel it.
 */
using medicine.Controls;
using medicine.DataContext;
using medicine.Dialog;
using medicine.Document;
using medicine.MVVM.Model;
using medicine.MVVM.View;
using medicine.MVVM.View.Danhmuc.ChiTietDanhMuc;
using medicine.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace medicine.MVVM.ViewModel
{
    class BanThuocViewModel : BanThuocModel
    {
        /// <summary>
        /// Host part of the prescription service URLs, read once in the constructor from the
        /// application property "ApiHost".
        /// </summary>
        string apiHost;
        public ICommand HotkeyCtrlK
        {
            get
            {
                // Sets the payment method to cash ("Tiền mặt") and moves focus to the
                // cash-tendered box. Flipping the flag changes its value on every press, which a
                // fixed true would not, and the focus hotkeys below work the same way.
                return new RelayCommand(obj =>
                {
                    bill.invoicepaymethod = "Tiền mặt";
                    IsKhachDuaFocused = !IsKhachDuaFocused;
                }, arg => true);
            }
        }
        public ICommand HotkeyCtrlH
        {
            get
            {
                return new RelayCommand(obj =>
                {
                    IsCustomerFocused = !IsCustomerFocused;
                }, arg => true);
            }
        }
        public ICommand HotkeyCtrlB
        {
            get
            {
                return new RelayCommand(obj =>
                {
                    IsBacSyFocused = !IsBacSyFocused;
                }, arg => true);
            }
        }
        public ICommand HotkeyCtrlT
        {
            get
            {
                return new RelayCommand(obj =>
                {
                    IsItemFocused = !IsItemFocused;
                }, arg => true);
            }
        }
        public ICommand HotkeyCtrlU
        {
            get
            {
                return new RelayCommand(obj =>
                {
                    // Sets the method to transfer before paying, so PayItemsExec takes its QR
                    // branch. That holds unless an earlier rule matches first, such as the tag
                    // check or the short-cash prompt. The command argument is passed through as
                    // the print flag.
                    bill.invoicepaymethod = "Chuyển khoản";
                    PayItemsExec(obj);
                }, arg => CanPayItems(arg));
            }
        }
        private string _BillEHCString;
        public string BillEHCString
        {
            get => _BillEHCString;
            set
            {
                SetProperty(ref _BillEHCString, value);
            }
        }

        /// <summary>
        /// Visible when config ShowSLConTrongKho is 1, otherwise Hidden. It is set once in the
        /// constructor.
        /// </summary>
        public Visibility ShowSLConTrongKho { get; set; }

        public ICommand getBillEHC => new RelayCommand(GetBillEHCExec, CanGetBillEHC);
        private bool CanGetBillEHC(object arg)
        {
            // Loading a prescription is blocked while a QR payment is pending, because changing
            // the lines would cancel it.
            return !String.IsNullOrWhiteSpace(BillEHCString) && NotWaitCharge;
        }
        private void GetBillEHCExec(object obj)
        {
            List<donEHC> donEHCs = new List<donEHC>();
            #region Load
            // The text picks one of two lookups. "NT" plus a number, in any letter case, asks the
            // donthuoc endpoint and maps its result by hand. A plain number, or one wrapped in ^
            // and $, asks the duoc/v2/thuoc endpoint and deserializes it straight into donEHC.
            // Text that matches neither leaves the list empty and ends at the warning near the
            // bottom.
            if (BillEHCString.ToLower().StartsWith("nt"))
            {
                int vl;
                // The digits after the first two characters are parsed. For example, "NT123" gives
                // 123, while "NTabc" fails to parse and ends at the "no prescription" warning.
                if (Int32.TryParse(BillEHCString.Substring(2), out vl))
                {
                    string data = Api115.Gethtml($"http://{apiHost}/donthuoc?donthuocid={vl}");
                    try
                    {
                        // This path stores the id negated, so "NT123" saves -123, and it stores no
                        // raw data. The plain-number path stores the id as it is and keeps the raw
                        // JSON, so the sign of billprescriptionid differs between the two paths.
                        bill.billprescriptionid = -vl;
                        bill.billprescriptiondata = "";
                        // A failed deserialize, an empty list at First(), or a bad item id at
                        // Guid.Parse all end in the catch. The catch shows the raw response text
                        // and leaves the bill lines as they were.
                        var datatranfer = System.Text.Json.JsonSerializer.Deserialize<List<prescriptionobject>>(data);
                        var prescription = datatranfer.First();
                        foreach (var it in prescription.medicines)
                        {
                            donEHC newitem = new donEHC()
                            {
                                cchn = "",
                                departmentname = prescription.doctordepartmentname,
                                khoachucnangid = prescription.doctorroomid,
                                nhanviencode = prescription.doctorcode,
                                nhanvienname = prescription.doctorname,
                                patientaddress = prescription.patientaddress,
                                patientcode = prescription.patientcode.ToString(),
                                patientname = prescription.patientname,
                                patientrecordid = prescription.patientcode,
                                servicecode = it.pd_itemcode,
                                servicename = it.pd_itemname,
                                serviceid = Guid.Parse(it.pd_itemid),
                                serviceunit = it.pd_itemunit,
                                thuoc_huongdansudung = it.usermanual,
                                thuoc_soluong = it.pd_itemquatity,
                                userid_bacsi = prescription.doctorid
                            };
                            donEHCs.Add(newitem);
                        }
                    }
                    catch
                    {
                        MessageBox.Show(data);
                        return;
                    }
                }
            }
            else
            {
                if (BillEHCString.Trim().StartsWith("^"))
                {
                    // Removes the ^ and $ wrappers and writes the result back to the box, so
                    // "^456$" becomes "456".
                    BillEHCString = BillEHCString.Trim().Replace("^", "").Replace("$", "");
                }
                int vl;
                if (Int32.TryParse(BillEHCString.Trim(), out vl))
                {
                    string data = Api115.Gethtml($"http://{apiHost}/duoc/v2/thuoc?id={vl}");
                    try
                    {
                        bill.billprescriptionid = vl;
                        donEHCs = System.Text.Json.JsonSerializer.Deserialize<List<donEHC>>(data);
                        bill.billprescriptiondata = data;
                    }
                    catch
                    {
                        MessageBox.Show(data);
                        return;
                    }
                }
            }
            #endregion
            // From here on the lines are rebuilt. The patient and the doctor come from the first
            // entry only, and the medicines from every entry.
            if (donEHCs.Count > 0)
            {
                // Clearing raises CollectionChanged, so the totals reset before the lines are
                // added again.
                billdetals.Clear();
                // Matches the patient by customer code. If none matches, a customer is inserted
                // and the list reloaded. When the insert yields null, the selected customer stays
                // as it was.
                var donehc_customer = customers.Where(x => x.customercode == donEHCs.First().patientcode);
                if (donehc_customer.Any())
                {
                    customer = donehc_customer.First();
                }
                else
                {
                    var cus2 = new tb_customer()
                    {
                        customercode = donEHCs.First().patientcode,
                        customeraddress = donEHCs.First().patientaddress,
                        customername = donEHCs.First().patientname
                    };
                    var newcus = tb_customer.insertCustomer(cus2);
                    customers = tb_customer.getAll();
                    if (newcus != null)
                    {
                        customer = newcus;
                    }
                }
                // Doctors are matched on user2id against the prescription's doctor id. An unknown
                // doctor is inserted with usertypeid 4 and the doctor flag set, and the list is
                // then reloaded.
                var docters_donehc = docters.Where(x => x.user2id == donEHCs.First().userid_bacsi);
                if (docters_donehc.Any())
                {
                    docter = docters_donehc.First();
                }
                else
                {
                    var doc2 = new tb_user()
                    {
                        user2id = donEHCs.First().userid_bacsi,
                        usercode = donEHCs.First().nhanviencode,
                        username = donEHCs.First().nhanvienname,
                        usergroup = donEHCs.First().departmentname,
                        userisdocter = true,
                        usertypeid = 4
                    };
                    var newdoc = tb_user.insertDocter(doc2);
                    docters = tb_user.getDocters();
                    if (newdoc != null)
                    {
                        docter = newdoc;
                    }
                }
                foreach (var it in donEHCs)
                {
                    // Item codes in the local catalog use hyphens where the prescription uses
                    // commas, so "A,01" is looked up as "A-01". A code with no match falls to the
                    // Guid.Empty placeholder at price 0, further below.
                    var getitem = items.Where(x => x.itemcode == it.servicecode.Replace(",", "-"));
                    if (getitem.Any())
                    {
                        item = getitem.First();
                        // This loads every stock batch of the item in this warehouse. funAddItem
                        // clears this list afterwards, so it is reloaded for each medicine. With
                        // no stock, or all of it already on the bill, the item setter above has
                        // already cleared item, and the placeholder below is used.
                        storedetals = tb_storedetal.getStore(getitem.First().itemid, warehouseid)?.ToList();
                        if (storedetals == null || item == null)
                        {
                            // This path builds a placeholder item at price 0, labelled "Unknow",
                            // and goes on to the next medicine.
                            var s = new tb_item()
                            {
                                itemcanreturn = true,
                                itemname = it.servicecode + " - " + it.servicename + " - Unknow",
                                itemcode = it.servicecode,
                                itemprice = 0,
                                itemunit = it.serviceunit,
                            };
                            funAddItem(s, (int)it.thuoc_soluong);
                            continue;
                        }
                        else
                        {
                            // When the item has a positive itemtl, the code picks the batch to
                            // sell from by comparing a ratio from getSLDaBan (hd against ton,
                            // times 100) with itemtl. Below itemtl it prefers a batch with a
                            // contract id, and at or above it prefers one without. Either way it
                            // falls back to the first batch. With ton zero the ratio is 0, so the
                            // contract batch is preferred.
                            if (item.itemtl > 0)
                            {
                                var getstordetaltl = tb_storedetal.getSLDaBan(item.itemid);
                                if (getstordetaltl != null)
                                {
                                    var total = getstordetaltl.ton == 0 ? 0 : getstordetaltl.hd / getstordetaltl.ton * 100;
                                    if (total < item.itemtl)
                                    {
                                        var getstwithct = storedetals.Where(x => x.sd_contractdataid != Guid.Empty);
                                        if (getstwithct.Any())
                                        {
                                            storedetal = getstwithct.First();
                                        }
                                        else
                                        {
                                            storedetal = storedetals.First();
                                        }
                                    }
                                    else
                                    {
                                        var getstordetaltl2 = storedetals.Where(x => x.sd_contractdataid == Guid.Empty);
                                        if (getstordetaltl2.Any())
                                        {
                                            storedetal = getstordetaltl2.First();
                                        }
                                        else
                                        {
                                            storedetal = storedetals.First();
                                        }
                                    }
                                }
                                else
                                {
                                    storedetal = storedetals.First();
                                }
                            }
                            else
                            {
                                storedetal = storedetals.First();
                            }
                            // The chosen batch carries the item's total remaining stock in this
                            // warehouse. For example, batches with 5 and 8 left give 13.
                            storedetal.sd_itemquantity = storedetals.Sum(x => x.sd_itemremainingquantity);
                        }
                        // Config GetItemPrice = 1 prices the line from the chosen batch's sell
                        // price. Any other value takes the price from tb_itemprice.
                        if (Config.getconfignumber(ConfigItem.GetItemPrice) == 1)
                        {
                            item.itemprice = storedetal.sd_itemsellprice;
                        }
                        else
                        {
                            item.itemprice = tb_itemprice.getPriceItem(item.itemid);
                        }
                        funAddItem(item, (int)it.thuoc_soluong);
                    }
                    else
                    {
                        // Items missing from the catalog get an empty id and price 0. Lines like
                        // this later block cash payment at the zero-price check.
                        var fakeitem = new tb_item()
                        {
                            itemid = Guid.Empty,
                            itemcanreturn = true,
                            itemname = it.servicecode + " - " + it.servicename + " - Unknow",
                            itemcode = it.servicecode,
                            itemprice = 0,
                            itemunit = it.serviceunit,
                        };
                        funAddItem(fakeitem, (int)it.thuoc_soluong);
                    }
                }
                // A second, separate breakdown goes into billdetalsfull from the batches
                // getStoresWithFullCT returns. It must run after all the funAddItem calls, because
                // each of those calls the change handler, and the handler clears billdetalsfull.
                var storesfull = tb_storedetal.getStoresWithFullCT(donEHCs, warehouseid);
                if (storesfull.Count() > 0)
                {
                    billdetalsfull.Clear();
                    foreach (var it in donEHCs)
                    {
                        var getitem = items.Where(x => x.itemcode == it.servicecode.Replace(",", "-"));
                        if (getitem.Any())
                        {
                            var _item = getitem.First();
                            var stores = storesfull.Where(x => x.sd_itemid == _item.itemid);
                            double quantity = it.thuoc_soluong;
                            // Fills the prescribed quantity from the item's batches in the order
                            // they are returned. For example, 10 against batches with 4 and 8 left
                            // gives a line of 4 and a line of 6, and the break stops at the batch
                            // that covers the rest.
                            foreach (var _st in stores)
                            {
                                if (quantity <= _st.sd_itemremainingquantity)
                                {
                                    billdetalsfull.Add(new tb_billdetal()
                                    {
                                        billdetalordernumber = billdetalsfull.Count + 1,
                                        billdetalitemid = _item.itemid,
                                        billdetalitemcode = _item.itemcode,
                                        billdetalitemname = _item.itemcanreturn ? _item.itemname : $"{_item.itemname} (*)",
                                        billdetalitemunit = _item.itemunit,
                                        billdetalstoredetalid = _st.storedetalid,
                                        billdetalitemquantity = quantity,
                                        billdetalitemprice = _st.sd_itemsellprice,
                                        billdetalitemtotalamount = (decimal)quantity * _st.sd_itemsellprice,
                                        storedetalitemprice = _st.sd_itemseries,
                                        contractdataid = _st.sd_contractdataid,
                                        sd_itemremainingquantity = _st.sd_itemremainingquantity
                                    });
                                    break;
                                }
                                else
                                {
                                    billdetalsfull.Add(new tb_billdetal()
                                    {
                                        billdetalordernumber = billdetalsfull.Count + 1,
                                        billdetalitemid = _item.itemid,
                                        billdetalitemcode = _item.itemcode,
                                        billdetalitemname = _item.itemcanreturn ? _item.itemname : $"{_item.itemname} (*)",
                                        billdetalitemunit = _item.itemunit,
                                        billdetalstoredetalid = _st.storedetalid,
                                        billdetalitemquantity = _st.sd_itemremainingquantity,
                                        billdetalitemprice = _st.sd_itemsellprice,
                                        billdetalitemtotalamount = (decimal)_st.sd_itemremainingquantity * _st.sd_itemsellprice,
                                        storedetalitemprice = _st.sd_itemseries,
                                        contractdataid = _st.sd_contractdataid,
                                        sd_itemremainingquantity = _st.sd_itemremainingquantity
                                    });
                                    // A batch that can't cover the rest is taken whole, and the
                                    // remaining need carries on to the next batch.
                                    quantity -= _st.sd_itemremainingquantity;
                                }
                            }
                        }
                    }
                }
                // Clears the selection and moves focus back to the item box for the next manual
                // entry.
                item = null;
                IsItemFocused = !IsItemFocused;
            }
            else
            {
                MessageBox.Show("Không có đơn trên hệ thống", "Cảnh báo");
            }
        }
        /// <summary>
        /// Adds sl units of ipitem to billdetals, using the storedetal and storedetals set by the
        /// caller. With no batch it adds a line at price 0 and no batch id. When the chosen batch
        /// has enough stock, it merges the quantity into an existing line for that batch or adds a
        /// new line. Otherwise it spreads the quantity over storedetals and records any shortfall
        /// as a "[Thiếu]" line at price 0. It then clears both batch fields and recomputes the
        /// totals.
        /// </summary>
        public void funAddItem(tb_item ipitem, int sl)
        {
            // Collects the item's tags for the tag check in PayItemsExec. Adding the same item
            // twice appends its tags twice, and the check only asks whether any tag with
            // itemtagcheck 1 is present.
            if (ipitem.itemtag != null)
                itemtags.AddRange(allitemtags.Where(x => ipitem.itemtag.Contains(x.itemtagid)));
            string note = "";
            if (storedetal == null)
            {
                billdetals.Add(new tb_billdetal()
                {
                    billdetalordernumber = billdetals.Count + 1,
                    billdetalitemid = ipitem.itemid,
                    billdetalitemcode = ipitem.itemcode,
                    billdetalitemname = ipitem.itemcanreturn ? ipitem.itemname : $"{ipitem.itemname} (*)",
                    billdetalitemunit = ipitem.itemunit,
                    billdetalitemquantity = sl,
                    billdetalitemprice = 0,
                    billdetalitemtotalamount = 0,
                    billdetalnote = note,
                    storedetalitemprice = 0
                });
            }
            else
            {
                // Expiry type 1 only warns and notes the date. Type 2 asks for confirmation, and
                // Cancel returns before any line is added.
                if (storedetal.sd_itemexpirytype == 1)
                {
                    MessageBox.Show("Hạn dùng còn dưới 90 ngày");
                    note = $"Hạn dùng còn 90 ngày - {storedetal.sd_itemexpiry.ToString("dd/MM/yyyy")}";
                }
                else if (storedetal.sd_itemexpirytype == 2)
                {
                    if (MessageBoxResult.OK == MessageBox.Show("Hạn dùng còn dưới 30 ngày, bạn muốn tiếp tục bán?", "Cảnh báo", MessageBoxButton.OKCancel))
                    {
                        note = $"Hạn dùng còn dưới 30 ngày - {storedetal.sd_itemexpiry.ToString("dd/MM/yyyy")}";
                    }
                    else
                        return;
                }
                // Here the batch covers the whole quantity. A line already on the bill for the
                // same batch gets the quantity added, and its total is recomputed from that line's
                // own price. For example, 2 at 5000 plus 3 gives 5 and a total of 25000.
                if (sl <= storedetal.sd_itemremainingquantity)
                {
                    int j = 0;
                    j = 0;
                    for (; j < billdetals.Count; j++)
                    {
                        if (billdetals[j].billdetalstoredetalid == storedetal.storedetalid)
                        {
                            billdetals[j].billdetalitemquantity = billdetals[j].billdetalitemquantity + sl;
                            billdetals[j].billdetalitemtotalamount = billdetals[j].billdetalitemprice * (decimal)billdetals[j].billdetalitemquantity;
                            break;
                        }
                    }

                    // j equals Count only when the loop finished without finding the batch, so a
                    // new line is needed.
                    if (j == billdetals.Count)
                        billdetals.Add(new tb_billdetal()
                        {
                            billdetalordernumber = billdetals.Count + 1,
                            billdetalitemid = ipitem.itemid,
                            billdetalitemcode = ipitem.itemcode,
                            billdetalitemname = ipitem.itemcanreturn ? ipitem.itemname : $"{ipitem.itemname} (*)",
                            billdetalitemunit = ipitem.itemunit,
                            billdetalstoredetalid = storedetal.storedetalid,
                            billdetalitemquantity = sl,
                            billdetalitemprice = ipitem.itemprice,
                            billdetalitemtotalamount = ipitem.itemprice * (decimal)sl,
                            billdetalnote = note,
                            storedetalitemprice = storedetal.sd_itemseries,
                            contractdataid = storedetal.sd_contractdataid,
                            sd_itemremainingquantity = storedetal.sd_itemremainingquantity
                        });
                }
                else
                {
                    // Spreads the quantity over storedetals in list order. For example, 10 against
                    // batches with 0, 4 and 8 left skips the first batch, takes 4 from the second
                    // and 6 from the third. Against 4 and 3 it takes both and adds a "[Thiếu]"
                    // line for the remaining 3. storedetals must be loaded here, because ElementAt
                    // is called on it.
                    double quantity = sl;
                    int i = 0;
                    // The loop relies on the last-batch check below to stop, which also runs when
                    // the last batch is skipped.
                    while (quantity > 0)
                    {
                        // Batches with less than one unit left are skipped, but the last-batch
                        // check below still runs for them.
                        if (storedetals.ElementAt(i).sd_itemremainingquantity < 1)
                        {
                        }
                        else
                        {
                            var newbilldetal = new tb_billdetal()
                            {
                                billdetalordernumber = billdetals.Count + 1,
                                billdetalitemid = ipitem.itemid,
                                billdetalitemcode = ipitem.itemcode,
                                billdetalitemname = ipitem.itemcanreturn ? ipitem.itemname : $"{ipitem.itemname} (*)",
                                billdetalitemunit = ipitem.itemunit,
                                billdetalstoredetalid = storedetals.ElementAt(i).storedetalid,
                                billdetalitemprice = ipitem.itemprice,
                                storedetalitemprice = storedetals.ElementAt(i).sd_itemseries,
                                contractdataid = storedetals.ElementAt(i).sd_contractdataid,
                                sd_itemremainingquantity = storedetals.ElementAt(i).sd_itemremainingquantity
                            };
                            // Each split line gets its own expiry note from its batch. The note
                            // from the prompt above goes only on the shortfall line.
                            switch (storedetals.ElementAt(i).sd_itemexpirytype)
                            {
                                case 1:
                                    newbilldetal.billdetalnote = $"Hạn dùng còn dưới 90 ngày - {storedetals.ElementAt(i).sd_itemexpiry.ToString("dd/MM/yyyy")}";
                                    break;
                                case 2:
                                    newbilldetal.billdetalnote = $"Hạn dùng còn dưới 30 ngày - {storedetals.ElementAt(i).sd_itemexpiry.ToString("dd/MM/yyyy")}";
                                    break;
                            }
                            // Takes the whole batch when it holds less than what is still needed,
                            // otherwise the remainder, which brings quantity to 0 and ends the
                            // loop.
                            if (storedetals.ElementAt(i).sd_itemremainingquantity < quantity)
                            {
                                newbilldetal.billdetalitemquantity = storedetals.ElementAt(i).sd_itemremainingquantity;
                                quantity -= storedetals.ElementAt(i).sd_itemremainingquantity;
                            }
                            else
                            {
                                newbilldetal.billdetalitemquantity = quantity;
                                quantity -= quantity;
                            }
                            newbilldetal.billdetalitemtotalamount = newbilldetal.billdetalitemprice * (decimal)newbilldetal.billdetalitemquantity;
                            // Merges into an existing line for the same batch, as in the
                            // single-batch path, so repeat adds don't duplicate a batch.
                            int j = 0;
                            j = 0;
                            for (; j < billdetals.Count; j++)
                            {
                                if (billdetals[j].billdetalstoredetalid == newbilldetal.billdetalstoredetalid)
                                {
                                    billdetals[j].billdetalitemquantity = billdetals[j].billdetalitemquantity + newbilldetal.billdetalitemquantity;
                                    billdetals[j].billdetalitemtotalamount = billdetals[j].billdetalitemprice * (decimal)billdetals[j].billdetalitemquantity;
                                    break;
                                }
                            }
                            if (j == billdetals.Count)
                                billdetals.Add(newbilldetal);
                        }
                        // After the last batch, any quantity still unmet becomes a line with no
                        // batch id and price 0. That line later blocks cash payment at the
                        // missing-batch check.
                        if ((i + 1) == storedetals.Count() && quantity > 0)
                        {
                            billdetals.Add(new tb_billdetal()
                            {
                                billdetalordernumber = billdetals.Count + 1,
                                billdetalitemid = ipitem.itemid,
                                billdetalitemcode = ipitem.itemcode,
                                billdetalitemname = "[Thiếu] - " + (ipitem.itemcanreturn ? ipitem.itemname : $"{ipitem.itemname} (*)"),
                                billdetalitemunit = ipitem.itemunit,
                                billdetalitemquantity = quantity,
                                billdetalitemprice = 0,
                                billdetalitemtotalamount = 0,
                                billdetalnote = note,
                                storedetalitemprice = 0
                            });
                            break;
                        }
                        i++;
                    }
                }
            }
            // The batch fields are cleared so the next add can't reuse them. The caller must set
            // them again before each call.
            storedetals?.Clear();
            storedetal = null;
            // Merging quantities into existing lines changes no collection membership and so
            // raises no event. The handler is called directly to recompute the totals.
            Billdetals_CollectionChanged(null, null);
        }
        public ICommand addItem { get => new RelayCommand(AddItemExec, CanAddItem); }
        /// <summary>
        /// Adds the selected item at the typed quantity, with storedetal and storedetals as they
        /// currently stand. It then empties the quantity and selection and refocuses the item box.
        /// </summary>
        private void AddItemExec(object state)
        {
            funAddItem(item, soluong);
            soluongString = "";
            item = null;
            IsItemFocused = !IsItemFocused;
        }
        private bool CanAddItem(object state)
        {
            // Needs a positive quantity and a selected item, and no QR payment may be pending.
            return soluong > 0 && item != null && NotWaitCharge;
        }
        public ICommand removeItem => new RelayCommand(RemoveItemExec, CanRemoveItem);
        private bool CanRemoveItem(object arg)
        {
            return billdetal != null && NotWaitCharge;
        }
        private void RemoveItemExec(object obj)
        {
            billdetals.Remove(billdetal);
            billdetal = null;
            for (int i = 0; i < billdetals.Count; i++)
            {
                billdetals[i].billdetalordernumber = i + 1;
            }
        }
        public ICommand editItemQuantity => new RelayCommand(EditItemQuantityExec, CanEditItemQuantity);
        private bool CanEditItemQuantity(object arg)
        {
            return billdetal?.billdetalitemquantity > 0 && NotWaitCharge;
        }
        /// <summary>
        /// Opens a modal quantity editor for the selected line. It passes the line's quantity and
        /// its batch remaining quantity, and it works by list index so the save writes back to the
        /// same line.
        /// </summary>
        private void EditItemQuantityExec(object obj)
        {
            int index = billdetals.IndexOf(billdetal);
            WindowEditQuantity wd = new WindowEditQuantity();
            wd.Owner = Application.Current.MainWindow;
            WindowEditQuantityVM vm = new WindowEditQuantityVM(wd, billdetals[index].billdetalitemquantity, billdetals[index].sd_itemremainingquantity);
            // Saving writes the new quantity and recomputes the line total from the line's price.
            // For example, 4 at 3000 gives 12000.
            vm.SaveItemQuantity = new RelayCommand(obj2 =>
            {
                billdetals[index].billdetalitemquantity = vm.itemQuantity;
                billdetals[index].billdetalitemtotalamount = (decimal)vm.itemQuantity * billdetal.billdetalitemprice;
                vm.wd?.Close();
            }, vm.CanSaveItemQuantity);
            wd.DataContext = vm;
            wd.ShowDialog();
            // ShowDialog blocks until the editor closes, so the totals are recomputed only after
            // any save.
            Billdetals_CollectionChanged(null, null);
        }
        public ICommand payItems => new RelayCommand(PayItemsExec, CanPayItems);
        /// <summary>
        /// obj is the print flag, and only the string "True" prints. The first matching rule
        /// decides the outcome: tag check, pending selection, short cash on a bill with no zero
        /// price or missing batch, zero price, missing batch, transfer, then cash.
        /// </summary>
        private void PayItemsExec(object obj)
        {
            // The print flag is compared to "True" only after a sale is saved. Each rule below
            // returns or ends the method, so at most one outcome runs per call.
            string IsPrint = obj.ToString();//Kiểm tra có in hóa đơn hay k
            #region DK Đi
            //check itemtag
            if (itemtags.Where(x => x.itemtagcheck == 1).Any() && customer == customers.First())
            {
                // The first customer is the default that loadNew selects. A tagged item with
                // itemtagcheck 1 therefore requires choosing a real patient before paying.
                MessageBox.Show("Có Item tag Check 1 - Bắt buộc có thông tin bệnh nhân");
            }
            else
            {
                // An item still selected but not added may be a forgotten line. Cancel returns
                // focus to the quantity box.
                if (item != null)
                {
                    if (MessageBox.Show($"Có Item đang được chọn \r\nBạn muốn tiếp tục thanh toán", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        IsSoLuongFocused = !IsSoLuongFocused;
                        return;
                    }
                }
                // A negative billchange means the cash tendered is short. The user can move the
                // shortfall to a bank transfer, once no line has a zero price or no batch.
                if (bill.billchange < 0 && !billdetals.Any(x => x.billdetalitemtotalamount == 0 || x.billdetalstoredetalid == Guid.Empty))
                {
                    if (MessageBox.Show("Số tiền khách trả chưa đủ, chuyển sang chuyển khoản?", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        // With no cash tendered the sale is a pure transfer. The method is
                        // switched, and the whole check runs again from the top.
                        if (bill.billcash == 0)
                        {
                            bill.invoicepaymethod = "Chuyển khoản";
                            PayItemsExec(obj);
                        }
                        else
                        {
                            // Mixed payment goes to a randomly chosen non-main bank. The transfer
                            // amount is the total less the cash, so a total of 150000 with 100000
                            // cash transfers 50000.
                            tb_bank bankSelected = new tb_bank();
                            Random ran = new Random();
                            var nonMainBanks = banks.Where(x => !x.ismain);
                            if (nonMainBanks.Any())
                            {
                                var arr_bnk = nonMainBanks.ToArray();
                                bankSelected = arr_bnk[ran.Next(0, arr_bnk.Length)];
                                bill.invoicepaymethod = "Tiền mặt/Chuyển khoản";
                                bill.billtransfer = bill.billtotalamount - bill.billcash;
                                bill.invoicebanknumber = bankSelected.banknumber;
                                bill.invoicebankcode = bankSelected.bankcode;
                                // The QR key is a hash of the time, the buyer, the amount, the
                                // note, the bank number and every line. The hash is cut to its
                                // first 15 characters and passed as the transfer content.
                                bill.billqrkey = $"{DateTime.Now}{bill.billbuyer}{bill.billbuyercode}{bill.billtransfer}{bill.billnote}{bill.invoicebanknumber}";
                                foreach (var it in billdetals)
                                {
                                    bill.billqrkey += $"{it.billdetalitemcode}{it.billdetalitemquantity}{it.billdetalitemtotalamount}";
                                }
                                bill.billqrkey += DateTime.Now.ToString();
                                bill.billqrkey = Crypt.sha256(bill.billqrkey);
                                if (bill.billqrkey.Length > 15)
                                {
                                    bill.billqrkey = bill.billqrkey.Substring(0, 15);
                                }
                                // The tab enters the waiting state only when the QR was actually
                                // shown. A busy display leaves NotWaitCharge as it was.
                                if (ShowQr(bill.billqrkey, bankSelected, bill.billtransfer))
                                {
                                    NotWaitCharge = false;
                                }
                            }
                            else
                            {
                                MessageBox.Show("Chưa cài đặt bank cho tài khoản!!!");
                                NotWaitCharge = true;
                            }
                        }
                    }
                    else
                    {
                        IsKhachDuaFocused = !IsKhachDuaFocused;
                    }
                }
                else if (billdetals.Where(x => x.billdetalitemtotalamount == 0).Any())
                {
                    // Zero-price lines include unknown items and shortfall lines, so these checks
                    // keep such lines out of any saved sale.
                    MessageBox.Show("Có thuốc giá bằng 0", "Cảnh báo");
                }
                else if (billdetals.Where(x => x.billdetalstoredetalid == Guid.Empty).Any())
                {
                    MessageBox.Show("Không có kho", "Cảnh báo");
                }
                else if (bill.invoicepaymethod == "Chuyển khoản")
                {
                    // Full transfer picks the bank by contract data. When every line has a
                    // contract id, the main bank is used. When any line lacks one, a random
                    // non-main bank is used. If the needed kind of bank is not set up, the method
                    // shows a message and stops.
                    tb_bank bankSelected = new tb_bank();
                    if (!billdetals.Where(x => x.contractdataid == Guid.Empty).Any())
                    {
                        var mainBanks = banks.Where(x => x.ismain);
                        if (mainBanks.Any())
                        {
                            bankSelected = mainBanks.First();
                        }
                        else
                        {
                            MessageBox.Show("Chưa cài đặt main bank cho tài khoản!!!");
                            NotWaitCharge = true;
                            return;
                        }
                    }
                    else
                    {
                        Random ran = new Random();
                        var nonMainBanks = banks.Where(x => !x.ismain);
                        if (nonMainBanks.Any())
                        {
                            var arr_bnk = nonMainBanks.ToArray();
                            bankSelected = arr_bnk[ran.Next(0, arr_bnk.Length)];
                        }
                        else
                        {
                            MessageBox.Show("Chưa cài đặt bank cho tài khoản!!!");
                            NotWaitCharge = true;
                            return;
                        }
                    }
                    // The whole total is transferred. The key and QR are built the same way as in
                    // the mixed branch.
                    bill.billtransfer = bill.billtotalamount;
                    bill.invoicebanknumber = bankSelected.banknumber;
                    bill.invoicebankcode = bankSelected.bankcode;
                    bill.billqrkey = $"{DateTime.Now}{bill.billbuyer}{bill.billbuyercode}{bill.billtotalamount}{bill.billnote}{bill.invoicebanknumber}";
                    foreach (var it in billdetals)
                    {
                        bill.billqrkey += $"{it.billdetalitemcode}{it.billdetalitemquantity}{it.billdetalitemtotalamount}";
                    }
                    bill.billqrkey += DateTime.Now.ToString();
                    bill.billqrkey = Crypt.sha256(bill.billqrkey);
                    if (bill.billqrkey.Length > 15)
                    {
                        bill.billqrkey = bill.billqrkey.Substring(0, 15);
                    }
                    if (ShowQr(bill.billqrkey, bankSelected, bill.billtotalamount))
                    {
                        NotWaitCharge = false;
                    }
                }
                else
                {
                    // Cash sale: stock is checked again just before saving. The ids returned are
                    // the batches that no longer have enough stock, and their line names are
                    // listed, joined by ";".
                    var stids = tb_storedetal.checkstoredetalquantity(billdetals.ToList());
                    if (stids.Length > 0)
                    {
                        var stnames = billdetals.Where(x => stids.Contains(x.billdetalstoredetalid)).Select(x => x.billdetalitemname);
                        MessageBox.Show(String.Join(";", stnames) + " không còn đủ số lượng\r\nMời nhập lại", "Cảnh báo", MessageBoxButton.OK);

                    }
                    else
                    {
                        // The bill is saved only here and in the two confirm commands. An empty
                        // result counts as a failure.
                        var rs = tb_bill.insertBillBanHang(bill, billdetals.ToList());

                        if (rs.Any())
                        {
                            if (IsPrint == "True")
                            {
                                // The print preview opens modally, so loadNew runs only after it
                                // closes.
                                DocBillPos billref = new DocBillPos(rs.First().billid, new Guid());
                                WindowPrinterpriview sp = new WindowPrinterpriview(billref, true, 1);
                                sp.ShowDialog();
                            }
                            loadNew();
                        }
                        else
                        {
                            MessageBox.Show("Lỗi thêm hóa đơn");
                        }
                    }
                }
            }
            #endregion .

        }
        /// <summary>
        /// Confirms a pending QR payment. It can run only while waiting, when NotWaitCharge is
        /// false. The cash part stays and the rest is recorded as transferred, so 150000 with
        /// 100000 cash records 50000 and a zero change.
        /// </summary>
        public ICommand payCharge => new RelayCommand(obj =>
        {
            string IsPrint = obj.ToString();//Kiểm tra có in hóa đơn hay k

            bill.billchange = 0;
            bill.billtransfer = bill.billtotalamount - bill.billcash;
            var rs = tb_bill.insertBillBanHang(bill, billdetals.ToList());

            if (rs.Any())
            {
                if (IsPrint == "True")
                {
                    DocBillPos billref = new DocBillPos(rs.First().billid, new Guid());
                    WindowPrinterpriview sp = new WindowPrinterpriview(billref, true, 1);
                    sp.ShowDialog();
                }
                ClearQr();
                loadNew();
            }
            else
            {
                MessageBox.Show("Lỗi thêm hóa đơn");
                // A failed save keeps the tab waiting, so the user can retry or cancel.
                NotWaitCharge = false;
            }
        }, arg => !NotWaitCharge);
        /// <summary>
        /// Like payCharge, but first lets the user choose the bank account that receives the
        /// transfer. The chosen bank replaces the bank numbers set in PayItemsExec.
        /// </summary>
        public ICommand payChargeWithCustomAccount => new RelayCommand(obj =>
        {
            WindowChoseBank wd = new WindowChoseBank();
            WindowChoseBankVm vm = new WindowChoseBankVm(wd, warehouseid, new RelayCommand(obj2 =>
            {
                // The chooser passes an object array holding the selected bank first and the
                // dialog window second.
                object[] arr = (object[])obj2;
                tb_bank bankSelect = (tb_bank)arr[0];
                Window wd2 = arr[1] as Window;
                bill.invoicebanknumber = bankSelect.banknumber;
                bill.invoicebankcode = bankSelect.bankcode;
                // Setting DialogResult closes the dialog and makes ShowDialog below return true.
                wd2.DialogResult = true;
            }, arg => true));
            wd.DataContext = vm;
            // The sale is saved only when the dialog returns true. As in payCharge, the cash part
            // stays and the rest is recorded as a transfer.
            if (wd.ShowDialog().Value)
            {
                string IsPrint = obj.ToString();//Kiểm tra có in hóa đơn hay k
                bill.billchange = 0;
                bill.billtransfer = bill.billtotalamount - bill.billcash;
                var rs = tb_bill.insertBillBanHang(bill, billdetals.ToList());

                if (rs.Any())
                {
                    if (IsPrint == "True")
                    {
                        DocBillPos billref = new DocBillPos(rs.First().billid, new Guid());
                        WindowPrinterpriview sp = new WindowPrinterpriview(billref, true, 1);
                        sp.ShowDialog();
                    }
                    ClearQr();
                    loadNew();
                }
                else
                {
                    MessageBox.Show("Lỗi thêm hóa đơn");
                    NotWaitCharge = false;
                }
            };
        }, arg => bill.billimportagentid != Guid.Empty && !String.IsNullOrEmpty(bill.billbuyer) && billdetals.Count > 0 && !NotWaitCharge);
        /// <summary>
        /// Payment needs an import agent id, a buyer name and at least one line, and no QR may
        /// already be pending.
        /// </summary>
        private bool CanPayItems(object arg)
        {
            return bill.billimportagentid != Guid.Empty && !String.IsNullOrEmpty(bill.billbuyer) && billdetals.Count > 0 && NotWaitCharge;
        }
        public ICommand cancelItems => new RelayCommand(CancelItemsExec, CanCancelItems);
        public ICommand CommandAddCustomer => new RelayCommand(obj =>
        {
            new CTCustomer().ShowDialog();
            customers = tb_customer.getAll();
            // After the customer dialog closes, the list is reloaded and its last entry is
            // selected.
            customer = customers.Last();
        }, arg => true);
        /// <summary>
        /// Opens the same editor as the quantity command to set a new unit price, seeded from the
        /// line's storedetalitemprice with no upper bound. The line total is the new price times
        /// the line quantity. It is allowed only for account types below 3.
        /// </summary>
        public ICommand editItemPrice => new RelayCommand(obj =>
        {
            int index = billdetals.IndexOf(billdetal);
            WindowEditQuantity wd = new WindowEditQuantity();
            wd.Owner = Application.Current.MainWindow;
            WindowEditQuantityVM vm = new WindowEditQuantityVM(wd, (double)billdetals[index].storedetalitemprice, double.MaxValue);
            vm.SaveItemQuantity = new RelayCommand(obj2 =>
            {
                billdetals[index].billdetalitemprice = (decimal)vm.itemQuantity;
                billdetals[index].billdetalitemtotalamount = (decimal)(vm.itemQuantity * billdetal.billdetalitemquantity);
                vm.wd?.Close();
            }, vm.CanSaveItemQuantity);
            wd.DataContext = vm;
            wd.ShowDialog();
            Billdetals_CollectionChanged(null, null);
        }, CanEditItemPrice);
        private bool CanCancelItems(object arg)
        {
            return true;
        }
        /// <summary>
        /// While waiting, this cancels only the QR and returns to editing with the lines kept.
        /// Otherwise it discards the whole sale and starts a new one.
        /// </summary>
        private void CancelItemsExec(object obj)
        {
            if (!NotWaitCharge)
            {
                ClearQr();
                bill.billtransfer = 0;
                NotWaitCharge = true;
            }
            else
            {
                loadNew();
            }
        }

        public UCBanThuoc wd { get; private set; }
        /// <summary>
        /// Builds the tab for one warehouse. warehouseid is set before init runs. The view's
        /// DataContext and the first reset wait for the view's Loaded event.
        /// </summary>
        public BanThuocViewModel(int _keystt, Guid _warehouse)
        {
            ShowSLConTrongKho = Config.getconfignumber(ConfigItem.ShowSLConTrongKho) == 1 ? Visibility.Visible : Visibility.Hidden;
            warehouseid = _warehouse;
            init();
            TabName = "Bán hàng";
            key = _keystt;
            wd = new UCBanThuoc();
            wd.Loaded += Wd_Loaded;
            apiHost = Application.Current.Properties["ApiHost"].ToString();
            TabItemColorBG = (Brush)FindResource.Find("SecundaryBlue");
            TabItemColor = (Brush)FindResource.Find("PrimaryBlue");
            // Subscribing here makes every add, remove or clear of lines recompute the totals and
            // cancel a pending QR.
            billdetals.CollectionChanged += Billdetals_CollectionChanged;
            // billdetalsfull is created here because the change handler reads its Count.
            billdetalsfull = new List<tb_billdetal>();
        }

        /// <summary>
        /// Unsubscribes after the first run, because WPF raises Loaded again each time the control
        /// rejoins the visual tree, and a repeat would reset the sale.
        /// </summary>
        private void Wd_Loaded(object sender, RoutedEventArgs e)
        {
            wd.DataContext = this;
            IsItemFocused = !IsItemFocused;
            loadNew();
            wd.Loaded -= Wd_Loaded;
        }
        /// <summary>
        /// Starts a fresh sale: a new bill for this warehouse and account with bill type 1 and cash
        /// payment, no lines, no tags and no QR. The first customer and first doctor are selected
        /// as defaults.
        /// </summary>
        private void loadNew()
        {
            NotWaitCharge = true;
            TabItemColor = (Brush)FindResource.Find("PrimaryBlue");
            ImgQrCode = null;
            item = null;
            bill = new tb_bill();
            itemtags.Clear();
            bill.warehouseid = warehouseid;
            bill.billuserid = Account.accountid;
            bill.billusername = Account.accountName;
            bill.billtypeid = 1;
            BillEHCString = "";
            billdetals.Clear();
            soluongString = "";
            if (customers.Any())
            {
                customer = customers.First();
            }
            if (docters.Any())
            {
                docter = docters.First();
            }
            bill.invoicepaymethod = "Tiền mặt";
            IsItemFocused = !IsItemFocused;
        }
        /// <summary>
        /// Recomputes the total, the amount in words and the VAT total from the lines. It also
        /// drops billdetalsfull and cancels any waiting QR, because a changed bill no longer
        /// matches the QR amount.
        /// </summary>
        private void Billdetals_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (billdetals != null)
            {
                TabItemColor = billdetals.Count > 0 ? (Brush)FindResource.Find("SecundaryCyan") : (Brush)FindResource.Find("PrimaryBlue");
                bill.billtotalamount = billdetals.Sum(x => x.billdetalitemtotalamount);
                // Totals above Int32.MaxValue skip the words conversion, because the value is cast
                // to int for it.
                if (bill.billtotalamount > Int32.MaxValue) bill.billtotalamountinwords = "can't convert";
                else
                    bill.billtotalamountinwords = Money.AmountInWords((int)bill.billtotalamount);
            }
            else
            {
                bill.billtotalamount = 0;
                bill.billtotalamountinwords = "";
            }
            bill.billtotalamountinwordsshow = bill.billtotalamountinwords;
            bill.billtotalamountvat = bill.billtotalamount;
            TotalAmout = bill.billtotalamount;
            if (billdetalsfull.Count > 0)
            {
                billdetalsfull.Clear();
            }
            // The device is cleared only while waiting. The flag and the on-screen image are reset
            // in every case.
            if (!NotWaitCharge)
            {
                ClearQr();
                bill.billtransfer = 0;
            }
            NotWaitCharge = true;
            ImgQrCode = null;
        }
        /// <summary>
        /// Renders the bank QR for the amount and content and sends it to the configured customer
        /// display. It returns false, and changes nothing, when that display still shows an unpaid
        /// QR. The on-screen image is set only on success.
        /// </summary>
        private bool ShowQr(string noidung, tb_bank bankSelected, decimal billtotalamount)
        {
            var bp = CusImg.GeneratorQR(bankSelected.getQRCode(billtotalamount, noidung));
            switch (BanThuocModel.selectShowQr)
            {
                case SelectShowQr.monitor7inch:
                    // With no QrBank device, the device step is skipped, but the QR still shows on
                    // screen and the method returns true.
                    if (BanThuocModel.QrBank != null)
                    {
                        if (BanThuocModel.QrBank.waitPay())
                        {
                            MessageBox.Show("Đang có đơn đang đợi thanh toán QR!!!");
                            return false;
                        }
                        BanThuocModel.QrBank.setIMG(CusImg.CreateBitmapImage(CusImg.GeneratorQR(bankSelected.getQRCode(billtotalamount, noidung))));
                    }
                    break;
                case SelectShowQr.typec35:
                    if (BanThuocModel.aX206Service.showimage)
                    {
                        MessageBox.Show("Đang có đơn đang đợi thanh toán QR!!!");
                        return false;
                    }
                    BanThuocModel.aX206Service.SetScreen(CusImg.imageToBytea(bp, BanThuocModel.aX206Service.DisplayWidth, BanThuocModel.aX206Service.DisplayHeight));
                    break;
                case SelectShowQr.comipsv2:
                    if (ExternalMonitorByCOM.showQr)
                    {
                        MessageBox.Show("Đang có đơn đang đợi thanh toán QR!!!");
                        return false;
                    }
                    ExternalMonitorByCOM.ShowPicture(bp);
                    break;
            }
            ImgQrCode = CusImg.BitmapToImageSource(bp);
            return true;
        }
        /// <summary>
        /// Removes the QR from the screen and resets the configured display to its idle state,
        /// blank or default.
        /// </summary>
        private void ClearQr()
        {
            ImgQrCode = null;
            switch (BanThuocModel.selectShowQr)
            {
                case SelectShowQr.monitor7inch:
                    if (BanThuocModel.QrBank != null)
                        BanThuocModel.QrBank.clearQR();
                    break;
                case SelectShowQr.typec35:
                    BanThuocModel.aX206Service.WhiteScreen();
                    break;
                case SelectShowQr.comipsv2:
                    ExternalMonitorByCOM.ShowDefault();
                    break;
            }
        }
        /// <summary>
        /// Price edits need a selected line with a positive quantity, no pending QR, and an account
        /// type below 3.
        /// </summary>
        private bool CanEditItemPrice(object arg)
        {
            return billdetal?.billdetalitemquantity > 0 && NotWaitCharge && Account.accounttype < 3;
        }
    }
}
