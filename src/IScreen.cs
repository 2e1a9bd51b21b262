using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// A screen shown by ScreenController. Activate is always called before Deactivate or Shutdown,
	/// and the pair may be called repeatedly as the user moves between screens.
	/// </summary>
	public interface IScreen
	{
		/// <summary>
		/// Gets the main panel
		/// </summary>
		Panel MainPanel { get;}

		/// <summary>
		/// Gets the name of the screen
		/// </summary>
		string Name { get;}

		/// <summary>
		/// Requests the screen to be deactivated; this is the time that it
		/// becomes 'destroyed' in a sense - hides it's controls and becomes
		/// dormant.
		/// </summary>
		/// <remarks>
		/// The screen controller will never call <see cref="IScreen.Deactivate"/>
		/// without first calling <see cref="IScreen.Activate"/> at least once.
		/// Scrolling between screens will involve controlled destruction and
		/// subsequent recreation of screens.  Activation and de-activation are
		/// crucial to the memory footprint of the application.
		/// </remarks>
		void Deactivate();

		/// <summary>
		/// Requests the screen to be activated from a prior Deactivate state - also the first time
		/// the screen is shown - this is the cue to build and create its contents/show it's form etc.
		/// </summary>
		/// <remarks>
		/// A screen controller option may have been set to never Deactivate screens, thereby
		/// maintaining the memory footprint at a high level, removing the ability to control
		/// memory footprint dynamically.  However it is expected that the flag to never
		/// Deactivate will only be set in debug mode.  It is important that the screens behave
		/// like Activate/Deactivate have no effect in debug mode.
		/// </remarks>
		void Activate(string args);

		/// <summary>
		/// Requests the screen to shutdown 
		/// </summary>
		/// <remarks>
		/// The screen controller will never call <see cref="IScreen.Shutdown"/>
		/// without first calling <see cref="IScreen.Activate"/> at least once.
		/// The screen controller will call Shutdown in the context of shutting down the entire
		/// gui library.  It is important that the window control released all memory
		/// used.  Thesre was an issue with apps that relaunch the GUI that were
		/// running out of memory because COM controls were not being cleaned up
		/// (Clipboard class).
		/// </remarks>
		void Shutdown();
	}
}
