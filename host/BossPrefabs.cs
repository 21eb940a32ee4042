// The boss of each world's level 8, as its prefab would hold it: the boss's ControlBoss* with the parts, weak points,
// hit relays, clips and projectiles its code looks up (prefab "Game/BossW<n>").
using System.Linq;
using UnityEngine;

public static class BossPrefabs
{
	const string Shot = "Sphere:0.15 Body -AnimDeath", Visual = "Visual:Animation+MeshRenderer";

	// A trigger child (a box, else the collider given) that reports the player's contacts to the boss as OnTriggerEnter_<suffix>.
	static string Relay(string name, string suffix, string collider = "BoxCollider") =>
		name + ":" + collider + "+isTrigger=true+TriggerParent+m_methodSuffix=" + suffix + "+m_parentingCount=9+m_triggerOnExit=false";

	static string Parts(string name, int n, string spec) => string.Join(", ", Enumerable.Range(0, n).Select(i => name + i + spec.Replace("#", ((ControlBossW6.HitPointType)i).ToString())));

	// Per world: the boss components, its children, the clips of its "Visual".
	static readonly (string comps, string tree, string clips)[] s_bosses =
	{
		("ControlBossW1", "SleepFX:MeshRenderer, VulnerableFX0:ParticleSystem",
			"Idle:2 WakeUp:1 Hit:0.5 Lift:1 Fall:1 Ceiling:1 AttackStart:0.5 Attack:1 Land:0.5 Die:2"),
		("ControlBossW2", "Antlers0, Antlers1, Collider, RotPivot, WeakPoint:ControlBossW2WeakPoint+SphereCollider+isTrigger=true",
			"Idle Vulnerable_start:0.5 Vulnerable:2 Vulnerable_end:0.5 Walk_start:0.3 Walk Walk_end:0.3 Jump:1 Attack:1 Hit:0.5 Die:2"),
		("ControlBossW3", "Head{Face:Animation+clips=Idle;Laugh;Angry;Attack;Hit:0.5;Die:2}, LookAtPlayer0:AnimLookAtPlayer, LookAtPlayer1:AnimLookAtPlayer, " +
			string.Join(", ", "DLR".Select((side, i) => "Tentacles" + i + "{Tentacle{Arm:MeshRenderer, " + Relay("Tip", "Tentacle" + side) + ", " +
				Relay("Hit", "PlayerHit_Tentacle" + side) + ", " +
				"WeakPoint:ControlBossW3WeakPoint+SphereCollider+TriggerParent+m_methodSuffix=WeakPointPlayer_" + side + "+m_parentingCount=9+m_collisionOnEnter=true}, " +
				"Debris, DebrisFXPosition, DebrisFX:ParticleSystem, DebrisSignalFX:ParticleSystem}")),
			"Idle Hit:0.5"),
		("ControlBossW4", "Visual{W04_Boss_Head{Anim:Animation+clips=Walk;Hit:0.5}}", "Hit:0.5"),
		("ControlBossW5", "TelescopeBase{" + Relay("HitZone", "PlayerHit") + "}, TurretBase{" + Parts("TurretVisuals", 4, "") + "}, HeadBase, EyeControl:AnimLookAtPlayer",
			"Intro:2 Popup:0.5 Idle:2 Hit:0.5 PopAway:0.5 Die:2"),
		("ControlBossW6", "Head{HeadHit:ControlBossW6WeakPoint+m_type=HeadHit+BoxCollider+isTrigger=true}, EyeColors:MeshRenderer, ParticlePosition, Sand, " +
			"SandVisual:MeshRenderer, BodyVisual:MeshRenderer+AnimDeath+enabled=false, " + Parts("Signals", 4, "") + ", " +
			Parts("AttackDoors", 4, ":ControlBossW6Attack+m_type=#+BoxCollider+isTrigger=true{Visual}") + ", " +
			Parts("Buttons", 4, ":ControlBossW6WeakPoint+m_type=#+BoxCollider+isTrigger=true{Visual:Animation+clips=Activate:0.5}") + ", " +
			Parts("AttackDoorsParticles", 4, ":ParticleSystem"),
			"Sleep:2 Intro:3 RerollTimer:1 Idle SmackRed:0.5 SmackGreen:0.5 SmackBlue:0.5 SmackYellow:0.5 Attack:4 DropDown:1 Hit:0.5 Raise:0.5 Vulnerable:2 Die:2"),
		("ControlBossW7", "CharVisual:MeshRenderer+AudioSource, CharRenderer:MeshRenderer+AnimDeath+enabled=false, " +
			Parts("Pipes", 7, ":Animation+clips=Shoot:0.5{Fx:ParticleSystem}") + ", WeakPoint:ControlBossW7WeakPoint+BoxCollider+isTrigger=true",
			"Play Up:0.5 OpenGuard:0.5 Intro:3 Sit:1 Eureka:1 Hit:0.5 Die:2"),
		("ControlBossW8Main " + string.Join(" ", Enumerable.Range(1, 3).Select(i => "ControlBossW8Part" + i + " m_stateMaxEnergy=2")), "EyePivot, ParticleHit:ParticleSystem",
			"Phase01_Intro:3 Phase01_Idle Phase01_AttackRight Phase01_AttackLeft Phase01_AttackCenter_Start:0.5 Phase01_AttackCenter Phase01_OpenGuard:0.5 " +
			"Phase01_GuardOpenCycle:2 Phase01_CloseGuard:0.5 Phase01_Hit:0.5 Phase01_GoAway:2 Phase02_Intro:3 Phase02_OpenGuard:0.5 Phase02_GuardOpenCycle:2 " +
			"Phase02_Attack Phase02_CloseGuard:0.5 Phase02_Hit:0.5 Phase02_GoAway:2 Phase03_Intro:7 Phase03_Attack Phase03_OpenGuard:0.5 Phase03_CloseGuard:0.5 " +
			"Phase03_Hit:0.5 Phase03_End:2"),
	};

