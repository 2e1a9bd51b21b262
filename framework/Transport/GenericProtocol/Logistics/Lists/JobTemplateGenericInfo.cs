namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// The values of a job template that apply to the whole job: the list of titles to choose
	/// from (id 0 for none).
	/// </summary>
	public class JobTemplateGenericInfo
	{
		private ListId _titleListId = new ListId(0, 0);

		public JobTemplateGenericInfo()
		{
		}

		public ListId TitleListId
		{
			get { return _titleListId; }
			set { _titleListId = value; }
		}
	}
}
