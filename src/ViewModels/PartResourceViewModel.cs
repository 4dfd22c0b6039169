using BRAVANIA.Equipment.Parts;
using BRAVANIA.Equipment.States;
using BRAVANIA.UI.Foundation.Mvvm;
using BRAVANIA.Variable.Abstractions;

namespace BRAVANIA.UI.Controls.ViewModels;

/// <summary>
/// Path, Name and Type are copied once from the part at construction and never change; only State
/// raises change notifications for the screen.
/// </summary>
public sealed class PartResourceViewModel : ObservableObject
{
    private EquipmentState _state;

    public PartResourceViewModel(PartReference part, EquipmentState state)
    {
        Path = part.Path;
        Name = part.DisplayName;
        Type = part.Type;
        _state = state;
    }

    public string Path { get; }
    public string Name { get; }
    public string Type { get; }
    /// <summary>
    /// Assigning an equal state raises no change notification, since SetProperty compares first.
    /// </summary>
    public EquipmentState State
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }

    /// <summary>
    /// Only an <see cref="EquipmentState"/> held under the part's Path becomes the new State; a
    /// missing or differently typed value leaves State as it is.
    /// </summary>
    public void RefreshFromVariables(IVariableService variables)
    {
        if (variables.TryGetValue(Path, out var value) && value is EquipmentState state)
            State = state;
    }
}
