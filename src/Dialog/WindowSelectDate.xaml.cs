/*
 * A date-and-time picker whose view model creates its own window, binds itself to it in init and
 * shows it modally. The chosen moment is held as text in the pattern "HH:mm dd/MM/yyyy". Every
 * change to the text is parsed into Time. Buttons pass a label to the shortcut command, which
 * writes today or the previous day as text.
 */
using System;
using System.Windows;
using System.Windows.Input;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.Resources;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowSelectDate.xaml
    /// </summary>
    public partial class WindowSelectDate : Window
    {
        public WindowSelectDate()
        {
            InitializeComponent();
        }
    }

    public class WindowSelectDateVM : ModelBase
    {
        private Window _WD;
        private DateTime _Time;
        private string _TimeString;


        public Window WD
        {
            get => _WD;
            set => SetProperty(ref _WD, value);
        }

        public DateTime Time
        {
            get => _Time;
            set => SetProperty(ref _Time, value);
        }

        public string TimeString
        {
            get => _TimeString;
            set
            {
                SetProperty(ref _TimeString, value);
                if (value != null)
                {
                    // The first five characters are taken as the time and the text from index 6 as
                    // the date, skipping the space. So "00:00 dd/MM/yyyy" splits into "00:00" and
                    // "dd/MM/yyyy". The text needs at least six characters for both Substring
                    // calls.
                    if (Date.tryConvertDatetime(value.Substring(6), out DateTime v, value.Substring(0, 5)))
                        Time = v;
                    else
                        Time = DateTime.MinValue;
                }
            }
        }

        public ICommand CommandShortcutDays
        {
            get => new RelayCommand(
                (obj) =>
                {
                    string date = obj.ToString();
                    switch (date)
                    {
                        case "Hôm nay":
                            // DateTime.Today is at midnight, so the text always starts with
                            // "00:00".
                            TimeString = DateTime.Today.ToString("HH:mm dd/MM/yyyy");
                            break;
                        case "Hôm qua":
                            TimeString = DateTime.Today.AddDays(-1).ToString("HH:mm dd/MM/yyyy");
                            break;
                        // Any other label leaves the current text and Time unchanged.
                        default:
                            break;
                    }
                },
                b => true);


        }
        public ICommand CommandExect { get; set; }

        public WindowSelectDateVM()
        {
            // The window exists from construction, but it gets this view model as its DataContext
            // only when init runs.
            WD = new WindowSelectDate();
            TimeString = DateTime.Today.ToString("HH:mm dd/MM/yyyy");
        }
        public void init()
        {
            WD.DataContext = this;
            // ShowDialog blocks until the window closes, so a caller can read Time right after
            // init returns.
            WD.ShowDialog();
        }
    }
}
