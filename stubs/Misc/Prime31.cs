// Stands in for the Prime31 plug-ins: the game only has `using Prime31;`.
namespace Prime31
{
	internal class Placeholder { }
}
