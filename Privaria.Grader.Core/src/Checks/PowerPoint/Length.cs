using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// An absolute length, expressed in EMU (914400 EMU per inch). The JSON form is a string such as
/// 2cm, 1.5in or 12pt.
/// </summary>
/// <param name="Emu">The length, in EMU.</param>
[JsonConverter(typeof(LengthConverter))]
public readonly record struct Length(double Emu)
{
    /// <summary>
    /// Parses a length string such as <c>1.5in</c>, <c>2cm</c> or <c>12pt</c>.
    /// </summary>
    /// <param name="text">The text to parse.</param>
    /// <returns>The parsed length, in EMU.</returns>
    public static Length Parse(string text) =>
        Units.TryParseLength(text, out double emu) ?
            new Length(emu) :
            throw new FormatException($"'{text}' is not a length such as 1.5in, 2cm or 12pt");

    /// <inheritdoc />
    public override string ToString() =>
        $"{Units.EmuToInches(Emu).ToString("0.###", CultureInfo.InvariantCulture)}\"";
}

/// <summary>
/// Reads a length string through <see cref="Length.Parse"/>; a bad one is a <see cref="JsonException"/>,
/// so the binder reports it as a parameter error.
/// </summary>
internal sealed class LengthConverter : JsonConverter<Length>
{
    public override Length Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        try
        {
            return Length.Parse(reader.GetString()!);
        }
        catch (FormatException exception)
        {
            throw new JsonException(exception.Message, exception);
        }
    }

    /// <summary>Written in inches, in a form <see cref="Length.Parse"/> reads back.</summary>
    public override void Write(Utf8JsonWriter writer, Length value, JsonSerializerOptions options) =>
        writer.WriteStringValue(Units.EmuToInches(value.Emu).ToString("0.######", CultureInfo.InvariantCulture) + "in");
}
