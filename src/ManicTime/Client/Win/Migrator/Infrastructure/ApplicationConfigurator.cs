/*
 * Collects assemblies and ready-made objects, then builds one Autofac container from them and
 * wraps it in a service locator. Callers chain WithAssembly and WithInstance, then call Configure,
 * which throws if called again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Ioc;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
	public class ApplicationConfigurator
	{
		private readonly List<Assembly> _assemblies = new List<Assembly>();
		/// <summary>
		/// Keyed by the object itself, so calling WithInstance again with the same object adds
		/// service types to its list and it is registered once under all of them.
		/// </summary>
		private readonly Dictionary<object, List<Type>> _instances = new Dictionary<object, List<Type>>();
		private bool _isConfigured;
		public ApplicationConfigurator WithAssembly(Assembly assembly)
		{
			if (!_assemblies.Contains(assembly))
			{
				_assemblies.Add(assembly);
				return this;
			}
			// A repeated assembly throws instead of being skipped.
			throw new InvalidOperationException(Constants.ApplicationConfiguratorAlreadyContainsAssembly.Format(assembly));
		}

		public ApplicationConfigurator WithInstance(object instance)
		{
			// Registers only under the runtime type, not under any interface or base class.
			return WithInstance(instance, instance.GetType());
		}
		public ApplicationConfigurator WithInstance<TService>(object instance)
		{
			return WithInstance(instance, typeof(TService));
		}
		public ApplicationConfigurator WithInstance(object instance, params Type[] serviceTypes)
		{
			if (instance != null)
			{
				List<Type> list;
				if (!_instances.TryGetValue(instance, out list))
				{
					list = new List<Type>();
					_instances.Add(instance, list);
				}
				list.AddRange(serviceTypes);
				return this;
			}
			throw new ArgumentNullException(Constants.ArgumentNull);
		}
		public IServiceLocator Configure()
		{
			if (_isConfigured)
			{
				throw new InvalidOperationException(Constants.ApplicationConfiguratorAlreadyConfigured);
			}
			IContainer container = null;
			ContainerBuilder containerBuilder = new ContainerBuilder();
			EnumerableHelper.Each(_instances, delegate(KeyValuePair<object, List<Type>> kvp)
			{
				containerBuilder.RegisterInstance(kvp.Key).As(kvp.Value.ToArray());
			});
			// The delegate reads the local variable assigned after Build, so resolving IContainer
			// returns this same container.
			containerBuilder.Register<IContainer>((IComponentContext _) => container).As<IContainer>();
			containerBuilder.RegisterType<SqliteDatabaseProvider>().As<ISqliteDatabaseProvider>().AsSelf();
			// Modules come last, so by Autofac's last-registration-wins default they can replace
			// the SQLite provider registered above.
			RegisterAssemblyModules(containerBuilder);
			container = containerBuilder.Build(ContainerBuildOptions.None);
			// Set only after Build succeeds; if Build throws, Configure may be called again.
			_isConfigured = true;
			return ServiceLocator.Create(container);
		}
		private void RegisterAssemblyModules(ContainerBuilder builder)
		{
			foreach (Assembly assembly in _assemblies)
			{
				builder.RegisterAssemblyModules(assembly);
			}
		}
	}
}
