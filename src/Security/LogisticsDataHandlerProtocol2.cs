/*
 * Frames the terminal's logistics traffic to and from the MCC. Most outgoing messages are a
 * command char, a fixed header (fleet, vehicle, driver and a GPS block) and a body, which
 * SendLogisticsPacket wraps in a version/length/0x07/0x03 envelope. Incoming envelopes pass
 * through ParseDataPacket, which reassembles multi-part messages, then ParseLogisticsDataPacket,
 * which checks the mobile id and dispatches on the command char to parsers that build lists, jobs,
 * legs and question sets and post them through UISafeInvoker. The configured protocol version is
 * both the envelope's first byte and the switch between two field layouts, version 3 adding list
 * ids and presence flags. Login is a sequence: CreateLoginPacket, its ack starting 2-second
 * keep-alives, then the 'L' reply or a timeout after 15 keep-alives; the driver id set by that
 * reply goes into every later header until a logout ack clears it.
 */
using System;
using System.Collections.Generic;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.API.Routes;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.GenericProtocol;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;
using log4net;
using MelbeMex.Services.DownloadUpdates;
using MelbeMex.Sys;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO;
using MelbeMex.Sys.Services;

namespace MelbeMex.Transport.CE.Gui.Security
{
	/// <summary>
	/// Members used here without a declaration, such as MobileId, FleetId, VehicleId, GpsPosition,
	/// SetTimer, GetModel and the Safe* UI methods, come from BaseMccDataHandler; this class only
	/// decides the byte layouts and the login/keep-alive sequencing on top of them.
	/// </summary>
	public class LogisticsDataHandlerProtocol2 : BaseMccDataHandler
	{
		private static ILog _log = LogManager.GetLogger(typeof (LogisticsDataHandlerProtocol2));

		#region Fields
		/// <summary>
		/// Driver id written into every header by BuildHeaderPacket. It stays 0 until a successful
		/// login reply or a cached login sets it, and LogoutComplete sets it back to 0 when the
		/// logout ack arrives.
		/// </summary>
		private int _driverId;
		/// <summary>
		/// Fragments of the multi-part message being assembled, keyed by zero-based packet number
		/// (packet 1 is key 0). Null whenever no assembly is in progress, which is the state
		/// ParseDataPacket tests first.
		/// </summary>
		private Dictionary<int, byte[]> _receivedData;
		/// <summary>
		/// Running sum of the stored fragment lengths, used to size the combined buffer once every
		/// fragment is in. Kept equal to the sum even when a fragment arrives twice, because the
		/// old length is subtracted before the replacement is added.
		/// </summary>
		private int _multiPacketSize;
		/// <summary>
		/// Fragment count the current assembly expects. A packet carrying any other total abandons
		/// the assembly, so this value identifies which message the stored fragments belong to.
		/// </summary>
		private int _multiPacketTotal;

		/// <summary>
		/// Keep-alives sent since the login packet was acked while still waiting for the login
		/// reply. Reset when a login is sent and whenever KeepAlive gives up or a split download is
		/// running; reaching 15 ends the wait.
		/// </summary>
		private int _loginKeepAlives;
		/// <summary>
		/// Written as the first envelope byte of every outgoing packet and required as the first
		/// byte of every incoming one. The code also branches on the values 2 and 3 to choose
		/// between two body layouts.
		/// </summary>
		private byte _protocolVersion;

		/// <summary>
		/// GPS time captured when a header is built with storeValues set (login and logout),
		/// replayed by BuildGpsPacketWithStoredValues for trip answers. DateTime.MinValue means no
		/// fix was available at capture time, which makes the replayed date bytes zero.
		/// </summary>
		private DateTime _lastLoginLogoffGpsTime;
		/// <summary>
		/// Device-clock minus GPS-time offset in seconds, captured at the same moment as the field
		/// above and replayed with it; 0 when there was no fix.
		/// </summary>
		private int _lastLoginLogoffTime;

		#endregion

		public override bool ReceiveOldProtocolPacketsOnDefaultChannel 
		{
			get { return true; }
		}

		public override InterfaceType InterfaceType
		{
			get { return InterfaceType.DataTerminal; }
		}

		public override void Initialise(string name, IConfigSection configSection)
		{
			base.Initialise(name, configSection);
			this._driverId = 0;
			// A missing ProtocolVersion setting yields 3, so the version-3 layouts are the
			// default; the byte cast keeps only the low 8 bits of the configured integer.
			_protocolVersion = (byte)configSection["ProtocolVersion", 3];
		}

		#region IMobileDataReader Members

		/// <summary>
		/// Incoming envelope layout: version byte, 2-byte payload length, packet number, total
		/// packets, payload, 0x07, 0x03. Returns false on any framing error; returns true without
		/// parsing when a fragment is only stored. Otherwise it returns the inner parser's result
		/// for the single packet or for the joined payload. Example: a total of 3 means packets 1,
		/// 2 and 3 are buffered and parsed once as one payload when the last of them arrives,
		/// whatever their arrival order.
		/// </summary>
		public override bool ParseDataPacket(byte[] payloadData)
		{
			ByteStreamReader reader = new ByteStreamReader(payloadData);
			// A packet built under a different version is rejected here, not read with the wrong
			// layout; the byte is compared with the configured value, not with a fixed constant.
			if (reader.ReadByte() != _protocolVersion) // Log,staus,messages SOP
			{
				_log.Error("Invalid Logistics Packet: SOP was not found");
				return false;
			}

			int packetLength = reader.Read2ByteInteger();
			int packetNumber = reader.ReadByte();
			int totalPackets = reader.ReadByte();
			_log.InfoFormat("received logistics packet {1} of {2}, length {0} from MCC", packetLength, packetNumber, totalPackets);
			// Exactly packetLength bytes are taken as payload, so the spare and EOP checks below
			// also catch a length field that does not match the real payload size.
			byte[] data = reader.ReadBytes(packetLength);
			if (reader.ReadByte() != 0x07)	// Spare byte
			{
				_log.Error("Invalid Logistics Packet: spare byte was not found");
				return false;
			}

			if (reader.ReadByte() != 0x03) // Log,status,messages EOP
			{
				_log.Error("Invalid Logistics Packet: EOP was not found");
				return false;
			}

			// A total of 1 skips the range check because such a packet is never stored by number.
			// For any other total the number must be 1..total, since it becomes dictionary key
			// packetNumber-1 and the join loop reads keys 0..total-1; a total of 0 is always
			// rejected because no number lies in 1..0.
			if (totalPackets != 1 && (packetNumber < 1 || packetNumber > totalPackets))
			{
				_log.ErrorFormat("Invalid Logistics Packet: packet number {0} out of range for total {1}", packetNumber, totalPackets);
				return false;
			}

			// True means data now holds a complete message that must be parsed; false means it was
			// only stored as a fragment.
			bool newPacket = true;
			if (_receivedData!=null)
			{
				// The same total as the open assembly is taken to mean the same message, so this
				// fragment joins it.
				if (totalPackets == _multiPacketTotal)
				{
					byte[] previous;
					// A repeated fragment replaces the earlier copy. Example: fragments of 100 and
					// 80 bytes give size 180; a resent second fragment of 90 bytes gives 180 - 80
					// + 90 = 190, which matches what is now stored.
					if (_receivedData.TryGetValue(packetNumber - 1, out previous))
					{
						_multiPacketSize -= previous.Length;
					}
					_receivedData[packetNumber-1] = data;
					_multiPacketSize += data.Length;
					// Because keys are limited to 0..total-1, reaching Count == total means every
					// slot is filled and the loop below can read each key in order.
					if (_receivedData.Count == _multiPacketTotal)
					{
						// Example: fragments of 100, 100 and 40 bytes give a 240-byte buffer,
						// filled in key order 0, 1, 2 at offsets 0, 100 and 200.
						data = new byte[_multiPacketSize];
						int dataPos = 0;
						for (int i = 0; i < totalPackets; i++)
						{
							Array.Copy(_receivedData[i], 0, data, dataPos, _receivedData[i].Length);
							dataPos += _receivedData[i].Length;
						}                     

						// Clearing the dictionary lets the next packet start a fresh assembly
						// instead of being matched against this finished one.
						_receivedData = null;
					}
					else
					{
						// Still waiting for fragments: nothing is parsed and the method returns
						// true.
						newPacket = false;
					}
				}
				else
				{
					// A different total abandons the partial message, and its fragments are lost.
					// A single-packet message then falls through with newPacket still true and is
					// parsed at once; a multi-part one starts a new assembly with this fragment.
					_log.ErrorFormat("creating multipacket packet payload size {0}, received packet with total size {1}", _multiPacketTotal, totalPackets);
					_receivedData = null;
					if (totalPackets != 1)
					{
						newPacket = false;
						_receivedData = new Dictionary<int, byte[]>(totalPackets);
						_receivedData[packetNumber - 1] = data;
						_multiPacketSize = data.Length;
						_multiPacketTotal = totalPackets;
					}
				}
			}
			else if (totalPackets != 1)
			{
				newPacket = false;
				_receivedData = new Dictionary<int, byte[]>(totalPackets);
				_receivedData[packetNumber-1] = data;
				_multiPacketSize = data.Length;
				_multiPacketTotal = totalPackets;
			}
			// A stored fragment returns true so it counts as accepted, even though nothing has
			// been parsed yet.
			return newPacket ? ParseLogisticsDataPacket(data) : true;
		}
		

		/// <summary>
		/// Offset 3 of an outgoing payload is the first byte after the version byte and the 2-byte
		/// length that CreateLogisticsHeader writes, which is the command char. The result is true
		/// for every command except the login ack 'I' and the keep-alive 'R'.
		/// </summary>
		public override bool AcknowledgeReceived(IMccPacket packet)
		{
			bool sendNext = false;
			byte[] data = packet.Payload;
			_log.DebugFormat("Ack received: {0}", data[3]);
			if (data[3] == 'I')	// Ack received for Login packet
			{
				// A login ack does not complete the login; the reply comes later as an 'L' packet.
				// Switching state here makes KeepAlive poll every 2 s and count attempts until
				// ParseLoginResponse resets the state.
				this.AwaitingLoginResponse = MccDataHandlerLoginStatus.AWAITING_KEEPALIVE_ACK;
				KeepAlive();
			}
			else if (data[3] == 'O')	// Ack received for logout packet
			{
				// Logout takes effect only when the MCC acks it: status, login data and driver id
				// are cleared here, not in Logout.
				LogoutComplete();
				sendNext = true;
			}
			else if (data[3] != 'R')
			{
				sendNext = true;
			}
			return sendNext;
		}

