// Part model of the equipment platform.
namespace BRAVANIA.Equipment.Parts;

public sealed class PartReference
{
    public string Path { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
}
