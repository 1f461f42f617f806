namespace admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies
{
    /// <summary>
    /// Injected by the pages; none of them calls a member yet.
    /// </summary>
    public interface IDortevexPolicyManager
    {
    }

    public class DortevexPolicyManager : IDortevexPolicyManager
    {
    }
}
