namespace MelbeMex.Transport.GenericProtocol
{
	/// <summary>
	/// A major.minor version as the protocol carries it.
	/// </summary>
	public class VersionInfo
	{
		private int _major;
		private int _minor;

		public VersionInfo()
		{
		}

		public VersionInfo(int major, int minor)
		{
			_major = major;
			_minor = minor;
		}

		public int Major
		{
			get { return _major; }
			set { _major = value; }
		}

		public int Minor
		{
			get { return _minor; }
			set { _minor = value; }
		}

		public override string ToString()
		{
			return _major + "." + _minor;
		}
	}
}
