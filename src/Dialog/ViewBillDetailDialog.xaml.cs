using medicine.DataContext;
using medicine.Resources;

using Newtonsoft.Json;

using QRCoder;

using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace medicine.Dialog
{
    /// <summary>
    /// Mode the bill-detail dialog opens in. none is 0 and therefore the default; reordering
    /// changes the stored numbers.
    /// </summary>
    public enum ViewBilldetalNhap
    {
        none,//edit
        priceChange, //Đổi giá
        payBill,// Thanh toán
        payBillChietKhau //Thanh toán cả tiền và chiết khấu
    }
}
