using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// Terminal to MCC: the asset status of the unit: battery, storage, queue, the names of its
	/// builds and the version of every assembly and data set.
	/// </summary>
	public class Asset5080Segment : SegmentLayer
	{
		private int _battery;
		private int _mccQueue;
		private int _storageCardCapacity;
		private int _storageCardFreeSpace;
		private string _customerBuild;
		private string _mapDataName;
		private string _shellConfigName;
		private string _windowsBuild;
		private VersionInfo _apiDll;
		private VersionInfo _coreDll;
		private VersionInfo _coreUiDll;
		private VersionInfo _downloadUpdatesDll;
		private VersionInfo _guiDll;
		private VersionInfo _iapDll;
		private VersionInfo _jobsDll;
		private VersionInfo _mapData;
		private VersionInfo _mapDll;
		private VersionInfo _metroviewDll;
		private VersionInfo _paltfromCeDll;
		private VersionInfo _phoneDll;
		private VersionInfo _preTripDll;
		private VersionInfo _resourcesDll;
		private VersionInfo _routeDll;
		private VersionInfo _screenDll;
		private VersionInfo _shellConfig;
		private VersionInfo _shellExe;
		private VersionInfo _sysDll;
		private VersionInfo _webServiceDll;
		private VersionInfo _winCEShell;
		/// <summary>
		/// Only this version starts with an instance, because it has no setter and the sender fills
		/// it in place. The other versions stay null until set or decoded.
		/// </summary>
		private VersionInfo _windowsBuildVersion = new VersionInfo();
		private VersionInfo _windowsOS;

		/// <summary>
		/// Built empty for sending; the sender fills the properties before encoding.
		/// </summary>
		public Asset5080Segment()
			: base((int)Commands.LogisticsSegmentTypes.Asset5080)
		{
		}

		/// <summary>
		/// Reads the fields from the received segment at once.
		/// </summary>
		public Asset5080Segment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public int Battery
		{
			get { return _battery; }
			set { _battery = value; }
		}

		public int MccQueue
		{
			get { return _mccQueue; }
			set { _mccQueue = value; }
		}

		public int StorageCardCapacity
		{
			get { return _storageCardCapacity; }
			set { _storageCardCapacity = value; }
		}

		public int StorageCardFreeSpace
		{
			get { return _storageCardFreeSpace; }
			set { _storageCardFreeSpace = value; }
		}

		public string CustomerBuild
		{
			get { return _customerBuild; }
			set { _customerBuild = value; }
		}

		public string MapDataName
		{
			get { return _mapDataName; }
			set { _mapDataName = value; }
		}

		public string ShellConfigName
		{
			get { return _shellConfigName; }
			set { _shellConfigName = value; }
		}

		public string WindowsBuild
		{
			get { return _windowsBuild; }
			set { _windowsBuild = value; }
		}

		public VersionInfo ApiDll
		{
			get { return _apiDll; }
			set { _apiDll = value; }
		}

		public VersionInfo CoreDll
		{
			get { return _coreDll; }
			set { _coreDll = value; }
		}

		public VersionInfo CoreUiDll
		{
			get { return _coreUiDll; }
			set { _coreUiDll = value; }
		}

		public VersionInfo DownloadUpdatesDll
		{
			get { return _downloadUpdatesDll; }
			set { _downloadUpdatesDll = value; }
		}

		public VersionInfo GuiDll
		{
			get { return _guiDll; }
			set { _guiDll = value; }
		}

		public VersionInfo IapDll
		{
			get { return _iapDll; }
			set { _iapDll = value; }
		}

		public VersionInfo JobsDll
		{
			get { return _jobsDll; }
			set { _jobsDll = value; }
		}

		public VersionInfo MapData
		{
			get { return _mapData; }
			set { _mapData = value; }
		}

		public VersionInfo MapDll
		{
			get { return _mapDll; }
			set { _mapDll = value; }
		}

		public VersionInfo MetroviewDll
		{
			get { return _metroviewDll; }
			set { _metroviewDll = value; }
		}

		public VersionInfo PaltfromCeDll
		{
			get { return _paltfromCeDll; }
			set { _paltfromCeDll = value; }
		}

		public VersionInfo PhoneDll
		{
			get { return _phoneDll; }
			set { _phoneDll = value; }
		}

		public VersionInfo PreTripDll
		{
			get { return _preTripDll; }
			set { _preTripDll = value; }
		}

		public VersionInfo ResourcesDll
		{
			get { return _resourcesDll; }
			set { _resourcesDll = value; }
		}

		public VersionInfo RouteDll
		{
			get { return _routeDll; }
			set { _routeDll = value; }
		}

		public VersionInfo ScreenDll
		{
			get { return _screenDll; }
			set { _screenDll = value; }
		}

		public VersionInfo ShellConfig
		{
			get { return _shellConfig; }
			set { _shellConfig = value; }
		}

		public VersionInfo ShellExe
		{
			get { return _shellExe; }
			set { _shellExe = value; }
		}

		public VersionInfo SysDll
		{
			get { return _sysDll; }
			set { _sysDll = value; }
		}

		public VersionInfo WebServiceDll
		{
			get { return _webServiceDll; }
			set { _webServiceDll = value; }
		}

		public VersionInfo WinCEShell
		{
			get { return _winCEShell; }
			set { _winCEShell = value; }
		}

		/// <summary>
		/// Filled in place: the sender sets its Major and Minor.
		/// </summary>
		public VersionInfo WindowsBuildVersion
		{
			get { return _windowsBuildVersion; }
		}

		public VersionInfo WindowsOS
		{
			get { return _windowsOS; }
			set { _windowsOS = value; }
		}

		#endregion

		/// <summary>
		/// Wire order: four 4-byte integers (battery, MCC queue, storage capacity, free space; 16
		/// bytes), four strings, then 23 versions. Decode must read exactly this order, and adding,
		/// dropping or moving a field changes the layout the MCC reads.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_battery);
			writer.Write4ByteInteger(_mccQueue);
			writer.Write4ByteInteger(_storageCardCapacity);
			writer.Write4ByteInteger(_storageCardFreeSpace);
			WriteString(writer, _customerBuild);
			WriteString(writer, _mapDataName);
			WriteString(writer, _shellConfigName);
			WriteString(writer, _windowsBuild);
			// Versions go through the base's WriteVersion in this fixed list; a new entry needs
			// the same place in Decode.
			WriteVersion(writer, _apiDll);
			WriteVersion(writer, _coreDll);
			WriteVersion(writer, _coreUiDll);
			WriteVersion(writer, _downloadUpdatesDll);
			WriteVersion(writer, _guiDll);
			WriteVersion(writer, _iapDll);
			WriteVersion(writer, _jobsDll);
			WriteVersion(writer, _mapData);
			WriteVersion(writer, _mapDll);
			WriteVersion(writer, _metroviewDll);
			WriteVersion(writer, _paltfromCeDll);
			WriteVersion(writer, _phoneDll);
			WriteVersion(writer, _preTripDll);
			WriteVersion(writer, _resourcesDll);
			WriteVersion(writer, _routeDll);
			WriteVersion(writer, _screenDll);
			WriteVersion(writer, _shellConfig);
			WriteVersion(writer, _shellExe);
			WriteVersion(writer, _sysDll);
			WriteVersion(writer, _webServiceDll);
			WriteVersion(writer, _winCEShell);
			WriteVersion(writer, _windowsBuildVersion);
			WriteVersion(writer, _windowsOS);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			// Read back in the order Encode writes.
			_battery = reader.Read4ByteInteger();
			_mccQueue = reader.Read4ByteInteger();
			_storageCardCapacity = reader.Read4ByteInteger();
			_storageCardFreeSpace = reader.Read4ByteInteger();
			_customerBuild = ReadString(reader);
			_mapDataName = ReadString(reader);
			_shellConfigName = ReadString(reader);
			_windowsBuild = ReadString(reader);
			_apiDll = ReadVersion(reader);
			_coreDll = ReadVersion(reader);
			_coreUiDll = ReadVersion(reader);
			_downloadUpdatesDll = ReadVersion(reader);
			_guiDll = ReadVersion(reader);
			_iapDll = ReadVersion(reader);
			_jobsDll = ReadVersion(reader);
			_mapData = ReadVersion(reader);
			_mapDll = ReadVersion(reader);
			_metroviewDll = ReadVersion(reader);
			_paltfromCeDll = ReadVersion(reader);
			_phoneDll = ReadVersion(reader);
			_preTripDll = ReadVersion(reader);
			_resourcesDll = ReadVersion(reader);
			_routeDll = ReadVersion(reader);
			_screenDll = ReadVersion(reader);
			_shellConfig = ReadVersion(reader);
			_shellExe = ReadVersion(reader);
			_sysDll = ReadVersion(reader);
			_webServiceDll = ReadVersion(reader);
			_winCEShell = ReadVersion(reader);
			// Replaces the instance made at construction, so a reference to WindowsBuildVersion
			// taken before decoding no longer belongs to this segment.
			_windowsBuildVersion = ReadVersion(reader);
			_windowsOS = ReadVersion(reader);
		}
	}
}
