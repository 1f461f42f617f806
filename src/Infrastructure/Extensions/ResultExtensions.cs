using System.Net.Http.Json;
using System.Text.Json;
using admin_web.Shared.Wrapper;

namespace admin_web.Client.Infrastructure.Extensions
{
    internal static class ResultExtensions
    {
        private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

        /// <summary>
        /// Reads a wrapped result; an answer that is not one (a failed request) becomes a failed result with the status.
        /// </summary>
        internal static async Task<IResult<T>> ToResult<T>(this HttpResponseMessage response)
        {
            if (response.Content.Headers.ContentType?.MediaType == "application/json")
            {
                var result = await response.Content.ReadFromJsonAsync<Result<T>>(Options);
                if (result != null) return result;
            }
            return Result<T>.Fail($"{(int)response.StatusCode} {response.ReasonPhrase}");
        }

        internal static async Task<IResult> ToResult(this HttpResponseMessage response) => await response.ToResult<object>();

        /// <summary>
        /// Reads the back end's answer; on failure the result carries the error text as its string data.
        /// </summary>
        internal static async Task<IBackendResult<T>> ToBackendResult<T>(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<BackendResult<T>>(Options);
            }
            return new BackendResult<T> { statusCode = (int)response.StatusCode };
        }

        internal static async Task<IBackendResult> ToBackendResult(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<BackendResult<object>>(Options);
            }
            return new BackendResult<string> { statusCode = (int)response.StatusCode, data = await response.Content.ReadAsStringAsync() };
        }
    }
}
