using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets
{
	/// <summary>
	/// The questions the driver answers at a leg, and whether a delay reason, documentation or a proof of
	/// delivery is asked.
	/// </summary>
	public class PalletsQuestionAction : ILegAction
	{
		private int _legActionId;
		private int _legId;
		private ActionStatus _status;
		private int _legActionNumber;
		private ListId _questionListId;
		/// <summary>
		/// The three flags default to false, so nothing extra is asked unless a flag is set.
		/// </summary>
		private bool _delayReasonRequired;
		private bool _documentationRequired;
		private bool _podRequired;

		/// <summary>
		/// Always reports Question.
		/// </summary>
		public LegActionTypes LegActionType { get { return LegActionTypes.Question; } }
		public int LegActionId { get { return _legActionId; } set { _legActionId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		public ActionStatus Status { get { return _status; } set { _status = value; } }
		/// <summary>
		/// LegActionNumber is kept apart from LegActionId and has its own setter.
		/// </summary>
		public int LegActionNumber { get { return _legActionNumber; } set { _legActionNumber = value; } }
		public ListId QuestionListId { get { return _questionListId; } set { _questionListId = value; } }
		public bool DelayReasonRequired { get { return _delayReasonRequired; } set { _delayReasonRequired = value; } }
		public bool DocumentationRequired { get { return _documentationRequired; } set { _documentationRequired = value; } }
		public bool PodRequired { get { return _podRequired; } set { _podRequired = value; } }
	}
}
