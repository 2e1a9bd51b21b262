namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Windows virtual key codes that on-screen keypads send to edit boxes.
	/// </summary>
	public enum VirtualKeys
	{
		Back = 8
	}
}
