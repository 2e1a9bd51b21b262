using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

using MelbeMex.Sys.IO;
using MelbeMex.Sys.IO.Nec;
using MelbeMex.Sys.Collections;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Sys.Loader;
using MelbeMex.Sys.Threading;
using MelbeMex.Sys;

using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Core.M16;

using MelbeMex.Transport.CE.Core.UI;

using log4net;

using ICSharpCode.SharpZipLib.Zip;
using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;

using TimeZone = MelbeMex.Transport.CE.Core.TimeZone;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Hosts the shell. It builds the services and models, routes NEC packets through the
	/// dispatchers, handles M16 polling and predefined functions from Mcc, and owns the screen
	/// controller.
	/// </summary>
	public class WinCEProcess : BaseControl, IBackgroundControl, ITranslateKeyPress, IVersion
	{
        static private readonly ILog _log = LogManager.GetLogger(typeof(WinCEProcess));
        /// <summary>
        /// The log levels are read once when the type loads. Changing the log4net levels later does
        /// not affect these checks, though the few direct _log calls still honour them.
        /// </summary>
        static private readonly bool _logIsDebugEnabled = _log.IsDebugEnabled;
        static private readonly bool _logIsErrorEnabled = _log.IsErrorEnabled;
        static private readonly bool _logIsFatalEnabled = _log.IsFatalEnabled;
        static private readonly bool _logIsInfoEnabled = _log.IsInfoEnabled;
        static private readonly bool _logIsWarnEnabled = _log.IsWarnEnabled;

        [DllImport("coredll.dll", EntryPoint="SetSystemPowerState")]
        internal static extern int SetSystemPowerState(string psState, int StateFlags, int Options);
        private const int POWER_FORCE = 0x00001000;
        private const int POWER_STATE_SUSPEND = 0x00200000;

        [DllImport("GpioLib.dll", EntryPoint = "SetPinAltFn")]
        public static extern bool SetPinAltFn(int pinNum, int altFn, bool dirOut);

        [DllImport("GpioLib.dll", EntryPoint = "SetPinLevel")]
        public static extern void SetPinLevel(int pinNum, int val);

        [DllImport("GpioLib.dll", EntryPoint = "SetPinDir")]
        public static extern void SetPinDir(int pinNum, int val);

        [DllImport("GpioLib.dll", EntryPoint = "GetPinAltFn")]
        public static extern int GetPinAltFn(int pinNum);

        [DllImport("GpioLib.dll", EntryPoint = "SetGPIOAltFn")]
        public static extern bool SetGPIOAltFn(int gpioNum, int altFn, bool dirOut);

        [DllImport("GpioLib.dll", EntryPoint = "SetGPIOLevel")]
        public static extern void SetGPIOLevel(int gpioNum, int val);

        [DllImport("GpioLib.dll", EntryPoint = "SetGPIODir")]
        public static extern void SetGPIODir(int gpioNum, int val);

        [DllImport("GpioLib.dll", EntryPoint = "GetGPIOAltFn")]
        public static extern int GetGPIOAltFn(int gpioNum);

        [DllImport("coredll", EntryPoint = "AudioUpdateFromRegistry")]
        private static extern void AudioUpdateFromRegistry();

        public delegate void ChangeEvent(WinCEProcess winCEProcess);
        public event ChangeEvent PacketFailure;

        public ResponseTimer Timer
        {
            get { return _responseTimer; }
        }

        private AutoResetEvent  _event = new AutoResetEvent(false);

        private Image                       _backgroundImage;
        private bool                        _useScreens;

        protected IEventFactory             _eventFactory;
        protected ModelList                 _modelList;                         // The various models that divide up the data
        protected IConfigSection            _configurationSection;              // Application configuration source (SHELL)
        protected IConfigSection            _targetConfigurationSection;        // Target Configuration Section (Compass, IVMS, etc)

		protected PacketDispatcher          _listenerPacketDispatcher;           // Dispatches all packets that no one else has claimed
        protected PacketDispatcher          _ackPacketDispatcher;           // Dispatches all packets that no one else has claimed that are Acks
        protected PacketDispatcher          _ackPrivatePacketDispatcher;          // Dispatches all private packets (as opposed to standard protocol packets) that have been Acked
		protected PacketDispatcher          _privatePacketDispatcher;            // Dispatches all private packets (as opposed to standard protocol packets)
        protected PacketDispatcher          _packetFailureDispatcher;

        protected ResponseTimer             _responseTimer;
        protected System.Windows.Forms.Timer _m16Refresh;

        protected ScreenController _screenController;
        private string _appTitle;

        private IM16Service _m16;

        #region Constructor/Destructor
        public WinCEProcess(string title, IConfigSection targetConfigSection, IConfigSection configSection, Color backColor, int width, int height)
        {
            _useScreens = true;
            _appTitle = title;

            _renderOffscreen = false;
            _configurationSection = configSection;
            _targetConfigurationSection = targetConfigSection;

            BackColor = backColor;
            Width = width;
            Height = height;

            Resize += new EventHandler(WinCEProcess_Resize);

            Consts.ThemeChanged += new Consts.ChangeEvent(Consts_ThemeChanged);

            Init();
        }

        /// <summary>
        /// This constructor has no screens. It sets up no fonts, time zone, background or screen
        /// controller. Members that use _screenController without a null check need the other
        /// constructor.
        /// </summary>
        public WinCEProcess(IConfigSection targetConfigSection, IConfigSection configSection)
        {
            _useScreens = false;

            _renderOffscreen = false;
            _configurationSection = configSection;
            _targetConfigurationSection = targetConfigSection;

            Init();
        }
        #endregion

        #region Gui theme processing many things
        private void Consts_ThemeChanged()
        {
            Invalidate();
        }
        #endregion

        #region Initialisation
        private void Init()
        {
            try
            {
                if (_useScreens)
                {
                    CopyFonts();
                    SetTimeZone();
                    _backgroundImage = Consts.Images["Background"];
                }

                _eventFactory = (IEventFactory)_targetConfigurationSection.CreateInstance("EventFactoryType");

                // Initialise the ResponseTimer - This is used to timeout packets that havent not received a successful reply.
                _responseTimer = new ResponseTimer(_eventFactory);
                _responseTimer.ResponseTimedOut += new ResponseTimer.ResponseTimerEvent(_responseTimer_ResponseTimedOut);

                // Create the packet dispatchers
                _listenerPacketDispatcher = new PacketDispatcher("Listener", false);
                _ackPacketDispatcher = new PacketDispatcher("Ack", false);
                _ackPrivatePacketDispatcher = new PacketDispatcher("AckPrivate", false);
                _privatePacketDispatcher = new PacketDispatcher("Private", false);
                _packetFailureDispatcher = new PacketDispatcher("Failed", false);

                _listenerPacketDispatcher.AddHandler(MessageType.CE_PRIVATE_COMMAND, new PacketHandler(handle_CE_PRIVATE_COMMAND));
                _ackPacketDispatcher.AddHandler(MessageType.NEC_PRIVATE_COMMAND, new PacketHandler(handle_ack_NEC_PRIVATE_COMMAND));

                if (_useScreens)
                {
                    _privatePacketDispatcher.AddHandler(CEPrivateMessageType.POWER_OFF, new PacketHandler(process_CE_POWER_OFF));
                    _privatePacketDispatcher.AddHandler(CEPrivateMessageType.SCREEN_ON, new PacketHandler(process_ScreenOn));
                    _privatePacketDispatcher.AddHandler(CEPrivateMessageType.SCREEN_OFF, new PacketHandler(process_ScreenOff));
                }


                // Services from the target section are initialised before those from the shell
                // section.
                ServicesList.InitialiseFromConfig(_targetConfigurationSection.GetConfigSection("Services"));
                ServicesList.InitialiseFromConfig(_configurationSection.GetConfigSection("Services"));

                // ModelList, the "Mcc" service and the event factory are required. If any is
                // missing or of the wrong type, the resulting exception lands in the catch below,
                // which tears everything down.
                _modelList = ServicesList.Instance["Models"] as ModelList;
                _modelList.WinCEProcess = this;
                IStatusModel statusModel = _modelList.GetModel("Status") as IStatusModel;
                if (statusModel != null)
                {
                    // This assumes the shell section is a ConfigurationSettings. A missing name
                    // becomes an empty string, and a missing version part becomes -1.
                    statusModel.ShellConfigName = (_configurationSection as ConfigurationSettings).ConfigName ?? string.Empty;
                    statusModel.ShellConfigVersionMajor = (_configurationSection as ConfigurationSettings).VersionMajor ?? -1;
                    statusModel.ShellConfigVersionMinor = (_configurationSection as ConfigurationSettings).VersionMinor ?? -1;
                }

                // Handle NEC reception events
                ServicesList.Instance.Start();

                INECComs comms = ServicesList.Instance["NEC"] as INECComs;

                if (comms != null)
                {
                    comms.PacketReceived += new PacketHandler(_NECComs_PacketReceived);
                    comms.AckPacketReceived += new PacketHandler(_NECComs_AckPacketReceived);
                }

                _m16 = ServicesList.Instance["M16"] as IM16Service;
                if (_m16 != null)
                {
                    _m16.OnMDTServerAddress += new MDTServerAddress(M16_OnMDTServerAddress);
                    // The seven requests go out once right away, so the first replies don't have
                    // to wait for the first 3 s timer tick.
                    M16TickIDPInit();
                    _m16Refresh = new System.Windows.Forms.Timer();
                    _m16Refresh.Tick += new EventHandler(_m16Refresh_Tick);
                    _m16Refresh.Interval = 3000;
                    _m16Refresh.Enabled = true;
                }

                InterfaceCommsService interfaceCommsService = ServicesList.Instance["Mcc"] as InterfaceCommsService;

                interfaceCommsService.DataHandler.OnPredefinedFunction += new MccPredefinedFunctionDelegate(PredefinedFunctionStart);

                if (_useScreens)
                {
                    _screenController = new ScreenController();
                    _screenController.Initialise(_configurationSection.GetConfigSection("ScreenController"), this);

                    // If we are an IAP build then add that as a model, and initialise all the IAP screens
                    if (statusModel != null && statusModel.IAPBuild)
                    {
                        // The IAP provider and the Mass screen hook are only set up when no "IAP"
                        // model came from configuration. The phone setting, screens and menu item
                        // below are added in either case.
                        if (_modelList.GetModel("IAP") == null)
                        {
                            // Add the IAPModel as a provider
                            Type type = Type.GetType("MelbeMex.Transport.CE.IAP.IAPModel,MelbeMex.Transport.CE.IAP");
                            IProvider provider = Activator.CreateInstance(type) as IProvider;
                            if (provider != null)
                            {
                                ConfigurationSection configSection = new ConfigurationSection("IAP");
                                System.Collections.Specialized.NameValueCollection configItems = configSection.GetStrings();
                                // The section is built in memory and is not read from the config
                                // file, so these values are fixed in code: 14 days of history and
                                // a prompt interval of 60 minutes.
                                configItems["SDVersionFileName"] = "sdversion.dat";
                                configItems["SDCategoryFileName"] = "sdcategory.dat";
                                configItems["SDCommentCodeFileName"] = "sdcomment.dat";
                                configItems["EntryFileName"] = "entries.dat";
                                configItems["DaysOfHistory"] = "14";
                                configItems["PromptTimeSpanMinutes"] = "60";

                                // Order matters here. The provider is initialised, then given the
                                // WinCEProcess, then added to the model list, and only then run.
                                // This way Run() sees a fully registered model.
                                provider.Initialise("IAP", configSection);

                                BaseModel baseModel = provider as BaseModel;
                                if (baseModel != null)
                                {
                                    baseModel.WinCEProcess = _modelList.WinCEProcess;
                                }
                                _modelList.AddProvider(provider);

                                IRunnable runnable = provider as IRunnable;
                                if (runnable != null)
                                {
                                    runnable.Run();
                                }
                            }

                            // Now make sure the weight screen refreshes if necessary
                            Screen weightScreen = _screenController.GetScreen("Mass");

                            if (weightScreen != null)
                            {
                                // InitialiseIAP is optional. A weight screen without a public
                                // instance method of that name is left as is.
                                MethodInfo mi = weightScreen.GetType().GetMethod("InitialiseIAP", BindingFlags.Public | BindingFlags.Instance);
                                if (mi != null)
                                {
                                    mi.Invoke(weightScreen, new object[] { });
                                }
                            }
                        }



                        IModel phoneModel = _modelList.GetModel("Phone");

                        if (phoneModel != null)
                        {
                            Type phoneModelType = phoneModel.GetType();

                            // This private field is found by name through reflection. If it is
                            // renamed, GetField returns null and the setting is skipped without
                            // any error.
                            FieldInfo simCardSlotsAllowedField = phoneModelType.GetField("_simCardSlot2PhoneAllowed", BindingFlags.NonPublic | BindingFlags.Instance);

                            if (simCardSlotsAllowedField != null)
                            {
                                simCardSlotsAllowedField.SetValue(phoneModel, false);
                            }
                        }

                        List<Screen> iapScreens = new List<Screen>();

                        if (_screenController.GetScreen("IAP", false) == null)
                        {
                            Screen screenIAP = CreateScreen("IAP", "MelbeMex.Transport.CE.IAP.IAPMain,MelbeMex.Transport.CE.IAP", null);
                            iapScreens.Add(screenIAP);
                        }

                        if (_screenController.GetScreen("IAPPrompt", false) == null)
                        {
                            Screen screenIAPPrompt = CreateScreen("IAPPrompt", "MelbeMex.Transport.CE.IAP.IAPPrompt,MelbeMex.Transport.CE.IAP", null);
                            iapScreens.Add(screenIAPPrompt);
                        }

                        if (_screenController.GetScreen("SDDeclaration", false) == null)
                        {
                            Screen screen = CreateScreen("SDDeclaration", "MelbeMex.Transport.CE.IAP.SDDeclaration,MelbeMex.Transport.CE.IAP", null);
                            iapScreens.Add(screen);
                        }

                        if (_screenController.GetScreen("SDVehicleCategory", false) == null)
                        {
                            Screen screen = CreateScreen("SDVehicleCategory", "MelbeMex.Transport.CE.IAP.SDVehicleCategory,MelbeMex.Transport.CE.IAP", null);
                            iapScreens.Add(screen);
                        }

                        if (_screenController.GetScreen("SDCommentCode", false) == null)
                        {
                            Screen screen = CreateScreen("SDCommentCode", "MelbeMex.Transport.CE.IAP.SDCommentCode,MelbeMex.Transport.CE.IAP", null);
                            iapScreens.Add(screen);
                        }

                        if (_screenController.GetScreen("SDComment") == null)
                        {
                            Screen screen = CreateScreen("SDComment", "MelbeMex.Transport.CE.IAP.SDComment,MelbeMex.Transport.CE.IAP", null);
                            iapScreens.Add(screen);
                        }

                        if (_screenController.GetScreen("SDAxleCount") == null)
                        {
                            Screen screen = CreateScreen("SDAxleCount", "MelbeMex.Transport.CE.IAP.SDAxleCount,MelbeMex.Transport.CE.IAP", null);
                            iapScreens.Add(screen);
                        }

                        if (_screenController.GetScreen("SDTCMass") == null)
                        {
                            Screen screen = CreateScreen("SDTCMass", "MelbeMex.Transport.CE.IAP.SDTCMass,MelbeMex.Transport.CE.IAP", null);
                            iapScreens.Add(screen);
                        }

                        // add, initialise and control each IAP screen
                        foreach (Screen screen in iapScreens)
                        {
                            _screenController.AddScreen(screen.Name, screen, false);
                        }

                        // has to be a different loop because some screens call GetScreen(), which will fail if all screens havent added yet
                        foreach (Screen screen in iapScreens)
                        {
                            screen.Initialise();
                        }

                        foreach (Screen screen in iapScreens)
                        {
                            // Screens become child controls only after every one has been
                            // initialised.
                            this.Controls.Add(screen);
                        }

                        // enable the motion icon if there is a status bar
                        if (_screenController.StatusBar != null)
                        {
                            _screenController.StatusBar.EnableMotionIcon();
                        }

                        // add ourselves to the menu
                        _screenController.MenuControl.AppendMenuItem("IAP");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in Init is logged and followed by Deinit. The constructor
                // still returns an object, but its later fields stay null.
                if (_logIsFatalEnabled) _log.Fatal(@"WinCEProcess() Failed", ex);
                Deinit();
            }
        }

        private Screen CreateScreen(string name, string className, System.Collections.Specialized.NameValueCollection extraConfigs)
        {
            ConfigurationSection sddecConfigSection = new ConfigurationSection(name);
            System.Collections.Specialized.NameValueCollection configItems = sddecConfigSection.GetStrings();
            configItems["ClassName"] = className;

            if ((extraConfigs != null) && (extraConfigs.Count > 0))
            {
                configItems.Add(extraConfigs);
            }

            Screen screen = (Screen)TypeHelper.CreateConfiguredInstance(sddecConfigSection, "ClassName");
            screen.Configure(_screenController, sddecConfigSection);

            return screen;
        }

        private void _m16Refresh_Tick(object sender, EventArgs e)
        {
            M16TickIDPInit();
        }

        private void M16TickIDPInit()
        {
            _log.Debug("sending 7 cmds to M16");
            _m16.SendFleetUnitIdRequest();
            _m16.SendMdtServerRequest();
            _m16.SendListenerRequest();
            _m16.SendRevisonRequest();
            _m16.SendCommsRequest();
            _m16.SendSatelliteCheckStatus();
            _m16.RequestTrackingFlags();
        }

        private void M16_OnMDTServerAddress(System.Net.IPEndPoint address)
        {
            if (_m16.FleetID > 0 && _m16.UnitID > 0)
            {
                // The refresh drops from every 3 s to every 60 s only once the server address
                // reply arrives with both FleetID and UnitID above zero. For example, a reply with
                // FleetID 5 and UnitID 0 keeps the 3 s polling. Nothing here switches the interval
                // back to 3000.
                _m16Refresh.Interval = 60000;
            }
        }

        #endregion

        #region Screen Status Control
        public void SetStatusText(string statusMessage)
        {
            if (_screenController != null)
            {
                _screenController.SetStatusText(statusMessage);
            }
        }

        public void SetStatusText(string statusMessage, bool clearText)
        {
            if (_screenController != null)
            {
                _screenController.SetStatusText(statusMessage, clearText);
            }
        }
        #endregion


        private void SetTimeZone()
        {
            TimeZone timeZone;
            if (!System.IO.File.Exists(Consts.TimeZoneFileName))
            {
                // With no time zone file, the default zone is used with auto adjust on.
                timeZone = TimeZone.FromName("AUS Eastern Standard Time");
                if (_log.IsDebugEnabled)
                {
                    _log.DebugFormat("Setting timezone to {0} {1}", "AUS Eastern Standard Time", timeZone.ToString());
                }
                TimeZone.AutoAdjust = true;
                timeZone.Set();
            }
            else
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(Consts.TimeZoneFileName);
                try
                {
                    string timeZoneName = sr.ReadLine();
                    string autoAdjust   = sr.ReadLine();
                    timeZone = TimeZone.FromName(timeZoneName);
                    if (_log.IsDebugEnabled)
                    {
                        _log.DebugFormat("Setting timezone to {0} {1}", timeZoneName, timeZone.ToString());
                    }
                    // Auto adjust is on when the second line is missing, blank, or "true" in any
                    // letter case. Any other text turns it off. The text is not trimmed before the
                    // comparison, so " true" turns it off.
                    if (autoAdjust == null || autoAdjust.Trim().Length == 0 || autoAdjust.ToLower() == "true")
                    {
                        TimeZone.AutoAdjust = true;
                    }
                    else
                    {
                        TimeZone.AutoAdjust = false;
                    }

                    timeZone.Set();
                }
                catch (Exception ex)
                {
                    _log.Debug("Eror setting timezone", ex);
                }

                finally
                {
                    sr.Close();
                }
            }
        }

        #region Packet Processing
        // Handle messages as received by the comms component
        // These are processed by the connected 'process' 
        // The event handler will process what is exceptional from generic processing.
        public void _NECComs_PacketReceived(NECPacket necPacket, ref bool handled)
        {
            try
            {
                if (_logIsInfoEnabled && necPacket.MessageType != MessageType.NEC_PRIVATE_COMMAND)
                {
                    _log.Info("Dispatch() " + necPacket.MessageType.ToString());
                }

                // Any incoming packet clears the pending response timer keyed by its message type
                // number before it is dispatched. This happens even when no handler claims it.
                _responseTimer.ClearTimer((int)necPacket.MessageType);
                _listenerPacketDispatcher.Dispatch(necPacket.MessageType, necPacket, ref handled);
            }
            catch (Exception ex)
            {
                if (_logIsErrorEnabled)
                    _log.ErrorFormat(@"_NECComs_PacketReceived() Failed : {0}. {1}", StringHelper.GetBufferHexString(necPacket.ToByte()), ex.Message);
            }
        }

        // Handle Acks to messages sent from the comms component
        // It means the local message has been processed
        public void _NECComs_AckPacketReceived(NECPacket necPacket, ref bool handled)
        {
            // Acks are marked handled before dispatch, so an ack counts as consumed even when no
            // handler is registered for its type or the dispatch throws.
            handled = true;
            try
            {
                if (_logIsInfoEnabled && necPacket.MessageType != MessageType.NEC_PRIVATE_COMMAND)
                {
                    _log.Info("Dispatch() " + necPacket.MessageType.ToString());
                }

                _ackPacketDispatcher.Dispatch(necPacket.MessageType, necPacket, ref handled);
            }
            catch (Exception ex)
            {
                if (_logIsErrorEnabled)
                    _log.ErrorFormat(@"_NECComs_AckPacketReceived() Failed : {0}. {1}", StringHelper.GetBufferHexString(necPacket.ToByte()), ex.Message);
            }
        }

        private void handle_CE_PRIVATE_COMMAND(NECPacket necPacket, ref bool handled)
        {
            // The first payload byte selects the private command. An empty payload makes this
            // index throw, and the exception is logged by the catch in _NECComs_PacketReceived.
            CEPrivateMessageType privateCommand = (CEPrivateMessageType)necPacket.Payload[0];

            if (_logIsInfoEnabled)
            {
                _log.Info("Dispatch() CE_PRIVATE_COMMAND " + privateCommand.ToString());
            }

            _privatePacketDispatcher.Dispatch(privateCommand, necPacket, ref handled);
        }

        //  NEC_PRIVATE_COMMANDS have the packet type in the payload
        private void handle_ack_NEC_PRIVATE_COMMAND(NECPacket necPacket, ref bool handled)
        {
            NECPrivateMessageType privateCommand = (NECPrivateMessageType)necPacket.Payload[0];

            if (_logIsInfoEnabled)
            {
                _log.Info("Dispatch Ack() NEC_PRIVATE_COMMAND " + privateCommand.ToString());
            }

            _ackPrivatePacketDispatcher.Dispatch(privateCommand, necPacket, ref handled);
        }

        private void _responseTimer_ResponseTimedOut(Object cookie, Object data)
        {
            NECPacket necPacket = data as NECPacket;
            
            // Timeout data that is not an NECPacket is ignored without raising any failure.
            if (necPacket != null)
            {
                handleFailedPacket(necPacket);
            }
        }

        private bool handleFailedPacket(NECPacket necPacket)
        {
            bool handled = false;                       // Normal processing sets this to true...

            _packetFailureDispatcher.Dispatch(necPacket.MessageType, necPacket, ref handled);

            // PacketFailure is raised only when no handler on the failure dispatcher set handled.
            // The return value tells the caller the same thing.
            if (!handled && PacketFailure != null)
            {
                PacketFailure(this);
            }
            return handled;
        }

        private void process_CE_POWER_OFF(NECPacket necPacket, ref bool handled)
        {
            handled = true;

            _log.Info(@"Received CE POWER OFF message");

            LoginService svc = (LoginService)ServicesList.Instance["LoginService"];


            // Let the login service know we are going to sleep/reboot so that the current
            // user can remain logged in if required by the configuration.
            if (!svc.SaveLoginStateBetweenReboots("MccLoginProvider"))
            {
                svc.LogoutAllUsersAllProviders();
            }

            // Streamlink hardware shuts down by exiting the application. All other hardware is put
            // into a forced suspend.
            if (Utility.HardwareType == Utility.HardwareTypes.StreamlinkMarlin ||
                Utility.HardwareType == Utility.HardwareTypes.Streamlink)
            {
                _screenController.SetStatusText("Shutting Down...");
                System.Windows.Forms.Application.Exit();
            }
            else
            {
                SetSystemPowerState(null, POWER_STATE_SUSPEND, POWER_FORCE);
            }
        }

        private static void TurnOSScreenClicksOff()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"ControlPanel\Volume");

            if (key != null)
            {
                key.SetValue("Key", 0x10000, RegistryValueKind.DWord);
                key.SetValue("Screen", 0x10000, RegistryValueKind.DWord);
	            // The new values only take effect after both are written, when the audio settings
	            // are reloaded from the registry.
	            AudioUpdateFromRegistry();
            }
        }

        /// <summary>
        /// These hold the alternate functions that screen-on puts back on pins 68 and 82. They
        /// start at 0.
        /// </summary>
        private int _altFn68 = 0;
        private int _altFn82 = 0;

        private void process_ScreenOn(NECPacket packet, ref bool handled)
        {
            // Only Marlin hardware handles these two commands. On other hardware handled is left
            // unchanged, so the packet stays unclaimed.
            if(Utility.HardwareType == Utility.HardwareTypes.Marlin)
            {
                handled = true;
                SetPinAltFn(68, _altFn68, false);
                SetPinAltFn(82, _altFn82, false);
            }
        }

        private void process_ScreenOff(NECPacket packet, ref bool handled)
        {
            if (Utility.HardwareType == Utility.HardwareTypes.Marlin)
            {
                handled = true;
                // Each pin first has its alternate function released as an output, and only then
                // gets its direction set and is driven to level 0.
                SetPinAltFn(68, -1, true);
                SetPinDir(68, 1);
                SetPinLevel(68, 0);

                SetPinAltFn(82, -1, true);
                SetPinDir(82, 1);
                SetPinLevel(82, 0);
            }
        }

        private bool ControlReallyVisibleAndEnabled(Control control)
        {
            if (!control.Visible || !control.Enabled) return false;
            // The check recurses through the parents until it reaches a control with no parent.
            return control.Parent == null ? true : ControlReallyVisibleAndEnabled(control.Parent);
        }

        #endregion

        private void WinCEProcess_Resize(object sender, EventArgs e)
        {
            if (_screenController != null)
            {
                _screenController.LayoutScreens();
            }
        }

        public IModel GetModel(string name)
        {
            return _modelList.GetModel(name);
        }

        #region IDisposable
        protected override void Dispose(bool disposing)
        {
            Deinit();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Deinit can run from both Dispose and the finalizer. The background image and response
        /// timer are nulled so they are not disposed twice. Failures on repeated calls are
        /// swallowed by the empty catch.
        /// </summary>
        ~WinCEProcess()
        {
            Deinit();
        }

        private void Deinit()
        {
            try
            {
                Consts.Dispose();
                if (_event != null) _event.Set();

                if (_backgroundImage != null)
                {
                    _backgroundImage.Dispose();
                    _backgroundImage = null;
                }
                ServicesList.Instance.Dispose();

                if (_m16Refresh != null)
                {
                    // The M16 timer is only stopped here, not disposed.
                    _m16Refresh.Enabled = false;
                }

                if (_screenController != null)
                {
                    _screenController.Dispose();
                }

                if (_responseTimer != null)
                {
                    _responseTimer.Dispose();
                    _responseTimer = null;
                }
            }
            catch
            {
                
            }

        }
        #endregion

        public void Start()
        {
            // Start runs the resize handler once to lay the screens out at the current size.
            WinCEProcess_Resize(this, null);
        }

        private void CopyFonts()
        {
            try
            {
                string[] files = Directory.GetFiles(SatelliteFile.ResolveFileName("Fonts"), "*.ttf");
                foreach (string font in files)
                {
                    // Every .ttf file in the Fonts folder is registered. Any failure, such as a
                    // missing folder, is swallowed, and the system fonts stay in use.
                    Win32.AddFontResource(font);
                }
            }
            catch
            {
            }
        }

        #region IBackgroundControl Members
        public void BackgroundPaint(Graphics g, Rectangle clipRect, Control controlToPaint)
        {
            // Without a background image nothing is painted, and the child keeps whatever was
            // drawn before.
            if (_backgroundImage == null)
            {
                return;
            }

            // This finds where controlToPaint's origin lies in this control, so the shared
            // background image stays aligned behind each child. For example, a child at (10,20)
            // with clip (0,0,50,30) draws source rect (10,20,50,30) at (0,0).
            Point pos = PointToClient(controlToPaint.PointToScreen(new Point(0, 0)));

            Rectangle srcRect = clipRect;
            srcRect.Offset(pos.X, pos.Y);

            g.DrawImage(_backgroundImage, clipRect.X, clipRect.Y, srcRect, GraphicsUnit.Pixel);
        }
        #endregion

        protected override void RenderForeground(PaintEventArgs e)
        {
        }


        public void RevealScreen(string screenId)
        {
            _screenController.RevealScreen(screenId);
        }

        public void RevealInitialScreen()
        {
            _screenController.RevealInitialScreen();
        }

        public void RevealLastScreen()
        {
            if (_screenController.LastScreen != null)
            {
                _screenController.LastScreen.Reveal();
            }
            else
            {
                _screenController.RevealInitialScreen();
            }
        }

        public Screen GetScreen(string screenId)
        {
            return _screenController.GetScreen(screenId);
        }

        public Screen GetScreen(string screenId, bool forceInitialise)
        {
            return _screenController.GetScreen(screenId, forceInitialise);
        }

        public void RevealLastNonMessageScreen()
        {
            if (_screenController.LastNonMessageScreen != null)
            {
                _screenController.LastNonMessageScreen.Reveal();
            }
            else
            {
                _screenController.RevealInitialScreen();
            }
        }

        #region ITranslateKeyPress Members
        public bool Translate(char keyASCII)
        {
            // The current screen gets the key first. After that, each child that is visible and
            // enabled all the way up its parent chain gets it in Controls order. The first one to
            // return true stops the search.
            ITranslateKeyPress translateKeyPress = _screenController.CurrentScreen as ITranslateKeyPress;

            if (translateKeyPress != null && translateKeyPress.Translate(keyASCII))
            {
                return true;
            }
            foreach (Control control in this.Controls)
            {
                translateKeyPress = control as ITranslateKeyPress;

                if (translateKeyPress != null && ControlReallyVisibleAndEnabled(control))
                {
                    if (translateKeyPress.Translate(keyASCII))
                    {
                        return true;
                    }
                }

            }
            return false;
        }
        #endregion

        public string AppTitle
        {
            get { return _appTitle; }
        }

        public PacketDispatcher ListenerPacketDispatcher
        {
            get { return _listenerPacketDispatcher; }
        }

        public PacketDispatcher PrivatePacketDispatcher
        {
            get { return _privatePacketDispatcher; }
        }

        public PacketDispatcher AckPrivatePacketDispatcher
        {
            get { return _ackPrivatePacketDispatcher; }
        }

        public void PlaySpeach(string speach, bool timeDelayRequired)
        {
            IMap mapModel = GetMap();

            if (mapModel != null)
            {
                mapModel.Speak(speach, 0, timeDelayRequired);
            }
        }

        public IMap GetMap()
        {
            // A Map screen is preferred and is fetched without forcing initialisation. Only when
            // there is no Map screen is the "MapModel" model used.
            if (_screenController.ContainsScreen("Map"))
            {
                return _screenController.GetScreen("Map", false) as IMap;
            }
            else
            {
                return _modelList.GetModel("MapModel") as IMap;
            }
        }

        public void DimScreen()
        {
            _screenController.ShowDimScreen();
        }

        public void HideDimScreen()
        {
            _screenController.HideDimScreen();
        }

        #region Predefined Functionn Start
        private void PredefinedFunctionStart(PredefinedFunction function, bool start, byte[] parameters)
        {
            switch (function)
            {
                case PredefinedFunction.RebootWinCE:

                    InterfaceCommsService mcc = ServicesList.Instance["Mcc"] as InterfaceCommsService;
                    try
                    {
                        // The success result (1) is sent before the reboot is triggered, so it
                        // reaches the server before the reboot can stop the process. If anything
                        // here throws, a second result of 0 follows.
                        mcc.DataHandler.SendPredefinedFunctionResult(function, true, new byte[] { 1 });
                        
                        // With RebootViaNec the reboot is requested over NEC. Otherwise the
                        // configured reboot command is launched locally.
                        if (Consts.RebootViaNec)
                        {
                            INECComs coms = ServicesList.Instance["NEC"] as INECComs;
                            PrivatePacket packet = new PrivatePacket((byte)NECPrivateMessageType.PING_SLOS);
                            NECPacket nec = new NECPacket(MessageType.NEC_PRIVATE_COMMAND, packet.ToByte());
                            coms.SendPacket(nec, 3);
                        }
                        else
                        {
                            ProcessInfo pi = new ProcessInfo();
                            Win32.CreateProcess(Consts.RebootCommand, Consts.RebootArgs, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, new byte[128], pi);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormat("Exception thrown trying to execute PredefinedFunction.RebootWinCE. {0}", ex.Message);
                        mcc.DataHandler.SendPredefinedFunctionResult(PredefinedFunction.RebootWinCE, true, new byte[] { 0 });
                    }
                    break;

                case PredefinedFunction.SendConfigFile:
                    SendConfigFile();
                    break;

                case PredefinedFunction.SendLogFile:
                    SendLogFile(parameters, "log.txt", PredefinedFunction.SendLogFile);
                    break;

                case PredefinedFunction.SendDataUsageLogFile:
                    SendLogFile(parameters, "DataUsageLog.txt", PredefinedFunction.SendDataUsageLogFile);
                    break;

                case PredefinedFunction.RunScript:
                    RunScript(parameters);
                    break;

                case PredefinedFunction.RetrieveFile:
                    RetrieveFile(parameters);
                    break;
            }
        }

        private void SendConfigFile()
        {
            try
            {
                FileInfo fi = new FileInfo(SatelliteFile.ResolveFileName("TransportShell.config"));
                FileStream fs = File.OpenRead(fi.FullName);
                // The whole config file is read with a single Read call into a buffer the size of
                // the file.
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                fs.Close();

                CreateZipFileAndSendIt(PredefinedFunction.SendConfigFile, buffer, SatelliteFile.ResolveFileName("config.zip"), "TransportShell.config");
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Exception thrown trying to execute PredefinedFunction.SendConfigFile. {0}", ex.Message);
                InterfaceCommsService mcc = ServicesList.Instance["Mcc"] as InterfaceCommsService;
                mcc.DataHandler.SendPredefinedFunctionResult(PredefinedFunction.SendConfigFile, true, new byte[0]);
            }
        }
       
        private void CreateZipFileAndSendIt(PredefinedFunction function, byte[] buffer, string zipFileName, string fileName)
        {
            FileInfo zipFile = new FileInfo(zipFileName);
            // The zip is written to disk, read back in full, and deleted before sending. The entry
            // size is set before PutNextEntry.
            ZipOutputStream zipOutStream = new ZipOutputStream(File.Create(zipFile.FullName));
            ZipEntry zipEntry = new ZipEntry(fileName);
            zipEntry.Size = buffer.Length;
            zipOutStream.PutNextEntry(zipEntry);
            zipOutStream.Write(buffer, 0, buffer.Length);
            zipOutStream.Finish();
            zipOutStream.Close();

            FileStream fs = File.OpenRead(zipFile.FullName);
            byte[] zipBuffer = new byte[fs.Length];
            fs.Read(zipBuffer, 0, zipBuffer.Length);
            fs.Close();
            zipFile.Delete();

            InterfaceCommsService mcc = ServicesList.Instance["Mcc"] as InterfaceCommsService;
            mcc.DataHandler.SendPredefinedFunctionResult(function, true, zipBuffer);
        }

        private void SendLogFile(byte[] parameters, string logfileName, PredefinedFunction function)
        {
            InterfaceCommsService mcc = ServicesList.Instance["Mcc"] as InterfaceCommsService;

            try
            {
                FileInfo logFile = new FileInfo(SatelliteFile.ResolveFileName(logfileName));

                if (logFile.Exists)
                {
                    FileInfo logCopyFile = new FileInfo(SatelliteFile.ResolveFileName("log_copy.txt"));
                    // The log is copied first so that the read and seek work on a fixed snapshot
                    // while the live file keeps growing. Any copy left from an earlier request is
                    // overwritten.
                    File.Copy(logFile.FullName, logCopyFile.FullName, true);
                    ByteStreamReader stream = new ByteStreamReader(parameters);
                    int maxBytesWanted = stream.Read4ByteInteger();

                    byte[] buffer = new byte[logCopyFile.Length];
                    // A maxBytesWanted of 0, or one not smaller than the file, sends the whole
                    // copy. A negative value passes this test and makes the array allocation
                    // throw, which ends in the empty reply from the catch.
                    if (maxBytesWanted != 0 && maxBytesWanted < logCopyFile.Length)
                    {
                        buffer = new byte[maxBytesWanted];
                    }

                    FileStream fs = File.OpenRead(logCopyFile.FullName);
                    if (logCopyFile.Length > buffer.Length)
                    {
                        // This sends the tail of the log, not the head. For example, a 10,000 byte
                        // log with maxBytesWanted 4,096 seeks to 5,904 and reads the last 4,096
                        // bytes.
                        fs.Seek(logCopyFile.Length - buffer.Length, SeekOrigin.Begin);
                    }
                    fs.Read(buffer, 0, buffer.Length);
                    fs.Close();
                    logCopyFile.Delete();

                    CreateZipFileAndSendIt(function, buffer, SatelliteFile.ResolveFileName("log.zip"), logfileName);
                }
                else
                {
                    // An empty payload means the log file does not exist or could not be read.
                    mcc.DataHandler.SendPredefinedFunctionResult(function, true, new byte[0]);
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Exception thrown trying to execute PredefinedFunction.SendLogFile. {0}", ex.Message);
                mcc.DataHandler.SendPredefinedFunctionResult(function, true, new byte[0]);
            }
        }

        private void RunScript(byte[] parameters)
        {
            MemoryStream ms = null;
            InterfaceCommsService mcc = ServicesList.Instance["Mcc"] as InterfaceCommsService;

            try
            {
                ms = new MemoryStream(parameters);

                MelbeMex.XmlCommandScripter.XmlCommandScript script = new MelbeMex.XmlCommandScripter.XmlCommandScript(ms);
                script.Execute();
                
                // The script result is 1 on success and 0 on any failure. A null parameters array
                // fails when the MemoryStream is created and also reports 0.
                mcc.DataHandler.SendPredefinedFunctionResult(PredefinedFunction.RunScript, true, new byte[] { 1 });
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Exception thrown trying to execute PredefinedFunction.RunScript. {0}", ex.Message);
                mcc.DataHandler.SendPredefinedFunctionResult(PredefinedFunction.RunScript, true, new byte[] { 0 });
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }
            }
        }

        private void RetrieveFile(byte[] parameters)
        {
            ByteStreamReader stream = new ByteStreamReader(parameters);
            int maxBytesWanted = stream.Read4ByteInteger();
            string fileName = stream.ReadASCIIStringDelimited(-1, (byte)18);

            InterfaceCommsService mcc = ServicesList.Instance["Mcc"] as InterfaceCommsService;
            FileInfo fileInfo = new FileInfo(fileName);
            if (fileInfo.Exists)
            {
                // Unlike SendLogFile, a file over the limit is not truncated: the reply is empty
                // instead. For example, a 5,000 byte file with maxBytesWanted 4,096 gets an empty
                // reply. A limit of 0 only lets empty files through.
                if (fileInfo.Length <= maxBytesWanted)
                {
                    FileStream fs = fileInfo.OpenRead();
                    byte[] buffer = new byte[fileInfo.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    fs.Close();
                    // The zip path is relative, so it is created in the current directory, not
                    // resolved through SatelliteFile like the other zips. The entry name is the
                    // file name without its directory.
                    CreateZipFileAndSendIt(PredefinedFunction.RetrieveFile, buffer, "retrieve.zip", fileInfo.Name);
                }
                else
                {
                    mcc.DataHandler.SendPredefinedFunctionResult(PredefinedFunction.RetrieveFile, true, new byte[0]);
                }
            }
            else
            {
                mcc.DataHandler.SendPredefinedFunctionResult(PredefinedFunction.RetrieveFile, true, new byte[0]);
            }
        }
        #endregion

        #region IVersion Members

        public string VersionNumber
        {
            get
            {
                // For assembly version 3.7 this gives "3.7".
                return String.Format("{0}.{1}", MajorNumber, MinorNumber);
            }
        }

        public int MajorNumber
        {
            get { return GetType().Assembly.GetName().Version.Major; }
        }

        public int MinorNumber
        {
            get { return GetType().Assembly.GetName().Version.Minor; }
        }

        public DateTime Date
        {
            get 
            {
                // Date is the creation time of the assembly file on the device, not a value stored
                // in the assembly.
                string buildPath = this.GetType().Assembly.ManifestModule.FullyQualifiedName;
                FileInfo fi = new FileInfo(buildPath);
                return fi.CreationTime;
            }
        }

        #endregion
    }
}
