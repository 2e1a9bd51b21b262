// Stand-in for the MCC back-office server: the job traffic of protocol 1 (jobs, legs, actions,
// pallets, history) both ways.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using MelbeMex.Transport.GenericProtocol;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Container;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.History;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// Prints each job segment from the terminal with its values, keeps the jobs it sent (their
	/// status follows the terminal's job status changes) to answer history requests with, and runs
	/// the tester's job commands. A job comes from a description file (jobs/sample.txt shows its
	/// form); a job's history date is when it was sent, in UTC; the MCC ids of the replies to
	/// unit-created legs and actions count from 5001.
	/// </summary>
	public static class Jobs
	{
		public const string HELP =
			"  job <file>                             send the job of a description file (jobs/sample.txt)\n" +
			"  canceljob <dispatchId> [message]       cancel a job\n" +
			"  addlegs <dispatchId>                   add a delivery leg (with a delivery action) to a job\n" +
			"  deletelegs <dispatchId> <legId> ...    delete legs of a job\n" +
			"  legreply | jobactionreply | legactionreply   give the last leg / job action / leg action the unit created its MCC id\n" +
			"  history                                send the history of the jobs sent";

		private static int _allocationId;
		private static int _mccId = 5000;
		private static readonly Dictionary<int, PalletsJob> _jobs = new Dictionary<int, PalletsJob>();
		private static readonly Dictionary<int, DateTime> _jobDates = new Dictionary<int, DateTime>();
		private static UnitCreateLegSegment _createdLeg;
		private static UnitCreateJobActionSegment _createdJobAction;
		private static UnitCreateLegActionSegment _createdLegAction;

		#region Commands

		/// <summary>
		/// Runs one of the commands of HELP (words[0] is its name).
		/// </summary>
		public static void Command(LogisticsProtocol protocol, string[] words)
		{
			switch (words[0])
			{
				case "job":
					int originalDispatchId;
					PalletsJob job = ReadJob(words[1], out originalDispatchId);
					CreateJobSegment create = new CreateJobSegment();
					create.AllocationId = ++_allocationId;
					create.OriginalDispatchId = originalDispatchId;
					create.Job = job;
					lock (_jobs)
					{
						_jobs[job.DispatchId] = job;
						_jobDates[job.DispatchId] = DateTime.UtcNow;
					}
					Print("-> JOB allocation {0} original {1} {2}", create.AllocationId, originalDispatchId, Describe(job));
					protocol.Send(create);
					break;

				case "canceljob":
					CancelJobSegment cancel = new CancelJobSegment();
					cancel.AllocationId = ++_allocationId;
					cancel.DispatchId = Int32.Parse(words[1]);
					cancel.Message = words.Length > 2 ? string.Join(" ", words, 2, words.Length - 2) : string.Empty;
					lock (_jobs)
					{
						if (_jobs.ContainsKey(cancel.DispatchId))
						{
							_jobs[cancel.DispatchId].Status = JobStatus.Cancelled;
						}
					}
					Print("-> CANCEL JOB allocation {0} job {1} \"{2}\"", cancel.AllocationId, cancel.DispatchId, cancel.Message);
					protocol.Send(cancel);
					break;

				case "addlegs":
					AddLegsSegment add = new AddLegsSegment();
					add.AllocationId = ++_allocationId;
					add.Legs = new List<ILeg>();
					add.Legs.Add(ExtraLeg(Int32.Parse(words[1])));
					Print("-> ADD LEGS allocation {0}{1}", add.AllocationId, Describe(add.Legs));
					protocol.Send(add);
					break;

				case "deletelegs":
					DeleteLegsSegment delete = new DeleteLegsSegment();
					delete.AllocationId = ++_allocationId;
					delete.DispatchId = Int32.Parse(words[1]);
					delete.LegIds = new List<int>();
					for (int i = 2; i < words.Length; i++)
					{
						delete.LegIds.Add(Int32.Parse(words[i]));
					}
					lock (_jobs)
					{
						if (_jobs.ContainsKey(delete.DispatchId))
						{
							_jobs[delete.DispatchId].Legs.RemoveAll(delegate(ILeg deleted) { return delete.LegIds.Contains(deleted.LegId); });
						}
					}
					Print("-> DELETE LEGS allocation {0} job {1} legs {2}", delete.AllocationId, delete.DispatchId, Join(delete.LegIds));
					protocol.Send(delete);
					break;

				case "legreply":
					if (_createdLeg == null)
					{
						Print("No leg created by the unit yet");
						break;
					}
					SendCreatedLegIdSegment leg = new SendCreatedLegIdSegment();
					leg.DispatchId = _createdLeg.Leg.DispatchId;
					leg.UnitLegId = _createdLeg.Leg.LegId;
					leg.LegId = ++_mccId;
					Print("-> LEG REPLY job {0} unit leg {1} leg {2}", leg.DispatchId, leg.UnitLegId, leg.LegId);
					protocol.Send(leg);
					break;

				case "jobactionreply":
					if (_createdJobAction == null)
					{
						Print("No job action created by the unit yet");
						break;
					}
					SendCreatedJobActionIdSegment jobAction = new SendCreatedJobActionIdSegment();
					jobAction.DispatchId = _createdJobAction.JobAction.DispatchId;
					jobAction.UnitJobActionId = _createdJobAction.JobAction.JobActionId;
					jobAction.JobActionId = ++_mccId;
					Print("-> JOB ACTION REPLY job {0} unit action {1} action {2}", jobAction.DispatchId, jobAction.UnitJobActionId, jobAction.JobActionId);
					protocol.Send(jobAction);
					break;

				case "legactionreply":
					if (_createdLegAction == null)
					{
						Print("No leg action created by the unit yet");
						break;
					}
					SendCreatedLegActionIdSegment legAction = new SendCreatedLegActionIdSegment();
					legAction.DispatchId = _createdLegAction.DispatchId;
					legAction.LegId = _createdLegAction.LegAction.LegId;
					legAction.UnitLegActionId = _createdLegAction.LegAction.LegActionId;
					legAction.LegActionId = ++_mccId;
					Print("-> LEG ACTION REPLY job {0} leg {1} unit action {2} action {3}", legAction.DispatchId, legAction.LegId, legAction.UnitLegActionId, legAction.LegActionId);
					protocol.Send(legAction);
					break;

				case "history":
					SendHistory(protocol, DateTime.MinValue, DateTime.MaxValue);
					break;
			}
		}

		/// <summary>
		/// The jobs sent between the two times, with their current status.
		/// </summary>
		private static void SendHistory(LogisticsProtocol protocol, DateTime startTime, DateTime endTime)
		{
			SendJobHistorySegment history = new SendJobHistorySegment();
			StringBuilder text = new StringBuilder();
			lock (_jobs)
			{
				foreach (PalletsJob job in _jobs.Values)
				{
					DateTime date = _jobDates[job.DispatchId];
					if (date >= startTime && date <= endTime)
					{
						SendJobHistorySegment.JobHistoryItem item = new SendJobHistorySegment.JobHistoryItem();
						item.DispatchId = job.DispatchId;
						item.Title = job.Title;
						item.JobDate = date;
						item.Status = job.Status;
						history.Jobs.Add(item);
						text.AppendFormat(" [{0} \"{1}\" {2:yyyy-MM-dd HH:mm:ss} {3}]", item.DispatchId, item.Title, item.JobDate, item.Status);
					}
				}
			}
			Print("-> JOB HISTORY {0} job(s){1}", history.Jobs.Count, text);
			protocol.Send(history);
		}

		/// <summary>
		/// A delivery leg with the leg id after the job's highest (1 for a job not sent); the job
		/// sent keeps it.
		/// </summary>
		private static PalletsDeliveryLeg ExtraLeg(int dispatchId)
		{
			int legId = 1;
			PalletsJob job;
			lock (_jobs)
			{
				if (_jobs.TryGetValue(dispatchId, out job))
				{
					foreach (ILeg jobLeg in job.Legs)
					{
						legId = Math.Max(legId, jobLeg.LegId + 1);
					}
				}
			}
			PalletsDeliveryLeg leg = new PalletsDeliveryLeg();
			leg.DispatchId = dispatchId;
			leg.LegId = legId;
			leg.LegNumber = legId;
			leg.Title = "Extra drop";
			leg.Location.Name = "Extra Stores";
			leg.Location.Address = "9 Side Street, Springvale";
			leg.Time.ArriveTime = DateTime.Today.AddHours(14);
			PalletsDeliveryAction action = new PalletsDeliveryAction();
			action.LegActionId = legId * 10 + 1;
			action.LegId = legId;
			action.Pallets.Add(Pallet(1, 3));
			leg.AddLegAction(action);
			if (job != null)
			{
				lock (_jobs)
				{
					job.AddLeg(leg);
				}
			}
			return leg;
		}

		#endregion

		#region Job files

		/// <summary>
		/// Reads a job description file (a path as given, else beside the program).
		/// </summary>
		internal static PalletsJob ReadJob(string path, out int originalDispatchId)
		{
			if (!File.Exists(path))
			{
				path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
			}
			originalDispatchId = 0;
			PalletsJob job = new PalletsJob();
			ILeg leg = null;
			ILegAction action = null;
			foreach (string line in File.ReadAllLines(path))
			{
				string text = line.Trim();
				if (text.Length == 0 || text.StartsWith("#"))
				{
					continue;
				}
				int equals = text.IndexOf('=');
				if (equals < 0)
				{
					string[] words = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (words[0] == "leg")
					{
						leg = words[1] == "pickup" ? (ILeg)new PalletsPickupLeg() : new PalletsDeliveryLeg();
						job.AddLeg(leg);
						action = null;
					}
					else if (words[0] == "action")
					{
						action = words[1] == "pickup" ? new PalletsPickupAction() : words[1] == "delivery" ? (ILegAction)new PalletsDeliveryAction() : new PalletsQuestionAction();
						leg.LegActions.Add(action);
					}
					continue;
				}
				string key = text.Substring(0, equals).Trim();
				string value = text.Substring(equals + 1).Trim();
				if (action != null)
				{
					SetAction(action, leg, key, value);
				}
				else if (leg != null)
				{
					SetLeg(leg, job, key, value);
				}
				else if (key == "original")
				{
					originalDispatchId = Int32.Parse(value);
				}
				else
				{
					SetJob(job, key, value);
				}
			}
			return job;
		}

		private static void SetJob(PalletsJob job, string key, string value)
		{
			switch (key)
			{
				case "dispatch": job.DispatchId = Int32.Parse(value); break;
				case "jobref": job.JobReferenceInt = Int32.Parse(value); break;
				case "reference": job.JobReference = value; break;
				case "title": job.Title = value; break;
				case "docket": job.DocketNumber = value; break;
				case "loadtype": job.LoadType = value; break;
				case "status": job.Status = (JobStatus)Enum.Parse(typeof(JobStatus), value, true); break;
				case "rejectleg": job.CreateRejectItemsLeg = Boolean.Parse(value); break;
				case "trailers": job.TrailerIds.AddRange(Ints(value)); break;
				default: throw new FormatException("unknown job value " + key);
			}
		}

		private static void SetLeg(ILeg leg, PalletsJob job, string key, string value)
		{
			PalletsPickupLeg pickup = leg as PalletsPickupLeg;
			PalletsDeliveryLeg delivery = leg as PalletsDeliveryLeg;
			if (pickup != null)
			{
				pickup.DispatchId = job.DispatchId;
			}
			else
			{
				delivery.DispatchId = job.DispatchId;
			}
			switch (key)
			{
				case "id": if (pickup != null) pickup.LegId = Int32.Parse(value); else delivery.LegId = Int32.Parse(value); break;
				case "number": if (pickup != null) pickup.LegNumber = Int32.Parse(value); else delivery.LegNumber = Int32.Parse(value); break;
				case "title": if (pickup != null) pickup.Title = value; else delivery.Title = value; break;
				case "notes": if (pickup != null) pickup.Notes = value; else delivery.Notes = value; break;
				case "status": LegStatus status = (LegStatus)Enum.Parse(typeof(LegStatus), value, true); if (pickup != null) pickup.Status = status; else delivery.Status = status; break;
				case "autocomplete": if (pickup != null) pickup.AutoComplete = Boolean.Parse(value); else delivery.AutoComplete = Boolean.Parse(value); break;
				case "name": leg.Location.Name = value; break;
				case "address": leg.Location.Address = value; break;
				case "phone": leg.Location.PhoneNumber = value; break;
				case "position":
					string[] parts = value.Split(',');
					leg.Location.Latitude = float.Parse(parts[0], CultureInfo.InvariantCulture);
					leg.Location.Longitude = float.Parse(parts[1], CultureInfo.InvariantCulture);
					break;
				case "radius": leg.Location.Radius = Int32.Parse(value); break;
				case "email": leg.Location.EmailFlags = (byte)(EMailFlag)Enum.Parse(typeof(EMailFlag), value, true); break;
				case "emailat": leg.Location.EmailAtDistance = Int32.Parse(value); break;
				case "arrive": leg.Time.ArriveTime = DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); break;
				case "arrivetolerance": leg.Time.ArriveTimeTolerance = Int32.Parse(value); break;
				case "depart": leg.Time.DepartTime = DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); break;
				case "departtolerance": leg.Time.DepartTimeTolerance = Int32.Parse(value); break;
				case "dangerous": pickup.DangerousGoods = Boolean.Parse(value); break;
				case "returnrejected": delivery.IsReturnRejectedItemsLeg = Boolean.Parse(value); break;
				case "exchangeorder": delivery.ExchangePalletOrderNo = value; break;
				case "previouslegs": delivery.PreviousCompletedLegs.AddRange(Ints(value)); break;
				default: throw new FormatException("unknown leg value " + key);
			}
		}

		private static void SetAction(ILegAction action, ILeg leg, string key, string value)
		{
			PalletsPickupAction pickup = action as PalletsPickupAction;
			PalletsDeliveryAction delivery = action as PalletsDeliveryAction;
			PalletsQuestionAction question = action as PalletsQuestionAction;
			switch (key)
			{
				case "id":
					int id = Int32.Parse(value);
					if (pickup != null) { pickup.LegActionId = id; pickup.LegId = leg.LegId; }
					else if (delivery != null) { delivery.LegActionId = id; delivery.LegId = leg.LegId; }
					else { question.LegActionId = id; question.LegId = leg.LegId; }
					break;
				case "status":
					ActionStatus status = (ActionStatus)Enum.Parse(typeof(ActionStatus), value, true);
					if (pickup != null) pickup.Status = status; else if (delivery != null) delivery.Status = status; else question.Status = status;
					break;
				case "division": if (pickup != null) pickup.DivisionId = Int32.Parse(value); else delivery.DivisionId = Int32.Parse(value); break;
				case "pallets": (pickup != null ? pickup.Pallets : delivery.Pallets).AddRange(Pallets(value)); break;
				case "exchange": delivery.ExchangePallets.AddRange(Pallets(value)); break;
				case "number": question.LegActionNumber = Int32.Parse(value); break;
				case "questions": string[] list = value.Split('v'); question.QuestionListId = new ListId(Int32.Parse(list[0]), Int32.Parse(list[1])); break;
				case "delayreason": question.DelayReasonRequired = Boolean.Parse(value); break;
				case "documentation": question.DocumentationRequired = Boolean.Parse(value); break;
				case "pod": question.PodRequired = Boolean.Parse(value); break;
				default: throw new FormatException("unknown action value " + key);
			}
		}

		private static List<int> Ints(string value)
		{
			List<int> values = new List<int>();
			foreach (string part in value.Split(','))
			{
				values.Add(Int32.Parse(part.Trim()));
			}
			return values;
		}

		/// <summary>
		/// "type x count + ...".
		/// </summary>
		private static List<PalletLoad> Pallets(string value)
		{
			List<PalletLoad> pallets = new List<PalletLoad>();
			foreach (string part in value.Split('+'))
			{
				string[] load = part.Split('x');
				pallets.Add(Pallet(Int32.Parse(load[0].Trim()), Int32.Parse(load[1].Trim())));
			}
			return pallets;
		}

		private static PalletLoad Pallet(int type, int count)
		{
			PalletLoad pallet = new PalletLoad();
			pallet.PalletType = type;
			pallet.Count = count;
			return pallet;
		}

		#endregion

		#region Received

		/// <summary>
		/// Prints a job segment (and answers a history request); false for the others.
		/// </summary>
		public static bool Received(LogisticsProtocol protocol, SegmentLayer segment)
		{
			switch (segment.Type)
			{
				case (int)Commands.LogisticsSegmentTypes.JobItemReceived:
					Print("JOB ITEM RECEIVED allocation {0}", new JobItemReceivedSegment(segment).AllocationId);
					break;

				case (int)Commands.LogisticsSegmentTypes.JobRead:
					Print("JOB READ {0}", new JobReadSegment(segment).JobDispatchId);
					break;

				case (int)Commands.LogisticsSegmentTypes.JobArriveSite:
					JobArriveSiteSegment arrive = new JobArriveSiteSegment(segment);
					Print("ARRIVE SITE {0} job {1} leg {2} {3} odometer {4} fuel {5}", arrive.ArriveType, arrive.JobDispatchId, arrive.LegId, arrive.LegType, arrive.Odometer, arrive.TotalFuel);
					break;

				case (int)Commands.LogisticsSegmentTypes.JobAlert:
					JobAlertSegment alert = new JobAlertSegment(segment);
					Print("JOB ALERT {0} job {1} leg {2} {3}", alert.EmailFlag, alert.JobDispatchId, alert.LegId, alert.LegType);
					break;

				case (int)Commands.LogisticsSegmentTypes.JobLegCompleted:
					JobLegCompletedSegment leg = new JobLegCompletedSegment(segment);
					Print("LEG COMPLETED job {0} leg {1} {2} odometer {3} fuel {4}{5}", leg.JobDispatchId, leg.LegId, leg.LegType, leg.Odometer, leg.TotalFuel, Describe(leg.CompletedActions));
					break;

				case (int)Commands.LogisticsSegmentTypes.JobLegActionCompleted:
					JobLegActionCompletedSegment legAction = new JobLegActionCompletedSegment(segment);
					Print("LEG ACTION COMPLETED job {0} leg {1} odometer {2} fuel {3} [{4}]", legAction.JobDispatchId, legAction.LegId, legAction.Odometer, legAction.TotalFuel, Describe(legAction.CompletedAction));
					break;

				case (int)Commands.LogisticsSegmentTypes.ActionStatusChanged:
					ActionStatusChangedSegment actionStatus = new ActionStatusChangedSegment(segment);
					Print("LEG ACTION STATUS job {0} leg {1} action {2} {3} {4}", actionStatus.JobDispatchId, actionStatus.LegId, actionStatus.ActionId, actionStatus.ActionType, actionStatus.ActionStatus);
					break;

				case (int)Commands.LogisticsSegmentTypes.JobActionStatusChanged:
					JobActionStatusChangedSegment jobActionStatus = new JobActionStatusChangedSegment(segment);
					Print("JOB ACTION STATUS job {0} action {1} type {2} {3}", jobActionStatus.JobDispatchId, jobActionStatus.ActionId, jobActionStatus.ActionType, jobActionStatus.ActionStatus);
					break;

				case (int)Commands.LogisticsSegmentTypes.JobActionCompleted:
					JobActionCompletedSegment jobAction = new JobActionCompletedSegment(segment);
					Print("JOB ACTION COMPLETED job {0} action {1} odometer {2} fuel {3}", jobAction.JobDispatchId,
						jobAction.CompletedAction == null ? "none" : jobAction.CompletedAction.JobActionId.ToString(), jobAction.Odometer, jobAction.TotalFuel);
					break;

				case (int)Commands.LogisticsSegmentTypes.JobStatusChanged:
					JobStatusChangedSegment jobStatus = new JobStatusChangedSegment(segment);
					lock (_jobs)
					{
						if (_jobs.ContainsKey(jobStatus.JobDispatchId))
						{
							_jobs[jobStatus.JobDispatchId].Status = jobStatus.Status;
						}
					}
					Print("JOB STATUS job {0} {1}", jobStatus.JobDispatchId, jobStatus.Status);
					break;

				case (int)Commands.LogisticsSegmentTypes.LegStatusChanged:
					LegStatusChangedSegment legStatus = new LegStatusChangedSegment(segment);
					Print("LEG STATUS job {0} leg {1} {2}", legStatus.JobDispatchId, legStatus.LegId, legStatus.Status);
					break;

				case (int)Commands.LogisticsSegmentTypes.JobStartTransaction:
					Print("JOB TRANSACTION START {0}", new JobStartTransactionSegment(segment).DispatchId);
					break;

				case (int)Commands.LogisticsSegmentTypes.JobEndTransaction:
					Print("JOB TRANSACTION END {0}", new JobEndTransactionSegment(segment).DispatchId);
					break;

				case (int)Commands.LogisticsSegmentTypes.UpdateLegInfo:
					UpdateLegInfoSegment info = new UpdateLegInfoSegment(segment);
					Print("UPDATE LEG INFO job {0} leg {1} \"{2}\" \"{3}\"", info.JobDispatchId, info.LegId, info.Title, info.Address);
					break;

				case (int)Commands.LogisticsSegmentTypes.UpdateLegAction:
					UpdateLegActionSegment update = new UpdateLegActionSegment(segment);
					Print("UPDATE LEG ACTION job {0} [{1}] done [{2}] odometer {3} fuel {4}", update.DispatchId, Describe(update.LegAction), Describe(update.CompletedLegAction), update.Odometer, update.TotalFuel);
					break;

				case (int)Commands.LogisticsSegmentTypes.UnitCreateJob:
					UnitCreateJobSegment newJob = new UnitCreateJobSegment(segment);
					StringBuilder legs = new StringBuilder();
					foreach (UnitCreateJobSegment.NewLegInfo newLeg in newJob.LegInfo)
					{
						legs.AppendFormat(" [leg {0} {1} customer {2} list {3}]", newLeg.LegId, newLeg.LegType, newLeg.CustomerId, newLeg.CustomerListId);
					}
					Print("UNIT CREATE JOB {0} reference \"{1}\" {2} template {3} list {4} \"{5}\" docket \"{6}\" customer {7} list {8} odometer {9} fuel {10} legs{11}",
						newJob.DispatchId, newJob.JobReference, newJob.JobReferenceInt, newJob.JobTemplateId, newJob.JobTemplateListId, newJob.Title, newJob.DocketNumber,
						newJob.CustomerId, newJob.CustomerListId, newJob.Odometer, newJob.TotalFuel, legs);
					break;

				case (int)Commands.LogisticsSegmentTypes.UnitCreateLeg:
					_createdLeg = new UnitCreateLegSegment(segment);
					Print("UNIT CREATE LEG customer {0} list {1} odometer {2} fuel {3} {4}", _createdLeg.CustomerId, _createdLeg.CustomerListId, _createdLeg.Odometer, _createdLeg.TotalFuel, Describe(_createdLeg.Leg));
					break;

				case (int)Commands.LogisticsSegmentTypes.UnitCreateJobAction:
					_createdJobAction = new UnitCreateJobActionSegment(segment);
					IJobAction created = _createdJobAction.JobAction;
					Print("UNIT CREATE JOB ACTION job {0} action {1} type {2} {3} done {4} odometer {5} fuel {6}", created.DispatchId, created.JobActionId, created.JobActionType, created.Status,
						_createdJobAction.CompletedJobAction == null ? "none" : _createdJobAction.CompletedJobAction.JobActionId.ToString(), _createdJobAction.Odometer, _createdJobAction.TotalFuel);
					break;

				case (int)Commands.LogisticsSegmentTypes.UnitCreateLegAction:
					_createdLegAction = new UnitCreateLegActionSegment(segment);
					Print("UNIT CREATE LEG ACTION job {0} [{1}] done [{2}] odometer {3} fuel {4}", _createdLegAction.DispatchId, Describe(_createdLegAction.LegAction),
						Describe(_createdLegAction.CompletedLegAction), _createdLegAction.Odometer, _createdLegAction.TotalFuel);
					break;

				case (int)Commands.LogisticsSegmentTypes.RequestJobHistory:
					RequestJobHistorySegment request = new RequestJobHistorySegment(segment);
					Print("JOB HISTORY REQUEST driver {0} from {1:yyyy-MM-dd HH:mm:ss} to {2:yyyy-MM-dd HH:mm:ss}", request.DriverId, request.StartTime, request.EndTime);
					SendHistory(protocol, request.StartTime, request.EndTime);
					break;

				case (int)Commands.LogisticsSegmentTypes.RequestDetailedJobHistory:
					int dispatchId = new RequestJobHistoryDetailedSegment(segment).DispatchId;
					Print("DETAILED JOB HISTORY REQUEST {0}", dispatchId);
					SendJobHistoryDetailedSegment detailed = new SendJobHistoryDetailedSegment();
					lock (_jobs)
					{
						PalletsJob job;
						_jobs.TryGetValue(dispatchId, out job);
						detailed.Job = job;
					}
					if (detailed.Job == null)
					{
						Print("No job {0} was sent; no history", dispatchId);
						break;
					}
					Print("-> DETAILED JOB HISTORY {0}", Describe(detailed.Job));
					protocol.Send(detailed);
					break;

				case (int)Commands.LogisticsSegmentTypes.CreateContainerRequestJob:
					CreateContainerRequestJobSegment container = new CreateContainerRequestJobSegment(segment);
					Print("CONTAINER JOB REQUEST customer {0} list {1} containers {2}", container.CustomerId, container.CustomerListId, string.Join(",", container.Containers.ToArray()));
					break;

				default:
					return false;
			}
			return true;
		}

		#endregion

		#region Printing

		private static string Describe(IJob job)
		{
			PalletsJob pallets = (PalletsJob)job;
			return string.Format(CultureInfo.InvariantCulture, "job {0} reference \"{1}\" {2} \"{3}\" docket \"{4}\" load \"{5}\" {6} reject leg {7} trailers {8}{9}",
				pallets.DispatchId, pallets.JobReference, pallets.JobReferenceInt, pallets.Title, pallets.DocketNumber, pallets.LoadType, pallets.Status,
				pallets.CreateRejectItemsLeg, Join(pallets.TrailerIds), Describe(pallets.Legs));
		}

		private static string Describe(List<ILeg> legs)
		{
			StringBuilder text = new StringBuilder();
			foreach (ILeg leg in legs)
			{
				text.Append(" ").Append(Describe(leg));
			}
			return text.ToString();
		}

		private static string Describe(ILeg leg)
		{
			LegLocation at = leg.Location;
			StringBuilder text = new StringBuilder();
			text.AppendFormat(CultureInfo.InvariantCulture, "[leg {0} #{1} of job {2} {3} \"{4}\" {5} auto {6} notes \"{7}\" at \"{8}\" \"{9}\" phone {10} {11} {12} radius {13} email {14} at {15}"
				+ " arrive {16:yyyy-MM-dd HH:mm:ss}~{17} depart {18:yyyy-MM-dd HH:mm:ss}~{19}",
				leg.LegId, leg.LegNumber, leg.DispatchId, leg.LegType, leg.Title, leg.Status, leg.AutoComplete, leg.Notes, at.Name, at.Address, at.PhoneNumber,
				at.Latitude, at.Longitude, at.Radius, (EMailFlag)at.EmailFlags, at.EmailAtDistance, leg.Time.ArriveTime, leg.Time.ArriveTimeTolerance,
				leg.Time.DepartTime, leg.Time.DepartTimeTolerance);
			PalletsPickupLeg pickup = leg as PalletsPickupLeg;
			PalletsDeliveryLeg delivery = leg as PalletsDeliveryLeg;
			if (pickup != null)
			{
				text.AppendFormat(" dangerous {0}", pickup.DangerousGoods);
			}
			else
			{
				text.AppendFormat(" return rejected {0} exchange order \"{1}\" previous {2}", delivery.IsReturnRejectedItemsLeg, delivery.ExchangePalletOrderNo, Join(delivery.PreviousCompletedLegs));
			}
			foreach (ILegAction action in leg.LegActions)
			{
				text.Append(" [").Append(Describe(action)).Append("]");
			}
			return text.Append(Describe(leg.CompletedActions)).Append("]").ToString();
		}

		private static string Describe(ILegAction action)
		{
			PalletsPickupAction pickup = action as PalletsPickupAction;
			PalletsDeliveryAction delivery = action as PalletsDeliveryAction;
			PalletsQuestionAction question = action as PalletsQuestionAction;
			string head = string.Format("{0} action {1} leg {2} {3}", action.LegActionType, action.LegActionId, action.LegId, action.Status);
			if (pickup != null)
			{
				return string.Format("{0} division {1} pallets {2}", head, pickup.DivisionId, Describe(pickup.Pallets));
			}
			if (delivery != null)
			{
				return string.Format("{0} division {1} pallets {2} exchange {3}", head, delivery.DivisionId, Describe(delivery.Pallets), Describe(delivery.ExchangePallets));
			}
			return string.Format("{0} #{1} questions {2} delay reason {3} documentation {4} pod {5}", head, question.LegActionNumber, question.QuestionListId,
				question.DelayReasonRequired, question.DocumentationRequired, question.PodRequired);
		}

		private static string Describe(List<ICompetedAction> actions)
		{
			StringBuilder text = new StringBuilder();
			foreach (ICompetedAction action in actions)
			{
				text.Append(" [").Append(Describe(action)).Append("]");
			}
			return text.ToString();
		}

		private static string Describe(ICompetedAction action)
		{
			if (action == null)
			{
				return "not done";
			}
			PalletsPickupCompletedAction pickup = action as PalletsPickupCompletedAction;
			PalletsDeliveryCompletedAction delivery = action as PalletsDeliveryCompletedAction;
			PalletsQuestionCompletedAction question = action as PalletsQuestionCompletedAction;
			if (pickup != null)
			{
				return string.Format("Pickup done {0} division {1} list {2} pallets {3}", pickup.LegActionId, pickup.DivisionId, pickup.PalletListId, Describe(pickup.Pallets));
			}
			if (delivery != null)
			{
				return string.Format("Delivery done {0} return rejected {1} list {2} reject list {3} reason {4} order \"{5}\" pallets {6} rejected {7} exchanged {8} returned {9}",
					delivery.LegActionId, delivery.IsReturnRejectedItemsLeg, delivery.PalletListId, delivery.RejectListId, delivery.RejectReasonId,
					delivery.ExchangedPalletsOrderNumber, Describe(delivery.Pallets), Describe(delivery.RejectedPallets), Describe(delivery.ExchangedPallets),
					Describe(delivery.ReturnedPallets));
			}
			StringBuilder answers = new StringBuilder();
			if (question.AnsweredQuestions != null)
			{
				answers.AppendFormat(" list {0}", question.AnsweredQuestions.QuestionListId);
				foreach (Answer answer in question.AnsweredQuestions.Answers)
				{
					answers.AppendFormat(" {0}=\"{1}\"", answer.QuestionId, answer.QuestionAnswer);
				}
				answers.AppendFormat(" signature {0} bytes", question.AnsweredQuestions.Signature == null ? 0 : question.AnsweredQuestions.Signature.Length);
			}
			return string.Format("Question done {0} delay list {1} reason {2} documentation {3} pod \"{4}\" answers{5}", question.LegActionId, question.DelayListId,
				question.DelayReasonId, question.HasDocumentation, question.Pod, answers.Length == 0 ? " none" : answers.ToString());
		}

		/// <summary>
		/// "type x count + ..." as in the job files; "none" for no pallets.
		/// </summary>
		private static string Describe(List<PalletLoad> pallets)
		{
			if (pallets.Count == 0)
			{
				return "none";
			}
			return string.Join("+", pallets.ConvertAll(delegate(PalletLoad pallet) { return pallet.PalletType + "x" + pallet.Count; }).ToArray());
		}

		private static string Join(List<int> values)
		{
			return values.Count == 0 ? "none" : string.Join(",", values.ConvertAll(delegate(int value) { return value.ToString(); }).ToArray());
		}

		private static void Print(string format, params object[] values)
		{
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, format, values));
		}

		#endregion
	}
}
