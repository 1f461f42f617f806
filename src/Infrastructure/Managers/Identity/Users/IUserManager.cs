namespace admin_web.Client.Infrastructure.Managers.Identity.Users
{
    /// <summary>
    /// Injected by the pages; none of them calls a member yet.
    /// </summary>
    public interface IUserManager
    {
    }

    public class UserManager : IUserManager
    {
    }
}
