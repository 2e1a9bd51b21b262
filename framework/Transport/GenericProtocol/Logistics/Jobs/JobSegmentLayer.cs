using System.Collections.Generic;
using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Base of the segments that carry jobs, legs and actions: writes and reads them. The pallets
	/// classes are the concrete jobs, legs and actions; a leg goes with its LegTypes byte first and an
	/// action with its LegActionTypes byte first, so the reader knows which class to build.
	/// </summary>
	public abstract class JobSegmentLayer : SegmentLayer
	{
		protected JobSegmentLayer(int type) : base(type)
		{
		}

		protected JobSegmentLayer(SegmentLayer segment) : base(segment)
		{
		}

		#region Jobs and legs

		/// <summary>
		/// The job must be a PalletsJob, or the cast throws InvalidCastException. Fields go in
		/// exactly the order ReadJob reads them; moving one breaks every reader.
		/// </summary>
		protected static void WriteJob(ByteStreamWriter writer, IJob job)
		{
			PalletsJob palletsJob = (PalletsJob)job;
			writer.Write4ByteInteger(palletsJob.DispatchId);
			writer.Write4ByteInteger(palletsJob.JobReferenceInt);
			WriteString(writer, palletsJob.JobReference);
			WriteString(writer, palletsJob.Title);
			WriteString(writer, palletsJob.DocketNumber);
			WriteString(writer, palletsJob.LoadType);
			// Status takes one byte, so JobStatus values must stay within 0..255.
			writer.WriteByte((byte)palletsJob.Status);
			WriteBool(writer, palletsJob.CreateRejectItemsLeg);
			WriteIntList(writer, palletsJob.TrailerIds);
			WriteLegs(writer, palletsJob.Legs);
		}

		protected static IJob ReadJob(ByteStreamReader reader)
		{
			PalletsJob job = new PalletsJob();
			job.DispatchId = reader.Read4ByteInteger();
			job.JobReferenceInt = reader.Read4ByteInteger();
			job.JobReference = ReadString(reader);
			job.Title = ReadString(reader);
			job.DocketNumber = ReadString(reader);
			job.LoadType = ReadString(reader);
			job.Status = (JobStatus)reader.ReadByte();
			job.CreateRejectItemsLeg = ReadBool(reader);
			job.TrailerIds.AddRange(ReadIntList(reader));
			foreach (ILeg leg in ReadLegs(reader))
			{
				job.AddLeg(leg);
			}
			return job;
		}

		protected static void WriteLegs(ByteStreamWriter writer, List<ILeg> legs)
		{
			// Every list in this class is prefixed by a 2-byte count, so no list may grow past
			// that range; an empty list costs just those two bytes and reads back empty.
			writer.Write2ByteInteger(legs.Count);
			foreach (ILeg leg in legs)
			{
				WriteLeg(writer, leg);
			}
		}

		protected static List<ILeg> ReadLegs(ByteStreamReader reader)
		{
			List<ILeg> legs = new List<ILeg>();
			int count = reader.Read2ByteInteger();
			for (int i = 0; i < count; i++)
			{
				legs.Add(ReadLeg(reader));
			}
			return legs;
		}

		/// <summary>
		/// The type byte goes first so ReadLeg can pick the class before the type-specific fields.
		/// Any leg that is not Pickup is cast to PalletsDeliveryLeg and must be one.
		/// </summary>
		protected static void WriteLeg(ByteStreamWriter writer, ILeg leg)
		{
			writer.WriteByte((byte)leg.LegType);
			writer.Write4ByteInteger(leg.DispatchId);
			writer.Write4ByteInteger(leg.LegId);
			writer.Write4ByteInteger(leg.LegNumber);
			WriteString(writer, leg.Title);
			writer.WriteByte((byte)leg.Status);
			WriteBool(writer, leg.AutoComplete);
			WriteString(writer, leg.Notes);
			WriteLocation(writer, leg.Location);
			WriteTime(writer, leg.Time);
			if (leg.LegType == LegTypes.Pickup)
			{
				WriteBool(writer, ((PalletsPickupLeg)leg).DangerousGoods);
			}
			else
			{
				PalletsDeliveryLeg delivery = (PalletsDeliveryLeg)leg;
				WriteBool(writer, delivery.IsReturnRejectedItemsLeg);
				WriteString(writer, delivery.ExchangePalletOrderNo);
				WriteIntList(writer, delivery.PreviousCompletedLegs);
			}
			// Leg actions go before completed actions; a leg's CompletedActions may hold null
			// entries for actions not completed yet.
			writer.Write2ByteInteger(leg.LegActions.Count);
			foreach (ILegAction action in leg.LegActions)
			{
				WriteLegAction(writer, action);
			}
			WriteCompletedActions(writer, leg.CompletedActions);
		}

		protected static ILeg ReadLeg(ByteStreamReader reader)
		{
			// The common fields are read into locals first: they come before the type-specific
			// ones on the wire, but the object to put them in depends on the type byte.
			LegTypes legType = (LegTypes)reader.ReadByte();
			int dispatchId = reader.Read4ByteInteger();
			int legId = reader.Read4ByteInteger();
			int legNumber = reader.Read4ByteInteger();
			string title = ReadString(reader);
			LegStatus status = (LegStatus)reader.ReadByte();
			bool autoComplete = ReadBool(reader);
			string notes = ReadString(reader);
			LegLocation location = ReadLocation(reader);
			LegTime time = ReadTime(reader);

			ILeg leg;
			// Any type byte other than Pickup yields a delivery leg, matching the else branch of
			// WriteLeg.
			if (legType == LegTypes.Pickup)
			{
				PalletsPickupLeg pickup = new PalletsPickupLeg();
				pickup.DispatchId = dispatchId;
				pickup.LegId = legId;
				pickup.LegNumber = legNumber;
				pickup.Title = title;
				pickup.Status = status;
				pickup.AutoComplete = autoComplete;
				pickup.Notes = notes;
				pickup.Location = location;
				pickup.Time = time;
				pickup.DangerousGoods = ReadBool(reader);
				leg = pickup;
			}
			else
			{
				PalletsDeliveryLeg delivery = new PalletsDeliveryLeg();
				delivery.DispatchId = dispatchId;
				delivery.LegId = legId;
				delivery.LegNumber = legNumber;
				delivery.Title = title;
				delivery.Status = status;
				delivery.AutoComplete = autoComplete;
				delivery.Notes = notes;
				delivery.Location = location;
				delivery.Time = time;
				delivery.IsReturnRejectedItemsLeg = ReadBool(reader);
				delivery.ExchangePalletOrderNo = ReadString(reader);
				delivery.PreviousCompletedLegs.AddRange(ReadIntList(reader));
				leg = delivery;
			}
			int count = reader.Read2ByteInteger();
			for (int i = 0; i < count; i++)
			{
				leg.LegActions.Add(ReadLegAction(reader));
			}
			leg.CompletedActions.AddRange(ReadCompletedActions(reader));
			return leg;
		}

		private static void WriteLocation(ByteStreamWriter writer, LegLocation location)
		{
			WriteString(writer, location.Name);
			WriteString(writer, location.Address);
			WriteString(writer, location.PhoneNumber);
			WriteFloat(writer, location.Latitude);
			WriteFloat(writer, location.Longitude);
			writer.Write4ByteInteger(location.Radius);
			writer.WriteByte(location.EmailFlags);
			writer.Write4ByteInteger(location.EmailAtDistance);
		}

		private static LegLocation ReadLocation(ByteStreamReader reader)
		{
			LegLocation location = new LegLocation();
			location.Name = ReadString(reader);
			location.Address = ReadString(reader);
			location.PhoneNumber = ReadString(reader);
			location.Latitude = ReadFloat(reader);
			location.Longitude = ReadFloat(reader);
			location.Radius = reader.Read4ByteInteger();
			location.EmailFlags = reader.ReadByte();
			location.EmailAtDistance = reader.Read4ByteInteger();
			return location;
		}

		private static void WriteTime(ByteStreamWriter writer, LegTime time)
		{
			WriteDateTime(writer, time.ArriveTime);
			writer.Write4ByteInteger(time.ArriveTimeTolerance);
			WriteDateTime(writer, time.DepartTime);
			writer.Write4ByteInteger(time.DepartTimeTolerance);
		}

		private static LegTime ReadTime(ByteStreamReader reader)
		{
			LegTime time = new LegTime();
			time.ArriveTime = ReadDateTime(reader);
			time.ArriveTimeTolerance = reader.Read4ByteInteger();
			time.DepartTime = ReadDateTime(reader);
			time.DepartTimeTolerance = reader.Read4ByteInteger();
			return time;
		}

		#endregion

		#region Leg actions

		protected static void WriteLegAction(ByteStreamWriter writer, ILegAction action)
		{
			// The type, id, leg id and status are common to all actions. Any type other than
			// Pickup and Delivery falls to the default branch and must be a PalletsQuestionAction.
			writer.WriteByte((byte)action.LegActionType);
			writer.Write4ByteInteger(action.LegActionId);
			writer.Write4ByteInteger(action.LegId);
			writer.WriteByte((byte)action.Status);
			switch (action.LegActionType)
			{
				case LegActionTypes.Pickup:
					PalletsPickupAction pickup = (PalletsPickupAction)action;
					writer.Write4ByteInteger(pickup.DivisionId);
					WritePallets(writer, pickup.Pallets);
					break;

				case LegActionTypes.Delivery:
					PalletsDeliveryAction delivery = (PalletsDeliveryAction)action;
					writer.Write4ByteInteger(delivery.DivisionId);
					WritePallets(writer, delivery.Pallets);
					WritePallets(writer, delivery.ExchangePallets);
					break;

				default:
					PalletsQuestionAction question = (PalletsQuestionAction)action;
					// Question actions carry no DivisionId and no pallets; ReadLegAction expects
					// the action number first.
					writer.Write4ByteInteger(question.LegActionNumber);
					WriteListId(writer, question.QuestionListId);
					WriteBool(writer, question.DelayReasonRequired);
					WriteBool(writer, question.DocumentationRequired);
					WriteBool(writer, question.PodRequired);
					break;
			}
		}

		protected static ILegAction ReadLegAction(ByteStreamReader reader)
		{
			// Unknown type bytes fall to the default branch and are read as question actions.
			LegActionTypes actionType = (LegActionTypes)reader.ReadByte();
			int legActionId = reader.Read4ByteInteger();
			int legId = reader.Read4ByteInteger();
			ActionStatus status = (ActionStatus)reader.ReadByte();
			switch (actionType)
			{
				case LegActionTypes.Pickup:
					PalletsPickupAction pickup = new PalletsPickupAction();
					pickup.LegActionId = legActionId;
					pickup.LegId = legId;
					pickup.Status = status;
					pickup.DivisionId = reader.Read4ByteInteger();
					// ReadPallets appends to the list the action already holds instead of
					// returning a new one.
					ReadPallets(reader, pickup.Pallets);
					return pickup;

				case LegActionTypes.Delivery:
					PalletsDeliveryAction delivery = new PalletsDeliveryAction();
					delivery.LegActionId = legActionId;
					delivery.LegId = legId;
					delivery.Status = status;
					delivery.DivisionId = reader.Read4ByteInteger();
					ReadPallets(reader, delivery.Pallets);
					ReadPallets(reader, delivery.ExchangePallets);
					return delivery;

				default:
					PalletsQuestionAction question = new PalletsQuestionAction();
					question.LegActionId = legActionId;
					question.LegId = legId;
					question.Status = status;
					question.LegActionNumber = reader.Read4ByteInteger();
					question.QuestionListId = ReadListId(reader);
					question.DelayReasonRequired = ReadBool(reader);
					question.DocumentationRequired = ReadBool(reader);
					question.PodRequired = ReadBool(reader);
					return question;
			}
		}

		/// <summary>
		/// The list must not be null, as its Count is read; its entries may be null. Example:
		/// [pickup, null] goes as the count 2, a true flag with the pickup, then one false flag
		/// byte.
		/// </summary>
		protected static void WriteCompletedActions(ByteStreamWriter writer, List<ICompetedAction> actions)
		{
			writer.Write2ByteInteger(actions.Count);
			foreach (ICompetedAction action in actions)
			{
				WriteCompletedAction(writer, action);
			}
		}

		protected static List<ICompetedAction> ReadCompletedActions(ByteStreamReader reader)
		{
			List<ICompetedAction> actions = new List<ICompetedAction>();
			int count = reader.Read2ByteInteger();
			for (int i = 0; i < count; i++)
			{
				actions.Add(ReadCompletedAction(reader));
			}
			return actions;
		}

		/// <summary>
		/// A completed action goes after a flag byte, as an action that is not completed yet is null.
		/// </summary>
		protected static void WriteCompletedAction(ByteStreamWriter writer, ICompetedAction action)
		{
			// A null action takes only this byte; no type byte or id follows it.
			WriteBool(writer, action != null);
			if (action == null)
			{
				return;
			}
			writer.WriteByte((byte)action.LegActionType);
			writer.Write4ByteInteger(action.LegActionId);
			switch (action.LegActionType)
			{
				case LegActionTypes.Pickup:
					PalletsPickupCompletedAction pickup = (PalletsPickupCompletedAction)action;
					// Only the pickup carries a DivisionId; the delivery starts with
					// IsReturnRejectedItemsLeg instead, so the two branches are not
					// interchangeable.
					writer.Write4ByteInteger(pickup.DivisionId);
					WriteListId(writer, pickup.PalletListId);
					WritePallets(writer, pickup.Pallets);
					break;

				case LegActionTypes.Delivery:
					PalletsDeliveryCompletedAction delivery = (PalletsDeliveryCompletedAction)action;
					WriteBool(writer, delivery.IsReturnRejectedItemsLeg);
					WriteListId(writer, delivery.PalletListId);
					WriteListId(writer, delivery.RejectListId);
					writer.Write4ByteInteger(delivery.RejectReasonId);
					WriteString(writer, delivery.ExchangedPalletsOrderNumber);
					WritePallets(writer, delivery.Pallets);
					WritePallets(writer, delivery.RejectedPallets);
					WritePallets(writer, delivery.ExchangedPallets);
					WritePallets(writer, delivery.ReturnedPallets);
					break;

				default:
					PalletsQuestionCompletedAction question = (PalletsQuestionCompletedAction)action;
					WriteListId(writer, question.DelayListId);
					writer.Write4ByteInteger(question.DelayReasonId);
					WriteBool(writer, question.HasDocumentation);
					WriteString(writer, question.Pod);
					WriteAnsweredQuestions(writer, question.AnsweredQuestions);
					break;
			}
		}

		protected static ICompetedAction ReadCompletedAction(ByteStreamReader reader)
		{
			// A false flag means null; only that one byte was consumed.
			if (!ReadBool(reader))
			{
				return null;
			}
			LegActionTypes actionType = (LegActionTypes)reader.ReadByte();
			int legActionId = reader.Read4ByteInteger();
			switch (actionType)
			{
				case LegActionTypes.Pickup:
					PalletsPickupCompletedAction pickup = new PalletsPickupCompletedAction();
					pickup.LegActionId = legActionId;
					pickup.DivisionId = reader.Read4ByteInteger();
					pickup.PalletListId = ReadListId(reader);
					ReadPallets(reader, pickup.Pallets);
					return pickup;

				case LegActionTypes.Delivery:
					PalletsDeliveryCompletedAction delivery = new PalletsDeliveryCompletedAction();
					delivery.LegActionId = legActionId;
					delivery.IsReturnRejectedItemsLeg = ReadBool(reader);
					delivery.PalletListId = ReadListId(reader);
					delivery.RejectListId = ReadListId(reader);
					delivery.RejectReasonId = reader.Read4ByteInteger();
					delivery.ExchangedPalletsOrderNumber = ReadString(reader);
					ReadPallets(reader, delivery.Pallets);
					ReadPallets(reader, delivery.RejectedPallets);
					ReadPallets(reader, delivery.ExchangedPallets);
					ReadPallets(reader, delivery.ReturnedPallets);
					return delivery;

				default:
					PalletsQuestionCompletedAction question = new PalletsQuestionCompletedAction();
					question.LegActionId = legActionId;
					question.DelayListId = ReadListId(reader);
					question.DelayReasonId = reader.Read4ByteInteger();
					question.HasDocumentation = ReadBool(reader);
					question.Pod = ReadString(reader);
					question.AnsweredQuestions = ReadAnsweredQuestions(reader);
					return question;
			}
		}

		#endregion

		#region Job actions

		protected static void WriteJobAction(ByteStreamWriter writer, IJobAction action)
		{
			writer.Write4ByteInteger(action.DispatchId);
			writer.Write4ByteInteger(action.JobActionId);
			// JobActionType is an int and takes four bytes, unlike leg and leg action types, which
			// take one.
			writer.Write4ByteInteger(action.JobActionType);
			writer.WriteByte((byte)action.Status);
		}

		/// <summary>
		/// Always builds a JobAction, whatever JobActionType holds.
		/// </summary>
		protected static IJobAction ReadJobAction(ByteStreamReader reader)
		{
			JobAction action = new JobAction();
			action.DispatchId = reader.Read4ByteInteger();
			action.JobActionId = reader.Read4ByteInteger();
			action.JobActionType = reader.Read4ByteInteger();
			action.Status = (ActionStatus)reader.ReadByte();
			return action;
		}

		/// <summary>
		/// A completed job action goes after a flag byte, as a job action not completed yet is null.
		/// </summary>
		protected static void WriteCompletedJobAction(ByteStreamWriter writer, ICompletedJobAction action)
		{
			// Only JobActionId goes on the wire; the reader rebuilds a CompletedJobAction from
			// that id alone.
			WriteBool(writer, action != null);
			if (action != null)
			{
				writer.Write4ByteInteger(action.JobActionId);
			}
		}

		protected static ICompletedJobAction ReadCompletedJobAction(ByteStreamReader reader)
		{
			if (!ReadBool(reader))
			{
				return null;
			}
			CompletedJobAction action = new CompletedJobAction();
			action.JobActionId = reader.Read4ByteInteger();
			return action;
		}

		#endregion

		#region Values

		/// <summary>
		/// Takes 2 + 4n bytes: three trailer ids cost 2 + 12 = 14 bytes.
		/// </summary>
		protected static void WriteIntList(ByteStreamWriter writer, List<int> values)
		{
			writer.Write2ByteInteger(values.Count);
			foreach (int value in values)
			{
				writer.Write4ByteInteger(value);
			}
		}

		protected static List<int> ReadIntList(ByteStreamReader reader)
		{
			List<int> values = new List<int>();
			int count = reader.Read2ByteInteger();
			for (int i = 0; i < count; i++)
			{
				values.Add(reader.Read4ByteInteger());
			}
			return values;
		}

		/// <summary>
		/// Each load is type then count, 8 bytes, so two loads take 2 + 16 = 18 bytes.
		/// </summary>
		private static void WritePallets(ByteStreamWriter writer, List<PalletLoad> pallets)
		{
			writer.Write2ByteInteger(pallets.Count);
			foreach (PalletLoad pallet in pallets)
			{
				writer.Write4ByteInteger(pallet.PalletType);
				writer.Write4ByteInteger(pallet.Count);
			}
		}

		/// <summary>
		/// Fills the caller's list because the Pallets lists are get-only. It appends, so an
		/// already filled list would keep its old loads too.
		/// </summary>
		private static void ReadPallets(ByteStreamReader reader, List<PalletLoad> pallets)
		{
			int count = reader.Read2ByteInteger();
			for (int i = 0; i < count; i++)
			{
				PalletLoad pallet = new PalletLoad();
				pallet.PalletType = reader.Read4ByteInteger();
				pallet.Count = reader.Read4ByteInteger();
				pallets.Add(pallet);
			}
		}

		/// <summary>
		/// The answers go after a flag byte (null when there are none): the question list, each
		/// answer's question id and text, then the signature.
		/// </summary>
		private static void WriteAnsweredQuestions(ByteStreamWriter writer, AnsweredQuestions answers)
		{
			WriteBool(writer, answers != null);
			if (answers == null)
			{
				return;
			}
			WriteListId(writer, answers.QuestionListId);
			writer.Write2ByteInteger(answers.Answers.Count);
			foreach (Answer answer in answers.Answers)
			{
				// QuestionId is one byte, so question ids must stay within 0..255.
				writer.WriteByte(answer.QuestionId);
				WriteString(writer, answer.QuestionAnswer);
			}
			// The signature comes after every answer, so the reader takes it last.
			WriteBytes(writer, answers.Signature);
		}

		private static AnsweredQuestions ReadAnsweredQuestions(ByteStreamReader reader)
		{
			if (!ReadBool(reader))
			{
				return null;
			}
			ListId questionListId = ReadListId(reader);
			List<Answer> answers = new List<Answer>();
			int count = reader.Read2ByteInteger();
			for (int i = 0; i < count; i++)
			{
				byte questionId = reader.ReadByte();
				answers.Add(new Answer(questionId, ReadString(reader)));
			}
			return new AnsweredQuestions(questionListId, answers, ReadBytes(reader));
		}

		#endregion
	}
}
