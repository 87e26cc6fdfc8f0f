/*
 * Three property set names, with no JSON string converter attached.
 */
namespace Privaria.Grader.Core.Opc;

public enum PropertySet
{
	Core,
	App,
	Custom
}
