// Stand-in for the DevExpress WPF grid, which no registry here serves: only the members the
// program's XAML and code-behind use. A plain list of rows, one cell a column.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]

namespace DevExpress.Xpf.Core
{
    public class DXWindow : Window
    {
    }

    public static class DXGridDataController
    {
        /// <summary>
        /// Kept for the callers; this grid makes no threading checks.
        /// </summary>
        public static bool DisableThreadingProblemsDetection { get; set; }
    }
}

namespace DevExpress.Xpf.Grid
{
    using Grid = System.Windows.Controls.Grid;

    /// <summary>
    /// Shows each item as a row: the column's CellTemplate over an EditGridCellData, else the
    /// item's FieldName value as text.
    /// </summary>
    public class GridControl : ItemsControl
    {
        public GridControl()
        {
            Columns = new List<GridColumn>();
            Grid.SetIsSharedSizeScope(this, true);
        }

        public List<GridColumn> Columns { get; set; }

        public TableView View { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new Grid();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            Grid row = (Grid)element;
            row.Children.Clear();
            row.ColumnDefinitions.Clear();
            for (int i = 0; i < Columns.Count; i++)
            {
                GridColumn column = Columns[i];
                FrameworkElement cell;
                if (column.CellTemplate != null)
                {
                    cell = new ContentPresenter { ContentTemplate = column.CellTemplate, Content = new EditGridCellData(item) };
                }
                else
                {
                    cell = new TextBlock { Margin = new Thickness(4, 2, 4, 2) };
                    cell.SetBinding(TextBlock.TextProperty, new Binding(column.FieldName) { Source = item, Mode = BindingMode.OneWay });
                }
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "c" + i });
                Grid.SetColumn(cell, i);
                row.Children.Add(cell);
            }
        }
    }

    public class GridColumn
    {
        public string FieldName { get; set; }
        public object Header { get; set; }
        public string UnboundType { get; set; }
        public bool AllowEditing { get; set; }
        public DataTemplate CellTemplate { get; set; }
    }

    public class TableView
    {
        public bool AutoWidth { get; set; }
        public bool ShowGroupPanel { get; set; }
    }

    /// <summary>
    /// DataContext of a templated cell.
    /// </summary>
    public class EditGridCellData
    {
        public EditGridCellData(object row)
        {
            RowData = new RowData { Row = row };
        }

        public RowData RowData { get; private set; }
    }

    public class RowData
    {
        public object Row { get; set; }
    }
}
