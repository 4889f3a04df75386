// Stand-in for the ABP Framework (Volo.Abp.AspNetCore.Mvc): application services as conventional HTTP API controllers,
// validation, unit of work per request, feature check, file download/upload and ABP's error body.
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Content;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Features;
using Volo.Abp.Uow;
using Volo.Abp.Validation;

namespace Volo.Abp.Validation
{
    public class AbpValidationException(IList<ValidationErrorInfo> validationErrors)
        : AbpException("Your request is not valid!")
    {
        public IList<ValidationErrorInfo> ValidationErrors { get; } = validationErrors;
    }

    public record ValidationErrorInfo(string Message, string[] Members);
}

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException(string message) : AbpException(message);
}

namespace Volo.Abp.AspNetCore.Mvc
{
    public class AbpConventionalControllerFeatureProvider : ControllerFeatureProvider
    {
        protected override bool IsController(TypeInfo typeInfo)
            => typeof(IApplicationService).IsAssignableFrom(typeInfo) && typeInfo.IsPublic && !typeInfo.IsAbstract && !typeInfo.IsGenericType;
    }

    public partial class AbpServiceConvention : IApplicationModelConvention
    {
        /// <summary>
        /// Unlike ABP, no PATCH prefix is listed, so a method such as PatchAsync falls through to
        /// the POST default and keeps patch in its route.
        /// </summary>
        private static readonly (string Verb, string[] Prefixes)[] VerbPrefixes =
        [
            ("GET", ["GetList", "GetAll", "Get"]),
            ("PUT", ["Put", "Update"]),
            ("DELETE", ["Delete", "Remove"]),
            ("POST", ["Create", "Add", "Insert", "Post"]),
        ];

        public void Apply(ApplicationModel application)
        {
            foreach (var controller in application.Controllers.Where(c => typeof(IApplicationService).IsAssignableFrom(c.ControllerType)))
            {
                // Only an AppService suffix is cut here. ABP also removes ApplicationService and
                // Service, so a class named FooService keeps -service in this route.
                var serviceName = ToKebabCase(Regex.Replace(controller.ControllerType.Name, "AppService$", ""));
                foreach (var action in controller.Actions)
                {
                    ConfigureAction(serviceName, action);
                }
            }
        }

        private static void ConfigureAction(string serviceName, ActionModel action)
        {
            var methodName = Regex.Replace(action.ActionMethod.Name, "Async$", "");
            var verb = "POST";
            foreach (var (candidateVerb, prefixes) in VerbPrefixes)
            {
                var prefix = prefixes.FirstOrDefault(p => methodName.StartsWith(p));
                if (prefix != null)
                {
                    verb = candidateVerb;
                    methodName = methodName[prefix.Length..];
                    break;
                }
            }

            var template = $"api/app/{serviceName}";
            if (action.Parameters.Any(p => p.ParameterName == "id"))
            {
                template += "/{id}";
            }
            if (methodName.Length > 0)
            {
                template += "/" + ToKebabCase(methodName);
            }

            template = action.Selectors.Select(s => s.AttributeRouteModel?.Template).FirstOrDefault(t => t != null) ?? template;
            action.Selectors.Clear();
            action.Selectors.Add(new SelectorModel
            {
                AttributeRouteModel = new AttributeRouteModel { Template = template },
                ActionConstraints = { new HttpMethodActionConstraint([verb]) },
                EndpointMetadata = { new HttpMethodMetadata([verb]) },
            });

            foreach (var parameter in action.Parameters)
            {
                parameter.BindingInfo = GetBindingInfo(parameter, verb);
            }
        }

        private static BindingInfo GetBindingInfo(ParameterModel parameter, string verb)
        {
            var type = Nullable.GetUnderlyingType(parameter.ParameterType) ?? parameter.ParameterType;
            if (parameter.ParameterName == "id")
            {
                return new BindingInfo { BindingSource = BindingSource.Path };
            }
            if (typeof(IRemoteStreamContent).IsAssignableFrom(type))
            {
                return new BindingInfo { BindingSource = BindingSource.FormFile, BinderType = typeof(RemoteStreamContentModelBinder) };
            }
            if (IsSimple(type) || (type != typeof(string) && !type.IsAssignableTo(typeof(System.Collections.IDictionary)) && type.IsAssignableTo(typeof(System.Collections.IEnumerable)) && IsSimple(GetElementType(type))))
            {
                return new BindingInfo { BindingSource = BindingSource.Query };
            }
            return new BindingInfo { BindingSource = verb is "POST" or "PUT" ? BindingSource.Body : BindingSource.Query };
        }

        private static Type GetElementType(Type type)
        {
            var elementType = type.IsArray ? type.GetElementType()! : type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
            return Nullable.GetUnderlyingType(elementType) ?? elementType;
        }

