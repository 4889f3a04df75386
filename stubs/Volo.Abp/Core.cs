// Stand-in for the ABP Framework: exceptions, current tenant and user, GUIDs, async queryable executer, settings, permissions, features, object mapping, content.
using System.Security.Claims;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Volo.Abp.AutoMapper;
using Volo.Abp.Data;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Features;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.Localization;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.Settings;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp
{
    public class AbpException(string? message = null) : Exception(message);

    public class BusinessException(string? code = null, string? message = null) : AbpException(message)
    {
        public string? Code { get; } = code;
    }

    public class UserFriendlyException(string message, LogLevel logLevel = LogLevel.Warning) : BusinessException(message: message)
    {
        public LogLevel LogLevel { get; } = logLevel;
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }
        string? Name { get; }
        IDisposable Change(Guid? id);
    }

    public class CurrentTenant : ICurrentTenant
    {
        private static readonly AsyncLocal<Guid?> CurrentId = new();

        public Guid? Id => CurrentId.Value;
        /// <summary>
        /// Always null here, whereas ABP reports the name of the current tenant.
        /// </summary>
        public string? Name => null;

        public IDisposable Change(Guid? id)
        {
            var previous = CurrentId.Value;
            CurrentId.Value = id;
            return new Restore(() => CurrentId.Value = previous);
        }

        private sealed class Restore(Action restore) : IDisposable
        {
            public void Dispose() => restore();
        }
    }
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        bool IsAuthenticated { get; }
        Guid? Id { get; }
        string? UserName { get; }
    }

    public class CurrentUser(IHttpContextAccessor httpContextAccessor) : ICurrentUser
    {
        private ClaimsPrincipal? Principal => httpContextAccessor.HttpContext?.User;

        public bool IsAuthenticated => Id.HasValue;
        public Guid? Id => Guid.TryParse(Principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) ? id : null;
        public string? UserName => Principal?.FindFirst(ClaimTypes.Name)?.Value;
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class SequentialGuidGenerator : IGuidGenerator
    {
        /// <summary>
        /// Returns .NET version 7 GUIDs, which are time-ordered. ABP builds its own sequential
        /// layout, chosen through AbpSequentialGuidGeneratorOptions.
        /// </summary>
        public Guid Create() => Guid.CreateVersion7();
    }
}

namespace Volo.Abp.Linq
{
    public interface IAsyncQueryableExecuter
    {
        Task<int> CountAsync<T>(IQueryable<T> queryable);
        Task<long> LongCountAsync<T>(IQueryable<T> queryable);
        Task<List<T>> ToListAsync<T>(IQueryable<T> queryable);
        Task<T?> FirstOrDefaultAsync<T>(IQueryable<T> queryable);
    }

    public class EfCoreAsyncQueryableExecuter : IAsyncQueryableExecuter
    {
        public Task<int> CountAsync<T>(IQueryable<T> queryable) => queryable.CountAsync();
        public Task<long> LongCountAsync<T>(IQueryable<T> queryable) => queryable.LongCountAsync();
        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable) => queryable.ToListAsync();
        public Task<T?> FirstOrDefaultAsync<T>(IQueryable<T> queryable) => queryable.FirstOrDefaultAsync();
    }
}

namespace Volo.Abp.Settings
{
    public interface ISettingProvider
    {
        Task<string?> GetOrNullAsync(string name);
    }

    public class ConfigurationSettingProvider(IConfiguration configuration) : ISettingProvider
    {
        /// <summary>
        /// Reads only configuration keys under Settings:, whereas ABP also consults
        /// setting-definition defaults and stored global, tenant and user values.
        /// </summary>
        public Task<string?> GetOrNullAsync(string name) => Task.FromResult(configuration[$"Settings:{name}"]);
    }
}

namespace Volo.Abp.Authorization.Permissions
{
    public class PermissionDefinition(string name)
    {
        public string Name { get; } = name;
    }

    public interface IPermissionDefinitionManager
    {
        Task<PermissionDefinition?> GetOrNullAsync(string name);
    }

    public class PermissionDefinitionManager : IPermissionDefinitionManager
    {
        /// <summary>
        /// Always returns null, so no permission is ever found, whereas ABP returns the definitions
        /// declared by permission providers.
        /// </summary>
        public Task<PermissionDefinition?> GetOrNullAsync(string name) => Task.FromResult<PermissionDefinition?>(null);
    }
}

