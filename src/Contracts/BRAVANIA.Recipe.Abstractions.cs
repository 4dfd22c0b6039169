// Recipe contract of the equipment platform; the using program hands in the implementation.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BRAVANIA.Recipe.Abstractions;

public interface IRecipeService
{
    string? CurrentRecipeName { get; }
    Task<IReadOnlyList<string>> GetRecipeNamesAsync();
    Task<bool> SwitchRecipeAsync(string recipeName);
}
