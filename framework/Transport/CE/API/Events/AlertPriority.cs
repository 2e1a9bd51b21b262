namespace MelbeMex.Transport.CE.API.Events
{
	/// <summary>
	/// Priority of an alert. The values are consecutive and descend from High to Low, because
	/// ScreenController steps down with -- until it reaches Low.
	/// </summary>
	public enum AlertPriority
	{
		Low,
		Medium,
		High,
		/// <summary>The second priority from the top (Priority0 would be High); the same value as Medium.</summary>
		Priority1 = Medium
	}
}
