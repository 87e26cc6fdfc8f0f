using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// The JSON converter reads and writes these camelCase names, so renaming one breaks existing
/// answer-key files.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<SlideRegion>))]
public enum SlideRegion
{
	[JsonStringEnumMemberName("left")]
	Left,
	[JsonStringEnumMemberName("right")]
	Right,
	[JsonStringEnumMemberName("top")]
	Top,
	[JsonStringEnumMemberName("bottom")]
	Bottom,
	[JsonStringEnumMemberName("topLeft")]
	TopLeft,
	[JsonStringEnumMemberName("topRight")]
	TopRight,
	[JsonStringEnumMemberName("bottomLeft")]
	BottomLeft,
	[JsonStringEnumMemberName("bottomRight")]
	BottomRight
}

/// <summary>
/// Serialized by the camelCase names below, so renaming a member's JSON name invalidates stored
/// checks.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ZoomKind>))]
public enum ZoomKind
{
	[JsonStringEnumMemberName("slide")]
	Slide,
	[JsonStringEnumMemberName("section")]
	Section,
	[JsonStringEnumMemberName("summary")]
	Summary
}

/// <summary>
/// Base of every PowerPoint check: builds the deck context and turns a
/// <see cref="CheckFailedException"/> into a failed result carrying its message.
/// </summary>
internal abstract class PptCheck<TParameters> : ICheck<TParameters> where TParameters : class
{
	protected abstract CheckResult Grade(PptContext context, TParameters parameters);

	public CheckResult Evaluate(CheckContext context, TParameters parameters)
	{
		try
		{
			return Grade(new PptContext(context), parameters);
		}
		catch (CheckFailedException failed)
		{
			return CheckResult.Fail(failed.Message);
		}
	}
}

/// <summary>
/// What a PowerPoint check reads: the candidate's deck, the start deck, and the exam's resource files.
/// </summary>
internal sealed class PptContext(CheckContext context)
{
	public CheckContext Context { get; } = context;

	public PresentationView Presentation => PresentationView.Of(Context);

	/// <summary>The start deck; an error when the run has none.</summary>
	public PresentationView Start => PresentationView.StartOf(Context);

	public PptSlide Slide(SlideSelector selector) => selector.Resolve(Presentation);

	/// <summary>Every matching shape; empty when none matches.</summary>
	public IReadOnlyList<PptShape> Shapes(PptSlide slide, ShapeSelector selector) =>
		selector.Select(slide.Shapes, ResourceHash);

	/// <summary>The first matching shape, or a check failure naming what was looked for.</summary>
	public PptShape Shape(PptSlide slide, ShapeSelector selector) =>
		Shapes(slide, selector).FirstOrDefault()
		?? throw new CheckFailedException($"Không tìm thấy {selector.Describe()} trên {slide}.");

	/// <summary>The full path of an exam resource, found by its file name (case-insensitive).</summary>
	public string ResourcePath(string name) =>
		Context.Input.Resources.FirstOrDefault(r => string.Equals(Path.GetFileName(r), Path.GetFileName(name), StringComparison.OrdinalIgnoreCase))
		?? throw new CheckErrorException($"Không có tệp tài nguyên \"{name}\" của đề để so sánh.");

	/// <summary>SHA-256 of an exam resource, lowercase hex like <see cref="PresentationView.Hash"/>.</summary>
	public string ResourceHash(string name) => Hashing.Sha256File(ResourcePath(name));
}

/// <summary>The XML namespaces the PowerPoint checks read.</summary>
internal static class PptNs
{
	public static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
	public static readonly XNamespace P = "http://schemas.openxmlformats.org/presentationml/2006/main";
	public static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
	public static readonly XNamespace P14 = "http://schemas.microsoft.com/office/powerpoint/2010/main";
	public static readonly XNamespace A14 = "http://schemas.microsoft.com/office/drawing/2010/main";
	public static readonly XNamespace Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";
	public static readonly XNamespace C = "http://schemas.openxmlformats.org/drawingml/2006/chart";
	public static readonly XNamespace Dgm = "http://schemas.openxmlformats.org/drawingml/2006/diagram";
	public static readonly XNamespace Am3d = "http://schemas.microsoft.com/office/drawing/2017/model3d";
	public static readonly XNamespace InkMl = "http://www.w3.org/2003/InkML";
}

/// <summary>How lengths, slide numbers and texts are written in messages.</summary>
internal static class PptText
{
	/// <summary>EMU as inches, e.g. <c>1.5"</c>.</summary>
	public static string Inches(double emu) => new Length(emu).ToString();

	/// <summary>Slide numbers, e.g. <c>1, 3, 5</c>.</summary>
	public static string Slides(IEnumerable<int> indexes) =>
		string.Join(", ", indexes.Select(i => i.ToString(CultureInfo.InvariantCulture)));

	/// <summary>Quoted texts, e.g. <c>"A", "B"</c>.</summary>
	public static string List(IEnumerable<string> texts) => string.Join(", ", texts.Select(t => $"\"{t}\""));
}

/// <summary>The preset signatures recorded in the PowerPoint calibration tables.</summary>
internal static class Presets
{
	/// <summary>The fingerprint of a named preset; an unknown name is a fault in the exam.</summary>
	public static JsonObject Signature(string table, string name) =>
		CalibrationTable.Load(ExamApp.PowerPoint, table).Find(name) as JsonObject
		?? throw new CheckParameterException($"'{name}' is not a preset of the {table} table");
}

/// <summary>A rectangle in slide EMU: origin top/left, y-down.</summary>
internal readonly record struct Rect(double X, double Y, double Width, double Height)
{
	public double Right => X + Width;

	public double Bottom => Y + Height;

	public double CenterX => X + Width / 2;

	public double CenterY => Y + Height / 2;

	/// <summary>Whether inner lies within this rectangle grown by the tolerance on every side.</summary>
	public bool Contains(Rect inner, double tolerance) =>
		inner.X >= X - tolerance && inner.Y >= Y - tolerance
		&& inner.Right <= Right + tolerance && inner.Bottom <= Bottom + tolerance;

	/// <summary>Whether the two share some area; touching edges do not overlap.</summary>
	public bool Overlaps(Rect other) =>
		X < other.Right && other.X < Right && Y < other.Bottom && other.Y < Bottom;

	/// <summary>In inches, for messages: <c>(1", 2") 3" × 4"</c>.</summary>
	public override string ToString() =>
		$"({PptText.Inches(X)}, {PptText.Inches(Y)}) {PptText.Inches(Width)} × {PptText.Inches(Height)}";
}

/// <summary>A section of the deck: its name, its <c>{GUID}</c> id, and its slide ids in order.</summary>
internal sealed record PptSection(string Name, string Id, IReadOnlyList<uint> SlideIds);
