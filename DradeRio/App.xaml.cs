/*
 * Configures and starts the Prism application. The splash screen opens first in OnStartup and
 * stays up until OnInitialized, after the shell window has been resolved. Initialize sets up NLog
 * file logging before Prism registers the container types, so logging is ready before the logger
 * instance and the three dialogs are registered. Unhandled dispatcher exceptions are logged and
 * shown to the user.
 */
using DradeRio.core.Utils;
using DradeRio.ViewModels;
using DradeRio.Views;
using NLog.Targets;
using Prism.DryIoc;
using Prism.Ioc;
using Syncfusion.Licensing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

namespace DradeRio;
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : PrismApplication
{
    private readonly SplashScreen _splashScreen = new SplashScreen("Images/splashscreen.png");
    
    public App() : base()
    {
        SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
    }

    protected override Window CreateShell()
    {
        return Container.Resolve<MainWindow>();
    }

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterInstance<NLog.ILogger>(NLog.LogManager.GetLogger("DradeRio"));
        containerRegistry.RegisterDialog<AddCompetitie, AddCompetitieViewModel>();
        containerRegistry.RegisterDialog<CreateList, CreateListViewModel>();
        containerRegistry.RegisterDialog<DownloadList, DownloadListViewModel>();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        // False means the splash does not close by itself, so it stays up until OnInitialized
        // closes it.
        _splashScreen.Show(false);
        // Ensure the current directory is the same as the main executable
        string? exeRoot = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // Relative paths used later resolve against the executable's folder.
        if (exeRoot != null)
        {
            Environment.CurrentDirectory = exeRoot;
        }
        base.OnStartup(e);
    }

    protected override void Initialize()
    {
        // Runs before base.Initialize, which registers types and creates the shell.
        InitializeLogging();

        base.Initialize();
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // TimeSpan.Zero closes the splash immediately, without a fade-out.
        _splashScreen.Close(TimeSpan.Zero);
    }

    private static void InitializeLogging()
    {
        var config = new NLog.Config.LoggingConfiguration();
        // The log file rolls over above 1048576 bytes (1 MiB), and two archived files are kept.
        var logFile = new FileTarget("logfile")
        {
            FileName = FolderUtils.GetApplicationLogFilePath(),
            Layout = NLog.Layouts.Layout.FromString("${longdate} ${uppercase:${level}} ${message}${onexception:inner=${newline}${exception:format=tostring}}"),
            ArchiveAboveSize = 1048576,
            ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Rolling,
            MaxArchiveFiles = 2
        };
        // Trace and Debug messages are dropped; only Info through Fatal are written.
        config.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, logFile);
        NLog.LogManager.Configuration = config;
    }

    private void PrismApplication_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        var logger = NLog.LogManager.GetCurrentClassLogger();
        logger.Error(e.Exception, "An unhandled exception occurred.");

        MessageBoxHelper.ShowError(e.Exception.Message, "Error");
        // Marking the exception handled keeps the application running after the message box.
        e.Handled = true;
    }
}
