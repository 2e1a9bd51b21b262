using MelbeMex.Sys.Config;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Interface to a control that can be initialised from a config file section
	/// </summary>
	public interface IInitialiseControl : IConfigureFromSection
	{
		/// <summary>
		/// Called after the section has been configured, the control then
		/// can iniitalise itself
		/// </summary>
		void Initialise();

		/// <summary>
		/// Returns true if the <see cref="IInitialiseControl.Initialise"/>
		/// method has been called
		/// </summary>	
		bool IsInitialised{get; }
	}

	/// <summary>
	/// Supplies the configuration step that IInitialiseControl.Initialise follows.
	/// </summary>
	public interface IConfigureFromSection
	{
		/// <summary>
		/// A config section
		/// </summary>
		/// <param name="screenController">global screen controller</param>
		/// <param name="configureSection">the config section</param>
		void Configure(ScreenController screenController, IConfigSection configureSection);
	}

}
