/*
 * Contract for signing in, signing out and reading the current user from the stored token.
 */
using System.Security.Claims;
using admin_web.Shared.Wrapper;

namespace admin_web.Client.Infrastructure.Managers.Identity.Authentication
{
    public interface IAuthenticationManager
    {
        Task<IResult> Login(string email, string password);

        Task Logout();

        Task<ClaimsPrincipal> CurrentUser();
    }
}
