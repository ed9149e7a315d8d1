/*
 * Code-behind that builds its admin view model once in the constructor and binds it as DataContext
 * when the control loads.
 */
using Dapper;
using Npgsql;
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace medicine.MVVM.View
{
    /// <summary>
    /// Interaction logic for UCDongBo.xaml
    /// </summary>
    public partial class UCDongBo : UserControl
    {
        public UCAdminDongBoVM VM;
        public UCDongBo()
        {
            InitializeComponent();
            VM = new UCAdminDongBoVM();
            this.Loaded += UCAdminDongBo_Loaded;
        }

        private void UCAdminDongBo_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-added, which reassigns the same
            // instance.
            this.DataContext = VM;
        }
    }
}
