namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// The type numbers of the device layers and segments. A segment's type is its value here;
	/// download types are numbered apart from the logistics types, as both are read in one switch.
	/// </summary>
	public class Commands
	{
		public enum DeviceLayerTypes
		{
			MobileDeviceLayer = 1,
			MccDeviceLayer = 2
		}

		public enum LogisticsSegmentTypes
		{
			// terminal to MCC
			LogisticsHeader = 1,
			Login = 2,
			Logout = 3,
			KeepAlive = 4,
			Asset5080 = 5,
			TripAnswer = 6,
			PhoneCallReport = 7,
			FuelReport = 8,
			MessageRead = 9,
			MessageReply = 10,
			MessageSendPreDefined = 11,
			MessageSend = 12,
			MessageSendEmail = 13,
			MessageReceived = 14,
			JobAlert = 15,
			JobArriveSite = 16,
			DriverBreak = 17,
			JobRead = 18,
			JobLegCompleted = 19,
			RequestList = 20,
			JobLegActionCompleted = 21,
			UnitCreateLeg = 22,
			UnitCreateJobAction = 23,
			UnitCreateLegAction = 24,
			UnitCreateJob = 25,
			ActionStatusChanged = 26,
			JobStartTransaction = 27,
			JobEndTransaction = 28,
			JobActionStatusChanged = 29,
			JobActionCompleted = 30,
			JobStatusChanged = 31,
			LegStatusChanged = 32,
			UpdateLegInfo = 33,
			UpdateLegAction = 34,
			RequestJobHistory = 35,
			RequestDetailedJobHistory = 36,
			CreateContainerRequestJob = 37,
			TrailerRequest = 38,
			AddAddress = 39,
			DeleteAddress = 40,
			VehicleUsage = 41,
			PreDefinedFunctionResult = 42,
			JobItemReceived = 43,

			// MCC to terminal
			SendLoginResponse = 100,
			ForceLogout = 101,
			SendList = 102,
			CreateJob = 103,
			CancelJob = 104,
			AddLegs = 105,
			DeleteLegs = 106,
			AddActions = 107,
			DeleteAction = 108,
			SendMessageToUnit = 109,
			TrailerRequestReply = 110,
			PredefinedFunction = 111,
			SendVersionNumbers = 112,
			UnitCreateLegReply = 113,
			UnitCreateJobActionReply = 114,
			UnitCreateLegActionReply = 115,
			ErrorMessage = 116,
			SendJobHistory = 117,
			SendDetailedJobHistory = 118,
			SendMultiList = 119
		}

		public enum DownloadSegmentTypes
		{
			// terminal to MCC
			RequestDownloadHeader = 200,
			RequestDownloadSegment = 201,
			RequestDownloadVerify = 202,

			// MCC to terminal
			SendDownloadHeader = 210,
			SendDownloadSegment = 211,
			SendDownloadVerify = 212
		}
	}
}
