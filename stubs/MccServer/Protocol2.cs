// Stand-in for the MCC back-office server: protocol 2, the byte protocol of LogisticsDataHandlerProtocol2.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using MelbeMex.Sys.IO;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// Reads the terminal's protocol-2 frames ([ver][len16][cmd][fleet8][vehicle32][driver32][0x12]
	/// [lat32][lon32][d m y h m s][knots8][heading16][timeDiff16] payload [0x07][0x03]; download
	/// requests have no header), prints one line per frame, answers logins from the drivers file
	/// and sends what the tester's commands push (Protocol2Commands.cs). It speaks the version of
	/// the terminal's last frame (3 until one arrives) and addresses the terminal by the vehicle id
	/// of its header. Each frame to the terminal, [ver][len16][pktNo][total][data][0x07][0x03], goes
	/// as one transport message.
	/// </summary>
	public partial class Protocol2
	{
		private const byte STRING_END = 0x12;

		private readonly MccLink _link;
		private readonly DriversFile _drivers;
		private readonly ListFiles _lists;
		private byte _version = 3;
		private int _mobileId;
		private int _allocation;

		public Protocol2(MccLink link, DriversFile drivers, ListFiles lists)
		{
			_link = link;
			_drivers = drivers;
			_lists = lists;
		}

		#region Received

		/// <summary>
		/// Handles one frame from the terminal (already acked).
		/// </summary>
		public void MessageReceived(byte[] message)
		{
			ByteStreamReader frame = new ByteStreamReader(message);
			byte version = frame.ReadByte();
			int length = frame.Read2ByteInteger();
			byte[] data = frame.ReadBytes(length);
			if (frame.Remaining != 2 || frame.ReadByte() != 0x07 || frame.ReadByte() != 0x03)
			{
				Console.WriteLine("FRAME ERROR v{0} length {1}: no 07 03 at the end", version, length);
				return;
			}
			_version = version;

			ByteStreamReader reader = new ByteStreamReader(data);
			char cmd = (char)reader.ReadByte();
			if (cmd == 'd' || cmd == 'c')
			{
				DownloadRequest(cmd, reader);
				return;
			}
			PrintHeader(cmd, reader);
			switch (cmd)
			{
				case 'I': Login(reader); break;
				case 'O': Console.WriteLine("LOGOUT odometer {0} fuel {1}", reader.Read4ByteInteger(), reader.Read4ByteInteger()); break;
				case 'R': Console.WriteLine("KEEPALIVE {0}", (char)reader.ReadByte()); break;
				case 'P': TripAnswers(reader); break;
				case 'K': PhoneCall(reader); break;
				case 'E': Fuel(reader); break;
				case 'M': Message(reader); break;
				case 'A': Arrive(reader); break;
				case 'F': Console.WriteLine("BREAK Lunch start {0} odometer {1} fuel {2}", reader.ReadByte() == 'S', reader.Read4ByteInteger(), reader.Read4ByteInteger()); break;
				case 'S': JobStatus(reader); break;
				case 'V': Console.WriteLine("TRAILER QUERY {0} esn {1}", (char)reader.ReadByte() == 'Q' ? reader.Read4ByteInteger() : -1, BitConverter.ToString(reader.ReadBytes(reader.Remaining))); break;
				case 'B': Address(reader); break;
				case 'U': VehicleUsage(reader); break;
				case 'Z': Asset(reader); break;
				case 'Q': PredefinedResult(reader); break;
				case 'G': Console.WriteLine("JOB RECEIVED allocation {0}", reader.Read4ByteInteger()); break;
				default: Console.WriteLine("UNKNOWN cmd {0} ({1} bytes)", cmd, data.Length); break;
			}
		}

		private void PrintHeader(char cmd, ByteStreamReader reader)
		{
			int fleet = reader.ReadByte();
			int vehicle = reader.Read4ByteInteger();
			int driver = reader.Read4ByteInteger();
			reader.ReadByte(); // 0x12
			double latitude = LatLon(reader.Read4ByteUInteger());
			double longitude = LatLon(reader.Read4ByteUInteger());
			byte[] time = reader.ReadBytes(6);
			int knots = reader.ReadByte();
			int heading = reader.Read2ByteInteger();
			int timeDiff = (short)reader.Read2ByteInteger();
			_mobileId = vehicle;
			Console.WriteLine("HEADER v{0} cmd {1} fleet {2} vehicle {3} driver {4} gps {5:00}-{6:00}-{7:00} {8:00}:{9:00}:{10:00} lat {11} long {12} speed {13} heading {14} timer {15}",
				_version, cmd, fleet, vehicle, driver, time[2], time[1], time[0], time[3], time[4], time[5],
				Text(latitude), Text(longitude), knots, heading, timeDiff);
		}

		/// <summary>
		/// Answers a login: 'C' (logged in) for a known driver with the right PIN, else 'U' (invalid
		/// driver id) or 'P' (invalid PIN).
		/// </summary>
		private void Login(ByteStreamReader reader)
		{
			int driverId = reader.Read4ByteInteger();
			int pin = reader.Read2ByteInteger();
			int unit = reader.Read4ByteInteger();
			string build = reader.ReadByte() + "." + reader.ReadByte();
			int hardwareType = reader.Read4ByteInteger();
			string hardware = reader.ReadByte() + "." + reader.ReadByte();
			int odometer = reader.Read4ByteInteger();
			int fuel = reader.Read4ByteInteger();
			reader.Read2ByteInteger();
			// The phone books' versions, zeros when the terminal has no phone model; a frame without them is read too.
			int listValues = _version == 3 ? 28 : 23;
			string phone = reader.Remaining >= (listValues + 2) * 4 ? " phonebooks " + reader.Read4ByteInteger() + "," + reader.Read4ByteInteger() : "";
			StringBuilder lists = new StringBuilder();
			while (reader.Remaining >= 4)
			{
				lists.Append(' ').Append(reader.Read4ByteInteger());
			}
			Console.WriteLine("LOGIN driver {0} pin {1} unit {2} build {3} hardware {4} v{5} odometer {6} fuel {7}{8} lists{9}",
				driverId, pin, unit, build, hardwareType, hardware, odometer, fuel, phone, lists);

			int expected;
			string name;
			ByteStreamWriter writer = Start('L');
			if (!_drivers.Find(driverId, out expected, out name))
			{
				writer.WriteChar('U');
			}
			else if (expected != pin)
			{
				writer.WriteChar('P');
			}
			else
			{
				writer.WriteChar('C');
				writer.WriteByte(0x01); // free dial
				writer.WriteByte(0); writer.WriteByte(0); writer.WriteByte(0); // fleet configuration version: none
				writer.WriteByte(0); writer.WriteByte(0); writer.WriteByte(0); // terminal software version: none
				writer.WriteByte(0x01); // free text
				writer.Write2ByteInteger(4321); // magic number
				writer.Write4ByteInteger(driverId);
				int space = name.IndexOf(' ');
				WriteString(writer, space < 0 ? name : name.Substring(0, space));
				WriteString(writer, space < 0 ? "" : name.Substring(space + 1));
				WriteString(writer, "mail.example.com:25@driver" + driverId + "@example.com");
				WriteString(writer, "0400123456");
			}
			string response = Encoding.ASCII.GetString(writer.ToByteArray(), 5, 1);
			Console.WriteLine("-> LOGIN RESPONSE {0} driver {1} {2}", response == "C" ? "LoggedIn" : response == "P" ? "InvalidPin" : "InvalidDriverId", driverId, response == "C" ? name : "");
			Send(writer);
		}

		private void TripAnswers(ByteStreamReader reader)
		{
			bool preTrip = reader.ReadByte() == 0x00;
			Console.WriteLine("TRIP ANSWERS pre {0} {1} signature {2} bytes", preTrip, Answers(reader), Signature(reader));
		}

		private void PhoneCall(ByteStreamReader reader)
		{
			char type = (char)reader.ReadByte();
			Console.WriteLine("PHONE CALL {0} time {1} number {2} sim {3}", type, reader.Read2ByteInteger(), ReadString(reader), ReadString(reader));
		}

		private void Fuel(ByteStreamReader reader)
		{
			int list = reader.Read4ByteInteger();
			int version = reader.Read4ByteInteger();
			int station = reader.Read4ByteInteger();
			double price = reader.Read4ByteInteger() / (_version == 3 ? 1000.0 : 100.0);
			double litres = reader.Read4ByteInteger() / 100.0;
			double cost = reader.Read4ByteInteger() / 100.0;
			Console.WriteLine("FUEL list {0}v{1} station {2} price {3} litres {4} cost {5} odometer {6} fuel {7}",
				list, version, station, Text(price), Text(litres), Text(cost), reader.Read4ByteInteger(), reader.Read4ByteInteger());
		}

		private void Message(ByteStreamReader reader)
		{
			char kind = (char)reader.ReadByte();
			switch (kind)
			{
				case 'R': Console.WriteLine("MESSAGE READ {0}", reader.Read4ByteInteger()); break;
				case 'A': Console.WriteLine("MESSAGE REPLY {0} \"{1}\"", reader.Read4ByteInteger(), ReadString(reader)); break;
				case 'P': Console.WriteLine("MESSAGE PREDEFINED list {0}v{1} id {2}", reader.Read4ByteInteger(), reader.Read4ByteInteger(), reader.Read4ByteInteger()); break;
				case 'F': Console.WriteLine("MESSAGE FROM DRIVER \"{0}\"", ReadString(reader)); break;
				case 'E': Console.WriteLine("EMAIL to {0} \"{1}\"", ReadString(reader), ReadString(reader)); break;
				case 'J': Console.WriteLine("JOB ALERT flag {0} dispatch {1} leg {2}", reader.ReadByte(), reader.Read4ByteInteger(), reader.ReadByte()); break;
				case 'C': Console.WriteLine("MESSAGE RECEIVED {0}", reader.Read4ByteInteger()); break;
				default: Console.WriteLine("MESSAGE {0}?", kind); break;
			}
		}

		private void Arrive(ByteStreamReader reader)
		{
			char kind = (char)reader.ReadByte();
			int dispatch = reader.Read4ByteInteger();
			reader.Read4ByteInteger();
			Console.WriteLine("ARRIVE {0} dispatch {1} leg {2} odometer {3} fuel {4}", kind, dispatch, reader.ReadByte(), reader.Read4ByteInteger(), reader.Read4ByteInteger());
		}

		private void Address(ByteStreamReader reader)
		{
			char kind = (char)reader.ReadByte();
			int id = reader.Read4ByteInteger();
			if (kind == 'D')
			{
				Console.WriteLine("ADDRESS DELETE {0}", id);
				return;
			}
			Console.WriteLine("ADDRESS {0} {1} \"{2}\" \"{3}\" note \"{4}\" at {5} {6}", kind == 'N' ? "ADD" : "UPDATE", id, ReadString(reader), ReadString(reader), ReadString(reader),
				Text(LatLon(reader.Read4ByteUInteger())), Text(LatLon(reader.Read4ByteUInteger())));
		}

		private void VehicleUsage(ByteStreamReader reader)
		{
			string list = _version == 3 ? reader.Read4ByteInteger() + "v" : "v";
			list += reader.Read4ByteInteger();
			int id = reader.Read4ByteInteger();
			Console.WriteLine("VEHICLE USAGE list {0} id {1} start {2} odometer {3} fuel {4}", list, id, reader.ReadByte() == 'S', reader.Read4ByteInteger(), reader.Read4ByteInteger());
		}

		private void Asset(ByteStreamReader reader)
		{
			int battery = reader.Read2ByteInteger();
			int queue = reader.Read2ByteInteger();
			int capacity = reader.Read4ByteInteger();
			int free = reader.Read4ByteInteger();
			Console.WriteLine("ASSET battery {0} queue {1} storage {2} MB free {3} MB customer {4} map data {5} config {6} windows {7} map dll {8}.{9} os {10}.{11}",
				battery, queue, capacity, free, AssetVersion(reader), AssetVersion(reader), AssetVersion(reader), AssetVersion(reader),
				reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
			StringBuilder versions = new StringBuilder("ASSET VERSIONS");
			int count = reader.ReadByte();
			for (int i = 0; i < count; i++)
			{
				versions.Append(' ').Append(AssetVersion(reader));
			}
			Console.WriteLine(versions);
		}

		private static string AssetVersion(ByteStreamReader reader)
		{
			return string.Format("\"{0}\" {1}.{2}", ReadString(reader), reader.ReadByte(), reader.ReadByte());
		}

		private void PredefinedResult(ByteStreamReader reader)
		{
			int function = reader.ReadByte();
			bool complete = reader.ReadByte() == 0x01;
			PredefinedFunctions.ResultReceived((MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction.PredefinedFunction)function, complete, reader.ReadBytes(reader.Read2ByteInteger()));
		}

		private void DownloadRequest(char target, ByteStreamReader reader)
		{
			string name = target == 'd' ? "WinCE" : "NEC";
			char kind = (char)reader.ReadByte();
			switch (kind)
			{
				case 'd': Console.WriteLine("DOWNLOAD HEADER REQUEST {0}", name); break;
				case 'r': Console.WriteLine("DOWNLOAD SEGMENT REQUEST {0} segment {1}", name, reader.Read2ByteInteger()); break;
				case 'v': Console.WriteLine("DOWNLOAD VERIFY REQUEST {0}", name); break;
				default: Console.WriteLine("DOWNLOAD {0} {1}?", name, kind); break;
			}
		}

		#endregion

		#region Leg completion

		private void JobStatus(ByteStreamReader reader)
		{
			char kind = (char)reader.ReadByte();
			int dispatch = reader.Read4ByteInteger();
			reader.Read4ByteInteger();
			if (kind == 'R')
			{
				Console.WriteLine("JOB READ dispatch {0}", dispatch);
				return;
			}
			reader.Read4ByteInteger();
			if (kind == 'P')
			{
				PickupDone(dispatch, reader);
			}
			else
			{
				DeliveryDone(dispatch, reader);
			}
		}

		private void PickupDone(int dispatch, ByteStreamReader reader)
		{
			StringBuilder text = new StringBuilder("PICKUP DONE dispatch " + dispatch);
			if (_version == 2)
			{
				text.AppendFormat(" division {0} delay {1} odometer {2} fuel {3}", reader.Read4ByteInteger(), reader.Read4ByteInteger(), reader.Read4ByteInteger(), reader.Read4ByteInteger());
				text.AppendFormat(" documents {0} pallets{1} {2}", reader.ReadByte() == 0x01, Pallets(reader, 0x0a), Answers(reader));
			}
			else
			{
				reader.ReadByte();
				text.Append(Delay(reader)).Append(Odometer(reader));
				text.AppendFormat(" documents {0}", reader.ReadByte() == 0x01);
				if (reader.ReadByte() == 0x01)
				{
					text.AppendFormat(" pallet list {0}v{1} pallets{2}", reader.Read4ByteInteger(), reader.Read4ByteInteger(), Pallets(reader, 0x0a));
				}
				text.Append(reader.ReadByte() == 0x01 ? " " + Answers(reader) : " no answers");
			}
			text.AppendFormat(" signature {0} bytes", Signature(reader));
			Console.WriteLine(text);
		}

		private void DeliveryDone(int dispatch, ByteStreamReader reader)
		{
			StringBuilder text = new StringBuilder("DELIVERY DONE dispatch " + dispatch);
			text.AppendFormat(" leg {0} return rejected {1}", reader.ReadByte(), reader.ReadByte() == 0x01);
			if (_version == 2)
			{
				text.AppendFormat(" delay {0} reject {1} odometer {2} fuel {3}", reader.Read4ByteInteger(), reader.Read4ByteInteger(), reader.Read4ByteInteger(), reader.Read4ByteInteger());
				text.AppendFormat(" pod \"{0}\" pallets{1} rejected{2}", ReadString(reader), Pallets(reader, 0x0a), Pallets(reader, 0x0e));
				text.AppendFormat(" exchange order \"{0}\" exchanged{1}", ReadString(reader), Pallets(reader, 0x0c));
				reader.ReadByte();
				text.AppendFormat(" returned{0} {1}", Pallets(reader, 0x0c), Answers(reader));
			}
			else
			{
				text.Append(Delay(reader));
				if (reader.ReadByte() == 0x01)
				{
					text.AppendFormat(" reject list {0}v{1} reason {2}", reader.Read4ByteInteger(), reader.Read4ByteInteger(), reader.Read4ByteInteger());
				}
				text.Append(Odometer(reader));
				if (reader.ReadByte() == 0x01)
				{
					text.AppendFormat(" pod \"{0}\"", ReadString(reader));
				}
				if (reader.ReadByte() == 0x01)
				{
					text.AppendFormat(" pallet list {0}v{1} pallets{2} rejected{3}", reader.Read4ByteInteger(), reader.Read4ByteInteger(), Pallets(reader, 0x0a), Pallets(reader, 0x0e));
					if (reader.ReadByte() == 0x01)
					{
						text.AppendFormat(" exchange order \"{0}\" exchanged{1}", ReadString(reader), Pallets(reader, 0x0c));
					}
					if (reader.ReadByte() == 0x01)
					{
						text.AppendFormat(" returned{0}", Pallets(reader, 0x0c));
					}
				}
				text.Append(reader.ReadByte() == 0x01 ? " " + Answers(reader) : " no answers");
			}
			text.AppendFormat(" signature {0} bytes", Signature(reader));
			Console.WriteLine(text);
		}

		private static string Delay(ByteStreamReader reader)
		{
			if (reader.ReadByte() != 0x01)
			{
				return " no delay";
			}
			return string.Format(" delay list {0}v{1} reason {2}", reader.Read4ByteInteger(), reader.Read4ByteInteger(), reader.Read4ByteInteger());
		}

		private static string Odometer(ByteStreamReader reader)
		{
			if (reader.ReadByte() != 0x01)
			{
				return " no odometer";
			}
			return string.Format(" odometer {0} fuel {1}", reader.Read4ByteInteger(), reader.Read4ByteInteger());
		}

		/// <summary>
		/// Pallets, each marker type32 count8, up to the end marker: " 7x10 8x2" (" none").
		/// </summary>
		private static string Pallets(ByteStreamReader reader, byte marker)
		{
			StringBuilder text = new StringBuilder();
			while (reader.ReadByte() == marker)
			{
				int type = reader.Read4ByteInteger();
				text.AppendFormat(" {0}x{1}", type, reader.ReadByte());
			}
			return text.Length == 0 ? " none" : text.ToString();
		}

		private static string Answers(ByteStreamReader reader)
		{
			StringBuilder text = new StringBuilder();
			text.AppendFormat("list {0}v{1} answers", reader.Read4ByteInteger(), reader.Read4ByteInteger());
			int count = reader.ReadByte();
			for (int i = 0; i < count; i++)
			{
				reader.ReadByte();
				int id = reader.ReadByte();
				text.AppendFormat(" {0}=\"{1}\"", id, ReadString(reader));
			}
			return text.ToString();
		}

		private static int Signature(ByteStreamReader reader)
		{
			reader.ReadByte();
			int length = reader.Read2ByteInteger();
			reader.ReadBytes(length);
			return length;
		}

		#endregion

		#region Helpers

		private static string ReadString(ByteStreamReader reader)
		{
			return reader.ReadASCIIStringDelimited(-1, STRING_END);
		}

		private static void WriteString(ByteStreamWriter writer, string value)
		{
			writer.WriteASCIIStringDelimited(value, -1, STRING_END);
		}

		private static double LatLon(uint value)
		{
			return unchecked((int)value) / 10000.0;
		}

		private static uint LatLon(double value)
		{
			return unchecked((uint)(int)Math.Round(value * 10000.0));
		}

		private static string Text(double value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A message to the terminal: [cmd][mobileId32], then its values.
		/// </summary>
		private ByteStreamWriter Start(char cmd)
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			writer.WriteChar(cmd);
			writer.Write4ByteInteger(_mobileId);
			return writer;
		}

		private void Send(ByteStreamWriter writer)
		{
			Send(writer.ToByteArray(), 1);
		}

		/// <summary>
		/// Sends the data in parts frames, numbered 1..parts, each as one transport message.
		/// </summary>
		private void Send(byte[] data, int parts)
		{
			int size = (data.Length + parts - 1) / parts;
			for (int i = 0; i < parts; i++)
			{
				int offset = Math.Min(i * size, data.Length);
				int length = Math.Min(size, data.Length - offset);
				ByteStreamWriter frame = new ByteStreamWriter();
				frame.WriteByte(_version);
				frame.Write2ByteInteger(length);
				frame.WriteByte((byte)(i + 1));
				frame.WriteByte((byte)parts);
				byte[] part = new byte[length];
				Array.Copy(data, offset, part, 0, length);
				frame.WriteByteArray(part);
				frame.WriteByte(0x07);
				frame.WriteByte(0x03);
				_link.Send(frame.ToByteArray());
			}
		}

		#endregion
	}
}
