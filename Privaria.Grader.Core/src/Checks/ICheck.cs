using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks;

/// <summary>
/// The single-responsibility check contract: exactly one check per catalogue entry.
/// Generic over its parameter type so registries are strongly typed.
/// </summary>
public interface ICheck<in TParameters> where TParameters : class
{
	/// <summary>Evaluate one profile instance against the solution state.</summary>
	CheckResult Evaluate(CheckContext context, TParameters parameters);
}

/// <summary>Declares a check that needs the live Office application (COM) to evaluate.</summary>
public interface ILiveDependentParameters
{
	/// <summary>True when the concrete parameters make this check live-dependent.</summary>
	bool RequiresLive { get; }
}

/// <summary>
/// Optional refinement for parameter records: a profile that parses into the right
/// record type can still be semantically invalid (a negative tolerance, an
/// out-of-range index).
/// </summary>
public interface IValidatableParameters
{
	/// <summary>One message per problem found; empty when the record is valid.</summary>
	IEnumerable<string> Validate();
}
