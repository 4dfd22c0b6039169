using System.Windows;

namespace BRAVANIA.UI.Controls.Example;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        BravaniaControlThemes.EnsureApplied();
    }
}
