/*
 * Builds a GridView's columns from a collection of column-description objects supplied through
 * attached properties, then keeps those columns in step with later changes to that collection.
 * Setting ColumnsSource clears the grid and unhooks the old source's default view. It then
 * registers the grid in a static map from view to grids and creates one column per item, after a
 * leading checkbox column if enabled. The member-name properties are read only when columns are
 * created, so they must be set before ColumnsSource takes effect. A single CollectionChanged
 * handler per view replays adds, moves, removes, replacements and resets on every grid registered
 * for that view.
 */
using medicine.Converters;
using medicine.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace medicine.Controls
{

    public static class GridViewColumns
    {
        /// <summary>
        /// Any object is accepted and turned into its default collection view, so one list bound to
        /// several grids shares one view and one entry in the static map.
        /// </summary>
        public static readonly DependencyProperty ColumnsSourceProperty =
                DependencyProperty.RegisterAttached("ColumnsSource",
                typeof(object), typeof(GridViewColumns),
                new UIPropertyMetadata(null, ColumnsSourceChanged));

        /// <summary>
        /// Names the property on each column item whose value is cast to ColumnType; when left
        /// empty, the column is treated as text.
        /// </summary>
        public static readonly DependencyProperty ColumnTypeMemberProperty =
            DependencyProperty.RegisterAttached("ColumnTypeMember",
            typeof(string), typeof(GridViewColumns),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Names the property on each column item whose value becomes the header; header text
        /// ending in "filter" also gets a filter button.
        /// </summary>
        public static readonly DependencyProperty HeaderTextMemberProperty =
            DependencyProperty.RegisterAttached("HeaderTextMember",
            typeof(string), typeof(GridViewColumns),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Names the property on each column item that holds the binding path used against the row
        /// objects for that column's cells.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberMemberProperty =
            DependencyProperty.RegisterAttached("DisplayMemberMember",
            typeof(string), typeof(GridViewColumns),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Names a property on each column item holding an ICommand, used by the filter-type header
        /// button and by checkbox cells.
        /// </summary>
        public static readonly DependencyProperty ColumnCommandProperty =
            DependencyProperty.RegisterAttached("ColumnCommand",
            typeof(string), typeof(GridViewColumns),
            new UIPropertyMetadata(null));

        /// <summary>
        /// When true, a checkbox column sits at grid index 0, so source index n maps to grid column
        /// n + 1.
        /// </summary>
        public static readonly DependencyProperty ShowCheckboxColumnProperty =
            DependencyProperty.RegisterAttached("ShowCheckboxColumn",
            typeof(bool), typeof(GridViewColumns),
            new UIPropertyMetadata(false));

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static object GetColumnsSource(DependencyObject obj)
        {
            return obj.GetValue(ColumnsSourceProperty);
        }

        public static void SetColumnsSource(DependencyObject obj, object value)
        {
            obj.SetValue(ColumnsSourceProperty, value);
        }

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static string GetColumnTypeMember(DependencyObject obj)
        {
            return (string)obj.GetValue(ColumnTypeMemberProperty);
        }

        public static void SetColumnTypeMember(DependencyObject obj, string value)
        {
            obj.SetValue(ColumnTypeMemberProperty, value);
        }

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static string GetHeaderTextMember(DependencyObject obj)
        {
            return (string)obj.GetValue(HeaderTextMemberProperty);
        }

        public static void SetHeaderTextMember(DependencyObject obj, string value)
        {
            obj.SetValue(HeaderTextMemberProperty, value);
        }

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static string GetDisplayMemberMember(DependencyObject obj)
        {
            return (string)obj.GetValue(DisplayMemberMemberProperty);
        }

        public static void SetDisplayMemberMember(DependencyObject obj, string value)
        {
            obj.SetValue(DisplayMemberMemberProperty, value);
        }

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static string GetColumnCommand(DependencyObject obj)
        {
            return (string)obj.GetValue(ColumnCommandProperty);
        }

        public static void SetColumnCommand(DependencyObject obj, string value)
        {
            obj.SetValue(ColumnCommandProperty, value);
        }

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static bool GetShowCheckboxColumn(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowCheckboxColumnProperty);
        }

        public static void SetShowCheckboxColumn(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowCheckboxColumnProperty, value);
        }

        /// <summary>
        /// Shared by all grids: each default view maps to the grids built from it. Entries are
        /// created on first lookup and stay in the map even after their list becomes empty.
        /// </summary>
        static IDictionary<ICollectionView, List<GridView>> _gridViewsByColumnsSource =
                new Dictionary<ICollectionView, List<GridView>>();

        /// <summary>
        /// One converter instance is reused by the bindings of every money column.
        /// </summary>
        static IValueConverter moneyConvert = new MoneyConvert();
        /// <summary>
        /// Only GridView targets are handled. Columns are cleared first so neither the old columns
        /// nor an old checkbox column survive the switch.
        /// </summary>
        private static void ColumnsSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is GridView gridView)
            {
                gridView.Columns.Clear();

                if (e.OldValue != null)
                {
                    // The default view is looked up again for the old value; for the same
                    // collection it is the same view object, so it matches the key stored when it
                    // was attached.
                    var oldView = CollectionViewSource.GetDefaultView(e.OldValue);
                    if (oldView != null)
                        RemoveHandlers(gridView, oldView);
                }
                if (e.NewValue != null)
                {
                    var view = CollectionViewSource.GetDefaultView(e.NewValue);
                    if (view != null)
                    {
                        // The grid is registered before columns are built, so it receives later
                        // changes even if the source starts empty.
                        AddHandlers(gridView, view);
                        CreateColumns(gridView, view);
                    }
                }
            }
        }

        /// <summary>
        /// Creates and stores an empty list on first lookup, so callers always get a list back.
        /// </summary>
        private static List<GridView> GetGridViewsForColumnSource(ICollectionView columnSource)
        {
            if (!_gridViewsByColumnsSource.TryGetValue(columnSource,
                                                    out List<GridView> gridViews))
            {
                gridViews = new List<GridView>();
                _gridViewsByColumnsSource.Add(columnSource, gridViews);
            }
            return gridViews;
        }

        private static void AddHandlers(GridView gridView, ICollectionView view)
        {
            GetGridViewsForColumnSource(view).Add(gridView);
            // One subscription per view: the handler already updates every grid in its list.
            view.CollectionChanged -= ColumnsSource_CollectionChanged;
            view.CollectionChanged += ColumnsSource_CollectionChanged;
        }

        private static void CreateColumns(GridView gridView, ICollectionView view)
        {
            if (GetShowCheckboxColumn(gridView))
                gridView.Columns.Add(CreateColumnCheckbox(gridView));

            foreach (var item in view)
            {
                GridViewColumn column = CreateColumn(gridView, item);
                gridView.Columns.Add(column);
            }
        }

        /// <summary>
        /// Unsubscribes, drops the grid, and resubscribes only if other grids still use the view,
        /// so a shared view keeps one handler while any grid needs it.
        /// </summary>
        private static void RemoveHandlers(GridView gridView, ICollectionView view)
        {
            view.CollectionChanged -= ColumnsSource_CollectionChanged;
            GetGridViewsForColumnSource(view).Remove(gridView);
            if (GetGridViewsForColumnSource(view).Count > 0)
                view.CollectionChanged += ColumnsSource_CollectionChanged;
        }

        /// <summary>
        /// Turns each change into column edits at index first + source index on every grid sharing
        /// the view; e.g. with the checkbox column shown, an item added at source index 2 becomes
        /// grid column 3.
        /// </summary>
        private static void ColumnsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ICollectionView view = sender as ICollectionView;
            List<GridView> gridViews = GetGridViewsForColumnSource(view);
            // The lookup always returns a list; an empty one means no grid listens to this view
            // any more.
            if (gridViews == null || gridViews.Count == 0) return;

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:

                    foreach (GridView grid in gridViews)
                    {
                        // Source indexes skip the leading checkbox column.
                        int first = GetShowCheckboxColumn(grid) ? 1 : 0;
                        // CreateColumn runs once per grid, so each grid owns separate column
                        // objects built from its own member-name settings.
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            GridViewColumn column = CreateColumn(grid, e.NewItems[i]);
                            // Consecutive inserts keep the items in order: two items added at
                            // source index 1 without a checkbox column land at grid columns 1 and
                            // 2.
                            grid.Columns.Insert(first + e.NewStartingIndex + i, column);
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:

                    foreach (GridView grid in gridViews)
                    {
                        // The moving columns are collected by index before any removal, so the
                        // removals cannot shift what is read.
                        List<GridViewColumn> movingColumns = new List<GridViewColumn>();
                        int first = GetShowCheckboxColumn(grid) ? 1 : 0;
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            GridViewColumn column = grid.Columns[first + e.OldStartingIndex + i];
                            movingColumns.Add(column);
                        }
                        foreach (GridViewColumn column in movingColumns)
                            grid.Columns.Remove(column);
                        // Reinsertion uses the new index counted after removal; moving one item
                        // from 0 to 2 removes column 0 and inserts it at 2, or at 3 with the
                        // checkbox column.
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            GridViewColumn column = movingColumns[i];
                            grid.Columns.Insert(first + e.NewStartingIndex + i, column);
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (GridView grid in gridViews)
                    {
                        int first = GetShowCheckboxColumn(grid) ? 1 : 0;
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            // Removing at the same index deletes a consecutive run, because each
                            // removal shifts the next column down; two items at source index 1
                            // remove grid columns 1 and 2.
                            grid.Columns.RemoveAt(first + e.OldStartingIndex);
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:

                    foreach (GridView grid in gridViews)
                    {
                        int first = GetShowCheckboxColumn(grid) ? 1 : 0;
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            GridViewColumn column = CreateColumn(grid, e.NewItems[i]);
                            // The replacement is rebuilt from the new item and set in place, so
                            // neighbouring columns keep their indexes.
                            grid.Columns[first + e.NewStartingIndex + i] = column;
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:

                    foreach (GridView grid in gridViews)
                    {
                        // Reset carries no item details, so each grid is rebuilt from the view's
                        // current contents, checkbox column included when enabled.
                        grid.Columns.Clear();
                        CreateColumns(grid, sender as ICollectionView);
                    }
                    break;
            }
        }

        /// <summary>
        /// Each row must expose ischecked for the check state and idchecked for the checkbox
        /// content; both are bound against the row's DataContext.
        /// </summary>
        static GridViewColumn CreateColumnCheckbox(GridView gridView)
        {
            GridViewColumn column = new GridViewColumn();

            column.Header = "Check";
            DataTemplate cellTemplate = new DataTemplate();

            var cb = new FrameworkElementFactory(typeof(CheckBox));
            cb.SetBinding(ToggleButton.IsCheckedProperty, new Binding("ischecked"));
            cb.SetBinding(ContentControl.ContentProperty, new Binding("idchecked"));

            cellTemplate.VisualTree = cb;
            column.CellTemplate = cellTemplate;

            return column;
        }

        /// <summary>
        /// Reads the grid's member names, fetches the matching values from the column item by
        /// reflection, and shapes the column by ColumnType. Filter, checkbox and money columns
        /// return early with their own templates. Datetime, date, number and text fall through to a
        /// plain DisplayMemberBinding and the header handling below. With no display member, only
        /// the header is set.
        /// </summary>
        static GridViewColumn CreateColumn(GridView gridView, object columnSource)
        {
            GridViewColumn column = new GridViewColumn();
            string headerMember = GetHeaderTextMember(gridView);
            string displayMember = GetDisplayMemberMember(gridView);
            string columnTypeMember = GetColumnTypeMember(gridView);
            string command = GetColumnCommand(gridView);
            // Filled only in the filter paths; other columns never use it.
            DataTemplate headerTemplate = new DataTemplate();

            object headerValue = null;
            if (!string.IsNullOrEmpty(headerMember))
            {
                headerValue = GetPropertyValue(columnSource, headerMember);
            }
            var columnType = ColumnType.text;
            if (!string.IsNullOrWhiteSpace(columnTypeMember))
            {
                // The named property must return a ColumnType value, since the result is unboxed
                // directly.
                columnType = (ColumnType)GetPropertyValue(columnSource, columnTypeMember);
            }
            string dataMemeber = null;
            if (!string.IsNullOrEmpty(displayMember))
            {
                // The item's display value is the binding path into each row; a non-string value
                // leaves dataMemeber null.
                dataMemeber = GetPropertyValue(columnSource, displayMember) as string;
                Binding bind = new Binding(dataMemeber);

                switch (columnType)
                {
                    // The header holds the text and a small button; the button runs the item's own
                    // command with the binding path as parameter, so the handler knows which
                    // column was clicked.
                    case ColumnType.filter:
                        FrameworkElementFactory grd = new FrameworkElementFactory(typeof(DockPanel));
                        FrameworkElementFactory lb = new FrameworkElementFactory(typeof(TextBlock));
                        lb.SetValue(TextBlock.TextProperty, headerValue.ToString());
                        lb.SetValue(DockPanel.DockProperty, Dock.Left);

                        FrameworkElementFactory btn = new FrameworkElementFactory(typeof(Button));
                        btn.SetValue(Button.ContentProperty, "▼");
                        btn.SetValue(Button.WidthProperty, 20.0);
                        btn.SetValue(Button.HeightProperty, 20.0);
                        btn.SetValue(Button.PaddingProperty, new Thickness(0));
                        btn.SetValue(DockPanel.DockProperty, Dock.Right);

                        if (!string.IsNullOrWhiteSpace(command))
                        {
                            btn.SetValue(Button.CommandProperty, (ICommand)GetPropertyValue(columnSource, command));
                        }
                        if (dataMemeber != null)
                            btn.SetValue(Button.CommandParameterProperty, dataMemeber);

                        grd.AppendChild(lb);
                        grd.AppendChild(btn);

                        headerTemplate.VisualTree = grd;

                        column.HeaderTemplate = headerTemplate;
                        column.DisplayMemberBinding = bind;
                        return column;

                    case ColumnType.checkbox:

                        DataTemplate cellTemplate = new DataTemplate();

                        column.Header = headerValue?.ToString();
                        FrameworkElementFactory cb = new FrameworkElementFactory(typeof(CheckBox));

                        // TwoWay with a PropertyChanged trigger writes each click straight back to
                        // the row object.
                        bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                        bind.Mode = BindingMode.TwoWay;
                        cb.SetBinding(ToggleButton.IsCheckedProperty, bind);

                        if (!string.IsNullOrWhiteSpace(command))
                        {
                            // CheckBox inherits ButtonBase, so Button.CommandProperty applies and
                            // the checkbox runs the item's command when clicked.
                            cb.SetValue(Button.CommandProperty, (ICommand)GetPropertyValue(columnSource, command));
                        }


                        cellTemplate.VisualTree = cb;
                        column.CellTemplate = cellTemplate;
                        return column;

                    case ColumnType.datetime:
                        // Day, month, four-digit year, then 24-hour hours and minutes.
                        bind.StringFormat = "dd/MM/yyyy HH:mm";
                        break;

                    case ColumnType.date:
                        bind.StringFormat = "dd/MM/yyyy";
                        break;
                    case ColumnType.money:
                        // Money cells use a right-aligned TextBlock template, and
                        // DisplayMemberBinding stays unset because GridView would use it instead
                        // of CellTemplate.
                        bind.Converter = moneyConvert;
                        cellTemplate = new DataTemplate();

                        column.Header = headerValue?.ToString();
                        FrameworkElementFactory tb = new FrameworkElementFactory(typeof(TextBlock));
                        tb.SetBinding(TextBlock.TextProperty, bind);

                        tb.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                        tb.SetValue(TextBlock.TextAlignmentProperty, System.Windows.TextAlignment.Right);
                        cellTemplate.VisualTree = tb;

                        column.SetValue(GridViewColumn.CellTemplateProperty, cellTemplate);
                        return column;
                    case ColumnType.number:
                        break;
                }
                column.DisplayMemberBinding = bind;
            }

            // For columns that fell through, header text ending in "filter" still gets a filter
            // header, but its command comes from the enclosing ListView's DataContext, not from
            // the column item.
            if (headerValue != null)
            {
                var hv = headerValue.ToString();
                if (hv.EndsWith("filter"))
                {
                    FrameworkElementFactory grd = new FrameworkElementFactory(typeof(DockPanel));
                    FrameworkElementFactory lb = new FrameworkElementFactory(typeof(TextBlock));
                    lb.SetValue(TextBlock.TextProperty, headerValue.ToString());

                    lb.SetValue(DockPanel.DockProperty, Dock.Left);

                    FrameworkElementFactory btn = new FrameworkElementFactory(typeof(Button));
                    btn.SetValue(Button.ContentProperty, "▼");
                    btn.SetValue(Button.WidthProperty, 20.0);
                    btn.SetValue(Button.HeightProperty, 20.0);
                    btn.SetValue(Button.PaddingProperty, new Thickness(0));
                    btn.SetValue(DockPanel.DockProperty, Dock.Right);

                    // FindAncestor at level 1 takes the nearest ListView above the header; its
                    // DataContext must expose ExecuteColumnFilterCommand.
                    Binding bindingCoammand = new Binding
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                                                      typeof(ListView), 1),
                        Path = new PropertyPath("DataContext.ExecuteColumnFilterCommand"),
                    };

                    btn.SetBinding(Button.CommandProperty, bindingCoammand);

                    // The binding path is the command parameter only when a display member was
                    // resolved; otherwise the command gets none.
                    if (dataMemeber != null)
                        btn.SetValue(Button.CommandParameterProperty, dataMemeber);

                    grd.AppendChild(lb);
                    grd.AppendChild(btn);

                    headerTemplate.VisualTree = grd;

                    column.HeaderTemplate = headerTemplate;
                }
                else
                    column.Header = hv;
            }
            else
                column.Header = headerValue;

            return column;
        }

        /// <summary>
        /// Reads a public instance property by name; returns null when the object is null or has no
        /// property of that name.
        /// </summary>
        private static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj != null)
            {
                var prop = obj.GetType().GetProperty(propertyName);
                if (prop != null)
                    return prop.GetValue(obj, null);
            }
            return null;
        }

    }
}