	// Called by GamePrefabs.Register: the bosses and the projectiles and pieces they spawn.
	public static void Add()
	{
		// The project's collision matrix: layer 2 (world 3's tentacle tips) meets only the player's layer 10.
		for (int l = 0; l < 32; l++) Physics.IgnoreLayerCollision(2, l, l != 10);
		for (int w = 1; w <= 8; w++)
		{
			var b = s_bosses[w - 1];
			string name = "Boss_Name_" + w;
			GamePrefabs.Add("BossW" + w, "Box:2 Trigger Kinematic " + b.comps + " -AnimDeath", Visual + ", " + b.tree, b.clips, go =>
			{
				go.GetComponent<ControlBoss>().m_bossName = name;
				if (go.name == "BossW3") W3(go);
				if (go.name == "BossW4") W4(go);
				if (go.name == "BossW5") W5(go);
				if (go.name == "BossW6") W6(go);
				if (go.name == "BossW7") W7(go);
				if (go.name == "BossW8") W8(go);
			});
		}
		GamePrefabs.Add("ControlBossW2.ProjectilePrefab", "L13 " + Shot + " ControlBossW2Antler", Visual);
		// World 4's body segments: a ball of the head's reach (the 0.45 of its OverlapSphere), so a segment hurts in its own
		// cell and not the next, however it is turned (a turned box's bounds grow).
		GamePrefabs.Add("TrailPrefab", "", "W04_Boss_Body{Anim:Animation+clips=Walk;Hit:0.5}, -W04_Boss_Tail{Anim:Animation+clips=Walk;Hit:0.5}, " +
			Relay("HitZone", "PlayerHit", "SphereCollider+radius=0.45"));
		GamePrefabs.Add("ControlBossW5.ShotPrefab", Shot + " ControlBossW5Shot", Visual);
		GamePrefabs.Add("FireballPrefab", Shot + " ControlBossW7Fireball", Visual);
		GamePrefabs.Add("EyePrefab", "L23 Sphere:0.4 Trigger ControlBossW8WeakPoint AudioSource", Visual + ", Particles:ParticleSystem+MeshRenderer, VulnerableFX0:ParticleSystem");
		// World 8's shots are on the boss's layer, which passes through itself (the collision matrix): Part2 fires a volley
		// from the eye's centre in the step its Signal opens the eye, and the eye passes whatever enters it on as a hit.
		GamePrefabs.Add("ControlBossW8Part2.ShotPrefab", "L23 " + Shot + " ControlBossW8Part2Shot", Visual);
		Physics.IgnoreLayerCollision(23, 23);
	}

