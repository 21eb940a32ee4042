using Xunit;
using System.Linq;
public class AchScratch
{
	[Fact]
	public void Explore()
	{
		var run = new GameRun();
		var p = g_SaveData.m_curPlayer;
		p.GetLevel(0).Unlock(); p.GetLevel(1).Unlock();
		run.ToMenu();
		run.Do("tap ButtonPlay", "wait 200", "tap ButtonLevel01", "wait 300", "hold dig 60");
		var enemy = UnityEngine.Engine.LiveComponents<ControlEnemy>().First();
		int f = 0;
		float prev = enemy.transform.position.x;
		for (; f < 600; f++) { run.Do("wait 1"); float x = enemy.transform.position.x; if (x < -1.6f + System.Single.Parse(System.IO.File.ReadAllText("/tmp/achjobs/off.txt")) && x < prev) break; prev = x; }
		System.Console.WriteLine("waited " + f + " enemy " + enemy.transform.position);
		for (int i = 0; i < 10; i++) {
			run.Do("hold dig 3");
			foreach (var c in UnityEngine.Engine.LiveComponents<ControlPlayer>()) System.Console.Write("player " + c.transform.position + " lives " + GridWorld.m_lifeCur + " ");
			System.Console.WriteLine("enemy " + (enemy == null ? "dead" : enemy.transform.position.ToString()) + " kills " + p.GetKilledEnemies());
		}
	}
}
