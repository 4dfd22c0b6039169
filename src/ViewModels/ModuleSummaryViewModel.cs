using System.Collections.Generic;
using System.Linq;
using BRAVANIA.Equipment.Abstractions;
using BRAVANIA.Equipment.States;

namespace BRAVANIA.UI.Controls.ViewModels;

/// <summary>
/// One module of a station card: its name and one part resource per part, all starting in the
/// state the card passes in.
/// </summary>
public sealed class ModuleSummaryViewModel
{
    public ModuleSummaryViewModel(IModule module, EquipmentState state)
    {
        Name = module.Name;
        Components = module.Parts.Select(part => new PartResourceViewModel(part, state)).ToList();
    }

    public string Name { get; }
    public IReadOnlyList<PartResourceViewModel> Components { get; }
}
