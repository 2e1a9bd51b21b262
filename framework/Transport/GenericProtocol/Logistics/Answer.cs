namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// The driver's answer to one question of a question list.
	/// </summary>
	public class Answer
	{
		private byte _questionId;
		private string _questionAnswer;

		public Answer(byte questionId, string questionAnswer)
		{
			_questionId = questionId;
			_questionAnswer = questionAnswer;
		}

		public byte QuestionId
		{
			get { return _questionId; }
		}

		public string QuestionAnswer
		{
			get { return _questionAnswer; }
		}
	}
}
