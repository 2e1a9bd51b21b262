using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A question of a question list. A look-up-list question offers the items of ListId; a trip
	/// check has a correct answer and a message for a wrong one.
	/// </summary>
	public class QuestionItem : IListItem
	{
		private int _itemId;
		private string _name;
		private QuestionTypes _questionType;
		private ListId _listId;
		private bool _isAnswerChecked;
		private string _correctAnswer;
		private string _incorrectAnswerMessage;

		public QuestionItem()
		{
		}

		public int ItemId
		{
			get { return _itemId; }
			set { _itemId = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public QuestionTypes QuestionType
		{
			get { return _questionType; }
			set { _questionType = value; }
		}

		public ListId ListId
		{
			get { return _listId; }
			set { _listId = value; }
		}

		public bool IsAnswerChecked
		{
			get { return _isAnswerChecked; }
			set { _isAnswerChecked = value; }
		}

		public string CorrectAnswer
		{
			get { return _correctAnswer; }
			set { _correctAnswer = value; }
		}

		public string IncorrectAnswerMessage
		{
			get { return _incorrectAnswerMessage; }
			set { _incorrectAnswerMessage = value; }
		}

		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_itemId);
			List.WriteString(writer, _name);
			// The question type goes as one byte.
			writer.WriteByte((byte)_questionType);
			// The list id is written for every question type. A null id goes as 0/0 and returns as
			// ListId(0,0).
			List.WriteListId(writer, _listId);
			List.WriteBool(writer, _isAnswerChecked);
			// Both answer strings are always written, even when IsAnswerChecked is false, so the
			// layout never varies.
			List.WriteString(writer, _correctAnswer);
			List.WriteString(writer, _incorrectAnswerMessage);
		}

		public void Decode(ByteStreamReader reader)
		{
			_itemId = reader.Read4ByteInteger();
			_name = List.ReadString(reader);
			_questionType = (QuestionTypes)reader.ReadByte();
			_listId = List.ReadListId(reader);
			_isAnswerChecked = List.ReadBool(reader);
			_correctAnswer = List.ReadString(reader);
			_incorrectAnswerMessage = List.ReadString(reader);
		}
	}
}
