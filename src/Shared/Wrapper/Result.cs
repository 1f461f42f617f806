namespace admin_web.Shared.Wrapper
{
    public interface IResult
    {
        List<string> Messages { get; set; }

        bool Succeeded { get; set; }
    }

    public interface IResult<out T> : IResult
    {
        T Data { get; }

        /// <summary>
        /// The server's total count of matching rows, used by the pagers; a page holds at most pageSize of them.
        /// </summary>
        int Count { get; }
    }

    public class Result : IResult
    {
        public List<string> Messages { get; set; } = new();

        public bool Succeeded { get; set; }

        public static Result Fail(string message) => new() { Messages = new() { message } };

        public static Result Success(string message) => new() { Succeeded = true, Messages = new() { message } };
    }

    public class Result<T> : Result, IResult<T>
    {
        public T Data { get; set; }

        public int Count { get; set; }

        public static new Result<T> Fail(string message) => new() { Messages = new() { message } };

        public static Result<T> Success(T data, int count = 0) => new() { Succeeded = true, Data = data, Count = count };
    }

    /// <summary>
    /// The delivery back end's own answer: success, the HTTP status code and the data (on failure, the error text).
    /// </summary>
    public interface IBackendResult
    {
        bool success { get; set; }

        int statusCode { get; set; }
    }

    public interface IBackendResult<T> : IBackendResult
    {
        T data { get; set; }
    }

    public class BackendResult<T> : IBackendResult<T>
    {
        public bool success { get; set; }

        public int statusCode { get; set; }

        public T data { get; set; }
    }
}
