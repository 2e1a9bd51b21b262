using System.Reflection;

using MelbeMex.Sys;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// The home screen ("About"): one group per service of ServicesList, with a row for the service
	/// and for each of its providers giving description, version and date.
	/// </summary>
	public class AboutScreen : BaseInformationScreen
	{
		public AboutScreen() : base("About")
		{
		}

		protected override void BuildInfoCells()
		{
			foreach (IService service in ServicesList.Instance)
			{
				StartNewGroup(service.Name);
				AddVersion(service.Name, service);

				foreach (IProvider provider in service)
				{
					AddVersion(provider.Name, provider);
				}
			}
		}

		/// <summary>
		/// Parts that have a Description show it; the others show their type name.
		/// </summary>
		private void AddVersion(string name, IVersion part)
		{
			PropertyInfo description = part.GetType().GetProperty("Description");
			string text = description != null ? (string)description.GetValue(part, null) : part.GetType().Name;

			AddInfo(name).Text = string.Format("{0}  {1}  {2:dd/MM/yyyy}", text, part.VersionNumber, part.Date);
		}
	}
}
