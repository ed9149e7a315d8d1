/*
 * Shows the tender administration screen, creating its view model in the constructor and binding
 * it at once instead of waiting for Loaded.
 */
namespace medicine.MVVM.View
{
    using medicine.DataContext;
    using medicine.Dialog;
    using medicine.MVVM.Model;
    using medicine.Resources;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UCAdminTender.xaml
    /// </summary>
    public partial class UCAdminTender : UserControl
    {
        public UCAdminTenderVM VM;

        public UCAdminTender()
        {
            InitializeComponent();
            VM = new UCAdminTenderVM();
            this.DataContext = VM;
        }
    }
}
