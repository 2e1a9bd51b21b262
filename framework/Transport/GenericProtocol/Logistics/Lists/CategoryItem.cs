using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A POI category: how arriving at one of its POIs alerts the driver and which follow-up
	/// screen (mass declaration, phone call, fuel) it offers.
	/// </summary>
	public class CategoryItem : IListItem
	{
		private int _itemId;
		private int _uniqueKey;
		private string _name;
		private CategoryTypes _categoryType;
		private bool _alert;
		private bool _alertAutoDismiss;
		private int _alertDuration;
		private string _alertTextToSpeech;
		private bool _massDeclaration;
		private bool _phoneCall;
		private bool _fuelStation;

		public CategoryItem()
		{
		}

		#region Properties

		public int ItemId
		{
			get { return _itemId; }
			set { _itemId = value; }
		}

		/// <summary>
		/// UniqueKey is a separate 4-byte value, written right after ItemId.
		/// </summary>
		public int UniqueKey
		{
			get { return _uniqueKey; }
			set { _uniqueKey = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public CategoryTypes CategoryType
		{
			get { return _categoryType; }
			set { _categoryType = value; }
		}

		public bool Alert
		{
			get { return _alert; }
			set { _alert = value; }
		}

		public bool AlertAutoDismiss
		{
			get { return _alertAutoDismiss; }
			set { _alertAutoDismiss = value; }
		}

		/// <summary>
		/// Seconds the alert stays up; 0 or less for no limit.
		/// </summary>
		public int AlertDuration
		{
			get { return _alertDuration; }
			set { _alertDuration = value; }
		}

		public string AlertTextToSpeech
		{
			get { return _alertTextToSpeech; }
			set { _alertTextToSpeech = value; }
		}

		public bool MassDeclaration
		{
			get { return _massDeclaration; }
			set { _massDeclaration = value; }
		}

		public bool PhoneCall
		{
			get { return _phoneCall; }
			set { _phoneCall = value; }
		}

		public bool FuelStation
		{
			get { return _fuelStation; }
			set { _fuelStation = value; }
		}

		#endregion

		#region Encoding

		/// <summary>
		/// The field order here is the wire layout, and Decode must match it. A change to one side
		/// shifts every field after it.
		/// </summary>
		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_itemId);
			writer.Write4ByteInteger(_uniqueKey);
			List.WriteString(writer, _name);
			// The category type is cut to one byte, so CategoryTypes values must fit in 0 to 255.
			// Decode casts it back without a range check.
			writer.WriteByte((byte)_categoryType);
			List.WriteBool(writer, _alert);
			List.WriteBool(writer, _alertAutoDismiss);
			// Written as a 4-byte integer, between the two alert flags and the text-to-speech
			// string.
			writer.Write4ByteInteger(_alertDuration);
			List.WriteString(writer, _alertTextToSpeech);
			List.WriteBool(writer, _massDeclaration);
			List.WriteBool(writer, _phoneCall);
			List.WriteBool(writer, _fuelStation);
		}

		public void Decode(ByteStreamReader reader)
		{
			_itemId = reader.Read4ByteInteger();
			_uniqueKey = reader.Read4ByteInteger();
			_name = List.ReadString(reader);
			_categoryType = (CategoryTypes)reader.ReadByte();
			_alert = List.ReadBool(reader);
			_alertAutoDismiss = List.ReadBool(reader);
			_alertDuration = reader.Read4ByteInteger();
			_alertTextToSpeech = List.ReadString(reader);
			_massDeclaration = List.ReadBool(reader);
			_phoneCall = List.ReadBool(reader);
			_fuelStation = List.ReadBool(reader);
		}

		#endregion
	}
}
