/*
 * Immutable record pairing a source and destination string, compared by value.
 */
namespace Privaria.Office.Windows;

public sealed record FileCopy(string Source, string Destination);
