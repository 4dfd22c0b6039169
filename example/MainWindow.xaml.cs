using System.Windows;
using BRAVANIA.UI.Controls.ViewModels;
using CommunityToolkit.Mvvm.Input;

namespace BRAVANIA.UI.Controls.Example;

public partial class MainWindow : Window
{
    private readonly ExampleGuide _guide = new();

    public MainWindow()
    {
        InitializeComponent();
        Valve.ToggleCommand = new RelayCommand(() => Valve.IsOpen = !Valve.IsOpen);

        var bus = new ExampleEventBus();
        var equipment = new ExampleEquipment(bus);
        var log = new TraceLog();
        var cockpit = new EqpCockpitViewModel(new EqpCockpitHost
        {
            Equipment = equipment,
            FlowOrchestration = new ExampleFlow(equipment),
            MessageDialog = new MessageBoxDialog(),
            Toast = new StripToast(Strip),
            Logger = log,
            OperationLogger = log,
            Recipe = new ExampleRecipes(bus),
            EventBus = bus,
        });
        Cockpit.DataContext = cockpit;
        Closed += (_, _) => cockpit.Dispose();

        GuideHost.Bind(_guide, ContentRoot);
    }

    private void StartGuide_OnClick(object sender, RoutedEventArgs e) => _guide.Start();
}
