namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// Identifies one version of a list. Two ids are equal when id and version are.
	/// </summary>
	public class ListId
	{
		private int _id;
		private int _version;

		public ListId(int id, int version)
		{
			_id = id;
			_version = version;
		}

		public int Id
		{
			get { return _id; }
		}

		public int Version
		{
			get { return _version; }
		}

		public override bool Equals(object obj)
		{
			ListId other = obj as ListId;
			return other != null && other._id == _id && other._version == _version;
		}

		public override int GetHashCode()
		{
			return (_id * 397) ^ _version;
		}

		public override string ToString()
		{
			return _id + "v" + _version;
		}
	}
}
