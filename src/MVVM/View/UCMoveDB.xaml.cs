/*
 * Builds its view model when constructed, but binds it as the data context only after the control
 * has loaded.
 */
using medicine.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace medicine.MVVM.View
{
    public partial class UCMoveDB : UserControl
    {
        public UCMoveDBVM VM;
        public UCMoveDB()
        {
            InitializeComponent();
            VM = new UCMoveDBVM();
            Loaded += UCMoveDB_Loaded;
        }

        private void UCMoveDB_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads the public VM field at load time, so a view model assigned to VM before
            // loading is the one that gets bound.
            DataContext = VM;
        }
    }
}
