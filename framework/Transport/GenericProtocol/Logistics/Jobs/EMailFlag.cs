using System;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// When the customer of a leg is e-mailed: a job alert names one flag, LegLocation.EmailFlags
	/// holds a set of them (Approaching is at LegLocation.EmailAtDistance).
	/// </summary>
	[Flags]
	public enum EMailFlag
	{
		None = 0,
		Approaching = 1,
		Arrived = 2,
		Departed = 4
	}
}
