using System.Collections.Generic;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol
{
	/// <summary>
	/// The outer layer of a generic-protocol packet: the device type, the unit it comes from or
	/// goes to, and its segments. On the wire:
	/// [type 1][standard device flag 1][unit id 4][segment count 1][segments (SegmentLayer)].
	/// </summary>
	public class DeviceLayer
	{
		private int _type;
		private bool _standardDeviceFlag;
		private int _unitId;
		private List<SegmentLayer> _segments = new List<SegmentLayer>();

		public DeviceLayer()
		{
		}

		public int Type { get { return _type; } set { _type = value; } }
		public bool StandardDeviceFlag { get { return _standardDeviceFlag; } set { _standardDeviceFlag = value; } }
		public int UnitId { get { return _unitId; } set { _unitId = value; } }
		public List<SegmentLayer> Segments { get { return _segments; } set { _segments = value; } }

		public byte[] GetBytes()
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			writer.WriteByte((byte)_type);
			writer.WriteByte(_standardDeviceFlag ? (byte)1 : (byte)0);
			writer.Write4ByteInteger(_unitId);
			writer.WriteByte((byte)_segments.Count);
			foreach (SegmentLayer segment in _segments)
			{
				writer.WriteByteArray(segment.GetBytes());
			}
			return writer.ToByteArray();
		}

		/// <summary>
		/// Reads the layer and its segments; bytes that do not hold a whole layer throw.
		/// </summary>
		public void Decode(byte[] payloadData)
		{
			ByteStreamReader reader = new ByteStreamReader(payloadData);
			_type = reader.ReadByte();
			_standardDeviceFlag = reader.ReadByte() != 0;
			_unitId = reader.Read4ByteInteger();
			int count = reader.ReadByte();
			_segments = new List<SegmentLayer>(count);
			for (int i = 0; i < count; i++)
			{
				_segments.Add(SegmentLayer.Read(reader));
			}
		}
	}
}
