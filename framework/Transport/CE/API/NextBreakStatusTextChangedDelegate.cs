namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// The fatigue next-break text changed.
	/// </summary>
	public delegate void NextBreakStatusTextChangedDelegate(string text, bool overDue, bool outOfCoverage);
}
