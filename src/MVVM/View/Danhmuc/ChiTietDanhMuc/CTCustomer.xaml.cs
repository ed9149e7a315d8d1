/*
 * Dialog window for adding a customer: it builds a CTCustomerVM with itself as owner and binds it
 * as DataContext. The addCustomer command inserts the bound blank tb_customer and then closes that
 * window, and it can always run, so no field is checked first.
 */
using medicine.DataContext;
using medicine.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace medicine.MVVM.View.Danhmuc.ChiTietDanhMuc
{
	/// <summary>
	/// Interaction logic for CTCustomer.xaml
	/// </summary>
	public partial class CTCustomer : Window
	{
		public CTCustomerVM VM;
		public CTCustomer()
		{
			InitializeComponent();
			VM = new CTCustomerVM(this);
			DataContext = VM;
		}
	}
	public class CTCustomerVM : MVVM.Model.ModelBase
	{
		public Window Wd { get; set; }

		#region CTCustomerVM
		tb_customer _Customer;
		public tb_customer Customer { get => _Customer; set => SetProperty(ref _Customer, value); }
		#endregion

		#region commandCTCustomer
		public System.Windows.Input.ICommand addCustomer => new RelayCommand(obj =>
		{
			tb_customer.insertCustomer(Customer);
			Wd.Close();
		}, arg => true);

		#endregion
		public CTCustomerVM(System.Windows.Window _wd)
		{
			Wd = _wd;
			Customer = new tb_customer();
		}
	}
}
