/*
 * Code-behind for the UCAdminTraHoadon user control; its constructor only calls
 * InitializeComponent to build the XAML-defined content.
 */
namespace medicine.MVVM.View
{
    using medicine.Controls;
    using medicine.DataContext;
    using medicine.MVVM.Model;
    using medicine.Properties;
    using medicine.Resources;
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for UCAdminTraHoadon.xaml
    /// </summary>
    public partial class UCAdminTraHoadon : UserControl
    {
        public UCAdminTraHoadon()
        {
            InitializeComponent();
        }
    }
}
