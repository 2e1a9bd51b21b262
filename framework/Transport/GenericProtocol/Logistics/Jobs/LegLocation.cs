namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Where a leg is: the site, its position and the radius of the site, and when to e-mail the customer
	/// (EmailFlags of EMailFlag, EmailAtDistance in metres).
	/// </summary>
	public class LegLocation
	{
		private string _name;
		private string _address;
		private string _phoneNumber;
		private float _latitude;
		private float _longitude;
		private int _radius;
		private byte _emailFlags;
		private int _emailAtDistance;

		public string Name { get { return _name; } set { _name = value; } }
		public string Address { get { return _address; } set { _address = value; } }
		public string PhoneNumber { get { return _phoneNumber; } set { _phoneNumber = value; } }
		public float Latitude { get { return _latitude; } set { _latitude = value; } }
		public float Longitude { get { return _longitude; } set { _longitude = value; } }
		public int Radius { get { return _radius; } set { _radius = value; } }
		public byte EmailFlags { get { return _emailFlags; } set { _emailFlags = value; } }
		public int EmailAtDistance { get { return _emailAtDistance; } set { _emailAtDistance = value; } }
	}
}
