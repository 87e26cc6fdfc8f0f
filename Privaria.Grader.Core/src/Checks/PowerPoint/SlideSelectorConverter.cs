/*
 * Reads a slide selector from JSON either as a bare non-zero number, taken as its index, or as an
 * object read into a private record and copied over, rejecting an object that sets no field;
 * writing always produces the object form.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.PowerPoint;

internal sealed class SlideSelectorConverter : JsonConverter<SlideSelector>
{
    private sealed record SlideSelectorFields(int? Index = null, string? TextContains = null, string? Title = null, string? Layout = null);

    public override SlideSelector Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType is JsonTokenType.Number)
        {
            // TryGetInt32 fails on fractions and out-of-range numbers, and zero is refused, so
            // both raise the same JsonException.
            int index = reader.TryGetInt32(out int value) && value != 0
                ? value
                : throw new JsonException("a slide number must be a non-zero integer (1 = first slide, -1 = last slide)");
            return new SlideSelector { Index = index };
        }

        // Deserializing the private record instead of SlideSelector keeps this converter from
        // being called again on the same object.
        var fields = JsonSerializer.Deserialize<SlideSelectorFields>(ref reader, options)
            ?? throw new JsonException("a slide selector cannot be null");

        var selector = new SlideSelector { Index = fields.Index, TextContains = fields.TextContains, Title = fields.Title, Layout = fields.Layout };
        return selector.IsEmpty
            ? throw new JsonException("a slide selector needs index, textContains, title or layout")
            : selector;
    }

    /// <summary>
    /// An index-only selector read from a bare number comes back out as an object, not a number.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, SlideSelector value, JsonSerializerOptions options)
    => JsonSerializer.Serialize(writer, new SlideSelectorFields(Index: value.Index, TextContains: value.TextContains, Title: value.Title, Layout: value.Layout), options);
}
