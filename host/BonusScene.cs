// The bonus stage, scene 20: world 1's scene with GridWorldBonusLevel on the camera (the level-up reward).
public static class BonusScene
{
	public static void Register() => UnityEngine.Engine.RegisterScene(g_Globals.m_sceneBonus, () => WorldScenes.World(1, typeof(GridWorldBonusLevel)));
}
