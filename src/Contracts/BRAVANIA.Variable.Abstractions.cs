// Variable lookup contract of the equipment platform; the using program hands in the implementation.
namespace BRAVANIA.Variable.Abstractions;

public interface IVariableService
{
    bool TryGetValue(string path, out object? value);
}
