/*
 * Backs the main window of a desktop app that hosts a socket server for scoreboard clients, keeps
 * a SQLite table of competitions, builds player lists and pushes them to a connected scoreboard.
 * Startup runs license initialisation and a license check in the constructor, which may replace
 * the window with an activation dialog, then the view's Loaded command creates tables, loads
 * competitions and starts a quiet update check. Starting the server validates the port, builds a
 * new server, hooks its events, and runs a listen task plus a polling loop that share the
 * IsRunning flag with StopServer. Player lists arrive from Prism dialogs into Players and
 * SpelerslijstTxt and are sent in 100-line packets. Trial licenses cap competitions at 2,
 * scoreboards at 2 and list length at 100.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DradeRio.core;
using DradeRio.core.Mvvm;
using DradeRio.core.SqlLite;
using Microsoft.Win32;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;
using Prism.Commands;
using Prism.Services.Dialogs;
using SQLite;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Timers.Timer;
using GalvaRel;
using DradeRio.core.Utils;
using DradeRio.License;
using DradeRio.Licensing;
using DradeRio.Server;
using LicenseSpring;

namespace DradeRio.ViewModels
{
    /// <summary>
    /// Prism commands and bound properties for the main window; background work reaches the bound
    /// collections through the WPF dispatcher.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Prism dialog service used for every list and competition dialog, by registered name.
        /// </summary>
        private readonly IDialogService _dialogService;
        private ICommand _loadedCmd;
        private ICommand _afsluitenCmd;
        private bool _isBusy;
        
        

        /// <summary>
        /// Update checker built in CheckForUpdates; StartUpdateProces and ShowUpdateInformation use
        /// it afterwards.
        /// </summary>
        private SparkleUpdater _sparkle;
        /// <summary>
        /// Set only when the quiet check reports UpdateAvailable; StartUpdateProces downloads its
        /// first entry.
        /// </summary>
        private List<AppCastItem> _updates;
        private UpdateInfo _updateInfo;
        private UpdateUi.UIFactory _uiFactory;
        private bool _updateBtnVisible;
        private ICommand _informatieCmd;
        private string _updateStatus;
        private ICommand _addCompetitieCommand;
        private ICommand _editCompetitieCommand;
        private ICommand _deleteCompetitieCommand;
        private ObservableCollection<SqlCompetitie> _competities;
        private SqlCompetitie _selectedCompetitie;
        private string _aantalCompetities;
        private ICommand _sendListCmd;
        private ICommand _sendListUsbCmd;
        private ICommand _makeListCmd;
        /// <summary>
        /// Player objects behind the current list; MakeListExecute replaces the instance, while the
        /// hand-made and edit paths clear and refill the same instance.
        /// </summary>
        private List<Spelers> Players = new List<Spelers>();
        private ICommand _saveListCmd;
        private ICommand _makeListByHandCmd;
        private ICommand _editDownloadedlistCmd;
        private string _spelerslijstTxt;
        private string _spelersLijstNaam;
        private string _aantalSpelers;
        private string _spelersTotaalTxt;
        /// <summary>
        /// A new instance is created on each start by SetupServer; its events are hooked there and
        /// unhooked in StopServer.
        /// </summary>
        private PrirorioServer Server;
        private ObservableCollection<Scoreborden> _scoreborden;
        private ObservableCollection<TextLine> _serverLog;
        private ICommand _startServerCmd;
        private ICommand _stopServerCmd;
        private ICommand _removeTableCmd;
        /// <summary>
        /// Default text of the port box; it is parsed and range-checked only when the server
        /// starts.
        /// </summary>
        private string _poort = "8000";
        /// <summary>
        /// Polling loop started by StartServer and awaited by StopServer after IsRunning goes
        /// false.
        /// </summary>
        private Task _updateTask;
        /// <summary>
        /// Listen task running Server.Start; StopServer closes the server before awaiting it.
        /// </summary>
        private Task _listenTask;
        /// <summary>
        /// Shared between the UI thread and the Update loop: true from a successful Open until
        /// StopServer, and it gates every send command.
        /// </summary>
        private bool IsRunning;
        private string _externalAddress;
        private string _status;
        private int _clientsConnected;
        private SolidColorBrush _statusColor;
        private Scoreborden _selectedScorebord;
        
        private bool _activerenBtnVisible;
        private bool _windowVisible;
        /// <summary>
        /// Configuration built for the license manager in InitializeLicenseSpring.
        /// </summary>
        private Configuration configuration = null;
        private string _statusTxt;
        private ICommand _activerenCmd;

        /// <summary>
        /// License setup runs before the dialog service is stored, so a failed check can hide the
        /// window or end the process before any other state is set.
        /// </summary>
        public MainWindowViewModel(NLog.ILogger logger, IDialogService dialogservice) : base(logger)
        {
            // Initialisation comes first so that CheckLicense reads the current license from a
            // configured license manager.
            InitializeLicenseSpring();
            CheckLicense();
            _dialogService = dialogservice;
            Logger.Info("Programma opgestart");
        }

        /// <summary>
        /// Each command property builds its DelegateCommand on first read and returns the cached
        /// instance afterwards.
        /// </summary>
        public ICommand LoadedCmd => _loadedCmd ?? (_loadedCmd = new DelegateCommand<RoutedEventArgs>(LoadedExecute));
        public ICommand AfsluitenCmd => _afsluitenCmd ?? (_afsluitenCmd = new DelegateCommand(AfsluitenExecute));
        public ICommand InformatieCmd => _informatieCmd ?? (_informatieCmd = new DelegateCommand(ShowUpdateInformation));
        public ICommand StartServerCmd => _startServerCmd ?? (_startServerCmd = new DelegateCommand(StartServer));
        public ICommand StopServerCmd => _stopServerCmd ?? (_stopServerCmd = new DelegateCommand(StopServer));
        public ICommand RemoveTableCmd => _removeTableCmd ?? (_removeTableCmd = new DelegateCommand(RemoveConnection));
        public ICommand AddCompetitieCommand =>
            _addCompetitieCommand ?? (_addCompetitieCommand = new DelegateCommand(AddCompetitieExecute));
        public ICommand EditCompetitieCommand =>
            _editCompetitieCommand ?? (_editCompetitieCommand = new DelegateCommand(EditCompetitieExecute));
        public ICommand DeleteCompetitieCommand =>
            _deleteCompetitieCommand ?? (_deleteCompetitieCommand = new DelegateCommand(DeleteCompetitieExecute));

        public ICommand SendListCmd => _sendListCmd ?? (_sendListCmd = new DelegateCommand(SendListExecute));

        public ICommand SendListUsbCmd => _sendListUsbCmd ?? (_sendListUsbCmd = new DelegateCommand(SendListUSBExecute));
        public ICommand MakeListCmd => _makeListCmd ?? (_makeListCmd = new DelegateCommand(MakeListExecute));
        public ICommand SaveListCmd => _saveListCmd ?? (_saveListCmd = new DelegateCommand(SaveListExecute));
        public ICommand MakeListByHandCmd => _makeListByHandCmd ?? (_makeListByHandCmd = new DelegateCommand(MakeListByHandExecute));
        public ICommand EditDownloadedlistCmd => _editDownloadedlistCmd ?? (_editDownloadedlistCmd = new DelegateCommand(EditDownloadedList));
        public ICommand ActiverenCmd => _activerenCmd ?? (_activerenCmd = new DelegateCommand(ActiverenExc));
        /// <summary>
        /// Created on first access so bindings and LoadCompetitieData always find a collection to
        /// fill.
        /// </summary>
        public ObservableCollection<SqlCompetitie> Competities => _competities ?? (_competities = new ObservableCollection<SqlCompetitie>());

        public ObservableCollection<Scoreborden> Scoreborden =>
            _scoreborden ?? (_scoreborden = new ObservableCollection<Scoreborden>());
        public ObservableCollection<TextLine> ServerLog => _serverLog ?? (_serverLog = new ObservableCollection<TextLine>());
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        public string ExternalAddress
        {
            get => _externalAddress;
            set => SetProperty(ref _externalAddress, value);
        }
        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }
        public int ClientsConnected
        {
            get => _clientsConnected;
            set => SetProperty(ref _clientsConnected, value);
        }
        public string Poort
        {
            get => _poort;
            set => SetProperty(ref _poort, value);
        }
        public SolidColorBrush StatusColor
        {
            get => _statusColor;
            set => SetProperty(ref _statusColor, value);
        }
        public Scoreborden SelectedScorebord
        {
            get => _selectedScorebord;
            set => SetProperty(ref _selectedScorebord, value);
        }
        public bool UpdateBtnVisible
        {
            get => _updateBtnVisible;
            set => SetProperty(ref _updateBtnVisible, value);
        }
        public string UpdateStatus
        {
            get => _updateStatus;
            set => SetProperty(ref _updateStatus, value);
        }
        public SqlCompetitie SelectedCompetitie
        {
            get => _selectedCompetitie;
            set => SetProperty(ref _selectedCompetitie, value);
        }
        public string AantalCompetities
        {
            get => _aantalCompetities;
            set => SetProperty(ref _aantalCompetities, value);
        }
        public string SpelerslijstTxt
        {
            get => _spelerslijstTxt;
            set => SetProperty(ref _spelerslijstTxt, value);
        }
        public string SpelersLijstNaam
        {
            get => _spelersLijstNaam;
            set => SetProperty(ref _spelersLijstNaam, value);
        }
        public string AantalSpelers
        {
            get => _aantalSpelers;
            set => SetProperty(ref _aantalSpelers, value);
        }
        public string SpelersTotaalTxt
        {
            get => _spelersTotaalTxt;
            set => SetProperty(ref _spelersTotaalTxt, value);
        }
        public bool WindowVisible
        {
            get => _windowVisible;
            set => SetProperty(ref _windowVisible, value);
        }
        public string StatusTxt
        {
            get => _statusTxt;
            set => SetProperty(ref _statusTxt, value);
        }
        public bool ActiverenBtnVisible
        {
            get => _activerenBtnVisible;
            set => SetProperty(ref _activerenBtnVisible, value);
        }


        #region Some Executes

        /// <summary>
        /// Runs once the view has loaded: table creation must precede the first read in
        /// LoadCompetitieData, and the update check is started without being awaited since
        /// CheckForUpdates is async void.
        /// </summary>
        private void LoadedExecute(RoutedEventArgs args)
        {
            CreateSQLTables();
            LoadCompetitieData();
            SetStatusColor();
            CheckForUpdates();
        }

        private void AfsluitenExecute()
        {
            Logger.Info("Programma afgesloten, instelling opgslagen");
            // Ends the process with exit code 0 at once, so the running server is not stopped
            // through StopServer first.
            Environment.Exit(0);
        }
        #endregion

        #region General 
        /// <summary>
        /// SQLite-net CreateTable creates the table when it is missing and otherwise leaves stored
        /// rows in place.
        /// </summary>
        private static void CreateSQLTables()
        {
            var d = new SQLiteConnection(SqlParameters.DatabasePath);
            d.CreateTable<SqlCompetitie>();
            d.Close();
        }

        /// <summary>
        /// Builds the update UI around the executable's own icon, then asks for the appcast without
        /// showing any window; the result only sets status text, button visibility and the stored
        /// update list.
        /// </summary>
        private async void CheckForUpdates()
        {
            // The entry assembly's module path is the running executable, whose associated icon
            // the update dialogs use.
            string myexe = System.Reflection.Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName;
            Icon appIcon = Icon.ExtractAssociatedIcon(myexe);
            _uiFactory = new UpdateUi.UIFactory(UpdateUi.IconUtilities.ToImageSource(appIcon))
            {
                HideSkipButton = true
            };
            // The Ed25519 checker with OnlyVerifySoftwareDownloads verifies signatures on
            // downloaded installers, using the given key text and key file name; TLS 1.2 is set
            // for the download connection.
            _sparkle =
                new SparkleUpdater(
                    "https://updates.example/Software/DradeRio/Latest/appcast.xml",
                    new Ed25519Checker(
                         SecurityMode.OnlyVerifySoftwareDownloads,
                        "/I8mdZ4E9ETvhTsH6a5t61vhVjlH7BSfg/fdqEfb7s0=",
                        "NetSparkle_Ed25519.pub"))
                {

                    UIFactory = _uiFactory,
                    SecurityProtocolType = System.Net.SecurityProtocolType.Tls12
                };
            // A quiet check fetches and compares versions without opening update windows; awaiting
            // it returns to the UI context, so the bound properties below are set on the UI
            // thread.
            _updateInfo = await _sparkle.CheckForUpdatesQuietly();

            // A null result leaves UpdateStatus and UpdateBtnVisible unchanged.
            if (_updateInfo != null)
            {
                switch (_updateInfo.Status)
                {
                    case NetSparkleUpdater.Enums.UpdateStatus.UpdateAvailable:
                        _updates = _updateInfo.Updates;
                        UpdateStatus = "Update beschikbaar";
                        Logger.Info("Update beschikbaar");
                        UpdateBtnVisible = true;
                        break;
                    case NetSparkleUpdater.Enums.UpdateStatus.UpdateNotAvailable:
                        UpdateBtnVisible = false;
                        UpdateStatus = "U heeft de laatste versie";
                        break;
                    case NetSparkleUpdater.Enums.UpdateStatus.UserSkipped:
                        UpdateStatus = "Update overgeslagen";
                        Logger.Info("Update overgeslagen");
                        UpdateBtnVisible = false;
                        break;
                    case NetSparkleUpdater.Enums.UpdateStatus.CouldNotDetermine:
                        UpdateStatus = "Controleren op update's mislukt...";
                        Logger.Error("Controleren op update's mislukt...");
                        UpdateBtnVisible = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Downloads the first entry of _updates, which CheckForUpdates fills only when an update
        /// was reported as available.
        /// </summary>
        private void StartUpdateProces()
        {
            Logger.Info("Update process gestart");
            _sparkle.InitAndBeginDownload(_updates.FirstOrDefault());
        }
        private IUpdateAvailable UpdateAvailableWindow { get; set; }
        /// <summary>
        /// Opens the updater's own update-needed window for the update found in the last check.
        /// </summary>
        private void ShowUpdateInformation()
        {
            Logger.Info("Update informatie bekeken");
            _sparkle.ShowUpdateNeededUI();
        }
        #endregion

        #region Main Window(Server) executes
        /// <summary>
        /// On the first press validates the port, builds and opens the server, then starts the
        /// listen task and the polling loop; when already running it only logs the active state
        /// again.
        /// </summary>
        private async void StartServer()
        {
            // A start while IsRunning is true must not create a second server, so the else branch
            // only writes a log line.
            if (!IsRunning)
            {
                ServerLog.Clear();
                // If the port is not a valid port number, SetupServer creates no server and nothing
                // is started.
                if (!await SetupServer()) return;


                try
                {
                    Server.Open();
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    // The port is in use or cannot be bound.
                    DisplayError(e.Message);
                    return;
                }
                // IsRunning is set before the update loop starts, since that loop ends as soon as
                // it reads false.
                IsRunning = true;
                // Server.Start runs on the thread pool so it does not block the UI; StopServer
                // awaits this task after Close.
                _listenTask = Task.Run(() => Server.Start());
                _updateTask = Task.Run(() => Update());
                // Invoke runs the log write and color change on the UI thread, since ServerLog and
                // StatusColor are bound to the view.
                Application.Current.Dispatcher.Invoke(() =>
                {

                    SolidColorBrush Col = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    WriteServerLogOutput("Server is actief", Col);
                    SetStatusColor();

                });

            }
            else
            {
                // Already-running case: the same message in dark green, with no change to server
                // state.
                SolidColorBrush Col = new SolidColorBrush(System.Windows.Media.Colors.DarkGreen);
                WriteServerLogOutput("Server is actief", Col);
            }
        }
        /// <summary>
        /// Returns false only for a bad port; otherwise it always builds the server and hooks its
        /// events, even when the IP lookup stored an error text.
        /// </summary>
        private async Task<bool> SetupServer()
        {
            SolidColorBrush Col = new SolidColorBrush(System.Windows.Media.Colors.Black);
            WriteServerLogOutput("Validatie socket...", Col);
            int socketPort;
            // Valid ports are whole numbers from IPEndPoint.MinPort to MaxPort (0 to 65535):
            // "8000" passes, while "70000" and "abc" fail.
            bool isValidPort = int.TryParse(Poort, out socketPort) && socketPort >= IPEndPoint.MinPort && socketPort <= IPEndPoint.MaxPort;
            if (!isValidPort)
            {
                DisplayError("Poort waarde is niet goed.");
                return false;
            }
            Col = new SolidColorBrush(System.Windows.Media.Colors.Black);
            WriteServerLogOutput("IP-adres verkrijgen...", Col);
            // The DNS lookup runs off the UI thread; ExternalAddress is set from that thread
            // inside GetExternalIp.
            await Task.Run(() => GetExternalIp());
            Col = new SolidColorBrush(System.Windows.Media.Colors.Black);
            WriteServerLogOutput("Instellen van de server...", Col);
            // IPAddress.Any accepts connections on every local interface at the chosen port.
            Server = new PrirorioServer(System.Net.IPAddress.Any, socketPort);
            Col = new SolidColorBrush(System.Windows.Media.Colors.Black);
            WriteServerLogOutput("Instellen van de events...", Col);
            // Handlers are added to each new server instance; StopServer removes the same three
            // from the instance it closes.
            Server.OnConnectionAccepted += Server_OnConnectionAccepted;
            Server.OnConnectionRemoved += Server_OnConnectionRemoved;
            Server.OnPackageReceived += Server_OnPackageReceived;
            return true;
        }
        /// <summary>
        /// Steps run in order: clear bound lists, flip IsRunning so the polling loop exits, close
        /// the server, await both tasks, then set the color and unhook events; nothing happens when
        /// the server is not running.
        /// </summary>
        private async void StopServer()
        {
            if (IsRunning)
            {
                // Scoreboard entries describe live connections, so they are dropped before the
                // server closes.
                if (Scoreborden.Count > 0) Scoreborden.Clear();
                if (ServerLog.Count > 0)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ServerLog.Clear();
                    });
                }

                // Clears the shown address so a stale value is not displayed after stopping.
                ExternalAddress = string.Empty;
                // Must precede awaiting _updateTask, because the polling loop only ends after it
                // reads false.
                IsRunning = false;
                ClientsConnected = 0;
                // Closing the server precedes awaiting _listenTask, the task that runs
                // Server.Start.
                Server.Close();
                await _listenTask;
                await _updateTask;
                SetStatusColor();
                // Unhooking after the tasks finish means no late event handler runs against the
                // cleared lists.
                Server.OnConnectionAccepted -= Server_OnConnectionAccepted;
                Server.OnConnectionRemoved -= Server_OnConnectionRemoved;
                Server.OnPackageReceived -= Server_OnPackageReceived;
                SolidColorBrush Col = new SolidColorBrush(System.Windows.Media.Colors.Red);
                WriteServerLogOutput("Server is gestop!", Col);
            }
        }
        /// <summary>
        /// Resolves the machine's own host name through DNS and shows one of its addresses; on any
        /// failure it shows an error text in the same property instead.
        /// </summary>
        private void GetExternalIp()
        {
            try
            {
                string stringip = "";
                IPHostEntry host;
                // Looks up the local machine's host entry, not an address seen from outside.
                host = Dns.GetHostEntry(Dns.GetHostName());
                // Each pass overwrites stringip, so the last address in AddressList is kept; an
                // empty list leaves the empty string.
                foreach (IPAddress ip in host.AddressList)
                {

                    stringip = ip.ToString();
                  

                }
                ExternalAddress = stringip;
               

              
            }
            catch
            {
                // The error text is stored in ExternalAddress itself, so the address box shows the
                // message.
                ExternalAddress = "Error verkrijgen IP address.";
            }
        }
        /// <summary>
        /// Runs on the thread pool from StartServer, polling every 5 ms until IsRunning goes false
        /// or the server reports it has stopped by itself.
        /// </summary>
        private void Update()
        {
            while (IsRunning)
            {
                // The short sleep keeps the loop from spinning a core; ClientsConnected lags the
                // server by at most one pass.
                System.Threading.Thread.Sleep(5);

                if (!Server.IsRunning)
                {

                    // StopServer changes the bound lists and awaits this very loop's task, so it is
                    // queued on the UI thread and this loop returns immediately rather than waiting
                    // for itself.
                    Application.Current.Dispatcher.InvokeAsync(StopServer);
                    return;
                }

                // Copies the server's live connection count into the bound counter on each pass.
                ClientsConnected = Server.Connections.Count;

            }
        }
        #region Server events methods
        /// <summary>
        /// Handles the connection packet from a scoreboard: it rejects the board when the limit is
        /// reached or its key or name is taken, otherwise registers it and asks it for its player
        /// list.
        /// </summary>
        private void Server_OnPackageReceived(object sender, PacketEvents e)
        {


            // Only UserConnectionPacket is acted on; any other packet type is ignored here.
            UserConnectionPacket ucp = e.Packet as UserConnectionPacket;
            if (ucp != null)
            {
                // Limit of 10 boards, lowered to 2 for a trial license.
                int count = 10;
                ILicenseManager licenseManager = LicenseManager.GetInstance();
                ILicense license = licenseManager.CurrentLicense();
                if (license.IsTrial()) count = 2;
                // The new board would make Count + 1; in a trial with 2 boards this gives 3 > 2,
                // so the third board receives MaxBereikt and is not added.
                if (Scoreborden.Count + 1 > count)
                {
                    MessagePacket max = new MessagePacket { Message = Messages.MaxBereikt };
                    Task.Run(() => Server.SendObjectToClient(max, ucp.UserGuid)).Wait();
                }
                else
                {


                    // A board is refused when its GUID or its username is already listed, so each
                    // key and each username appears once in Scoreborden.
                    if (Scoreborden.Any(x => x.Key == ucp.UserGuid) || Scoreborden.Any(x => x.Username == ucp.Username))
                    {
                        MessagePacket mpm = new MessagePacket { Message = Messages.TabelNrInUse };
                        Task.Run(() => Server.SendObjectToClient(mpm, ucp.UserGuid)).Wait();
                    }
                    else
                    {
                        // Scoreborden and ServerLog are bound to the view, so adding runs on the
                        // UI thread via Invoke.
                        Application.Current.Dispatcher.Invoke(() =>
                        {

                            var KeyData = new Scoreborden
                            {
                                Key = ucp.UserGuid,
                                Username = ucp.Username,
                                Type = ucp.Message
                            };
                            Scoreborden.Add(KeyData);
                            SolidColorBrush Col = new SolidColorBrush(System.Windows.Media.Colors.Green);
                            WriteServerLogOutput(ucp.Username + " Verbonden", Col);

                        });
                        // Only after the board is registered does it receive the SpelerslijstApp
                        // message; the send is waited on before the handler returns.
                        MessagePacket mp = new MessagePacket { Message = Messages.SpelerslijstApp };
                        Task.Run(() => Server.SendObjectToClient(mp, ucp.UserGuid)).Wait();
                    }
                }

            }

        }
        /// <summary>
        /// Accepted connections need no action; a board is listed only after its connection packet
        /// arrives.
        /// </summary>
        private void Server_OnConnectionAccepted(object sender, PacketEvents e)
        {
        }
        /// <summary>
        /// Removes the board matching the closed connection, comparing the stored Key with the
        /// sender's ClientId as text; a connection that never registered is ignored.
        /// </summary>
        private void Server_OnConnectionRemoved(object sender, PacketEvents e)
        {
            if (!Scoreborden.Any(x => x.Key == e.Sender.ClientId.ToString()))
            {
                return;
            }
            // Single is safe here only because the Any check above passed and keys are kept unique
            // at registration.
            Scoreborden sc = Scoreborden.Single(x => x.Key == e.Sender.ClientId.ToString());
            // Removal and logging run on the UI thread because both collections are bound.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Scoreborden.Remove(sc);
                SolidColorBrush Col = new SolidColorBrush(System.Windows.Media.Colors.Red);
                WriteServerLogOutput(sc.Username + " Verbinding verbroken", Col);
            });

        }
        #endregion

        #region Other methods
        /// <summary>
        /// Appends a timestamped, colored line such as "14:05:09 - Server is actief" to ServerLog;
        /// callers on other threads wrap it in the dispatcher.
        /// </summary>
        private void WriteServerLogOutput(string message, SolidColorBrush col)
        {
            var now = DateTime.Now.ToString("HH:mm:ss");
            TextLine txtline = new TextLine
            {
                TheText = now + " - " + message,
                TheColour = col

            };
            ServerLog.Add(txtline);
        }
        /// <summary>
        /// Shows the message through MessageBoxHelper with the fixed title "Error!".
        /// </summary>
        private static void DisplayError(string message)
        {
            MessageBoxHelper.ShowError(message, "Error!");
        }
        /// <summary>
        /// Green while IsRunning is true, red otherwise; dispatched so background callers can use
        /// it.
        /// </summary>
        private void SetStatusColor()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (IsRunning) StatusColor = new SolidColorBrush(System.Windows.Media.Colors.Green);
                else StatusColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
            });
        }
        /// <summary>
        /// Drops the selected board from both the server's connection list and the board list, then
        /// logs it; an exception at any step ends the method without a message.
        /// </summary>
        private void RemoveConnection()
        {
            if (SelectedScorebord != null)
            {
                try
                {
                    string u = SelectedScorebord.Username;
                    // Finds the connection whose ClientId text equals the board's Key, the same
                    // match used when a connection closes.
                    var client = Server.Connections.Single(x => x.ClientId.ToString() == SelectedScorebord.Key);
                    Server.Connections.Remove(client);
                    Scoreborden.Remove(SelectedScorebord);
                    SelectedScorebord = null;
                    SolidColorBrush Col = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    WriteServerLogOutput(u + " Verbinding verbroken", Col);
                }
                catch
                {
                    
                }
               
            }
            else MessageBoxHelper.ShowInfo("Selecteer een scorebord a.u.b.", "Info");
        }
        #endregion
        #endregion

        #region Spelerslijst executes

        /// <summary>
        /// Opens the DownloadList dialog and, on OK, takes its player array and player objects,
        /// then shows the list text and counts; IsBusy covers the background text build.
        /// </summary>
        private void MakeListExecute()
        {

            bool success = false;
            // The callback is async so the list text can be joined off the UI thread and the
            // result set after the await.
            _dialogService.ShowDialog("DownloadList", null, async (IDialogResult dialogResult) =>
            {
                success = (dialogResult.Result == ButtonResult.OK);

                if (success)
                {
                    IsBusy = true; 
                    string[] spelerslijst = dialogResult.Parameters.GetValue<string[]>("spelerslijst");
                    // Replaces Players with the dialog's list instance rather than copying into
                    // the existing one.
                    Players = dialogResult.Parameters.GetValue<List<Spelers>>("list");
                    SpelersTotaalTxt = spelerslijst.Count().ToString();
                    SpelerslijstTxt = "";
                    // Joining runs on the thread pool; the continuation sets the bound properties
                    // back on the UI context.
                    string txt = await Task.Run(() => LoadList(spelerslijst));
                    SpelerslijstTxt = txt;
                    AantalSpelers = spelerslijst.Length.ToString();
                    IsBusy = false;

                }
            });

        }
        /// <summary>
        /// Puts a newline after every entry, including the last: ["a","b"] becomes "a\r\nb\r\n" on
        /// Windows, and an empty array gives an empty string.
        /// </summary>
        private static string LoadList(string[] list)
        {
            var spelerslijst = "";
            foreach (var s in list)
            {
                spelerslijst = spelerslijst + s + Environment.NewLine;
            }
            return spelerslijst;
        }

        /// <summary>
        /// Sends the current list under the name "System"; requires a running server, a non-empty
        /// list and a selected board, showing a message and stopping at the first missing one.
        /// </summary>
        private async void SendListExecute()
        {
            if (!IsRunning)
            {
                MessageBoxHelper.ShowError("Kan niet verzenden, u heeft geen verbinding.", "Error");
                return;
            }

            if (string.IsNullOrEmpty(SpelerslijstTxt))
            {
                MessageBoxHelper.ShowInfo("Maak eerst een lijst", "Info");
                return;
            }

            if (SelectedScorebord == null)
            {
                MessageBoxHelper.ShowInfo("Selecteer een scorebord a.u.b.", "Info");
                return;

            }
            // The text is split on the thread pool, then sent from the UI context.
            string[] str = await Task.Run(() => LoadStringArray());
            SendToScorebord("System",str);
        }

        /// <summary>
        /// Same as SendListExecute, but the list is sent under the user-given SpelersLijstNaam,
        /// which must not be empty.
        /// </summary>
        private async void SendListUSBExecute()
        {
            if (!IsRunning)
            {
                MessageBoxHelper.ShowError("Kan niet verzenden, u heeft geen verbinding.", "Error");
                return;
            }

            if (string.IsNullOrEmpty(SpelerslijstTxt))
            {
                MessageBoxHelper.ShowInfo("Maak eerst een lijst", "Info");
                return;
            }

            if (string.IsNullOrEmpty(SpelersLijstNaam))
            {
                MessageBoxHelper.ShowInfo("Geef een naam voor de spelerslijst", "Info");
                return;
            }
            if (SelectedScorebord == null)
            {
                MessageBoxHelper.ShowInfo("Selecteer een scorebord a.u.b.", "Info");
                return;

            }
            string[] str = await Task.Run(() => LoadStringArray());
            SendToScorebord(SpelersLijstNaam,str);
        }
        /// <summary>
        /// Splits the list text on the environment newline with empty parts kept; since every line
        /// ends in a newline, three names give four entries, the last one empty.
        /// </summary>
        private string[] LoadStringArray()
        {
            var spelerslijst = SpelerslijstTxt.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            return spelerslijst;
        }
        /// <summary>
        /// Applies the trial cap, then sends the list to the selected board in packets of at most
        /// 100 lines with a 2-second pause after each, and finally clears the selection; any send
        /// needs a board selected again afterwards.
        /// </summary>
        private async void SendToScorebord(string name, string[] str)
        {
            string[] send = null;
            
            ILicenseManager licenseManager = LicenseManager.GetInstance();
            ILicense license = licenseManager.CurrentLicense();
            // Trial lists over 100 lines are cut to their first 100 after the user agrees;
            // declining leaves send null and nothing is sent.
            if (license.IsTrial())
            {
                if (str.Length > 100)
                {
                    if (MessageBoxHelper.AskQuestion(
                        "Deze lijst bevat meer dan 100 spelers, in de proefversie kunt u maximaal 100 spelers versturen, wilt u doorgaan?",
                        "Max spelers bereikt!"))
                    {
                        // With 130 lines rem is 30, and Take(130 - 30) keeps the first 100.
                        int rem = str.Length - 100;
                        send = str.Take(str.Length - rem).ToArray();
                    }
                }
                else send = str;

            }
            else send = str;
            // Reached only when a trial user declined the shortened list.
            if (send == null) return;
            // IsBusy stays true across the paced sends and is cleared at the end.
            IsBusy = true;
            int n = 100;
            if (send.Length > n)
            {
                // The part count comes from the list that is sent, after any trial cut: 250 lines
                // give Ceiling(250 / 100.0) = 3.
                int parts = (int)Math.Ceiling(send.Length / (double)n);
                int count = 1;
                // Parts are numbered from 1 in count while i steps by 100 through the array.
                for (int i = 0; i < send.Length; i += n)
                {
                    // The last part shrinks to what is left: with 250 lines, i = 200 gives n = 50.
                    if (i + n > send.Length) n = send.Length - i;
                    string[] buffer = new string[n];
                    Array.Copy(send, i, buffer, 0, n);
                    SpelersLijstPacket nieuw = new SpelersLijstPacket
                    {
                        Naam = name,
                        SpelersLijst = buffer,
                        Delen = parts,
                        Deel = count
                    };
                    // Each packet names its part (Deel) and the total (Delen) so the board can
                    // tell when the list is complete; the send is waited on before the pause.
                    Task.Run(() => Server.SendObjectToClient(nieuw, SelectedScorebord.Key)).Wait();
                    // Waits 2 seconds between parts; the last part is followed by a pause too.
                    await Task.Delay(2000);
                    count++;
                }
                // The log line uses the selected board's username, so the selection is kept until
                // after logging.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SolidColorBrush Col = new SolidColorBrush(System.Windows.Media.Colors.DarkBlue);
                    WriteServerLogOutput(SelectedScorebord.Username + ">> Spelerslijst verzonden : " + name, Col);
                });
            }
            else
            {
                // Up to 100 lines go as one packet marked part 1 of 1.
                SpelersLijstPacket nieuw = new SpelersLijstPacket
                {
                    Naam = name,
                    SpelersLijst = send,
                    Delen = 1,
                    Deel = 1
                };
                Task.Run(() => Server.SendObjectToClient(nieuw, SelectedScorebord.Key)).Wait();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SolidColorBrush Col = new SolidColorBrush(System.Windows.Media.Colors.DarkBlue);
                    WriteServerLogOutput(SelectedScorebord.Username + ">> Spelerslijst verzonden : " + name, Col);
                });
            }
            // Clearing the selection after every send means each send needs a fresh choice of
            // board.
            SelectedScorebord = null;
            IsBusy = false;
        }



        /// <summary>
        /// Writes the list text to a .txt file chosen in a save dialog, with SpelersLijstNaam as
        /// the suggested name; a cancelled dialog writes nothing.
        /// </summary>
        private void SaveListExecute()
        {

            if (string.IsNullOrEmpty(SpelerslijstTxt))
            {
                MessageBoxHelper.ShowInfo("Maak eerst een lijst", "Info");
                return;

            }

            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "Text file (*.txt)|*.txt";
            dlg.FileName = SpelersLijstNaam;
            
            ILicenseManager licenseManager = LicenseManager.GetInstance();
            ILicense license = licenseManager.CurrentLicense();
            // Trial lists over 100 lines prompt first and only a shortened text is written;
            // declining writes nothing, and shorter trial lists are written whole.
            if (license.IsTrial())
            {
                var split = SpelerslijstTxt.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                if (split.Length > 100)
                {
                    if (MessageBoxHelper.AskQuestion(
                        "Deze lijst bevat meer dan 100 spelers, in de proefversie kunt u maximaal 100 spelers opslaan, wilt u doorgaan?",
                        "Max spelers bereikt!"))
                    {
                        string text = "";
                        int c = 1;
                        foreach (string sub in split)
                        {
                            if (c == 100)
                            {
                                break;
                            }
                            text = text + sub + Environment.NewLine;
                            c++;
                        }
                        if (dlg.ShowDialog() == true) File.WriteAllText(dlg.FileName, text);
                    }

                }
                else if (dlg.ShowDialog() == true) File.WriteAllText(dlg.FileName, SpelerslijstTxt);
            }
            else
            {

                // Licensed users always get the full text.
                if (dlg.ShowDialog() == true) File.WriteAllText(dlg.FileName, SpelerslijstTxt);
            }

        }

        /// <summary>
        /// Opens the CreateList dialog with no input and, on OK, refills Players and shows the new
        /// list, in the same way as MakeListExecute.
        /// </summary>
        private void MakeListByHandExecute()
        {

            bool success = false;
            _dialogService.ShowDialog("CreateList", null, async (IDialogResult dialogResult) =>
            {
                success = (dialogResult.Result == ButtonResult.OK);

                if (success)
                {
                    IsBusy = true;
                    string[] spelerslijst = dialogResult.Parameters.GetValue<string[]>("spelerslijst");
                    // Clears and refills the existing Players instance from the dialog's
                    // ObservableCollection.
                    Players.Clear();
                    Players.AddRange(dialogResult.Parameters.GetValue<ObservableCollection<Spelers>>("list"));
                    SpelersTotaalTxt = spelerslijst.Count().ToString();
                    SpelerslijstTxt = "";
                    string txt = await Task.Run(() => LoadList(spelerslijst));
                    SpelerslijstTxt = txt;
                    AantalSpelers = spelerslijst.Length.ToString();
                    IsBusy = false;

                }
            });

        }
        /// <summary>
        /// Reopens CreateList with the current Players so the list can be edited; an empty Players
        /// shows a hint instead.
        /// </summary>
        private void EditDownloadedList()
        {
            if (Players.Count == 0)
            {
                MessageBoxHelper.ShowInfo("Maak eerst een lijst", "Info");
                return;

            }
            bool success = false;
            DialogParameters param = new DialogParameters();
            // Passes the Players instance itself to the dialog under "list".
            param.Add("list", Players);
            _dialogService.ShowDialog("CreateList", param, (IDialogResult dialogResult) =>
            {
                success = (dialogResult.Result == ButtonResult.OK);

                if (success)
                {
                    string[] spelerslijst = dialogResult.Parameters.GetValue<string[]>("spelerslijst");
                    // The edited collection comes back as an ObservableCollection and replaces the
                    // contents of Players.
                    Players.Clear();
                    Players.AddRange(dialogResult.Parameters.GetValue<ObservableCollection<Spelers>>("list"));
                    SpelersTotaalTxt = spelerslijst.Count().ToString();
                    SpelerslijstTxt = "";
                    // Builds the text on the UI thread with the same trailing-newline format as
                    // LoadList.
                    foreach (var s in spelerslijst)
                    {
                        SpelerslijstTxt = SpelerslijstTxt + s + Environment.NewLine;
                    }

                    AantalSpelers = spelerslijst.Length.ToString();

                }
            });

        }
        #endregion

        #region Competitie executes
        /// <summary>
        /// Reloads every competition from SQLite sorted by CompetitieNaam and updates the shown
        /// count; callers use it after any change rather than editing Competities directly.
        /// </summary>
        private void LoadCompetitieData()
        {

            var db = new SQLiteConnection(SqlParameters.DatabasePath);
            Competities.Clear();
            // Makes sure the table exists before reading, so a missing table gives an empty list
            // rather than an error.
            db.CreateTable<SqlCompetitie>();
            // Rows are read in full and sorted in memory by name, e.g. "Beta", "Alpha" shows as
            // "Alpha", "Beta".
            var coll = db.Table<SqlCompetitie>().ToList().OrderBy(c => c.CompetitieNaam).ToList();
            Competities.AddRange(coll);
            db.Close();
            AantalCompetities = Competities.Count.ToString();
            Logger.Info("Competitie data : competitie's geladen");
        }
        /// <summary>
        /// Trial licenses stop at 2 competitions; otherwise the AddCompetitie dialog opens and, on
        /// OK, the list is reloaded from the database rather than changed here.
        /// </summary>
        private void AddCompetitieExecute()
        {
            ILicenseManager licenseManager = LicenseManager.GetInstance();
            ILicense license = licenseManager.CurrentLicense();
            if (license.IsTrial())
            {
                // The cap checks Count == 2 against the loaded list.
                if (Competities.Count == 2)
                {
                    MessageBoxHelper.ShowInfo("In de proefversie kunt u max 2 competities aanmaken!", "Proefversie");
                    return;
                }
            }
            bool success = false;
            _dialogService.ShowDialog("AddCompetitie", null, (IDialogResult dialogResult) =>
            {
                success = (dialogResult.Result == ButtonResult.OK);

                if (success)
                {
                    Logger.Info("Competitie data : competitie toegevoegd");
                    MessageBoxHelper.ShowInfo("Competitie met succes aangemaakt", "Info");
                    // Reloading picks up the row written by the dialog and refreshes the count.
                    LoadCompetitieData();

                }

            });
        }
        /// <summary>
        /// Opens the same AddCompetitie dialog with the selected competition as input, reloads on
        /// OK and clears the selection; without a selection it shows a hint.
        /// </summary>
        private void EditCompetitieExecute()
        {
            bool success = false;
            if (SelectedCompetitie != null)
            {
                DialogParameters a = new DialogParameters();
                // The dialog receives the selected object under the key "competitie".
                a.Add("competitie", SelectedCompetitie);
                _dialogService.ShowDialog("AddCompetitie", a, (IDialogResult dialogResult) =>
                {
                    success = (dialogResult.Result == ButtonResult.OK);

                    if (success)
                    {
                        Logger.Info("Competitie data : competitie aangepast");
                        MessageBoxHelper.ShowInfo("Competitie met succes aangepast", "Info");
                        LoadCompetitieData();

                    }

                });
                SelectedCompetitie = null;
            }
            else
            {
                MessageBoxHelper.ShowInfo("Selecteer een competitie a.u.b.", "Info");
            }

        }
        /// <summary>
        /// Deletes the selected competition after a yes/no prompt titled with its name, then
        /// reloads; the selection is cleared whether or not the user confirms.
        /// </summary>
        private void DeleteCompetitieExecute()
        {

            if (SelectedCompetitie != null)
            {
                if (MessageBoxHelper.AskQuestion("Weet u zeker dat u dze competitie wilt verwijderen?",
                    SelectedCompetitie.CompetitieNaam))
                {
                    var db = new SQLiteConnection(SqlParameters.DatabasePath);
                    db.CreateTable<SqlCompetitie>();
                    // SQLite-net Delete removes the row matching the object's primary key.
                    db.Delete(SelectedCompetitie);
                    db.Close();
                    LoadCompetitieData();
                    Logger.Info("Competitie data : competitie verwijderd");
                }
                SelectedCompetitie = null;
            }
            else
            {
                MessageBoxHelper.ShowInfo("Selecteer een competitie a.u.b.", "Info");
            }
        }


        #endregion

        #region Lisencing/Activatie
        /// <summary>
        /// Creates the license configuration and initialises the license manager singleton with it;
        /// any exception is logged and shown, and startup goes on.
        /// </summary>
        private void InitializeLicenseSpring()
        {
            try
            {
                configuration = LSConfig.CreateConfiguration();
                ILicenseManager licenseManager = LicenseManager.GetInstance();
                licenseManager.Initialize(configuration);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                HandleException(e);
            }
        }
        /// <summary>
        /// License errors get the title "Activatie error", every other exception the title "Error".
        /// </summary>
        private static void HandleException(Exception ex)
        {
            if (ex is LicenseSpringException)
                MessageBoxHelper.ShowError(ex.Message, "Activatie error");
            else
                MessageBoxHelper.ShowError(ex.Message, "Error");
        }
        /// <summary>
        /// Decides at startup whether the activation window must appear: when no license exists,
        /// when the local check throws, or when a valid license is a trial; a valid full license
        /// only sets the status text.
        /// </summary>
        private void CheckLicense()
        {
            ILicenseManager licenseManager = LicenseManager.GetInstance();
            ILicense license = licenseManager.CurrentLicense();
            if (licenseManager == null || license == null)
            {
                Logger.Info("Activatie : open activatie scherm");
                ShowActivationWindow(true);
            }
            else
            {
                // A failed local check opens the activation window, then the validity test below
                // still runs.
                try
                {
                    license.LocalCheck();
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                    ShowActivationWindow(true);
                }
                if (license.IsValid())
                {
                    if (license.IsTrial())
                        ShowActivationWindow(true);
                    else
                        SetActivationStatus();
                }

            }
        }
        /// <summary>
        /// Sets the status line and Activeren button from the current license: a trial shows the
        /// days left and the trial caps with the button, a full license hides the button.
        /// </summary>
        private void SetActivationStatus()
        {
            ILicenseManager licenseManager = LicenseManager.GetInstance();
            ILicense license = licenseManager.CurrentLicense();
            if (license.IsTrial())
            {
                Logger.Info("Activatie : set trial");
                StatusTxt = "Probeerversie (nog " + license.DaysRemaining().ToString() +
                              " dagen) : Max. 2 competities, max. 2 scoreborden, max. 100 spelers in de lijst";
                ActiverenBtnVisible = true;
            }

            else
            {
                Logger.Info("Activatie : set actief");
                StatusTxt = "Actief met een digitale licentie";
                ActiverenBtnVisible = false;
            }
        }
        /// <summary>
        /// Shows the modal activation window; with closemain true the main window is hidden while
        /// it is open, restored on success and the process ends on cancel, while closemain false
        /// leaves the window as it is.
        /// </summary>
        private void ShowActivationWindow(bool closemain)
        {

      
            if (closemain) WindowVisible = false;

            ActivationScreen activationScreen = new ActivationScreen();


            // ShowDialog blocks until the activation window closes; only an explicit true result
            // counts as success.
            var result = activationScreen.ShowDialog();
            if (result.HasValue && result.Value)
            {
                ILicenseManager licenseManager = LicenseManager.GetInstance();
                ILicense license = licenseManager.CurrentLicense();
                if (license.IsTrial())
                {
                    Logger.Info("Activatie : set trial");
                    StatusTxt = "Probeerversie (nog " + license.DaysRemaining().ToString() +
                                " dagen) : Max. 2 competities, max. 2 scoreborden, max. 100 spelers in de lijst";
                    ActiverenBtnVisible = true;
                }

                else
                {
                    Logger.Info("Activatie : set actief");
                    StatusTxt = "Actief met een digitale licentie";
                    ActiverenBtnVisible = false;
                }
                if (closemain) WindowVisible = true;
            }
            else
            {
                // Cancelling during the startup check ends the program, since no usable license
                // was confirmed.
                if (closemain) Environment.Exit(0);
            }
        }
        /// <summary>
        /// Opens activation from the main window's button; cancelling there keeps the program
        /// running with its current status.
        /// </summary>
        private void ActiverenExc()
        {
            Logger.Info("Activatie : activeren knop gedrukt");

            ShowActivationWindow(false);
        }
        #endregion
    }
}
