namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// The kind of a POI category; its name picks the image "Category.&lt;name&gt;" of a POI alert.
	/// </summary>
	public enum CategoryTypes
	{
		General = 0,
		Fuel = 1,
		Rest = 2,
		Mass = 3,
		Depot = 4,
		Customer = 5
	}
}
