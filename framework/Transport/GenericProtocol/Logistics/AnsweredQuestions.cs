using System.Collections.Generic;

using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// The answers given to one question list, with the driver's signature when the list asks for
	/// one. Segments that carry it write it with Encode and read it with Decode.
	/// </summary>
	public class AnsweredQuestions
	{
		private ListId _questionListId;
		private List<Answer> _answers;
		private byte[] _signature;

		public AnsweredQuestions(ListId questionListId, List<Answer> answers, byte[] signature)
		{
			_questionListId = questionListId;
			_answers = answers;
			_signature = signature;
		}

		public ListId QuestionListId
		{
			get { return _questionListId; }
		}

		public List<Answer> Answers
		{
			get { return _answers; }
		}

		public byte[] Signature
		{
			get { return _signature; }
		}

		/// <summary>
		/// Writes the list id (id, version; null as 0, 0), a 2-byte answer count, each answer (id
		/// byte, delimited string) and the signature (4-byte length, bytes).
		/// </summary>
		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_questionListId == null ? 0 : _questionListId.Id);
			writer.Write4ByteInteger(_questionListId == null ? 0 : _questionListId.Version);
			writer.Write2ByteInteger(_answers.Count);
			foreach (Answer answer in _answers)
			{
				writer.WriteByte(answer.QuestionId);
				writer.WriteASCIIStringDelimited(answer.QuestionAnswer, SegmentLayer.STRING_MAX_LENGTH, SegmentLayer.STRING_DELIMITER);
			}
			writer.Write4ByteInteger(_signature == null ? 0 : _signature.Length);
			writer.WriteByteArray(_signature);
		}

		public static AnsweredQuestions Decode(ByteStreamReader reader)
		{
			int id = reader.Read4ByteInteger();
			int version = reader.Read4ByteInteger();
			ListId listId = (id == 0 && version == 0) ? null : new ListId(id, version);

			int count = reader.Read2ByteInteger();
			List<Answer> answers = new List<Answer>(count);
			for (int i = 0; i < count; i++)
			{
				byte questionId = reader.ReadByte();
				answers.Add(new Answer(questionId, reader.ReadASCIIStringDelimited(SegmentLayer.STRING_MAX_LENGTH, SegmentLayer.STRING_DELIMITER)));
			}

			byte[] signature = reader.ReadBytes(reader.Read4ByteInteger());
			return new AnsweredQuestions(listId, answers, signature);
		}
	}
}
