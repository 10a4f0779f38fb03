// Stand-in for the client's shared library: the service locator over Autofac and the module that
// registers the library's services.
using Autofac;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DeviceInformation;
using Finkit.ManicTime.Shared.StartupServices;

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T Resolve<T>();
    }

    public class ServiceLocator : IServiceLocator
    {
        private readonly IContainer _container;

        private ServiceLocator(IContainer container)
        {
            _container = container;
        }

        public static IServiceLocator Create(IContainer container) => new ServiceLocator(container);

        public T Resolve<T>() => _container.Resolve<T>();
    }

    public class ClientSharedModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<GlobalAppSettings>().AsSelf().SingleInstance();
            builder.RegisterType<StartupServiceRegistry>().AsSelf().As<IStartupServiceRegistry>().SingleInstance();
            builder.RegisterType<StartupServiceController>().AsSelf().SingleInstance();
            builder.RegisterType<DeviceInfoReader>().As<IDeviceInfoReader>().SingleInstance();
        }
    }
}
