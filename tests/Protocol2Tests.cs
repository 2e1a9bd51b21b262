using System;
using System.Collections.Generic;

using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Gui.Security;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// The frame rules of protocol 2 on LogisticsDataHandlerProtocol2 handlers with no MCC. The jobs
	/// of protocol 2 run in the program started with it (Protocol2ShellTests).
	/// </summary>
	[Collection("Shell")]
	public class Protocol2Tests
	{
		private readonly Events _events = new Events();

		public Protocol2Tests(ShellFixture shell)
		{
		}

		#region Helpers

		/// <summary>
		/// A handler of the version with the unit's ids (mobile 3456), not connected to any MCC.
		/// </summary>
		public static LogisticsDataHandlerProtocol2 NewHandler(int version)
		{
			ConfigurationSection section = new ConfigurationSection("LogisticsDataHandlerProtocol2");
			section.GetStrings()["ProtocolVersion"] = version.ToString();
			section.GetStrings()["FleetId"] = "12";
			section.GetStrings()["VehicleId"] = "3456";
			section.GetStrings()["MobileId"] = "3456";
			LogisticsDataHandlerProtocol2 handler = new LogisticsDataHandlerProtocol2();
			handler.Initialise("LogisticsDataHandlerProtocol2", section);
			return handler;
		}

		/// <summary>
		/// Protocol 2 reads every jobs list's id at login and the pickup questions' id with each job:
		/// without a jobs model in the shell one is added.
		/// </summary>
		public static void EnsureJobsModel()
		{
			ModelList models = (ModelList)ServicesList.Instance["Models"];
			if (models.GetModel("Jobs") == null)
			{
				JobsModel jobs = new JobsModel();
				jobs.Initialise("Jobs", null);
				models.AddProvider(jobs);
			}
		}

		/// <summary>
		/// A frame as the MCC sends it: [ver][len16][pktNo][total][data][07][03].
		/// </summary>
		private static byte[] Frame(int version, int number, int total, byte[] data, byte spare, byte end)
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			writer.WriteByte((byte)version);
			writer.Write2ByteInteger(data.Length);
			writer.WriteByte((byte)number);
			writer.WriteByte((byte)total);
			writer.WriteByteArray(data);
			writer.WriteByte(spare);
			writer.WriteByte(end);
			return writer.ToByteArray();
		}

		private static byte[] Frame(int version, int number, int total, byte[] data)
		{
			return Frame(version, number, total, data, 0x07, 0x03);
		}

		/// <summary>
		/// [cmd][mobileId32 3456] then the values.
		/// </summary>
		private static byte[] Data(char cmd, params byte[] values)
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			writer.WriteChar(cmd);
			writer.Write4ByteInteger(3456);
			writer.WriteByteArray(values);
			return writer.ToByteArray();
		}

		private static byte[] Part(byte[] data, int offset, int length)
		{
			byte[] part = new byte[length];
			Array.Copy(data, offset, part, 0, length);
			return part;
		}

		#endregion

		#region Frame rules

		[Fact]
		public void SplitPacketsAreReassembledInAnyOrder()
		{
			// Parts in any order; a single frame amid the parts drops them and is read itself.
			LogisticsDataHandlerProtocol2 handler = NewHandler(3);
			MccLoginStatusEvent status = delegate(bool success, string text) { _events.Add("{0}|{1}", success, text); };
			handler.OnMccLoginStatus += status;
			byte[] logout = Data('O');
			Assert.True(handler.ParseDataPacket(Frame(3, 2, 2, Part(logout, 3, 2))));
			Assert.True(handler.ParseDataPacket(Frame(3, 1, 2, Part(logout, 0, 3))));
			_events.WaitFor("True|You have been logged out of this unit as you have logged into another one.");
			_events.Clear();
			Assert.True(handler.ParseDataPacket(Frame(3, 1, 2, Part(logout, 0, 3))));
			Assert.True(handler.ParseDataPacket(Frame(3, 1, 1, logout)));
			_events.WaitFor("True|You have been logged out of this unit as you have logged into another one.");
			_events.Clear();
			Assert.True(handler.ParseDataPacket(Frame(3, 2, 2, Part(logout, 3, 2))));
			// A packet number outside 1..total is refused.
			Assert.False(handler.ParseDataPacket(Frame(3, 3, 2, Part(logout, 0, 3))));
			System.Threading.Thread.Sleep(300);
			Assert.Equal(0, _events.Count);
		}

		[Fact]
		public void Version2And3LayoutsDiffer()
		{
			// In: each version takes only its own frames; lists other than divisions carry an id in v3 only.
			LogisticsDataHandlerProtocol2 v2 = NewHandler(2);
			LogisticsDataHandlerProtocol2 v3 = NewHandler(3);
			ListReceivedEvent received = delegate(object data) { _events.Add("{0}", ((IList)data).Id); };
			v2.OnDelayReasonList += received;
			v3.OnDelayReasonList += received;
			ByteStreamWriter delays = new ByteStreamWriter();
			delays.WriteChar('E');
			delays.Write4ByteInteger(0);
			delays.Write4ByteInteger(6);
			delays.Write2ByteInteger(0);
			Assert.False(v2.ParseDataPacket(Frame(3, 1, 1, Data('C', delays.ToByteArray()))));
			Assert.False(v3.ParseDataPacket(Frame(2, 1, 1, Data('C', delays.ToByteArray()))));
			Assert.True(v2.ParseDataPacket(Frame(2, 1, 1, Data('C', new byte[] { (byte)'E', 0, 0, 0, 6, 0, 0 }))));
			Assert.True(v3.ParseDataPacket(Frame(3, 1, 1, Data('C', new byte[] { (byte)'E', 0, 0, 0, 9, 0, 0, 0, 6, 0, 0 }))));
			_events.WaitFor("0v6");
			_events.WaitFor("9v6");
		}

		[Fact]
		public void FramesEndWithTheSpareByteAndTheEndMarker()
		{
			LogisticsDataHandlerProtocol2 handler = NewHandler(3);
			MccLoginStatusEvent status = delegate(bool success, string text) { _events.Add("{0}", success); };
			handler.OnMccLoginStatus += status;
			Assert.False(handler.ParseDataPacket(Frame(3, 1, 1, Data('O'), 0x00, 0x03)));
			Assert.False(handler.ParseDataPacket(Frame(3, 1, 1, Data('O'), 0x07, 0x00)));
			System.Threading.Thread.Sleep(300);
			Assert.Equal(0, _events.Count);
			Assert.True(handler.ParseDataPacket(Frame(3, 1, 1, Data('O'))));
			_events.WaitFor("True");
		}

		#endregion
	}
}
