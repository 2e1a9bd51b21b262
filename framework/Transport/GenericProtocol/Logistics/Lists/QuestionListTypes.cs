namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// What a question list is asked for.
	/// </summary>
	public enum QuestionListTypes
	{
		Generic = 0,
		PreTrip = 1,
		PostTrip = 2,
		Pickup = 3,
		Delivery = 4
	}
}
