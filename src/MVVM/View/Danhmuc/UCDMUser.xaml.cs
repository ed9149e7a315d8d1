/*
 * Creates a UCDMUserVM in the constructor, keeps it in the public VM field and sets it as
 * DataContext, so the XAML bindings resolve against it.
 */
using medicine.DataContext;
using medicine.MVVM.Model;
using medicine.Resources;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Windows.Controls;

namespace medicine.MVVM.View.Danhmuc
{
    /// <summary>
    /// Interaction logic for UCDMUser.xaml
    /// </summary>
    public partial class UCDMUser : UserControl
    {
        public UCDMUserVM VM;
        public UCDMUser()
        {
            InitializeComponent();
            VM = new UCDMUserVM();
            DataContext = VM;
        }

    }
}
