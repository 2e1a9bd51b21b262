using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A list of questions: what it is asked for and whether the answers need the driver's
	/// signature.
	/// </summary>
	public class QuestionList : List
	{
		private QuestionListTypes _questionListType;
		private bool _requireSignature;

		/// <summary>
		/// Both constructors set the Question type, which makes SendListSegment decode the list
		/// back as a QuestionList.
		/// </summary>
		public QuestionList() : base(ListTypes.Question)
		{
		}

		public QuestionList(bool requireSignature) : base(ListTypes.Question)
		{
			_requireSignature = requireSignature;
		}

		public QuestionListTypes QuestionListType
		{
			get { return _questionListType; }
			set { _questionListType = value; }
		}

		public bool RequireSignature
		{
			get { return _requireSignature; }
			set { _requireSignature = value; }
		}

		protected override void EncodeValues(ByteStreamWriter writer)
		{
			// One type byte, then the signature flag, between the list id and the items.
			writer.WriteByte((byte)_questionListType);
			WriteBool(writer, _requireSignature);
		}

		protected override void DecodeValues(ByteStreamReader reader)
		{
			_questionListType = (QuestionListTypes)reader.ReadByte();
			_requireSignature = ReadBool(reader);
		}
	}
}
