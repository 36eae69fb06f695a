// Replacement for Syncfusion's SfDataGrid (not served): a plain view holding its items and
// columns; no renderer draws it.
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer
    {
        None,
        Auto,
        Star
    }

    public class GridCell : ContentView
    {
        public static readonly BindableProperty ForegroundProperty = BindableProperty.Create(nameof(Foreground), typeof(Color), typeof(GridCell), Color.Default);

        public Color Foreground
        {
            get => (Color)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }
    }

    public class GridColumn : BindableObject
    {
        public string MappingName { get; set; }
        public string HeaderText { get; set; }
        public bool IsHidden { get; set; }
        /// <summary>
        /// The style of this column's cells, a Style for GridCell.
        /// </summary>
        public Style CellStyle { get; set; }
    }

    public class GridTextColumn : GridColumn
    {
    }

    public class GridDateTimeColumn : GridColumn
    {
        public string Format { get; set; }
    }

    public class Columns : ObservableCollection<GridColumn>
    {
    }

    public class SfDataGrid : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Columns Columns { get; } = new Columns();
        public ColumnSizer ColumnSizer { get; set; }
        /// <summary>
        /// Setting this changes nothing here, since no columns are ever made from ItemsSource,
        /// while SfDataGrid generates them from the items when it is true.
        /// </summary>
        public bool AutoGenerateColumns { get; set; } = true;
        public bool EnableDataVirtualization { get; set; }
    }
}
