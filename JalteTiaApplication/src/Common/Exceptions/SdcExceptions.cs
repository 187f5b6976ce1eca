namespace JalteTia.Application.Common.Exceptions;

/// <summary>
/// The SDC answered but refused the request (HTTP 400); Errors lists each rejected property with
/// its error codes.
/// </summary>
public class SdcValidationException : Exception
{
    public IReadOnlyList<SdcValidationError> Errors { get; }

    public SdcValidationException(string message, IReadOnlyList<SdcValidationError>? errors = null)
        : base(message)
    {
        Errors = errors ?? Array.Empty<SdcValidationError>();
    }
}

/// <summary>
/// One rejected property of an SDC request and its error codes.
/// </summary>
public record SdcValidationError(string Property, IReadOnlyList<string> ErrorCodes);

/// <summary>
/// The SDC answered with an error other than a validation failure (for example, not ready or
/// PIN required).
/// </summary>
public class SdcUnavailableException : Exception
{
    public SdcUnavailableException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// The SDC could not be reached at all (connection refused, timeout).
/// </summary>
public class SdcUnreachableException : Exception
{
    public SdcUnreachableException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
