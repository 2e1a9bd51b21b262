// Stand-in for the MCC back-office server: the terminal's messages, reports, trailer queries,
// address changes, asset report and downloads (protocol 1), and what the tester pushes back.
using System;
using System.Globalization;
using System.IO;
using System.Text;

using MelbeMex.Transport.GenericProtocol;
using MelbeMex.Transport.GenericProtocol.Downloads;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using MelbeMex.Transport.GenericProtocol.Logistics.Message;
using MelbeMex.Transport.GenericProtocol.Logistics.Trailer;
using MelbeMex.Transport.GenericProtocol.Logistics.VehicleUsage;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// Prints each of these segments from the terminal with its values, answers download requests
	/// from the file of the last "download" command (a header request with the whole download), and
	/// runs the tester's commands: a driver message, a trailer reply, version numbers, an error and
	/// a download (header, segments of SEGMENT_SIZE bytes numbered from 1, verify; the checksum is
	/// the sum of the file's bytes).
	/// </summary>
	public static class Traffic
	{
		public const string HELP =
			"  message <text>[|<sender>|<address>|<phone>|<latitude>|<longitude>]   send a driver message (reply wanted, expiring tomorrow)\n" +
			"  trailerreply <id> <name>               answer a trailer query\n" +
			"  versions <wince> <nec> <config>        send the versions the unit should run, each major.minor\n" +
			"  error <code> <text>                    send an error message (about the last segment received)\n" +
			"  download <file> [wince|nec|shellconfig] [major.minor]   send a download: header, segments, verify\n" +
			"                                         (the answer to the terminal's header requests from then on)";

		private const int SEGMENT_SIZE = 1024;

		private static int _messageId;
		private static string _lastReceived = string.Empty;
		private static byte[] _lastEsn = new byte[6];
		private static DownloadTypes _downloadType = DownloadTypes.WinCE;
		private static VersionInfo _downloadVersion = new VersionInfo(1, 0);
		private static byte[] _download;

		#region Commands

		/// <summary>
		/// Runs one of the commands of HELP (words[0] is its name).
		/// </summary>
		public static void Command(LogisticsProtocol protocol, string[] words)
		{
			switch (words[0])
			{
				case "message":
					SendMessageToUnitSegment message = Message(words);
					Print("-> MESSAGE {0} \"{1}\" reply {2} from {3}, {4}, {5} at {6} {7} expires {8:yyyy-MM-dd HH:mm:ss}", message.MessageId, message.Message,
						message.ReplyRequired, message.Name, message.Address, message.PhoneNumber, message.Latitude, message.Longitude, message.ExpiryDate);
					protocol.Send(message);
					break;

				case "trailerreply":
					SendTrailerSegment trailer = new SendTrailerSegment();
					trailer.TrailerItem = new TrailerItem(Int32.Parse(words[1]), Rest(words, 2), _lastEsn);
					Print("-> TRAILER REPLY {0} {1} esn {2}", trailer.TrailerItem.ItemId, trailer.TrailerItem.Name, Hex(_lastEsn));
					protocol.Send(trailer);
					break;

				case "versions":
					VersionInfo winCe = ParseVersion(words[1]);
					VersionInfo nec = ParseVersion(words[2]);
					VersionInfo config = ParseVersion(words[3]);
					SendVersioNumbersSegment versions = new SendVersioNumbersSegment();
					versions.WinCeMajor = winCe.Major;
					versions.WinCeMinor = winCe.Minor;
					versions.NecMajor = nec.Major;
					versions.NecMinor = nec.Minor;
					versions.ShellConfigMajor = config.Major;
					versions.ShellConfigMinor = config.Minor;
					Print("-> VERSIONS WinCE {0} NEC {1} ShellConfig {2}", winCe, nec, config);
					protocol.Send(versions);
					break;

				case "error":
					ErrorMessageSegment error = new ErrorMessageSegment();
					error.ErrorCode = Int32.Parse(words[1]);
					error.ErrorMessage = Rest(words, 2);
					error.AssociatedData = _lastReceived;
					Print("-> ERROR {0} \"{1}\" about {2}", error.ErrorCode, error.ErrorMessage, error.AssociatedData);
					protocol.Send(error);
					break;

				case "download":
					_download = File.ReadAllBytes(words[1]);
					_downloadType = words.Length > 2 ? (DownloadTypes)Enum.Parse(typeof(DownloadTypes), words[2], true) : DownloadTypes.WinCE;
					_downloadVersion = words.Length > 3 ? ParseVersion(words[3]) : new VersionInfo(1, 0);
					SendDownload(protocol);
					break;
			}
		}

		/// <summary>
		/// The driver message of "message &lt;text&gt;[|&lt;sender&gt;|&lt;address&gt;|&lt;phone&gt;|&lt;latitude&gt;|&lt;longitude&gt;]"
		/// (without a sender: none, at 0 0), numbered from 1 in either protocol, a reply wanted, expiring tomorrow.
		/// </summary>
		public static SendMessageToUnitSegment Message(string[] words)
		{
			string[] parts = Rest(words, 1).Split('|');
			SendMessageToUnitSegment message = new SendMessageToUnitSegment();
			message.MessageId = ++_messageId;
			message.Message = parts[0].Trim();
			message.ReplyRequired = true;
			message.Name = parts.Length > 1 ? parts[1].Trim() : string.Empty;
			message.Address = parts.Length > 1 ? parts[2].Trim() : string.Empty;
			message.PhoneNumber = parts.Length > 1 ? parts[3].Trim() : string.Empty;
			message.Latitude = parts.Length > 1 ? Double.Parse(parts[4], CultureInfo.InvariantCulture) : 0;
			message.Longitude = parts.Length > 1 ? Double.Parse(parts[5], CultureInfo.InvariantCulture) : 0;
			message.ExpiryDate = DateTime.UtcNow.Date.AddDays(1);
			return message;
		}

		private static string Rest(string[] words, int first)
		{
			return first < words.Length ? string.Join(" ", words, first, words.Length - first) : string.Empty;
		}

		private static VersionInfo ParseVersion(string text)
		{
			string[] parts = text.Split('.');
			return new VersionInfo(Int32.Parse(parts[0]), parts.Length > 1 ? Int32.Parse(parts[1]) : 0);
		}

		#endregion

		#region Downloads

		private static int SegmentCount
		{
			get { return (_download.Length + SEGMENT_SIZE - 1) / SEGMENT_SIZE; }
		}

		private static uint Checksum
		{
			get
			{
				uint sum = 0;
				foreach (byte value in _download)
				{
					unchecked { sum += value; }
				}
				return sum;
			}
		}

		private static bool HasDownload(DownloadTypes type)
		{
			if (_download != null && type == _downloadType)
			{
				return true;
			}
			Print("No {0} download loaded; use the download command", type);
			return false;
		}

		/// <summary>
		/// The whole download: header, every segment, verify.
		/// </summary>
		private static void SendDownload(LogisticsProtocol protocol)
		{
			SendHeader(protocol);
			for (int i = 1; i <= SegmentCount; i++)
			{
				SendSegment(protocol, i);
			}
			SendVerify(protocol);
		}

		private static void SendHeader(LogisticsProtocol protocol)
		{
			SendDownloadHeader header = new SendDownloadHeader();
			header.DownloadType = _downloadType;
			header.Major = _downloadVersion.Major;
			header.Minor = _downloadVersion.Minor;
			header.SegmentCount = SegmentCount;
			header.Checksum = Checksum;
			Print("-> DOWNLOAD HEADER {0} {1} segments {2} checksum {3}", header.DownloadType, _downloadVersion, header.SegmentCount, header.Checksum);
			protocol.Send(header);
		}

		/// <summary>
		/// Sends segment number (1 to SegmentCount).
		/// </summary>
		private static void SendSegment(LogisticsProtocol protocol, int number)
		{
			int offset = (number - 1) * SEGMENT_SIZE;
			byte[] data = new byte[Math.Max(0, Math.Min(SEGMENT_SIZE, _download.Length - offset))];
			if (data.Length > 0)
			{
				Array.Copy(_download, offset, data, 0, data.Length);
			}
			SendDownloadSegment segment = new SendDownloadSegment();
			segment.DownloadType = _downloadType;
			segment.Major = _downloadVersion.Major;
			segment.Minor = _downloadVersion.Minor;
			segment.SegmentCount = SegmentCount;
			segment.SegmentNumber = number;
			segment.SegmentData = data;
			Print("-> DOWNLOAD SEGMENT {0} {1}/{2} {3} bytes", segment.DownloadType, number, segment.SegmentCount, data.Length);
			protocol.Send(segment);
		}

		private static void SendVerify(LogisticsProtocol protocol)
		{
			SendDownloadVerification verify = new SendDownloadVerification();
			verify.DownloadType = _downloadType;
			verify.Checksum = Checksum;
			verify.TotalBytes = (uint)_download.Length;
			verify.SegmentCount = SegmentCount;
			Print("-> DOWNLOAD VERIFY {0} checksum {1} bytes {2} segments {3}", verify.DownloadType, verify.Checksum, verify.TotalBytes, verify.SegmentCount);
			protocol.Send(verify);
		}

		#endregion

		#region Received

		/// <summary>
		/// Prints a segment of this traffic (and answers a download request); false for the others.
		/// </summary>
		public static bool Received(LogisticsProtocol protocol, SegmentLayer segment)
		{
			switch (segment.Type)
			{
				case (int)Commands.LogisticsSegmentTypes.TripAnswer:
					TripAnswerSegment trip = new TripAnswerSegment(segment);
					StringBuilder answers = new StringBuilder();
					foreach (Answer answer in trip.Answers.Answers)
					{
						answers.AppendFormat(" {0}=\"{1}\"", answer.QuestionId, answer.QuestionAnswer);
					}
					Print("TRIP ANSWERS pre {0} list {1} answers{2} signature {3} bytes", trip.PreTrip, trip.Answers.QuestionListId, answers,
						trip.Answers.Signature == null ? 0 : trip.Answers.Signature.Length);
					break;

				case (int)Commands.LogisticsSegmentTypes.PhoneCallReport:
					PhoneCallReportSegment call = new PhoneCallReportSegment(segment);
					Print("PHONE CALL {0} time {1} number {2} sim {3} sms \"{4}\"", call.PhoneCallType, call.CallTime, call.PhoneNumber, call.SimCardNumber, call.SmsMessage);
					break;

				case (int)Commands.LogisticsSegmentTypes.FuelReport:
					FuelReportSegment fuel = new FuelReportSegment(segment);
					Print("FUEL list {0} station {1} price {2} litres {3} cost {4} odometer {5} fuel {6}", fuel.FuelStationListId, fuel.FuelStationId,
						fuel.PricePerLitre, fuel.NumberOfLitres, fuel.TotalCost, fuel.Odometer, fuel.TotalFuel);
					break;

				case (int)Commands.LogisticsSegmentTypes.MessageRead:
					Print("MESSAGE READ {0}", new MessageReadSegment(segment).MessageId);
					break;

				case (int)Commands.LogisticsSegmentTypes.MessageReply:
					MessageReplySegment reply = new MessageReplySegment(segment);
					Print("MESSAGE REPLY {0} \"{1}\"", reply.MessageId, reply.Message);
					break;

				case (int)Commands.LogisticsSegmentTypes.MessageSendPreDefined:
					MessageSendPreDefinedSegment predefined = new MessageSendPreDefinedSegment(segment);
					Print("MESSAGE PREDEFINED list {0} id {1}", predefined.PredefinedListId, predefined.MessageId);
					break;

				case (int)Commands.LogisticsSegmentTypes.MessageSend:
					Print("MESSAGE FROM DRIVER \"{0}\"", new MessageSendSegment(segment).Message);
					break;

				case (int)Commands.LogisticsSegmentTypes.MessageSendEmail:
					MessageSendEmailSegment email = new MessageSendEmailSegment(segment);
					Print("EMAIL to {0} \"{1}\"", email.EmailAddress, email.Message);
					break;

				case (int)Commands.LogisticsSegmentTypes.MessageReceived:
					Print("MESSAGE RECEIVED {0}", new MessageReceivedSegment(segment).MessageId);
					break;

				case (int)Commands.LogisticsSegmentTypes.DriverBreak:
					DriverBreakSegment pause = new DriverBreakSegment(segment);
					Print("BREAK {0} start {1} odometer {2} fuel {3}", pause.BreakType, pause.StartBreak, pause.Odometer, pause.TotalFuel);
					break;

				case (int)Commands.LogisticsSegmentTypes.TrailerRequest:
					TrailerRequestSegment query = new TrailerRequestSegment(segment);
					_lastEsn = query.TrailerItem.TrailerEsn;
					Print("TRAILER QUERY {0} esn {1}", query.TrailerItem.ItemId, Hex(_lastEsn));
					break;

				case (int)Commands.LogisticsSegmentTypes.AddAddress:
					AddressItem address = new AddAddressSegment(segment).AddressItem;
					Print("ADDRESS ADD {0} \"{1}\" \"{2}\" note \"{3}\" at {4} {5}", address.ItemId, address.Name, address.Address, address.Note, address.Latitude, address.Longitude);
					break;

				case (int)Commands.LogisticsSegmentTypes.DeleteAddress:
					Print("ADDRESS DELETE {0}", new DeleteAddressSegment(segment).AddressId);
					break;

				case (int)Commands.LogisticsSegmentTypes.VehicleUsage:
					VehicleUsageSegment usage = new VehicleUsageSegment(segment);
					Print("VEHICLE USAGE list {0} id {1} start {2} odometer {3} fuel {4}", usage.VehicleUsageListId, usage.VehicleUsageId, usage.StartVehicleUsage, usage.Odometer, usage.TotalFuel);
					break;

				case (int)Commands.LogisticsSegmentTypes.Asset5080:
					PrintAsset(new Asset5080Segment(segment));
					break;

				case (int)Commands.DownloadSegmentTypes.RequestDownloadHeader:
					RequestDownloadHeader headerRequest = new RequestDownloadHeader(segment);
					Print("DOWNLOAD HEADER REQUEST {0} fleet {1} vehicle {2}", headerRequest.DownloadType, headerRequest.Fleet, headerRequest.Vehicle);
					if (HasDownload(headerRequest.DownloadType))
					{
						SendDownload(protocol);
					}
					break;

				case (int)Commands.DownloadSegmentTypes.RequestDownloadSegment:
					RequestDownloadSegment segmentRequest = new RequestDownloadSegment(segment);
					Print("DOWNLOAD SEGMENT REQUEST {0} {1} fleet {2} vehicle {3}", segmentRequest.DownloadType, segmentRequest.SegmentNumber, segmentRequest.Fleet, segmentRequest.Vehicle);
					if (HasDownload(segmentRequest.DownloadType))
					{
						SendSegment(protocol, segmentRequest.SegmentNumber);
					}
					break;

				case (int)Commands.DownloadSegmentTypes.RequestDownloadVerify:
					RequestDownloadVerify verifyRequest = new RequestDownloadVerify(segment);
					Print("DOWNLOAD VERIFY REQUEST {0} fleet {1} vehicle {2}", verifyRequest.DownloadType, verifyRequest.Fleet, verifyRequest.Vehicle);
					if (HasDownload(verifyRequest.DownloadType))
					{
						SendVerify(protocol);
					}
					break;

				default:
					return false;
			}
			_lastReceived = Enum.IsDefined(typeof(Commands.LogisticsSegmentTypes), segment.Type)
				? ((Commands.LogisticsSegmentTypes)segment.Type).ToString() : ((Commands.DownloadSegmentTypes)segment.Type).ToString();
			return true;
		}

		private static void PrintAsset(Asset5080Segment asset)
		{
			Print("ASSET battery {0} queue {1} storage {2} MB free {3} MB customer \"{4}\" map data \"{5}\" {6} config \"{7}\" {8} windows \"{9}\" {10} os {11}",
				asset.Battery, asset.MccQueue, asset.StorageCardCapacity, asset.StorageCardFreeSpace, asset.CustomerBuild, asset.MapDataName, asset.MapData,
				asset.ShellConfigName, asset.ShellConfig, asset.WindowsBuild, asset.WindowsBuildVersion, asset.WindowsOS);
			Print("ASSET VERSIONS Api {0} Core {1} CoreUi {2} DownloadUpdates {3} Gui {4} Iap {5} Jobs {6} Map {7} Metroview {8} PlatformCe {9} Phone {10} PreTrip {11} " +
				"Resources {12} Route {13} Screen {14} Shell {15} Sys {16} WebService {17} WinCEShell {18}",
				asset.ApiDll, asset.CoreDll, asset.CoreUiDll, asset.DownloadUpdatesDll, asset.GuiDll, asset.IapDll, asset.JobsDll, asset.MapDll, asset.MetroviewDll,
				asset.PaltfromCeDll, asset.PhoneDll, asset.PreTripDll, asset.ResourcesDll, asset.RouteDll, asset.ScreenDll, asset.ShellExe, asset.SysDll,
				asset.WebServiceDll, asset.WinCEShell);
		}

		private static string Hex(byte[] bytes)
		{
			return bytes == null || bytes.Length == 0 ? "none" : BitConverter.ToString(bytes);
		}

		private static void Print(string format, params object[] values)
		{
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, format, values));
		}

		#endregion
	}
}
