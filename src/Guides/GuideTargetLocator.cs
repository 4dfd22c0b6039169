using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace BRAVANIA.UI.Controls.Guides;

/// <summary>
/// Finds guide targets: elements that carry a non-empty attached <c>Key</c>, set in XAML as
/// <c>guides:GuideTargetLocator.Key="..."</c>. Keys compare ordinally.
/// </summary>
public sealed class GuideTargetLocator
{
    public static readonly DependencyProperty KeyProperty =
        DependencyProperty.RegisterAttached("Key", typeof(string), typeof(GuideTargetLocator), new PropertyMetadata(string.Empty));

    public static void SetKey(DependencyObject element, string value) => element.SetValue(KeyProperty, value);

    public static string GetKey(DependencyObject element) => (string)element.GetValue(KeyProperty);

    /// <summary>Searches the visual tree under root, root included, for the element with the key.</summary>
    public FrameworkElement? FindTarget(DependencyObject root, string key)
    {
        if (root is FrameworkElement element && string.Equals(GetKey(element), key, StringComparison.Ordinal))
            return element;

        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
        {
            var found = FindTarget(VisualTreeHelper.GetChild(root, i), key);
            if (found != null) return found;
        }

        return null;
    }

    /// <summary>
    /// Walks up from the clicked element to the first target. Content elements such as a Run have
    /// no visual parent, so their logical parent is taken instead.
    /// </summary>
    public FrameworkElement? FindNearestTarget(DependencyObject source)
    {
        for (DependencyObject? current = source; current != null;
             current = current is Visual or Visual3D ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
        {
            if (current is FrameworkElement element && !string.IsNullOrEmpty(GetKey(element)))
                return element;
        }

        return null;
    }

    /// <summary>Null when there is no element or it carries no key.</summary>
    public GuideTarget? ReadTarget(FrameworkElement? element)
    {
        var key = element == null ? null : GetKey(element);
        return string.IsNullOrEmpty(key) ? null : new GuideTarget(key);
    }

    public void BringIntoView(FrameworkElement target) => target.BringIntoView();
}

/// <summary>The guide target an element stands for.</summary>
public sealed record GuideTarget(string Key);
