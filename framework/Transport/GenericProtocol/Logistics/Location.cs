using System;

using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// A circular place: a centre point and a radius in metres. Lists that carry it write it with
	/// Encode and read it with Decode.
	/// </summary>
	public class Location
	{
		private LatLong _centrePoint;
		private int _radius;

		public Location(LatLong centrePoint, int radius)
		{
			_centrePoint = centrePoint;
			_radius = radius;
		}

		public LatLong CentrePoint
		{
			get { return _centrePoint; }
		}

		/// <summary>
		/// Radius in metres.
		/// </summary>
		public int Radius
		{
			get { return _radius; }
		}

		/// <summary>
		/// Writes latitude and longitude (each a double as its 8 bits, high 4 bytes first, as
		/// SegmentLayer writes doubles) and the 4-byte radius.
		/// </summary>
		public void Encode(ByteStreamWriter writer)
		{
			WriteDouble(writer, _centrePoint.Latitude);
			WriteDouble(writer, _centrePoint.Longitude);
			writer.Write4ByteInteger(_radius);
		}

		public static Location Decode(ByteStreamReader reader)
		{
			double latitude = ReadDouble(reader);
			double longitude = ReadDouble(reader);
			return new Location(new LatLong(latitude, longitude), reader.Read4ByteInteger());
		}

		private static void WriteDouble(ByteStreamWriter writer, double value)
		{
			long bits = BitConverter.DoubleToInt64Bits(value);
			writer.Write4ByteInteger((int)(bits >> 32));
			writer.Write4ByteUnsignedInteger((uint)bits);
		}

		private static double ReadDouble(ByteStreamReader reader)
		{
			long high = reader.Read4ByteInteger();
			return BitConverter.Int64BitsToDouble((high << 32) | reader.Read4ByteUInteger());
		}
	}
}
