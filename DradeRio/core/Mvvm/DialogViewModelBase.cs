/*
 * Base for dialog view models. It implements Prism's IDialogAware with hooks that do nothing and a
 * dialog that may always close. RaiseRequestClose wraps a button result and optional parameters in
 * a DialogResult for the dialog service.
 */
using NLog;
using Prism.Services.Dialogs;

namespace DradeRio.core.Mvvm;

public abstract class DialogViewModelBase : ViewModelBase, IDialogAware
{
    protected DialogViewModelBase(ILogger logger) : base(logger)
    {
    }

    public virtual string Title { get; set; } = "";

    public event Action<IDialogResult>? RequestClose;

    public virtual bool CanCloseDialog() => true;

    public virtual void OnDialogClosed()
    {
    }

    public virtual void OnDialogOpened(IDialogParameters parameters)
    {
    }

    protected void RaiseRequestClose(ButtonResult result, IDialogParameters? parameters = null) =>
        RequestClose?.Invoke(new DialogResult(result, parameters));
}
