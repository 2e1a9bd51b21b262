using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Loader;
using MelbeMex.Transport.CE.API;

namespace MelbeMex.Sys.Services
{
	/// <summary>
	/// The services of the program, created from "Services" configuration sections: each child
	/// section is one service (type in its ClassName item) and each child section of a service
	/// that has a ClassName is one of its providers, handed to the service's public
	/// AddProvider method. Services are found by their section name.
	/// </summary>
	public class ServicesList : IEnumerable, IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(ServicesList));

		private const string ClassNameKey = "ClassName";
		private const string AddProviderMethod = "AddProvider";

		private static ServicesList _instance = new ServicesList();

		private List<IService> _services = new List<IService>();
		private Dictionary<string, IService> _servicesByName = new Dictionary<string, IService>(StringComparer.OrdinalIgnoreCase);

		public static ServicesList Instance
		{
			get { return _instance; }
		}

		#region Creation

		/// <summary>
		/// Creates and initialises the services (and their providers) of the section and adds them
		/// to the list. A null section adds nothing; a service that fails is logged and left out.
		/// </summary>
		public static void InitialiseFromConfig(IConfigSection configSection)
		{
			if (configSection == null)
			{
				return;
			}

			foreach (IConfigSection serviceSection in configSection.GetSections())
			{
				try
				{
					_instance.CreateService(serviceSection);
				}
				catch (Exception ex)
				{
					_log.Error(string.Format("Service '{0}' could not be created", serviceSection.Key), ex);
				}
			}
		}

		private void CreateService(IConfigSection serviceSection)
		{
			IService service = (IService)TypeHelper.CreateConfiguredInstance(serviceSection, ClassNameKey);
			if (service == null)
			{
				_log.WarnFormat("Service '{0}' has no {1}", serviceSection.Key, ClassNameKey);
				return;
			}

			service.Initialise(serviceSection.Key, serviceSection);

			lock (_services)
			{
				_services.Add(service);
				_servicesByName[serviceSection.Key] = service;
			}
			_log.InfoFormat("Service '{0}' created ({1})", serviceSection.Key, service.GetType().FullName);

			foreach (IConfigSection providerSection in serviceSection.GetSections())
			{
				if (providerSection[ClassNameKey, (string)null] == null)
				{
					continue;
				}

				try
				{
					IProvider provider = (IProvider)TypeHelper.CreateConfiguredInstance(providerSection, ClassNameKey);
					provider.Initialise(providerSection.Key, providerSection);
					AddProvider(service, provider);
					_log.InfoFormat("Provider '{0}' of service '{1}' created ({2})", providerSection.Key, serviceSection.Key, provider.GetType().FullName);
				}
				catch (Exception ex)
				{
					_log.Error(string.Format("Provider '{0}' of service '{1}' could not be created", providerSection.Key, serviceSection.Key), ex);
				}
			}
		}

		private static void AddProvider(IService service, IProvider provider)
		{
			foreach (MethodInfo method in service.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (method.Name == AddProviderMethod && parameters.Length == 1 && parameters[0].ParameterType.IsInstanceOfType(provider))
				{
					method.Invoke(service, new object[] { provider });
					return;
				}
			}
			throw new MissingMethodException(service.GetType().FullName, AddProviderMethod);
		}

		#endregion

		/// <summary>
		/// The service configured under that name, or null.
		/// </summary>
		public IService this[string name]
		{
			get
			{
				IService service;
				lock (_services)
				{
					_servicesByName.TryGetValue(name, out service);
				}
				return service;
			}
		}

		/// <summary>
		/// Runs every IRunnable service, then every IRunnable provider of every service. A failing
		/// Run is logged and the others still run.
		/// </summary>
		public void Start()
		{
			IService[] services = ToArray();

			foreach (IService service in services)
			{
				IRunnable runnable = service as IRunnable;
				if (runnable != null)
				{
					Run(runnable, service.Name);
				}
			}

			foreach (IService service in services)
			{
				List<IRunnable> providers = new List<IRunnable>();
				foreach (object provider in service)
				{
					IRunnable runnable = provider as IRunnable;
					if (runnable != null)
					{
						providers.Add(runnable);
					}
				}

				foreach (IRunnable runnable in providers)
				{
					Run(runnable, service.Name + "." + runnable.GetType().Name);
				}
			}
		}

		private static void Run(IRunnable runnable, string name)
		{
			try
			{
				runnable.Run();
			}
			catch (Exception ex)
			{
				_log.Error(string.Format("Run of '{0}' failed", name), ex);
			}
		}

		private IService[] ToArray()
		{
			lock (_services)
			{
				return _services.ToArray();
			}
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return ToArray().GetEnumerator();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes every service and empties the list.
		/// </summary>
		public void Dispose()
		{
			foreach (IService service in ToArray())
			{
				try
				{
					service.Dispose();
				}
				catch (Exception ex)
				{
					_log.Error(string.Format("Dispose of service '{0}' failed", service.Name), ex);
				}
			}

			lock (_services)
			{
				_services.Clear();
				_servicesByName.Clear();
			}
		}

		#endregion
	}
}
