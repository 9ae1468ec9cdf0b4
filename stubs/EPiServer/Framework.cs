// Stand-in of the CMS initialization framework: module attributes, the module interfaces and the service configuration context.
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute(Type dependency) : Attribute
    {
        public Type Dependency { get; } = dependency;
    }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
    }
}

namespace EPiServer.Framework.Initialization
{
    public class InitializationEngine { }
}

namespace EPiServer.ServiceLocation
{
    public interface IConfigurableModule : EPiServer.Framework.IInitializableModule
    {
        void ConfigureContainer(ServiceConfigurationContext context);
    }

    public class ServiceConfigurationContext(IServiceCollection services)
    {
        public IServiceCollection Services { get; } = services;
    }
}

namespace EPiServer.Web
{
    /// <summary>The CMS's own web module that add-on modules run after.</summary>
    public class InitializationModule { }
}
