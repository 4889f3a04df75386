// Stand-in for the ABP Framework: the module types the application depends on, blob-storing options, and ABP's LINQ and string extensions.
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using Volo.Abp.Modularity;

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : AbpModule;
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperModule : AbpModule;
}

namespace Volo.Abp.FluentValidation
{
    public class AbpFluentValidationModule : AbpModule;
}

namespace Volo.Abp.EventBus.RabbitMq
{
    /// <summary>No broker runs here: distributed events are delivered in-process.</summary>
    public class AbpEventBusRabbitMqModule : AbpModule;
}

namespace Volo.Abp.BlobStoring
{
    /// <summary>
    /// The blob-storing modules in this stub register no blob container or provider services,
    /// unlike ABP's modules. Configured containers only hold their settings, and nothing can be
    /// stored.
    /// </summary>
    public class AbpBlobStoringModule : AbpModule;

    public class BlobContainerConfiguration
    {
        public object? ProviderConfiguration { get; set; }
    }

    public class BlobContainerConfigurations
    {
        private readonly Dictionary<string, BlobContainerConfiguration> _containers = new();

        public BlobContainerConfigurations Configure(string name, Action<BlobContainerConfiguration> configureAction)
        {
            if (!_containers.TryGetValue(name, out var configuration))
            {
                _containers[name] = configuration = new BlobContainerConfiguration();
            }
            configureAction(configuration);
            return this;
        }
    }

    public class AbpBlobStoringOptions
    {
        public BlobContainerConfigurations Containers { get; } = new();
    }
}

namespace Volo.Abp.BlobStoring.Azure
{
    public class AbpBlobStoringAzureModule : AbpModule;

    public class AzureBlobProviderConfiguration
    {
        public string? ConnectionString { get; set; }
        public string? ContainerName { get; set; }
        public bool CreateContainerIfNotExists { get; set; }
    }

    public static class AzureBlobContainerConfigurationExtensions
    {
        /// <summary>
        /// ABP's UseAzure also sets the container's provider type. Here the container only keeps
        /// this settings object, and a later Use call on the same container replaces it.
        /// </summary>
        public static BlobContainerConfiguration UseAzure(this BlobContainerConfiguration containerConfiguration, Action<AzureBlobProviderConfiguration> azureConfigureAction)
        {
            var configuration = new AzureBlobProviderConfiguration();
            azureConfigureAction(configuration);
            containerConfiguration.ProviderConfiguration = configuration;
            return containerConfiguration;
        }
    }
}

namespace Volo.Abp.BlobStoring.Aws
{
    public class AbpBlobStoringAwsModule : AbpModule;

    public class AwsBlobProviderConfiguration
    {
        public string? ContainerName { get; set; }
        public string? AccessKeyId { get; set; }
        public string? SecretAccessKey { get; set; }
        public bool UseCredentials { get; set; }
        public bool UseTemporaryCredentials { get; set; }
        public bool UseTemporaryFederatedCredentials { get; set; }
        public string? ProfileName { get; set; }
        public string? ProfilesLocation { get; set; }
        public string? Region { get; set; }
        public string? Name { get; set; }
        public string? Policy { get; set; }
        public int DurationSeconds { get; set; }
        public bool CreateContainerIfNotExists { get; set; }
    }

    public static class AwsBlobContainerConfigurationExtensions
    {
        public static BlobContainerConfiguration UseAws(this BlobContainerConfiguration containerConfiguration, Action<AwsBlobProviderConfiguration> awsConfigureAction)
        {
            var configuration = new AwsBlobProviderConfiguration();
            awsConfigureAction(configuration);
            containerConfiguration.ProviderConfiguration = configuration;
            return containerConfiguration;
        }
    }
}

namespace Volo.Abp.BlobStoring.FileSystem
{
    public class AbpBlobStoringFileSystemModule : AbpModule;

    public class FileSystemBlobProviderConfiguration
    {
        public string? BasePath { get; set; }
    }

    public static class FileSystemBlobContainerConfigurationExtensions
    {
        public static BlobContainerConfiguration UseFileSystem(this BlobContainerConfiguration containerConfiguration, Action<FileSystemBlobProviderConfiguration> fileSystemConfigureAction)
        {
            var configuration = new FileSystemBlobProviderConfiguration();
            fileSystemConfigureAction(configuration);
            containerConfiguration.ProviderConfiguration = configuration;
            return containerConfiguration;
        }
    }
}

namespace System.Linq
{
    public static class AbpQueryableExtensions
    {
        public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, bool condition, Expression<Func<T, bool>> predicate)
            => condition ? query.Where(predicate) : query;

        public static IQueryable<T> PageBy<T>(this IQueryable<T> query, int skipCount, int maxResultCount)
            => query.Skip(skipCount).Take(maxResultCount);

        public static IQueryable<T> OrderByIf<T>(this IQueryable<T> query, bool condition, string sorting)
            => condition ? DynamicQueryableExtensions.OrderBy(query, sorting) : query;
    }
}

namespace System.Collections.Generic
{
    public static class AbpCollectionExtensions
    {
        public static string JoinAsString<T>(this IEnumerable<T> source, string separator) => string.Join(separator, source);
    }
}

namespace System
{
    public static class AbpStringExtensions
    {
        public static bool IsNullOrEmpty(this string? str) => string.IsNullOrEmpty(str);
    }
}
