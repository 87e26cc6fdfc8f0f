using System.Text.Json;
using System.Text.Json.Nodes;

namespace Privaria.Grader.Core.Calibration;

/// <summary>
/// One calibrated setting: its table-unique key and its stored fingerprint.
/// Read as a <see cref="JsonNode"/>: the shape is up to the caller (a scalar
/// or an object), so the table deserialises it a second time with the type
/// the caller names.
/// </summary>
public sealed record CalibrationEntry(string Key, JsonNode? Fingerprint);
