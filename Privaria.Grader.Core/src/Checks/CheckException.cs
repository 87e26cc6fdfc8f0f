namespace Privaria.Grader.Core.Checks;

/// <summary>
/// Exception thrown by a check when the check parameters are invalid.
/// </summary>
public sealed class CheckParameterException : Exception
{
    /// <summary>
    /// Passing no inner exception leaves InnerException null.
    /// </summary>
    public CheckParameterException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>
/// Exception thrown by a check when it fails for some reason not dependent on the check validity.
/// </summary>
public sealed class CheckErrorException : Exception
{
    /// <summary>
    /// Only the type tells this apart from CheckParameterException.
    /// </summary>
    public CheckErrorException(string message, Exception? inner = null) : base(message, inner) { }
}
