/*
 * Window that only loads its markup; PersonsViewModel.init creates it, sets the view model as its
 * data context and shows it modally.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.Resources;
using System.Dynamic;
using System.Windows;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowCheckBoxs.xaml
    /// </summary>
    public partial class WindowCheckBoxs : Window
    {
        PersonsViewModel Vm;
        public WindowCheckBoxs()
        {
            InitializeComponent();
        }
    }
}
