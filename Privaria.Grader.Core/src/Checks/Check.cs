using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Live;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks;

/// <summary>
/// Marks a class as a rubric check and names it on the structured contract.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class CheckAttribute(ExamApp app, string type) : Attribute
{
    public ExamApp App { get; } = app;
    public string Type { get; } = type;

    /// <summary>
    /// Whether running the check always needs a live snapshot, whatever its parameters say.
    /// </summary>
    public bool RequiresLive { get; init; }
}

/// <summary>
/// Binder for <c>check.parameters</c>.
///
/// One binder for every check, so unknown keys are rejected the same way everywhere.
/// Each call binds a fresh object, so checks never share parameter instances.
/// </summary>
public static class CheckParameterBinder
{
    /// <summary>
    /// Web defaults with unknown keys, nullability violations and missing required constructor
    /// parameters rejected, strict number handling, and enums read as camelCase strings only.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web)
    {
        UnmappedMemberHandling = System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow,
        RespectNullableAnnotations = true,
        RespectRequiredConstructorParameters = true,
        NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.Strict,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter(JsonNamingPolicy.CamelCase, false) },
    };

    public static T Bind<T>(JsonObject parameters) where T : class
    {
        T bound;
        try
        {
            // The null-forgiving operator only silences the compiler; a JSON null literal still
            // yields null and is caught below.
            bound = parameters.Deserialize<T>(Options)!;
        }
        catch (JsonException exception)
        {
            // Every binding failure surfaces as one exception type, so callers never see raw
            // JsonException from a bad rubric.
            throw new CheckParameterException(exception.Message, exception);
        }

        // Missing parameters deserialize to null rather than throwing.
        if (bound is null)
        {
            throw new CheckParameterException("parameters are missing", null);
        }

        // Validation runs only after a successful bind, so Validate can rely on non-null required
        // members.
        if (bound is IValidatableParameters validatable)
        {
            var problems = validatable.Validate().ToList();
            if (problems.Count > 0)
            {
                // All problems are reported together, joined by "; ", rather than stopping at the
                // first.
                throw new CheckParameterException(string.Join("; ", problems), null);
            }
        }

        return bound;
    }
}

/// <summary>
/// A registered check: its name on the contract and a way to run it from the JSON check.
/// The run erases the parameter type so the batch executor can drive checks without generics.
/// </summary>
public sealed class CheckDescriptor
{
    /// <summary>
    /// Shared by every descriptor created from the same class, so one check instance serves all its
    /// declared names.
    /// </summary>
    private readonly Func<CheckContext, JsonObject, CheckResult> run;

    internal CheckDescriptor(
        ExamApp app,
        string type,
        bool requiresLive,
        Type implementation,
        Type parametersType,
        Func<CheckContext, JsonObject, CheckResult> run)
    {
        App = app;
        Type = type;
        RequiresLive = requiresLive;
        Implementation = implementation;
        ParametersType = parametersType;
        this.run = run;
    }

    public ExamApp App { get; }
    public string Type { get; }

    /// <summary>Declared in the check's <c>[Check]</c> attribute — see <see cref="CheckAttribute.RequiresLive"/>.</summary>
    public bool RequiresLive { get; }

    /// <summary>The <c>ICheck&lt;TParameters&gt;</c> class. Exposed for diagnostics and registry tests.</summary>
    public Type Implementation { get; }

    public Type ParametersType { get; }

    /// <summary>
    /// Whether running this check needs the live Office snapshot: either the check declares it,
    /// or its bound parameters ask for it. Parameters that cannot be bound throw
    /// <c>CheckParameterException</c>.
    /// </summary>
    public bool NeedsLive(JsonObject parameters) =>
        RequiresLive
        || (typeof(ILiveDependentParameters).IsAssignableFrom(ParametersType)
            && ((ILiveDependentParameters)BindParameters(parameters)).RequiresLive);

    public CheckResult Run(CheckContext context, JsonObject parameters) => run(context, parameters);

    public override string ToString() => $"{App.ToString().ToLowerInvariant()}:{Type}";

    /// <summary>
    /// Reflection closes Bind over the parameters type known only at run time; DoNotWrapExceptions
    /// lets a failure inside Bind arrive as the CheckParameterException it threw.
    /// </summary>
    private object BindParameters(JsonObject parameters)
    {
        // CheckParameterBinder.Bind<T>(JsonObject) → T.
        return typeof(CheckParameterBinder)
            .GetMethod(nameof(CheckParameterBinder.Bind))!
            .MakeGenericMethod(ParametersType)
            .Invoke(null, BindingFlags.DoNotWrapExceptions, null, [parameters], null)
            ?? throw new CheckParameterException("parameters are missing", null);
    }
}

