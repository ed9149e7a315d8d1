/*
 * Builds the administrator's list of catalogue screens and tracks which one is selected; each
 * entry carries its own UserControl. The view creates a new view model on every Loaded event
 * because the handler is never removed. Each load therefore builds fresh entries and fresh
 * controls.
 */
namespace medicine.MVVM.View
{
    using medicine.DataContext;
    using medicine.MVVM.Model;
    using medicine.MVVM.View.Danhmuc;
    using medicine.MVVM.View.Danhmuc.ChiTietDanhMuc;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;

    public partial class UCAdminSystem : UserControl
    {
        private UCAdminSystemVM VM;

        public UCAdminSystem()
        {
            this.InitializeComponent();
            this.Loaded += UCAdminSystem_Loaded;
        }

        private void UCAdminSystem_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // This runs on every Loaded and replaces the DataContext each time the control is
            // loaded again.
            VM = new UCAdminSystemVM();
            this.DataContext = VM;
        }
    }

    public class UCAdminSystemVM : ModelBase
    {
        /// <summary>
        /// The entries are built once per view model, in the constructor.
        /// </summary>
        private List<QuanLyView> _Quanlys;

        /// <summary>
        /// list danh mục
        /// </summary>
        public List<QuanLyView> Quanlys
        {
            get { return _Quanlys; }
            set { SetProperty(ref _Quanlys, value); }
        }

        private QuanLyView _Quanly;

        /// <summary>
        /// danh mục hiện tại
        /// </summary>
        public QuanLyView Quanly
        {
            get { return _Quanly; }
            set { SetProperty(ref _Quanly, value);
            }
        }

        public UCAdminSystemVM()
        {
            Quanlys = new List<QuanLyView>();
            // Every entry is top level (quanlyid_master 0) and enabled, and quanlycanconfig keeps
            // its default of false. Each entry creates its control right away, not when it is
            // chosen.
            Quanlys.Add(new QuanLyView() { control = new UCDMItem(), quanlyenable = true, quanlyid = 1, quanlyid_master = 0, quanlyname = "Items" });
            // The represent entry exists only when applicationType is 1; otherwise id 2 is missing
            // and the ids run 1, 3, 4, 5.
            if (Resources.Account.applicationType == 1)
                Quanlys.Add(new QuanLyView() { control = new UCDMRepresent(), quanlyenable = true, quanlyid = 2, quanlyid_master = 0, quanlyname = "Trình dược viên" });
            Quanlys.Add(new QuanLyView() { control = new UCDMSupplier(), quanlyenable = true, quanlyid = 3, quanlyid_master = 0, quanlyname = "Nhà cung cấp" });
            Quanlys.Add(new QuanLyView() { control = new UCDMUser(), quanlyenable = true, quanlyid = 4, quanlyid_master = 0, quanlyname = "Tài khoản" });
            Quanlys.Add(new QuanLyView() { control = new UCDMItemTag(), quanlyenable = true, quanlyid = 5, quanlyid_master = 0, quanlyname = "Item tag" });
        }
    }

    /// <summary>
    /// Plain data for one entry with no change notification, so later changes to these properties
    /// do not reach existing WPF bindings.
    /// </summary>
    public class QuanLyView
    {
        public int quanlyid { get; set; }
        public string quanlyname { get; set; }
        public int quanlyid_master { get; set; }
        public bool quanlyenable { get; set; }
        public bool quanlycanconfig { get; set; }
        public UserControl control { get; set; }

        public static List<QuanLyView> getData(List<QuanLyView> qls)
        {
            List<QuanLyView> qlvs = new List<QuanLyView>();
            IEnumerable<QuanLyView> qls1 = qls.Where(x => x.quanlyid_master == 0);
            foreach (QuanLyView quanLyView in qls1)
            {
            }
            return qlvs;
        }
    }
}
