namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// How a question is shown and answered.
	/// </summary>
	public enum QuestionTypes
	{
		Display = 0,
		YesNo = 1,
		FreeText = 2,
		LookUpList = 3
	}
}