	// World 3: the boss at the arena's centre, 4 rows above the floor's row (WorldScenes.s_arenas: 24, the level's floor
	// 28). Its tentacles (left, middle, right third of the floor) rest 4 rows under the floor's row, where the prefab holds
	// them (no tip meets the hero as the boss appears, before its Start), and strike up, their pivot into that row, where
	// the player walks over their tip: a sensor in the row above the floor, for the player alone (layer 2, which the
	// project's collision matrix lets meet only the player's layer 10). A struck tentacle stays up, its weak point out of
	// the floor: the player standing beside it is not above its pivot by his height (SmashAttackPlayer), a jump is.
	static void W3(GameObject go)
	{
		ControlBossW3 boss = go.GetComponent<ControlBossW3>();
		for (int i = 0; i < boss.m_tentacles.Length; i++)
		{
			Tentacle t = boss.m_tentacles[i];
			t.m_tentacle.name = "Tentacle" + "DLR"[i]; // the boss finds its tentacles by these names
			float[] slide = { -1f, 1f, -3f, -1f, 1f, 3f }; // D (middle), L, R
			t.m_slideMinX = slide[2 * i];
			t.m_slideMaxX = slide[2 * i + 1];
			t.m_initSlide = 0.5f;
			t.m_attackMinY = -8f;
			t.m_attackMaxX = -4f;
			t.m_debrisDist = 8.5f; // the debris where the tentacle breaks the floor's surface
			t.m_tentacle.localPosition = new Vector3(Mathf.Lerp(t.m_slideMinX, t.m_slideMaxX, t.m_initSlide), t.m_attackMinY, 0f); // at rest
			Transform tip = t.m_tentacle.Find("Tip");
			Box(tip, new Vector3(0f, 5f, 0f), new Vector3(0.6f, 1f, 1f));
			tip.gameObject.layer = 2;
			Box(t.m_tentacle.Find("Hit"), new Vector3(0f, 1f, 0f), new Vector3(0.8f, 2f, 1f));
			t.m_tentacle.Find("WeakPoint").localPosition = new Vector3(0f, 1.2f, 0f);
		}
	}

	// World 4: the head's box (no relay of its own) is what the player's weapons hit and what hurts by touch
	// (OnTriggerEnter); the head's own check (ControlBossW4.FixedUpdate) tells a jump onto it (the player over 0.5 higher,
	// within its 0.45 sphere) from a blow. Half the box (0.2) stays inside that sphere by more than the player's fastest
	// fall in a step (m_maxFallSpeed 12 x 0.02 s), so one coming down on the head meets the check before the box.
	static void W4(GameObject go) => go.GetComponent<BoxCollider>().size = Vector3.one * 0.4f;

