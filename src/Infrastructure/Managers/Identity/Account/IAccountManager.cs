namespace admin_web.Client.Infrastructure.Managers.Identity.Account
{
    /// <summary>
    /// Injected by the pages; none of them calls a member yet.
    /// </summary>
    public interface IAccountManager
    {
    }

    public class AccountManager : IAccountManager
    {
    }
}
