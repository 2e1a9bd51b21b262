namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Driver fatigue (breaks) model.
	/// </summary>
	public interface IFatigueModel
	{
		event NextBreakStatusTextChangedDelegate OnNextBreakStatusTextChanged;

		void ForceEndBreak();

		bool IsBreakOverDue { get; set; }
		bool IsOnBreak { get; set; }
		bool IsOutOfCoverage { get; set; }
		/// <summary>
		/// Display text, and changes to it are announced by OnNextBreakStatusTextChanged.
		/// </summary>
		string TimeToNextBreakStatusText { get; set; }
	}
}
