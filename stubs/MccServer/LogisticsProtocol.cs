// Stand-in for the MCC back-office server: protocol 1, the generic protocol of LogisticsDataHandler.
using System;
using System.Collections.Generic;
using System.Text;

using MelbeMex.Transport.GenericProtocol;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// Reads the terminal's device layers (a LogisticsHeaderSegment, then the payload segment),
	/// prints one line per segment, answers logins from the drivers file and list requests from the
	/// list files, and builds what the tester's commands push (force logout, list, multi-list).
	/// </summary>
	public class LogisticsProtocol
	{
		private const string VEHICLE_TYPE = "Truck";
		private const string LOAD_TYPE = "General";
		private const string WEB_SERVICE = "user:password@http://127.0.0.1/ws";

		private readonly MccLink _link;
		private readonly DriversFile _drivers;
		private readonly ListFiles _lists;
		private int _unitId;

		public LogisticsProtocol(MccLink link, DriversFile drivers, ListFiles lists)
		{
			_link = link;
			_drivers = drivers;
			_lists = lists;
		}

		#region Received

		/// <summary>
		/// Handles one message from the terminal (already acked).
		/// </summary>
		public void MessageReceived(byte[] message)
		{
			DeviceLayer device = new DeviceLayer();
			device.Decode(message);
			_unitId = device.UnitId;

			foreach (SegmentLayer segment in device.Segments)
			{
				switch (segment.Type)
				{
					case (int)Commands.LogisticsSegmentTypes.LogisticsHeader:
						PrintHeader(new LogisticsHeaderSegment(segment));
						break;

					case (int)Commands.LogisticsSegmentTypes.Login:
						Login(new LoginSegment(segment));
						break;

					case (int)Commands.LogisticsSegmentTypes.Logout:
						LogoutSegment logout = new LogoutSegment(segment);
						Console.WriteLine("LOGOUT odometer {0} fuel {1} pallets {2} serial {3}", logout.Odometer, logout.TotalFuel, logout.PalletsCount, logout.Serial);
						break;

					case (int)Commands.LogisticsSegmentTypes.KeepAlive:
						new KeepAliveSegment(segment);
						Console.WriteLine("KEEPALIVE");
						break;

					case (int)Commands.LogisticsSegmentTypes.RequestList:
						RequestListSegment request = new RequestListSegment(segment);
						Console.WriteLine("REQUEST LIST {0}", request.Id);
						if (request.Id != null)
						{
							SendList(request.Id.Id, request.Id.Version, false);
						}
						break;

					case (int)Commands.LogisticsSegmentTypes.PreDefinedFunctionResult:
						PredefinedFunctions.ResultReceived(segment);
						break;

					default:
						if (Traffic.Received(this, segment) || Jobs.Received(this, segment))
						{
							break;
						}
						Console.WriteLine("SEGMENT {0} ({1} bytes) from unit {2}", SegmentName(segment.Type), segment.Data.Length, device.UnitId);
						break;
				}
			}
		}

		private void PrintHeader(LogisticsHeaderSegment header)
		{
			Console.WriteLine("HEADER unit {0} driver {1} fleet {2} vehicle {3} gps {4:yyyy-MM-dd HH:mm:ss} timer {5} lat {6} long {7} heading {8} speed {9}",
				_unitId, header.DriverId, header.Fleet, header.Vehicle, header.GpsTime, header.DeviceTimer,
				header.Latitude, header.Longitude, header.Heading, header.Speed);
		}

		/// <summary>
		/// Answers a login: LoggedIn for a known driver with the right PIN, else InvalidDriverId or
		/// InvalidPin.
		/// </summary>
		private void Login(LoginSegment login)
		{
			Console.WriteLine("LOGIN driver {0} pin {1} terminal {2} serial {3} hardware {4} v{5} shell {6} config {7} odometer {8} fuel {9} pallets {10}{11}",
				login.DriverId, login.Pin, login.TerminalLogin, login.Serial, login.HardwareType, login.HardwareVersion,
				login.WinCEShell, login.ShellConfigVersion, login.Odometer, login.TotalFuel, login.PalletsCount, ListIds(login));

			SendLoginResponseSegment response = new SendLoginResponseSegment();
			response.FirmwareVersion = new VersionInfo(0, 0);
			response.NecVersion = new VersionInfo(0, 0);
			response.ShellConfigVersion = new VersionInfo(0, 0);
			int pin;
			string name;
			if (!_drivers.Find(login.DriverId, out pin, out name))
			{
				response.LoginResult = SendLoginResponseSegment.ELoginResult.InvalidDriverId;
			}
			else if (pin != login.Pin)
			{
				response.LoginResult = SendLoginResponseSegment.ELoginResult.InvalidPin;
			}
			else
			{
				response.LoginResult = SendLoginResponseSegment.ELoginResult.LoggedIn;
				response.DriverId = login.DriverId;
				response.DriverName = name;
				response.VehicleType = VEHICLE_TYPE;
				response.LoadType = LOAD_TYPE;
				response.AllowFreeDial = true;
				response.WebServiceUrl = WEB_SERVICE;
			}
			Console.WriteLine("-> LOGIN RESPONSE {0} driver {1} {2}", response.LoginResult, response.DriverId, response.DriverName);
			Send(response);
		}

		/// <summary>
		/// The list ids a login names, e.g. " lists DelayReasons=5v1".
		/// </summary>
		private static string ListIds(LoginSegment login)
		{
			StringBuilder text = new StringBuilder();
			AddListId(text, "DelayReasons", login.DelayReasons);
			AddListId(text, "DeliveryQuestions", login.DeliveryQuestions);
			AddListId(text, "Divisions", login.DivisionsList);
			AddListId(text, "DriverAddressBook", login.DriverAddressBook);
			AddListId(text, "DriverEmail", login.DriverEmailAddressBook);
			AddListId(text, "DriverPhoneBook", login.DriverPhoneBook);
			AddListId(text, "FleetAddressBook", login.FleetAddressBook);
			AddListId(text, "FleetEmail", login.FleetEmailAddressBook);
			AddListId(text, "FleetPhoneBook", login.FleetPhoneBook);
			AddListId(text, "FuelStations", login.FuelStations);
			AddListId(text, "JobTemplates", login.JobTemplates);
			AddListId(text, "MassSchemes", login.MassSchemes);
			AddListId(text, "Pallets", login.Pallets);
			AddListId(text, "PickupQuestions", login.PickupQuestions);
			AddListId(text, "PostTrip", login.PostTripQuestions);
			AddListId(text, "PreTrip", login.PreTripQuestions);
			AddListId(text, "PredefinedMessages", login.PredefinedMessages);
			AddListId(text, "RejectReasons", login.RejectReasons);
			AddListId(text, "Trailers", login.Trailers);
			AddListId(text, "VehicleUsages", login.VehicleUsages);
			return text.Length == 0 ? " lists none" : " lists" + text;
		}

		private static void AddListId(StringBuilder text, string name, ListId id)
		{
			if (id != null)
			{
				text.AppendFormat(" {0}={1}", name, id);
			}
		}

		private static string SegmentName(int type)
		{
			if (Enum.IsDefined(typeof(Commands.LogisticsSegmentTypes), type))
			{
				return ((Commands.LogisticsSegmentTypes)type).ToString();
			}
			if (Enum.IsDefined(typeof(Commands.DownloadSegmentTypes), type))
			{
				return ((Commands.DownloadSegmentTypes)type).ToString();
			}
			return "type " + type;
		}

		#endregion

		#region Sent

		/// <summary>
		/// Logs the driver out: version 2 naming the driver when one is given, else version 1,
		/// which logs out whoever is logged in.
		/// </summary>
		public void ForceLogout(int driverId)
		{
			SendForceLogoutSegment segment = new SendForceLogoutSegment();
			segment.Version = driverId != 0 ? 2 : 1;
			segment.DriverUserId = driverId;
			Console.WriteLine("-> FORCE LOGOUT version {0} driver {1}", segment.Version, driverId);
			Send(segment);
		}

		/// <summary>
		/// Sends a list from its file (version -1: the highest); forceDefault sends it as a default
		/// list whatever the file says. A missing file is printed and nothing is sent.
		/// </summary>
		public void SendList(int id, int version, bool forceDefault)
		{
			string path = _lists.FindFile(id, version);
			if (path == null)
			{
				Console.WriteLine("No list file for list {0} version {1} in {2}", id, version, _lists.Folder);
				return;
			}
			bool isDefault;
			IList list = ListFiles.Read(path, new ListId(id, ListFiles.VersionOf(path)), out isDefault);

			SendListSegment segment = new SendListSegment();
			segment.List = list;
			segment.DefaultList = isDefault || forceDefault;
			Console.WriteLine("-> LIST {0} {1} with {2} item(s), default {3}", list.Id, list.ListType, list.ListItems.Count, segment.DefaultList);
			Send(segment);
		}

		/// <summary>
		/// Sends the fleet's default POI lists.
		/// </summary>
		public void SendMultiList(List<ListId> poiLists)
		{
			DefaultMultiListSegment segment = new DefaultMultiListSegment();
			segment.DefaultMultiList.Type = ListFleetDefaultsMultiTypes.Poi;
			segment.DefaultMultiList.Lists.AddRange(poiLists);
			Console.WriteLine("-> MULTILIST {0}", string.Join(" ", poiLists.ConvertAll(delegate(ListId id) { return id.ToString(); }).ToArray()));
			Send(segment);
		}

		internal void Send(SegmentLayer segment)
		{
			DeviceLayer device = new DeviceLayer();
			device.Type = (int)Commands.DeviceLayerTypes.MccDeviceLayer;
			device.StandardDeviceFlag = true;
			device.UnitId = _unitId;
			device.Segments.Add(segment);
			_link.Send(device.GetBytes());
		}

		#endregion
	}
}
