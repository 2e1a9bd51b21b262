using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets
{
	/// <summary>
	/// The answers given at a leg, the delay reason (of DelayListId, 0 for none), whether documentation was
	/// handed over and the proof of delivery name.
	/// </summary>
	public class PalletsQuestionCompletedAction : ICompetedAction
	{
		private int _legActionId;
		private AnsweredQuestions _answeredQuestions;
		private ListId _delayListId;
		private int _delayReasonId;
		private bool _hasDocumentation;
		private string _pod;

		public LegActionTypes LegActionType { get { return LegActionTypes.Question; } }
		public int LegActionId { get { return _legActionId; } set { _legActionId = value; } }
		public AnsweredQuestions AnsweredQuestions { get { return _answeredQuestions; } set { _answeredQuestions = value; } }
		public ListId DelayListId { get { return _delayListId; } set { _delayListId = value; } }
		public int DelayReasonId { get { return _delayReasonId; } set { _delayReasonId = value; } }
		public bool HasDocumentation { get { return _hasDocumentation; } set { _hasDocumentation = value; } }
		public string Pod { get { return _pod; } set { _pod = value; } }
	}
}
