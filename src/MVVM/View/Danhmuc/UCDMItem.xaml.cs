/*
 * Creates its own DMItemVM when constructed and sets it as the data context only once the control
 * has loaded, so bindings resolve against it after Loaded.
 */
using medicine.MVVM.Model;
using System.Windows;
using System.Windows.Controls;

namespace medicine.MVVM.View.Danhmuc
{
    /// <summary>
    /// Interaction logic for UCDMItem.xaml
    /// </summary>
    public partial class UCDMItem : UserControl
    {
        private DMItemVM VM;

        public UCDMItem()
        {
            InitializeComponent();
            VM = new DMItemVM();
            Loaded += UCDMItem_Loaded;
        }

        private void UCDMItem_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = VM;
        }

    }
}