		/// <summary>
		/// Uses the command char at offset 3 to decide what follows a failed payload. Only a failed
		/// login notifies the UI; a failed keep-alive is only logged; any other command returns
		/// true.
		/// </summary>
		public override bool PayloadRetryFail (IMccPacket packet)
		{
			bool sendNext = false;
			byte[] data = packet.Payload;
			if (data[3] == 'I')	// Login packet failed
			{
				this.AwaitingLoginResponse = MccDataHandlerLoginStatus.NOT_LOGIN;
				// Outside cached-login processing the UI is told there is no MCC connection.
				// During cached login the method returns true instead, so the UI is not told.
				if (!IsLoginCacheBeingProcessed)
				{
					_log.Debug("Payload Data failed for login, fire No_MCC_Con event");
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeLoginStatusChanged), new object[] {false, NO_MCC_CONNECTION});
				}
				else
				{
					_log.Debug("Payload Data failed for login, resend cached login");
					sendNext = true;
				}
			}
			else if (data[3] == 'R')	// Keep alive, just fail packet
			{
				_log.ErrorFormat("No Reply from MCC for message cmd {0}", (char)data[3]);
			}
			else
			{
				_log.ErrorFormat("No Reply from MCC for message cmd {0}, retry", (char)data[3]);
				sendNext = true;
			}
			return sendNext;
		}

		/// <summary>
		/// Keep-alives are recognised by the 'R' command char that KeepAlive writes after the
		/// envelope header.
		/// </summary>
		public override bool IsKeepAlive(IMccPacket packet)
		{
			if (packet.Payload[3] == 'R')
			{
				return true;
			}
			return false;
		}

		#endregion

		#region IMobileDataSender Members

		/// <summary>
		/// Requires a nonzero MobileId. username and password must be decimal numbers: int.Parse
		/// and ushort.Parse throw for other text, and a PIN above 65535 overflows. After the header
		/// the body carries driver id, PIN, unit id, build, a hardware-type value, hardware
		/// version, odometer, fuel, then the id/version of every cached list, so the MCC sees which
		/// lists the terminal already holds.
		/// </summary>
		protected override void CreateLoginPacket(string username, string password, int odometer, bool terminalLogin)
		{
			if (MobileId == 0)
			{
				throw new Exception("Mcc not initialised, can't login");
			}
			_log.DebugFormat("Sending Login packet to the MCC for user {0}", username);
			int driverId = int.Parse(username);

			// Stores the parsed number, so a user name of "007" becomes "7"; later code compares
			// list owners against this string and parses it back to an int.
			UserName = driverId.ToString();
			this.AwaitingLoginResponse = MccDataHandlerLoginStatus.AWAITNG_LOGIN_REPLY;
			ByteStreamWriter writer = new ByteStreamWriter();
			// storeValues makes the GPS block remember its time and clock offset, which trip
			// answers later replay.
			BuildHeaderPacket(writer, 'I', true, false);
			writer.Write4ByteInteger(driverId);
			ushort pin = ushort.Parse(password);
			writer.Write2ByteInteger(pin);

			IStatusModel model = GetModel("Status") as IStatusModel;

			int unitId = 0;
			// Unit id is the digits after the first three characters of the serial number; for
			// example "ABC12345" gives 12345. A shorter or non-numeric serial leaves 0 because
			// every exception is swallowed.
			try
			{
				unitId = int.Parse(model.SerialNumber.Substring(3));
			}
			catch
			{
			}
			writer.Write4ByteInteger(unitId);
			writer.WriteByte((byte) model.CustomerBuild.BuildMajor);
			writer.WriteByte((byte) model.CustomerBuild.BuildMinor);

			// Writes one 4-byte value chosen by hardware type. Both LPA types write the same
			// value, and EPIC writes the same value as any other type.
			switch(Utility.HardwareType)
			{
				case Utility.HardwareTypes.LPA1_0_to_LPA3_1:
					writer.Write4ByteInteger(4000);
					break;
				case Utility.HardwareTypes.LPA3_2_and_higher:
					writer.Write4ByteInteger(4000);
					break;
				case Utility.HardwareTypes.EPIC:
					writer.Write4ByteInteger(5080);
					break;
				default:
					writer.Write4ByteInteger(5080);
					break;
			}


			writer.WriteByte((byte)model.HardwareVersionMajor);
			writer.WriteByte((byte)model.HardwareVersionMinor);
			writer.Write4ByteInteger(odometer);
			writer.Write4ByteInteger(model.TotalFuel);
			writer.Write2ByteInteger(0);

			// Each missing model or service writes zeros or -1 in the same slots, so every later
			// field keeps its offset whether or not the model exists.
			IPhoneModel phoneModel = GetModel("Phone") as IPhoneModel;
			if (phoneModel != null)
			{
				writer.Write4ByteInteger(phoneModel.FleetPhoneBookId.Version);
				writer.Write4ByteInteger(phoneModel.GetDriversPhoneBookId(driverId).Version);
			}
			else
			{
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
			}
			// Version 3 sends id and version for every list, while version 2 sends only the
			// version for delay, reject, pallet, trailer and vehicle-usage lists. The null-model
			// branch matches this: version 3 writes 5 + 9 = 14 zeros and version 2 writes 9, the
			// same counts the branch above writes.
			IJobsModel jobsModel = GetModel("Jobs") as IJobsModel;
			if (jobsModel!=null)
			{
				writer.Write4ByteInteger(jobsModel.Divisions.Id.Id);
				writer.Write4ByteInteger(jobsModel.Divisions.Id.Version);
				if (_protocolVersion == 3)
				{
					writer.Write4ByteInteger(jobsModel.DelayReasons.Id.Id);
				}
				writer.Write4ByteInteger(jobsModel.DelayReasons.Id.Version);
				if (_protocolVersion == 3)
				{
					writer.Write4ByteInteger(jobsModel.RejectReasons.Id.Id);
				}
				writer.Write4ByteInteger(jobsModel.RejectReasons.Id.Version);
				if (_protocolVersion == 3)
				{
					writer.Write4ByteInteger(jobsModel.PalletTypes.Id.Id);
				}
				writer.Write4ByteInteger(jobsModel.PalletTypes.Id.Version);
				if (_protocolVersion == 3)
				{
					writer.Write4ByteInteger(jobsModel.Trailers.Id.Id);
				}
				writer.Write4ByteInteger(jobsModel.Trailers.Id.Version);
				if (_protocolVersion == 3)
				{
					writer.Write4ByteInteger(jobsModel.VehicleUsages.Id.Id);
				}
				writer.Write4ByteInteger(jobsModel.VehicleUsages.Id.Version);
				writer.Write4ByteInteger(jobsModel.PredefinedMessages.Id.Id);
				writer.Write4ByteInteger(jobsModel.PredefinedMessages.Id.Version);
			}
			else
			{
				if (_protocolVersion == 3)
				{
					writer.Write4ByteInteger(0);
					writer.Write4ByteInteger(0);
					writer.Write4ByteInteger(0);
					writer.Write4ByteInteger(0);
					writer.Write4ByteInteger(0);
				}
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
			}

			// Pre-trip and post-trip question sets are looked up as services by name, not as
			// models, and both are read through IPreTripService.
			IPreTripService preTrip = ServicesList.Instance["PreTrip"] as IPreTripService;
			if (preTrip != null)
			{
				writer.Write4ByteInteger(preTrip.QuestionsId);
				writer.Write4ByteInteger(preTrip.QuestionsVersion);
			}
			else
			{
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
			}

			IPreTripService postTrip = ServicesList.Instance["PostTrip"] as IPreTripService;
			if (postTrip != null)
			{
				writer.Write4ByteInteger(postTrip.QuestionsId);
				writer.Write4ByteInteger(postTrip.QuestionsVersion);
			}
			else
			{
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
			}

			if (jobsModel!=null)
			{
				writer.Write4ByteInteger(jobsModel.PickupQuestions.Id.Id);
				writer.Write4ByteInteger(jobsModel.PickupQuestions.Id.Version);
				writer.Write4ByteInteger(jobsModel.DeliveryQuestions.Id.Id);
				writer.Write4ByteInteger(jobsModel.DeliveryQuestions.Id.Version);
				writer.Write4ByteInteger(jobsModel.FuelStations.Id.Id);
				writer.Write4ByteInteger(jobsModel.FuelStations.Id.Version);
			}
			else
			{
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
				writer.Write4ByteInteger(0);
			}

			// A missing address model writes -1 rather than the 0 used for other absent lists.
			IAddressModel addressModel = GetModel("Address") as IAddressModel;
			if (addressModel != null)
			{
				writer.Write4ByteInteger(addressModel.FleetAddressListId.Version);
				writer.Write4ByteInteger(addressModel.GetDriverAddressListId(driverId).Version);
			}
			else
			{
				writer.Write4ByteInteger(-1);
				writer.Write4ByteInteger(-1);
			}
            
			if (jobsModel!=null)
			{
				// If the stored fleet email list belongs to another fleet, an empty list is posted
				// to the UI and version 0 is sent.
				if (jobsModel.FleetEmailAddressList.Id.Id == FleetId)
				{
					writer.Write4ByteInteger(jobsModel.FleetEmailAddressList.Id.Version);
				}
				else
				{
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeFleetEmailChanged), new object[] { new List(ListTypes.PermanentFleetEmailAddresses), 0});
					writer.Write4ByteInteger(0);
				}
				// The driver email list owner id is compared as a string with the normalised
				// UserName; id 7 matches user "7".
				if (jobsModel.DriverEmailAddressList.Id.Id.ToString() == UserName)
				{
					writer.Write4ByteInteger(jobsModel.DriverEmailAddressList.Id.Version);
				}
				else
				{
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeDriverEmailChanged), new object[] { new List(ListTypes.PermanentDriverEmailAddresses), 0 });
					writer.Write4ByteInteger(0);
				}
			}
			else
			{
				writer.Write4ByteInteger(-1);
				writer.Write4ByteInteger(-1);
			}
			byte[] data = writer.ToByteArray();
			// The counter restarts before the packet goes out, so an earlier login attempt's
			// keep-alives do not shorten this one's wait.
			_loginKeepAlives = 0;
			this.SendLogisticsPacket(data, MCCPacketType.DataTermLogonMessage);
		}



		/// <summary>
		/// Requires a nonzero MobileId. The body is odometer, total fuel and two zero bytes after a
		/// header built with storeValues, which refreshes the stored GPS time. Status and driver id
		/// are cleared only when the ack arrives in AcknowledgeReceived.
		/// </summary>
		public override void Logout(int odometer)
		{
			if (this.MobileId == 0)
			{
				throw new Exception("Mcc not initialised, Can't logout");
			}
			this.AllowFreeDial = false;

			_log.Debug("Sending Logout packet to the MCC");
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'O', true, false);
			IStatusModel model = GetModel("Status") as IStatusModel;

			writer.Write4ByteInteger(odometer);
			writer.Write4ByteInteger(model.TotalFuel);
			int unitId = 0;
			try
			{
				unitId = int.Parse(model.SerialNumber.Substring(3));
			}
			catch
			{
			}
			writer.Write2ByteInteger(0);

			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermLogoffMessage);
		}

		/// <summary>
		/// Sends an 'R' header followed by 'J', then re-arms the timer. While a login reply is
		/// awaited it polls every 2 s. The 15th keep-alive after the login ack gives up, which
		/// happens after 14 re-armed 2 s timers, about 28 s. Otherwise it waits
		/// KeepAliveMilliSeconds.
		/// </summary>
		protected override void KeepAlive()
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'R');
            writer.WriteChar('J');
			byte[] data = writer.ToByteArray();
			_log.Debug("Sending Keep Alive message to MCC");
			SendLogisticsPacket(data, MCCPacketType.DataTermKeepAliveMessage);
			if (AwaitingLoginResponse == MccDataHandlerLoginStatus.AWAITING_KEEPALIVE_ACK)
			{
				_loginKeepAlives ++;
				// During a split download the counter returns to 0 on every call, so the login
				// wait cannot time out while downloading.
				if (IsDownloadingSplitPacket)
				{
					// don't send no_mcc_con event if downloading more messages to follow
					_loginKeepAlives = 0;
				}
				if (_loginKeepAlives < 15)
				{
					SetTimer(2000, KEEP_ALIVE_COOKIE);
				}
				else
				{
					// On timeout without a cached login the UI gets a no-connection event and the
					// handler returns to the normal keep-alive interval. With a cached login it
					// calls Resend instead and arms no timer here.
					if (!IsLoginCacheBeingProcessed)
					{
						_log.Debug("login keepAlive time out, fire NO_MCC_CON event");
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeLoginStatusChanged), new object[] { false, NO_MCC_CONNECTION });
						SetTimer(KeepAliveMilliSeconds, KEEP_ALIVE_COOKIE);
						LoginPacketAcked();
						_loginKeepAlives = 0;
					}
					else
					{
						_log.Debug("login keepAlive time out, set timer");
						_loginKeepAlives = 0;
						Resend();
					}
				}
			}
			else
			{
				SetTimer(KeepAliveMilliSeconds, KEEP_ALIVE_COOKIE);
			}
		}

		/// <summary>
		/// The header replays the GPS time and offset stored at login or logout instead of the
		/// current ones. The byte after the header is 0x00 for pre-trip and 0x01 for post-trip;
		/// answers and signature follow.
		/// </summary>
		public override void SendTripAnswers(AnsweredQuestions answers, bool preTrip)
		{
			_log.Debug("Sending PreTrip response packet to the MCC");
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'P', false, true);
			if (preTrip)
			{
				writer.WriteByte(0x00);
			}
			else
			{
				writer.WriteByte(0x01);
			}
			WriteQuestionAnswers(answers, writer);
			WriteSignature(answers, writer);
			byte[] data = writer.ToByteArray();
			if (preTrip)
			{
				SendLogisticsPacket(data, MCCPacketType.DataTermPreTripCheckCompletedMessage);
			}
			else
			{
				SendLogisticsPacket(data, MCCPacketType.DataTermPostTripCheckCompletedMessage);
			}
		}

		/// <summary>
		/// The call type becomes one char; any type not listed writes no char, so callTime then
		/// directly follows the header. callTime goes out in 2 bytes and both strings end with the
		/// 0x12 delimiter the parsers also use. smsMessage is not written.
		/// </summary>
		public override void SendPhoneCallReport(PhoneCallTypes callType, int callTime, string phoneNumber, string simCardNumber, string smsMessage)
		{
			_log.DebugFormat("Sending Phone call report to the MCC. CallType:{0}, time:{1}, phoneNumber{2}", callType, callTime, phoneNumber);
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'K');
			switch (callType)
			{
				case PhoneCallTypes.InboundCallStarted:
					writer.WriteChar('I');
					break;
				case PhoneCallTypes.Pending:
					writer.WriteChar('P');
					break;
				case PhoneCallTypes.OutboundCall:
					writer.WriteChar('O');
					break;
				case PhoneCallTypes.TimeAddedQuickDial:
					writer.WriteChar('T');
					break;
				case PhoneCallTypes.SMSSent:
					writer.WriteChar('S');
					break;
			}
			writer.Write2ByteInteger(callTime);
			writer.WriteASCIIStringDelimited(phoneNumber, -1, (byte)0x12);
			writer.WriteASCIIStringDelimited(simCardNumber, -1, (byte)0x12);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermCallLogMessage);
		}

		/// <summary>
		/// Money and volume go out as truncated fixed-point integers. Example: a price of 1.25
		/// gives 125, or 1250 under version 3; 40.5 litres gives 4050; a total of 50.625 gives 5062
		/// because the cast drops the fraction. The odometer comes from the parameter, but fuel
		/// from the status model.
		/// </summary>
		public override void SendFuelReport(int listId, int listVersion, int fuelStationId, float pricePerLitre, float numberOfLitres, float totalCost, int odometer)
		{
			_log.Debug("Sending Fuel Report to the MCC");
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'E');
			writer.Write4ByteInteger(listId);
			writer.Write4ByteInteger(listVersion);
			writer.Write4ByteInteger(fuelStationId);
			int cost = (int) (pricePerLitre*100);
			if (_protocolVersion == 3)
			{
				cost = (int)(pricePerLitre* 1000);
			}
			writer.Write4ByteInteger(cost);
			cost = (int) (numberOfLitres*100);
			writer.Write4ByteInteger(cost);
			cost = (int) (totalCost*100);
			writer.Write4ByteInteger(cost);
			
			IStatusModel model = GetModel("Status") as IStatusModel;
			writer.Write4ByteInteger(odometer);
			writer.Write4ByteInteger(model.TotalFuel);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermFuelTankFillMessage);
		}

		/// <summary>
		/// Every driver-message send uses command 'M'. The char after the header selects the kind:
		/// R read, A reply, P predefined, F free text, E email, J job alert; the MCC receipt sent
		/// by ParseDriverMessage uses C.
		/// </summary>
		public override void MessageRead(int id)
		{
			_log.Debug("Sending message read to the MCC");
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'M');
			writer.WriteChar('R');
			writer.Write4ByteInteger(id);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermMessageAcceptedMessage);
		}

		public override void ReplyToMessage(int id, string message)
		{
			_log.Debug("Sending message reply to the MCC");
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'M');
			writer.WriteChar('A');
			writer.Write4ByteInteger(id);
			// Text is written up to the 0x12 delimiter, so that byte cannot appear inside the
			// message.
			writer.WriteASCIIStringDelimited(message, -1, (byte)0x12);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermFreeFormatMessage);
		}

		public override void SendPreDefined(int listId, int version, int id)
		{
			_log.Debug("Sending predefiend message to the MCC");
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'M');
			writer.WriteChar('P');
			writer.Write4ByteInteger(listId);
			writer.Write4ByteInteger(version);
			writer.Write4ByteInteger(id);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermPredefinedMessage);
		}

		public override void SendMessage(string message)
		{
			_log.Debug("Sending free form message to the MCC");
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'M');
			writer.WriteChar('F');
			writer.WriteASCIIStringDelimited(message, -1, (byte)0x12);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermFreeMessage);
		}

		public override void SendEmail(string emailAddress, string message)
		{
			_log.Debug("Sending email message to the MCC");
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'M');
			writer.WriteChar('E');
			writer.WriteASCIIStringDelimited(emailAddress, -1, (byte)0x12);
			writer.WriteASCIIStringDelimited(message, -1, (byte)0x12);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermEmailMessage);
		}

		/// <summary>
		/// The leg id is cast to one byte, so values above 255 keep only their low 8 bits; legType
		/// is not written.
		/// </summary>
		public override void SendJobAlertMessage(EMailFlag emailFlag, int dispatchId, int legId, LegTypes legType)
		{
			_log.DebugFormat("Sending Job Alert {0} to the MCC for dispatch {1}, leg {2}", emailFlag, dispatchId, legId);
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'M');
			writer.WriteChar('J');
			writer.WriteByte((byte) emailFlag);
			writer.Write4ByteInteger(dispatchId);
			writer.WriteByte((byte) legId);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermMailJobAlertMessage);
		}

		/// <summary>
		/// The arrive type becomes one char: A arrived, a departed, D delayed, P phone; any other
		/// value writes none. A fixed -1 fills the 4-byte slot after the dispatch id, and odometer
		/// and fuel come from the status model.
		/// </summary>
		public override void SendArriveSitePacket(int dispatchId, int legId, ArriveTypes arrive, LegTypes legType)
		{
			_log.DebugFormat("Sending ArriveSite to the MCC for dispatchId {0}, leg {1}, arrive {2}", dispatchId, legId, arrive);
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'A');
			switch (arrive)
			{
				case ArriveTypes.Arrived:
					writer.WriteChar('A');
					break;
				case ArriveTypes.Departed:
					writer.WriteChar('a');
					break;
				case ArriveTypes.Delayed:
					writer.WriteChar('D');
					break;
				case ArriveTypes.Phone:
					writer.WriteChar('P');
					break;
			}
			writer.Write4ByteInteger(dispatchId);
			writer.Write4ByteInteger(-1);
			writer.WriteByte((byte) legId);
			IStatusModel model = GetModel("Status") as IStatusModel;
			writer.Write4ByteInteger(model.Odometer);
			writer.Write4ByteInteger(model.TotalFuel);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermArriveAtSiteMessage);
		}

		public override void SendNonDrivingWork(bool started, DateTime eventTime)
		{
		}

		/// <summary>
		/// A started break builds the header against breakTime, so the offset in the GPS block is
		/// breakTime minus GPS time; a finished break measures against the current clock.
		/// </summary>
		public override void SendLunchBreak(bool started, DateTime breakTime)
		{
			_log.Debug("Sending LunchBreak to the MCC");
			ByteStreamWriter writer = new ByteStreamWriter();
			if (started)
			{
				BuildHeaderPacket(writer, 'F', false, false, breakTime);
				writer.WriteChar('S');
			}
			else
			{
				BuildHeaderPacket(writer, 'F');
				writer.WriteChar('F');
			}
			IStatusModel model = GetModel("Status") as IStatusModel;

			writer.Write4ByteInteger(model.Odometer);
			writer.Write4ByteInteger(model.TotalFuel);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermLunchBreakMessage);
		}

		/// <summary>
		/// Uses command 'S' sub-command 'R', and a fixed -1 follows the dispatch id as in the other
		/// 'S' packets.
		/// </summary>
		public override void SendJobReadByDriver(int dispatchId)
		{
			_log.DebugFormat("Sending Driver read job to the MCC, dispatch {0}", dispatchId);
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'S');
			writer.WriteChar('R');
			writer.Write4ByteInteger(dispatchId);
			writer.Write4ByteInteger(-1);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermDriverAcceptanceMessage);
		}

		/// <summary>
		/// Any leg type other than Pickup is sent with the delivery layout.
		/// </summary>
		public override void SendLegCompleted(ILeg leg)
		{
			if (leg.LegType == LegTypes.Pickup)
			{
				SendPickupLegCompleted(leg);
			}
			else
			{
				SendDeliveryLegCompleted(leg);
			}
		}

		/// <summary>
		/// Expects CompletedActions[0] to be a pallet pickup and [1] a question action; other types
		/// make the casts throw InvalidCastException. Version 2 writes fixed fields. Version 3 puts
		/// a presence byte before each optional section, 0x01 followed by the data or 0x00 alone.
		/// Pallets are 0x0a-tagged type and count entries ended by 0x0b.
		/// </summary>
		private void SendPickupLegCompleted(ILeg leg)
		{
			_log.DebugFormat("Sending Pickup leg complete to the MCC, dispatch {0}, leg {1}", leg.DispatchId, leg.LegNumber);
			IStatusModel model = GetModel("Status") as IStatusModel;
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'S');
			writer.WriteChar('P');
			writer.Write4ByteInteger(leg.DispatchId);
			writer.Write4ByteInteger(-1);
			writer.Write4ByteInteger(-1);

			PalletsPickupCompletedAction pickup = (PalletsPickupCompletedAction) leg.CompletedActions[0];
			PalletsQuestionCompletedAction question = (PalletsQuestionCompletedAction) leg.CompletedActions[1];
			if (_protocolVersion == 2)
			{
				writer.Write4ByteInteger(pickup.DivisionId);
				writer.Write4ByteInteger(question.DelayReasonId);
				writer.Write4ByteInteger(model.Odometer);
				writer.Write4ByteInteger(model.TotalFuel);
			}
			else
			{
				writer.WriteByte(0x00);
				if (question.DelayReasonId > 0)
				{
					writer.WriteByte(0x01);
					writer.Write4ByteInteger(question.DelayListId.Id);
					writer.Write4ByteInteger(question.DelayListId.Version);
					writer.Write4ByteInteger(question.DelayReasonId);
				}
				else
				{
					writer.WriteByte(0x00);
				}
				// Odometer and fuel are sent only if either is above zero; when both are 0 the
				// section is a single 0x00.
				if ((model.Odometer>0)||(model.TotalFuel>0))
				{
					writer.WriteByte(0x01);
					writer.Write4ByteInteger(model.Odometer);
					writer.Write4ByteInteger(model.TotalFuel);
				}
				else
				{
					writer.WriteByte(0x00);
				}
			}

			if (question.HasDocumentation)
			{
				writer.WriteByte(0x01);
			}
			else
			{
				writer.WriteByte(0x00);
			}

			if (_protocolVersion == 2)
			{
				foreach (PalletLoad pallet in pickup.Pallets)
				{
					writer.WriteByte(0x0a);
					writer.Write4ByteInteger(pallet.PalletType);
					// Counts are cast to one byte, so 300 pallets would go out as 44.
					writer.WriteByte((byte) pallet.Count);
				}
				writer.WriteByte(0x0b);

				WriteQuestionAnswers(question.AnsweredQuestions, writer);
			}
			else
			{
				// Pallets are sent only when the pickup names a pallet list; otherwise the whole
				// pallet section, entries included, is one 0x00.
				if (pickup.PalletListId.Id > 0 || pickup.PalletListId.Version > 0)
				{
					writer.WriteByte(0x01);
					writer.Write4ByteInteger(pickup.PalletListId.Id);
					writer.Write4ByteInteger(pickup.PalletListId.Version);
					foreach (PalletLoad pallet in pickup.Pallets)
					{
						writer.WriteByte(0x0a);
						writer.Write4ByteInteger(pallet.PalletType);
						writer.WriteByte((byte)pallet.Count);
					}
					writer.WriteByte(0x0b);
				}
				else
				{
					writer.WriteByte(0x00);
				}

				// Answers are sent only when a question list is identified and at least one answer
				// exists; either case alone writes 0x00.
				if (question.AnsweredQuestions.QuestionListId.Id > 0 || question.AnsweredQuestions.QuestionListId.Version > 0)
				{
					if (question.AnsweredQuestions.Answers.Count > 0)
					{
						writer.WriteByte(0x01);
						WriteQuestionAnswers(question.AnsweredQuestions, writer);
					}
					else
					{
						writer.WriteByte(0x00);
					}
				}
				else
				{
					writer.WriteByte(0x00);
				}
			}


			// The signature block is written in both protocol versions, with three bytes even when
			// there is no signature.
			WriteSignature(question.AnsweredQuestions, writer);

			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermLegCompletionMessage);
		}

		/// <summary>
		/// Like the pickup layout but with the leg number byte, a return-rejected flag, reject
		/// reasons and four pallet groups: delivered (0x0a/0x0b), rejected (0x0e/0x0f), exchanged
		/// and returned (both 0x0c/0x0d). Actions must be at [0] a pallet delivery and [1] a
		/// question action.
		/// </summary>
		private void SendDeliveryLegCompleted(ILeg leg)
		{
			_log.DebugFormat("Sending Delivery leg complete to the MCC, dispatch {0}, leg {1}", leg.DispatchId, leg.LegNumber);
			IJobsModel jobs = GetModel("Jobs") as IJobsModel;
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'S');
			writer.WriteChar('d');
			writer.Write4ByteInteger(leg.DispatchId);
			writer.Write4ByteInteger(-1);
			writer.Write4ByteInteger(-1);
			writer.WriteByte((byte) leg.LegNumber);

			PalletsDeliveryCompletedAction delivery = (PalletsDeliveryCompletedAction) leg.CompletedActions[0];
			PalletsQuestionCompletedAction question = (PalletsQuestionCompletedAction) leg.CompletedActions[1];
			if (delivery.IsReturnRejectedItemsLeg)
			{
				writer.WriteByte(0x01);
			}
			else
			{
				writer.WriteByte(0x00);
			}
			if (_protocolVersion == 2)
			{
				writer.Write4ByteInteger(question.DelayReasonId);
				writer.Write4ByteInteger(delivery.RejectReasonId);
				IStatusModel model = GetModel("Status") as IStatusModel;

				writer.Write4ByteInteger(model.Odometer);
				writer.Write4ByteInteger(model.TotalFuel);
				writer.WriteASCIIStringDelimited(question.Pod, -1, (byte)0x12);
				foreach (PalletLoad pallet in delivery.Pallets)
				{
					writer.WriteByte(0x0a);
					writer.Write4ByteInteger(pallet.PalletType);
					writer.WriteByte((byte) pallet.Count);
				}
				writer.WriteByte(0x0b);

				foreach (PalletLoad pallet in delivery.RejectedPallets)
				{
					writer.WriteByte(0x0e);
					writer.Write4ByteInteger(pallet.PalletType);
					writer.WriteByte((byte) pallet.Count);
				}
				writer.WriteByte(0x0f);
				writer.WriteASCIIStringDelimited(delivery.ExchangedPalletsOrderNumber, -1, (byte)0x12);
				foreach (PalletLoad pallet in delivery.ExchangedPallets)
				{
					writer.WriteByte(0x0c);
					writer.Write4ByteInteger(pallet.PalletType);
					writer.WriteByte((byte) pallet.Count);
				}
				writer.WriteByte(0x0d);

				// Version 2 writes 0x01 when there are no returned pallets and 0x00 otherwise; the
				// loop after it always writes the end marker.
				if (delivery.ReturnedPallets.Count == 0)
				{
					writer.WriteByte(0x01);
				}
				else
				{
					writer.WriteByte(0x00);
				}
				foreach (PalletLoad pallet in delivery.ReturnedPallets)
				{
					writer.WriteByte(0x0c);
					writer.Write4ByteInteger(pallet.PalletType);
					writer.WriteByte((byte) pallet.Count);
				}
				writer.WriteByte(0x0d);

				WriteQuestionAnswers(question.AnsweredQuestions, writer);
			}
			else
			{
				if (question.DelayReasonId > 0)
				{
					writer.WriteByte(0x01);
					writer.Write4ByteInteger(question.DelayListId.Id);
					writer.Write4ByteInteger(question.DelayListId.Version);
					writer.Write4ByteInteger(question.DelayReasonId);
				}
				else
				{
					writer.WriteByte(0x00);
				}
				if (delivery.RejectReasonId > 0)
				{
					writer.WriteByte(0x01);
					writer.Write4ByteInteger(delivery.RejectListId.Id);
					writer.Write4ByteInteger(delivery.RejectListId.Version);
					writer.Write4ByteInteger(delivery.RejectReasonId);
				}
				else
				{
					writer.WriteByte(0x00);
				}
				IStatusModel model = GetModel("Status") as IStatusModel;
				if (model.Odometer > 0 || model.TotalFuel>0)
				{
					writer.WriteByte(0x01);
					writer.Write4ByteInteger(model.Odometer);
					writer.Write4ByteInteger(model.TotalFuel);
				}
				else
				{
					writer.WriteByte(0x00);
				}
				// The proof-of-delivery text is sent only when non-empty; null or "" writes 0x00.
				if (question.Pod != null && question.Pod.Length > 0)
				{
					writer.WriteByte(0x01);
					writer.WriteASCIIStringDelimited(question.Pod, -1, (byte)0x12);
				}
				else
				{
					writer.WriteByte(0x00);
				}
				// Under version 3, delivered, rejected, exchanged and returned pallets are all
				// sent only inside this section, so a delivery without a pallet list sends none of
				// them.
				if (delivery.PalletListId.Id > 0 || delivery.PalletListId.Version > 0)
				{
					writer.WriteByte(0x01);
					writer.Write4ByteInteger(delivery.PalletListId.Id);
					writer.Write4ByteInteger(delivery.PalletListId.Version);
					foreach (PalletLoad pallet in delivery.Pallets)
					{
						writer.WriteByte(0x0a);
						writer.Write4ByteInteger(pallet.PalletType);
						writer.WriteByte((byte)pallet.Count);
					}
					writer.WriteByte(0x0b);

					foreach (PalletLoad pallet in delivery.RejectedPallets)
					{
						writer.WriteByte(0x0e);
						writer.Write4ByteInteger(pallet.PalletType);
						writer.WriteByte((byte)pallet.Count);
					}
					writer.WriteByte(0x0f);
					if (delivery.ExchangedPallets.Count>0)
					{
						writer.WriteByte(0x01);
						writer.WriteASCIIStringDelimited(delivery.ExchangedPalletsOrderNumber, -1, (byte) 0x12);
						foreach (PalletLoad pallet in delivery.ExchangedPallets)
						{
							writer.WriteByte(0x0c);
							writer.Write4ByteInteger(pallet.PalletType);
							writer.WriteByte((byte) pallet.Count);
						}
						writer.WriteByte(0x0d);
					}
					else
					{
						writer.WriteByte(0x00);
					}
					// Returned pallets follow a 0x01 only when there are any, the reverse of the
					// version-2 flag.
					if (delivery.ReturnedPallets.Count == 0)
					{
						writer.WriteByte(0x00);
					}
					else
					{
						writer.WriteByte(0x01);
						foreach (PalletLoad pallet in delivery.ReturnedPallets)
						{
							writer.WriteByte(0x0c);
							writer.Write4ByteInteger(pallet.PalletType);
							writer.WriteByte((byte) pallet.Count);
						}
						writer.WriteByte(0x0d);
					}
				}
				else
				{
					writer.WriteByte(0x00);
				}

				if (question.AnsweredQuestions.QuestionListId.Id > 0 || question.AnsweredQuestions.QuestionListId.Version > 0)
				{
					if (question.AnsweredQuestions.Answers.Count > 0)
					{
						writer.WriteByte(0x01);
						WriteQuestionAnswers(question.AnsweredQuestions, writer);
					}
					else
					{
						writer.WriteByte(0x00);
					}
				}
				else
				{
					writer.WriteByte(0x00);
				}
			}
			WriteSignature(question.AnsweredQuestions, writer);

			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermLegCompletionMessage);
		}

		public override void SendListRequest(ListId listId)
		{
		}

		public override void SendLegActionCompleted(ICompetedAction completedAction, int dispatchId, int legId)
		{
		}

		public override void SendCreateNewLeg(ILeg leg, int customerId, ListId customerListId)
		{
		}

		public override void SendLegActionStatusChanged(ILegAction legAction, int dispatchId)
		{
		}

		/// <summary>
		/// The ESN bytes are appended with no length prefix; ParseTrailerQuery reads a fixed 6
		/// bytes for the reply.
		/// </summary>
		public override void SendTrailerQuery(int trailerId, byte[] esn)
		{
			_log.DebugFormat("Sending Trailer Query for id {0} to the MCC", trailerId);
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer,'V');
			writer.WriteChar('Q');
			writer.Write4ByteInteger(trailerId);
			writer.WriteByteArray(esn);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermTrailerQueryMessage);
		}

		public override void NewDriverAddress(AddressItem entry)
		{
			_log.DebugFormat("Sending Driver Address Update for id {0} to the MCC", entry.ItemId);
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer,'B');
			// ItemId -1 marks an entry the MCC has not numbered yet, so it is sent as 'N' (new);
			// any other id is sent as 'U' (update).
			if (entry.ItemId == -1)
			{
				writer.WriteChar('N');
			}
			else
			{
				writer.WriteChar('U');
			}
			writer.Write4ByteInteger(entry.ItemId);
			writer.WriteASCIIStringDelimited(entry.Name, -1, (byte)0x12);
			writer.WriteASCIIStringDelimited(entry.Address, -1, (byte)0x12);
			writer.WriteASCIIStringDelimited(entry.Note, -1, (byte)0x12);
			// Coordinates pass through ConvLatLon into the same 4-byte unsigned form the address
			// parser converts back.
			uint latLong = ConvLatLon(entry.Latitude);
			writer.Write4ByteUnsignedInteger(latLong);
			latLong = ConvLatLon(entry.Longitude);
			writer.Write4ByteUnsignedInteger(latLong);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermDriverAddressBookMessage);
		}

		public override void DeleteDriverAddress(int id)
		{
			_log.DebugFormat("Sending Delete Driver Address for id {0} to the MCC", id);
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'B');
			writer.WriteChar('D');
			writer.Write4ByteInteger(id);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermDriverAddressDeleteMessage);
		}

		/// <summary>
		/// Download requests have no logistics header: the first char selects the provider ('d' for
		/// the WinCE provider name, 'c' for any other) and the second the request ('v' verify, 'r'
		/// segment, 'd' header). The same 'c'/'d' chars are the download commands
		/// ParseLogisticsDataPacket receives.
		/// </summary>
		public override void RetrieveVerify(string name)
		{
			_log.DebugFormat("Sending Verify Download packet for {0} to the MCC", name);
			ByteStreamWriter writer = new ByteStreamWriter();
			if (name.Equals(WINCE_DOWNLOAD_PROVIDER_NAME))
			{
				writer.WriteChar('d');
			}
			else
			{
				writer.WriteChar('c');
			}

			writer.WriteChar('v');
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermDownloadVerifyMessage);
		}

		public override void DownloadNextSegment(string name, int segmentNumber)
		{
			_log.DebugFormat("Sending Request Download Segment {0} for {1} to the MCC", segmentNumber, name);
			ByteStreamWriter writer = new ByteStreamWriter();
			if (name.Equals(WINCE_DOWNLOAD_PROVIDER_NAME))
			{
				writer.WriteChar('d');
			}
			else
			{
				writer.WriteChar('c');
			}
			writer.WriteChar('r');
			// The segment number is 2 bytes; ParseDownloadData re-requests through this method
			// when a segment checksum fails.
			writer.Write2ByteInteger(segmentNumber);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermDownloadSegmentRequestMessage);
		}

		public override void RequestDownloadHeader(string name)
		{
			_log.DebugFormat("Sending Request Download packet for {0} to the MCC", name);
			ByteStreamWriter writer = new ByteStreamWriter();
			if (name.Equals(WINCE_DOWNLOAD_PROVIDER_NAME))
			{
				writer.WriteChar('d');
			}
			else
			{
				writer.WriteChar('c');
			}
			writer.WriteChar('d');
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermDownloadHeaderMessage);
		}

		public override void SendVehicleUsageReport(bool startUsage, int listVersion, int usageId)
		{
			_log.DebugFormat("Sending Vehicle Usage Report: start {0}, version {1}, id {2} to the MCC", startUsage, listVersion, usageId);
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer,'U');
			// Under version 3 the vehicle-usage list id comes first, taken from the jobs model or
			// 0 without one.
			if (_protocolVersion == 3)
			{
				IJobsModel jobs = GetModel("Jobs") as IJobsModel;
				if (jobs != null)
				{
					writer.Write4ByteInteger(jobs.VehicleUsages.Id.Id);
				}
				else
				{
					writer.Write4ByteInteger(0);
				}
			}

			writer.Write4ByteInteger(listVersion);
			writer.Write4ByteInteger(usageId);
			if (startUsage)
			{
				writer.WriteChar('S');
			}
			else
			{
				writer.WriteChar('F');
			}
			IStatusModel model = GetModel("Status") as IStatusModel;
			writer.Write4ByteInteger(model.Odometer);
			writer.Write4ByteInteger(model.TotalFuel);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermVehicleUseReportMessage);
		}

		/// <summary>
		/// A reboot logout goes first, then the cached driver id is set, so every header of the
		/// resent login already carries that driver.
		/// </summary>
		public override void SendCachedLoginPacket(string username, string password, int odometer, LoginResponseData cachedLoginData, bool allowFreeDial, bool terminalLogin)
		{
			SendRebootLogout();
			_driverId = cachedLoginData.DriverId;
			base.SendCachedLoginPacket(username,password,odometer,cachedLoginData,allowFreeDial, terminalLogin);
		}

		protected override void SendAssetPacket()
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'Z');
			BuildAssetPacket(writer);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermAssetMessage);
		}

		/// <summary>
		/// Body: function id, completion flag, 2-byte unsigned length, result bytes, then 0x12. The
		/// length is cast to ushort, so a 70000-byte result would be announced as 4464. An empty
		/// result writes length 0 and no data.
		/// </summary>
		public override void SendPredefinedFunctionResult(PredefinedFunction id, bool complete, byte[] result)
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer,'Q');
			writer.WriteByte((byte)id);
			if (complete)
			{
				writer.WriteByte(0x01);
			}
			else
			{
				writer.WriteByte(0x00);
			}
			Write2ByteUInteger(writer, (ushort)result.Length);
			if (result.Length > 0)
			{
				writer.WriteByteArray(result);
			}
			writer.WriteByte(0x12);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermDataMessage);
		}

		private void SendLogisticsPacket(byte[] data, MCCPacketType packetType)
		{
			byte[] finalData = CreateLogisticsHeader(data);
			SendMessageToMcc(finalData, packetType, true);
		}

		/// <summary>
		/// Outgoing envelope: version byte, 2-byte length, data, 0x07, 0x03. Unlike the incoming
		/// form it has no packet number or total. A 10-byte body becomes 15 bytes with the command
		/// char at offset 3, which is the offset AcknowledgeReceived, PayloadRetryFail and
		/// IsKeepAlive read.
		/// </summary>
		private byte[] CreateLogisticsHeader(byte[] data)
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			writer.WriteByte(_protocolVersion);
			writer.Write2ByteInteger(data.Length);
			writer.WriteByteArray(data);
			writer.WriteByte(0x07);
			writer.WriteByte(0x03);
			return writer.ToByteArray();
		}

		/// <summary>
		/// DateTime.MinValue as device time tells BuildGpsPacket to measure the clock offset
		/// against the current time.
		/// </summary>
		private void BuildHeaderPacket(ByteStreamWriter writer, char cmd)
		{
			BuildHeaderPacket(writer, cmd, false, false, DateTime.MinValue);
		}

		private void BuildHeaderPacket(ByteStreamWriter writer, char cmd, bool storeValues, bool useStoredValues)
		{
			BuildHeaderPacket(writer, cmd, storeValues, useStoredValues, DateTime.MinValue);
		}

		/// <summary>
		/// Header: command char, fleet id cut to one byte, vehicle id, driver id, then a 20-byte
		/// GPS block; 30 bytes in all. useStoredValues takes precedence over storeValues.
		/// </summary>
		private void BuildHeaderPacket(ByteStreamWriter writer, char cmd, bool storeValues, bool useStoredValues, DateTime deviceTime)
		{
			writer.WriteChar(cmd);
			writer.WriteByte((byte) FleetId);
			writer.Write4ByteInteger(VehicleId);
			writer.Write4ByteInteger(_driverId);
			if (useStoredValues)
			{
				BuildGpsPacketWithStoredValues(writer);
			}
			else
			{
				BuildGpsPacket(writer, storeValues, deviceTime);
			}
		}

		/// <summary>
		/// GPS block: 0x12, latitude, longitude, day, month, year minus 2000, hour, minute, second,
		/// speed in knots, heading, clock offset. Without a fix the same 19 bytes after the marker
		/// are zero, so the block keeps its length either way.
		/// </summary>
		private void BuildGpsPacket(ByteStreamWriter writer, bool storeValues, DateTime deviceTime)
		{
			writer.WriteByte(0x12);
			if (HasGps)
			{
				uint latLong = ConvLatLon(this.GpsPosition.Latitude.DegreesDecimalMinutes);
				writer.Write4ByteUnsignedInteger(latLong);
				latLong = ConvLatLon(this.GpsPosition.Longitude.DegreesDecimalMinutes);
				writer.Write4ByteUnsignedInteger(latLong);
				DateTime gpsTime = this.GpsPosition.UTCDateTime;
				writer.WriteByte((byte)(gpsTime.Day));
				writer.WriteByte((byte)(gpsTime.Month));
				int year = gpsTime.Year - 2000;
				writer.WriteByte((byte)(year));
				writer.WriteByte((byte)(gpsTime.Hour));
				writer.WriteByte((byte)(gpsTime.Minute));
				writer.WriteByte((byte)(gpsTime.Second));
				int speed = (int)(this.GpsPosition.SpeedAsKnots);
				// Speed is truncated to an int and then to one byte, so only the low 8 bits of the
				// knots value go out.
				writer.WriteByte((byte)(speed));
				ushort heading = (ushort)(GpsPosition.Heading);
				writer.Write2ByteInteger(heading);
				// Offset = local clock minus GPS time converted to local time; a device 5 s ahead
				// sends 5. With a given device time, a break started 120 s before the fix sends
				// -120. Fractions are dropped and the result goes out in 2 bytes.
				TimeSpan deviceTimeDiff = DateTime.Now - gpsTime.ToLocalTime();
				if (deviceTime != DateTime.MinValue)
				{
					deviceTimeDiff = deviceTime - gpsTime.ToLocalTime();
				}
				writer.Write2ByteInteger((int)(deviceTimeDiff.TotalSeconds));
				// Only login and logout set storeValues, so the stored pair always describes the
				// most recent login or logout header.
				if (storeValues)
				{
					this._lastLoginLogoffGpsTime = gpsTime;
					this._lastLoginLogoffTime = (int)(deviceTimeDiff.TotalSeconds);
				}
			}
			else
			{
				writer.Write4ByteUnsignedInteger(0);
				writer.Write4ByteUnsignedInteger(0);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.Write2ByteInteger(0);
				writer.Write2ByteInteger(0); 
				if (storeValues)
				{
					this._lastLoginLogoffGpsTime = DateTime.MinValue;
					this._lastLoginLogoffTime = 0;
				}
			}
		}

		/// <summary>
		/// Replays the stored GPS time and offset but uses the current position, speed and heading.
		/// With a fix but no stored time the six date bytes are zero.
		/// </summary>
		private void BuildGpsPacketWithStoredValues(ByteStreamWriter writer)
		{
			writer.WriteByte(0x12);
			if (HasGps)
			{
				uint latLong = ConvLatLon(this.GpsPosition.Latitude.DegreesDecimalMinutes);
				writer.Write4ByteUnsignedInteger(latLong);
				latLong = ConvLatLon(this.GpsPosition.Longitude.DegreesDecimalMinutes);
				writer.Write4ByteUnsignedInteger(latLong);
				if (_lastLoginLogoffGpsTime != DateTime.MinValue)
				{
					writer.WriteByte((byte)(_lastLoginLogoffGpsTime.Day));
					writer.WriteByte((byte)(_lastLoginLogoffGpsTime.Month));
					int year = _lastLoginLogoffGpsTime.Year - 2000;
					writer.WriteByte((byte)(year));
					writer.WriteByte((byte)(_lastLoginLogoffGpsTime.Hour));
					writer.WriteByte((byte)(_lastLoginLogoffGpsTime.Minute));
					writer.WriteByte((byte)(_lastLoginLogoffGpsTime.Second));
				}
				else
				{
					writer.WriteByte(0x00);
					writer.WriteByte(0x00);
					writer.WriteByte(0x00);
					writer.WriteByte(0x00);
					writer.WriteByte(0x00);
					writer.WriteByte(0x00);
				}
				int speed = (int)(this.GpsPosition.SpeedAsKnots);
				writer.WriteByte((byte)(speed));
				ushort heading = (ushort)(GpsPosition.Heading);
				writer.Write2ByteInteger(heading);
				writer.Write2ByteInteger(this._lastLoginLogoffTime);
			}
			else
			{
				writer.Write4ByteUnsignedInteger(0);
				writer.Write4ByteUnsignedInteger(0);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.WriteByte(0x00);
				writer.Write2ByteInteger(0);
				writer.Write2ByteInteger(0); 
			}
		}

		/// <summary>
		/// Send the job received message to the MCC
		/// </summary>
		/// <param name="allocationId"></param>
		private void SendJobReceived(int allocationId)
		{
			// Sent before the rest of a job or leg packet is parsed, so the allocation id is
			// acknowledged even if a later field fails to read.
			_log.Debug("Sending Job received to the MCC");
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'G');
			writer.Write4ByteInteger(allocationId);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermAllocationReceivedMessage);
		}

		/// <summary>
		/// Parse the packet popped from MCC
		/// </summary>
		/// <param name="payloadData"></param>
		private bool ParseLogisticsDataPacket(byte[] payloadData)
		{
			// Inner layout: command char, 4-byte mobile id, then the command's body. Returns false
			// for a packet addressed to another mobile id or for an unknown command, and true once
			// the command's parser has run.
			ByteStreamReader reader = new ByteStreamReader(payloadData);
			char cmd = (char) reader.ReadByte();

			int mobileId = reader.Read4ByteInteger();
			if (mobileId != this.MobileId)
			{
				_log.ErrorFormat("received Logistic packet {0} for mobile Id {1}, units id {2}", cmd, mobileId, this.MobileId);
				return false;
			}
			_log.InfoFormat("received logistics packet command {0}", cmd);

			switch (cmd)
			{
				case 'B':
					ParsePredefinedMessages(reader);
					break;

				case 'C':
					ParsePreDefinedList(reader);
					break;

				case 'E':
					ParseJobPacket(reader);
					break;

				case 'F':
					ParseDeliveryLegPacket(reader);
					break;

				case 'L':
					ParseLoginResponse(reader);
					break;

				case 'M':
					ParseDriverMessage(reader);
					break;

				case 'O':
					// Force a logout
					_log.Info("Force logout received");
					// A forced logout changes only local state and notifies the UI; no logout
					// packet is sent and the driver id is not cleared here.
					this.Status = LoginStatus.NotLoggedIn;
					this.AllowFreeDial = false;
					string msg = "You have been logged out of this unit as you have logged into another one.";
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeLoginStatusChanged), new object[] { true, msg });             
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.ClearMessage });
					break;

				case 'P':
					this.ParseQuestions(reader);
					break;

				case 'Q':
					ParsePredefinedFunction(reader);
					break;

				case 'V':
					ParseTrailerQuery(reader);
					break;
				case 'c':
					ParseDownloadData(reader, NEC_DOWNLOAD_PROVIDER_NAME);
					break;
				case 'd':
					ParseDownloadData(reader, WINCE_DOWNLOAD_PROVIDER_NAME);
					break;
				case 'v':
					ParseForceUpdate(reader);
					break;

				default:
					_log.InfoFormat("Unknown {1} cmd {0}", cmd, Name);
					return false;					
			}
			return true;
		}

		private void ParseLoginResponse(ByteStreamReader reader)
		{
			// The reply ends the login wait, so KeepAlive goes back to its normal interval, and
			// earlier login data is dropped before this reply is read.
			this.AwaitingLoginResponse = MccDataHandlerLoginStatus.NOT_LOGIN;
			char response = (char) reader.ReadByte();
			string loginStatusMessage = null;
			bool successfulLogin = false;
			base.LoginData = null;
			switch (response)
			{
				case 'P' :
					loginStatusMessage = "Invalid Pin";
					break;
				case 'E' :
					loginStatusMessage = "Password Expired";
					break;
				case 'C' :
					successfulLogin = true;
					this.Status = LoginStatus.LoggedIn;					
					// Only 'C' carries a body: free-dial flag, three version bytes for fleet
					// mobile and three for terminal, free-text flag, a 2-byte magicNumber, driver
					// id, names, email field and mobile. The other codes only pick a message.
					byte freeDial = reader.ReadByte();
					if (freeDial == 0x01)
					{
						this.AllowFreeDial = true;
					}
					int fleetMobile = reader.ReadByte();
					int fleetData = reader.ReadByte();
					reader.ReadByte(); 
					int terminalMobile = reader.ReadByte();
					int terminalData = reader.ReadByte();
					reader.ReadByte();					
					CheckForUpdates(fleetMobile, fleetData, terminalMobile, terminalData);
					bool allowFreeText = (reader.ReadByte() == 1);
					int magicNumber = reader.Read2ByteInteger();
					this._driverId = reader.Read4ByteInteger();
					string driverFirstName = reader.ReadASCIIStringDelimited(-1, 0x12);
					string driverLastName = reader.ReadASCIIStringDelimited(-1, 0x12);
					string driverEmail = reader.ReadASCIIStringDelimited(-1, 0x12);
					// The email field is split as host:port@address at the first '@' and then the
					// first ':'; "h:25@x@y" gives host "h", port "25", address "x@y". A field
					// missing either separator makes Substring throw.
					int colonPos = driverEmail.IndexOf('@');
					string smtpAddress = driverEmail.Substring(0, colonPos);
					driverEmail = driverEmail.Substring(colonPos + 1);
					colonPos = smtpAddress.IndexOf(':');
					string port = smtpAddress.Substring(colonPos + 1);
					smtpAddress = smtpAddress.Substring(0, colonPos);
					WebServiceInfo webServiceInfo = new WebServiceInfo(driverEmail, smtpAddress, port, FleetId, VehicleId);
					string driverMobile = reader.ReadASCIIStringDelimited(-1, 0x12);
					LoginData = new LoginResponseData(allowFreeText, magicNumber, driverFirstName, driverLastName, webServiceInfo, driverMobile, this._driverId);
					break;
				case 'U' :
					loginStatusMessage = "Invalid Driver Id";
					break;
				case 'D' :
				default :
					loginStatusMessage = string.Format("unknown login command {0}", (char)response);
					break;
			}
			// A cached login reports success to the UI in every case; a refused one is recorded as
			// not logged in with FAILED_CACHED_LOGIN as its message.
			if (IsLoginCacheBeingProcessed)
			{
				this.ClearCachedLogin();
				if (!successfulLogin)
				{
					this.AllowFreeDial = false;
					this.Status = LoginStatus.NotLoggedIn;
					successfulLogin = true;
					loginStatusMessage = FAILED_CACHED_LOGIN;
				}
			}
			this.LoginPacketAcked();
			_log.InfoFormat("Login cmd received: {0}", loginStatusMessage);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeLoginStatusChanged), new object[] { successfulLogin, loginStatusMessage});
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.LoginResponse });
		}

		/// <summary>
		/// The sub-command char picks the list. Version 3 reads a list id for delay, reject,
		/// pallet, trailer and vehicle-usage lists; divisions always read one; email lists never do
		/// and use the fleet or driver as owner. Driver-owned lists call int.Parse on UserName,
		/// which holds a number only after a login has been sent.
		/// </summary>
		private void ParsePreDefinedList(ByteStreamReader reader)
		{
			char cmd = (char) reader.ReadByte();
			List list;
			bool readId = false;
			if (_protocolVersion == 3)
			{
				readId = true;
			}
			switch (cmd)
			{
				case 'A':
					// phone book.  to use in call and text messages
					ParsePhonebook(reader, ListTypes.FleetPhoneBook, this.FleetId);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.FleetPhoneBookMessage });
					break;				
				case 'B':
					// phone book.  to use in call and text messages
					ParsePhonebook(reader, ListTypes.DriverPhoneBook, int.Parse(this.UserName));
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.DriverPhoneBookMessage });
					break;
				case 'D':
					// Division list
					list = CreatePredfienedList(reader, true, ListTypes.Divisions, false, 0);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeDivisionChanged), new object[] { list });
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.JobDivisionListMessage });
					break;

				case 'E':
					// Delay reasons list
					list = CreatePredfienedList(reader, readId, ListTypes.Delays, false, 0);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeDelayReasonChanged), new object[] { list });
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.DelayReasonMessage });
					break;

				case 'F': // Address list fleet book
					ParseAddressbook(reader, ListTypes.FleetAddresses, this.FleetId);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.FleetAddressListMessage });
					break;
				case 'G': // Address list driver book
					ParseAddressbook(reader, ListTypes.DriverAddresses, int.Parse(this.UserName));
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.DriverAddressListMessage });
					break;
					
				case 'H':
					// Fleet email book
					list = CreatePredfienedList(reader, false, ListTypes.PermanentFleetEmailAddresses, false, this.FleetId);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeFleetEmailChanged), new object[] { list, 0 });
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.PermanentFleetEmailAddressListMessage });
					break;
				case 'I':
					// Driver email book
					list = CreatePredfienedList(reader, false, ListTypes.PermanentDriverEmailAddresses, false, int.Parse(this.UserName));
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeDriverEmailChanged), new object[] { list, 0 });
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.PermanentDriverEmailAddressListMessage });
					break;
				case 'R':
					// Reject reasons list
					list = CreatePredfienedList(reader, readId, ListTypes.Rejects, false, 0);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeRejectReasonChanged), new object[] { list });
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.RejectReasonMessage });
					break;

				case 'P':
					// PalletTypes list
					list = CreatePredfienedList(reader, readId, ListTypes.Pallet, false, 0);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePalletTypeChanged), new object[] { list });
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.JobPalletTypeListMessage });
					break;

				case 'T':
					// Trailer list
					list = CreatePredfienedList(reader, readId, ListTypes.Trailer, true, 0);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeTrailerChanged), new object[] { list });
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.TrailerListMessage });
					break;

				case 'V':
					// Vehicle usages list
					list = CreatePredfienedList(reader, readId, ListTypes.VehicleUsage, false, 0);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeVehicleUsageChanged), new object[] { list });
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.VehicleUsageListMessage });
					break;
				default:
					_log.ErrorFormat("Unknown Type List sub command {0}", (char) cmd);
					break;
			}
		}

		/// <summary>
		/// The 4-byte value read first goes into the second ListId slot, beside the owner id. Each
		/// entry is a skipped record-type byte, a one-byte position, the number and the name.
		/// </summary>
		private void ParsePhonebook(ByteStreamReader reader, ListTypes bookType, int ownerId)
		{
			int id = reader.Read4ByteInteger();
			int entries = reader.Read2ByteInteger();
			_log.InfoFormat("Reading {1} phonebook version {0}", id, bookType);
			List list = new List(bookType);
			list.Id = new ListId(ownerId, id);
			for (int i = 0; i < entries; i++)
			{
				reader.ReadByte(); // Record type
				PhoneItem entry = new PhoneItem();
				entry.ItemId = (int) reader.ReadByte();
				entry.PhoneNumber = reader.ReadASCIIStringDelimited(-1, 0x12);
				entry.Name = reader.ReadASCIIStringDelimited(-1, 0x12);
				_log.InfoFormat("Location {0} {1} = {2}", entry.ItemId, entry.Name, entry.PhoneNumber);
				list.ListItems.Add(entry);
			}
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePhoneBookChanged), new object[] { list, 0 });            
		}

		/// <summary>
		/// Entry count is 2 bytes, up to 65535. Each entry is two skipped bytes, a 4-byte id and a
		/// delimited name; trailer lists add a 6-byte ESN. Without readId the list id is the owner
		/// id passed in.
		/// </summary>
		private List CreatePredfienedList(ByteStreamReader reader, bool readId, ListTypes listType, bool readEsn, int ownerId)
		{
			int id = ownerId;
			if (readId)
			{
				id = reader.Read4ByteInteger();
			}
			int version = reader.Read4ByteInteger();
			int entries = reader.Read2ByteInteger();
			_log.InfoFormat("Reading {2} list id {1} version {0}", version, id, listType);

			List list = new List(listType);
			list.Id = new ListId(id, version);
			for (int i = 0; i < entries; i++)
			{
				reader.ReadByte();
				reader.ReadByte();
				int itemId = reader.Read4ByteInteger();
				string itemName = reader.ReadASCIIStringDelimited(-1, 0x12);
				IListItem item;
				if (readEsn)
				{
					byte[] esn = reader.ReadBytes(6);
					item = new TrailerItem(itemId, itemName, esn);
				}
				else
				{
					item = new ListItem(itemId, itemName);
				}
				_log.InfoFormat("Entry {0} = {1}", item.ItemId, item.Name);
				list.ListItems.Add(item);
			}
			return list;
		}

		/// <summary>
		/// The entry count and each item id are single bytes, so a list holds at most 255 messages.
		/// </summary>
		private void ParsePredefinedMessages(ByteStreamReader reader)
		{
			int id = reader.Read4ByteInteger();
			int version = reader.Read4ByteInteger();
			int entries = reader.ReadByte();
			_log.InfoFormat("Reading predefined messages id {1} version {0}", version, id);

			List list = new List(ListTypes.PredefinedMessages);
			list.Id = new ListId(id, version);
			for (int i=0; i<entries; i++)
			{
				ListItem item = new ListItem();
				item.ItemId = (int) reader.ReadByte();
				item.Name = reader.ReadASCIIStringDelimited(-1, 0x12);
				_log.InfoFormat("Entry {0} = {1}", item.ItemId, item.Name);
				list.ListItems.Add(item);
			}

			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePreDefinedMessagesChanged), new object[] { list });
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.PreDefinedMessageMessage });
		}

		/// <summary>
		/// Sub-command 'F' carries fuel stations; the others are question lists (A pre-trip, B
		/// post-trip, P pickup, D delivery). Any other char is parsed but posted nowhere. Each
		/// question must start with 0x0a or the method throws, and items are numbered by position
		/// from 1.
		/// </summary>
		private void ParseQuestions(ByteStreamReader reader)
		{
			char cmd = (char) reader.ReadByte();
			int id = reader.Read4ByteInteger();
			int version = reader.Read4ByteInteger();
			if (cmd == 'F')
			{
				this.ParseFuelStationList(reader, id, version);
				UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.FuelStationsMessage });
			}
			else
			{
				
				bool requireSignature = false;
				if (reader.ReadByte() == 0x01)
				{
					requireSignature = true;
				}
				int entries = reader.ReadByte();
				_log.InfoFormat("Reading subCmd - {3} questions id {1} version {0} sig {2}", version, id, requireSignature, cmd);

				QuestionList list = new QuestionList(requireSignature);
				list.Id = new ListId(id, version);
				for (int i = 0; i < entries; i++)
				{
					if (reader.ReadByte() != 0x0a)
					{
						throw new Exception("Failed to find SQS in the correct position");
					}
					QuestionItem item = new QuestionItem();
					item.ItemId = i + 1;
					item.Name = reader.ReadASCIIStringDelimited(-1, 0x12);
					// The question type char doubles as the expected answer for trip checks: 'T'
					// is display-only, 'Y' or 'N' a yes/no question whose correct answer is that
					// char, anything else free text.
					char qType = (char) reader.ReadByte();
					if (qType == 'T')
					{
						item.QuestionType = QuestionTypes.Display;
					}
					else if (qType == 'Y' || qType == 'N')
					{
						item.QuestionType = QuestionTypes.YesNo;
					}
					else
					{
						item.QuestionType = QuestionTypes.FreeText;
					}
					if (cmd == 'A' || cmd == 'B') // Trip checks, read answers
					{
						bool isChecked = false;
						if (reader.ReadByte() == 0x01)
						{
							isChecked = true;
						}
						item.IsAnswerChecked = isChecked;
						item.CorrectAnswer = qType.ToString();
						item.IncorrectAnswerMessage = reader.ReadASCIIStringDelimited(-1, 0x12);
					}
					list.ListItems.Add(item);
					if (cmd == 'A' || cmd == 'B')
					{
						_log.InfoFormat("Question {0} {1}, {2} = {3} : {4}", item.ItemId, item.QuestionType, item.Name, item.CorrectAnswer, item.IncorrectAnswerMessage);
					}
					else
					{
						_log.InfoFormat("Question {0} {1}, {2}", item.ItemId, item.QuestionType, item.Name);
					}
				}

				switch (cmd)
				{
					case 'A':
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePreTrip), new object[] { list });
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.PreTripQuestionsMessage });
						break;
					case 'B':
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePostTrip), new object[] { list });
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.PostTripQuestionsMessage });
						break;
					case 'P':
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePickupQuestions), new object[] { list });
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.JobPickupQuestionsMessage });
						break;
					case 'D':
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeDeliveryQuestions), new object[] { list });
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.JobDeliveryQuestionsMessage });
						break;
				}
			}
		}

		/// <summary>
		/// After the command char, the allocation id is acked at once, then dispatch id and job
		/// reference are read. 'D' and 'C' delete the job; 'N' and 'U' build it with a single
		/// pickup leg numbered 0, to which delivery legs later refer. Any command still posts the
		/// JobMessage event.
		/// </summary>
		private void ParseJobPacket(ByteStreamReader reader)
		{
			char cmd = (char) reader.ReadByte();
			this.SendJobReceived(reader.Read4ByteInteger());
			int dispatchId = reader.Read4ByteInteger();
			int jobRef = reader.Read4ByteInteger();
			switch (cmd)
			{
				case 'D':
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeDeleteJob), new object[] { dispatchId, null });
					break;
				case 'C' :
					string jobReference = reader.ReadASCIIStringDelimited(-1, 0x12);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeDeleteJob), new object[] { dispatchId, jobReference });
					break;
				case 'N' :
				case 'U' :
                    PalletsJob job = new PalletsJob();
					job.DispatchId = dispatchId;
					job.JobReferenceInt = jobRef;
					job.Status = JobStatus.Normal;
					job.CreateRejectItemsLeg = true;
					PalletsPickupLeg pickupLeg = new PalletsPickupLeg();
					PalletsPickupAction pickupAction = new PalletsPickupAction();
					PalletsQuestionAction pickupQuestionAction = new PalletsQuestionAction();
					pickupLeg.DispatchId = dispatchId;
					pickupLeg.LegId = 0;
					pickupLeg.LegNumber = 0;
					pickupLeg.Status = LegStatus.Normal;
					int jobRefStr = reader.Read4ByteInteger();
					// The reference shows both numbers, for example "Ref 12 (34)".
					job.JobReference = string.Format("Ref {0} ({1})", jobRef, jobRefStr);
					if (reader.ReadByte() == 0x01)
					{
						pickupLeg.AutoComplete = true;
					}
					else
					{
						pickupLeg.AutoComplete = false;
					}
					reader.ReadByte();
					
					pickupLeg.Title = reader.ReadASCIIStringDelimited(-1, 0x12);
					job.Title = pickupLeg.Title;
					LegLocation location = new LegLocation();
					location.Name = reader.ReadASCIIStringDelimited(-1, 0x12);
					location.Address = reader.ReadASCIIStringDelimited(-1, 0x12);
					location.PhoneNumber = reader.ReadASCIIStringDelimited(-1, 0x12);
					location.Latitude = (float) ConvLatLon(reader.Read4ByteUInteger());
					location.Longitude = (float) ConvLatLon(reader.Read4ByteUInteger());
					location.Radius = reader.Read2ByteInteger();
					pickupLeg.Location = location;
					LegTime legTime = new LegTime();
					int day = reader.ReadByte();
					int month = reader.ReadByte();
					int year = reader.ReadByte();
					int hour = reader.ReadByte();
					int minute = reader.ReadByte();
					int second = reader.ReadByte();
					// Six zero bytes mean no time was set and give DateTime.MinValue; otherwise
					// the year byte is offset from 2000 and the time is read as UTC. Out-of-range
					// bytes make the DateTime constructor throw.
					if (day==0 && month==0 && year==0 && hour==0 && minute==0 && second==0)
					{
						legTime.ArriveTime = DateTime.MinValue;
					}
					else
					{
						year = year + 2000;
						legTime.ArriveTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
					}
					legTime.ArriveTimeTolerance = reader.Read2ByteInteger();
					day = reader.ReadByte();
					month = reader.ReadByte();
					year = reader.ReadByte();
					hour = reader.ReadByte();
					minute = reader.ReadByte();
					second = reader.ReadByte();
					if (day==0 && month==0 && year==0 && hour==0 && minute==0 && second==0)
					{
						legTime.DepartTime = DateTime.MinValue;
					}
					else
					{
						year = year + 2000;
						legTime.DepartTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
					}
					legTime.DepartTimeTolerance = reader.Read2ByteInteger();
					pickupLeg.Time = legTime;
					pickupAction.DivisionId = reader.Read4ByteInteger();
					reader.Read2ByteInteger(); // new task type
					if (reader.ReadByte() == 0x01)
					{
						pickupLeg.DangerousGoods = true;
					}
					pickupLeg.Notes = reader.ReadASCIIStringDelimited(-1, 0x12);
					location.EmailFlags = reader.ReadByte();
					location.EmailAtDistance = reader.Read2ByteInteger();
					// Pallet entries run while the marker byte is 0x0a; the byte that ends the
					// loop is consumed, so the trailer loop starts right after it.
					while (reader.ReadByte() == 0x0a)
					{
						PalletLoad pallet = new PalletLoad();
						pallet.PalletType = reader.Read4ByteInteger();
						pallet.Count = (int) reader.ReadByte();
						pickupAction.Pallets.Add(pallet);
					}
					while (reader.ReadByte() == 0x0c)
					{
						job.TrailerIds.Add( reader.Read4ByteInteger());
					}
					job.LoadType = reader.ReadASCIIStringDelimited(-1, (byte)0x12);

					pickupAction.LegId = pickupLeg.LegId;
					pickupLeg.AddLegAction(pickupAction);

					pickupQuestionAction.LegActionNumber = 1;
					pickupQuestionAction.DelayReasonRequired = true;
					pickupQuestionAction.DocumentationRequired = true;
					pickupQuestionAction.LegActionId = 1;
					pickupQuestionAction.LegId = pickupLeg.LegId;
					IJobsModel jobsModel = GetModel("Jobs") as IJobsModel;
					// The question list comes from the jobs model's pickup questions, so the jobs
					// model must exist when a job arrives.
					pickupQuestionAction.QuestionListId = jobsModel.PickupQuestions.Id;
					pickupLeg.AddLegAction(pickupQuestionAction);

					job.AddLeg(pickupLeg);

					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeJob), new object[] { job, (int) 0 });
					break;
			}
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.JobMessage });
		}

		/// <summary>
		/// Same framing as job packets plus a 4-byte value that is skipped and a one-byte leg
		/// number, which also becomes the leg id. 'R' builds the same leg as 'N' and 'U' but marks
		/// it as returning rejected items.
		/// </summary>
		private void ParseDeliveryLegPacket(ByteStreamReader reader)
		{
			char cmd = (char) reader.ReadByte();
			this.SendJobReceived(reader.Read4ByteInteger());
			int dispatchId = reader.Read4ByteInteger();
			reader.Read4ByteInteger();
			int legNumber = reader.ReadByte();
			List<int> legNumbers = new List<int>();
			legNumbers.Add(legNumber);
			switch (cmd)
			{
				case 'D':
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeDeleteLeg), new object[] { dispatchId, legNumbers, null });
					break;
				case 'C' :
					string legReference = reader.ReadASCIIStringDelimited(-1, 0x12);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeDeleteLeg), new object[] { dispatchId, legNumbers, legReference });
					break;

				case 'N':
				case 'U':
				case 'R':
					PalletsDeliveryLeg leg = new PalletsDeliveryLeg();
					PalletsDeliveryAction delivery = new PalletsDeliveryAction();
					PalletsQuestionAction question = new PalletsQuestionAction();
					leg.DispatchId = dispatchId;
					leg.LegId = legNumber;
					leg.LegNumber = legNumber;
					// Each delivery leg lists leg 0, the pickup leg ParseJobPacket creates, as its
					// completed predecessor.
					leg.PreviousCompletedLegs.Add(0);
					if (reader.ReadByte() == 0x01)
					{
						leg.AutoComplete = true;
					}
					else
					{
						leg.AutoComplete = false;
					}
					leg.Title = reader.ReadASCIIStringDelimited(-1, 0x12);
					LegLocation location = new LegLocation();
					location.Name = reader.ReadASCIIStringDelimited(-1, 0x12);
					location.Address = reader.ReadASCIIStringDelimited(-1, 0x12);
					location.PhoneNumber = reader.ReadASCIIStringDelimited(-1, 0x12);
					location.Latitude = (float) ConvLatLon(reader.Read4ByteUInteger());
					location.Longitude = (float) ConvLatLon(reader.Read4ByteUInteger());
					location.Radius = reader.Read2ByteInteger();
					leg.Location = location;
					LegTime legTime = new LegTime();
					int day = reader.ReadByte();
					int month = reader.ReadByte();
					int year = reader.ReadByte();
					int hour = reader.ReadByte();
					int minute = reader.ReadByte();
					int second = reader.ReadByte();
					if (day == 0 && month == 0 && year == 0 && hour == 0 && minute == 0 && second == 0)
					{
						legTime.ArriveTime = DateTime.MinValue;
					}
					else
					{
						year = year + 2000;
						legTime.ArriveTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
					}
					legTime.ArriveTimeTolerance = reader.Read2ByteInteger();
					day = reader.ReadByte();
					month = reader.ReadByte();
					year = reader.ReadByte();
					hour = reader.ReadByte();
					minute = reader.ReadByte();
					second = reader.ReadByte();
					if (day == 0 && month == 0 && year == 0 && hour == 0 && minute == 0 && second == 0)
					{
						legTime.DepartTime = DateTime.MinValue;
					}
					else
					{
						year = year + 2000;
						legTime.DepartTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
					}
					legTime.DepartTimeTolerance = reader.Read2ByteInteger();
					leg.Time = legTime;
					leg.Notes = reader.ReadASCIIStringDelimited(-1, 0x12);
					if (reader.ReadByte() == 1)
					{
						question.PodRequired = true;
					}
					location.EmailFlags = reader.ReadByte();
					location.EmailAtDistance = reader.Read2ByteInteger();
					while (reader.ReadByte() == 0x0a)
					{
						PalletLoad pallet = new PalletLoad();
						pallet.PalletType = reader.Read4ByteInteger();
						pallet.Count = (int) reader.ReadByte();
						delivery.Pallets.Add(pallet);
					}

					leg.ExchangePalletOrderNo = reader.ReadASCIIStringDelimited(-1, 0x12);
					// Exchange-pallet entries run while the marker is 0x0c; the byte ending the
					// delivered-pallet loop has already been consumed.
					while (reader.ReadByte() == 0x0c)
					{
						PalletLoad pallet = new PalletLoad();
						pallet.PalletType = reader.Read4ByteInteger();
						pallet.Count = (int) reader.ReadByte();
						delivery.ExchangePallets.Add(pallet);
					}
					if (cmd == 'R')
					{
						leg.IsReturnRejectedItemsLeg = true;
					}

					delivery.DivisionId = -1;

					delivery.LegId = leg.LegId;
					leg.AddLegAction(delivery);

					question.LegActionNumber = 1;
					question.DelayReasonRequired = true;
					question.LegActionId = 1;
					question.LegId = leg.LegId;
					IJobsModel jobsModel = GetModel("Jobs") as IJobsModel;
					question.QuestionListId = jobsModel.DeliveryQuestions.Id;
					leg.AddLegAction(question);

					List<ILeg> legs = new List<ILeg>();
					legs.Add(leg);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeLegs), new object[] { legs});
					break;
			}
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.DeliveryLegMessage });

		}

		/// <summary>
		/// Body: a 4-byte mobile reference, text, a user-message flag, then an optional sender
		/// block after 0x01. Any read failure inside that block is swallowed and the defaults kept,
		/// so the message still reaches the UI. A receipt ('M','C' with the same reference) is then
		/// sent back.
		/// </summary>
		private void ParseDriverMessage(ByteStreamReader reader)
		{
			int mobileRef = reader.Read4ByteInteger();
			string message = reader.ReadASCIIStringDelimited(-1, 0x12);
			bool usersMessage = false;
			if (reader.ReadByte() == 0x01)
			{
				usersMessage = true;
			}

			string from = string.Empty;
			string return1 = string.Empty;
			string return2 = string.Empty;
			double lat = 0;
			double lng = 0;
			try
			{
				if (reader.ReadByte() == 0x01)
				{
					from = reader.ReadASCIIStringDelimited(-1, 0x12);
					return1 = reader.ReadASCIIStringDelimited(-1, 0x12);
					return2 = reader.ReadASCIIStringDelimited(-1, 0x12);
					lat = ConvLatLon(reader.Read4ByteUInteger());
					lng = ConvLatLon(reader.Read4ByteUInteger());
				}
			}
			catch {}
			_log.InfoFormat("received driver message {0}", message); 
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeDriverMessage), new object[] {mobileRef, message, usersMessage, from, return1, return2, lat, lng, DateTime.MinValue});
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.FreeFormatMessage });

			_log.Debug("Sending Message Receieved to the MCC");
			ByteStreamWriter writer = new ByteStreamWriter();
			BuildHeaderPacket(writer, 'M');
			writer.WriteChar('C');
			writer.Write4ByteInteger(mobileRef);
			byte[] data = writer.ToByteArray();
			SendLogisticsPacket(data, MCCPacketType.DataTermInformationMessageReceivedMessage);            
		}

		private void ParseTrailerQuery(ByteStreamReader reader)
		{
			TrailerItem trailer = new TrailerItem();
			trailer.ItemId = reader.Read4ByteInteger();
			trailer.Name = reader.ReadASCIIStringDelimited(-1, 0x12);
			trailer.TrailerEsn = reader.ReadBytes(6);
			_log.DebugFormat("Receieved TrailerQueryReply for Id {0} = {1}", trailer.ItemId, trailer.Name); 
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeTrailerQueryReply), new object[] {trailer});
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.TrailerQueryMessage });
		}

		/// <summary>
		/// The first 4-byte value is only logged. The second goes into the second ListId slot
		/// beside the owner id; each entry starts with a skipped record-type byte.
		/// </summary>
		private void ParseAddressbook(ByteStreamReader reader, ListTypes bookType, int ownerId)
		{
			int field1 = reader.Read4ByteInteger();
			int id = reader.Read4ByteInteger();
			int entries = reader.Read2ByteInteger();
			_log.InfoFormat("Reading {1} address book id {2} version {0}", id, bookType, field1);
			List list = new List(bookType);
			list.Id = new ListId(ownerId, id);
			for (int i = 0; i < entries; i++)
			{				
				reader.ReadByte();
				AddressItem entry = new AddressItem();
				entry.ItemId = reader.Read4ByteInteger();
				entry.Name = reader.ReadASCIIStringDelimited(-1, 0x12);
				entry.Address = reader.ReadASCIIStringDelimited(-1, 0x12);
				entry.Note = reader.ReadASCIIStringDelimited(-1, 0x12);
				entry.Latitude = ConvLatLon(reader.Read4ByteUInteger());
				entry.Longitude = ConvLatLon(reader.Read4ByteUInteger());
				_log.InfoFormat("Address {0}, {1} = {2}", entry.Name, entry.ItemId, entry.Address);
				list.ListItems.Add(entry);
			}
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeAddressBookChanged), new object[] { list, 0 });            
		}

		/// <summary>
		/// The provider is chosen by name from the DownloadUpdates service. 'H' starts an update,
		/// 'V' passes both checksums for verification, and 'D' delivers one segment.
		/// </summary>
		private void ParseDownloadData(ByteStreamReader reader, string name)
		{
			char cmd = (char)reader.ReadByte();
			IDownloadUpdateService service = ServicesList.Instance["DownloadUpdates"] as IDownloadUpdateService;
			IDownloadUpdateProvider provider = service[name];
			_log.InfoFormat("Received Download data {0} for {1} from MCC", cmd, name);
			uint checksum = 0;
			switch(cmd)
			{
				case 'H' : // Header
					int subMajor = reader.ReadByte();
					int subMinor = reader.ReadByte();
					int length = reader.Read2ByteInteger();
					checksum = reader.Read4ByteUnsignedInteger();
					provider.NewUpdateToDownload(subMajor, subMinor, length, checksum);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.DownloadHeaderMessage });
					break;
				case 'V' : // Verify
					reader.ReadByte();
					checksum = reader.Read4ByteUnsignedInteger();
					length = reader.Read2ByteInteger();
					uint newChecksum = reader.Read4ByteUnsignedInteger();
					provider.VerifyDownload(checksum, newChecksum, length);
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.DownloadMessageOk });
					break;
				case 'D' :  // Segment Data
					try
					{
						subMajor = reader.ReadByte();
						subMinor = reader.ReadByte();
						length = reader.Read2ByteInteger();
						int segmentNumber = reader.Read2ByteInteger();
						int segmentLength = reader.Read2ByteInteger();
						byte[] segmentData = reader.ReadBytes(segmentLength);
						int segmentChecksum = reader.Read2ByteInteger();
						// The segment checksum is the byte sum cut to its low 16 bits (on a
						// little-endian platform, where GetBytes puts them first). Bytes 200, 100
						// and 50 give 350; a sum of 70000 gives 4464.
						int check = 0;
						for (int i=0; i<segmentData.Length;i++)
						{
							check = check + segmentData[i];
						}
						byte[] intbytes = BitConverter.GetBytes(check);
						ushort calcCheckSum = BitConverter.ToUInt16(intbytes, 0);
						if (calcCheckSum != segmentChecksum)
						{
							_log.ErrorFormat("Segment {0} Checksum {1} not correct, calculated checksum = {2}", segmentNumber, segmentChecksum, calcCheckSum);
							// A bad checksum re-requests the same segment rather than moving on.
							this.DownloadNextSegment(name, segmentNumber);
						}
						else
						{
							SegmentData segment = new SegmentData(segmentNumber, segmentData);
							provider.SegmentsDownloaded(subMajor, subMinor, length, new SegmentData[] {segment});
						}
						UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.DownloadSegment });
					}
					catch(Exception ex)
					{
						// A read failure marks the request as failed and asks the provider for the
						// next segment.
						_log.Error("Error downloading segment", ex);
						provider.RequestSegmentFailed();
						provider.RequestNextSegment();
					}
					
					break;
				default :
					_log.ErrorFormat("Unknown download packet Data sub command {0}", (char) cmd);
					break;
			}
		}

		/// <summary>
		/// Carries the same version bytes as a successful login reply and triggers the same
		/// CheckForUpdates call outside of login.
		/// </summary>
		private void ParseForceUpdate(ByteStreamReader reader)
		{
			reader.ReadByte(); // Super major
			reader.ReadByte(); // Super minor
			reader.ReadByte(); // Codec
			int fleetMobileMajor = reader.ReadByte();
			int fleetMobileMinor = reader.ReadByte();
			reader.ReadByte();
			int terminalMobileMajor = reader.ReadByte();
			int terminalMobileMinor = reader.ReadByte();
			reader.ReadByte();
			CheckForUpdates(fleetMobileMajor, fleetMobileMinor, terminalMobileMajor, terminalMobileMinor);
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.ForceUpdateMessage });
		}

		/// <summary>
		/// Station count is one byte. Each station must start with 0x0a or the method throws,
		/// followed by id, name, coordinates and a 2-byte radius.
		/// </summary>
		private void ParseFuelStationList(ByteStreamReader reader, int id, int version)
		{
			int fuelStations = reader.ReadByte();
			_log.InfoFormat("Reading Fuel Stations id {1} version {0} ", version, id);
			List list = new List(ListTypes.FuelStations);
			list.Id = new ListId(id, version);
			for (int i = 0; i < fuelStations; i++)
			{
				if (reader.ReadByte() != 0x0a)
				{
					throw new Exception("Failed to find SQS in the correct position");
				}
				int stationId = reader.Read4ByteInteger();
				string stationName = reader.ReadASCIIStringDelimited(-1, 0x12);
				double latitude = ConvLatLon(reader.Read4ByteUInteger());
				double longitude = ConvLatLon(reader.Read4ByteUInteger());
				int radius = reader.Read2ByteInteger();
				FuelStationItem item = new FuelStationItem(stationId, stationName, latitude, longitude, radius);
				list.ListItems.Add(item);
				_log.InfoFormat("Fuel Station {0} {1}, {2}, {3}, radius {4}", item.ItemId, item.Name, item.Latitude, item.Longitude, item.Radius);
			}
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafeFuelStations), new object[] { list});
		}

		private void ParsePredefinedFunction(ByteStreamReader reader)
		{
			PredefinedFunction id = (PredefinedFunction) reader.ReadByte();
			bool immediate = false;
			if (reader.ReadByte() == 1)
			{
				immediate = true;
			}
			// A zero length leaves an empty parameter array; the PacketReceived event is posted
			// before the function itself.
			int length = Read2ByteUInterger(reader);
			byte[] parameters = new byte[0];
			if (length > 0)
			{
				parameters = reader.ReadBytes(length);
			}
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePacketReceived), new object[] { DateTime.Now, MCCPacketType.PredefinedFunction });
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(this.SafePredefinedFunction), new object[] {id, immediate, parameters});
		}

		private void LogoutComplete()
		{
			this.Status = LoginStatus.LoggedOut;
			LoginData = null;
			_driverId = 0;
		}

		/// <summary>
		/// Writes list id, list version, one count byte, then per answer 0x0a, a one-byte question
		/// id and the delimited text. More than 255 answers would give a wrapped count.
		/// </summary>
		private void WriteQuestionAnswers(AnsweredQuestions answers, ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(answers.QuestionListId.Id);
			writer.Write4ByteInteger(answers.QuestionListId.Version);
			writer.WriteByte((byte) answers.Answers.Count);
			foreach (Answer answer in answers.Answers)
			{
				writer.WriteByte(0x0a);
				writer.WriteByte((byte)answer.QuestionId);
				writer.WriteASCIIStringDelimited(answer.QuestionAnswer, -1, (byte)0x12);
			}
		}

		/// <summary>
		/// The block always starts with 0x0a and a 2-byte length; a null or empty signature gives
		/// the three bytes 0x0a 0x00 0x00.
		/// </summary>
		private void WriteSignature(AnsweredQuestions answers, ByteStreamWriter writer)
		{
			if (answers.Signature != null && answers.Signature.Length>0)
			{
				_log.DebugFormat("Answer signature length {0}", answers.Signature.Length);
				writer.WriteByte(0x0a);
				writer.Write2ByteInteger(answers.Signature.Length);
				writer.WriteByteArray(answers.Signature);
			}
			else
			{
				writer.WriteByte(0x0a);
				writer.Write2ByteInteger(0);
			}
		}
		#endregion
	}
}
