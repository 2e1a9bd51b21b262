/*
 * Builds and owns the screens, menu, scroll buttons, status bar and dim overlay of the main form,
 * and decides which screen, task and alert is active at any moment. Initialise must run first: it
 * hooks the shared response timer, scans services and providers for task and alert creators,
 * creates the controls, loads and initialises the screens from the "Screens" config section, then
 * reveals the initial page. Screen changes arrive through the static Screen.OnRevealed event in
 * ScreenRevealed, which hides the old screen and records history. Tasks pre-empt one another by
 * comparison, and displaced restartable tasks wait on a restart list. Alerts run only while no
 * task and no other alert is active, and the timer, with this controller as cookie, drives task
 * timeouts and the delay between alerts.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using MelbeMex.Sys.Config;
using System.Windows.Forms;

using MelbeMex.Sys.Services;
using MelbeMex.Sys.IO.Nec;
using MelbeMex.Sys.IO.File;
using MelbeMex.Sys.Loader;

using MelbeMex.Transport.CE;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.API.Events;
using MelbeMex.Transport.CE.Gui.Controls;
using MelbeMex.Transport.CE.Gui.StatusBar;
using MelbeMex.Transport.CE.Core.Protocol;

using log4net;
using System.Net.Sockets;
using System.Net;

namespace MelbeMex.Transport.CE.Gui
{
    /// <summary>
    /// Enumerating the controller yields the Screen objects held in the dictionary. After Dispose
    /// the dictionary is null, and of the members that use it only LayoutScreens and Dispose check
    /// for that.
    /// </summary>
    public class ScreenController : IEnumerable, IDisposable
    {
        static readonly ILog _log = LogManager.GetLogger(typeof(ScreenController));

        /// <summary>
        /// Keyed by config section key, or by the key given to AddScreen. AddScreen skips a key
        /// that is already present, while the config loaders use Add, which throws on a duplicate
        /// key.
        /// </summary>
        private Dictionary<string, Screen> _screens;
        private Menu _menuControl;
        private StatusBar.StatusBar _statusBar;
        private ScrollButtons _scrollButtons;

        /// <summary>
        /// Changed only in ScreenRevealed; _lastScreen holds the screen hidden by the latest
        /// switch, and _currentNonMessageScreen the latest active screen not named "ShowMessage" or
        /// "POIMessage".
        /// </summary>
        private Screen _activeScreen;
        private Screen _lastScreen;
        private Screen _currentNonMessageScreen;


        private WinCEProcess _winCEProcess;
        private IConfigSection _configSection;

        protected WindowManager _windowManager;

        /// <summary>
        /// Passed as data to the shared timer so TimerTimedOut can tell a task timeout from the
        /// delay before the next alert; ALERT_DELAY is the value handed to SetTimer for that delay.
        /// </summary>
        private readonly string TASK_DATA = "TASK";
        private readonly string ALERT_DATA = "ALERT";
        private readonly int ALERT_DELAY = 1500;

        /// <summary>
        /// Read from the "InitialPage" setting, default "About"; it is also where the controller
        /// returns after its own unknown-screen message is acknowledged.
        /// </summary>
        private string _initialScreen;

        /// <summary>
        /// At most one task runs. The restart list is used as a stack: RestartOldTasks takes its
        /// last entry, so the most recently displaced task resumes first.
        /// </summary>
        private Task _currentTask;
        private List<Task> _tasksToRestart;

        /// <summary>
        /// An alert stays in _alerts while it runs; _currentAlert is null whenever no alert is
        /// running, which is one of the two conditions for starting the next one.
        /// </summary>
        private List<Alert> _alerts;
        private Alert _currentAlert;

        private DimScreenControl _dimScreenControl;

        public Screen CurrentScreen
        {
            get
            {
                return _activeScreen;
            }
        }

        public Screen LastScreen
        {
            get
            {
                return _lastScreen;
            }
        }

        public Screen LastNonMessageScreen
        {
            get
            {
                return _currentNonMessageScreen;
            }
        }

        public WinCEProcess CEProcess
        {
            get
            {
                return _winCEProcess;
            }
        }

        public WindowManager WindowManager
        {
            get
            {
                return _windowManager;
            }
        }

        public StatusBar.StatusBar StatusBar
        {
            get
            {
                return _statusBar;
            }
        }

        public Menu MenuControl
        {
            get
            {
                return _menuControl;
            }
        }

        /// <summary>
        /// Used only to check IsScreenDisabled before an alert switches the screen on.
        /// </summary>
        private IStatusModel _statusModel;

        /// <summary>
        /// Only stored and returned here.
        /// </summary>
        private bool _powerNapping;

        public bool PowerNapping
        {
            get
            {
                return _powerNapping;
            }
            set
            {
                _powerNapping = value;
            }
        }

        /// <summary>
        /// -1 means no brightness is saved. ShowDimScreen stores the brightness it replaces with 0,
        /// and HideDimScreen restores it and resets this to -1.
        /// </summary>
        private int _currentBrightness=-1;
 
        /// <summary>
        /// Creates the collections only; no control exists until Initialise runs.
        /// </summary>
        public ScreenController()
        {
            _screens = new Dictionary<string, Screen>();

            _alerts = new List<Alert>();

            _tasksToRestart = new List<Task>();
        }

        public void Initialise(IConfigSection configSection, WinCEProcess winCEProcess)
        {
            _configSection = configSection;

            _winCEProcess = winCEProcess;
            // The timer raises this event for every cookie, so TimerTimedOut ignores timeouts not
            // set by this controller.
            _winCEProcess.Timer.ResponseTimedOut += new MelbeMex.Sys.Threading.ResponseTimer.ResponseTimerEvent(TimerTimedOut);

            //get any task creators
            foreach (IService iservice in ServicesList.Instance)
            {
                // Creators among services and providers are hooked before any screen exists, so a
                // task already current on one of them starts at once.
                CheckForTasksAndAlerts(iservice);

                foreach (IProvider iprovider in iservice)
                {
                    CheckForTasksAndAlerts(iprovider);
                }
            }

            //Create the controls in the main form
            //get the current model
            IModelList modelsList =
                ServicesList.Instance["Models"] as IModelList;

            // Needs a "Models" service that is an IModelList; otherwise modelsList is null and
            // this call throws.
            _statusModel = modelsList.GetModel("Status") as IStatusModel;

            _windowManager = new WindowManager();
            // Must be set up before LayoutScreens, which reads every control's bounds from it.
            _windowManager.Initialise(configSection.GetConfigSection("WindowBounds"));

            _dimScreenControl = new DimScreenControl(this);
            _winCEProcess.Controls.Add(_dimScreenControl);
            // Starts hidden; on TD42 hardware this call already sends the show command over UDP,
            // and with no saved brightness the OTK branch changes nothing.
            HideDimScreen();

            // The menu must exist before LoadFromConfig, which adds menu items for screens that
            // have a MenuPosition.
            _menuControl = new Menu(this);

            _scrollButtons = new ScrollButtons();
            _scrollButtons.Configure(this, configSection.GetConfigSection("Screens"));
            _scrollButtons.Initialise();

            _statusBar = new StatusBar.StatusBar();
            _statusBar.Configure(this, configSection.GetConfigSection("StatusBar"));


            // Screens are created, configured and added to the form here, but not initialised yet.
            this.LoadFromConfig(configSection.GetConfigSection("Screens"));

            this.LoadAdditionalMenuItems(configSection.GetConfigSection("AdditionalMenuItems"));


            // The dim overlay was added first; it is brought to front when shown rather than
            // relying on this order.
            _winCEProcess.Controls.Add(_menuControl);
            _winCEProcess.Controls.Add(_scrollButtons);
            _winCEProcess.Controls.Add(_statusBar);


            //Initialise the controls after all controls have been added to forms
            this.InitialiseControls(configSection.GetConfigSection("Screens"));
            // Walks every configured section again, including sections whose screen failed to
            // load.
            this.LoadMenuButtons(configSection.GetConfigSection("Screens"));

            // The event is static, so reveals of any Screen instance reach ScreenRevealed.
            Screen.OnRevealed += new Screen.ScreenEvent(ScreenRevealed);
            _initialScreen = configSection["InitialPage", "About"];
            // The first reveal goes through RevealScreen, so a missing initial page produces the
            // unknown-screen message or status text.
            this.RevealScreen(_initialScreen);
        }

        /// <summary>
        /// Every screen gets the same "Content" rectangle; a screen whose bounds assignment throws
        /// is skipped without logging.
        /// </summary>
        public void LayoutScreens()
        {
            if (_screens == null)
            {
                return;
            }

            foreach (Screen screen in _screens.Values)
            {
                try
                {
                    screen.Bounds = _windowManager["Content"];
                }
                catch
                {
                }
            }

            _menuControl.Bounds = _windowManager["Menu"];
            _scrollButtons.Bounds = _windowManager["Scroll"];
            _statusBar.Bounds = _windowManager["Status"];

            _dimScreenControl.Bounds = _windowManager["Screen"];
        }

        public Screen GetScreen(string id)
        {
            return GetScreen(id,true);
        }

        /// <summary>
        /// With forceInitialise, a screen not yet in the dictionary is looked up in config, loaded
        /// and initialised on demand. A load that throws logs and returns null; a name with no
        /// section adds nothing, so the second check logs and returns null. Without forceInitialise
        /// only the dictionary is consulted.
        /// </summary>
        public Screen GetScreen(string id, bool forceInitialise)
        {
            if (forceInitialise && !_screens.ContainsKey(id))
            {
                try
                {
                    this.DynamicallyLoadScreen(id);
                }
                catch (Exception e)
                {
                    _log.ErrorFormat("Unknown Screen {0}", id);
                    return null;
                }
            }

            if (_screens.ContainsKey(id))
            {
                return _screens[id];
            }
            
            _log.ErrorFormat("Unknown Screen {0}", id);
            
            return null;
        }

        public bool ContainsScreen(string id)
        {
            return _screens.ContainsKey(id);
        }

        /// <summary>
        /// Unlike GetScreen this never loads the screen on demand.
        /// </summary>
        public Screen GetInitialScreen()
        {
            if (_screens.ContainsKey(_initialScreen))
            {
                return _screens[_initialScreen];
            }
            else
            {
                _log.ErrorFormat("Unknown Screen {0}", _initialScreen);
                return null;
            }
        }

        public Screen RevealInitialScreen()
        {
            return RevealScreen(_initialScreen);
        }

        /// <summary>
        /// The alias "Jobs" is replaced by the Jobs model's JobsScreenName when that is non-empty,
        /// so later steps and the return value use the mapped name. An unknown screen is reported
        /// on the "ShowMessage" screen when both it and the initial screen exist, and otherwise in
        /// the status bar. The final lookup logs a second error for an unknown name and returns
        /// null.
        /// </summary>
        public Screen RevealScreen(string id)
        {
            if(id=="Jobs")
            {
                IJobsModel jobModel = _winCEProcess.GetModel("Jobs") as IJobsModel;
                if(jobModel!=null)
                {
                    if(jobModel.JobsScreenName!=null && jobModel.JobsScreenName!=string.Empty)
                    {
                        id = jobModel.JobsScreenName;
                    }
                }
            }
            // reveal the home screen
            Screen homeScreen = GetScreen(id);

            if (homeScreen != null)
            {
                homeScreen.Reveal();
            }
            else
            {
                Screen firstScreen = GetScreen(_initialScreen);
                MessageScreen mScreen =
                    GetScreen("ShowMessage") as Controls.MessageScreen;

                if (firstScreen != null && mScreen != null)
                {
                    // A handler is added for each unknown-screen report; MessageAcknowledged
                    // removes one when the message is acknowledged.
                    mScreen.OnMessageAcknowledged += new Controls.MessageScreen.MessageAcknowledged(MessageAcknowledged);

                    // The sender name "ScreenController" is what MessageAcknowledged checks before
                    // returning to the initial screen.
                    mScreen.SetMessage("ScreenController",
                        string.Format("Can't find screen {0}", id),
                        "Unknown Screen");
                    mScreen.Reveal();
                }
                else
                {
                    SetStatusText(string.Format("Can't find screen {0}", id));
                }
            }

            if (_screens.ContainsKey(id))
            {
                return _screens[id];
            }
            else
            {
                _log.ErrorFormat("Unknown Screen {0}", id);

                return null;
            }

        }

        public void AddSubMenu(SubMenu subMenu)
        {
            _menuControl.AddSubMenu(subMenu);
        }

        public void RemoveSubMenu(SubMenu subMenu)
        {
            _menuControl.RemoveSubMenu(subMenu);
        }

        public void SetStatusText(string statusMessage)
        {
            if (_statusBar != null)
            {
                _statusBar.SetStatus(statusMessage);
            }
        }

        public void SetStatusText(string statusMessage, bool clearText)
        {
            if (_statusBar != null)
            {
                _statusBar.SetStatus(statusMessage, clearText);
            }
        }

        public void AddMenuCommand(string name, int position)
        {
            _menuControl.AddMenuItem(name, position);
        }

        public void RemoveMenuCommand(string name, int position)
        {
            _menuControl.RemoveMenuItem(name, position);
        }

        /// <summary>
        /// Shows the overlay above everything and gives it focus. On OTK hardware the brightness is
        /// saved and set to 0 only when it is not already 0, so a second call keeps the saved
        /// value: brightness 5 saves 5 and sets 0, and a repeat reads 0 and leaves 5 saved. On TD42
        /// hardware a one-byte UDP command goes to the address and port in the config.
        /// </summary>
        public void ShowDimScreen()
        {
            //show dim window
            _dimScreenControl.Visible = true;
            _dimScreenControl.BringToFront();
            _dimScreenControl.Focus();

            if (Utility.HardwareType == Utility.HardwareTypes.OTK)
            {
                int currentBrightness = Utility.Brightness;

                if (currentBrightness != 0)
                {
                    _currentBrightness = currentBrightness;
                    Utility.Brightness = 0;
                }
            }else if(Utility.HardwareType == Utility.HardwareTypes.TD42)
            {
                try
                {
                    IPEndPoint DisplayBrightnessAddres = new IPEndPoint(IPAddress.Parse(_configSection["TD42DisplayAddress", "10.1.2.3"]), _configSection["TD42DisplayPort", 880]);

           
                    using (UdpClient overridePluginClient = new UdpClient())
                    {

                        byte[] b = new byte[] { 2}; // 2 is the command to hide the OSD
                        overridePluginClient.Send(b, b.Length, DisplayBrightnessAddres);
                        _log.Debug(string.Format("Sending OSD command: 2"));
                        overridePluginClient.Close();
                    }
                    }
                    catch (Exception e)
                    {
                        // Send failures are logged and the overlay stays shown.
                        _log.Error("Error sending screen off command via UDP", e);
                    }
            }
        }

        /// <summary>
        /// On OTK hardware a saved brightness above 0 is restored between hours 6 and 18 inclusive
        /// and replaced by 1 otherwise: saved 5 at 20:15 gives 1, at 14:00 gives 5. Resetting to -1
        /// at the end means a second call restores nothing.
        /// </summary>
        public void HideDimScreen()
        {
            _dimScreenControl.Visible = false;

            if (Utility.HardwareType == Utility.HardwareTypes.OTK && _currentBrightness > 0)
            {
                if(DateTime.Now.TimeOfDay.Hours >= 6 && DateTime.Now.TimeOfDay.Hours <= 18)
                {
                    Utility.Brightness = _currentBrightness;
                _log.Error(string.Format("CurrentTime {0} Set to current brightness {1}",DateTime.Now,_currentBrightness));
                }
                else
                {
                    Utility.Brightness = 1;
                    _log.Error(string.Format("CurrentTime {0} Set to minimum brightness {1}",DateTime.Now,1));
                }
                
            }
            if(Utility.HardwareType == Utility.HardwareTypes.TD42)
            {
                
                try
                {
                    IPEndPoint DisplayBrightnessAddres = new IPEndPoint(IPAddress.Parse(_configSection["TD42DisplayAddress", "10.1.2.3"]), _configSection["TD42DisplayPort", 880]);

                        using (UdpClient overridePluginClient = new UdpClient())
                        {

                            byte[] b = new byte[] { 3 }; // 3 is the command to show the OSD
                            overridePluginClient.Send(b, b.Length, DisplayBrightnessAddres);
                            _log.Debug(string.Format("Sending OSD command: 3"));
                            overridePluginClient.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Error("Error sending screen off command via UDP", e);
                    }
            }
            _currentBrightness = -1;
        }

        /// <summary>
        /// A duplicate key is ignored without logging, and the screen is not added to the form's
        /// controls here, unlike in the config loaders. Tasks and alerts are hooked only when the
        /// key is new.
        /// </summary>
        public void AddScreen(string key, Screen screen, bool initialiseImmediately)
        {
            if (!_screens.ContainsKey(key))
            {
                _screens.Add(key, screen);

                if (initialiseImmediately && !screen.IsInitialised)
                {
                    screen.Initialise();
                }

                CheckForTasksAndAlerts(screen);
            }
        }

        /// <summary>
        /// Each subsection describes one screen, created from its "ClassName" setting. A created
        /// object that is not a Screen makes the cast throw, and that error, like a duplicate key,
        /// is logged for that section while loading goes on with the next.
        /// </summary>
        private void LoadFromConfig(IConfigSection configSection)
        {
            _screens.Clear();
            //stop nullpointer

            if (configSection == null)
            {
                return;
            }

            IConfigSection[] sections = configSection.GetSections();

            foreach(IConfigSection cSection in sections)
            {
                _log.DebugFormat("Loading screen {0} from config", cSection.Key);

                try
                {
                    Screen screen =
                        (Screen)TypeHelper.CreateConfiguredInstance(cSection, "ClassName");


                    if (screen != null)
                    {
                        screen.Configure(this, cSection);
                        _screens.Add(cSection.Key, screen);

                        int menuPosition = cSection["MenuPosition", -1];

                        if (menuPosition != -1)
                        {
                            _menuControl.AddMenuItem(cSection.Key, menuPosition);
                        }

                        _winCEProcess.Controls.Add(screen);
                    }
                    else
                    {
                        _log.ErrorFormat("{0} is not of type Screen", cSection.Key);
                    }
                }
                catch (Exception e)
                {
                    _log.ErrorFormat("Error loading page {0}: {1}", cSection.Key,
                        e.Message);
                }
            }
        }

        /// <summary>
        /// Only the first section whose key matches exactly is used. The screen is initialised at
        /// once, unlike the startup path, and any error goes back to GetScreen, which logs it and
        /// returns null. A name with no section leaves the dictionary unchanged.
        /// </summary>
        private void DynamicallyLoadScreen(string screenName)
        {

            IConfigSection[] sections = _configSection.GetConfigSection("Screens").GetSections();

            foreach (IConfigSection cSection in sections)
            {
                if (cSection.Key == screenName)
                {
                    try
                    {
                        Screen screen =
                            (Screen)TypeHelper.CreateConfiguredInstance(cSection, "ClassName");


                        if (screen != null)
                        {
                            screen.Configure(this, cSection);
                            _screens.Add(cSection.Key, screen);

                            _winCEProcess.Controls.Add(screen);

                            screen.Initialise();
                            CheckForTasksAndAlerts(screen);


                        }
                        else
                        {
                            _log.ErrorFormat("{0} is not of type Screen", cSection.Key);
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }

                    break;
                }
            }

            
        }

        /// <summary>
        /// Entries without a MenuPosition, or with -1, get no menu item.
        /// </summary>
        private void LoadMenuButtons(IConfigSection configSection)
        {
            //stop nullpointer

            if (configSection == null)
            {
                return;
            }

            IConfigSection[] sections = configSection.GetSections();

            foreach (IConfigSection cSection in sections)
            {
                try
                {
                    int menuPosition = cSection["MenuPosition", -1];

                    if (menuPosition != -1)
                    {
                        _menuControl.AddMenuItem(cSection.Key, menuPosition);
                    }

                }
                catch (Exception e)
                {
                    _log.ErrorFormat("Error loading page {0}: {1}", cSection.Key,
                        e.Message);
                }
            }
        }

        /// <summary>
        /// Runs after all controls are on the form. A section whose screen failed to load makes the
        /// dictionary lookup throw, which is logged for that section only; screens already
        /// initialised are not initialised again but are still hooked for tasks and alerts.
        /// </summary>
        private void InitialiseControls(IConfigSection configSection)
        {
            //stop nullpointer

            if (configSection == null)
            {
                return;
            }

            IConfigSection[] sections = configSection.GetSections();

            foreach (IConfigSection cSection in sections)
            {
                try
                {
                    Screen screen =
                        _screens[cSection.Key];

                    if (screen != null && !screen.IsInitialised)
                    {
                        screen.Initialise();
                    }
                    CheckForTasksAndAlerts(screen);
                }
                catch (Exception e)
                {
                    _log.ErrorFormat("Error initialising screen {0}. {1}", cSection.Key,
                        e.Message);
                }
            }
        }

        /// <summary>
        /// Each subsection adds a menu command that starts a program. MenuPosition must parse as an
        /// integer: a missing value gives an empty string, int.Parse throws, and that item is
        /// logged and skipped.
        /// </summary>
        private void LoadAdditionalMenuItems(IConfigSection configSection)
        {
            //stop nullpointer

            if (configSection == null)
            {
                return;
            }

            IConfigSection[] sections = configSection.GetSections();

            foreach (IConfigSection cSection in sections)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.DebugFormat("Loading menuitem {0} from config", cSection.Key);
                }

                try
                {
                    int menuPosition = int.Parse(cSection["MenuPosition", ""]);
                    string label = cSection["Label", ""];
                    string fileName = cSection["FileName", ""];

                    if (fileName.IndexOf("@ROOTDIR") >= 0)
                    {
                        // The "@ROOTDIR" token in the file name is replaced by Consts.RootDir.
                        fileName = fileName.Replace("@ROOTDIR", Consts.RootDir);
                    }
                    string args = cSection["Arguments", ""];
                    bool singleInstance = cSection["SingleInstance", false];

                    string login = cSection["Login", ""];
                    _menuControl.AddMenuCommandItem(label, menuPosition,
                        fileName, args, singleInstance, login);

                }
                catch (Exception e)
                {
                    _log.ErrorFormat("Error loading page {0}: {1}", cSection.Key,
                        e.Message);
                }
            }
        }

        /// <summary>
        /// Revealing the screen that is already active does nothing. The old screen is hidden and
        /// becomes the last screen before the new one is recorded as active.
        /// </summary>
        private void ScreenRevealed(Screen screen)
        {
            if (_activeScreen == screen)
            {
                return;
            }

            if (_activeScreen != null)
            {
                _log.Debug("Hiding Screen " + _activeScreen.GetType().Name);
                _activeScreen.HideScreen();
                _activeScreen.Hide();
                
                _lastScreen = _activeScreen;
            }

            _log.Debug("Showing Screen " + screen.GetType().Name);
            
            _activeScreen = screen;

            if (_activeScreen.Name != "ShowMessage" && _activeScreen.Name != "POIMessage")
            {
                _currentNonMessageScreen = _activeScreen;
            }

            // Handle login form cancel exit
            if (!screen.IsLoginStarted())
            {
                screen.Show();
                screen.ShowScreen();
                screen.BringToFront();
                // A visible dim overlay is kept above the new screen and keeps the focus; the
                // screen gets focus only when the overlay is hidden.
                if (this._dimScreenControl.Visible)
                {
                    this._dimScreenControl.BringToFront();
                }
                else
                {
                    _log.Debug("bring screen to front and give it focus");
                    screen.Focus();
                }
            }
        }

        /// <summary>
        /// Only acknowledgements from the sender name that RevealScreen uses cause a return to the
        /// initial screen. If the initial screen cannot be found the handler stays subscribed.
        /// </summary>
        private void MessageAcknowledged(string messageSenderName)
        {
            Screen homeScreen = GetScreen(_initialScreen);

            if (homeScreen != null && messageSenderName.Equals("ScreenController"))
            {
                MessageScreen mScreen =
                    GetScreen("ShowMessage") as Controls.MessageScreen;

                if (mScreen != null)
                {
                    mScreen.OnMessageAcknowledged -= new Controls.MessageScreen.MessageAcknowledged(MessageAcknowledged);
                }

                homeScreen.Reveal();
            }
        }


        #region Tasks and Alerts

        /// <summary>
        /// An object may be a task creator, an alert creator, both or neither. Each call adds new
        /// subscriptions; nothing here checks whether the object was hooked before.
        /// </summary>
        private void CheckForTasksAndAlerts(object obj)
        {
            // set up task handlers
            ITaskCreator taskCreator = obj as ITaskCreator;

            if (taskCreator != null)
            {
                taskCreator.NewTaskCreated +=new TaskCreated(NewTaskCreated);

                _log.InfoFormat("ALERT - add task creator {0}", obj);

                if (taskCreator.CurrentTask != null)
                {
                    // A task that is already current on the creator is handled as if it had just
                    // been created.
                    NewTaskCreated(taskCreator.CurrentTask);
                }
            }

            // set up alert handlers
            IAlertCreator alertCreator = obj as IAlertCreator;

            if (alertCreator != null)
            {
                alertCreator.AddAlert +=new AlertCreatorEvent(AddAlert);
                alertCreator.RemoveAlert +=new AlertCreatorEvent(RemoveAlert);

                _log.InfoFormat("ALERT - add alert creator {0}", obj);
            }
        }

        /// <summary>
        /// The Task comparison operator decides pre-emption: when the current task compares greater
        /// than or equal to the new one, the new task is stopped and, if restartable, queued.
        /// Otherwise the current task is stopped, unhooked, its timeout cancelled and, if
        /// restartable, queued, and the new task starts. Example: A running, B arrives with A &gt;=
        /// B, so B waits on the list until A finishes. A running alert is left as it is.
        /// </summary>
        private void NewTaskCreated(Task task)
        {
            if (_currentTask != null)
            {
                if (_currentTask >= task)
                {
                    // stop the task that is just starting
                    _log.InfoFormat("ALERT - new task {0} arrived, lower priority than current {1} task, stopping new one", task.Name, _currentTask.Name);

                    task.StopTask();

                    _log.InfoFormat("ALERT - new task {0} restartable {1}", task.Name, task.TaskRestartable);

                    if (task.TaskRestartable)
                    {
                        _log.InfoFormat("ALERT - adding task {0} to restart list", task.Name);

                        _tasksToRestart.Add(task);
                    }

                    return;
                }
                else
                {
                    // stop the current task
                    _log.InfoFormat("ALERT - new task {0} arrived, higher priority than current {1} task, stopping current one", task.Name, _currentTask.Name);

                    _currentTask.StopTask();
                    // Unhooked before switching, so the stopped task finishing does not restart
                    // the queue, and its timeout cancelled, so it cannot stop the new task.
                    _currentTask.TaskFinished -= new Task.TaskEvent(CurrentTaskFinished);
                    _winCEProcess.Timer.ClearTimer(this);

                    _log.InfoFormat("ALERT - task {0} restartable {1}", _currentTask.Name, _currentTask.TaskRestartable);
                    {
                        if (_currentTask.TaskRestartable)
                        {
                            _log.InfoFormat("ALERT - adding task {0} to restart list", _currentTask.Name);
                            _tasksToRestart.Add(_currentTask);
                        }
                    }
                }
            }

            // set the current task
            _log.InfoFormat("ALERT - starting new task {0}", task.Name);

            _currentTask = task;
            _currentTask.TaskFinished += new Task.TaskEvent(CurrentTaskFinished);

            // The shared timer is started only for tasks that have a timeout. The timer of a
            // replaced task was cancelled above.
            if (_currentTask.Timeout != Task.NO_TIMEOUT)
            {
                _winCEProcess.Timer.SetTimer(this, TASK_DATA, _currentTask.Timeout);
            }
        }

        /// <summary>
        /// Acts on the current task, not on the argument: it unhooks it, cancels its timeout and
        /// moves on to the restart list.
        /// </summary>
        private void CurrentTaskFinished(Task task)
        {
            // restart any overridden tasks
            _log.InfoFormat("ALERT - current task {0} finished", _currentTask.Name);
            _currentTask.TaskFinished -= new Task.TaskEvent(CurrentTaskFinished);
            _winCEProcess.Timer.ClearTimer(this);

            _currentTask = null;
            RestartOldTasks();
        }

        /// <summary>
        /// Takes the newest entry first: with the list [A, B], B restarts and the list becomes [A].
        /// The handler and timer are set before RestartTask so that a task finishing during the
        /// restart is still handled. A failed restart counts as finished, which tries the next
        /// entry; once the list is empty, the alert delay timer is started.
        /// </summary>
        private void RestartOldTasks()
        {
            // restart any overridden tasks
            _log.InfoFormat("ALERT - checking restart list, count {0} ", _tasksToRestart.Count);
            if (_tasksToRestart.Count > 0)
            {
                _currentTask = _tasksToRestart[_tasksToRestart.Count - 1];
                _tasksToRestart.Remove(_currentTask);

                _log.InfoFormat("ALERT - restarting {0} ", _currentTask.Name);

                _currentTask.TaskFinished += new Task.TaskEvent(CurrentTaskFinished);

                if (_currentTask.Timeout != Task.NO_TIMEOUT)
                {
                    _winCEProcess.Timer.SetTimer(this, TASK_DATA, _currentTask.Timeout);
                }

                if (!_currentTask.RestartTask())
                {
                    _log.InfoFormat("ALERT - current task {0} restart failed", _currentTask.Name);
                    CurrentTaskFinished(_currentTask);
                }
            }
            else
            {
                _winCEProcess.Timer.SetTimer(this, ALERT_DATA, ALERT_DELAY);
            }
        }

        /// <summary>
        /// A task timeout stops the current task and moves on to the restart list; the timer is not
        /// cleared because it has just fired.
        /// </summary>
        private void TimerTimedOut(object cookie, object data)
        {
            if (!cookie.Equals(this))
            {
                return;
            }

            if (data.Equals(TASK_DATA))
            {
                _log.InfoFormat("ALERT - current task {0} timed out", _currentTask.Name);

                _currentTask.StopTask();
                _currentTask.TaskFinished -= new Task.TaskEvent(CurrentTaskFinished);
                _currentTask = null;
                RestartOldTasks();
            }
            else if (data.Equals(ALERT_DATA))
            {
                // Alerts start only while no task and no other alert is running; a task always
                // takes precedence.
                if (_currentTask == null && _currentAlert == null)
                {
                    StartNextAlert();
                }
            }
        }

        /// <summary>
        /// A new alert starts at once only when nothing is running; otherwise it waits for the
        /// alert delay timer.
        /// </summary>
        private void AddAlert(Alert alert)
        {
            _log.InfoFormat("ALERT - add alert {0}", alert.Name);

            _alerts.Add(alert);

            if (_currentTask == null && _currentAlert == null)
            {
                StartNextAlert();
            }
        }

        /// <summary>
        /// Unknown alerts are ignored. Removing the running alert clears _currentAlert, but no
        /// timer is started here, so the next alert waits for AddAlert or the alert delay timer.
        /// </summary>
        private void RemoveAlert(Alert alert)
        {
            if (_alerts.Contains(alert))
            {
                _log.InfoFormat("ALERT - remove alert {0}", alert.Name);
                _alerts.Remove(alert);
                if (alert.Equals(_currentAlert))
                {
                    _currentAlert = null;
                }
            }
        }

        /// <summary>
        /// The chosen alert stays in _alerts while it runs and is removed when it finishes. An
        /// alert that asks to switch the screen on, while the status model does not report the
        /// screen disabled, sends the NEC screen-on packet when that service exists and hides the
        /// dim overlay through UISafeInvoker.
        /// </summary>
        private void StartNextAlert()
        {
            if (_alerts.Count == 0)
            {
                return;
            }

            _currentAlert = GetHighestAlert(AlertPriority.High);

            if (_currentAlert != null)
            {
                //switch on screen
                if (_currentAlert.SwicthOnScreen && !_statusModel.IsScreenDisabled)
                {
                    INECComs nec =
                        ServicesList.Instance["NEC"] as INECComs;

                    if (nec != null)
                    {
                        _log.Info("Send switch screen on message to NEC");
                        MelbeMex.Transport.CE.Core.Protocol.NEC_SwitchScreenOn packet =
                            new MelbeMex.Transport.CE.Core.Protocol.NEC_SwitchScreenOn();

                        packet.ScreenOn=true;
                        NECPacket necPacket =
                            new NECPacket(
                                MessageType.CommandRecord, packet.ToByte());

                        nec.SendPacket(necPacket, 10);
                        
                    }
                    UISafeInvoker.Instance.BeginInvokeIfRequired(new MethodCallInvoker(SafeHideDimScreen), null);
                }

                _log.InfoFormat("ALERT - starting alert {0}", _currentAlert.Name);

                _currentAlert.AlertFinished += new Alert.AlertEvent(AlertFinished);
                _currentAlert.StartAlert();
            }
        }

        /// <summary>
        /// The next alert is scheduled only when no task is running; otherwise RestartOldTasks
        /// starts the alert delay once the restart list is empty.
        /// </summary>
        private void AlertFinished(Alert alert)
        {
            _log.InfoFormat("ALERT - alert {0} finished", alert.Name);

            alert.AlertFinished -= new Alert.AlertEvent(AlertFinished);
            RemoveAlert(alert);

            // next alert
            if (_currentTask == null)
            {
                // timer to allow animation and display of screen (visible = true)
                _winCEProcess.Timer.SetTimer(this, ALERT_DATA, ALERT_DELAY);
            }
        }

        /// <summary>
        /// Returns the first alert, in the order added, at the given priority; if there is none, it
        /// steps the priority down one enum value and searches again, stopping after Low. Example:
        /// alerts [X Low, Y High] searched from High returns Y, and with two High alerts the
        /// earlier one wins. It returns null only when no alert matches at any level.
        /// </summary>
        private Alert GetHighestAlert(AlertPriority priorty)
        {
            foreach (Alert alert in _alerts)
            {
                if (alert.Priority == priorty)
                {
                    return alert;
                }
            }

            if (priorty != AlertPriority.Low)
            {
                priorty--;
                return GetHighestAlert(priorty);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Matches the MethodCallInvoker signature; the argument array is ignored.
        /// </summary>
        private void SafeHideDimScreen(object[] obj)
        {
            this.HideDimScreen();
        }


        #region IEnumerable Members

        /// <summary>
        /// Enumerates screens in dictionary order; it must not be used after Dispose, which sets
        /// the dictionary to null.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _screens.Values.GetEnumerator();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes every screen and drops the dictionary; a second call finds it null and does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_screens != null)
            {
                foreach (Screen screen in _screens.Values)
                {
                    screen.Dispose();
                }

                _screens.Clear();
                _screens = null;
            }
        }

        #endregion
    }

}
