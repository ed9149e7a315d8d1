/*
 * Shows a window whose view model offers a one-item integer list and a DataTemplate built in code.
 * The DataContext is assigned on Loaded rather than in the constructor, so bindings get the view
 * model only once the window has loaded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using medicine.MVVM.Model;
namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for Test.xaml
    /// </summary>
    public partial class test : Window
    {
        public testVM vm;
        public test()
        {
            InitializeComponent();
            vm = new testVM();
            Loaded += Test_Loaded;
        }

        private void Test_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = vm;
        }
    }

    public class testVM : ModelBase
    {

        private DataTemplate _temp;
        public DataTemplate temp
        {
            get => _temp;
            set
            {
                SetProperty(ref _temp, value, "temp");
            }
        }

        List<int> _soluong;

        public List<int> soluong
        {
            get => _soluong;
            set
            {
                SetProperty(ref _soluong, value, "soluong");
            }
        }

        public testVM()
        {

            soluong = new List<int>();
            soluong.Add(1);




            // The template's visual tree is a single Label with fixed content; every item it
            // renders gets its own Label made from this factory.
            FrameworkElementFactory label = new FrameworkElementFactory(typeof(Label));
            label.SetValue(Label.ContentProperty, "Đây là ví dụu");
            temp = new DataTemplate();
            temp.VisualTree = label;
        }
    }
}
