using System.Windows;
using System.Windows.Controls;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowChuyenKho.xaml
    /// </summary>
    public partial class WindowChuyenKho : Window
    {
        /// <summary>
        /// Plain view; all state and commands live in WindowChuyenKhoVm.
        /// </summary>
        public WindowChuyenKho()
        {
            InitializeComponent();
        }
    }
}
