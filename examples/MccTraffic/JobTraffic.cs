using System;
using System.Collections.Generic;

using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.History;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Examples.MccTraffic
{
	/// <summary>
	/// The job traffic as the terminal's jobs part makes it: each outbound job call once with the
	/// values file's job, leg, action and pallets, and a line for each job event.
	/// </summary>
	public static class JobTraffic
	{
		/// <summary>
		/// Each key read below must be in the values; a missing key throws KeyNotFoundException,
		/// and a number that does not parse throws FormatException.
		/// </summary>
		public static void MakeCalls(BaseMccDataHandler handler, Dictionary<string, string> values)
		{
			int dispatchId = Int32.Parse(values["jobDispatch"]);
			PalletsPickupLeg leg = new PalletsPickupLeg();
			leg.DispatchId = dispatchId;
			leg.LegId = Int32.Parse(values["jobLeg"]);
			leg.Title = values["jobLegTitle"];
			leg.Location.Address = values["jobLegAddress"];
			leg.Status = LegStatus.Completed;
			PalletsPickupAction action = new PalletsPickupAction();
			// The action carries its leg's id, so it belongs to that leg.
			action.LegId = leg.LegId;
			action.LegActionId = Int32.Parse(values["jobLegAction"]);
			action.Status = ActionStatus.Completed;
			leg.AddLegAction(action);
			PalletsPickupCompletedAction done = new PalletsPickupCompletedAction();
			done.LegActionId = action.LegActionId;
			done.PalletListId = ListIdOf(values["palletList"]);
			// Pallets are type x count, joined by '+': "3x10+5x2" gives 10 of type 3 and 2 of type
			// 5.
			foreach (string load in values["pallets"].Split('+'))
			{
				PalletLoad pallet = new PalletLoad();
				pallet.PalletType = Int32.Parse(load.Split('x')[0]);
				pallet.Count = Int32.Parse(load.Split('x')[1]);
				done.Pallets.Add(pallet);
			}
			leg.CompletedActions.Add(done);
			JobAction jobAction = new JobAction();
			jobAction.DispatchId = dispatchId;
			jobAction.JobActionId = Int32.Parse(values["jobAction"]);
			jobAction.JobActionType = Int32.Parse(values["jobActionType"]);
			jobAction.Status = ActionStatus.Completed;
			CompletedJobAction jobActionDone = new CompletedJobAction();
			jobActionDone.JobActionId = jobAction.JobActionId;

			// Progress of the back office's job.
			handler.SendJobReadByDriver(dispatchId);
			handler.SendJobStatusChanged(dispatchId, JobStatus.Started);
			handler.SendStartJobTransaction(dispatchId);
			handler.SendArriveSitePacket(dispatchId, leg.LegId, ArriveTypes.Arrived, LegTypes.Pickup);
			handler.SendJobAlertMessage(EMailFlag.Arrived, dispatchId, leg.LegId, LegTypes.Pickup);
			handler.SendLegActionStatusChanged(action, dispatchId);
			handler.SendLegActionCompleted(done, dispatchId, leg.LegId);
			handler.SendUpdateLegAction(dispatchId, action, done);
			handler.SendUpdateLegInfo(leg);
			handler.SendLegStatusChanged(leg);
			handler.SendLegCompleted(leg);
			handler.SendJobActionStatusChanged(jobAction, dispatchId);
			handler.SendJobActionCompleted(jobActionDone, dispatchId);
			handler.SendStopJobTransaction(dispatchId);

			// Created on the terminal (the MCC's ids come back as OnNewLegIds and the like).
			int customerId = Int32.Parse(values["customer"]);
			ListId customerList = ListIdOf(values["customerList"]);
			PalletsJob job = new PalletsJob();
			job.DispatchId = Int32.Parse(values["newJob"]);
			job.Title = values["newJobTitle"];
			List<UnitCreateJobSegment.NewLegInfo> legInfo = new List<UnitCreateJobSegment.NewLegInfo>();
			// The new leg takes the completed leg's id as its unit id, and the customer the job
			// uses.
			legInfo.Add(new UnitCreateJobSegment.NewLegInfo(leg.LegId, LegTypes.Pickup, customerId, customerList));
			handler.SendCreateNewJob(Int32.Parse(values["jobTemplate"]), ListIdOf(values["jobTemplateList"]), job, legInfo, customerId, customerList);
			handler.SendCreateNewLeg(leg, customerId, customerList);
			handler.SendCreateNewJobAction(jobAction, jobActionDone);
			handler.SendCreateNewLegAction(dispatchId, action, done);
			// The values' containers are comma-separated.
			handler.SendCreateContainerJobRequest(customerId, customerList, new List<string>(values["containers"].Split(',')));

			// History: the last days (the stand-in dates its jobs in UTC), then the job in full.
			handler.SendRequestJobHistory(DateTime.UtcNow.AddDays(-Int32.Parse(values["historyDays"])), DateTime.UtcNow);
			handler.SendRequestDetailedJobHistory(dispatchId);
		}

		public static void PrintEvents(BaseMccDataHandler handler)
		{
			handler.OnJob += delegate(IJob job, int originalDispatchId)
			{
				// The cast holds only for PalletsJob; another job type throws
				// InvalidCastException.
				Console.WriteLine("job {0} (original {1}) \"{2}\": {3}", job.DispatchId, originalDispatchId, job.Title, Legs(((PalletsJob)job).Legs));
			};
			handler.OnDeleteJob += delegate(int dispatchId, string message)
			{
				Console.WriteLine("job {0} cancelled: {1}", dispatchId, message ?? "no message");
			};
			handler.OnLegs += delegate(List<ILeg> legs) { Console.WriteLine("legs added: {0}", Legs(legs)); };
			handler.OnDeleteLeg += delegate(int dispatchId, List<int> legIds, string message)
			{
				Console.WriteLine("legs of job {0} deleted: {1}", dispatchId, string.Join(",", legIds.ConvertAll(delegate(int id) { return id.ToString(); }).ToArray()));
			};
			handler.OnNewLegIds += delegate(SendCreatedLegIdSegment reply)
			{
				Console.WriteLine("new leg of job {0}: unit id {1}, MCC id {2}", reply.DispatchId, reply.UnitLegId, reply.LegId);
			};
			handler.OnNewJobActionIds += delegate(SendCreatedJobActionIdSegment reply)
			{
				Console.WriteLine("new job action of job {0}: unit id {1}, MCC id {2}", reply.DispatchId, reply.UnitJobActionId, reply.JobActionId);
			};
			handler.OnNewLegActionIds += delegate(SendCreatedLegActionIdSegment reply)
			{
				Console.WriteLine("new leg action of job {0} leg {1}: unit id {2}, MCC id {3}", reply.DispatchId, reply.LegId, reply.UnitLegActionId, reply.LegActionId);
			};
			handler.OnJobHistory += delegate(SendJobHistorySegment history)
			{
				Console.WriteLine("job history: {0} job(s)", history.Jobs.Count);
				foreach (SendJobHistorySegment.JobHistoryItem item in history.Jobs)
				{
					Console.WriteLine("  {0} \"{1}\" {2:yyyy-MM-dd HH:mm} {3}", item.DispatchId, item.Title, item.JobDate, item.Status);
				}
			};
			handler.OnJobHistoryDetailed += delegate(SendJobHistoryDetailedSegment history)
			{
				Console.WriteLine("job history of {0} \"{1}\": {2}", history.Job.DispatchId, history.Job.Title, Legs(((PalletsJob)history.Job).Legs));
			};
		}

		/// <summary>
		/// Each leg: id, type, title and its actions' pallets (type x count).
		/// </summary>
		private static string Legs(List<ILeg> legs)
		{
			List<string> text = new List<string>();
			foreach (ILeg leg in legs)
			{
				List<string> actions = new List<string>();
				foreach (ILegAction action in leg.LegActions)
				{
					// Actions of other types list no pallets.
					List<PalletLoad> pallets = action is PalletsPickupAction ? ((PalletsPickupAction)action).Pallets
						: action is PalletsDeliveryAction ? ((PalletsDeliveryAction)action).Pallets : new List<PalletLoad>();
					actions.Add(action.LegActionType + " " + action.LegActionId + " "
						+ string.Join("+", pallets.ConvertAll(delegate(PalletLoad pallet) { return pallet.PalletType + "x" + pallet.Count; }).ToArray()));
				}
				text.Add(string.Format("leg {0} {1} \"{2}\" [{3}]", leg.LegId, leg.LegType, leg.Title, string.Join(", ", actions.ToArray())));
			}
			return string.Join("; ", text.ToArray());
		}

		private static ListId ListIdOf(string text)
		{
			// "12v3" gives id 12, version 3.
			string[] parts = text.Split('v');
			return new ListId(Int32.Parse(parts[0]), Int32.Parse(parts[1]));
		}
	}
}
