/*
 * Carries logistics traffic between the mobile unit and the MCC. Each outgoing call fills one
 * protocol segment and wraps it in a device layer, usually behind a logistics header carrying
 * driver, fleet, vehicle and GPS timing, then passes the bytes to SendMessageToMcc. Incoming
 * payloads are decoded in ParseDataPacket and routed by segment type to parsers that post their
 * results to the UI through UISafeInvoker, most of them also reporting the packet as received. The
 * acknowledgement and retry callbacks read the segment type of sent packets to drive the login
 * state, and KeepAlive times a pending login by counting two-second ticks. The driver id and the
 * stored login/logout GPS timing are state shared by every header this class builds.
 */
#region Using Directives

using System.Diagnostics;

using log4net;

using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.API.Routes;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.GenericProtocol;
using MelbeMex.Transport.GenericProtocol.Downloads;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Container;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.History;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using MelbeMex.Transport.GenericProtocol.Logistics.Message;
using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;
using MelbeMex.Transport.GenericProtocol.Logistics.Trailer;
using MelbeMex.Transport.GenericProtocol.Logistics.VehicleUsage;
using MelbeMex.Sys;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO;
using MelbeMex.Sys.ServiceInterface;
using MelbeMex.Sys.Services;
using MelbeMex.Services.DownloadUpdates;

using System;
using System.Collections.Generic;

using System.IO;
using System.Reflection;

using MelbeMex.Transport.CE.Core.UI;

#endregion

namespace MelbeMex.Transport.CE.Gui.Security
{
	/// <summary>
	/// MobileId, FleetId, VehicleId, UserName, Status, LoginData, AllowFreeDial, SetTimer and the
	/// Safe* callbacks are used here without being declared, so they are inherited from
	/// BaseMccDataHandler or its ancestors; this class supplies the logistics wire format and the
	/// login timing built on them.
	/// </summary>
	public class LogisticsDataHandler : BaseMccDataHandler
	{
		private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(LogisticsDataHandler));
		/// <summary>
		/// Driver id written into every logistics header. It is zero until a login response, a
		/// cached login or reused login data sets it, and Initialise and the logout acknowledgement
		/// both put it back to zero.
		/// </summary>
		private int _driverId = 0;
        /// <summary>
        /// Counts keep-alive ticks sent while the login packet is latched but unanswered. KeepAlive
        /// compares it with the timeout; it is reset before each login send, after a timeout, and
        /// on every tick while a split packet is downloading.
        /// </summary>
        private int _loginKeepAlives = 0;

        /// <summary>
        /// GPS fix time saved when a header is built with storeValues, paired with
        /// _lastLoginLogoffTime, the device-minus-GPS offset in seconds, so a later packet built
        /// with useStoredValues can report that earlier moment. DateTime.MinValue means nothing is
        /// stored.
        /// </summary>
        private DateTime _lastLoginLogoffGpsTime = DateTime.MinValue;
        private int _lastLoginLogoffTime = 0;
        /// <summary>
        /// Satellite login wait read from configuration. KeepAlive halves it because it counts
        /// ticks of 2000 ms, so the default 600 becomes 300 ticks, about 600 seconds.
        /// </summary>
        private int _satelliteLoginTimeOut = 600;
        #region properties

        /// <summary>
        /// Reads and writes the same field CreateLogisticsHeaderSegment puts into each header, so a
        /// new value appears in the next packet built.
        /// </summary>
        public override int DriverID
        {
            get { return _driverId; }
            set { _driverId = value; }
        }

        /// <summary>
        /// These two overrides expose the pair that CreateLogisticsHeaderSegment writes when
        /// storeValues is set and sends back when useStoredValues is set.
        /// </summary>
        public override DateTime LastLoginLogoffGpsTime
        {
            get { return _lastLoginLogoffGpsTime; }
            set { _lastLoginLogoffGpsTime = value; }
        }

        public override int LastLoginLogoffTime
        {
            get { return _lastLoginLogoffTime; }
            set { _lastLoginLogoffTime = value; }
        }
        #endregion


        #region IDataHandler Members


        /// <summary>
        /// Fixed value: this handler always reports itself as the mobile interface.
        /// </summary>
        public override InterfaceType InterfaceType { get { return InterfaceType.Mobile; } }

        public override bool ReceiveOldProtocolPacketsOnDefaultChannel { get { return false; } }

        /// <summary>
        /// Base initialisation runs first, then the driver id is cleared. If reading
        /// SatelliteLoginTimeOut throws, the exception is swallowed and the field keeps its current
        /// value, 600 on a new instance.
        /// </summary>
        public override void Initialise(string name, IConfigSection configSection)
        {
            base.Initialise(name, configSection);
            _driverId = 0;
            try
            {
                _satelliteLoginTimeOut = configSection["SatelliteLoginTimeOut", 600];
            }
            catch
            { }
        }

