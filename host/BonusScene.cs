// The bonus stage, scene 20: world 1's scene with GridWorldBonusLevel on the camera (the level-up reward).
public static class BonusScene
{
	public static void Register() => UnityEngine.Engine.RegisterScene(20, () => WorldScenes.World(1, typeof(GridWorldBonusLevel)));
}
