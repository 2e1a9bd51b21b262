namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Pre/post-trip questions were answered (or answered incorrectly).
	/// </summary>
	public delegate void QuestionsEvent();
}
