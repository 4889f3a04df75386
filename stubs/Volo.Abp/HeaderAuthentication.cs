// Stand-in for the sign-in service (not rebuilt here): signs the request in as the user named by the
// X-User-Id (a Guid) and X-User-Name headers; without them the caller is anonymous.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Volo.Abp.AspNetCore.Authentication
{
    public class HeaderAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
    {
        public const string SchemeName = "Header";

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (!Guid.TryParse(Request.Headers["X-User-Id"], out var userId))
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }
            var identity = new ClaimsIdentity(
                [new Claim(ClaimTypes.NameIdentifier, userId.ToString()), new Claim(ClaimTypes.Name, Request.Headers["X-User-Name"].ToString())],
                SchemeName);
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class HeaderAuthenticationServiceCollectionExtensions
    {
        public static IServiceCollection AddHeaderAuthentication(this IServiceCollection services)
        {
            services.AddAuthentication(Volo.Abp.AspNetCore.Authentication.HeaderAuthenticationHandler.SchemeName)
                .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, Volo.Abp.AspNetCore.Authentication.HeaderAuthenticationHandler>(
                    Volo.Abp.AspNetCore.Authentication.HeaderAuthenticationHandler.SchemeName, _ => { });
            return services;
        }
    }
}
