// Stand-in for the ABP Framework (Volo.Abp.Modularity, Volo.Abp.DependencyInjection): module graph and conventional registration.
using System.Collections.Concurrent;
using System.Reflection;
using FluentValidation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;

namespace Volo.Abp.Modularity
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DependsOnAttribute(params Type[] dependedTypes) : Attribute
    {
        public Type[] DependedTypes { get; } = dependedTypes;
    }

    public class ServiceConfigurationContext(IServiceCollection services)
    {
        public IServiceCollection Services { get; } = services;
    }

    /// <summary>
    /// Only ConfigureServices runs in this stub. ABP modules also have pre- and post-configure
    /// hooks and application initialization and shutdown hooks, and none of these exist here.
    /// </summary>
    public abstract class AbpModule
    {
        protected internal ServiceConfigurationContext ServiceConfigurationContext { get; internal set; }

        public virtual void ConfigureServices(ServiceConfigurationContext context)
        {
        }

        protected void Configure<TOptions>(Action<TOptions> configureOptions) where TOptions : class
            => ServiceConfigurationContext.Services.Configure(configureOptions);
    }
}

namespace Volo.Abp.DependencyInjection
{
    public interface ITransientDependency;

    public interface ISingletonDependency;

    public interface IAbpLazyServiceProvider
    {
        T LazyGetRequiredService<T>();
        object LazyGetRequiredService(Type serviceType);
    }

    public class AbpLazyServiceProvider(IServiceProvider serviceProvider) : IAbpLazyServiceProvider
    {
        private readonly ConcurrentDictionary<Type, object> _cache = new();

        public T LazyGetRequiredService<T>() => (T)LazyGetRequiredService(typeof(T));

        public object LazyGetRequiredService(Type serviceType) => _cache.GetOrAdd(serviceType, serviceProvider.GetRequiredService);
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpApplicationServiceCollectionExtensions
    {
        private static readonly Type[] ConventionalInterfaces =
            [typeof(ILocalEventHandler<>), typeof(IDistributedEventHandler<>), typeof(IValidator<>)];

        public static IConfiguration GetConfiguration(this IServiceCollection services)
            => (IConfiguration)services.Last(d => d.ServiceType == typeof(IConfiguration)).ImplementationInstance!;

        public static IServiceCollection AddApplication<TStartupModule>(this IServiceCollection services, IConfiguration configuration)
            where TStartupModule : AbpModule
        {
            services.AddSingleton(configuration);
            services.AddAbpCoreServices();
            foreach (var moduleType in SortModules(typeof(TStartupModule)))
            {
                if (moduleType.Assembly != typeof(AbpModule).Assembly)
                {
                    services.AddAssemblyByConvention(moduleType.Assembly);
                }
                var module = (AbpModule)Activator.CreateInstance(moduleType)!;
                var context = new ServiceConfigurationContext(services);
                module.ServiceConfigurationContext = context;
                module.ConfigureServices(context);
            }
            return services;
        }

        private static List<Type> SortModules(Type startupModule)
        {
            var sorted = new List<Type>();
            void Visit(Type type)
            {
                if (sorted.Contains(type))
                {
                    return;
                }
                foreach (var dependency in type.GetCustomAttributes<DependsOnAttribute>().SelectMany(a => a.DependedTypes))
                {
                    Visit(dependency);
                }
                sorted.Add(type);
            }
            Visit(startupModule);
            return sorted;
        }

        public static void AddAssemblyByConvention(this IServiceCollection services, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition))
            {
                var interfaces = type.GetInterfaces();
                var serviceTypes = new List<Type>();
                if (typeof(IApplicationService).IsAssignableFrom(type))
                {
                    serviceTypes.AddRange(interfaces.Where(i => i.Assembly != typeof(AbpModule).Assembly && !i.IsGenericType));
                }
                serviceTypes.AddRange(interfaces.Where(i => i.IsGenericType && ConventionalInterfaces.Contains(i.GetGenericTypeDefinition())));
                serviceTypes.AddRange(interfaces.Where(i => !i.IsGenericType && type.Name.EndsWith(i.Name[1..])));
                if (typeof(IDataSeedContributor).IsAssignableFrom(type))
                {
                    serviceTypes.Add(typeof(IDataSeedContributor));
                }
                var isConventional = serviceTypes.Count > 0
                    || typeof(IApplicationService).IsAssignableFrom(type)
                    || typeof(DomainService).IsAssignableFrom(type)
                    || typeof(ITransientDependency).IsAssignableFrom(type)
                    || typeof(ISingletonDependency).IsAssignableFrom(type);
                if (!isConventional)
                {
                    continue;
                }
                var lifetime = typeof(ISingletonDependency).IsAssignableFrom(type) ? ServiceLifetime.Singleton : ServiceLifetime.Transient;
                services.Add(new ServiceDescriptor(type, sp => CreateWithPropertyInjection(sp, type), lifetime));
                foreach (var serviceType in serviceTypes.Distinct())
                {
                    services.Add(new ServiceDescriptor(serviceType, sp => sp.GetRequiredService(type), lifetime));
                }
            }
        }

        public static object CreateWithPropertyInjection(IServiceProvider serviceProvider, Type type)
        {
            var instance = ActivatorUtilities.CreateInstance(serviceProvider, type);
            // Only a writable LazyServiceProvider property is filled here, while ABP with its
            // Autofac integration injects public settable properties in general.
            var property = type.GetProperty("LazyServiceProvider");
            if (property?.PropertyType == typeof(IAbpLazyServiceProvider) && property.CanWrite)
            {
                property.SetValue(instance, new AbpLazyServiceProvider(serviceProvider));
            }
            return instance;
        }
    }
}
