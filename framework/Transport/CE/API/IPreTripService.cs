using MelbeMex.Sys.Services;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Pre-trip / post-trip questions service.
	/// </summary>
	public interface IPreTripService : IService
	{
		event QuestionsEvent OnQuestionAnsweredIncorrectly;
		event QuestionsEvent OnQuestionsAnswered;

		/// <summary>
		/// Shows or hides the questions.
		/// </summary>
		void ShowQuestions(bool show);

		/// <summary>
		/// Tells whether these are the pre-trip or the post-trip questions.
		/// </summary>
		bool IsPreTripQuestions { get; }
		int QuestionsId { get; }
		int QuestionsVersion { get; }
	}
}
