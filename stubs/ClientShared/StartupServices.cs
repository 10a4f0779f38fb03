// Stand-in for the client's shared library: startup services, their registry and the controller
// that starts them through the container.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;

namespace Finkit.ManicTime.Shared.StartupServices
{
    /// <summary>
    /// Success is the default value, so default(StartupServiceStartResult) is a success.
    /// </summary>
    public enum StartupServiceStartResult
    {
        Success = 0,
        Ok = Success,
        Error = 1
    }

    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }

    public interface IStartupServiceRegistry
    {
        IStartupServiceRegistry Add<T>() where T : IStartupService;

        void DisableAll();
    }

    /// <summary>
    /// Holds the service types in the order they were added; a disabled one is not started.
    /// </summary>
    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly List<Registration> _registrations = new List<Registration>();

        internal IEnumerable<Registration> Registrations => _registrations;

        public IStartupServiceRegistry Add<T>() where T : IStartupService
        {
            _registrations.Add(new Registration { ServiceType = typeof(T), Enabled = true });
            return this;
        }

        public void DisableAll()
        {
            foreach (var registration in _registrations)
            {
                registration.Enabled = false;
            }
        }

        internal class Registration
        {
            public Type ServiceType { get; set; }

            public bool Enabled { get; set; }
        }
    }

    /// <summary>
    /// Resolves each enabled service only when its turn comes, since an earlier service may
    /// register into the container what a later one takes in its constructor.
    /// </summary>
    public class StartupServiceController
    {
        private readonly StartupServiceRegistry _registry;
        private readonly ILifetimeScope _container;
        private readonly Stack<Tuple<IStartupService, ILifetimeScope>> _started = new Stack<Tuple<IStartupService, ILifetimeScope>>();

        public StartupServiceController(StartupServiceRegistry registry, ILifetimeScope container)
        {
            _registry = registry;
            _container = container;
        }

        /// <summary>
        /// Starts the services in order and ends at the first that does not succeed, giving its
        /// result.
        /// </summary>
        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            foreach (var registration in _registry.Registrations)
            {
                if (!registration.Enabled)
                {
                    continue;
                }

                cancellationToken.ThrowIfCancellationRequested();
                var serviceType = registration.ServiceType;
                // A type the modules did not register is built by a scope that registers it.
                var scope = _container.BeginLifetimeScope(builder =>
                {
                    if (!_container.IsRegistered(serviceType))
                    {
                        builder.RegisterType(serviceType);
                    }
                });
                StartupServiceStartResult result;
                try
                {
                    var service = (IStartupService)scope.Resolve(serviceType);
                    result = await service.StartAsync(cancellationToken).ConfigureAwait(false);
                    // Only a service that started is stopped later.
                    if (result == StartupServiceStartResult.Success)
                    {
                        _started.Push(Tuple.Create(service, scope));
                        continue;
                    }
                }
                catch
                {
                    scope.Dispose();
                    throw;
                }

                scope.Dispose();
                return result;
            }

            return StartupServiceStartResult.Success;
        }

        /// <summary>
        /// Stops the services whose start succeeded, the last started first.
        /// </summary>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            while (_started.Count > 0)
            {
                var started = _started.Pop();
                using (started.Item2)
                {
                    await started.Item1.StopAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
