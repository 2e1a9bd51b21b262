namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Name and version of a build (customer build, map data, map dll).
	/// </summary>
	public class BuildInfo
	{
		private string _buildName;
		private int _buildMajor;
		private int _buildMinor;

		public BuildInfo(string buildName, int buildMajor, int buildMinor)
		{
			_buildName = buildName;
			_buildMajor = buildMajor;
			_buildMinor = buildMinor;
		}

		public string BuildName
		{
			get { return _buildName; }
		}

		public int BuildMajor
		{
			get { return _buildMajor; }
		}

		public int BuildMinor
		{
			get { return _buildMinor; }
		}
	}
}
