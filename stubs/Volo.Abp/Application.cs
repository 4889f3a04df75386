// Stand-in for the ABP Framework (Volo.Abp.Application.*): application service base and DTO types.
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.Localization;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Settings;
using Volo.Abp.Users;

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService;

    public abstract class ApplicationService : IApplicationService
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; }

        protected IAsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.LazyGetRequiredService<IAsyncQueryableExecuter>();
        protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();
        protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();
        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
        protected IAuthorizationService AuthorizationService => LazyServiceProvider.LazyGetRequiredService<IAuthorizationService>();
        protected ISettingProvider SettingProvider => LazyServiceProvider.LazyGetRequiredService<ISettingProvider>();
        /// <summary>
        /// Throws if no logger factory is registered, whereas ABP falls back to a null logger.
        /// </summary>
        protected ILogger Logger => LazyServiceProvider.LazyGetRequiredService<ILoggerFactory>().CreateLogger(GetType().FullName!);

        protected IStringLocalizer L => LazyServiceProvider.LazyGetRequiredService<IStringLocalizerFactory>()
            .Create(LazyServiceProvider.LazyGetRequiredService<IOptions<AbpLocalizationOptions>>().Value.DefaultResourceType);
    }
}

namespace Volo.Abp.Application.Dtos
{
    [Serializable]
    public class PagedResultDto<T>
    {
        public IReadOnlyList<T> Items { get; set; } = [];
        public long TotalCount { get; set; }

        public PagedResultDto()
        {
        }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items)
        {
            TotalCount = totalCount;
            Items = items;
        }
    }

    [Serializable]
    public class LimitedResultRequestDto : IValidatableObject
    {
        public static int DefaultMaxResultCount { get; set; } = 10;
        private static readonly AsyncLocal<int?> maxMaxResultCount = new();

        /// <summary>
        /// The limit is held per async flow, so a value set here holds only for the current flow
        /// and the flows it starts, and otherwise it is 1000. In ABP it is a single process-wide
        /// static.
        /// </summary>
        public static int MaxMaxResultCount { get => maxMaxResultCount.Value ?? 1000; set => maxMaxResultCount.Value = value; }

        [Range(1, int.MaxValue)]
        public virtual int MaxResultCount { get; set; } = DefaultMaxResultCount;

        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (MaxResultCount > MaxMaxResultCount)
            {
                yield return new ValidationResult($"{nameof(MaxResultCount)} can not be more than {MaxMaxResultCount}!", [nameof(MaxResultCount)]);
            }
        }
    }

    [Serializable]
    public class PagedResultRequestDto : LimitedResultRequestDto
    {
        [Range(0, int.MaxValue)]
        public virtual int SkipCount { get; set; }
    }

    [Serializable]
    public class PagedAndSortedResultRequestDto : PagedResultRequestDto
    {
        public virtual string? Sorting { get; set; }
    }
}