namespace Microsoft.AspNetCore.Authorization
{
    public static class AbpAuthorizationServiceExtensions
    {
        public static async Task<bool> IsGrantedAsync(this IAuthorizationService authorizationService, string policyName)
            => (await authorizationService.AuthorizeAsync(new HttpContextAccessor().HttpContext?.User ?? new ClaimsPrincipal(), null, policyName)).Succeeded;
    }
}

namespace Volo.Abp.Features
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class RequiresFeatureAttribute(params string[] features) : Attribute
    {
        public string[] Features { get; } = features;
    }

    public interface IFeatureChecker
    {
        Task<bool> IsEnabledAsync(string name);
    }

    /// <summary>
    /// Stand-in for the tenant edition's feature store: every feature is off; only a test's own call to <see cref="Enable"/> turns one on.
    /// </summary>
    public class FeatureChecker : IFeatureChecker
    {
        private readonly HashSet<string> _enabled = new();

        public Task<bool> IsEnabledAsync(string name) => Task.FromResult(_enabled.Contains(name));

        public void Enable(string name) => _enabled.Add(name);
    }
}

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        internal List<(System.Reflection.Assembly Assembly, bool Validate)> Assemblies { get; } = new();

        public void AddMaps<TModule>(bool validate = false) => Assemblies.Add((typeof(TModule).Assembly, validate));
    }

    public class AutoMapperObjectMapper(IOptions<AbpAutoMapperOptions> options) : IObjectMapper
    {
        private readonly Lazy<IMapper> _mapper = new(() =>
        {
            var configuration = new MapperConfiguration(c => c.AddMaps(options.Value.Assemblies.Select(a => a.Assembly).Distinct()));
            if (options.Value.Assemblies.Any(a => a.Validate))
            {
                configuration.AssertConfigurationIsValid();
            }
            return configuration.CreateMapper();
        });

        public TDestination Map<TSource, TDestination>(TSource source) => _mapper.Value.Map<TSource, TDestination>(source);

        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => _mapper.Value.Map(source, destination);
    }
}

namespace Volo.Abp.Content
{
    public interface IRemoteStreamContent
    {
        string? FileName { get; }
        string ContentType { get; }
        Stream GetStream();
    }

    public class RemoteStreamContent(Stream stream, string? fileName = null, string contentType = "application/octet-stream") : IRemoteStreamContent
    {
        public string? FileName { get; } = fileName;
        public string ContentType { get; } = contentType;
        public Stream GetStream() => stream;
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpCoreServiceCollectionExtensions
    {
        /// <summary>
        /// TContext is ignored and one shared mapper is registered, whereas ABP registers a mapper
        /// tied to that module context.
        /// </summary>
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
            => services.AddSingleton<IObjectMapper, AutoMapperObjectMapper>();

        internal static void AddAbpCoreServices(this IServiceCollection services)
        {
            services.AddLogging();
            services.AddHttpContextAccessor();
            services.AddAuthorizationCore();
            services.AddSingleton<IStringLocalizerFactory, JsonStringLocalizerFactory>();
            services.AddTransient(typeof(IStringLocalizer<>), typeof(JsonStringLocalizer<>));
            services.AddTransient<IUnitOfWorkManager, UnitOfWorkManager>();
            services.AddSingleton<InProcessEventDispatcher>();
            services.AddSingleton<ILocalEventBus, LocalEventBus>();
            services.AddSingleton<IDistributedEventBus, InProcessDistributedEventBus>();
            services.AddSingleton<ICurrentTenant, CurrentTenant>();
            services.AddTransient<ICurrentUser, CurrentUser>();
            services.AddSingleton<IGuidGenerator, SequentialGuidGenerator>();
            services.AddSingleton<IAsyncQueryableExecuter, EfCoreAsyncQueryableExecuter>();
            services.AddSingleton<ISettingProvider, ConfigurationSettingProvider>();
            services.AddSingleton<IPermissionDefinitionManager, PermissionDefinitionManager>();
            services.AddSingleton<FeatureChecker>();
            services.AddSingleton<IFeatureChecker>(sp => sp.GetRequiredService<FeatureChecker>());
            services.AddTransient<IDataSeeder, DataSeeder>();
        }
    }
}
