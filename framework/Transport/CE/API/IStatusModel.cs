namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Terminal status: vehicle data, versions, settings.
	/// </summary>
	public interface IStatusModel : IModel
	{
		event DistanceSettingChanged OnDistanceSettingChanged;
		event IgnitionStatusChanged OnIgnitionChanged;

		/// <summary>
		/// OnDistanceSettingChanged announces changes to this setting.
		/// </summary>
		DistanceSpeed DistanceSetting { get; }
		/// <summary>
		/// OnIgnitionChanged announces changes to the ignition state.
		/// </summary>
		TriStateStatus Ignition { get; }
		BuildInfo CustomerBuild { get; }
		BuildInfo MapDataBuild { get; }
		BuildInfo MapDllBuild { get; }
		bool IAPBuild { get; }
		bool IsScreenDisabled { get; }
		/// <summary>
		/// Settable, unlike the vehicle readings in this model.
		/// </summary>
		bool LockScreen { get; set; }
		double Battery { get; }
		int HardwareVersionMajor { get; }
		int HardwareVersionMinor { get; }
		int Odometer { get; }
		/// <summary>
		/// The shell configuration version and name are settable, unlike the build infos above.
		/// </summary>
		int ShellConfigVersionMajor { get; set; }
		int ShellConfigVersionMinor { get; set; }
		int TotalFuel { get; }
		string SerialNumber { get; }
		string ShellConfigName { get; set; }
	}
}
