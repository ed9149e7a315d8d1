/*
 * View model for one button entry. It holds an icon geometry, a label, popup text and an attached
 * user control, each stored through SetProperty. It also offers commands that open the popup on
 * mouse-over and close it on mouse-leave, plus a click command that is supplied from outside.
 */
using medicine.Controls;
using medicine.MVVM;
using medicine.MVVM.Model;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace medicine.Dialog
{
    public class ButtonMain : ModelBase
    {
        private PathGeometry _Icon;
        public PathGeometry Icon { get { return _Icon; } set { SetProperty(ref _Icon, value); } }
        private string _NameBtn;
        public string NameBtn { get { return _NameBtn; } set { SetProperty(ref _NameBtn, value); } }
        private bool _PopupOpen;
        public bool PopupOpen { get { return _PopupOpen; } set { SetProperty(ref _PopupOpen, value); } }
        private string _PopupValue;
        public string PopupValue { get { return _PopupValue; } set { SetProperty(ref _PopupValue, value); } }
        /// <summary>
        /// Each read of these getters builds a fresh RelayCommand. Both commands can always execute
        /// and only toggle PopupOpen, so a popup bound to it follows the pointer.
        /// </summary>
        public ICommand CommandMouseOver { get { return new RelayCommand((obj) => { PopupOpen = true; }, (arg) => true); } }
        public ICommand CommandMouseLeave { get { return new RelayCommand((obj) => { PopupOpen = false; }, (arg) => true); } }
        private ICommand _CommandClick;
        public ICommand CommandClick { get { return _CommandClick; } set { SetProperty(ref _CommandClick, value); } }
        private UserControl _ControlValue;
        public UserControl ControlValue { get { return _ControlValue; } set { SetProperty(ref _ControlValue, value); } }

    }
}
