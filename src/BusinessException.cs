public class BusinessException : Exception
{
    public int StatusCode { get; }

    /// <summary>
    /// StatusCode defaults to 400 when the caller does not pass one.
    /// </summary>
    public BusinessException(string message, int statusCode = 400) : base(message)
    {
        StatusCode = statusCode;
    }
}
