/*
 * Implements a templated autocomplete box: a text box, a popup and a data grid are looked up by
 * name from the control template, and the typed text filters TestAutoCompleteItemSource through
 * each item's filter method into AutoCompleteItemSource before the popup opens. Text changes
 * either run the filter at once or, when DelayTimer is non-zero, restart a DispatcherTimer whose
 * tick runs it after the pause. A grid click, Tab or Return turns a row into SelectedItem, which
 * writes its ToString back into the text box and closes the popup. OnApplyTemplate must run before
 * any text, key or selection handling, because the three part fields stay null until then.
 */
using medicine.DataContext;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Data;
using System.Collections.ObjectModel;

namespace medicine.Controls
{
    public class AutoCompleteTextBox : Control
    {
        /// <summary>
        /// Pause in seconds before filtering; the timer interval is taken from it only once, on
        /// Loaded, while TextChanged checks it live, so 0 means filtering on every keystroke and
        /// 0.5 means 500 ms.
        /// </summary>
        public double DelayTimer
        {
            get { return (double)GetValue(DelayTimerProperty); }
            set { SetValue(DelayTimerProperty, value); }
        }

        /// <summary>
        /// Columns are copied into the grid only when the template is applied, so columns added
        /// afterwards do not show.
        /// </summary>
        public ObservableCollection<DataGridColumn> AutoCompleteColumns
        {
            get { return (ObservableCollection<DataGridColumn>)GetValue(AutoCompleteColumnsProperty); }
            set { SetValue(AutoCompleteColumnsProperty, value); }
        }

        /// <summary>
        /// Holds the current filtered list written by textchange; Tab and Return fall back to its
        /// first entry when no row is highlighted.
        /// </summary>
        public IEnumerable<object> AutoCompleteItemSource
        {
            get { return (IEnumerable<object>)GetValue(AutoCompleteItemSourceProperty); }
            set { SetValue(AutoCompleteItemSourceProperty, value); }
        }

        /// <summary>
        /// Full candidate list; every entry must implement filter, whose filter method decides
        /// matches and whose enter method decides a direct pick on Return.
        /// </summary>
        public IEnumerable<filter> TestAutoCompleteItemSource
        {
            get { return (IEnumerable<filter>)GetValue(TestAutoCompleteItemSourceProperty); }
            set { SetValue(TestAutoCompleteItemSourceProperty, value); }
        }

        /// <summary>
        /// OnSelectedItemChange is raised only when the value is set through this wrapper after the
        /// template is applied; a binding writes the dependency property directly and reaches only
        /// OnItemPropertyChanged.
        /// </summary>
        public object SelectedItem
        {
            get { return (object)GetValue(SelectedItemProperty); }
            set
            {
                SetValue(SelectedItemProperty, value);
                if (TXT_SEARCHINPUT != null)
                {
                    if (value != null)
                    {
                        TXT_SEARCHINPUT.Text = value.ToString();
                        // Puts the caret after the inserted text so further typing appends.
                        TXT_SEARCHINPUT.Select(TXT_SEARCHINPUT.Text.Length, 0);
                    }
                    else
                    {
                        TXT_SEARCHINPUT.Clear();
                    }

                    OnSelectedItemChange?.Invoke(this, new EventArgs());
                }
            }
        }

        public PlacementMode AutoCompletePlacement
        {
            get { return (PlacementMode)GetValue(AutoCompletePlacementDependencyProperty); }
            set { SetValue(AutoCompletePlacementDependencyProperty, value); }
        }

        public UIElement AutoCompletePlacementTarget
        {
            get { return (UIElement)GetValue(AutoCompletePlacementTargetDependencyProperty); }
            set { SetValue(AutoCompletePlacementTargetDependencyProperty, value); }
        }

        public double AutoCompleteHorizontalOffset
        {
            get { return (double)GetValue(AutoCompleteHorizontalOffsetDependencyProperty); }
            set { SetValue(AutoCompleteHorizontalOffsetDependencyProperty, value); }
        }

        public double AutoCompleteVerticalOffset
        {
            get { return (double)GetValue(AutoCompleteVerticalOffsetDependencyProperty); }
            set { SetValue(AutoCompleteVerticalOffsetDependencyProperty, value); }
        }

