// Stand-in for Syncfusion's commercial WPF grid (SfDataGrid), a paid product that no registry here serves.
// It holds only what BRAVANIA.UI.Controls.SfDataGridToolTipGuard touches: a grid with a column collection and
// the auto-generation event, and columns with the sizing and tooltip/sort/filter/group settings. It draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Grid;

public class SfDataGrid : Control
{
    public Columns Columns { get; } = new();

    /// <summary>Raised for each column the grid generates itself; this stand-in generates none.</summary>
#pragma warning disable CS0067
    public event EventHandler<AutoGeneratingColumnArgs>? AutoGeneratingColumn;
#pragma warning restore CS0067
}

public class AutoGeneratingColumnArgs : EventArgs
{
    public AutoGeneratingColumnArgs(GridColumn column)
    {
        Column = column;
    }

    public GridColumn Column { get; set; }
}

public class Columns : ObservableCollection<GridColumn>
{
}

public class GridColumn : GridColumnBase
{
}

public abstract class GridColumnBase : DependencyObject
{
    public static readonly DependencyProperty MinimumWidthProperty =
        DependencyProperty.Register(nameof(MinimumWidth), typeof(double), typeof(GridColumnBase), new PropertyMetadata(double.NaN));

    public static readonly DependencyProperty MaximumWidthProperty =
        DependencyProperty.Register(nameof(MaximumWidth), typeof(double), typeof(GridColumnBase), new PropertyMetadata(double.NaN));

    public static readonly DependencyProperty WidthProperty =
        DependencyProperty.Register("Width", typeof(double), typeof(GridColumnBase), new PropertyMetadata(double.NaN));

    public double MinimumWidth
    {
        get => (double)GetValue(MinimumWidthProperty);
        set => SetValue(MinimumWidthProperty, value);
    }

    public double MaximumWidth
    {
        get => (double)GetValue(MaximumWidthProperty);
        set => SetValue(MaximumWidthProperty, value);
    }

    public string MappingName { get; set; } = string.Empty;
    public bool ShowToolTip { get; set; } = true;
    public bool AllowSorting { get; set; } = true;
    public bool AllowFiltering { get; set; } = true;
    public bool AllowGrouping { get; set; } = true;
}
