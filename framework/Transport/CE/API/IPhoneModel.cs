using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Phone / GPRS model.
	/// </summary>
	public interface IPhoneModel : IModel
	{
		/// <summary>
		/// Each event passes the phone model itself, so handlers read the new state from it.
		/// </summary>
		event IPhoneModelEvent OnGprsActiveChanged;
		event IPhoneModelEvent OnSignalStrengthChanged;
		event IPhoneModelEvent OnSimCardChanged;
		event IPhoneModelEvent OnSmsReadChanged;
		event IPhoneModelEvent OnVoiceMailReceived;

		/// <summary>
		/// The driver's own phone book, separate from FleetPhoneBookId below.
		/// </summary>
		ListId GetDriversPhoneBookId(int driverId);
		void StartEmergencyCall();

		ListId FleetPhoneBookId { get; }
		/// <summary>
		/// Settable, so that callers can mark the emergency call as used.
		/// </summary>
		bool EmergencyCallUsed { get; set; }
		bool GprsStatus { get; }
		bool HasSignal { get; }
		bool UnreadSmsMessages { get; }
		bool VoiceMailReceived { get; }
		int SimCardSlot { get; }
		string EmergencyButtonText { get; }
	}
}
