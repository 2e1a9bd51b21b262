using System.Drawing;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// A job state shown in the status bar.
	/// </summary>
	public interface IJobState
	{
		Color Colour { get; }
	}
}
