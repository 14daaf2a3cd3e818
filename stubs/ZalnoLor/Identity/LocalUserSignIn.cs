// Stand-in for the host's sign-in service: signs every request in as one local user who holds the
// FileManager.FileItems permission. The host's policies still check that permission.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ValdeRa.ZalnoLor.Identity;

public class LocalUserSignIn(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string Scheme = "LocalUser";
    public const string PermissionClaim = "Permission";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var identity = new ClaimsIdentity(
            [new Claim(ClaimTypes.Name, "local-user"), new Claim(PermissionClaim, "FileManager.FileItems")], Scheme);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme)));
    }
}

public static class LocalUserSignInExtensions
{
    public static IServiceCollection AddLocalUserSignIn(this IServiceCollection services)
    {
        services.AddAuthentication(LocalUserSignIn.Scheme).AddScheme<AuthenticationSchemeOptions, LocalUserSignIn>(LocalUserSignIn.Scheme, null);
        return services;
    }
}
