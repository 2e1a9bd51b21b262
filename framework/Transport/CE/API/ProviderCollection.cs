using System.Collections;
using System.Collections.Generic;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Providers of a service, looked up by name and enumerated in the order they were added.
	/// </summary>
	public class ProviderCollection : IEnumerable
	{
		private List<IProvider> _providers = new List<IProvider>();

		public void Add(IProvider provider)
		{
			_providers.Add(provider);
		}

		public bool ContainsProvider(string id)
		{
			return this[id] != null;
		}

		/// <summary>
		/// The provider with this name, or null.
		/// </summary>
		public IProvider this[string id]
		{
			get
			{
				foreach (IProvider provider in _providers)
				{
					if (provider.Name == id)
					{
						return provider;
					}
				}
				return null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return _providers.GetEnumerator();
		}
	}
}