/// <summary>
/// The set of checks a grader can run, keyed by the same <c>(app, type)</c> the contract uses
/// to write the check list.
/// </summary>
public sealed class CheckRegistry
{
    /// <summary>
    /// Built on first use and only once; a duplicate or malformed check throws then, not at process
    /// start.
    /// </summary>
    private static readonly Lazy<CheckRegistry> DefaultRegistry = new(() => FromAssemblies(typeof(CheckRegistry).Assembly));

    private readonly Dictionary<(ExamApp App, string Type), CheckDescriptor> checks;

    private CheckRegistry(Dictionary<(ExamApp, string), CheckDescriptor> checks) => this.checks = checks;

    public static CheckRegistry Default => DefaultRegistry.Value;

    public IEnumerable<CheckDescriptor> All => checks.Values;

    /// <summary>
    /// Builds a registry from every <see cref="CheckAttribute"/> in the given assemblies.
    /// A duplicate is a startup failure rather than a silent overwrite.
    /// </summary>
    public static CheckRegistry FromAssemblies(params Assembly[] assemblies)
    {
        var map = new Dictionary<(ExamApp, string), CheckDescriptor>();
        // GetTypes throws ReflectionTypeLoadException if any type in an assembly cannot load,
        // failing the whole registry.
        foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
        {
            var declarations = type.GetCustomAttributes<CheckAttribute>(inherit: false).ToList();
            if (declarations.Count == 0)
            {
                continue;
            }

            // One runner per class, reused for each attribute, so a class registered under several
            // names is instantiated once.
            var (parametersType, run) = CreateRunner(type);
            foreach (var declaration in declarations)
            {
                var descriptor = new CheckDescriptor(declaration.App, declaration.Type, declaration.RequiresLive, type, parametersType, run);
                // Keyed by app and type together, so the same type name may exist for different
                // apps.
                if (!map.TryAdd((declaration.App, declaration.Type), descriptor))
                {
                    throw new InvalidOperationException(
                        $"Check {descriptor} is declared by both {map[(declaration.App, declaration.Type)].Implementation} and {type}.");
                }
            }
        }

        return new CheckRegistry(map);
    }

    public bool TryGet(ExamApp app, string type, out CheckDescriptor descriptor) => checks.TryGetValue((app, type), out descriptor!);

    public IEnumerable<CheckDescriptor> For(ExamApp app) => checks.Values.Where(c => c.App == app);

    private static (Type Parameters, Func<CheckContext, JsonObject, CheckResult> Run) CreateRunner(Type implementation)
    {
        // SingleOrDefault throws if the class implements ICheck for two parameter types, rather
        // than returning null.
        var contract = implementation.GetInterfaces().SingleOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICheck<>));
        if (contract is null)
        {
            throw new InvalidOperationException(
                $"{implementation} is marked [Check] but does not implement ICheck<TParameters> exactly once.");
        }

        // Checked before Activator.CreateInstance, which would otherwise fail with a less specific
        // error.
        if (implementation.IsAbstract || implementation.GetConstructor(Type.EmptyTypes) is null)
        {
            throw new InvalidOperationException(
                $"{implementation} must be a concrete class with a public parameterless constructor.");
        }

        var parameters = contract.GetGenericArguments()[0];
        // The instance is created at registration and kept for every run, so a check must hold no
        // per-run state.
        var instance = Activator.CreateInstance(implementation)!;
        var runner = typeof(CheckRegistry)
            .GetMethod(nameof(Runner), BindingFlags.NonPublic | BindingFlags.Static)!
            .MakeGenericMethod(parameters);
        // Invoke returns the closed lambda; binding happens on each call, so each run gets fresh
        // parameters.
        var run = (Func<CheckContext, JsonObject, CheckResult>)runner.Invoke(null, [instance])!;
        return (parameters, run);
    }

    // Closes ICheck<TParameters> without naming TParameters, since the parameters type is
    // discovered from the implementation rather than fixed at compile time.
    private static Func<CheckContext, JsonObject, CheckResult> Runner<TParameters>(ICheck<TParameters> check)
        where TParameters : class =>
        (context, json) => check.Evaluate(context, CheckParameterBinder.Bind<TParameters>(json));
}
