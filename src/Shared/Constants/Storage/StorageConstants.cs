/*
 * Holds the local-storage key strings for the auth token and the dashboard item.
 */
namespace admin_web.Client.Shared.Constants.Storage
{
    public static class StorageConstants
    {
        public static class Local
        {
            public const string AuthToken = "authToken";

            public const string DashboardItem = "dortevexDashboard";
        }
    }
}
