using System;
using System.Collections.Specialized;
using System.Windows;
using Syncfusion.UI.Xaml.Grid;

namespace BRAVANIA.UI.Controls;

public static class SfDataGridToolTipGuard
{
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(SfDataGridToolTipGuard),
            new PropertyMetadata(false, OnIsEnabledChanged));

    private const double DefaultMinimumColumnWidth = 72d;

    public static void SetIsEnabled(DependencyObject element, bool value) =>
        element.SetValue(IsEnabledProperty, value);

    public static bool GetIsEnabled(DependencyObject element) =>
        (bool)element.GetValue(IsEnabledProperty);

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not SfDataGrid grid)
            return;

        // Detaching first keeps repeated true values from attaching handlers twice; false simply
        // leaves them detached.
        grid.AutoGeneratingColumn -= OnAutoGeneratingColumn;
        INotifyCollectionChanged notify = grid.Columns;
        notify.CollectionChanged -= OnColumnsChanged;

        if ((bool)e.NewValue)
        {
            grid.AutoGeneratingColumn += OnAutoGeneratingColumn;
            notify.CollectionChanged += OnColumnsChanged;
            // Columns present before enabling raise no collection events, so they are handled
            // here.
            Guard(grid);
        }
    }

    private static void OnAutoGeneratingColumn(object? sender, AutoGeneratingColumnArgs e)
    {
        GuardColumn(e.Column);
    }

    private static void OnColumnsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems is not null)
        {
            foreach (var raw in e.NewItems)
            {
                if (raw is GridColumn column)
                    GuardColumn(column);
            }
        }

        // A Reset carries no new items, so the whole collection is walked again.
        if (e.Action == NotifyCollectionChangedAction.Reset && sender is Columns columns)
        {
            foreach (GridColumn column in columns)
                GuardColumn(column);
        }
    }

    private static void Guard(SfDataGrid grid)
    {
        foreach (GridColumn column in grid.Columns)
            GuardColumn(column);
    }

    internal static void GuardColumn(GridColumn column)
    {
        if (column is null)
            return;

        if (column.ReadLocalValue(GridColumnBase.MinimumWidthProperty) == DependencyProperty.UnsetValue &&
            column.ReadLocalValue(GridColumnBase.WidthProperty) == DependencyProperty.UnsetValue)
        {
            var minimumWidth = DefaultMinimumColumnWidth;
            // Example: a local maximum of 50 gives a minimum of 50; a maximum of 100 keeps 72.
            if (column.ReadLocalValue(GridColumnBase.MaximumWidthProperty) != DependencyProperty.UnsetValue
                && !double.IsNaN(column.MaximumWidth)
                && column.MaximumWidth > 0
                && minimumWidth > column.MaximumWidth)
            {
                minimumWidth = column.MaximumWidth;
            }

            // This makes the minimum a local value, so later passes over the same column skip this
            // branch.
            column.MinimumWidth = minimumWidth;
        }

        if (!string.IsNullOrWhiteSpace(column.MappingName))
            return;

        column.ShowToolTip = false;
        column.AllowSorting = false;
        column.AllowFiltering = false;
        column.AllowGrouping = false;
    }
}
