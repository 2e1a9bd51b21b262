using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// Terminal to MCC: the answers to the pre-trip or post-trip questions.
	/// </summary>
	public class TripAnswerSegment : SegmentLayer
	{
		private bool _preTrip;
		private AnsweredQuestions _answers;

		public TripAnswerSegment()
			: base((int)Commands.LogisticsSegmentTypes.TripAnswer)
		{
		}

		public TripAnswerSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public bool PreTrip
		{
			get { return _preTrip; }
			set { _preTrip = value; }
		}

		public AnsweredQuestions Answers
		{
			get { return _answers; }
			set { _answers = value; }
		}

		#endregion

		protected override void Encode(ByteStreamWriter writer)
		{
			WriteBool(writer, _preTrip);
			_answers.Encode(writer);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_preTrip = ReadBool(reader);
			_answers = AnsweredQuestions.Decode(reader);
		}
	}
}
