/*
 * Merges three fallback style dictionaries for Syncfusion grid and combo box controls into the
 * application's resources, and does nothing when there is no current Application. A dictionary is
 * added only if no top-level merged dictionary already has the same Source, compared
 * case-insensitively by its original string, so repeated calls add nothing more.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace BRAVANIA.UI.Controls;

/// <summary>
/// 控件库自带的主题合并助手：把 Syncfusion 网格/下拉控件兜底样式字典
/// 合并进 Application 资源；没有 Application 时不做任何事。
/// </summary>
public static class BravaniaControlThemes
{
    private static readonly Uri SfDataGridStylesUri =
        new("pack://application:,,,/BRAVANIA.UI.Controls;component/Themes/SfDataGridStyles.xaml");

    private static readonly Uri SfTreeGridStylesUri =
        new("pack://application:,,,/BRAVANIA.UI.Controls;component/Themes/SfTreeGridStyles.xaml");

    private static readonly Uri SfComboBoxStylesUri =
        new("pack://application:,,,/BRAVANIA.UI.Controls;component/Themes/SfComboBoxStyles.xaml");

    /// <summary>幂等：按 Source 去重合并三个应用兜底字典。</summary>
    public static void EnsureApplied()
    {
        var app = Application.Current;
        if (app is null) return;
        Ensure(app.Resources.MergedDictionaries, SfDataGridStylesUri);
        Ensure(app.Resources.MergedDictionaries, SfTreeGridStylesUri);
        Ensure(app.Resources.MergedDictionaries, SfComboBoxStylesUri);
    }

    private static void Ensure(Collection<ResourceDictionary> dicts, Uri uri)
    {
        foreach (var existing in dicts)
        {
            // Merged dictionaries without a Source, such as ones built in code, are never treated
            // as matches, and nested merged dictionaries are not searched.
            if (existing.Source is not null &&
                string.Equals(existing.Source.OriginalString, uri.OriginalString,
                    StringComparison.OrdinalIgnoreCase))
                return;
        }

        // Setting Source loads the XAML at this point. Appended last, it takes precedence over
        // earlier merged dictionaries for the same key, while keys defined directly in the
        // application's resources still win.
        dicts.Add(new ResourceDictionary { Source = uri });
    }
}
