namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// What a multi-list holds. The handler passes on DefaultedListVersions and ListModel acts on
	/// Poi for the same multi-list (the fleet's default POI lists), so Poi is an alias.
	/// </summary>
	public enum ListFleetDefaultsMultiTypes
	{
		DefaultedListVersions = 1,
		Poi = DefaultedListVersions
	}
}
