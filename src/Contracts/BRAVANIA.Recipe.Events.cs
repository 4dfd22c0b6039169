// Recipe events of the equipment platform.
namespace BRAVANIA.Recipe.Events;

public sealed class RecipeChangedEvent
{
    public string? RecipeName { get; init; }
}
