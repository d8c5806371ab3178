// Stand-in for Prism (Prism.Core, Prism.Wpf, Prism.DryIoc), which NuGet does not serve here: the
// application start, the container (handed on to Microsoft.Extensions.DependencyInjection),
// commands, BindableBase and modal dialogs, with only what DradeRio calls.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;
using Prism.Services.Dialogs;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        private readonly PrismContainer _container = new();

        public IContainerProvider Container => _container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
            OnInitialized();
        }

        /// <summary>
        /// Builds the container, creates the shell and gives it its view model by name:
        /// X.Views.MainWindow gets X.ViewModels.MainWindowViewModel.
        /// </summary>
        protected virtual void Initialize()
        {
            // Only the dialog service is registered up front here, while Prism also registers its
            // region manager, event aggregator and other services.
            _container.RegisterInstance<IDialogService>(new DialogService(_container));
            RegisterTypes(_container);
            var shell = CreateShell();
            if (shell.DataContext == null)
            {
                // This stub always appends ViewModel, where Prism appends only Model to a view
                // name that already ends in View. A view model type that cannot be found throws
                // here, whereas Prism leaves the DataContext unset.
                var viewModelName = shell.GetType().FullName!.Replace(".Views.", ".ViewModels.") + "ViewModel";
                shell.DataContext = _container.Resolve(shell.GetType().Assembly.GetType(viewModelName, true)!);
            }
            MainWindow = shell;
        }

        protected virtual void OnInitialized() => MainWindow?.Show();

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        void RegisterInstance<T>(T instance) where T : class;

        /// <summary>Registers a dialog under the view's class name.</summary>
        void RegisterDialog<TView, TViewModel>();
    }

    internal class PrismContainer : IContainerProvider, IContainerRegistry
    {
        private readonly ServiceCollection _services = new();
        private IServiceProvider? _provider;

        internal Dictionary<string, (Type View, Type ViewModel)> Dialogs { get; } = new();

        public void RegisterInstance<T>(T instance) where T : class => _services.AddSingleton(instance);

        public void RegisterDialog<TView, TViewModel>() => Dialogs[typeof(TView).Name] = (typeof(TView), typeof(TViewModel));

        /// <summary>
        /// Every call constructs a new object of the asked type through ActivatorUtilities, filling
        /// only constructor parameters from registrations. Prism's container hands back a
        /// registered instance when asked for its type.
        /// </summary>
        public T Resolve<T>() => (T)Resolve(typeof(T));

        /// <summary>Creates the class through its constructor, filling its parameters from what was registered.</summary>
        internal object Resolve(Type type) =>
            ActivatorUtilities.CreateInstance(_provider ??= _services.BuildServiceProvider(), type);
    }
}

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute) => _execute = execute;

        /// <summary>
        /// CanExecute is always true and this event keeps no handlers, whereas Prism's
        /// DelegateCommand takes an optional canExecute delegate and raises the event on
        /// RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _execute((T)parameter!);
    }

    public class DelegateCommand : DelegateCommand<object?>
    {
        public DelegateCommand(Action execute) : base(_ => execute())
        {
        }
    }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None,
        OK
    }

    public interface IDialogParameters
    {
        /// <summary>The value under the key, or default when there is none.</summary>
        T GetValue<T>(string key);
    }

    public class DialogParameters : Dictionary<string, object>, IDialogParameters
    {
        public T GetValue<T>(string key) => TryGetValue(key, out var value) ? (T)value : default!;
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result, IDialogParameters? parameters = null)
        {
            Result = result;
            Parameters = parameters ?? new DialogParameters();
        }

        public ButtonResult Result { get; }
        public IDialogParameters Parameters { get; }
    }

    public interface IDialogAware
    {
        string Title { get; }
        event Action<IDialogResult> RequestClose;
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters? parameters, Action<IDialogResult> callback);
    }

    internal class DialogService : IDialogService
    {
        private readonly PrismContainer _container;

        public DialogService(PrismContainer container) => _container = container;

        /// <summary>
        /// Shows the registered view with its view model in a modal window owned by the main
        /// window; the callback gets the view model's result, or None when the user closed it.
        /// </summary>
        public void ShowDialog(string name, IDialogParameters? parameters, Action<IDialogResult> callback)
        {
            var (viewType, viewModelType) = _container.Dialogs[name];
            var view = (FrameworkElement)_container.Resolve(viewType);
            var viewModel = (IDialogAware)_container.Resolve(viewModelType);
            view.DataContext = viewModel;
            viewModel.OnDialogOpened(parameters ?? new DialogParameters());
            var window = new Window
            {
                Content = view,
                Title = viewModel.Title,
                Owner = Application.Current.MainWindow,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            IDialogResult result = new DialogResult(ButtonResult.None);
            viewModel.RequestClose += closeResult =>
            {
                result = closeResult;
                window.Close();
            };
            window.Closing += (_, e) => e.Cancel = !viewModel.CanCloseDialog();
            window.ShowDialog();
            viewModel.OnDialogClosed();
            callback(result);
        }
    }
}
