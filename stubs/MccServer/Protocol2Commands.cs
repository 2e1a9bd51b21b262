// Stand-in for the MCC back-office server: what the tester's commands push in protocol 2.
using System;
using System.Collections.Generic;

using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using MelbeMex.Transport.GenericProtocol.Logistics.Message;
using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// The tester's commands when the server runs with --protocol2; lists and questions come from
	/// the list files (ListFiles.cs), jobs from the job files (Jobs.cs), in protocol 2's layout.
	/// </summary>
	public partial class Protocol2
	{
		public const string HELP =
			"Commands (protocol 2):\n" +
			"  forcelogout                            log the driver out\n" +
			"  list <kind> <id> <version>             kind: messages divisions delays rejects pallets trailers usages\n" +
			"  questions <kind> <id> <version>        kind: pretrip posttrip pickup delivery fuel\n" +
			"  job <file> [parts]                     the job of a job file (jobs/sample.txt): its pickup leg, split in parts\n" +
			"                                         frames, then each delivery leg\n" +
			"  message <text>[|<sender>|<address>|<phone>|<latitude>|<longitude>]   send a driver message (reply wanted, no expiry)\n" +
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
					SendJob(words[1], words.Length > 2 ? Int32.Parse(words[2]) : 1);
					return true;
				case "message":
					SendMessage(words);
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

		/// <summary>
		/// A list from its file, lists/&lt;id&gt;v&lt;version&gt;.txt, in the layout of its kind.
		/// </summary>
		private void SendList(string kind, int id, int version)
		{
			IList list = ReadList(id, version);
			if (list == null)
			{
				return;
			}
			ByteStreamWriter writer;
			if (kind == "messages")
			{
				writer = Start('B');
				writer.Write4ByteInteger(id);
				writer.Write4ByteInteger(version);
				writer.WriteByte((byte)list.ListItems.Count);
				foreach (IListItem item in list.ListItems)
				{
					writer.WriteByte((byte)item.ItemId);
					WriteString(writer, item.Name);
				}
				Console.WriteLine("-> LIST {0} {1}v{2} with {3} item(s)", kind, id, version, list.ListItems.Count);
				Send(writer);
				return;
			}

			char sub;
			switch (kind)
			{
				case "divisions": sub = 'D'; break;
				case "delays": sub = 'E'; break;
				case "rejects": sub = 'R'; break;
				case "pallets": sub = 'P'; break;
				case "trailers": sub = 'T'; break;
				case "usages": sub = 'V'; break;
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
			writer.Write2ByteInteger(list.ListItems.Count);
			foreach (IListItem item in list.ListItems)
			{
				writer.WriteByte(0x0a);
				writer.WriteByte(0x00);
				writer.Write4ByteInteger(item.ItemId);
				WriteString(writer, item.Name);
				if (sub == 'T')
				{
					writer.WriteByteArray(((TrailerItem)item).TrailerEsn);
				}
			}
			Console.WriteLine("-> LIST {0} {1}v{2} with {3} item(s)", kind, _version == 3 || sub == 'D' ? id : 0, version, list.ListItems.Count);
			Send(writer);
		}

		/// <summary>
		/// Questions (a QuestionList file) or fuel stations (a FuelStations file) from lists/.
		/// </summary>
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
			IList list = ReadList(id, version);
			if (list == null)
			{
				return;
			}
			ByteStreamWriter writer = Start('P');
			writer.WriteChar(sub);
			writer.Write4ByteInteger(id);
			writer.Write4ByteInteger(version);
			if (sub == 'F')
			{
				writer.WriteByte((byte)list.ListItems.Count);
				foreach (FuelStationItem station in list.ListItems)
				{
					WriteStation(writer, station);
				}
				Console.WriteLine("-> QUESTIONS fuel {0}v{1} with {2} station(s)", id, version, list.ListItems.Count);
				Send(writer);
				return;
			}
			writer.WriteByte((byte)(((QuestionList)list).RequireSignature ? 0x01 : 0x00));
			writer.WriteByte((byte)list.ListItems.Count);
			foreach (QuestionItem question in list.ListItems)
			{
				WriteQuestion(writer, sub, question);
			}
			Console.WriteLine("-> QUESTIONS {0} {1}v{2} with {3} question(s)", kind, id, version, list.ListItems.Count);
			Send(writer);
		}

		/// <summary>
		/// The list of a list file (version -1: the highest); null, printed, when there is none.
		/// </summary>
		private IList ReadList(int id, int version)
		{
			string path = _lists.FindFile(id, version);
			if (path == null)
			{
				Console.WriteLine("No list file for list {0} version {1} in {2}", id, version, _lists.Folder);
				return null;
			}
			bool isDefault;
			return ListFiles.Read(path, new ListId(id, ListFiles.VersionOf(path)), out isDefault);
		}

		private static void WriteStation(ByteStreamWriter writer, FuelStationItem station)
		{
			writer.WriteByte(0x0a);
			writer.Write4ByteInteger(station.ItemId);
			WriteString(writer, station.Name);
			writer.Write4ByteUnsignedInteger(LatLon(station.Latitude));
			writer.Write4ByteUnsignedInteger(LatLon(station.Longitude));
			writer.Write2ByteInteger(station.Radius);
		}

		/// <summary>
		/// A question: text, type ('Y'/'N' yes-no answered so, 'T' display, 'F' free text), and for
		/// the trip checks whether the answer is checked and the message for a wrong one.
		/// </summary>
		private static void WriteQuestion(ByteStreamWriter writer, char sub, QuestionItem question)
		{
			writer.WriteByte(0x0a);
			WriteString(writer, question.Name);
			writer.WriteChar(question.QuestionType == QuestionTypes.YesNo ? question.CorrectAnswer[0] : question.QuestionType == QuestionTypes.Display ? 'T' : 'F');
			if (sub == 'A' || sub == 'B')
			{
				writer.WriteByte((byte)(question.IsAnswerChecked ? 0x01 : 0x00));
				WriteString(writer, question.IncorrectAnswerMessage);
			}
		}

		/// <summary>
		/// The job of a job file (Jobs.cs): a new job ('E' 'N') of its first leg, the pickup, in
		/// parts frames, then each of its delivery legs ('F' 'N', or 'R' returning rejected items).
		/// </summary>
		private void SendJob(string file, int parts)
		{
			int originalDispatchId;
			PalletsJob job = Jobs.ReadJob(file, out originalDispatchId);
			PalletsPickupLeg pickup = (PalletsPickupLeg)job.Legs[0];
			PalletsPickupAction pickupAction = (PalletsPickupAction)pickup.LegActions.Find(delegate(ILegAction action) { return action is PalletsPickupAction; });
			ByteStreamWriter writer = Start('E');
			writer.WriteChar('N');
			writer.Write4ByteInteger(++_allocation);
			writer.Write4ByteInteger(job.DispatchId);
			writer.Write4ByteInteger(job.JobReferenceInt);
			writer.Write4ByteInteger(0); // customer's reference: none in a job file
			writer.WriteByte((byte)(pickup.AutoComplete ? 0x01 : 0x00));
			writer.WriteByte(0x00);
			WriteString(writer, pickup.Title);
			WriteLocation(writer, pickup.Location);
			WriteTimes(writer, pickup.Time);
			writer.Write4ByteInteger(pickupAction.DivisionId);
			writer.Write2ByteInteger(0); // task type: none in a job file
			writer.WriteByte((byte)(pickup.DangerousGoods ? 0x01 : 0x00));
			WriteString(writer, pickup.Notes);
			writer.WriteByte(pickup.Location.EmailFlags);
			writer.Write2ByteInteger(pickup.Location.EmailAtDistance);
			WritePallets(writer, 0x0a, 0x0b, pickupAction.Pallets);
			foreach (int trailer in job.TrailerIds)
			{
				writer.WriteByte(0x0c);
				writer.Write4ByteInteger(trailer);
			}
			writer.WriteByte(0x0d);
			WriteString(writer, job.LoadType);
			Console.WriteLine("-> JOB {0} allocation {1} in {2} frame(s)", job.DispatchId, _allocation, parts);
			Send(writer.ToByteArray(), parts);

			for (int i = 1; i < job.Legs.Count; i++)
			{
				SendDeliveryLeg((PalletsDeliveryLeg)job.Legs[i]);
			}
		}

		/// <summary>
		/// A delivery leg, numbered by its leg number; POD is required when its question action says so.
		/// </summary>
		private void SendDeliveryLeg(PalletsDeliveryLeg leg)
		{
			PalletsDeliveryAction delivery = (PalletsDeliveryAction)leg.LegActions.Find(delegate(ILegAction action) { return action is PalletsDeliveryAction; });
			PalletsQuestionAction question = (PalletsQuestionAction)leg.LegActions.Find(delegate(ILegAction action) { return action is PalletsQuestionAction; });
			ByteStreamWriter writer = Start('F');
			writer.WriteChar(leg.IsReturnRejectedItemsLeg ? 'R' : 'N');
			writer.Write4ByteInteger(++_allocation);
			writer.Write4ByteInteger(leg.DispatchId);
			writer.Write4ByteInteger(0);
			writer.WriteByte((byte)leg.LegNumber);
			writer.WriteByte((byte)(leg.AutoComplete ? 0x01 : 0x00));
			WriteString(writer, leg.Title);
			WriteLocation(writer, leg.Location);
			WriteTimes(writer, leg.Time);
			WriteString(writer, leg.Notes);
			writer.WriteByte((byte)(question != null && question.PodRequired ? 0x01 : 0x00));
			writer.WriteByte(leg.Location.EmailFlags);
			writer.Write2ByteInteger(leg.Location.EmailAtDistance);
			WritePallets(writer, 0x0a, 0x0b, delivery.Pallets);
			WriteString(writer, leg.ExchangePalletOrderNo);
			WritePallets(writer, 0x0c, 0x0d, delivery.ExchangePallets);
			Console.WriteLine("-> LEG {0} of job {1} allocation {2}", leg.LegNumber, leg.DispatchId, _allocation);
			Send(writer);
		}

		private static void WriteLocation(ByteStreamWriter writer, LegLocation location)
		{
			WriteString(writer, location.Name);
			WriteString(writer, location.Address);
			WriteString(writer, location.PhoneNumber);
			writer.Write4ByteUnsignedInteger(LatLon(location.Latitude));
			writer.Write4ByteUnsignedInteger(LatLon(location.Longitude));
			writer.Write2ByteInteger(location.Radius);
		}

		/// <summary>
		/// Arrive and depart times (UTC, d m y h m s; all 0 for none) with their tolerances.
		/// </summary>
		private static void WriteTimes(ByteStreamWriter writer, LegTime legTime)
		{
			DateTime[] times = new DateTime[] { legTime.ArriveTime, legTime.DepartTime };
			int[] tolerances = new int[] { legTime.ArriveTimeTolerance, legTime.DepartTimeTolerance };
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
		private static void WritePallets(ByteStreamWriter writer, byte marker, byte end, List<PalletLoad> pallets)
		{
			foreach (PalletLoad pallet in pallets)
			{
				writer.WriteByte(marker);
				writer.Write4ByteInteger(pallet.PalletType);
				writer.WriteByte((byte)pallet.Count);
			}
			writer.WriteByte(end);
		}

		/// <summary>
		/// A driver message (Traffic.Message: its words and number as in protocol 1).
		/// </summary>
		private void SendMessage(string[] words)
		{
			SendMessageToUnitSegment message = Traffic.Message(words);
			ByteStreamWriter writer = Start('M');
			writer.Write4ByteInteger(message.MessageId);
			WriteString(writer, message.Message);
			writer.WriteByte((byte)(message.ReplyRequired ? 0x01 : 0x00));
			writer.WriteByte(0x01); // sender follows
			WriteString(writer, message.Name);
			WriteString(writer, message.Address);
			WriteString(writer, message.PhoneNumber);
			writer.Write4ByteUnsignedInteger(LatLon(message.Latitude));
			writer.Write4ByteUnsignedInteger(LatLon(message.Longitude));
			Console.WriteLine("-> MESSAGE {0} \"{1}\" reply {2} from {3}, {4}, {5} at {6} {7}", message.MessageId, message.Message, message.ReplyRequired,
				message.Name, message.Address, message.PhoneNumber, Text(message.Latitude), Text(message.Longitude));
			Send(writer);
		}
	}
}
