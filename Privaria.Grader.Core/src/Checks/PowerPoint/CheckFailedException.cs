namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Raised when a check cannot be carried out on what the candidate handed in.
/// </summary>
internal sealed class CheckFailedException : Exception
{
    /// <summary>
    /// Carries a message meant for the candidate's report.
    /// </summary>
    public CheckFailedException(string message) : base(message)
    {
    }
}
