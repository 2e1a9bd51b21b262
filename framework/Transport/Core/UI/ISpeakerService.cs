namespace MelbeMex.Transport.Core.UI
{
	/// <summary>
	/// The "Speaker" service: switches the loudspeaker amplifier on and off around sounds.
	/// </summary>
	public interface ISpeakerService
	{
		void SpeakerOn();

		void SpeakerOff();
	}
}