        public double AutoCompleteWidth
        {
            get { return (double)GetValue(AutoCompleteWidthDependencyProperty); }
            set { SetValue(AutoCompleteWidthDependencyProperty, value); }
        }

        public double AutoCompleteMinWidth
        {
            get { return (double)GetValue(AutoCompleteMinWidthDependencyProperty); }
            set { SetValue(AutoCompleteMinWidthDependencyProperty, value); }
        }

        public double AutoCompleteHeight
        {
            get { return (double)GetValue(AutoCompleteHeightDependencyProperty); }
            set { SetValue(AutoCompleteHeightDependencyProperty, value); }
        }

        public static readonly DependencyProperty AutoCompleteColumnsProperty = DependencyProperty.Register("AutoCompleteColumns", typeof(ObservableCollection<DataGridColumn>), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty AutoCompleteItemSourceProperty = DependencyProperty.Register("AutoCompleteItemSource", typeof(IEnumerable<object>), typeof(AutoCompleteTextBox));

        /// <summary>
        /// Default is null, and the callback keeps the text box in step whichever way the value
        /// changes.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(AutoCompleteTextBox), new PropertyMetadata(null, OnItemPropertyChanged));


        public static readonly DependencyProperty AutoCompletePlacementDependencyProperty = DependencyProperty.Register("AutoCompletePlacement", typeof(PlacementMode), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty AutoCompletePlacementTargetDependencyProperty = DependencyProperty.Register("AutoCompletePlacementTarget", typeof(UIElement), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty AutoCompleteHorizontalOffsetDependencyProperty = DependencyProperty.Register("AutoCompleteHorizontalOffset", typeof(double), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty AutoCompleteVerticalOffsetDependencyProperty = DependencyProperty.Register("AutoCompleteVerticalOffset", typeof(double), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty AutoCompleteWidthDependencyProperty = DependencyProperty.Register("AutoCompleteWidth", typeof(double), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty AutoCompleteMinWidthDependencyProperty = DependencyProperty.Register("AutoCompleteMinWidth", typeof(double), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty AutoCompleteHeightDependencyProperty = DependencyProperty.Register("AutoCompleteHeight", typeof(double), typeof(AutoCompleteTextBox));

        public static readonly DependencyProperty TestAutoCompleteItemSourceProperty = DependencyProperty.Register("TestAutoCompleteItemSource", typeof(IEnumerable<filter>), typeof(AutoCompleteTextBox));

        /// <summary>
        /// With no metadata the default is 0, so by default filtering runs on every change.
        /// </summary>
        public static readonly DependencyProperty DelayTimerProperty = DependencyProperty.Register("DelayTimer", typeof(double), typeof(AutoCompleteTextBox));


        /// <summary>
        /// Template parts; each is null until OnApplyTemplate finds it.
        /// </summary>
        private TextBox TXT_SEARCHINPUT;

        private Popup PUP_AC;

        private DataGrid DG_AC;

        /// <summary>
        /// Mirrors the new value into the text box without moving the caret or raising
        /// OnSelectedItemChange; before the template is applied it does nothing.
        /// </summary>
        private static void OnItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox autoCompleteTextBox = d as AutoCompleteTextBox;

            if (autoCompleteTextBox.SelectedItem == null)
                autoCompleteTextBox.TXT_SEARCHINPUT?.Clear();
            else
            {
                if (autoCompleteTextBox.TXT_SEARCHINPUT != null)
                    autoCompleteTextBox.TXT_SEARCHINPUT.Text = autoCompleteTextBox.SelectedItem.ToString();
            }
        }
        public event EventHandler OnSelectedItemChange;
        public AutoCompleteTextBox()
        {
            this.AutoCompleteColumns = new ObservableCollection<DataGridColumn>();
            // Created here rather than on Loaded so Return and TextChanged can stop or start it at
            // any time.
            timer = new DispatcherTimer();
            this.Loaded += AutoCompleteTextBox_Loaded;
        }

        #region "Init"

        /// <summary>
        /// Unsubscribes itself because Loaded fires again whenever the control re-enters the visual
        /// tree, which would otherwise add Timer_Tick a second time.
        /// </summary>
        private void AutoCompleteTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.timer.Interval = TimeSpan.FromSeconds(this.DelayTimer);
            this.timer.Tick += Timer_Tick;
            this.Loaded -= AutoCompleteTextBox_Loaded;
        }
        #endregion "Init"


        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping makes each pause in typing produce a single filter run.
            timer.Stop();
            textchange();
        }

        private void textchange()
        {
            // Clears the highlight so the next Down press starts at row 0.
            this.DG_AC.SelectedIndex = -1;

            if (SelectedItem != null && SelectedItem.ToString() != TXT_SEARCHINPUT.Text)
            {
                // Clearing the selection empties the box, so the user's edit is put back.
                string text = TXT_SEARCHINPUT.Text;
                this.SelectedItem = null;
                TXT_SEARCHINPUT.Text = text;
                TXT_SEARCHINPUT.Select(text.Length, 0);
            }
            // An empty box closes the list instead of showing every item.
            if (string.IsNullOrEmpty(TXT_SEARCHINPUT.Text))
            {
                this.PUP_AC.IsOpen = false;
            }
            else
            {
                // After a pick the text equals the selected item, so the list stays closed instead
                // of reopening on the text the pick itself wrote.
                if (SelectedItem?.ToString() == TXT_SEARCHINPUT.Text)
                {
                    this.PUP_AC.IsOpen = false;
                }

                else
                {
                            // Whitespace-only text, such as two spaces, shows the whole candidate
                            // list unfiltered.
                            if (string.IsNullOrWhiteSpace(TXT_SEARCHINPUT.Text))
                            {
                                this.AutoCompleteItemSource = this.TestAutoCompleteItemSource;
                            }
                            else
                            {
                                // Matches on trimmed text, so " abc " is tested as "abc"; a null
                                // candidate list gives an empty result and the popup still opens.
                                List<filter> Tlist = new List<filter>();
                                if (this.TestAutoCompleteItemSource != null)
                                {
                                    foreach (var item in this.TestAutoCompleteItemSource)
                                    {
                                        if (item.filter(TXT_SEARCHINPUT.Text.Trim()))
                                            Tlist.Add(item);
                                    }
                                } 

                                this.AutoCompleteItemSource = Tlist;
                            }
                    this.PUP_AC.IsOpen = true;
                }

            }
        }

        /// <summary>
        /// The template must supply a TextBox named TXT_SEARCHINPUT, a Popup named PUP_AC and a
        /// DataGrid named DG_AC, since the lookups use as and the following lines use the results
        /// at once.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Focus given to the control as a whole is passed on to the inner text box.
            this.GotFocus += AutoCompleteTextBox_GotFocus;
            this.TXT_SEARCHINPUT = this.Template.FindName("TXT_SEARCHINPUT", this) as TextBox;
            this.TXT_SEARCHINPUT.TextChanged += TXT_SEARCHINPUT_TextChanged;
            this.TXT_SEARCHINPUT.PreviewKeyDown += TXT_SEARCHINPUT_PreviewKeyDown;

            this.PUP_AC = this.Template.FindName("PUP_AC", this) as Popup;
            this.DG_AC = this.Template.FindName("DG_AC", this) as DataGrid;
            this.DG_AC.MouseLeftButtonUp += DG_AC_MouseLeftButtonUp;
            foreach (var column in AutoCompleteColumns)
                DG_AC.Columns.Add(column);
        }

        private void AutoCompleteTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.TXT_SEARCHINPUT.Focus();
        }

        /// <summary>
        /// A click with no row selected clears the selection; a row is taken only while the popup
        /// is open.
        /// </summary>
        private void DG_AC_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var obj = this.DG_AC.SelectedItem;
            if (obj == null)
            {
                this.SelectedItem = null;
            }
            else
            {
                if (this.PUP_AC.IsOpen == true)
                {
                    this.SelectedItem = obj;
                    this.PUP_AC.IsOpen = false;
                }
            }
        }

        private void TXT_SEARCHINPUT_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Down moves the highlight one row and scrolls it into view; after textchange reset it
            // to -1, the first press lands on row 0.
            if (e.Key == Key.Down)
            {
                if (this.DG_AC.Items.Count > 0)
                {
                    int index = this.DG_AC.SelectedIndex;

                    if (index < this.DG_AC.Items.Count)
                    {
                        this.DG_AC.SelectedIndex++;
                        this.DG_AC.ScrollIntoView(this.DG_AC.SelectedItem);
                    }
                }
            }
            else if (e.Key == Key.Up)
            {
                // Up stops at row 0 and never returns to no highlight.
                if (this.DG_AC.Items.Count > 0)
                {
                    int index = this.DG_AC.SelectedIndex;
                    if (index > 0)
                    {
                        this.DG_AC.SelectedIndex--;
                        this.DG_AC.ScrollIntoView(this.DG_AC.SelectedItem);
                    }



                }
            }
            else if (e.Key == Key.Tab)
            {
                // While the list is open, Tab is swallowed so focus stays in the box; with it
                // closed, Tab moves focus as usual and nothing is picked.
                if (PUP_AC.IsOpen)
                {
                    e.Handled = true;
                }

                // Takes the highlighted row, or else the first filtered item; for example typing
                // "ab" with three matches and no highlight picks the first of the three.
                var obj = this.DG_AC.SelectedItem;
                if (obj == null)
                {
                    if (this.AutoCompleteItemSource != null && this.AutoCompleteItemSource.Count() > 0)
                    {
                        obj = this.AutoCompleteItemSource.First(); //LẤY OBJ ĐẦU TIÊN NẾU NHƯ KHÔNG CHỌN GÌ CẢ
                    }
                }

                if (PUP_AC.IsOpen == true)
                {
                    this.SelectedItem = obj;
                    this.PUP_AC.IsOpen = false;
                }
            }
            else if (e.Key == Key.Return)
            {
                // Cancels any pending delayed filter run, since Return settles the selection now.
                timer.Stop();
                var box = sender as TextBox;
                // Return does nothing at all when no candidate list is set.
                if (TestAutoCompleteItemSource != null)
                {
                    if (!string.IsNullOrWhiteSpace(box.Text))
                    {
                        // Searches the full candidate list rather than the filtered one, and the
                        // first item whose enter returns true wins even when the popup is closed.
                        foreach (filter item in TestAutoCompleteItemSource)
                        {
                            if (item.enter(box.Text))
                            {
                                SelectedItem = item;
                                return;
                            }
                        }
                    }

                    var obj = this.DG_AC.SelectedItem;
                    if (obj == null)
                    {
                        // Return is marked handled only when no row is highlighted.
                        e.Handled = true;
                        if (this.AutoCompleteItemSource != null && this.AutoCompleteItemSource.Count() > 0)
                        {
                            obj = this.AutoCompleteItemSource.First(); //LẤY OBJ ĐẦU TIÊN NẾU NHƯ KHÔNG CHỌN GÌ CẢ
                        }
                    }

                    if (PUP_AC.IsOpen == true)
                    {
                        this.SelectedItem = obj;
                        this.PUP_AC.IsOpen = false;
                    }
                }
            }
        }

        private void TXT_SEARCHINPUT_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With no delay, every change filters immediately.
            if (DelayTimer == 0)
            {
                textchange();
            }
            else
            {
                // While an item is selected, the edit runs at once so a change that breaks the
                // selection clears it without waiting; this also covers the text change caused by
                // setting SelectedItem, which textchange answers by closing the popup.
                if (SelectedItem != null)
                {
                    textchange();
                    return;
                }
                else
                {
                    // Stop then Start restarts the countdown, so with 0.3 s and keys 0.1 s apart
                    // the filter runs once, 0.3 s after the last key.
                    timer.Stop();
                    timer.Start();
                }
            }
        }

        private DispatcherTimer timer;

        /// <summary>
        /// Reads the inner text box, so the template must already be applied.
        /// </summary>
        public string getText()
        {
            return TXT_SEARCHINPUT.Text;
        }

        /// <summary>
        /// Does nothing before the template is applied.
        /// </summary>
        public void ClosePopup()
        {
            if (PUP_AC != null)
                PUP_AC.IsOpen = false;
        }

        /// <summary>
        /// Moves keyboard focus to the inner text box; needs the template applied.
        /// </summary>
        public void focus()
        {
            TXT_SEARCHINPUT.Focus();
        }
    }
}
