using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// Terminal to MCC: a driver login with the PIN, the unit's hardware and versions, the
	/// odometer and fuel, and the id and version of every list the terminal holds, so the MCC
	/// can send the lists that changed.
	/// </summary>
	public class LoginSegment : SegmentLayer
	{
		private int _driverId;
		/// <summary>
		/// The PIN is an integer, so leading zeros are not kept: 0123 and 123 are the same PIN.
		/// </summary>
		private int _pin;
		private bool _terminalLogin;
		private string _serial;
		private int _hardwareType;
		private VersionInfo _hardwareVersion;
		private VersionInfo _winCEShell;
		private VersionInfo _shellConfigVersion;
		private int _odometer;
		private int _totalFuel;
		private int _palletsCount;
		private ListId _delayReasons;
		private ListId _deliveryQuestions;
		private ListId _divisionsList;
		private ListId _driverAddressBook;
		private ListId _driverEmailAddressBook;
		private ListId _driverPhoneBook;
		private ListId _fleetAddressBook;
		private ListId _fleetEmailAddressBook;
		private ListId _fleetPhoneBook;
		private ListId _fuelStations;
		private ListId _jobTemplates;
		private ListId _massSchemes;
		private ListId _pallets;
		private ListId _pickupQuestions;
		private ListId _postTripQuestions;
		private ListId _preTripQuestions;
		private ListId _predefinedMessages;
		private ListId _rejectReasons;
		private ListId _trailers;
		private ListId _vehicleUsages;

		public LoginSegment()
			: base((int)Commands.LogisticsSegmentTypes.Login)
		{
		}

		public LoginSegment(SegmentLayer segment)
			: base(segment)
		{
			// Decoding runs in the constructor, so the segment's data must hold the whole layout.
			DecodeData();
		}

		#region Properties

		public int DriverId
		{
			get { return _driverId; }
			set { _driverId = value; }
		}

		public int Pin
		{
			get { return _pin; }
			set { _pin = value; }
		}

		public bool TerminalLogin
		{
			get { return _terminalLogin; }
			set { _terminalLogin = value; }
		}

		public string Serial
		{
			get { return _serial; }
			set { _serial = value; }
		}

		public int HardwareType
		{
			get { return _hardwareType; }
			set { _hardwareType = value; }
		}

		public VersionInfo HardwareVersion
		{
			get { return _hardwareVersion; }
			set { _hardwareVersion = value; }
		}

		public VersionInfo WinCEShell
		{
			get { return _winCEShell; }
			set { _winCEShell = value; }
		}

		public VersionInfo ShellConfigVersion
		{
			get { return _shellConfigVersion; }
			set { _shellConfigVersion = value; }
		}

		public int Odometer
		{
			get { return _odometer; }
			set { _odometer = value; }
		}

		public int TotalFuel
		{
			get { return _totalFuel; }
			set { _totalFuel = value; }
		}

		public int PalletsCount
		{
			get { return _palletsCount; }
			set { _palletsCount = value; }
		}

		public ListId DelayReasons
		{
			get { return _delayReasons; }
			set { _delayReasons = value; }
		}

		public ListId DeliveryQuestions
		{
			get { return _deliveryQuestions; }
			set { _deliveryQuestions = value; }
		}

		public ListId DivisionsList
		{
			get { return _divisionsList; }
			set { _divisionsList = value; }
		}

		public ListId DriverAddressBook
		{
			get { return _driverAddressBook; }
			set { _driverAddressBook = value; }
		}

		public ListId DriverEmailAddressBook
		{
			get { return _driverEmailAddressBook; }
			set { _driverEmailAddressBook = value; }
		}

		public ListId DriverPhoneBook
		{
			get { return _driverPhoneBook; }
			set { _driverPhoneBook = value; }
		}

		public ListId FleetAddressBook
		{
			get { return _fleetAddressBook; }
			set { _fleetAddressBook = value; }
		}

		public ListId FleetEmailAddressBook
		{
			get { return _fleetEmailAddressBook; }
			set { _fleetEmailAddressBook = value; }
		}

		public ListId FleetPhoneBook
		{
			get { return _fleetPhoneBook; }
			set { _fleetPhoneBook = value; }
		}

		public ListId FuelStations
		{
			get { return _fuelStations; }
			set { _fuelStations = value; }
		}

		public ListId JobTemplates
		{
			get { return _jobTemplates; }
			set { _jobTemplates = value; }
		}

		public ListId MassSchemes
		{
			get { return _massSchemes; }
			set { _massSchemes = value; }
		}

		public ListId Pallets
		{
			get { return _pallets; }
			set { _pallets = value; }
		}

		public ListId PickupQuestions
		{
			get { return _pickupQuestions; }
			set { _pickupQuestions = value; }
		}

		public ListId PostTripQuestions
		{
			get { return _postTripQuestions; }
			set { _postTripQuestions = value; }
		}

		public ListId PreTripQuestions
		{
			get { return _preTripQuestions; }
			set { _preTripQuestions = value; }
		}

		public ListId PredefinedMessages
		{
			get { return _predefinedMessages; }
			set { _predefinedMessages = value; }
		}

		public ListId RejectReasons
		{
			get { return _rejectReasons; }
			set { _rejectReasons = value; }
		}

		public ListId Trailers
		{
			get { return _trailers; }
			set { _trailers = value; }
		}

		public ListId VehicleUsages
		{
			get { return _vehicleUsages; }
			set { _vehicleUsages = value; }
		}

		#endregion

		/// <summary>
		/// Encode and Decode must keep the same field order: driver id, PIN, login flag, serial,
		/// hardware type, three versions, three counters, then twenty list ids. A new list id goes
		/// into both methods at the same place, or every later value is read shifted.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_driverId);
			writer.Write4ByteInteger(_pin);
			WriteBool(writer, _terminalLogin);
			WriteString(writer, _serial);
			writer.Write4ByteInteger(_hardwareType);
			WriteVersion(writer, _hardwareVersion);
			WriteVersion(writer, _winCEShell);
			WriteVersion(writer, _shellConfigVersion);
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
			writer.Write4ByteInteger(_palletsCount);
			// This order is fixed by the layout, not by meaning, and must match Decode entry for
			// entry.
			WriteListId(writer, _delayReasons);
			WriteListId(writer, _deliveryQuestions);
			WriteListId(writer, _divisionsList);
			WriteListId(writer, _driverAddressBook);
			WriteListId(writer, _driverEmailAddressBook);
			WriteListId(writer, _driverPhoneBook);
			WriteListId(writer, _fleetAddressBook);
			WriteListId(writer, _fleetEmailAddressBook);
			WriteListId(writer, _fleetPhoneBook);
			WriteListId(writer, _fuelStations);
			WriteListId(writer, _jobTemplates);
			WriteListId(writer, _massSchemes);
			WriteListId(writer, _pallets);
			WriteListId(writer, _pickupQuestions);
			WriteListId(writer, _postTripQuestions);
			WriteListId(writer, _preTripQuestions);
			WriteListId(writer, _predefinedMessages);
			WriteListId(writer, _rejectReasons);
			WriteListId(writer, _trailers);
			WriteListId(writer, _vehicleUsages);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			// Read in exactly the order Encode writes; one field out of place shifts every later
			// value.
			_driverId = reader.Read4ByteInteger();
			_pin = reader.Read4ByteInteger();
			_terminalLogin = ReadBool(reader);
			_serial = ReadString(reader);
			_hardwareType = reader.Read4ByteInteger();
			_hardwareVersion = ReadVersion(reader);
			_winCEShell = ReadVersion(reader);
			_shellConfigVersion = ReadVersion(reader);
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
			_palletsCount = reader.Read4ByteInteger();
			// All twenty ids are always read, in this order; none is optional in the layout.
			_delayReasons = ReadListId(reader);
			_deliveryQuestions = ReadListId(reader);
			_divisionsList = ReadListId(reader);
			_driverAddressBook = ReadListId(reader);
			_driverEmailAddressBook = ReadListId(reader);
			_driverPhoneBook = ReadListId(reader);
			_fleetAddressBook = ReadListId(reader);
			_fleetEmailAddressBook = ReadListId(reader);
			_fleetPhoneBook = ReadListId(reader);
			_fuelStations = ReadListId(reader);
			_jobTemplates = ReadListId(reader);
			_massSchemes = ReadListId(reader);
			_pallets = ReadListId(reader);
			_pickupQuestions = ReadListId(reader);
			_postTripQuestions = ReadListId(reader);
			_preTripQuestions = ReadListId(reader);
			_predefinedMessages = ReadListId(reader);
			_rejectReasons = ReadListId(reader);
			_trailers = ReadListId(reader);
			_vehicleUsages = ReadListId(reader);
		}
	}
}
