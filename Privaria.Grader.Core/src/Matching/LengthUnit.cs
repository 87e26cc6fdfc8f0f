/*
 * Length units; unlike the check enums, this one has no JSON converter.
 */
namespace Privaria.Grader.Core.Matching;

public enum LengthUnit
{
	Emu,
	Twip,
	Point,
	Inch,
	Centimeter,
	Millimeter
}
