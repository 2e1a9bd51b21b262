// Stand-in for the MCC back-office server: what the tester's commands push in protocol 2.
using System;

using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// The tester's commands when the server runs with --protocol2; lists, questions and the job
	/// carry fixed sample values.
	/// </summary>
	public partial class Protocol2
	{
		public const string HELP =
			"Commands (protocol 2):\n" +
			"  forcelogout                            log the driver out\n" +
			"  list <kind> <id> <version>             kind: messages divisions delays rejects pallets trailers usages\n" +
			"  questions <kind> <id> <version>        kind: pretrip posttrip pickup delivery fuel\n" +
			"  job <dispatchId> [parts]               a job (pickup leg) then its delivery leg 1; the job split in parts frames\n" +
			"  message <text>                         a driver message with sender, address, phone and position\n" +
			PredefinedFunctions.HELP + "\n" +
			"  help                                   show this help\n" +
			"  quit                                   stop the server";

		/// <summary>
		/// Runs one command line; false when the command is unknown.
		/// </summary>
		public bool Command(string[] words)
		{
			switch (words[0])
			{
				case "forcelogout":
					Console.WriteLine("-> FORCE LOGOUT");
					Send(Start('O'));
					return true;
				case "list":
					SendList(words[1], Int32.Parse(words[2]), Int32.Parse(words[3]));
					return true;
				case "questions":
					SendQuestions(words[1], Int32.Parse(words[2]), Int32.Parse(words[3]));
					return true;
				case "job":
					SendJob(Int32.Parse(words[1]), words.Length > 2 ? Int32.Parse(words[2]) : 1);
					return true;
				case "message":
					SendMessage(string.Join(" ", words, 1, words.Length - 1));
					return true;
				case "predef":
					new PredefinedFunctions(this).Command(words);
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// A predefined function to start at once ('Q').
		/// </summary>
		public void SendPredefinedFunction(PredefinedFunction function, byte[] parameters)
		{
			ByteStreamWriter writer = Start('Q');
			writer.WriteByte((byte)function);
			writer.WriteByte(0x01);
			writer.Write2ByteInteger(parameters.Length);
			writer.WriteByteArray(parameters);
			Console.WriteLine("-> PREDEF {0} with {1} byte(s) of parameters", function, parameters.Length);
			Send(writer);
		}

		private void SendList(string kind, int id, int version)
		{
			string[] names;
			ByteStreamWriter writer;
			if (kind == "messages")
			{
				names = new string[] { "Running late", "Arrived on site", "Call me" };
				writer = Start('B');
				writer.Write4ByteInteger(id);
				writer.Write4ByteInteger(version);
				writer.WriteByte((byte)names.Length);
				for (int i = 0; i < names.Length; i++)
				{
					writer.WriteByte((byte)(i + 1));
					WriteString(writer, names[i]);
				}
				Console.WriteLine("-> LIST {0} {1}v{2} with {3} item(s)", kind, id, version, names.Length);
				Send(writer);
				return;
			}

			char sub;
			switch (kind)
			{
				case "divisions": sub = 'D'; names = new string[] { "North", "South" }; break;
				case "delays": sub = 'E'; names = new string[] { "Traffic", "Dock busy" }; break;
				case "rejects": sub = 'R'; names = new string[] { "Damaged", "Wrong item" }; break;
				case "pallets": sub = 'P'; names = new string[] { "Chep", "Loscam" }; break;
				case "trailers": sub = 'T'; names = new string[] { "Flat top 12m", "Curtain sider" }; break;
				case "usages": sub = 'V'; names = new string[] { "Private", "Business" }; break;
				default: Console.WriteLine("Unknown list kind {0}; type help", kind); return;
			}
			writer = Start('C');
			writer.WriteChar(sub);
			// Version 2 names the list by its version alone, except the divisions.
			if (_version == 3 || sub == 'D')
			{
				writer.Write4ByteInteger(id);
			}
			writer.Write4ByteInteger(version);
			writer.Write2ByteInteger(names.Length);
			for (int i = 0; i < names.Length; i++)
			{
				writer.WriteByte(0x0a);
				writer.WriteByte(0x00);
				writer.Write4ByteInteger(i + 1);
				WriteString(writer, names[i]);
				if (sub == 'T')
				{
					writer.WriteByteArray(new byte[] { 0x0A, 0x1B, 0x2C, 0x3D, 0x4E, (byte)(0x50 + i) });
				}
			}
			Console.WriteLine("-> LIST {0} {1}v{2} with {3} item(s)", kind, _version == 3 || sub == 'D' ? id : 0, version, names.Length);
			Send(writer);
		}

		private void SendQuestions(string kind, int id, int version)
		{
			char sub;
			switch (kind)
			{
				case "pretrip": sub = 'A'; break;
				case "posttrip": sub = 'B'; break;
				case "pickup": sub = 'P'; break;
				case "delivery": sub = 'D'; break;
				case "fuel": sub = 'F'; break;
				default: Console.WriteLine("Unknown questions kind {0}; type help", kind); return;
			}
			ByteStreamWriter writer = Start('P');
			writer.WriteChar(sub);
			writer.Write4ByteInteger(id);
			writer.Write4ByteInteger(version);
			if (sub == 'F')
			{
				writer.WriteByte(2);
				WriteStation(writer, 1, "Depot bowser", -37.9874, 145.2149, 50);
				WriteStation(writer, 2, "Highway roadhouse", -37.5, 144.8, 200);
				Console.WriteLine("-> QUESTIONS fuel {0}v{1} with 2 station(s)", id, version);
				Send(writer);
				return;
			}
			writer.WriteByte(0x01); // signature required
			writer.WriteByte(3);
			WriteQuestion(writer, sub, "Tyres checked?", 'Y', "Check the tyres before you go");
			WriteQuestion(writer, sub, "Odometer reading", 'F', "");
			WriteQuestion(writer, sub, "Drive safely", 'T', "");
			Console.WriteLine("-> QUESTIONS {0} {1}v{2} with 3 question(s)", kind, id, version);
			Send(writer);
		}

		private static void WriteStation(ByteStreamWriter writer, int id, string name, double latitude, double longitude, int radius)
		{
			writer.WriteByte(0x0a);
			writer.Write4ByteInteger(id);
			WriteString(writer, name);
			writer.Write4ByteUnsignedInteger(LatLon(latitude));
			writer.Write4ByteUnsignedInteger(LatLon(longitude));
			writer.Write2ByteInteger(radius);
		}

		/// <summary>
		/// A question: text, type ('Y'/'N' yes-no answered so, 'T' display, else free text), and for
		/// the trip checks whether the answer is checked and the message for a wrong one.
		/// </summary>
		private static void WriteQuestion(ByteStreamWriter writer, char sub, string text, char type, string incorrectMessage)
		{
			writer.WriteByte(0x0a);
			WriteString(writer, text);
			writer.WriteChar(type);
			if (sub == 'A' || sub == 'B')
			{
				writer.WriteByte((byte)(type == 'Y' ? 0x01 : 0x00));
				WriteString(writer, incorrectMessage);
			}
		}

		/// <summary>
		/// A new job ('E' 'N': its pickup leg, in parts frames), then its delivery leg 1 ('F' 'N').
		/// </summary>
		private void SendJob(int dispatchId, int parts)
		{
			DateTime arrive = DateTime.UtcNow.Date.AddDays(1).AddHours(8);
			ByteStreamWriter job = Start('E');
			job.WriteChar('N');
			job.Write4ByteInteger(++_allocation);
			job.Write4ByteInteger(dispatchId);
			job.Write4ByteInteger(7001); // job reference
			job.Write4ByteInteger(42); // customer's reference
			job.WriteByte(0x00); // auto complete
			job.WriteByte(0x00);
			WriteString(job, "Pickup at Acme");
			WriteLocation(job, "Acme Warehouse", "22 Example Street, Clayton", "0395551234", -37.9142, 145.1291, 150);
			WriteTimes(job, arrive, 30, arrive.AddHours(1), 15);
			job.Write4ByteInteger(2); // division
			job.Write2ByteInteger(0); // task type
			job.WriteByte(0x01); // dangerous goods
			WriteString(job, "Use dock 4");
			job.WriteByte(0x02); // e-mail when arrived
			job.Write2ByteInteger(500);
			WritePallets(job, 0x0a, 0x0b, 1, 10, 2, 4);
			job.WriteByte(0x0c);
			job.Write4ByteInteger(17); // trailer
			job.WriteByte(0x0d);
			WriteString(job, "General");
			Console.WriteLine("-> JOB {0} allocation {1} in {2} frame(s)", dispatchId, _allocation, parts);
			Send(job.ToByteArray(), parts);

			ByteStreamWriter leg = Start('F');
			leg.WriteChar('N');
			leg.Write4ByteInteger(++_allocation);
			leg.Write4ByteInteger(dispatchId);
			leg.Write4ByteInteger(0);
			leg.WriteByte(1); // leg number
			leg.WriteByte(0x00); // auto complete
			WriteString(leg, "Deliver to Bolt Retail");
			WriteLocation(leg, "Bolt Retail", "5 Sample Road, Dandenong", "0397001234", -37.9874, 145.2149, 100);
			WriteTimes(leg, arrive.AddHours(3), 60, DateTime.MinValue, 0);
			WriteString(leg, "Ring the bell");
			leg.WriteByte(0x01); // POD required
			leg.WriteByte(0x00);
			leg.Write2ByteInteger(0);
			WritePallets(leg, 0x0a, 0x0b, 1, 10, 2, 4);
			WriteString(leg, "EX-99");
			WritePallets(leg, 0x0c, 0x0d, 1, 3);
			Console.WriteLine("-> LEG {0} of job {1} allocation {2}", 1, dispatchId, _allocation);
			Send(leg);
		}

		private static void WriteLocation(ByteStreamWriter writer, string name, string address, string phone, double latitude, double longitude, int radius)
		{
			WriteString(writer, name);
			WriteString(writer, address);
			WriteString(writer, phone);
			writer.Write4ByteUnsignedInteger(LatLon(latitude));
			writer.Write4ByteUnsignedInteger(LatLon(longitude));
			writer.Write2ByteInteger(radius);
		}

		/// <summary>
		/// Arrive and depart times (UTC, d m y h m s; all 0 for none) with their tolerances.
		/// </summary>
		private static void WriteTimes(ByteStreamWriter writer, DateTime arrive, int arriveTolerance, DateTime depart, int departTolerance)
		{
			DateTime[] times = new DateTime[] { arrive, depart };
			int[] tolerances = new int[] { arriveTolerance, departTolerance };
			for (int i = 0; i < 2; i++)
			{
				DateTime time = times[i];
				bool none = time == DateTime.MinValue;
				writer.WriteByte((byte)(none ? 0 : time.Day));
				writer.WriteByte((byte)(none ? 0 : time.Month));
				writer.WriteByte((byte)(none ? 0 : time.Year - 2000));
				writer.WriteByte((byte)(none ? 0 : time.Hour));
				writer.WriteByte((byte)(none ? 0 : time.Minute));
				writer.WriteByte((byte)(none ? 0 : time.Second));
				writer.Write2ByteInteger(tolerances[i]);
			}
		}

		/// <summary>
		/// Pallets as type, count pairs, each after the marker, then the end marker.
		/// </summary>
		private static void WritePallets(ByteStreamWriter writer, byte marker, byte end, params int[] typesAndCounts)
		{
			for (int i = 0; i + 1 < typesAndCounts.Length; i += 2)
			{
				writer.WriteByte(marker);
				writer.Write4ByteInteger(typesAndCounts[i]);
				writer.WriteByte((byte)typesAndCounts[i + 1]);
			}
			writer.WriteByte(end);
		}

		private void SendMessage(string text)
		{
			ByteStreamWriter writer = Start('M');
			writer.Write4ByteInteger(71);
			WriteString(writer, text);
			writer.WriteByte(0x01); // the driver may reply
			writer.WriteByte(0x01); // sender follows
			WriteString(writer, "Dispatch");
			WriteString(writer, "1 Depot Road, Dandenong");
			WriteString(writer, "0397001234");
			writer.Write4ByteUnsignedInteger(LatLon(-37.9874));
			writer.Write4ByteUnsignedInteger(LatLon(145.2149));
			Console.WriteLine("-> MESSAGE 71 \"{0}\"", text);
			Send(writer);
		}
	}
}
