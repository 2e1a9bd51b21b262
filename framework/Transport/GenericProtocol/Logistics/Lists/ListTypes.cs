namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// The kinds of list the back office sends. The two protocol handlers and ListModel spell
	/// several kinds differently; each second name is an alias of the same value.
	/// </summary>
	public enum ListTypes
	{
		Divisions = 1,
		DelayReasons = 2,
		Delays = DelayReasons,
		RejectReasons = 3,
		Rejects = RejectReasons,
		PalletTypes = 4,
		Pallet = PalletTypes,
		Trailers = 5,
		Trailer = Trailers,
		VehicleUsages = 6,
		VehicleUsage = VehicleUsages,
		FleetPhoneBook = 7,
		DriverPhoneBook = 8,
		FleetAddressBook = 9,
		FleetAddresses = FleetAddressBook,
		DriverAddressBook = 10,
		DriverAddresses = DriverAddressBook,
		FleetEmailAddressList = 11,
		DriverEmailAddressList = 12,
		PermanentFleetEmailAddresses = 13,
		PermanentDriverEmailAddresses = 14,
		PredefinedMessages = 15,
		FuelStations = 16,
		QuestionList = 17,
		Question = QuestionList,
		JobTemplates = 18,
		JobTemplate = JobTemplates,
		MassSchemeList = 19,
		PartLib = 20,
		TransferStation = 21,
		Poi = 22,
		PoiCategory = 23
	}
}
