namespace admin_web.Client.Infrastructure.Managers.Preferences
{
    /// <summary>
    /// Injected by the pages; none of them calls a member yet.
    /// </summary>
    public class ClientPreferenceManager
    {
    }
}
