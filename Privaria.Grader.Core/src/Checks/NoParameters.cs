namespace Privaria.Grader.Core.Checks;

/// <summary>
/// The empty, closed parameter set for checks that take no configuration: any key is rejected
/// by the binder's strict options.
/// </summary>
public sealed record NoParameters;