	// World 5, in the middle of the arena's floor, on the hero's row: the head rises 2 rows out of it to the hero's height
	// (m_headMinY to m_headMaxY), the turret from 1 row under it to its stops over the arena (m_telescopeMinY, MaxY). The
	// telescope, the turret's sibling, is a 1-unit tube hanging from the turret's height that the code stretches by the
	// raise, so it always reaches down to 2 rows under the boss: touching it hurts (its HitZone). The body (the boss's own
	// trigger) is the tomb under the floor, where the head hides.
	static void W5(GameObject go)
	{
		BoxCollider tomb = go.GetComponent<BoxCollider>();
		tomb.center = new Vector3(0f, -1.5f, 0f);
		tomb.size = Vector3.one;
		Box(go.transform.Find("TelescopeBase/HitZone"), new Vector3(0f, -0.5f, 0f), Vector3.one);
	}

	// World 6, 5 rows above the arena's floor: the four colour buttons on the floor (x -3, -1, 1, 3), over each a door that
	// drops onto that quarter of the floor, and the head that comes down 3 rows when it shows. Its Attack clip lasts the
	// Attack state's 4 s: DoSwitch waits for it, so it reaches the doors' reopening at 3.2 s.
	static void W6(GameObject go)
	{
		ControlBossW6 boss = go.GetComponent<ControlBossW6>();
		boss.m_headOpenDeltaPos = new Vector3(0f, -3f, 0f);
		for (int i = 0; i < 4; i++)
		{
			Box(boss.m_buttons[i].transform, new Vector3(-3f + 2f * i, -5f, 0f), new Vector3(0.8f, 0.8f, 1f));
			Box(boss.m_attackDoors[i].transform, new Vector3(-2.625f + 1.75f * i, -4f, 0f), new Vector3(1.75f, 3f, 1f));
			boss.m_attackDoors[i].m_openDeltaPos = new Vector3(0f, 10f, 0f);
			boss.m_attackDoors[i].m_opened = true;
		}
	}

	// World 7, the boss at its arena's row 87 (WorldScenes), 11.5 rows above the floor: a pipe on the floor under each of the
	// seven inner columns (x -3 to 3, the volleys' offsets), where each fireball starts its leap (ControlBossW7Fireball.m_startY).
	static void W7(GameObject go)
	{
		ControlBossW7 boss = go.GetComponent<ControlBossW7>();
		for (int i = 0; i < boss.m_pipes.Length; i++) boss.m_pipes[i].localPosition = new Vector3(i - 3f, -11.5f, 0f);
	}

	static void Box(Transform t, Vector3 at, Vector3 size)
	{
		t.localPosition = at;
		t.GetComponent<BoxCollider>().size = size;
	}

	// World 8 (internal classes): the main part runs its three phases (Part1-3), each enabled in its turn. The eye hangs
	// from a pivot two rows under the boss's centre, clear of its 2-unit box: the eye passes any collider it meets on as a
	// hit, and Part2/Part3 open the boss (Start) while the eye is still at the pivot. Its rows (WorldScenes.s_arenas):
	// phase 1 at 47, so the eye is a row above the arena's floor row (50); phase 2 at 75, 5 rows under its eye's floor
	// row 70 (Part2's camera delta); phase 3 at 82, whose eye goes down from row 84 to its start cell (86); the end at 92.
	static void W8(GameObject go)
	{
		Behaviour[] parts = Enumerable.Range(1, 3).Select(i => (Behaviour)go.GetComponent(Wiring.TypeNamed("ControlBossW8Part" + i))).ToArray();
		foreach (Behaviour part in parts) part.enabled = false;
		Component main = go.GetComponent(Wiring.TypeNamed("ControlBossW8Main"));
		main.GetType().GetField("m_behaviors").SetValue(main, parts);
		// Phase 1's rock throws: the throw interval and the wait of each difficulty step.
		parts[0].GetType().GetField("m_throwSpeed").SetValue(parts[0], new[] { 1.0f, 0.8f });
		parts[0].GetType().GetField("m_waitTimers").SetValue(parts[0], new[] { 3.0f, 2.5f });
		go.transform.Find("EyePivot").localPosition = new Vector3(0f, -2f, 0f);
	}
}
