/*
 * Code-behind for the admin window: its view model is created on the first Loaded event, which
 * then unhooks itself so it is not rebuilt, and the title-bar buttons close, maximize, restore or
 * minimize the window.
 */
using medicine.MVVM.View;
using medicine.Resources;
using System.Windows;

namespace medicine.Dialog
{
	/// <summary>
	/// Interaction logic for WindowAdmin.xaml
	/// </summary>
	public partial class WindowAdmin : Window
	{
		public WindowAdmin()
		{
			this.InitializeComponent();
			base.Loaded += this.WindowAdmin_Loaded;
		}

		private void WindowAdmin_Loaded(object sender, RoutedEventArgs e)
		{
			base.DataContext = new WindowAdminVM(this);
			base.Loaded -= this.WindowAdmin_Loaded;
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult is allowed only when the window was opened with ShowDialog;
			// otherwise WPF throws.
			base.DialogResult = true;
			base.Close();
		}

		private void btnRestore_Click(object sender, RoutedEventArgs e)
		{
			// Normal goes to Maximized; Maximized or Minimized goes back to Normal.
			if (base.WindowState == WindowState.Normal)
			{
				base.WindowState = WindowState.Maximized;
				return;
			}
			base.WindowState = WindowState.Normal;
		}

		private void btnMinimize_Click(object sender, RoutedEventArgs e)
		{
			base.WindowState = WindowState.Minimized;
		}
	}
}
