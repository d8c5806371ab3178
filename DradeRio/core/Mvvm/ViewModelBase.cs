/*
 * Base for view models: property-change notification from BindableBase plus an injected NLog
 * logger.
 */
using NLog;
using Prism.Mvvm;

namespace DradeRio.core.Mvvm;

public abstract class ViewModelBase : BindableBase
{
    protected ViewModelBase(ILogger logger)
    {
        Logger = logger;
    }

    protected ILogger Logger { get; }
}
