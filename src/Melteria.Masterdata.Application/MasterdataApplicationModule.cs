/*
 * Connects the application layer to the ABP module system, depending on the domain, contracts,
 * blob-storing, AutoMapper, RabbitMQ event bus and FluentValidation modules. In ConfigureServices
 * it registers AutoMapper maps and up to three named blob containers. Each container, Azure, AWS
 * or Local, is configured only when the Enabled flag in its configuration section is true, and its
 * settings are read from that same section.
 */
using FluentValidation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.BlobStoring;
using Volo.Abp.BlobStoring.Aws;
using Volo.Abp.BlobStoring.Azure;
using Volo.Abp.BlobStoring.FileSystem;
using Volo.Abp.FluentValidation;
using Volo.Abp.Modularity;

namespace Melteria.Masterdata;

[DependsOn(
    typeof(MasterdataDomainModule),
    typeof(MasterdataApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpBlobStoringModule),
    typeof(AbpBlobStoringAzureModule),
    typeof(AbpBlobStoringAwsModule),
    typeof(AbpBlobStoringFileSystemModule),
    typeof(AbpAutoMapperModule),
    typeof(Volo.Abp.EventBus.RabbitMq.AbpEventBusRabbitMqModule),
    typeof(AbpFluentValidationModule)
)]
public class MasterdataApplicationModule : AbpModule
{
    /// <summary>
    /// Each Configure&lt;AbpBlobStoringOptions&gt; call adds to the same options, so enabling
    /// several sections yields several containers side by side.
    /// </summary>
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Configure AutoMapper
        context.Services.AddAutoMapperObjectMapper<MasterdataApplicationModule>();
        // Read settings directly from the configuration file (e.g., appsettings.json)
        var configuration = context.Services.GetConfiguration();

        // Access the BlobStorage settings from configuration
        IConfigurationSection azureBlobStorageConfig = configuration.GetSection("AzureBlobStorage");
        // A missing section reads as empty, so its Enabled value comes back false and that
        // provider is not registered.
        IConfigurationSection awsBlobStorageConfig = configuration.GetSection("AwsBlobStorage");

        Configure<AbpAutoMapperOptions>(options =>
        {
            // validate: true has AutoMapper check the mapping configuration of this assembly's
            // profiles, so invalid maps surface as errors instead of passing silently.
            options.AddMaps<MasterdataApplicationModule>(validate: true);
        });

        // Register Azure Blob Storage if enabled
        if (azureBlobStorageConfig.GetValue<bool>("Enabled"))
        {
            Configure<AbpBlobStoringOptions>(options =>
            {
                // Code asking the blob store for a container named "Azure" gets this
                // configuration.
                options.Containers.Configure("Azure", container =>
                {
                    container.UseAzure(azure =>
                    {
                        // These values are read from the section when the options are built, not
                        // when this method runs.
                        azure.ConnectionString = azureBlobStorageConfig.GetValue<string>("ConnectionString");
                        azure.ContainerName = azureBlobStorageConfig.GetValue<string>("ContainerName");
                        // The container is created in storage when it does not already exist.
                        azure.CreateContainerIfNotExists = true;
                    });
                });
            });
        }

        // Register AWS S3 Blob Storage if enabled
        if (awsBlobStorageConfig.GetValue<bool>("Enabled"))
        {
            Configure<AbpBlobStoringOptions>(options =>
            {
                options.Containers.Configure("AWS", container =>
                {
                    container.UseAws(Aws =>
                    {
                        Aws.ContainerName = awsBlobStorageConfig.GetValue<string>("ContainerName");
                        Aws.AccessKeyId = awsBlobStorageConfig.GetValue<string>("AccessKeyId");
                        Aws.SecretAccessKey = awsBlobStorageConfig.GetValue<string>("SecretAccessKey");
                        // These three flags decide how the AWS provider obtains credentials; each
                        // reads false when its key is absent.
                        Aws.UseCredentials = awsBlobStorageConfig.GetValue<bool>("UseCredentials");
                        Aws.UseTemporaryCredentials = awsBlobStorageConfig.GetValue<bool>("UseTemporaryCredentials");
                        Aws.UseTemporaryFederatedCredentials = awsBlobStorageConfig.GetValue<bool>("UseTemporaryFederatedCredentials");
                        Aws.ProfileName = awsBlobStorageConfig.GetValue<string>("ProfileName");
                        Aws.ProfilesLocation = awsBlobStorageConfig.GetValue<string>("ProfilesLocation");
                        Aws.Region = awsBlobStorageConfig.GetValue<string>("Region");
                        Aws.Name = awsBlobStorageConfig.GetValue<string>("Name");
                        Aws.Policy = awsBlobStorageConfig.GetValue<string>("Policy");
                        // Reads 0 when the key is absent.
                        Aws.DurationSeconds = awsBlobStorageConfig.GetValue<int>("DurationSeconds");
                        Aws.CreateContainerIfNotExists = true;
                    });
                });
            });
        }

        // Register LocalBlobStorage if enabled
        IConfigurationSection localBlobStorageConfig = configuration.GetSection("LocalBlobStorage");

        if (localBlobStorageConfig.GetValue<bool>("Enabled"))
        {
            Configure<AbpBlobStoringOptions>(options =>
            {
                options.Containers.Configure("Local", container =>
                {
                    container.UseFileSystem(fileSystem =>
                    {
                        // Files are stored under BasePath on the local file system; a missing key
                        // leaves BasePath null.
                        fileSystem.BasePath = localBlobStorageConfig.GetValue<string>("BasePath");
                    });
                });
            });
        }

        Configure<AbpAutoMapperOptions>(options =>
        {
            options.AddMaps<MasterdataApplicationModule>(validate: true);
        });
    }
}
