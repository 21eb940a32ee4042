// Stands in for PlayMaker (HutongGames.PlayMaker): the game only has `using HutongGames.PlayMaker;`.
namespace HutongGames.PlayMaker
{
	internal class Placeholder { }
}