        /// <summary>
        /// The whole payload is decoded into one device layer and each segment is dispatched in
        /// order, so one payload can trigger several handlers. Logistics and download segment types
        /// share one switch, which C# compiles only when their integer values differ. Unknown types
        /// are logged and skipped. The method returns true whatever the segments hold; an exception
        /// from Decode or from a parser is not caught here.
        /// </summary>
        public override bool ParseDataPacket(byte[] payloadData)
		{
			DeviceLayer deviceLayer = new DeviceLayer();
			deviceLayer.Decode(payloadData);

            foreach (SegmentLayer layer in deviceLayer.Segments)
			{
                switch (layer.Type)
				{
                    case (int)Commands.LogisticsSegmentTypes.SendLoginResponse:
                        ParseLoginResponse(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.ForceLogout:
                        ParseForceLogout(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.SendList:
                        ParseList(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.CreateJob:
                        ParseCreateJob(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.CancelJob:
                        ParseCancelJob(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.AddLegs:
                        ParseAddLeg(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.DeleteLegs:
                        ParseDeleteLeg(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.AddActions:
                        ParseAddAction(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.DeleteAction:
                        ParseDeleteAction(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.SendMessageToUnit:
                        ParseSendMessage(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.TrailerRequestReply:
                        ParseSendTrailer(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.PredefinedFunction:
                        ParsePreDefinedFunction(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.SendVersionNumbers:
                        ParseSendVersionNumbers(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.UnitCreateLegReply:
                        ParseSendCreatedLegId(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.UnitCreateJobActionReply:
                        ParseSendCreatedJobActionId(layer);
                        break;

                    case (int)Commands.LogisticsSegmentTypes.UnitCreateLegActionReply:
                        ParseSendCreatedLegActionId(layer);
                        break;
                    case (int)Commands.LogisticsSegmentTypes.ErrorMessage:
                        ParseErrorMessage(layer);
                        break;
                    case (int)Commands.LogisticsSegmentTypes.SendJobHistory:
                        ParseJobHistory(layer);
                        break;
                    case (int)Commands.LogisticsSegmentTypes.SendDetailedJobHistory:
                        ParseJobHistoryDetailed(layer);
                        break;

                    case (int)Commands.DownloadSegmentTypes.SendDownloadHeader:
                        ParseDownloadHeader(layer);
						break;

					case (int)Commands.DownloadSegmentTypes.SendDownloadSegment:
						ParseDownloadSegment(layer);
						break;

					case (int)Commands.DownloadSegmentTypes.SendDownloadVerify:
						ParseDownloadVerify(layer);
						break;

                    case (int)Commands.LogisticsSegmentTypes.SendMultiList:
                        ParseMultiList(layer);
                        break;

                    default:
                        _log.ErrorFormat("Logsitics Interface received unknown segment {0}", layer.Type);
                        break;
                }
            }

			return true;
		}

		/// <summary>
		/// Returns whether the acknowledged packet is finished with. A split packet counts as
		/// handled only when its number equals the total: parts 1 and 2 of 3 return false, part 3
		/// returns true. Single packets are classed by GetSegmentType. A login ack stays unhandled
		/// while the response is awaited, logout and ordinary packets are handled, and keep-alive
		/// and asset packets return false. A packet that is not an MccLayer gives -1 and therefore
		/// counts as handled.
		/// </summary>
		public override bool AcknowledgeReceived(IMccPacket packet)
		{
			bool handled = false;
			if (packet.PacketTotal > 1)
			{
				// check if this is the last packet. If so return true (handled)
				if (packet.PacketTotal == packet.PacketNumber)
				{
					_log.Debug("Ack received for last split packet return true");
					return true;
				}
				_log.Debug("Ack received for a split packet return false");
				return false;
			}

			int type = GetSegmentType(packet);
			_log.DebugFormat("Ack received: {0}", type);
			if (type == (int)Commands.LogisticsSegmentTypes.Login)
			{
                // Latching the login makes KeepAlive count ticks towards the login timeout.
                // Calling it at once sends the first keep-alive and arms the 2000 ms timer.
                AwaitingLoginResponse = MccDataHandlerLoginStatus.LoginPacketLatched;
                KeepAlive();
			}
			else if (type == (int)Commands.LogisticsSegmentTypes.Logout)
			{
				// Clears status, login data and driver id before reporting handled, so headers
				// built after this carry driver id 0.
				LogoutComplete();
				handled = true;
			}
			else if (type != (int)Commands.LogisticsSegmentTypes.KeepAlive
                && type != (int)Commands.LogisticsSegmentTypes.Asset5080)
			{
				handled = true;
			}

			return handled;
		}

		/// <summary>
		/// Returns true when a packet whose retries ran out should be resent. A failed login drops
		/// the awaiting state. With no cached login in progress the UI is told there is no MCC
		/// connection; otherwise the cached login packet is resent. Keep-alive and asset packets
		/// are only logged and never resent, and every other type is resent.
		/// </summary>
		public override bool PayloadRetryFail(IMccPacket packet)
		{
			bool retryPacket = false;
			int type = GetSegmentType(packet);
			if (type == (int)Commands.LogisticsSegmentTypes.Login)
			{
                AwaitingLoginResponse = MccDataHandlerLoginStatus.NotInProgress;
                if (!IsLoginCacheBeingProcessed)
				{
					_log.Debug("Payload Data failed for login, fire No_MCC_Con event");
					// Posted through UISafeInvoker so the login status handler runs on the UI side
					// instead of on the calling thread.
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeLoginStatusChanged), new object[] { false, NO_MCC_CONNECTION });
				}
				else
				{
					_log.Debug("Payload Data failed for login, resend cached login");
					retryPacket = true;
				}
			}

            else if (type == (int)Commands.LogisticsSegmentTypes.KeepAlive
                || type == (int)Commands.LogisticsSegmentTypes.Asset5080)
			{
				_log.ErrorFormat("No Reply from MCC for message cmd {0}", type);
			}
			else
			{
				_log.ErrorFormat("No Reply from MCC for message cmd {0}, retry", type);
				retryPacket = true;
			}
			return retryPacket;
		}

		/// <summary>
		/// Asset status packets count as keep-alives too, matching AcknowledgeReceived and
		/// PayloadRetryFail, which leave both types unhandled and unretried.
		/// </summary>
		public override bool IsKeepAlive(IMccPacket packet)
		{
			int type = GetSegmentType(packet);
            if (type == (int)Commands.LogisticsSegmentTypes.KeepAlive
                || type == (int)Commands.LogisticsSegmentTypes.Asset5080)
            {
				return true;
			}
			return false;
		}

		#endregion

		/// <summary>
		/// Builds and sends the login segment, listing the id and version of each list the unit
		/// already holds. Throws when MobileId is zero. Username and password must parse as Int32:
		/// "00123" becomes driver 123 and UserName "123", while non-numeric text throws
		/// FormatException before anything is sent. Each optional model or service is read inside
		/// its own try, so a failure there leaves only those fields unset and the login still goes
		/// out.
		/// </summary>
		protected override void CreateLoginPacket(string username, string password, int odometer, bool terminalLogin)
		{
			if (MobileId == 0)
			{
				_log.Error("Mcc not initialised");
				throw new Exception("Mcc not initialised, can't login");
			}

			_log.DebugFormat("Sending Login packet to the MCC for user {0}", username);

			// convert username to int and back so as to trim leading zeros
            int driverId = Int32.Parse(username);
            UserName = driverId.ToString();
            // Marked pending before sending; AcknowledgeReceived moves it to LoginPacketLatched
            // only when the ack for this packet arrives.
            AwaitingLoginResponse = MccDataHandlerLoginStatus.LoginPacketPending;
			
			LoginSegment login = new LoginSegment();

			login.DriverId = driverId;
            login.Pin = Int32.Parse(password);
            login.TerminalLogin = terminalLogin;
			
			IStatusModel statusModel = GetModel("Status") as IStatusModel;

            try
            {
                // A serial starting with "TCS" is sent without those three characters, so
                // "TCS12345" becomes "12345". Any exception here is logged and leaves Serial
                // unset.
                if (statusModel.SerialNumber.StartsWith("TCS"))
                {
                    login.Serial = statusModel.SerialNumber.Substring(3);
                }
                else
                {
                    login.Serial = statusModel.SerialNumber;
                }
            }
            catch(Exception ex)
            {
                _log.Error("CreateLoginPacket", ex);
            }

			login.WinCEShell = new VersionInfo(statusModel.CustomerBuild.BuildMajor, statusModel.CustomerBuild.BuildMinor);
			// The first two cases both report 4000; the third case and every hardware type not
			// listed report 5080.
			switch (Utility.HardwareType)
			{
				case Utility.HardwareTypes.NEC:
					login.HardwareType = 4000; //Intermec 5020 on login is actually NEC (for backwards compatability)
					break;
				case Utility.HardwareTypes.Intermec2:
					login.HardwareType = 4000; //Intermec 5020 on login is actually NEC (for backwards compatability)
					break;
				case Utility.HardwareTypes.Intermec4:
					login.HardwareType = 5080;
					break;
                default:
                    login.HardwareType = 5080;
			        break;
			}
			login.HardwareVersion = new VersionInfo(statusModel.HardwareVersionMajor, statusModel.HardwareVersionMinor);
			login.Odometer = odometer;
			login.TotalFuel = statusModel.TotalFuel;
			login.PalletsCount = 0; //pallets don't have a saved counter
			login.ShellConfigVersion = new VersionInfo(statusModel.ShellConfigVersionMajor, statusModel.ShellConfigVersionMinor);
			try
			{
				// The as cast gives null for a missing or differently typed model, and the null
				// check then leaves both phone book ids unset.
				IPhoneModel phoneModel = GetModel("Phone") as IPhoneModel;

				if (phoneModel != null)
				{
					login.FleetPhoneBook = phoneModel.FleetPhoneBookId;
					login.DriverPhoneBook = phoneModel.GetDriversPhoneBookId(driverId);
				}
			}
			catch (Exception ex)
			{
				_log.Error("CreateLoginPacket - Phone Model", ex);
			}

			try
			{
				// All thirteen list ids come from the jobs model in one try block, so an exception
				// on any one of them, such as a null list, stops the assignments after it while
				// keeping those already made.
				IJobsModel jobsModel = GetModel("Jobs") as IJobsModel;

				if (jobsModel != null)
				{
					login.DelayReasons = jobsModel.DelayReasons.Id;
				    login.DeliveryQuestions = jobsModel.DeliveryQuestions.Id;
					login.DivisionsList = jobsModel.Divisions.Id;
					login.FuelStations = jobsModel.FuelStations.Id;
					login.Pallets = jobsModel.PalletTypes.Id;
					login.PickupQuestions = jobsModel.PickupQuestions.Id;
					login.PredefinedMessages = jobsModel.PredefinedMessages.Id;
					login.RejectReasons = jobsModel.RejectReasons.Id;
					login.Trailers = jobsModel.Trailers.Id;
					login.VehicleUsages = jobsModel.VehicleUsages.Id;

					login.FleetEmailAddressBook = jobsModel.FleetEmailAddressList.Id;
					login.DriverEmailAddressBook = jobsModel.GetDriversEmailAddressListId(driverId);
                    login.JobTemplates = jobsModel.JobTemplates.Id;
				}
			}
			catch (Exception ex)
			{
				_log.Error("CreateLoginPacket - Job Model", ex);
			}

			try
			{
				// Pre-trip and post-trip services share the IPreTripService interface and differ
				// only by their registry key; each question set is sent as a ListId built from its
				// id and version.
				IPreTripService preTripService = ServicesList.Instance["PreTrip"] as IPreTripService;
				if (preTripService != null)
				{
				    login.PreTripQuestions = new ListId(preTripService.QuestionsId, preTripService.QuestionsVersion);
				}
			}
			catch (Exception ex)
			{
				_log.Error("CreateLoginPacket - PreTrip", ex);
            }

            try
            {
                IPreTripService postTripService = ServicesList.Instance["PostTrip"] as IPreTripService;
                if (postTripService != null)
                {
                    login.PostTripQuestions = new ListId(postTripService.QuestionsId, postTripService.QuestionsVersion);
                }
            }
            catch (Exception ex)
            {
                _log.Error("CreateLoginPacket - PostTrip", ex);
            }
            
			try
			{
                // Fleet and driver address list ids come from the address model; the driver list
                // is looked up for the parsed driver id, not the raw username text.
                IAddressModel addressModel = GetModel("Address") as IAddressModel;

				if (addressModel != null)
				{
                    login.FleetAddressBook = addressModel.FleetAddressListId;
                    login.DriverAddressBook = addressModel.GetDriverAddressListId(driverId);
				}
			}
			catch (Exception ex)
			{
                _log.Error("CreateLoginPacket - AddressModel", ex);
            }

            try
            {
                // The mass scheme list id is added only when a mass model is registered under that
                // name and has the expected type.
                IMassModel massModel = GetModel("Mass") as IMassModel;

                if (massModel != null)
                {
                    login.MassSchemes = massModel.MassSchemeListID;
                }
            }
            catch (Exception ex)
            {
                _log.Error("CreateLoginPacket - MassModel", ex);
            }

            try
			{
                // Reset just before sending so the login timeout in KeepAlive counts from this
                // login, not from an earlier attempt. storeValues=true makes the header save this
                // GPS timing so a later logout can reuse it. A send failure is logged and not
                // rethrown, leaving the state pending.
                _loginKeepAlives = 0;
				SendLogisticsPacket(login, MCCPacketType.LOGISTICS_LOGIN, true, false);
			}
			catch (Exception ex)
			{
				_log.Error("CreateLoginPacket - SendLogisticsPacket", ex);
			}
		}
		
		/// <summary>
		/// A plain logout stores the current GPS timing and does not reuse the timing saved at
		/// login.
		/// </summary>
		public override void Logout(int odometer)
		{
			Logout(odometer, true, false);
		}

		/// <summary>
		/// With MobileId zero nothing can be sent, so the odometer goes to LogoutOnReboot instead.
		/// Otherwise free dial is disabled at once, before any acknowledgement; LogoutComplete
		/// clears the rest of the login state only when the logout ack arrives.
		/// </summary>
		public override void Logout(int odometer, bool storeValues, bool useStoredValues)
		{
            _log.DebugFormat("Logout({0}, {1}, {2})", odometer, storeValues, useStoredValues);
			if (MobileId == 0)
			{
				_log.Error("Mcc not initialised, Can't logout");
				LogoutOnReboot(odometer);
				return;
			}
            AllowFreeDial = false;

			_log.Debug("Sending Logout packet to the MCC");

			LogoutSegment logout = new LogoutSegment();
			IStatusModel statusModel = GetModel("Status") as IStatusModel;

			logout.Odometer = odometer;
			// Pallet count is always sent as zero, as the existing note says, whatever the unit
			// has recorded.
			logout.PalletsCount = 0; //Must be 0 as calculated in TripMetrics
			if (statusModel != null)
			{
				try
				{
					// The serial is sent from its fourth character on; a serial shorter than three
					// characters throws here, the exception is swallowed and Serial stays unset
					// while TotalFuel is still filled.
					logout.Serial = statusModel.SerialNumber.Substring(3);
				}
				catch { }
				logout.TotalFuel = statusModel.TotalFuel;
			}

            SendLogisticsPacket(logout, MCCPacketType.LOGISTICS_LOGOUT, storeValues, useStoredValues);
		}

		/// <summary>
		/// Sends one keep-alive, then re-arms the keep-alive timer. While a login is latched the
		/// interval drops to 2000 ms and ticks are counted. When the count reaches the limit, the
		/// UI is told there is no MCC connection and the normal KeepAliveMilliSeconds interval
		/// resumes, or, when a cached login is in progress, the login is resent.
		/// </summary>
		protected override void KeepAlive()
		{
			KeepAliveSegment keepAliveSegment = new KeepAliveSegment();

			_log.Debug("Sending Keep Alive message to MCC");
            SendLogisticsPacket(keepAliveSegment, MCCPacketType.LOGISTICS_KEEP_ALIVE);

            // Determine if we are waiting for the login response
            if (AwaitingLoginResponse == MccDataHandlerLoginStatus.LoginPacketLatched)
            {
                _loginKeepAlives++;
                // ignore keep alives if we are busy downloading a split packet (ie Job History, SendTextMessage)
                if (IsDownloadingSplitPacket)
                {
                    _loginKeepAlives = 0;
                }
                
                // Determine which timeout to use
                InterfaceCommsService commsService = ServicesList.Instance["Mcc"] as InterfaceCommsService;
                // Limit in 2-second ticks: 15 off satellite, about 30 s; on satellite half the
                // configured seconds, so 600 gives 300 ticks, about 600 s. Integer division drops
                // the half, so 601 also gives 300.
                int timeout = commsService.CurrentCommsState == CommsState.Satellite ? _satelliteLoginTimeOut / 2 : 15;
                
                if (_loginKeepAlives < timeout)
                {
                    SetTimer(2000, KEEP_ALIVE_COOKIE);
                    return;
                }

                // NO_MCC_CON done if we are not using the cached login or we have used the cached login previously
                if (!IsLoginCacheBeingProcessed)
                {
                    _log.Debug("login keepAlive time out, fire NO_MCC_CON event");
                    UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeLoginStatusChanged), false, NO_MCC_CONNECTION);
                    SetTimer(KeepAliveMilliSeconds, KEEP_ALIVE_COOKIE);
                    // The counter is zeroed after reporting the failure so any later login starts
                    // counting from zero.
                    LoginPacketAcked();
                    _loginKeepAlives = 0;
                }
                else
                {
                    // try again, reset timer
                    _log.Debug("login keepAlive time out, set timer");
                    _loginKeepAlives = 0;
                    // Resend runs with the counter already zeroed, giving the retried login a full
                    // timeout window.
                    Resend();
                }
                return;
            }
			// Normal path when no login is latched: one keep-alive per KeepAliveMilliSeconds.
			SetTimer(KeepAliveMilliSeconds, KEEP_ALIVE_COOKIE);
		}

        /// <summary>
        /// One segment type carries both question sets; PreTrip marks which inside the segment and
        /// the packet type marks it on the send path. Neither stores nor reuses header timing.
        /// </summary>
        public override void SendTripAnswers(AnsweredQuestions questions, bool preTrip)
        {
            _log.Debug("Sending PreTrip response packet to the MCC");

            // Send the message
            TripAnswerSegment pretripAnswer = new TripAnswerSegment();
            pretripAnswer.Answers = questions;
            pretripAnswer.PreTrip = preTrip;
            if (preTrip)
            {
                SendLogisticsPacket(pretripAnswer, MCCPacketType.LOGISTICS_PRE_TRIP_RECEIVED, false, false);
            }
            else
            {
                SendLogisticsPacket(pretripAnswer, MCCPacketType.LOGISTICS_POST_TRIP_RECEIVED, false, false);
            }
        }

		public override void SendPhoneCallReport(PhoneCallTypes callType, int callTime, string phoneNumber, string simCardNumber, string smsMessage)
		{
			_log.DebugFormat("Sending Phone call report to the MCC. CallType:{0}, time:{1}, phoneNumber{2}", callType, callTime, phoneNumber);

			// Call fields are copied as given; driver, fleet, vehicle and position come from the
			// header that SendLogisticsPacket adds.
			PhoneCallReportSegment report = new PhoneCallReportSegment();
			report.CallTime = callTime;
			report.PhoneCallType = callType;
			report.PhoneNumber = phoneNumber;
			report.SimCardNumber = simCardNumber;
			report.SmsMessage = smsMessage;

			SendLogisticsPacket(report, MCCPacketType.LOGISTICS_PHONE_CALL_REPORT);
		}

		/// <summary>
		/// listId and listVersion become one ListId naming the fuel-station list that fuelStationId
		/// belongs to. TotalFuel is read from the status model at send time, and a null status
		/// model makes this throw NullReferenceException.
		/// </summary>
		public override void SendFuelReport(int listId, int listVersion, int fuelStationId, float pricePerLitre, float numberOfLitres, float totalCost, int odometer)
		{
			_log.Debug("Sending Fuel Report to the MCC");

			FuelReportSegment fuelReport = new FuelReportSegment();

			fuelReport.FuelStationId = fuelStationId;
			fuelReport.FuelStationListId = new ListId(listId, listVersion);
			fuelReport.Odometer = odometer;
			fuelReport.NumberOfLitres = numberOfLitres;
            fuelReport.PricePerLitre = pricePerLitre;
            fuelReport.TotalCost = totalCost;

			IStatusModel statusModel = GetModel("Status") as IStatusModel;

			fuelReport.TotalFuel = statusModel.TotalFuel;

			SendLogisticsPacket(fuelReport, MCCPacketType.LOGISTICS_FUEL_REPORT);
		}

		public override void MessageRead(int id)
		{
			_log.Debug("Sending message read to the MCC");

			// Only the message id is sent; the header supplies who read it and where.
			MessageReadSegment messageRead = new MessageReadSegment();
			messageRead.MessageId = id;

			SendLogisticsPacket(messageRead, MCCPacketType.LOGISTICS_READ_MESSAGE);
		}

		public override void ReplyToMessage(int id, string message)
		{
			_log.Debug("Sending message reply to the MCC");

			// The reply text travels with the id of the message being answered.
			MessageReplySegment messageReply = new MessageReplySegment();
			messageReply.Message = message;
			messageReply.MessageId = id;

			SendLogisticsPacket(messageReply, MCCPacketType.LOGISTICS_SEND_MESSAGE_REPLY);
		}

		/// <summary>
		/// The chosen message id is sent together with the list id and version it was picked from,
		/// as one ListId.
		/// </summary>
		public override void SendPreDefined(int listId, int version, int id)
		{
			_log.Debug("Sending predefiend message to the MCC");

			MessageSendPreDefinedSegment predefinedMessage = new MessageSendPreDefinedSegment();

			predefinedMessage.MessageId = id;
			predefinedMessage.PredefinedListId = new ListId(listId, version);

			SendLogisticsPacket(predefinedMessage, MCCPacketType.LOGISTICS_PRE_DEFINED_MESSAGE_SEND);
		}

		public override void SendMessage(string message)
		{
			_log.Debug("Sending free form message to the MCC");

			MessageSendSegment messageSend = new MessageSendSegment();

			messageSend.Message = message;

			SendLogisticsPacket(messageSend, MCCPacketType.LOGISTICS_SEND_MESSAGE);
		}

		/// <summary>
		/// The address and text are copied unchecked into the segment.
		/// </summary>
		public override void SendEmail(string emailAddress, string message)
		{
			_log.Debug("Sending email message to the MCC");

			MessageSendEmailSegment emailSend = new MessageSendEmailSegment();

			emailSend.EmailAddress = emailAddress;
			emailSend.Message = message;

			SendLogisticsPacket(emailSend, MCCPacketType.LOGISTICS_SEND_EMAIL_MESSAGE);
		}

        public override void SendJobAlertMessage(EMailFlag emailFlag, int dispatchId, int legId, LegTypes legType)
		{
			_log.DebugFormat("Sending Job Alert {0} to the MCC for dispatch {1}, leg {2}", emailFlag, dispatchId, legId);

			// Carries the email flag with the dispatch, leg and leg type the alert refers to.
			JobAlertSegment alertSegment = new JobAlertSegment();

            alertSegment.EmailFlag = emailFlag;
			alertSegment.JobDispatchId = dispatchId;
			alertSegment.LegId = legId;
            alertSegment.LegType = legType;

			SendLogisticsPacket(alertSegment, MCCPacketType.LOGISTICS_SEND_JOB_ALERT);
		}

		public override void SendArriveSitePacket(int dispatchId, int legId, ArriveTypes arrive, LegTypes legType)
		{
			_log.DebugFormat("Sending ArriveSite to the MCC for dispatchId {0}, leg {1}, arrive {2}", dispatchId, legId, arrive);

			JobArriveSiteSegment arriveSite = new JobArriveSiteSegment();

			arriveSite.ArriveType = arrive;
			arriveSite.JobDispatchId = dispatchId;
			arriveSite.LegId = legId;
            arriveSite.LegType = legType;

			IStatusModel statusModel = GetModel("Status") as IStatusModel;

			// Odometer and fuel are sampled when the packet is built, not when the driver reached
			// the site.
			arriveSite.Odometer = statusModel.Odometer;
			arriveSite.TotalFuel = statusModel.TotalFuel;

			SendLogisticsPacket(arriveSite, MCCPacketType.LOGISTICS_SEND_JOB_ARRIVE_AT_LEG);
		}

		public override void SendLunchBreak(bool started, DateTime breakTime)
		{
            _log.Debug("Sending LunchBreak to the MCC");

			// Lunch and non-driving work both go through SendBreakSegment, which measures the
			// header timer from the given event time rather than now.
			SendBreakSegment(started, breakTime, BreakType.Lunch);
		}

		public override void SendNonDrivingWork(bool started, DateTime eventTime)
		{
            _log.Debug("Sending SendNonDrivingWork to the MCC");

			SendBreakSegment(started, eventTime, BreakType.NonDrivingWork);
		}

		public override void SendJobReadByDriver(int dispatchId)
		{
			_log.DebugFormat("Sending Driver read job to the MCC, dispatch {0}", dispatchId);

			// Only the dispatch id is sent; time and position come from the header.
			JobReadSegment readSegment = new JobReadSegment();
			readSegment.JobDispatchId = dispatchId;

			SendLogisticsPacket(readSegment, MCCPacketType.LOGISTICS_SEND_JOB_READ_BY_DRIVER);
		}

        public override void SendLegCompleted(ILeg leg)
		{
            _log.DebugFormat("Sending leg complete to the MCC, dispatch {0}, leg {1}", leg.DispatchId, leg.LegId);

			JobLegCompletedSegment completedLeg = new JobLegCompletedSegment();

            // The leg's completed actions are sent with it, alongside odometer and fuel sampled at
            // send time.
            completedLeg.CompletedActions = leg.CompletedActions;
            completedLeg.JobDispatchId = leg.DispatchId;
            completedLeg.LegType = leg.LegType;
            completedLeg.LegId = leg.LegId;

			IStatusModel statusModel = GetModel("Status") as IStatusModel;

			completedLeg.Odometer = statusModel.Odometer;
			completedLeg.TotalFuel = statusModel.TotalFuel;

			SendLogisticsPacket(completedLeg, MCCPacketType.LOGISTICS_SEND_LEG_COMPLETE);
		}

		public override void SendListRequest(ListId listId)
		{
			_log.Debug("Sending download list request to the MCC");

			// Asks for the list named by id and version; SendList segments received later are
			// routed to ParseList.
			RequestListSegment listRequest = new RequestListSegment();

			listRequest.Id = listId;

			SendLogisticsPacket(listRequest, MCCPacketType.LOGISTICS_DOWNLOAD_LIST);
		}

        public override void SendLegActionCompleted(ICompetedAction completedAction, int dispatchId, int legId)
        {
            _log.DebugFormat("Sending leg action complete to the MCC, legActionId {0}", completedAction.LegActionId);

            // Odometer and fuel here are read at send time, like the other completion packets.
            JobLegActionCompletedSegment completedLegAction = new JobLegActionCompletedSegment();

            completedLegAction.CompletedAction = completedAction;
            completedLegAction.JobDispatchId = dispatchId;
            completedLegAction.LegId = legId;

            IStatusModel statusModel = GetModel("Status") as IStatusModel;

            completedLegAction.Odometer = statusModel.Odometer;
            completedLegAction.TotalFuel = statusModel.TotalFuel;

            SendLogisticsPacket(completedLegAction, MCCPacketType.LOGISTICS_SEND_LEG_ACTION_COMPLETE);
        }

        public override void SendCreateNewLeg(ILeg leg, int customerId, ListId customerListId)
        {
            _log.DebugFormat("Sending create new leg to the MCC, legId {0}", leg.LegId);

            // Sends the unit-built leg with its customer and customer list; UnitCreateLegReply
            // segments are handled by ParseSendCreatedLegId.
            UnitCreateLegSegment newLeg = new UnitCreateLegSegment();

            newLeg.Leg = leg;
            newLeg.CustomerId = customerId;
            newLeg.CustomerListId = customerListId;

            IStatusModel statusModel = GetModel("Status") as IStatusModel;

            newLeg.Odometer = statusModel.Odometer;
            newLeg.TotalFuel = statusModel.TotalFuel;

            SendLogisticsPacket(newLeg, MCCPacketType.LOGISTICS_UNIT_CREATE_LEG);
        }

        public override void SendCreateNewJobAction(IJobAction jobAction, ICompletedJobAction completedJobAction)
        {
            _log.DebugFormat("Sending create new job action to the MCC, jobActionId {0}", jobAction.JobActionId);

            // Sends the new job action together with its completion record;
            // UnitCreateJobActionReply segments are handled by ParseSendCreatedJobActionId.
            UnitCreateJobActionSegment newJobAction = new UnitCreateJobActionSegment();

            newJobAction.JobAction = jobAction;
            newJobAction.CompletedJobAction = completedJobAction;

            IStatusModel statusModel = GetModel("Status") as IStatusModel;

            newJobAction.Odometer = statusModel.Odometer;
            newJobAction.TotalFuel = statusModel.TotalFuel;

            SendLogisticsPacket(newJobAction, MCCPacketType.LOGISTICS_UNIT_CREATE_JOB_ACTION);
        }

        public override void SendCreateNewLegAction(int dispatchId, ILegAction legAction, ICompetedAction completedLegAction)
        {
            _log.DebugFormat("Sending create new leg action to the MCC, legActionId {0}", legAction.LegActionId);

            // The dispatch id is carried alongside the leg action; UnitCreateLegActionReply
            // segments are handled by ParseSendCreatedLegActionId.
            UnitCreateLegActionSegment newLegAction = new UnitCreateLegActionSegment();

            newLegAction.LegAction = legAction;
            newLegAction.CompletedLegAction = completedLegAction;
            newLegAction.DispatchId = dispatchId;

            IStatusModel statusModel = GetModel("Status") as IStatusModel;

            newLegAction.Odometer = statusModel.Odometer;
            newLegAction.TotalFuel = statusModel.TotalFuel;

            SendLogisticsPacket(newLegAction, MCCPacketType.LOGISTICS_UNIT_CREATE_LEG_ACTION);
        }

        public override void SendCreateNewJob(int templateId, ListId templateListId, IJob job, List<UnitCreateJobSegment.NewLegInfo> legInfo, int customerId, ListId customerListId)
        {
            _log.DebugFormat("Sending create new job to the MCC, templateId {0}, dispatchId {1}", templateId, job.DispatchId);

            // Copies the job's dispatch id, both references, title and docket number plus the
            // template and customer list ids; the leg details travel in legInfo.
            UnitCreateJobSegment newJob = new UnitCreateJobSegment();

            newJob.DispatchId = job.DispatchId;
            newJob.JobReference = job.JobReference;
            newJob.JobReferenceInt = job.JobReferenceInt;
            newJob.JobTemplateId = templateId;
            newJob.JobTemplateListId = templateListId;
            newJob.Title = job.Title;
            newJob.DocketNumber = job.DocketNumber;

            newJob.LegInfo = legInfo;

            IStatusModel statusModel = GetModel("Status") as IStatusModel;

            newJob.Odometer = statusModel.Odometer;
            newJob.TotalFuel = statusModel.TotalFuel;
            newJob.CustomerId = customerId;
            newJob.CustomerListId = customerListId;

            SendLogisticsPacket(newJob, MCCPacketType.LOGISTICS_UNIT_CREATE_JOB_ACTION);
        }

        public override void SendLegActionStatusChanged(ILegAction legAction, int dispatchId)
        {
            _log.DebugFormat("Sending leg action status changed to the MCC, legActionId {0}", legAction.LegActionId);

            // Carries ids, type and status only, with no odometer or fuel, unlike the completion
            // packets.
            ActionStatusChangedSegment newLegActionStatus = new ActionStatusChangedSegment();
            newLegActionStatus.ActionId = legAction.LegActionId;
            newLegActionStatus.ActionStatus = legAction.Status;
            newLegActionStatus.ActionType = legAction.LegActionType;
            newLegActionStatus.JobDispatchId = dispatchId;
            newLegActionStatus.LegId = legAction.LegId;

            SendLogisticsPacket(newLegActionStatus, MCCPacketType.LOGISTICS_SEND_LEG_ACTION_STATUS_CHANGE);
        }

        public override void SendStartJobTransaction(int dispatchId)
        {
            _log.DebugFormat("Sending Start job transaction to the MCC, dispatchId {0}", dispatchId);

            // Each transaction segment carries only the dispatch id.
            JobStartTransactionSegment seg = new JobStartTransactionSegment();
            seg.DispatchId = dispatchId;

            SendLogisticsPacket(seg, MCCPacketType.LOGISTICS_SEND_JOB_START_TRANSACTION);
        }

        public override void SendStopJobTransaction(int dispatchId)
        {
            _log.DebugFormat("Sending Start job transaction to the MCC, dispatchId {0}", dispatchId);

            JobEndTransactionSegment seg = new JobEndTransactionSegment();
            seg.DispatchId = dispatchId;

            SendLogisticsPacket(seg, MCCPacketType.LOGISTICS_SEND_JOB_END_TRANSACTION);
        }

        public override void SendJobActionStatusChanged(IJobAction jobAction, int dispatchId)
        {
            _log.DebugFormat("Sending job action status changed to the MCC, jobActionId {0}", jobAction.JobActionId);

            // Job-level counterpart of SendLegActionStatusChanged: no leg id, and no odometer or
            // fuel.
            JobActionStatusChangedSegment newJobActionStatus = new JobActionStatusChangedSegment();
            newJobActionStatus.ActionId = jobAction.JobActionId;
            newJobActionStatus.ActionStatus = jobAction.Status;
            newJobActionStatus.ActionType = jobAction.JobActionType;
            newJobActionStatus.JobDispatchId = dispatchId;

            SendLogisticsPacket(newJobActionStatus, MCCPacketType.LOGISTICS_SEND_JOB_ACTION_STATUS_CHANGE);
        }

        public override void SendJobActionCompleted(ICompletedJobAction completedAction, int dispatchId)
        {
            _log.DebugFormat("Sending job action complete to the MCC, jobActionId {0}", completedAction.JobActionId);

            // The completion record is sent whole together with odometer and fuel read at send
            // time.
            JobActionCompletedSegment completedJobAction = new JobActionCompletedSegment();

            completedJobAction.CompletedAction = completedAction;
            completedJobAction.JobDispatchId = dispatchId;

            IStatusModel statusModel = GetModel("Status") as IStatusModel;

            completedJobAction.Odometer = statusModel.Odometer;
            completedJobAction.TotalFuel = statusModel.TotalFuel;

            SendLogisticsPacket(completedJobAction, MCCPacketType.LOGISTICS_SEND_JOB_ACTION_COMPLETE);
        }

        public override void SendJobStatusChanged(int dispatchId, JobStatus jobStatus)
        {
            _log.DebugFormat("Sending job status changed to the MCC, dispatchId {0}, status {1}", dispatchId, jobStatus);

            // Only the dispatch id and the new status are sent.
            JobStatusChangedSegment newJobStatus = new JobStatusChangedSegment();
            newJobStatus.Status = jobStatus;
            newJobStatus.JobDispatchId = dispatchId;

            SendLogisticsPacket(newJobStatus, MCCPacketType.LOGISTICS_SEND_JOB_STATUS_CHANGE);
        }

        public override void SendLegStatusChanged(ILeg leg)
        {
            _log.DebugFormat("Sending leg status changed to the MCC, dispatchId {0}, legId {1}, status {2}", leg.DispatchId, leg.LegId, leg.Status);

            // Status, dispatch id and leg id are read from the leg at send time.
            LegStatusChangedSegment newLegStatus = new LegStatusChangedSegment();
            newLegStatus.Status = leg.Status;
            newLegStatus.JobDispatchId = leg.DispatchId;
            newLegStatus.LegId = leg.LegId;

            SendLogisticsPacket(newLegStatus, MCCPacketType.LOGISTICS_SEND_LEG_STATUS_CHANGE);
        }

        public override void SendUpdateLegInfo(ILeg leg)
        {
            _log.DebugFormat("Sending update leg info to the MCC, dispatchId {0}, legId {1}", leg.DispatchId, leg.LegId);

            // Reads leg.Location.Address, so a leg with no Location throws NullReferenceException
            // here.
            UpdateLegInfoSegment legInfo = new UpdateLegInfoSegment();
            legInfo.JobDispatchId = leg.DispatchId;
            legInfo.LegId = leg.LegId;
            legInfo.Address = leg.Location.Address;
            legInfo.Title = leg.Title;

            SendLogisticsPacket(legInfo, MCCPacketType.LOGISTICS_UPDATE_LEG_INFO);
        }

        public override void SendUpdateLegAction(int dispatchId, ILegAction legAction, ICompetedAction completedLegAction)
        {
            _log.DebugFormat("Sending update leg action to the MCC, legActionId {0}", legAction.LegActionId);

            // Same contents as a new leg action, sent with the update packet type.
            UpdateLegActionSegment legAction1 = new UpdateLegActionSegment();

            legAction1.LegAction = legAction;
            legAction1.CompletedLegAction = completedLegAction;
            legAction1.DispatchId = dispatchId;

            IStatusModel statusModel = GetModel("Status") as IStatusModel;

            legAction1.Odometer = statusModel.Odometer;
            legAction1.TotalFuel = statusModel.TotalFuel;

            SendLogisticsPacket(legAction1, MCCPacketType.LOGISTICS_UPDATE_LEG_ACTION);
        }

        public override void SendRequestJobHistory(DateTime startTime, DateTime endTime)
        {
            RequestJobHistorySegment request = new RequestJobHistorySegment();

            // The driver id is rebuilt from UserName, the text CreateLoginPacket stored without
            // leading zeros. Convert.ToInt32 gives 0 for a null string and throws for non-numeric
            // text.
            request.DriverId = Convert.ToInt32(UserName);
            request.EndTime = endTime;
            request.StartTime = startTime;

            SendLogisticsPacket(request, MCCPacketType.LOGISTICS_REQUEST_JOB_HISTORY);
        }

        public override void SendRequestDetailedJobHistory(int dispatchId)
        {
            // Asks for the detail of one dispatch; SendDetailedJobHistory segments are handled by
            // ParseJobHistoryDetailed.
            RequestJobHistoryDetailedSegment request = new RequestJobHistoryDetailedSegment();

            request.DispatchId = dispatchId;

            SendLogisticsPacket(request, MCCPacketType.LOGISTICS_REQUEST_DETAILED_JOB_HISTORY);
        }

        public override void SendCreateContainerJobRequest(int customerId, ListId customerList, List<string> containers)
        {
            CreateContainerRequestJobSegment request = new CreateContainerRequestJobSegment();

            request.CustomerId = customerId;
            request.CustomerListId = customerList;

            // Each container string is added in the given order; an empty list adds none.
            foreach (string container in containers)
            {
                request.Containers.Add(container);
            }

            SendLogisticsPacket(request, MCCPacketType.LOGISTICS_CREATE_CONTAINER_JOB_REQUEST);
        }

		public override void SendTrailerQuery(int trailerId, byte[] esn)
		{
			_log.DebugFormat("Sending Trailer Query for id {0} to the MCC", trailerId);

			TrailerRequestSegment request = new TrailerRequestSegment();

			// The query item holds the trailer id and ESN bytes with an empty name;
			// TrailerRequestReply segments are handled by ParseSendTrailer.
			request.TrailerItem = new TrailerItem(trailerId, string.Empty, esn);

			SendLogisticsPacket(request, MCCPacketType.LOGISTICS_TRAILER_QUERY);
		}

		public override void NewDriverAddress(AddressItem entry)
		{
			_log.DebugFormat("Sending Driver Address Update for id {0} to the MCC", entry.ItemId);

			AddAddressSegment addEntry = new AddAddressSegment();

			// The whole address item is sent; its ItemId appears only in the log line.
			addEntry.AddressItem = entry;

            SendLogisticsPacket(addEntry, MCCPacketType.LOGISTICS_ADD_DRIVER_ADDRESS);
		}

		public override void DeleteDriverAddress(int id)
		{
			_log.DebugFormat("Sending Delete Driver Address for id {0} to the MCC", id);

			DeleteAddressSegment deleteEntry = new DeleteAddressSegment();

			// Only the id of the address to delete is sent.
			deleteEntry.AddressId = id;

			SendLogisticsPacket(deleteEntry, MCCPacketType.LOGISTICS_DELETE_DRIVER_ADDRESS);
		}

		public override void RetrieveVerify(string name)
		{
			_log.DebugFormat("Sending Verify Download packet for {0} to the MCC",name);

			RequestDownloadVerify req = new RequestDownloadVerify();

            // Any provider name other than the WinCE or shell-config names falls through to the
            // third download type.
            if (name.Equals(WINCE_DOWNLOAD_PROVIDER_NAME))
            {
                req.DownloadType = DownloadTypes.WinCE;
            }
            else if (name.Equals(SHELL_CONFIG_DOWNLOAD_PROVIDER_NAME))
            {
                req.DownloadType = DownloadTypes.ShellConfig;
            }
            else
            {
                req.DownloadType = DownloadTypes.NEC;
            }
			// Download requests have no logistics header, so fleet and vehicle must be put in the
			// request itself. With a single segment in the device layer, GetSegmentType reads
			// index 0 for these packets.
			req.Fleet = FleetId;
			req.Vehicle = VehicleId;
			

			SendLogisticsPacketWithoutHeader(req, MCCPacketType.LOGISTICS_RETRIEVE_DOWNLOAD_VERIFY);
		}

		public override void DownloadNextSegment(string name, int segmentNumber)
		{
			_log.DebugFormat("Sending Request Download Segment {0} for {1} to the MCC", segmentNumber, name);

			RequestDownloadSegment req = new RequestDownloadSegment();

            if (name.Equals(WINCE_DOWNLOAD_PROVIDER_NAME))
            {
                req.DownloadType = DownloadTypes.WinCE;
            }
            else if (name.Equals(SHELL_CONFIG_DOWNLOAD_PROVIDER_NAME))
            {
                req.DownloadType = DownloadTypes.ShellConfig;
            }
            else
            {
                req.DownloadType = DownloadTypes.NEC;
            }
			req.Fleet = FleetId;
			req.Vehicle = VehicleId;
			// Segment numbers are passed through unchecked; the provider that asked for them is
			// matched again by type in ParseDownloadSegment.
			req.SegmentNumber = segmentNumber;
			SendLogisticsPacketWithoutHeader(req, MCCPacketType.LOGISTICS_RETRIEVE_DOWNLOAD_SEGMENT);
		}

		public override void RequestDownloadHeader(string name)
		{
			_log.DebugFormat("Sending Request Download packet for {0} to the MCC", name);

			// Starts a download exchange; the reply header gives the segment count and checksum
			// that later segment and verify requests rely on.
			RequestDownloadHeader req = new RequestDownloadHeader();

		    if (name.Equals(WINCE_DOWNLOAD_PROVIDER_NAME))
		    {
		        req.DownloadType = DownloadTypes.WinCE;
		    }
		    else if (name.Equals(SHELL_CONFIG_DOWNLOAD_PROVIDER_NAME))
		    {
                req.DownloadType = DownloadTypes.ShellConfig;
		    }
		    else
		    {
                req.DownloadType = DownloadTypes.NEC;
            }
			req.Fleet = FleetId;
			req.Vehicle = VehicleId;
			SendLogisticsPacketWithoutHeader(req, MCCPacketType.LOGISTICS_RETRIEVE_DOWNLOAD_HEADER);
		}

		public override void SendVehicleUsageReport(bool startUsage, int listVersion, int usageId)
		{
			_log.DebugFormat("Sending Vehicle Usage Report: start {0}, version {1}, id {2} to the MCC", startUsage, listVersion, usageId);

			// The usage list id comes from the jobs model's current VehicleUsages list. A null
			// jobs or status model throws NullReferenceException.
			IJobsModel jobsModel = GetModel("Jobs") as IJobsModel;
			IStatusModel statusModel = GetModel("Status") as IStatusModel;

			VehicleUsageSegment report = new VehicleUsageSegment();

			report.Odometer = statusModel.Odometer;
			report.StartVehicleUsage = startUsage;
			report.TotalFuel = statusModel.TotalFuel;
			report.VehicleUsageId = usageId;
			report.VehicleUsageListId = jobsModel.VehicleUsages.Id;

			SendLogisticsPacket(report, MCCPacketType.LOGISTICS_SEND_VEHICLE_USAGE_REPORT);
		}

		public override void SendCachedLoginPacket(string username, string password, int odometer, LoginResponseData cachedLoginData, bool allowFreeDial, bool terminalLogin)
		{
			// A reboot logout is sent before the cached login, and the driver id is copied from
			// the cached response so headers built from here on carry it.
			SendRebootLogout();
			_driverId = cachedLoginData.DriverId;
            base.SendCachedLoginPacket(username, password, odometer, cachedLoginData, allowFreeDial, terminalLogin);
		}

		/// <summary>
		/// Reports build and version information. Each named assembly file is loaded to read its
		/// version, while map, shell and OS versions come from the status model and the platform.
		/// </summary>
		protected override void SendAssetPacket()
		{
			IStatusModel statusModel = GetModel("Status") as IStatusModel;

            Asset5080Segment asset = new Asset5080Segment();

			asset.ApiDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.API.dll");
			// Battery is scaled by ten and truncated, so 3.76 becomes 37.
			asset.Battery = (int)(statusModel.Battery * 10);
            asset.CoreDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.Core.dll");
            asset.CoreUiDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.Core.UI.dll");
            asset.CustomerBuild = statusModel.CustomerBuild.BuildName;
            asset.DownloadUpdatesDll = GetAssemblyVersionInfo("MelbeMex.Services.DownloadUpdates.dll");
            asset.GuiDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.Gui.dll");
            asset.IapDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.IAP.dll");
            asset.JobsDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.Jobs.dll");
            asset.MapData = new VersionInfo(statusModel.MapDataBuild.BuildMajor, statusModel.MapDataBuild.BuildMinor);
            asset.MapDataName = statusModel.MapDataBuild.BuildName;
            asset.MapDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.Map.dll");
            asset.MccQueue = 0; //not in metrics 
            asset.MetroviewDll = new VersionInfo(statusModel.MapDllBuild.BuildMajor, statusModel.MapDllBuild.BuildMinor);
            asset.PaltfromCeDll = GetAssemblyVersionInfo("MelbeMex.Transport.Platform.CE.dll");
            asset.PhoneDll = GetAssemblyVersionInfo("MelbeMex.Services.Phone.dll");
            asset.PreTripDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.PreTrip.dll");
            asset.ResourcesDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.Resources.dll");
            asset.RouteDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.Route.dll");
            asset.ScreenDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.Screen.dll");
            asset.ShellExe = GetAssemblyVersionInfo("MelbeMex.Transport.CE.Shell.exe");
            asset.ShellConfigName = statusModel.ShellConfigName;
            asset.ShellConfig = new VersionInfo(statusModel.ShellConfigVersionMajor, statusModel.ShellConfigVersionMinor);
			asset.WindowsBuild = Utility.WinCeImageProduct;
			// Only the first two dot-separated parts are used: "5.0.1400" gives major 5, minor 0.
			// A non-numeric part makes Convert.ToInt32 throw.
			string temp = Utility.WinCeImageVersion.ToString();
			string[] versionParts = temp.Split('.');
			
			if (versionParts.Length > 0)
			{
				asset.WindowsBuildVersion.Major = Convert.ToInt32(versionParts[0]);
			}
			
			if (versionParts.Length > 1)
			{
				asset.WindowsBuildVersion.Minor = Convert.ToInt32(versionParts[1]);
			}
			
			int capacity = 0;
			int freeSpace = 0;

			// Only the drive named C:\ is measured, in whole MiB: 2,147,483,648 bytes gives 2048.
			// With no such drive both values stay 0.
			System.IO.DriveInfo[] dr = System.IO.DriveInfo.GetDrives();
			foreach (System.IO.DriveInfo drive in dr)
			{
				if (drive.Name.Equals("C:\\"))
				{
					capacity = (int)(drive.TotalSize / (1024 * 1024));
					freeSpace = (int)(drive.AvailableFreeSpace / (1024 * 1024));
				}
			}

			asset.StorageCardCapacity = capacity;
			asset.StorageCardFreeSpace = freeSpace;

            asset.SysDll = GetAssemblyVersionInfo("MelbeMex.Sys.dll");
            asset.WebServiceDll = GetAssemblyVersionInfo("MelbeMex.Transport.CE.WebService.dll");
            asset.WinCEShell = new VersionInfo(statusModel.CustomerBuild.BuildMajor, statusModel.CustomerBuild.BuildMinor);
            asset.WindowsOS = new VersionInfo(Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);

			SendLogisticsPacket(asset, MCCPacketType.LOGISTICS_SEND_ASSET_STATUS);
		}

		/// <summary>
		/// Loads the assembly from the path SatelliteFile.ResolveFileName returns and copies its
		/// major and minor version. Any failure is logged and the VersionInfo is returned as
		/// constructed, with no version copied in. SendAssetPacket calls this for seventeen files,
		/// each with its own Assembly.LoadFrom.
		/// </summary>
		private VersionInfo GetAssemblyVersionInfo(string assemblyName)
		{
            VersionInfo versionInfo = new VersionInfo();

			try
			{
				Assembly assembly = Assembly.LoadFrom(SatelliteFile.ResolveFileName(assemblyName));

                versionInfo.Major = assembly.GetName().Version.Major;
                versionInfo.Minor = assembly.GetName().Version.Minor;
				_log.DebugFormat("{0} = {1}.{2}", assemblyName, versionInfo.Major, versionInfo.Minor);
			}
			catch (Exception)
			{
				_log.ErrorFormat("can't find assembly {0}", assemblyName);
			}

			return versionInfo;
		}

		public override void SendPredefinedFunctionResult(PredefinedFunction id, bool complete, byte[] result)
		{
			PreDefinedFunctionResultSegment seg = new PreDefinedFunctionResultSegment();

			// The result bytes go out as given, with the complete flag and the function id.
			seg.Complete = complete;
			seg.Function = id;
			seg.Result = result;


			SendLogisticsPacket(seg, MCCPacketType.LOGISTICS_PRE_DEFINED_FUNCTION_RESULT);
		}

		public override void ReUseLoginProperties(LoginResponseData loginData, bool allowFreeDial, string userName)
		{
			// The driver id is restored from earlier login data before the base restores the rest,
			// so the next header names the driver again.
			_driverId = loginData.DriverId;
			base.ReUseLoginProperties(loginData, allowFreeDial, userName);
		}

		/// <summary>
		/// DateTime.MinValue as deviceTime means the header measures its timer from now.
		/// </summary>
		private void SendLogisticsPacket(SegmentLayer segment, MCCPacketType packetType)
		{
			SendLogisticsPacket(segment, packetType, false, false, DateTime.MinValue);
		}

		private void SendLogisticsPacket(SegmentLayer segment, MCCPacketType packetType, bool storeValues, bool useStoredValues)
		{
			SendLogisticsPacket(segment, packetType, storeValues, useStoredValues, DateTime.MinValue);
		}

		/// <summary>
		/// Each packet sent through here holds two segments, header first; GetSegmentType relies on
		/// that order to find the payload at index 1. The unit id is MobileId, and every logistics
		/// send passes false as the last argument of SendMessageToMcc.
		/// </summary>
		private void SendLogisticsPacket(SegmentLayer segment, MCCPacketType packetType, bool storeValues, bool useStoredValues, DateTime deviceTime)
        {
            DeviceLayer device = new DeviceLayer();
            device.Type = (int)Commands.DeviceLayerTypes.MobileDeviceLayer;
            device.UnitId = MobileId;
            device.StandardDeviceFlag = true;

            List<SegmentLayer> segments = new List<SegmentLayer>();
            segments.Add(CreateLogisticsHeaderSegment(storeValues, useStoredValues, deviceTime));
            segments.Add(segment);
            device.Segments = segments;

            SendMessageToMcc(device.GetBytes(), packetType, false);
		}

        /// <summary>
        /// In this class only the download requests use this; with one segment, GetSegmentType
        /// falls back to index 0.
        /// </summary>
        private void SendLogisticsPacketWithoutHeader(SegmentLayer segment, MCCPacketType packetType)
        {
            DeviceLayer device = new DeviceLayer();
            device.Type = (int)Commands.DeviceLayerTypes.MobileDeviceLayer;
            device.UnitId = MobileId;
            device.StandardDeviceFlag = true;

            List<SegmentLayer> segments = new List<SegmentLayer>();

            segments.Add(segment);
            device.Segments = segments;

            SendMessageToMcc(device.GetBytes(), packetType, false);
        }

		/// <summary>
		/// Builds the header from driver id, fleet, vehicle and, when GPS is available, position
		/// and timing. DeviceTimer is the device clock minus the GPS fix time in whole seconds: a
		/// fix at 10:00:00 local with now 10:00:42 gives 42. A supplied deviceTime replaces now.
		/// storeValues saves this pair and useStoredValues sends the saved pair instead.
		/// </summary>
		private SegmentLayer CreateLogisticsHeaderSegment(bool storeValues, bool useStoredValues, DateTime deviceTime)
		{
            _log.DebugFormat("CreateLogisticsHeaderSegment({0}, {1}, {2})", storeValues, useStoredValues, deviceTime);
			LogisticsHeaderSegment segment = new LogisticsHeaderSegment();

			segment.DriverId = _driverId;
			segment.Fleet = FleetId;
			segment.Vehicle = VehicleId;
			if (HasGps)
			{
				DateTime gpsTime = GpsPosition.UTCDateTime;
                // ToLocalTime converts the UTC fix so both sides of the subtraction are local
                // time.
                TimeSpan ts = DateTime.Now - gpsTime.ToLocalTime();

                if (!deviceTime.Equals(DateTime.MinValue))
                {
                    ts = deviceTime - gpsTime.ToLocalTime();
                }

                if (storeValues)
                {
                    _lastLoginLogoffGpsTime = gpsTime;
                    _lastLoginLogoffTime = (int)ts.TotalSeconds;
                }
                if (useStoredValues)
                {
                    segment.DeviceTimer = _lastLoginLogoffTime;
                    segment.GpsTime = _lastLoginLogoffGpsTime;
                    _log.DebugFormat("useStoredValues(GpsTime = {0}, DeviceTimer={1})", segment.GpsTime, segment.DeviceTimer);
                }
                else
                {
                    segment.DeviceTimer = (int)ts.TotalSeconds;
                    // check avail date range, else set to 0
                    if (segment.DeviceTimer > 604800 || segment.DeviceTimer < -604800)
                    {
                        segment.GpsTime = DateTime.MinValue;
                        segment.DeviceTimer = 0;
                    }
                    else
                    {
                        segment.GpsTime = gpsTime;
                    }
                }
                segment.Heading = (int)GpsPosition.Heading;
                // Latitude and longitude are sent in degrees and decimal minutes, speed in whole
                // knots, heading truncated to an int.
                segment.Latitude = GpsPosition.Latitude.DegreesDecimalMinutes;
				segment.Longitude = GpsPosition.Longitude.DegreesDecimalMinutes;
				segment.Speed = (int)GpsPosition.SpeedAsKnots;
                _log.DebugFormat("return Segment: (GpsTime = {0}, DeviceTimer={1})", segment.GpsTime, segment.DeviceTimer);
            }
            else if (useStoredValues && _lastLoginLogoffGpsTime != DateTime.MinValue)
            {
                segment.DeviceTimer = _lastLoginLogoffTime;
                segment.GpsTime = _lastLoginLogoffGpsTime;
                _log.DebugFormat("no GPS - useStoredValues(GpsTime = {0}, DeviceTimer={1})", segment.GpsTime, segment.DeviceTimer);
            }
            else if (storeValues)
            {
                _lastLoginLogoffGpsTime = DateTime.MinValue;
                _lastLoginLogoffTime = 0;
            }
            
			return segment;
		}

		/// <summary>
		/// Acknowledges an incoming job change by allocation id; the create, cancel, add-leg and
		/// delete-leg parsers call it before notifying the UI.
		/// </summary>
		private void SendJobReceived(int allocationId)
		{
			_log.Debug("Sending Job received to the MCC");

			JobItemReceivedSegment jobReceived = new JobItemReceivedSegment();

			jobReceived.AllocationId = allocationId;
			
			SendLogisticsPacket(jobReceived, MCCPacketType.LOGISTICS_JOB_ITEM_RECEIVED);
		}

		/// <summary>
		/// Every response clears the awaiting state. A LoggedIn result sets the driver id, replaces
		/// LoginData (never leaving it empty for a login being completed) and checks for updates;
		/// the others clear LoginData.
		/// </summary>
		private void ParseLoginResponse(SegmentLayer segment)
		{
			SendLoginResponseSegment response = new SendLoginResponseSegment(segment);
            AwaitingLoginResponse = MccDataHandlerLoginStatus.NotInProgress;

			string failReason = null;
			bool success = false;

			if (response.LoginResult != SendLoginResponseSegment.ELoginResult.LoggedIn)
			{
				LoginData = null;
			}

			switch (response.LoginResult)
			{
				case SendLoginResponseSegment.ELoginResult.InvalidDriverId:
					failReason = "Invalid Driver Id";
					break;

				case SendLoginResponseSegment.ELoginResult.InvalidPin:
					failReason = "Invalid Pin";
					break;

				case SendLoginResponseSegment.ELoginResult.PasswordExpired:
					failReason = "Password Expired";
					break;

				case SendLoginResponseSegment.ELoginResult.LoggedIn:
					success = true;
					Status = LoginStatus.LoggedIn;
					AllowFreeDial = response.AllowFreeDial;
					CheckForUpdates(response.FirmwareVersion.Major, response.FirmwareVersion.Minor, response.NecVersion.Major, response.NecVersion.Minor, response.ShellConfigVersion.Major, response.ShellConfigVersion.Minor);
					_driverId = response.DriverId;
					// crack apart  webservice info
					string webServiceUrl = response.WebServiceUrl;
					int atSign = webServiceUrl.IndexOf('@');
					string hostInfo = webServiceUrl.Substring(0, atSign);
					webServiceUrl = webServiceUrl.Substring(atSign + 1);
					int colon = hostInfo.IndexOf(':');
					string password = hostInfo.Substring(colon +1);
					hostInfo = hostInfo.Substring(0, colon);
					WebServiceInfo webServiceInfo = new WebServiceInfo(webServiceUrl, hostInfo, password, FleetId, VehicleId);

					LoginData = new LoginResponseData(response.NewPreTripQuestions,
															response.TimeOffset,
															response.DriverName,
															response.VehicleType,
															webServiceInfo,
															response.LoadType,
															_driverId);
					break;

				default:
					failReason = string.Format("unknown login command {0}", response.LoginResult);
					break;
			}
			
			// A cached login response always reaches the UI as success: a failure becomes
			// NotLoggedIn with free dial off and the FAILED_CACHED_LOGIN reason. The cached login
			// is cleared in both cases.
			if( IsLoginCacheBeingProcessed )
			{
				ClearCachedLogin();

				if( !success )
				{
					AllowFreeDial = false;
					Status = LoginStatus.NotLoggedIn;
					success = true;
					failReason = BaseMccDataHandler.FAILED_CACHED_LOGIN;
				}
			}

            // The failure reason is null on a successful non-cached login, so the log line and the
            // UI call both receive null.
            LoginPacketAcked();
			_log.InfoFormat("Login cmd received: {0}", failReason);

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeLoginStatusChanged), success, failReason);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.SEND_LOGIN_RESPONSE);
		}

		/// <summary>
		/// Segments of version 2 and later name a driver, and the logout applies only when that id,
		/// printed as a number, equals UserName; CreateLoginPacket stores UserName without leading
		/// zeros, so both sides match. Older versions always log out. The UI receives true together
		/// with the reason text.
		/// </summary>
		private void ParseForceLogout(SegmentLayer segment)
		{
			SendForceLogoutSegment response = new SendForceLogoutSegment(segment);

			bool doLogout = true;
			
			if (response.Version >= 2)
			{
				if (UserName != response.DriverUserId.ToString())
				{
					doLogout = false;
				}
			}

			if (doLogout)
			{
				_log.Info("Force logout received for current logged in driver");
				Status = LoginStatus.NotLoggedIn;

				AllowFreeDial = false;
				string reason = "You have been logged out of this unit as you have logged into another one.";

				UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeLoginStatusChanged), true, reason);
				UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.FORCE_LOGOUT);
			}
		}

		/// <summary>
		/// Default lists go to the handler for their type; every non-default list goes to the
		/// generic handler. packetType starts at the -1 sentinel and SafePacketReceived is posted
		/// only if a case set it, so generic question lists and unknown list types are logged with
		/// no received notification.
		/// </summary>
		private void ParseList(SegmentLayer segment)
		{
			SendListSegment listSegment = new SendListSegment(segment);
			MCCPacketType packetType = (MCCPacketType)(-1);

			if (listSegment.DefaultList)
			{
				switch (listSegment.List.ListType)
				{
					case ListTypes.DelayReasons:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeDelayReasonChanged), listSegment.List);
						packetType = MCCPacketType.LOGISTICS_RESEND_DELAY_LIST;
						break;

					case ListTypes.Divisions:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeDivisionChanged), listSegment.List);
						packetType = MCCPacketType.LOGISTICS_RESEND_DIVISION_LIST;
						break;

					case ListTypes.DriverAddressBook:
						// Driver and fleet address books share one handler, as do the two phone
						// books; the email lists have one handler each. All six also pass OwnerId.
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeAddressBookChanged), listSegment.List, listSegment.OwnerId);
						packetType = MCCPacketType.LOGISTICS_RESEND_DRIVER_ADDRESS_LIST;
						break;
					case ListTypes.DriverEmailAddressList:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeDriverEmailChanged), listSegment.List, listSegment.OwnerId);
						packetType = MCCPacketType.LOGISTICS_RESEND_DRIVER_EMAIL_LIST;
						break;

					case ListTypes.DriverPhoneBook:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePhoneBookChanged), listSegment.List, listSegment.OwnerId);
						packetType = MCCPacketType.LOGISTICS_RESEND_DRIVER_PHONE_LIST;
						break;

					case ListTypes.FleetAddressBook:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeAddressBookChanged), listSegment.List, listSegment.OwnerId);
						packetType = MCCPacketType.LOGISTICS_RESEND_FLEET_ADDRESS_LIST;
						break;
					case ListTypes.FleetEmailAddressList:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeFleetEmailChanged), listSegment.List, listSegment.OwnerId);
						packetType = MCCPacketType.LOGISTICS_RESEND_FLEET_EMAIL_LIST;
						break;

					case ListTypes.FleetPhoneBook:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePhoneBookChanged), listSegment.List, listSegment.OwnerId);
						packetType = MCCPacketType.LOGISTICS_RESEND_FLEET_PHONE_LIST;
						break;

					case ListTypes.FuelStations:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeFuelStations), listSegment.List);
						packetType = MCCPacketType.LOGISTICS_RESEND_FUEL_LIST;
						break;

					case ListTypes.PalletTypes:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePalletTypeChanged), listSegment.List);
						packetType = MCCPacketType.LOGISTICS_RESEND_PALLET_LIST;
						break;

					case ListTypes.PredefinedMessages:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePreDefinedMessagesChanged), listSegment.List);
						packetType = MCCPacketType.LOGISTICS_RESEND_PREDEFINED_LIST;

						break;

					case ListTypes.QuestionList:
						// The list is cast to QuestionList to choose the handler; a question type
						// with no case sets nothing and is not logged.
						switch (((QuestionList)listSegment.List).QuestionListType)
						{
							case QuestionListTypes.Delivery:
								UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeDeliveryQuestions), listSegment.List);
								packetType = MCCPacketType.LOGISTICS_RESEND_DELIVERY_QUESTIONS;
								break;

							case QuestionListTypes.Generic:
								_log.Error("Received generic question list - not yet supported");
								break;

							case QuestionListTypes.Pickup:
								UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePickupQuestions), listSegment.List);
								packetType = MCCPacketType.LOGISTICS_RESEND_PICKUP_QUESTIONS;
								break;

							case QuestionListTypes.PostTrip:
								UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePostTrip), listSegment.List);
								packetType = MCCPacketType.LOGISTICS_RESEND_POST_TRIP_QUESTIONS;
								break;

							case QuestionListTypes.PreTrip:
								UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePreTrip), listSegment.List);
								packetType = MCCPacketType.LOGISTICS_RESEND_PRE_TRIP_QUESTIONS;
								break;
						}
						break;

					case ListTypes.RejectReasons:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeRejectReasonChanged), listSegment.List);
						packetType = MCCPacketType.LOGISTICS_RESEND_REJECT_REASON_LIST;
						break;

					case ListTypes.Trailers:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeTrailerChanged), listSegment.List);
						packetType = MCCPacketType.LOGISTICS_RESEND_TRAILER_LIST;
						break;

					case ListTypes.VehicleUsages:
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeVehicleUsageChanged), listSegment.List);
						packetType = MCCPacketType.LOGISTICS_RESEND_VEHICLE_USAGE_LIST;
						break;

                    case ListTypes.JobTemplates:
                        UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeJobTemplateChanged), listSegment.List);
                        packetType = MCCPacketType.LOGISTICS_RESEND_JOB_TEMPLATE_LIST;
                        break;

                    case ListTypes.MassSchemeList:
                        UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeMassSchemeList), listSegment.List);
                        packetType = MCCPacketType.LOGISTICS_RESEND_MASS_SCHEME_LIST;
                        break;

					default:
						_log.ErrorFormat("Unknown Type List sub command {0}", listSegment.List.ListType);
						break;
				}
			}
			else
			{
				UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeGenericListChanged), listSegment.List);
				packetType = MCCPacketType.LOGISTICS_RESEND_GENERIC_LIST;
			}

			if (packetType != (MCCPacketType)(-1))
			{
				UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, packetType);
			}
		}

		private void ParseCreateJob(SegmentLayer segment)
		{
			CreateJobSegment newJob = new CreateJobSegment(segment);

			// The job-received acknowledgement goes to the MCC before the UI is told;
			// OriginalDispatchId is passed to the UI alongside the job.
			SendJobReceived(newJob.AllocationId);

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeJob), newJob.Job, newJob.OriginalDispatchId);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_CREATE_JOB);
		}

		private void ParseCancelJob(SegmentLayer segment)
		{
			CancelJobSegment cancelJob = new CancelJobSegment(segment);

			SendJobReceived(cancelJob.AllocationId);

			string message = cancelJob.Message;

			// An empty cancel message reaches the UI as null.
			if (message.Equals(string.Empty))
				message = null;

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeDeleteJob), cancelJob.DispatchId, message);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_CANCEL_JOB);
		}

		private void ParseAddLeg(SegmentLayer segment)
		{
			AddLegsSegment addLeg = new AddLegsSegment(segment);

			SendJobReceived(addLeg.AllocationId);

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeLegs), addLeg.Legs);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.ADD_LEG_TO_JOB);
		}

		private void ParseDeleteLeg(SegmentLayer segment)
		{
			DeleteLegsSegment addLeg = new DeleteLegsSegment(segment);

			SendJobReceived(addLeg.AllocationId);
			// The third argument to SafeDeleteLeg is always null here.
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeDeleteLeg), addLeg.DispatchId, addLeg.LegIds, null);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_CANCEL_JOB);
		}

		private void ParseAddAction(SegmentLayer segment)
		{
			// The segment is logged and dropped; nothing is acknowledged or reported received.
			_log.Error("Add Action Segment not yet supported");
		}

        private void ParseDeleteAction(SegmentLayer segment)
		{
			_log.Error("Delete Action Segment not yet supported");
		}

        /// <summary>
        /// Shows the message in the UI, reports it received, then confirms receipt to the MCC with
        /// a MessageReceived segment carrying the same message id.
        /// </summary>
        private void ParseSendMessage(SegmentLayer segment)
		{
            SendMessageToUnitSegment messageSegment = new SendMessageToUnitSegment(segment);

            _log.InfoFormat("received driver message {0}", messageSegment.Message);

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeDriverMessage),
                 messageSegment.MessageId,
				 messageSegment.Message,
				 messageSegment.ReplyRequired,
                 messageSegment.Name,
                 messageSegment.Address,
                 messageSegment.PhoneNumber,
                 messageSegment.Latitude,
                 messageSegment.Longitude,
                 messageSegment.ExpiryDate);

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.SEND_MESSAGE_TO_UNIT);

			_log.Debug("Sending Message Receieved to the MCC");

			MessageReceivedSegment reply = new MessageReceivedSegment();
            reply.MessageId = messageSegment.MessageId;

			SendLogisticsPacket(reply, MCCPacketType.SEND_MESSAGE_TO_UNIT);
		}

		private void ParseSendTrailer(SegmentLayer segment)
		{
			SendTrailerSegment trailerSend = new SendTrailerSegment(segment);

			_log.DebugFormat("Receieved TrailerQueryReply for Id {0} = {1}", trailerSend.TrailerItem.ItemId, trailerSend.TrailerItem.Name);

			// The reply's TrailerItem goes to the UI as decoded.
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeTrailerQueryReply), trailerSend.TrailerItem);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_TRAILER_QUERY);
		}

		private void ParseSendVersionNumbers(SegmentLayer segment)
		{
			SendVersioNumbersSegment versions = new SendVersioNumbersSegment(segment);

			// Same update check a successful login makes, with the three version pairs passed in
			// the same order as ParseLoginResponse passes them.
			CheckForUpdates(versions.WinCeMajor,
								versions.WinCeMinor,
								versions.NecMajor,
								versions.NecMinor,
								versions.ShellConfigMajor,
								versions.ShellConfigMinor);

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.SEND_VERSION_NUMBERS);
		}

		/// <summary>
		/// Finds the update provider for the download type and announces a new version with its
		/// segment count and checksum. An unmatched type leaves provider null: the header is
		/// ignored but still reported received. The segment and verify parsers use the same lookup.
		/// </summary>
		private void ParseDownloadHeader(SegmentLayer segment)
		{
			SendDownloadHeader header = new SendDownloadHeader(segment);
			IDownloadUpdateService downloadUpdateService = ServicesList.Instance["DownloadUpdates"] as IDownloadUpdateService;

			IDownloadUpdateProvider provider = null;

			switch (header.DownloadType)
			{
				case DownloadTypes.WinCE:
					provider = downloadUpdateService[WINCE_DOWNLOAD_PROVIDER_NAME];
					break;

				case DownloadTypes.NEC:
					provider = downloadUpdateService[NEC_DOWNLOAD_PROVIDER_NAME];
					break;

				case DownloadTypes.ShellConfig:
					provider = downloadUpdateService[SHELL_CONFIG_DOWNLOAD_PROVIDER_NAME];
					break;
			}

			if (provider != null)
			{
				provider.NewUpdateToDownload(header.Major, header.Minor, header.SegmentCount, header.Checksum);
			}

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_RETRIEVE_DOWNLOAD_HEADER);
		}

		private void ParseDownloadSegment(SegmentLayer segment)
		{
			SendDownloadSegment seg = new SendDownloadSegment(segment);
			IDownloadUpdateService downloadUpdateService = ServicesList.Instance["DownloadUpdates"] as IDownloadUpdateService;

			IDownloadUpdateProvider provider = null;

			switch (seg.DownloadType)
			{
				case DownloadTypes.WinCE:
					provider = downloadUpdateService[WINCE_DOWNLOAD_PROVIDER_NAME];
					break;

				case DownloadTypes.NEC:
					provider = downloadUpdateService[NEC_DOWNLOAD_PROVIDER_NAME];
					break;

				case DownloadTypes.ShellConfig:
					provider = downloadUpdateService[SHELL_CONFIG_DOWNLOAD_PROVIDER_NAME];
					break;
			}

			if (provider != null)
			{
				// Each segment is wrapped with its number and handed over with the version and
				// total segment count.
				SegmentData data = new SegmentData(seg.SegmentNumber, seg.SegmentData);
				provider.SegmentsDownloaded(seg.Major, seg.Minor, seg.SegmentCount, data);
			}

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_RETRIEVE_DOWNLOAD_SEGMENT);
		}

		private void ParseDownloadVerify(SegmentLayer segment)
		{
			SendDownloadVerification verify = new SendDownloadVerification(segment);
			IDownloadUpdateService downloadUpdateService = ServicesList.Instance["DownloadUpdates"] as IDownloadUpdateService;

			IDownloadUpdateProvider provider = null;

			switch (verify.DownloadType)
			{
				case DownloadTypes.WinCE:
					provider = downloadUpdateService[WINCE_DOWNLOAD_PROVIDER_NAME];
					break;

				case DownloadTypes.NEC:
					provider = downloadUpdateService[NEC_DOWNLOAD_PROVIDER_NAME];
					break;

				case DownloadTypes.ShellConfig:
					provider = downloadUpdateService[SHELL_CONFIG_DOWNLOAD_PROVIDER_NAME];
					break;
			}

			if (provider != null)
			{
				// The provider checks the download against the checksum, byte total and segment
				// count sent by the MCC.
				provider.VerifyDownload(verify.Checksum, verify.TotalBytes, verify.SegmentCount);
            }

            UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_RETRIEVE_DOWNLOAD_VERIFY);

            // triggers Shell Forceable Logout
            if (verify.ForceUpdate)
            {
                // Logs the driver out locally after the verify has been passed on; as with a force
                // logout, the UI receives true with the reason text.
                _log.Info("Download Verfiy - Force logout received");
                Status = LoginStatus.NotLoggedIn;

                AllowFreeDial = false;
                string reason = "You have been logged out of this unit to install an update.";

                UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeLoginStatusChanged), true, reason);
            }
		}

		private void ParsePreDefinedFunction(SegmentLayer segment)
		{
			PreDefinedFunctionSegment func = new PreDefinedFunctionSegment(segment);

			// The received notification is queued before the function, its start flag and its
			// parameters are handed to the UI.
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.PRE_DEFINED_FUNCTION);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePredefinedFunction), func.Function, func.Start, (func.Parameters));
		}


		private void ParseSendCreatedLegId(SegmentLayer segment)
		{
			SendCreatedLegIdSegment createdLeg = new SendCreatedLegIdSegment(segment);

			// The whole decoded reply goes to the UI, not only the ids.
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeNewLegIds), createdLeg);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_UNIT_CREATE_LEG_REPLY);
		}

		private void ParseSendCreatedJobActionId(SegmentLayer segment)
		{
			SendCreatedJobActionIdSegment jobActionId = new SendCreatedJobActionIdSegment(segment);

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeNewJobActionIds), jobActionId);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_UNIT_CREATE_JOB_ACTION_REPLY);
		}

		private void ParseSendCreatedLegActionId(SegmentLayer segment)
		{
			SendCreatedLegActionIdSegment createdLegActionId = new SendCreatedLegActionIdSegment(segment);

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeNewLegActionIds), createdLegActionId);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_UNIT_CREATE_LEG_ACTION_REPLY);
		}

        private void ParseJobHistory(SegmentLayer segment)
        {
            SendJobHistorySegment history = new SendJobHistorySegment(segment);
            
            // The decoded history segment is handed to the UI whole.
            UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeJobHistory), history);
            UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_SEND_JOB_HISTORY);
        }

        private void ParseJobHistoryDetailed(SegmentLayer segment)
        {
            SendJobHistoryDetailedSegment history = new SendJobHistoryDetailedSegment(segment);

            UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeJobHistoryDetailed), history);
            UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_SEND_DETAILED_JOB_HISTORY);
        }

        private void ParseErrorMessage(SegmentLayer segment)
        {
            ErrorMessageSegment error = new ErrorMessageSegment(segment);

            // Code, text and associated data go to the UI together.
            UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeErrorMessage), error.ErrorCode, error.ErrorMessage, error.AssociatedData);

            UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafePacketReceived), DateTime.Now, MCCPacketType.LOGISTICS_ERROR_MESSAGE);
        }

        private void ParseMultiList(SegmentLayer segment)
        {
            DefaultMultiListSegment response = new DefaultMultiListSegment(segment);
            // Only DefaultedListVersions multi-lists reach the UI; other types are dropped without
            // logging, and no received notification is posted for any type.
            if (response.DefaultMultiList.Type == ListFleetDefaultsMultiTypes.DefaultedListVersions)
            {
                UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeMultiList), response.DefaultMultiList);
            }
        }

		/// <summary>
		/// Called from AcknowledgeReceived when the logout ack arrives; zeroing the driver id means
		/// later headers carry no driver.
		/// </summary>
		private void LogoutComplete()
		{
			Status = LoginStatus.LoggedOut;
			LoginData = null;
			_driverId = 0;
		}

        /// <summary>
        /// Returns the payload segment's type: index 1 when SendLogisticsPacket put a header first,
        /// index 0 for header-less download requests, and -1 for a packet that is not an MccLayer,
        /// has no device layer or has no segments.
        /// </summary>
        private int GetSegmentType(IMccPacket packet)
        {
            int type = -1;
            MccLayer mccLayer = packet as MccLayer;
            if (mccLayer != null && mccLayer.DeviceLayer != null)
            {
                // DeviceLayer may contain 1 or 2  SegmentLayers of which, we need the second
                if (mccLayer.DeviceLayer.Segments.Count > 1)
                {
                    type = mccLayer.DeviceLayer.Segments[1].Type;
                }
                else if (mccLayer.DeviceLayer.Segments.Count > 0)
                {
                    type = mccLayer.DeviceLayer.Segments[0].Type;
                }
            }
            return type;
        }

		/// <summary>
		/// The event time becomes the header's deviceTime, so DeviceTimer is measured from the
		/// break event instead of from now: an event at 10:00:30 with the current fix at 10:00:00
		/// gives 30 however late the packet is built.
		/// </summary>
		private void SendBreakSegment(bool started, DateTime eventTime, BreakType breakType)
		{
			DriverBreakSegment driverLunchBreak = new DriverBreakSegment();

			driverLunchBreak.StartBreak = started;
			driverLunchBreak.BreakType = breakType;

			IStatusModel statusModel = GetModel("Status") as IStatusModel;

			driverLunchBreak.Odometer = statusModel.Odometer;
			driverLunchBreak.TotalFuel = statusModel.TotalFuel;
			
			SendLogisticsPacket(driverLunchBreak, MCCPacketType.LOGISTICS_SEND_BREAK_QUERY, false, false, eventTime);
		}
	}
}