        private static bool IsSimple(Type type)
            => type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid)
               || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan)
               || type == typeof(DateOnly) || type == typeof(TimeOnly);

        public static string ToKebabCase(string name)
            => KebabRegex().Replace(char.ToLowerInvariant(name[0]) + name[1..], m => $"{m.Value[0]}-{char.ToLowerInvariant(m.Value[1])}").ToLowerInvariant();

        [GeneratedRegex("[a-z0-9][A-Z]")]
        private static partial Regex KebabRegex();
    }

    public class RemoteStreamContentModelBinder : IModelBinder
    {
        public async Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var form = await bindingContext.HttpContext.Request.ReadFormAsync();
            var file = form.Files.GetFile(bindingContext.ModelName) ?? form.Files.FirstOrDefault();
            if (file != null)
            {
                bindingContext.Result = ModelBindingResult.Success(new RemoteStreamContent(file.OpenReadStream(), file.FileName, file.ContentType));
            }
        }
    }

    public class AbpApplicationServiceFilter(
        IUnitOfWorkManager unitOfWorkManager,
        IFeatureChecker featureChecker,
        IServiceProvider serviceProvider,
        ILogger<AbpApplicationServiceFilter> logger) : IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            if (context.ActionDescriptor is not ControllerActionDescriptor descriptor || !typeof(IApplicationService).IsAssignableFrom(descriptor.ControllerTypeInfo))
            {
                await next();
                return;
            }

            ActionExecutedContext? executed = null;
            try
            {
                await CheckFeaturesAsync(descriptor);
                await ValidateAsync(context);
                using var unitOfWork = unitOfWorkManager.Begin(requiresNew: true);
                executed = await next();
                if (executed.Exception != null && !executed.ExceptionHandled)
                {
                    executed.ExceptionHandled = true;
                    ExceptionDispatchInfo.Capture(executed.Exception).Throw();
                }
                await unitOfWork.CompleteAsync();
                if (executed.Result is ObjectResult { Value: IRemoteStreamContent content })
                {
                    executed.Result = new FileStreamResult(content.GetStream(), content.ContentType) { FileDownloadName = content.FileName };
                }
            }
            catch (Exception exception)
            {
                var result = ToErrorResult(exception);
                if (executed != null)
                {
                    executed.Result = result;
                }
                else
                {
                    context.Result = result;
                }
            }
        }

        private async Task CheckFeaturesAsync(ControllerActionDescriptor descriptor)
        {
            var attributes = descriptor.ControllerTypeInfo.GetCustomAttributes<RequiresFeatureAttribute>(true)
                .Concat(descriptor.MethodInfo.GetCustomAttributes<RequiresFeatureAttribute>(true));
            foreach (var feature in attributes.SelectMany(a => a.Features))
            {
                if (!await featureChecker.IsEnabledAsync(feature))
                {
                    throw new Authorization.AbpAuthorizationException($"The feature {feature} is not enabled!");
                }
            }
        }

        private async Task ValidateAsync(ActionExecutingContext context)
        {
            var errors = new List<ValidationErrorInfo>();
            foreach (var argument in context.ActionArguments.Values.Where(a => a != null))
            {
                var validatorType = typeof(IValidator<>).MakeGenericType(argument!.GetType());
                foreach (IValidator validator in serviceProvider.GetServices(validatorType))
                {
                    var result = await validator.ValidateAsync(new ValidationContext<object>(argument));
                    errors.AddRange(result.Errors.Select(e => new ValidationErrorInfo(e.ErrorMessage, [e.PropertyName])));
                }
            }
            errors.AddRange(context.ModelState
                .Where(s => s.Value!.Errors.Count > 0)
                .SelectMany(s => s.Value!.Errors.Select(e => new ValidationErrorInfo(e.ErrorMessage, [s.Key]))));
            if (errors.Count > 0)
            {
                throw new AbpValidationException(errors);
            }
        }

        private ObjectResult ToErrorResult(Exception exception)
        {
            if (exception is AggregateException aggregate && aggregate.Flatten().InnerExceptions is [var inner, ..] inners
                && inner is BusinessException or AbpValidationException or EntityNotFoundException
                && inners.All(e => e.GetType() == inner.GetType()))
            {
                exception = inner;
            }
            // An authorization error is always 403 here, whereas ABP answers 401 when the caller
            // is not authenticated.
            var (status, code) = exception switch
            {
                EntityNotFoundException => (StatusCodes.Status404NotFound, null),
                AbpValidationException => (StatusCodes.Status400BadRequest, null),
                BusinessException business => (StatusCodes.Status403Forbidden, business.Code),
                Authorization.AbpAuthorizationException => (StatusCodes.Status403Forbidden, null),
                _ => (StatusCodes.Status500InternalServerError, (string?)null),
            };
            if (status == StatusCodes.Status500InternalServerError)
            {
                logger.LogError(exception, "Unhandled exception");
            }
            var message = status == StatusCodes.Status500InternalServerError ? "An internal error occurred during your request!" : exception.Message;
            var validationErrors = (exception as AbpValidationException)?.ValidationErrors
                .Select(e => new { message = e.Message, members = e.Members });
            return new ObjectResult(new { error = new { code, message, details = (string?)null, validationErrors } }) { StatusCode = status };
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpAspNetCoreMvcServiceCollectionExtensions
    {
        public static IMvcBuilder AddConventionalControllers(this IServiceCollection services, params Assembly[] assemblies)
        {
            var builder = services.AddControllers(options =>
                {
                    options.Conventions.Add(new AbpServiceConvention());
                    options.Filters.Add<AbpApplicationServiceFilter>();
                    options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
                })
                .ConfigureApplicationPartManager(manager => manager.FeatureProviders.Add(new AbpConventionalControllerFeatureProvider()));
            foreach (var assembly in assemblies)
            {
                builder.AddApplicationPart(assembly);
            }
            return builder.AddControllersAsServices();
        }
    }
}
