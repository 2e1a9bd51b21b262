using System;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The data handler of the "Mcc" service: speaks one protocol with the MCC, raises what the MCC
	/// sends as events (on the window's thread) and sends what the terminal reports.
	/// </summary>
	public interface IMccDataHandler
	{
		#region Events

		event MccPredefinedFunctionDelegate OnPredefinedFunction;
		event MccLoginStatusEvent OnMccLoginStatus;

		/// <summary>
		/// One event per list kind, all with the same ListReceivedEvent signature, so a subscriber
		/// hears only the kind it subscribed to.
		/// </summary>
		event ListReceivedEvent OnDelayReasonList;
		event ListReceivedEvent OnDeliveryQuestions;
		event ListReceivedEvent OnDivisionList;
		event ListReceivedEvent OnFuelStations;
		event ListReceivedEvent OnGenericList;
		event ListReceivedEvent OnJobTemplates;
		event ListReceivedEvent OnMassSchemeList;
		event ListReceivedEvent OnMultiList;
		event ListReceivedEvent OnPalletTypeList;
		event ListReceivedEvent OnPickupQuestions;
		event ListReceivedEvent OnPostTrip;
		event ListReceivedEvent OnPreTrip;
		event ListReceivedEvent OnPredefinedMessagesList;
		event ListReceivedEvent OnRejectReasonList;
		event ListReceivedEvent OnTrailerList;
		event ListReceivedEvent OnVehicleUsageList;

		/// <summary>
		/// These lists use the OwnerListReceivedEvent signature instead of ListReceivedEvent.
		/// </summary>
		event OwnerListReceivedEvent OnAddressBook;
		event OwnerListReceivedEvent OnDriverEmailAddress;
		event OwnerListReceivedEvent OnFleetEmailAddress;
		event OwnerListReceivedEvent OnPhoneBook;

		event DriverMessageEvent OnDriverMessage;
		event TrailerQueryReplyEvent OnTrailerQueryReply;
		event ErrorMessageEvent OnErrorMessage;
		event MccPacketReceivedEvent OnPacketReceived;

		event JobEvent OnJob;
		event DeleteJobEvent OnDeleteJob;
		event LegsEvent OnLegs;
		event DeleteLegEvent OnDeleteLeg;
		event NewLegIdsEvent OnNewLegIds;
		event NewJobActionIdsEvent OnNewJobActionIds;
		event NewLegActionIdsEvent OnNewLegActionIds;
		event JobHistoryEvent OnJobHistory;
		event JobHistoryDetailedEvent OnJobHistoryDetailed;

		#endregion

		#region Login

		LoginStatus Status { get; }
		LoginResponseData LoginData { get; }
		bool AllowFreeDial { get; }
		/// <summary>
		/// Settable from outside, unlike Status and LoginData, which only the handler changes.
		/// </summary>
		bool IsLoginCacheBeingProcessed { get; set; }
		int DriverID { get; set; }
		DateTime LastLoginLogoffGpsTime { get; set; }
		int LastLoginLogoffTime { get; set; }

		void Login(string username, string password, int odometer, bool terminalLogin);
		/// <summary>
		/// Unlike Login, takes login data and AllowFreeDial from the caller instead of only from
		/// the MCC's response.
		/// </summary>
		void SendCachedLoginPacket(string username, string password, int odometer, LoginResponseData cachedLoginData, bool allowFreeDial, bool terminalLogin);
		void ReUseLoginProperties(LoginResponseData loginData, bool allowFreeDial, string userName);
		void ClearCachedLogin();
		void Logout(int odometer);
		void LogoutOnReboot(int odometer);
		void LogoutOnReboot(int odometer, bool storeValues, bool useStoredValues);

		#endregion

		void SendListRequest(ListId listId);
		/// <summary>
		/// Reports how a function raised through OnPredefinedFunction ended, with its result bytes.
		/// </summary>
		void SendPredefinedFunctionResult(PredefinedFunction function, bool complete, byte[] result);
	}
}
