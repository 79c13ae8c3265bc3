using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Win32;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.NetMessaging;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// The start: creates the shared objects and the main window, and hands the arguments of later
    /// launches (through a named pipe guarded by a named mutex) to the running instance.
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        private const int c_pipeConnectTimeout = 5000;
        private static readonly string s_instanceName = "JalsaVel.SingleInstance." + Environment.UserName;

        /// <summary>
        /// Held for the life of the first instance; later launches find it taken.
        /// </summary>
        private Mutex m_instanceMutex;
        private DialogService m_dialogService;

        public static App Instance
        {
            get { return (App)Current; }
        }

        public Activator Activator { get; private set; }

        public Fulfiller Fulfiller { get; private set; }

        public Library Library { get; private set; }

        public IDialogService DialogService
        {
            get { return m_dialogService; }
        }

        public LibraryPage LibraryPage { get; private set; }

        public DocumentPage DocumentPage { get; private set; }

        private ViewModelLocator Locator
        {
            get { return (ViewModelLocator)FindResource("viewModelLocator"); }
        }

        /// <summary>
        /// Returns the string resource, or null when the key is missing.
        /// </summary>
        public static string GetString(string key)
        {
            return Current.Resources[key] as string;
        }

        /// <summary>
        /// Shows the message on the UI thread and waits until it is closed.
        /// </summary>
        public static void DisplaySimpleMessage(string titleKey, string messageKey)
        {
            Current.Dispatcher.Invoke(new Action(() =>
                new AppMessageDialogBox(GetString(titleKey), GetString(messageKey)) { Owner = Current.MainWindow }.ShowDialog()));
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            bool isFirstInstance;
            m_instanceMutex = new Mutex(true, s_instanceName, out isFirstInstance);
            if (!isFirstInstance)
            {
                SendArgumentsToFirstInstance(e.Args);
                Shutdown();
                return;
            }

            new ResourceFolderCopier().CheckResourceFiles();
            FontFamilySetting.InitializeFonts();
            UserSettings userSettings = UserSettings.Instance;

            Activator = new Activator();
            Fulfiller = new Fulfiller(Activator);
            Library = new Library();
            m_dialogService = new DialogService();

            // The library view model reads LibraryPage in its constructor, so the page comes first.
            LibraryPage = new LibraryPage();
            Locator.LibraryViewModel.RefreshItems();
            DocumentPage = new DocumentPage();

            NavigationWindow window = new NavigationWindow { Title = GetString("DefaultDialogCaption"), ShowsNavigationUI = false };
            window.CommandBindings.Add(new CommandBinding(GeneralCommands.ExitCommand, (sender, args) => MainWindow.Close()));
            window.CommandBindings.Add(new CommandBinding(GeneralCommands.AboutCommand,
                (sender, args) => new AboutDialogBox { Owner = MainWindow }.ShowDialog()));
            // Pages move only through their own buttons, which close a book properly; the journal's
            // back and forward keys are turned off.
            window.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, null, (sender, args) => args.Handled = true));
            window.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseForward, null, (sender, args) => args.Handled = true));
            window.Activated += (sender, args) => AnalyticsEngine.Instance.ResetInactiveTimer();
            window.PreviewKeyDown += (sender, args) => AnalyticsEngine.Instance.ResetInactiveTimer();
            window.PreviewMouseDown += (sender, args) => AnalyticsEngine.Instance.ResetInactiveTimer();
            window.Deactivated += (sender, args) => AnalyticsEngine.Instance.StopInactiveTimer();
            window.Closing += OnMainWindowClosing;
            SystemEvents.TimeChanged += (sender, args) => AnalyticsEngine.Instance.MarkTimeHasChanged();
            MainWindow = window;
            window.Navigate(LibraryPage);
            window.Show();

            new FirstRunManager(MainWindow).Run();
            LibraryPage.MessageCenter = new MessageCenter(Dispatcher, LibraryPage);
            LibraryPage.MessageCenter.CheckMessages(false);
            CloudService.Instance.CheckAnalyticsLogin();
            // No event: uploads the analytics files left by earlier runs.
            if (CloudService.Instance.IsEnabled)
            {
                AnalyticsDataContainer dataContainer = new AnalyticsDataContainer();
                Task.Run(() => AnalyticsEngine.Instance.SyncAddAnalyticsEvent(dataContainer, true));
            }

            // Once the library page is in the window, as when a book is opened from it.
            Dispatcher.BeginInvoke(new Action(() => ProcessArguments(e.Args)), DispatcherPriority.ApplicationIdle);
            new Thread(ListenForArguments) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Brings the window forward and takes the arguments of a later launch.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (MainWindow.WindowState == WindowState.Minimized)
            {
                MainWindow.WindowState = WindowState.Normal;
            }
            MainWindow.Activate();
            ProcessArguments(args);
            return true;
        }

        /// <summary>
        /// Opens each book or .acsm path and runs each reader link; waits while a modal dialog is
        /// open.
        /// </summary>
        private void ProcessArguments(IList<string> args)
        {
            if (m_dialogService.AreThereActiveDialogs())
            {
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    ProcessArguments(args);
                };
                timer.Start();
                return;
            }

            LibraryViewModel libraryViewModel = Locator.LibraryViewModel;
            foreach (string arg in args)
            {
                FennovanLinkCommand command = FennovanLinkCommand.CreateInstance(arg, libraryViewModel, Dispatcher, false);
                if (command != null)
                {
                    command.Execute();
                    continue;
                }

                OriginalFile originalFile = OriginalFile.CreateOriginalFile(arg, libraryViewModel, false, false);
                if (originalFile != null && originalFile.AddOriginalFile())
                {
                    originalFile.OpenOriginalFile();
                }
            }
        }

        /// <summary>
        /// Saves the open book's position and sends its end-of-reading data before the program
        /// exits.
        /// </summary>
        private void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            if (MainWindow.Content == DocumentPage)
            {
                DocumentPage.CloseBook();
            }
            CloudService.Instance.SetShouldCancelSyncUpload();
        }

        /// <summary>
        /// Sends the arguments, one a line, to the running instance; they are lost if it does not
        /// answer in time.
        /// </summary>
        private static void SendArgumentsToFirstInstance(string[] args)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", s_instanceName, PipeDirection.Out))
                {
                    pipe.Connect(c_pipeConnectTimeout);
                    using (StreamWriter writer = new StreamWriter(pipe))
                    {
                        foreach (string arg in args)
                        {
                            writer.WriteLine(arg);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on a background thread for the life of the program, one connection at a time.
        /// </summary>
        private void ListenForArguments()
        {
            while (true)
            {
                List<string> args = new List<string>();
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(s_instanceName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    using (StreamReader reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            args.Add(line);
                        }
                    }
                }
                Dispatcher.BeginInvoke(new Action(() => SignalExternalCommandLineArgs(args)));
            }
        }
    }
}
