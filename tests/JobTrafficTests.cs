using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using MelbeMex.Sys.IO;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.GenericProtocol;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.History;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// The job traffic of protocol 1 (J11) through the running program's data handler, the MCC
	/// stand-in answering over loopback with the job of its jobs/sample.txt.
	/// </summary>
	[Collection("Shell")]
	public class JobTrafficTests
	{
		private readonly ShellFixture _shell;
		private readonly Events _events = new Events();

		public JobTrafficTests(ShellFixture shell)
		{
			_shell = shell;
			// Every test here talks to the MCC, so nothing runs until the program's log shows the
			// link up, for at most 20 s.
			ShellFixture.Wait(delegate { return ShellFixture.ReadLog().Contains("connected to the MCC at"); }, 20000);
		}

		private static BaseMccDataHandler Handler
		{
			// The cast throws if the "Mcc" service, or its data handler, is of another type than
			// the one the events below are hooked on.
			get { return (BaseMccDataHandler)((InterfaceCommsService)ServicesList.Instance["Mcc"]).DataHandler; }
		}

		private int ServerCount(string text)
		{
			// Regex.Escape makes the text match literally. The count covers everything the server
			// printed so far, so callers take a count first and compare against it.
			return Regex.Matches(_shell.ServerOutput, Regex.Escape(text)).Count;
		}

		internal static string Pallets(List<PalletLoad> pallets)
		{
			// For example, Load(1, 10) and Load(2, 4) give "1x10+2x4". An empty list gives "",
			// which the round-trip asserts rely on as "||".
			return string.Join("+", pallets.ConvertAll(delegate(PalletLoad pallet) { return pallet.PalletType + "x" + pallet.Count; }).ToArray());
		}

		[Fact]
		public void JobsFromTheBackOfficeAreAcknowledgedAndRaised()
		{
			// The handlers are kept in locals so that the same delegates can be removed in
			// finally. Left hooked on the shared handler, they would keep feeding this finished
			// test's Events.
			JobEvent job = delegate(IJob received, int original) { _events.Raised(received, original); };
			DeleteJobEvent cancel = delegate(int dispatchId, string message) { _events.Raised(dispatchId, message); };
			LegsEvent legs = delegate(List<ILeg> received) { _events.Raised(received); };
			DeleteLegEvent deleteLegs = delegate(int dispatchId, List<int> legIds, string message) { _events.Raised(dispatchId, legIds, message); };
			Handler.OnJob += job;
			Handler.OnDeleteJob += cancel;
			Handler.OnLegs += legs;
			Handler.OnDeleteLeg += deleteLegs;
			// This is a baseline, so acknowledgements already in the shared server output from
			// earlier tests are not counted.
			int acknowledged = ServerCount("JOB ITEM RECEIVED");
			try
			{
				_shell.ServerCommand("job jobs/sample.txt");
				// The job event's two arguments come back as one array: the job, then the original
				// dispatch id, which is 0 for this job.
				object[] created = _events.Next<object[]>();
				PalletsJob sent = (PalletsJob)created[0];
				Assert.Equal(0, created[1]);
				// The fields are joined with "|" so that one assert shows every field at once. The
				// order of the array must match the expected string.
				Assert.Equal("1001|4711|JOB-4711|Pallets Dandenong to Clayton|D-554|General|Normal|True|17,18",
					string.Join("|", new object[] { sent.DispatchId, sent.JobReferenceInt, sent.JobReference, sent.Title, sent.DocketNumber, sent.LoadType, sent.Status,
						sent.CreateRejectItemsLeg, string.Join(",", sent.TrailerIds.ConvertAll(delegate(int id) { return id.ToString(); }).ToArray()) }));
				PalletsPickupLeg pickup = (PalletsPickupLeg)sent.Legs[0];
				// Coordinates are formatted with the invariant culture so that the decimal point
				// does not depend on the machine. The email flags are cast to EMailFlag so that
				// they print as names.
				Assert.Equal("1001|11|1|Pick up at the depot|Depot|1 Depot Road, Dandenong|0397001234|-37.9874|145.2149|200|Arrived, Departed|2024-05-01 07:30:00|15",
					string.Join("|", new object[] { pickup.DispatchId, pickup.LegId, pickup.LegNumber, pickup.Title, pickup.Location.Name, pickup.Location.Address,
						pickup.Location.PhoneNumber, pickup.Location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture),
						pickup.Location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture), pickup.Location.Radius, (EMailFlag)pickup.Location.EmailFlags,
						pickup.Time.ArriveTime.ToString("yyyy-MM-dd HH:mm:ss"), pickup.Time.ArriveTimeTolerance }));
				PalletsPickupAction pickupAction = (PalletsPickupAction)pickup.LegActions[0];
				Assert.Equal("111|11|3|1x10+2x4", pickupAction.LegActionId + "|" + pickupAction.LegId + "|" + pickupAction.DivisionId + "|" + Pallets(pickupAction.Pallets));
				PalletsQuestionAction question = (PalletsQuestionAction)pickup.LegActions[1];
				Assert.Equal("112|5v1|True|False|True", question.LegActionId + "|" + question.QuestionListId + "|" + question.DelayReasonRequired + "|"
					+ question.DocumentationRequired + "|" + question.PodRequired);
				PalletsDeliveryLeg delivery = (PalletsDeliveryLeg)sent.Legs[1];
				PalletsDeliveryAction deliveryAction = (PalletsDeliveryAction)delivery.LegActions[0];
				// PreviousCompletedLegs[0] is 11: the delivery depends on the pickup leg of the
				// same job.
				Assert.Equal("12|EX-77|11|True|121|1x10+2x4|1x2", delivery.LegId + "|" + delivery.ExchangePalletOrderNo + "|" + delivery.PreviousCompletedLegs[0] + "|"
					+ delivery.AutoComplete + "|" + deliveryAction.LegActionId + "|" + Pallets(deliveryAction.Pallets) + "|" + Pallets(deliveryAction.ExchangePallets));

				// A cancel without a message is raised with none.
				_shell.ServerCommand("canceljob 1001");
				// The delete-job event also comes back as an array: the dispatch id, then the
				// message.
				Assert.Equal(new object[] { 1001, null }, _events.Next<object[]>());
				_shell.ServerCommand("canceljob 1001 Customer closed");
				Assert.Equal(new object[] { 1001, "Customer closed" }, _events.Next<object[]>());

				// The leg after the job's highest, which the job keeps: the next one follows it.
				_shell.ServerCommand("addlegs 1001");
				PalletsDeliveryLeg added = (PalletsDeliveryLeg)Assert.Single(_events.Next<List<ILeg>>());
				Assert.Equal("1001|13|Extra drop|1x3", added.DispatchId + "|" + added.LegId + "|" + added.Title + "|" + Pallets(((PalletsDeliveryAction)added.LegActions[0]).Pallets));
				_shell.ServerCommand("addlegs 1001");
				// The second added leg gets 14, so numbering goes on from the leg added before,
				// not from the job's original legs.
				Assert.Equal(14, Assert.Single(_events.Next<List<ILeg>>()).LegId);

				// Both leg ids travel in one delete, and they come back in the order they were
				// given.
				_shell.ServerCommand("deletelegs 1001 11 12");
				object[] deleted = _events.Next<object[]>();
				Assert.Equal(1001, deleted[0]);
				Assert.Equal(new List<int> { 11, 12 }, (List<int>)deleted[1]);
				// A delete without a message is raised with a null message, as the cancel above
				// was.
				Assert.Null(deleted[2]);

				// Each of the six is acknowledged.
				ShellFixture.Wait(delegate { return ServerCount("JOB ITEM RECEIVED") == acknowledged + 6; }, 10000);
			}
			finally
			{
				// Unhooking runs even when an assert fails, so a failed test cannot push events
				// into the next one.
				Handler.OnJob -= job;
				Handler.OnDeleteJob -= cancel;
				Handler.OnLegs -= legs;
				Handler.OnDeleteLeg -= deleteLegs;
			}
		}

		[Fact]
		public void JobProgressArrivesWithItsValues()
		{
			PalletsDeliveryLeg leg = new PalletsDeliveryLeg();
			leg.DispatchId = 1001;
			leg.LegId = 12;
			leg.Title = "Deliver to Acme";
			leg.Location.Address = "22 Example Street, Clayton";
			leg.Status = LegStatus.Completed;
			PalletsDeliveryAction action = new PalletsDeliveryAction();
			action.LegActionId = 121;
			action.LegId = 12;
			action.Status = ActionStatus.Completed;
			PalletsDeliveryCompletedAction done = new PalletsDeliveryCompletedAction();
			done.LegActionId = 121;
			done.PalletListId = new ListId(9, 1);
			done.RejectListId = new ListId(10, 2);
			done.RejectReasonId = 4;
			done.ExchangedPalletsOrderNumber = "EX-77";
			done.Pallets.Add(Load(1, 9));
			done.RejectedPallets.Add(Load(1, 1));
			done.ExchangedPallets.Add(Load(1, 2));
			leg.CompletedActions.Add(done);
			// The null holds the place of an action not done yet. It prints as "[not done]" in the
			// LEG COMPLETED line.
			leg.CompletedActions.Add(null);
			JobAction jobAction = new JobAction();
			jobAction.DispatchId = 1001;
			jobAction.JobActionId = 7;
			jobAction.JobActionType = 2;
			jobAction.Status = ActionStatus.Started;
			CompletedJobAction jobActionDone = new CompletedJobAction();
			jobActionDone.JobActionId = 7;

			// All fourteen sends go out first; only afterwards does the test wait for each line
			// the server prints for them.
			Handler.SendJobReadByDriver(1001);
			Handler.SendStartJobTransaction(1001);
			Handler.SendArriveSitePacket(1001, 12, ArriveTypes.Arrived, LegTypes.Delivery);
			Handler.SendJobAlertMessage(EMailFlag.Approaching, 1001, 12, LegTypes.Delivery);
			Handler.SendLegActionStatusChanged(action, 1001);
			Handler.SendLegActionCompleted(done, 1001, 12);
			Handler.SendUpdateLegAction(1001, action, done);
			Handler.SendUpdateLegInfo(leg);
			Handler.SendLegStatusChanged(leg);
			Handler.SendLegCompleted(leg);
			Handler.SendJobActionStatusChanged(jobAction, 1001);
			Handler.SendJobActionCompleted(jobActionDone, 1001);
			Handler.SendJobStatusChanged(1001, JobStatus.Completed);
			Handler.SendStopJobTransaction(1001);

			// This is how the server prints the completed delivery. The same text appears inside
			// three of the lines below, because that action travels in each of them. The
			// return-rejected flag and the returned pallets were never set, so they print as False
			// and none.
			string delivered = "Delivery done 121 return rejected False list 9v1 reject list 10v2 reason 4 order \"EX-77\" pallets 1x9 rejected 1x1 exchanged 1x2 returned none";
			_shell.WaitForServer("JOB READ 1001");
			_shell.WaitForServer("JOB TRANSACTION START 1001");
			// Odometer and fuel are never set by this test, yet they appear on every progress line
			// that carries them.
			_shell.WaitForServer("ARRIVE SITE Arrived job 1001 leg 12 Delivery odometer 120345 fuel 5400");
			_shell.WaitForServer("JOB ALERT Approaching job 1001 leg 12 Delivery");
			_shell.WaitForServer("LEG ACTION STATUS job 1001 leg 12 action 121 Delivery Completed");
			_shell.WaitForServer("LEG ACTION COMPLETED job 1001 leg 12 odometer 120345 fuel 5400 [" + delivered + "]");
			// The action's own pallet lists are empty and its division is unset, hence "division 0
			// pallets none exchange none".
			_shell.WaitForServer("UPDATE LEG ACTION job 1001 [Delivery action 121 leg 12 Completed division 0 pallets none exchange none] done [" + delivered + "]");
			_shell.WaitForServer("UPDATE LEG INFO job 1001 leg 12 \"Deliver to Acme\" \"22 Example Street, Clayton\"");
			_shell.WaitForServer("LEG STATUS job 1001 leg 12 Completed");
			_shell.WaitForServer("LEG COMPLETED job 1001 leg 12 Delivery odometer 120345 fuel 5400 [" + delivered + "] [not done]");
			_shell.WaitForServer("JOB ACTION STATUS job 1001 action 7 type 2 Started");
			_shell.WaitForServer("JOB ACTION COMPLETED job 1001 action 7 odometer 120345 fuel 5400");
			_shell.WaitForServer("JOB STATUS job 1001 Completed");
			_shell.WaitForServer("JOB TRANSACTION END 1001");
		}

		[Fact]
		public void JobsCreatedOnTheTerminalGetTheBackOfficesIds()
		{
			NewLegIdsEvent legIds = delegate(SendCreatedLegIdSegment reply) { _events.Raised(reply); };
			NewJobActionIdsEvent jobActionIds = delegate(SendCreatedJobActionIdSegment reply) { _events.Raised(reply); };
			NewLegActionIdsEvent legActionIds = delegate(SendCreatedLegActionIdSegment reply) { _events.Raised(reply); };
			Handler.OnNewLegIds += legIds;
			Handler.OnNewJobActionIds += jobActionIds;
			Handler.OnNewLegActionIds += legActionIds;
			try
			{
				PalletsJob job = new PalletsJob();
				// Negative ids mark a job, leg or action made on the terminal. Each reply below
				// pairs such an id with the id the back office gives it.
				job.DispatchId = -1;
				job.JobReference = "U-1";
				job.Title = "Extra run";
				List<UnitCreateJobSegment.NewLegInfo> legInfo = new List<UnitCreateJobSegment.NewLegInfo>();
				legInfo.Add(new UnitCreateJobSegment.NewLegInfo(-2, LegTypes.Pickup, 42, new ListId(7, 2)));
				// A leg without a list id prints an empty list ("list ]").
				legInfo.Add(new UnitCreateJobSegment.NewLegInfo(-3, LegTypes.Delivery, 43, null));
				Handler.SendCreateNewJob(3, new ListId(6, 1), job, legInfo, 42, new ListId(7, 2));
				_shell.WaitForServer("UNIT CREATE JOB -1 reference \"U-1\" 0 template 3 list 6v1 \"Extra run\" docket \"\" customer 42 list 7v2 odometer 120345 fuel 5400"
					+ " legs [leg -2 Pickup customer 42 list 7v2] [leg -3 Delivery customer 43 list ]");

				PalletsPickupLeg leg = new PalletsPickupLeg();
				leg.DispatchId = 1001;
				leg.LegId = -4;
				leg.Title = "Extra pickup";
				Handler.SendCreateNewLeg(leg, 42, new ListId(7, 2));
				// Only the start of the leg's description is matched, so the line has no closing
				// bracket.
				_shell.WaitForServer("UNIT CREATE LEG customer 42 list 7v2 odometer 120345 fuel 5400 [leg -4 #0 of job 1001 Pickup \"Extra pickup\"");
				_shell.ServerCommand("legreply");
				SendCreatedLegIdSegment legReply = _events.Next<SendCreatedLegIdSegment>();
				Assert.Equal("1001|-4", legReply.DispatchId + "|" + legReply.UnitLegId);
				// The back office's leg id is taken from the decoded reply. The server's line must
				// then print that very id.
				Assert.Contains("-> LEG REPLY job 1001 unit leg -4 leg " + legReply.LegId, _shell.ServerOutput);

				JobAction jobAction = new JobAction();
				jobAction.DispatchId = 1001;
				jobAction.JobActionId = -5;
				jobAction.JobActionType = 2;
				// Passing no completed action prints "done none".
				Handler.SendCreateNewJobAction(jobAction, null);
				_shell.WaitForServer("UNIT CREATE JOB ACTION job 1001 action -5 type 2 Normal done none");
				_shell.ServerCommand("jobactionreply");
				SendCreatedJobActionIdSegment jobActionReply = _events.Next<SendCreatedJobActionIdSegment>();
				Assert.Equal("1001|-5", jobActionReply.DispatchId + "|" + jobActionReply.UnitJobActionId);
				Assert.Contains("-> JOB ACTION REPLY job 1001 unit action -5 action " + jobActionReply.JobActionId, _shell.ServerOutput);

				PalletsPickupAction action = new PalletsPickupAction();
				action.LegId = 11;
				action.LegActionId = -6;
				action.Pallets.Add(Load(2, 5));
				// For a leg action, no completed action prints "done [not done]" instead.
				Handler.SendCreateNewLegAction(1001, action, null);
				_shell.WaitForServer("UNIT CREATE LEG ACTION job 1001 [Pickup action -6 leg 11 Normal division 0 pallets 2x5] done [not done]");
				_shell.ServerCommand("legactionreply");
				SendCreatedLegActionIdSegment legActionReply = _events.Next<SendCreatedLegActionIdSegment>();
				Assert.Equal("1001|11|-6", legActionReply.DispatchId + "|" + legActionReply.LegId + "|" + legActionReply.UnitLegActionId);
				Assert.Contains("-> LEG ACTION REPLY job 1001 leg 11 unit action -6 action " + legActionReply.LegActionId, _shell.ServerOutput);

				Handler.SendCreateContainerJobRequest(42, new ListId(7, 2), new List<string> { "MSCU1234567", "TGHU7654321" });
				_shell.WaitForServer("CONTAINER JOB REQUEST customer 42 list 7v2 containers MSCU1234567,TGHU7654321");
			}
			finally
			{
				Handler.OnNewLegIds -= legIds;
				Handler.OnNewJobActionIds -= jobActionIds;
				Handler.OnNewLegActionIds -= legActionIds;
			}
		}

		[Fact]
		public void HistoryComesBackForADateRangeOrOneJob()
		{
			JobHistoryEvent history = delegate(SendJobHistorySegment received) { _events.Raised(received); };
			JobHistoryDetailedEvent detailed = delegate(SendJobHistoryDetailedSegment received) { _events.Raised(received); };
			JobEvent job = delegate(IJob received, int original) { _events.Raised(received, original); };
			Handler.OnJobHistory += history;
			Handler.OnJobHistoryDetailed += detailed;
			Handler.OnJob += job;
			try
			{
				// This is taken before the job is sent. The job date must lie between 5 s before
				// it and 30 s after it.
				DateTime sent = DateTime.UtcNow;
				_shell.ServerCommand("job jobs/sample.txt");
				// The job must have arrived before its status changes. The job event itself is not
				// checked here.
				_events.Next<object[]>();
				Handler.SendJobStatusChanged(1001, JobStatus.Started);
				_shell.WaitForServer("JOB STATUS job 1001 Started");

				// The window of one hour either side must hold the job sent just now.
				Handler.SendRequestJobHistory(sent.AddHours(-1), sent.AddHours(1));
				SendJobHistorySegment.JobHistoryItem item = _events.Next<SendJobHistorySegment>().Jobs.Find(delegate(SendJobHistorySegment.JobHistoryItem i) { return i.DispatchId == 1001; });
				Assert.Equal("Pallets Dandenong to Clayton|Started", item.Title + "|" + item.Status);
				Assert.InRange(item.JobDate, sent.AddSeconds(-5), sent.AddSeconds(30));

				// A range in 2000 holds no job. The server's line shows that both dates arrive as
				// they were sent.
				Handler.SendRequestJobHistory(new DateTime(2000, 1, 1), new DateTime(2000, 1, 2));
				Assert.Empty(_events.Next<SendJobHistorySegment>().Jobs);
				_shell.WaitForServer(" from 2000-01-01 00:00:00 to 2000-01-02 00:00:00");

				// The detailed history returns the whole job, with its legs and their actions.
				Handler.SendRequestDetailedJobHistory(1001);
				PalletsJob full = (PalletsJob)_events.Next<SendJobHistoryDetailedSegment>().Job;
				Assert.Equal("1001|Started|2|111|121", full.DispatchId + "|" + full.Status + "|" + full.Legs.Count + "|" + full.Legs[0].LegActions[0].LegActionId
					+ "|" + full.Legs[1].LegActions[0].LegActionId);

				// Unasked: the history of every job the back office sent.
				_shell.ServerCommand("history");
				Assert.Contains(_events.Next<SendJobHistorySegment>().Jobs, delegate(SendJobHistorySegment.JobHistoryItem i) { return i.DispatchId == 1001; });
			}
			finally
			{
				Handler.OnJobHistory -= history;
				Handler.OnJobHistoryDetailed -= detailed;
				Handler.OnJob -= job;
			}
		}

		/// <summary>
		/// Builds one pallet line: for example, Load(1, 10) prints as "1x10" through Pallets.
		/// </summary>
		internal static PalletLoad Load(int type, int count)
		{
			PalletLoad pallet = new PalletLoad();
			pallet.PalletType = type;
			pallet.Count = count;
			return pallet;
		}
	}

	/// <summary>
	/// Job segments encoded and decoded again, where their encoding has rules.
	/// </summary>
	public class JobSegmentTests
	{
		[Fact]
		public void PalletLoadsKeepTheirListsOrderAndCounts()
		{
			PalletsDeliveryCompletedAction delivered = new PalletsDeliveryCompletedAction();
			delivered.LegActionId = 121;
			delivered.Pallets.Add(JobTrafficTests.Load(1, 10));
			delivered.Pallets.Add(JobTrafficTests.Load(2, 4));
			// A count of 70000 is above 65535, so it checks that counts are not cut to 16 bits on
			// the way.
			delivered.Pallets.Add(JobTrafficTests.Load(1, 70000));
			delivered.RejectedPallets.Add(JobTrafficTests.Load(2, 1));
			delivered.ReturnedPallets.Add(JobTrafficTests.Load(3, 2));
			PalletsPickupCompletedAction picked = new PalletsPickupCompletedAction();
			picked.LegActionId = 111;
			picked.DivisionId = 3;
			JobLegCompletedSegment leg = new JobLegCompletedSegment();
			leg.CompletedActions = new List<ICompetedAction> { delivered, picked };

			// The segment is encoded, then decoded into a new segment.
			List<ICompetedAction> read = new JobLegCompletedSegment(TrafficSegmentTests.RoundTrip(leg)).CompletedActions;
			PalletsDeliveryCompletedAction readDelivered = (PalletsDeliveryCompletedAction)read[0];
			// The exchanged pallets were left empty and come back as "", hence the "||".
			Assert.Equal("1x10+2x4+1x70000|2x1||3x2", JobTrafficTests.Pallets(readDelivered.Pallets) + "|" + JobTrafficTests.Pallets(readDelivered.RejectedPallets) + "|"
				+ JobTrafficTests.Pallets(readDelivered.ExchangedPallets) + "|" + JobTrafficTests.Pallets(readDelivered.ReturnedPallets));
			// No pallets stay none, and an unset pallet list id stays unset.
			Assert.Empty(((PalletsPickupCompletedAction)read[1]).Pallets);
			Assert.Null(((PalletsPickupCompletedAction)read[1]).PalletListId);
		}

		[Fact]
		public void LegAndActionListsKeepTheirKindsAndOrder()
		{
			PalletsJob job = new PalletsJob();
			job.DispatchId = 1001;
			PalletsDeliveryLeg delivery = new PalletsDeliveryLeg();
			delivery.LegId = 12;
			// Leg 11 is added before 10, and the decoded list keeps that order, not a sorted one.
			delivery.PreviousCompletedLegs.Add(11);
			delivery.PreviousCompletedLegs.Add(10);
			PalletsQuestionAction question = new PalletsQuestionAction();
			question.LegActionId = 122;
			question.QuestionListId = new ListId(5, 1);
			// The question is added before the delivery action even though its id is higher.
			// Actions keep the order in which they were added.
			delivery.AddLegAction(question);
			PalletsDeliveryAction drop = new PalletsDeliveryAction();
			drop.LegActionId = 121;
			drop.ExchangePallets.Add(JobTrafficTests.Load(1, 2));
			delivery.AddLegAction(drop);
			// A leg's completed actions hold a place (null) for each action not done yet.
			delivery.CompletedActions.Add(null);
			PalletsQuestionCompletedAction answered = new PalletsQuestionCompletedAction();
			answered.LegActionId = 122;
			answered.Pod = "J. Smith";
			// The signature is two bytes, and only its length is checked after decoding.
			answered.AnsweredQuestions = new AnsweredQuestions(new ListId(5, 1), new List<Answer> { new Answer(1, "Y"), new Answer(2, "Dock 4") }, new byte[] { 1, 2 });
			delivery.CompletedActions.Add(answered);
			PalletsPickupLeg pickup = new PalletsPickupLeg();
			pickup.LegId = 11;
			pickup.DangerousGoods = true;
			// The delivery is added before the pickup, and the decoded legs keep both that order
			// and their kinds.
			job.AddLeg(delivery);
			job.AddLeg(pickup);
			// Trailer ids also keep the order of adding: 18, then 17.
			job.TrailerIds.Add(18);
			job.TrailerIds.Add(17);
			CreateJobSegment create = new CreateJobSegment();
			create.AllocationId = 3;
			create.OriginalDispatchId = 999;
			create.Job = job;

			CreateJobSegment read = new CreateJobSegment(TrafficSegmentTests.RoundTrip(create));
			Assert.Equal("3|999", read.AllocationId + "|" + read.OriginalDispatchId);
			PalletsJob readJob = (PalletsJob)read.Job;
			Assert.Equal(new List<int> { 18, 17 }, readJob.TrailerIds);
			PalletsDeliveryLeg readDelivery = Assert.IsType<PalletsDeliveryLeg>(readJob.Legs[0]);
			Assert.True(Assert.IsType<PalletsPickupLeg>(readJob.Legs[1]).DangerousGoods);
			Assert.Equal(new List<int> { 11, 10 }, readDelivery.PreviousCompletedLegs);
			Assert.Equal("5v1", Assert.IsType<PalletsQuestionAction>(readDelivery.LegActions[0]).QuestionListId.ToString());
			Assert.Equal("1x2", JobTrafficTests.Pallets(Assert.IsType<PalletsDeliveryAction>(readDelivery.LegActions[1]).ExchangePallets));
			Assert.Null(readDelivery.CompletedActions[0]);
			PalletsQuestionCompletedAction readAnswered = Assert.IsType<PalletsQuestionCompletedAction>(readDelivery.CompletedActions[1]);
			Assert.Equal("J. Smith|5v1|1=Y|2=Dock 4|2", readAnswered.Pod + "|" + readAnswered.AnsweredQuestions.QuestionListId + "|"
				+ readAnswered.AnsweredQuestions.Answers[0].QuestionId + "=" + readAnswered.AnsweredQuestions.Answers[0].QuestionAnswer + "|"
				+ readAnswered.AnsweredQuestions.Answers[1].QuestionId + "=" + readAnswered.AnsweredQuestions.Answers[1].QuestionAnswer + "|"
				+ readAnswered.AnsweredQuestions.Signature.Length);

			DeleteLegsSegment delete = new DeleteLegsSegment();
			delete.DispatchId = 1001;
			delete.LegIds = new List<int> { 12, 11 };
			Assert.Equal(new List<int> { 12, 11 }, new DeleteLegsSegment(TrafficSegmentTests.RoundTrip(delete)).LegIds);
			AddLegsSegment add = new AddLegsSegment();
			add.Legs = new List<ILeg>();
			// An empty leg list decodes as an empty list, not as null.
			Assert.Empty(new AddLegsSegment(TrafficSegmentTests.RoundTrip(add)).Legs);
		}
	}
}
