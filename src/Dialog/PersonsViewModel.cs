/*
 * Builds a checkbox list for a dialog and filters it. Each constructor turns its source rows into
 * string-keyed dictionaries, adds an ischecked flag and an idchecked copy of the key column, and
 * keeps them whole in ItemsGoc. Items is the visible subset that the text search and the column
 * filters rebuild. init shows the dialog modally, so CommandExecute must be set before it is
 * called, and getSelecteds then reads the ticked ids.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.Resources;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace medicine.Dialog
{
    internal class PersonsViewModel : MVVM.Model.ModelBase
    {
        private string _SearchText;
        Window WD;
        private System.Collections.ObjectModel.ObservableCollection<dynamic> _Items;
        /// <summary>
        /// The data context is set before ShowDialog so bindings resolve when the window first lays
        /// out. ShowDialog blocks, so code after init runs only once the window is closed.
        /// </summary>
        public void init()
        {
            WD = new WindowCheckBoxs();
            WD.DataContext = this;
            WD.ShowDialog();

        }
        private void WindowCheckBoxs_Loaded(object sender, RoutedEventArgs e)
        {
           
            WD.Loaded -= WindowCheckBoxs_Loaded;
        }
        /// <summary>
        /// Each row from dcCore.query is used as a dictionary and gets the two extra keys. A result
        /// that already has an ischecked or idchecked column makes Add throw, and _indexkey must
        /// name one of its columns.
        /// </summary>
        public PersonsViewModel(ColumnDescriptor[] _columns, string _sql, string _indexkey, object data = null)
        {
            dcCore.query<object>(_sql, out var c, data);
            List<IDictionary<string, object>> doci = new List<IDictionary<string, object>>();
            foreach (var item in c)
            {
                var ert = item as IDictionary<string, object>;
                ert.Add("ischecked", false);
                ert.Add("idchecked", ert[_indexkey]);
                doci.Add(ert);
            }
            ItemsGoc = new List<dynamic>(doci);
            Items = new System.Collections.ObjectModel.ObservableCollection<dynamic>(ItemsGoc);
            Columns = new System.Collections.ObjectModel.ObservableCollection<ColumnDescriptor>(_columns);
            // Only filter-type columns get the filter command; the others keep whatever Command
            // they were given.
            foreach (ColumnDescriptor item in Columns.Where(x => x.ColumnType == ColumnType.filter))
            {
                item.Command = ExecuteColumnFilterCommand;
            }
        }
        /// <summary>
        /// Copies each object's public properties into an ExpandoObject by reflection. idchecked is
        /// added only when a property is named exactly _indexkey, so _indexkey must name a property
        /// for getSelecteds to read x.idchecked.
        /// </summary>
        public PersonsViewModel(ColumnDescriptor[] _columns, IEnumerable<object> dtrt, string _indexkey)
        {
            Columns = new System.Collections.ObjectModel.ObservableCollection<ColumnDescriptor>(_columns);
            foreach (ColumnDescriptor item in Columns.Where(x => x.ColumnType == ColumnType.filter))
            {
                item.Command = ExecuteColumnFilterCommand;
            }
            List<Object> dor = new List<object>();
            foreach (var item in dtrt)
            {
                IDictionary<string, object> person = new ExpandoObject();
                person.Add("ischecked", false);
                foreach (var prop in item.GetType().GetProperties())
                {
                    person.Add(prop.Name, prop.GetValue(item));
                    if (prop.Name == _indexkey)
                    { person.Add("idchecked", prop.GetValue(item)); }
                }

                dor.Add(person);
            }
            ItemsGoc = new List<object>(dor);
            Items = new System.Collections.ObjectModel.ObservableCollection<dynamic>(ItemsGoc);
        }
        /// <summary>
        /// Same conversion as the IEnumerable overload; a List&lt;object&gt; argument binds here,
        /// as the column filter's value list does.
        /// </summary>
        public PersonsViewModel(ColumnDescriptor[] _columns, List<object> dtrt, string _indexkey)
        {
            Columns = new System.Collections.ObjectModel.ObservableCollection<ColumnDescriptor>(_columns);
            foreach (ColumnDescriptor item in Columns.Where(x => x.ColumnType == ColumnType.filter))
            {
                item.Command = ExecuteColumnFilterCommand;
            }
            List<Object> dor = new List<object>();
            foreach (var item in dtrt)
            {
                IDictionary<string, object> person = new ExpandoObject();
                person.Add("ischecked", false);
                foreach (var prop in item.GetType().GetProperties())
                {
                    person.Add(prop.Name, prop.GetValue(item));
                    if (prop.Name == _indexkey)
                    { person.Add("idchecked", prop.GetValue(item)); }
                }

                dor.Add(person);
            }
            ItemsGoc = new List<object>(dor);
            Items = new System.Collections.ObjectModel.ObservableCollection<dynamic>(ItemsGoc);
        }
        public string SearchText
        {
            get => _SearchText;
            set
            {
                SetProperty(ref _SearchText, value, nameof(SearchText));
                fillter();
            }
        }
        /// <summary>
        /// Rebuilds Items from ItemsGoc rather than from the current Items, so each search starts
        /// over the full list and drops any column filter. A row is kept when hotro.contans matches
        /// the trimmed text against the value under any column's DisplayMember, which must be a key
        /// of every row. Null values are skipped, and break adds the row only once. Text such as "
        /// " trims to empty and shows every row.
        /// </summary>
        private void fillter()
        {
            string data = SearchText.Trim();
            if (string.IsNullOrEmpty(data))
            {
                Items = new System.Collections.ObjectModel.ObservableCollection<dynamic>(ItemsGoc);
                return;
            }
            List<IDictionary<string, object>> doci = new List<IDictionary<string, object>>();
            foreach (var item in ItemsGoc)
            {
                var ert = item as IDictionary<string, object>;
                foreach (ColumnDescriptor itm in Columns)
                {
                    if (ert[itm.DisplayMember] != null)
                        if (hotro.contans(ert[itm.DisplayMember].ToString(), data))
                        {
                            doci.Add(ert);
                            break;
                        }
                }

            }
            Items = new System.Collections.ObjectModel.ObservableCollection<dynamic>(doci);
        }
        /// <summary>
        /// Full row list that the search and the column filters rebuild Items from.
        /// </summary>
        List<dynamic> ItemsGoc { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<dynamic> Items
        {
            get => _Items;
            set
            {
                SetProperty(ref _Items, value, nameof(Items));
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<ColumnDescriptor> Columns { get; private set; }
        /// <summary>
        /// Checks every row in ItemsGoc, so rows hidden by a filter still count if they were ticked
        /// earlier. Returns their idchecked values in list order.
        /// </summary>
        public dynamic[] getSelecteds()
        {
            return ItemsGoc.Where(x => x.ischecked == true).Select(x => x.idchecked).ToArray();
        }
        public void Close()
        {
            WD.Close();
        }
        /// <summary>
        /// Assigned by the caller; the column filter sets it on its nested dialog to apply the
        /// ticked values.
        /// </summary>
        public ICommand CommandExecute { get; set; }
        public ICommand CommandSelectAll
        {
            get => new RelayCommand(obj => setChecked(true), arg => true);
        }
        public ICommand CommandDeselectAll
        {
            get => new RelayCommand(obj => setChecked(false), arg => true);
        }
        /// <summary>
        /// Ticks or unticks the rows the search shows. Query rows raise no change events, so Items
        /// is set again for the list to read the ticks.
        /// </summary>
        private void setChecked(bool value)
        {
            foreach (IDictionary<string, object> row in Items)
            {
                row["ischecked"] = value;
            }
            Items = new System.Collections.ObjectModel.ObservableCollection<dynamic>(Items);
        }

        public ICommand ExecuteColumnFilterCommand
        {
            get => new RelayCommand(obj =>
            {
                // obj là param được truyền từ Binding (Tên cột)
                string columnName = obj as string;
                if (!string.IsNullOrEmpty(columnName))
                {
                    // One row per distinct value of the column; the ticked values filter the list,
                    // and none ticked shows every row again.
                    var values = ItemsGoc.Select(x => (x as IDictionary<string, object>)[columnName]).Distinct()
                        .Select(v => (object)new { value = v }).ToList();
                    // The nested dialog lists objects with one value property, which the
                    // List<object> constructor copies into rows keyed value. Its single text
                    // column gets no filter command, so filters do not nest.
                    PersonsViewModel Vmrepresent = new PersonsViewModel(new[]
                    {
                        new ColumnDescriptor { HeaderText = columnName, DisplayMember = "value", ColumnType = ColumnType.text }
                    }, values, "value");
                    // Set before init because init blocks until the nested window closes.
                    Vmrepresent.CommandExecute = new RelayCommand(obj2 =>
                    {
                        object[] chosen = Vmrepresent.getSelecteds();
                        // Starts from ItemsGoc, so a column filter replaces the search result and
                        // any earlier column filter. Contains compares with Equals, so boxed
                        // numbers match by value: ticking 3 and 5 keeps rows whose column holds 3
                        // or 5.
                        Items = new System.Collections.ObjectModel.ObservableCollection<dynamic>(
                            ItemsGoc.Where(x => chosen.Length == 0 || chosen.Contains((x as IDictionary<string, object>)[columnName])));
                        Vmrepresent.Close();
                    }, arg => true);
                    Vmrepresent.init();
                }
            }, arg => true);
        }
        private void SetObjectProperty(string propertyName, object value, dynamic obj)
        {
            System.Reflection.PropertyInfo property = obj.GetType().GetProperty(propertyName);
            if (property != null)
            {
                property.SetValue(obj, value, null);
            }
        }

    }
}
