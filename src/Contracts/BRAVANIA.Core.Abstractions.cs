// Dialog and toast contracts of the equipment platform; the using program hands in the implementations.
namespace BRAVANIA.Core.Abstractions;

public interface IMessageDialogService
{
    bool ShowConfirm(string message, string title);
}

public interface IToastService
{
    void Show(string message, ToastLevel level, int durationMs);
}

public enum ToastLevel
{
    Info,
    Warning,
    Error
}
