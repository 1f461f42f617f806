namespace admin_web.Client.Infrastructure.Managers.Interceptors
{
    /// <summary>
    /// Injected by the pages; none of them calls a member yet.
    /// </summary>
    public interface IHttpInterceptorManager
    {
    }

    public class HttpInterceptorManager : IHttpInterceptorManager
    {
    }
}
