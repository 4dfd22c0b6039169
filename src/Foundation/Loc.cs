using System.Windows;

namespace BRAVANIA.UI.Foundation.Localization;

/// <summary>
/// Text lookup against the running Application's string resources. Callers run on the UI thread and
/// on pool threads alike, so off the application's thread, or without an Application or a string
/// under the key, the fallback is returned and nothing throws.
/// </summary>
public static class Loc
{
    public static string T(string key, string fallback)
    {
        var app = Application.Current;
        if (app is null || !app.Dispatcher.CheckAccess()) return fallback;
        return app.TryFindResource(key) as string ?? fallback;
    }
}
