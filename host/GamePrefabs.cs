// The prefabs of the level scenes, as the game's prefab files would hold them: tiles, pickups, enemies, platforms,
// effects, the player suits with their projectiles and the bosses, each carrying the components its users look up.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

public static class GamePrefabs
{
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	// A prefab field of a game component refers to "Game/<Type.Name>" or "Game/<Name>" (the field's name without m_,
	// capitalised); names without a builder below get a plain effect (particles, renderer, animation, sound).
	// Builder specs: space-separated tokens, see Obj.
	static readonly Dictionary<string, Func<GameObject>> s_builders = new Dictionary<string, Func<GameObject>>();

	// Fields holding prefabs (the others of type Transform/GameObject are parts of the object itself).
	static readonly Regex s_prefabField = new Regex("Prefab$|^m_(catch|hit|land|landBig|bubbles|explosion|shock|spawnPlayer|plume|trapCaptured|cloudLand|cloudDestroy|" +
		"platLand|platDestroy|waterfallTop|waterfallBottom|splash|bubbleSuper|prefabShock)FX$|^m_fx|^m_prefab|^m_(groundParticles|bubble|fireball|lantern|" +
		"particlesFanfarra|visualBomb)$|^ControlBossW6\\.m_particles$");

	// Array lengths by "Type.field" or "field" (default 1).
	static readonly Dictionary<string, int> s_lengths = new Dictionary<string, int>
	{
		["m_lifePoints"] = 3, ["m_hearts"] = 3, ["m_keys"] = 3, ["m_energy"] = 3, ["m_points"] = 3, ["EnergyScore.m_particles"] = 3,
		["m_monkeyKeys"] = 4, ["m_monkeyKeyLabels"] = 4, ["m_monkeyKeyTextures"] = 4, ["m_meterPoints"] = 10, ["m_dialogRefillLivesTimers"] = 0,
		["m_bossPartPosition"] = 4, ["m_bossExtraGameObjects"] = 0, ["m_tileTeleport"] = 4, ["m_floorCover"] = 3, ["m_roofCover"] = 3,
		["m_enemies"] = 2, ["m_bonusGems"] = 3, ["m_bonusMonkeys"] = 3, ["m_bonusFruits"] = 4, ["m_backgrounds"] = 0,
		["m_antlers"] = 2, ["m_turretVisuals"] = 4, ["m_signals"] = 4, ["ControlBossW6.m_particles"] = 5, ["m_attackDoors"] = 4, ["m_buttons"] = 4,
		["m_attackDoorsParticles"] = 4, ["m_tentacles"] = 3, ["m_eyeMaterials"] = 5, ["m_pipes"] = 7, ["m_fireballSounds"] = 7, ["m_lookAtPlayer"] = 2, ["m_dashEffect"] = 2,
		["m_animations"] = 0, ["m_animMaterials"] = 0, ["m_animSequences"] = 0, ["m_animSounds"] = 0,
	};

	// Player clips: the loops, then the one-shots (digs last m_digTime).
	const string PlayerClips = "Idle Walk Jump:0.5 Fall Swim Fly DigDown:0.3 DigSide:0.3 Die:1.5 Victory:2 Action:0.4 ActionAlt:0.4 ActionStart:0.4";
	const string Projectile = "Capsule:0.2,0.4 Body -AnimDeath";
	// The hook and the dash find what they hit themselves and fly straight into the wall's cell.
	const string Beam = "Capsule:0.2,0.4 Trigger Float -AnimDeath";

	public static void Register()
	{
		s_builders.Clear();
		// Tiles: the cube carries the collider and the tile's behaviour, the tile is its art.
		foreach (string cube in "Static Stone Earth SpikesUp SpikesDown Bonus".Split(' ')) Add("Cube" + cube, "Box:1");
		foreach (string cube in "Boulder Crate Crystal Ice IcePlayer".Split(' ')) Add("Cube" + cube, "L22 Box:1 ControlStone");
		Add("CubeSponge", "L22 Box:1 ControlSponge", "LavaSponge:MeshRenderer+Animation+clips=Idle;Start:0.5;Loop;End:0.5");
		Add("CubeFrozenWater", "Box:1 ControlFrozenWater");
		Add("CubeDrain", "Box:1 ControlDrain", "Tile_DrainFull:MeshRenderer, Tile_DrainEmpty:MeshRenderer");
		Add("CubeTeleport", "Box:1 ControlTeleport");
		Add("CubeDrum", "Box:1 ControlDrum");
		Add("CubeTemp", "");
		foreach (string tile in "Static Stone Earth Boulder Crate Sponge Crystal Ice IcePlayer FrozenWater SpikesUp SpikesDown Drain DrainLava Teleport0 Teleport1 Teleport2 Teleport3 Bonus".Split(' '))
			Add("Tile" + tile, "MeshRenderer");
		Add("TileDrum", "MeshRenderer Animation", null, "Jump:0.25");
		Add("PrefabQuadBG", "MeshRenderer");
		foreach (string bg in "BgTop BgBot BgBotFlags BgBotCave BgRep PipeL PipeR FloorCover RoofCover".Split(' ')) Add(bg, "MeshRenderer Animation", null, "Open:1 Auto");
		// The ending: the door at the bottom of the level, with the trigger the player reaches on the last row.
		Add("BgBotDoor", "MeshRenderer Animation", "EndingDetector:EndingDetector+BoxCollider", "Open:1", go =>
		{
			BoxCollider box = go.GetComponentInChildren<EndingDetector>().GetComponent<BoxCollider>();
			box.isTrigger = true;
			box.center = new Vector3(0f, 1f, 0f);
			box.size = new Vector3(9f, 1f, 2f);
		});

		// Pickups: bodies resting on the tiles on layer 20 (GridWorld puts spilled gems there), which the player and the
		// other pickups pass through (the project's collision matrix); the player collects them by overlap.
		Physics.IgnoreLayerCollision(10, 20);
		Physics.IgnoreLayerCollision(20, 20);
		const string pickup = "L20 Sphere:0.2 Body", visual = "Visual:Animation+MeshRenderer";
		Add("BonusStar", pickup + " ControlBonusStar m_givePoints=250", visual);
		Add("BonusStarGolden", pickup + " ControlBonusStar m_givePoints=1000 m_isGolden=true", visual);
		for (int i = 0; i < 3; i++) Add("BonusGems" + i, pickup + " ControlBonusGem m_givePoints=" + (i + 1) * 10, visual);
		Add("BonusStamps", pickup + " ControlBonusStamps", visual);
		Add("BonusKey", pickup + " ControlBonusKey", visual);
		Add("BonusToken", pickup + " ControlBonusToken", visual);
		Add("BonusChest", pickup + " ControlBonusChest", visual, "Idle Open:1 Opened");
		Add("BonusFlower", pickup + " ControlBonusFlower", visual + ", ColorFX:ParticleSystem, LightFX:ParticleSystem", "FlowerReadyLoop FlowerGrow:1 FlowerGrowLoop");
		for (int i = 0; i < 3; i++) Add("BonusMonkeys" + i, pickup + " ControlBonusMonkey m_color=" + (MatchColor)(i + 1), visual, "Idle Open:1 Opened");
		for (int i = 0; i < 4; i++) Add("BonusFruits" + i, pickup + " ControlBonusFruit m_color=" + (MatchColor)i, visual);
		Add("BonusSuitPower", "L18 " + pickup + " ControlSuitsPower", visual); // on a layer the player walks through (EndlessScene)
		Add("Checkpoint", "Box Trigger ControlCheckpoint", visual, "ActiveCheckpoint StepOff:0.5 Spawn:0.5 Get:0.5");

		// Enemies walk by their own code (kinematic), found by the telefrag and weapon masks on layer 9; shots hit their solid box.
		for (int i = 0; i < 2; i++) Add("Enemies" + i, "L9 Box Kinematic ControlEnemy m_givePoints=" + (i + 1) * 100 + " -AnimDeath", visual, "Idle Walk Die:1 Intro:1");
		// The Sand Tombs' mummy (world 5's second enemy) sleeps in its sarcophagus: its prefab holds the two pieces, which
		// fall apart by their AnimDeath when it wakes, and the dust.
		Add("EnemyMummy", "L9 Box Kinematic ControlEnemy m_givePoints=200 ControlSarcophagus -AnimDeath", visual, "Idle Walk Die:1 Intro:1");
		Add("ControlSarcophagus.Prefab", "", "Enemy_MangoMummy_SarcFront:MeshRenderer+BoxCollider+AnimDeath+enabled=false, " +
			"Enemy_MangoMummy_SarcBack:MeshRenderer+BoxCollider+AnimDeath+enabled=false, Particle_DustSarcophagus:ParticleSystem");
		Add("CloudPlatform", "Box:1,0.3,1 Trigger Float ControlCloud", "Trigger:TriggerParent+BoxCollider", null, Relay("Cloud", new Vector3(1f, 1.2f, 1f), true));
		Add("SimplePlatform", "Box:1,0.3,1 Trigger Float ControlPlat", "Trigger:TriggerParent+BoxCollider, AnimCogs:Animation, " +
			"AnimBody:Animation+clips=Opening:0.5;Closing:0.5, AnimBase:Animation", null, Relay("Plat", new Vector3(1f, 1.2f, 1f)));
		Add("TrapSaw", "Box:0.6 Trigger Kinematic ControlTrapSaw -AnimDeath", "Trigger:TriggerParent+BoxCollider, Visual:MeshRenderer", null,
			Relay("Kill", Vector3.one * 0.8f, exit: false));
		Add("ShockFX", "MeshRenderer ParticleSystem ControlShockFX");
		Add("PlumeFX", "UIPanel AnimPlume", "Label:UILabel");
		Add("PrefabPlaneShock", "MeshRenderer AnimPlaneRay");
		// Water and lava: one liquid plane and one waterfall plane, with the liquid's colour in a boss fight.
		foreach (string liquid in new[] { "WaterAreaPrefab", "LavaAreaPrefab" })
			Add(liquid, "WaterArea m_areaWaterIsDeadly=" + (liquid[0] == 'L'), "LiquidPlanes0:MeshRenderer, WaterfallPlanes0:MeshRenderer", null,
				go => go.GetComponent<WaterArea>().m_liquidPlaneBossColor = new[] { Color.white });

		Add("RankingPlayerPrefab", "UIRankingPlayer", "Tab:UISprite");
		Add("RankingLastItemPrefab", "", "ButtonHighScoreShare:UIButtonMessage, StickerOffer");

		// The suits and what they throw.
		foreach (Gadget g in Enum.GetValues(typeof(Gadget))) Suit(g.ToString(), "ControlSuit" + g);
		Suit("CNSchool", "ControlSuitCNSchool");
		Add("ArrowPrefab", "L8 " + Projectile + " ControlArrow", visual, null, Right);
		Add("ArrowSuperPrefab", "L8 " + Projectile + " ControlArrow m_isSuper=true", visual, null, Right);
		Add("BombPrefab", "L8 Box Body ControlBomb -AnimDeath", visual);
		Add("BombSuperPrefab", "L8 " + Projectile + " ControlSuperBomb", visual);
		Add("SnowballPrefab", "L13 " + Projectile + " ControlSnowball", visual, null, Right);
		Add("IceCubePrefab", "ControlIceCube", visual);
		Add("Bubble", Projectile + " ControlBubble", visual, null, Right);
		Add("TrapCapturedFX", "ControlFloatingBubble", visual);
		Add("ControlLantern.TrapCapturedFX", "ControlFloatingLantern", visual);
		Add("BubbleSuperFX", "ControlFloatingBubble", visual);
		Add("Fireball", Projectile + " ControlFireball", visual);
		Add("Lantern", Projectile + " ControlLantern", visual, null, Right);
		Add("HookPrefab", Beam + " ControlHook", visual + ", VisualTip, VisualRope, VisualRopeAux, PlayerPivot, TrailFX:ParticleSystem", null, Right);
		Add("DashPrefab", Beam + " ControlDash", visual);
		Add("BoomerangPrefab", Projectile + " ControlBoomerang m_isSuper=true", visual, null, Right);
		Add("BonePrefab", Projectile + " ControlBoomerang", visual, null, Right);
		Add("BagPrefab", Projectile + " ControlBag", visual, null, Right);

		BossPrefabs.Add();
		foreach (KeyValuePair<string, Func<GameObject>> b in s_builders)
			Engine.RegisterPrefab(b.Key.StartsWith("Player") ? "Suits/" + b.Key : "Game/" + b.Key, b.Value);
	}

	// The prefab a field of a game component refers to (registered on first use when it is a plain effect).
	static GameObject Ref(Type owner, string field, int index, bool array)
	{
		string name = Name(field) + (array ? index.ToString() : "");
		if (s_builders.ContainsKey(owner.Name + "." + name)) name = owner.Name + "." + name;
		else if (array && !s_builders.ContainsKey(name)) name = Name(field);
		if (!s_builders.ContainsKey(name))
		{
			s_builders[name] = () => Obj(name, "ParticleSystem MeshRenderer Animation AudioSource");
			Engine.RegisterPrefab("Game/" + name, s_builders[name]);
		}
		return Engine.Prefab("Game/" + name);
	}

	// A shot thrown along its up axis faces right (the suits turn it round for the left).
	static void Right(GameObject go) => go.transform.rotation = Quaternion.Euler(0f, 0f, -90f);

	public static GameObject Get(string name) => Engine.Prefab("Game/" + name);

	static string Name(string field) => field.StartsWith("m_") ? char.ToUpperInvariant(field[2]) + field.Substring(3) : field;

	public static void Add(string name, string spec, string tree = null, string clips = null, Action<GameObject> then = null) =>
		s_builders[name] = () =>
		{
			GameObject go = Obj(name.Substring(name.IndexOf('.') + 1), spec, tree, clips);
			then?.Invoke(go);
			return go;
		};

	// A trigger child passing its contacts to the object as On<event>_<suffix>.
	static Action<GameObject> Relay(string suffix, Vector3 size, bool stay = false, bool exit = true) => go =>
	{
		TriggerParent relay = go.GetComponentInChildren<TriggerParent>(true);
		relay.m_methodSuffix = suffix;
		relay.m_triggerOnStay = stay;
		relay.m_triggerOnExit = exit;
		BoxCollider box = relay.GetComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = size;
	};

	// Points every Transform/GameObject field of c (but the listed ones) at its prefab, then wires the rest.
	public static void WirePrefabs(Component c, params string[] except)
	{
		foreach (FieldInfo f in c.GetType().GetFields())
		{
			Type et = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
			if ((et != typeof(Transform) && et != typeof(GameObject)) || except.Contains(f.Name) || !Serialized(f)) continue;
			int n = f.FieldType.IsArray ? (s_lengths.TryGetValue(f.Name, out int len) ? len : 1) : 1;
			Array values = Array.CreateInstance(et, n);
			for (int i = 0; i < n; i++)
			{
				GameObject prefab = Ref(c.GetType(), f.Name, i, f.FieldType.IsArray);
				values.SetValue(et == typeof(Transform) ? prefab.transform : (object)prefab, i);
			}
			f.SetValue(c, f.FieldType.IsArray ? values : values.GetValue(0));
		}
		Wire(c, c.transform);
	}

	// The suit: the player on layer 10 with its rigidbody and box (nearly a tile high: a drum feels the feet on its top,
	// yet it touches no tile above or below), the suit's ControlSuit, the "Visual" with its clips, a disabled AnimDeath,
	// and the effects the suits read.
	static void Suit(string name, string suit) =>
		Add("Player" + name, "L10 Box:0.8,0.96,0.8 Body:4 ControlPlayer " + suit + " -AnimDeath", "Visual:Animation+MeshRenderer, ElectricRangeFX:MeshRenderer, " +
			"HookSuperParticles:ParticleSystem", PlayerClips);

	// An object from a spec of space-separated tokens: L<n> layer (of the whole tree); Box[:s | :x,y,z], Sphere[:r],
	// Capsule[:r,h] a collider; Trigger makes it a trigger; Body[:mass] a rigidbody turning only as its code says,
	// Float one without gravity, Kinematic a kinematic one; a type name adds that component (-Type disabled), and
	// field=value sets a field of the last one. `tree` is a Tree spec of children; `clips` names the clips
	// (name[:seconds], default 1 s) of the Animation on "Visual" or on the object. Then the fields of every game
	// component are wired (Wire).
	public static GameObject Obj(string name, string spec, string tree = null, string clips = null)
	{
		var go = new GameObject(name);
		if (!string.IsNullOrEmpty(tree)) Tree(go.transform, tree);
		int layer = 0;
		Component last = null;
		Collider collider = null;
		foreach (string token in spec.Split(' ', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] kv = token.Split(':');
			float[] n = kv.Length > 1 ? kv[1].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray() : new float[0];
			switch (kv[0])
			{
				case "Box":
					var box = go.AddComponent<BoxCollider>();
					box.size = n.Length == 3 ? new Vector3(n[0], n[1], n[2]) : Vector3.one * (n.Length == 1 ? n[0] : 0.8f);
					collider = box;
					break;
				case "Sphere":
					var sphere = go.AddComponent<SphereCollider>();
					sphere.radius = n.Length > 0 ? n[0] : 0.5f;
					collider = sphere;
					break;
				case "Capsule":
					var capsule = go.AddComponent<CapsuleCollider>();
					capsule.radius = n[0];
					capsule.height = n[1];
					collider = capsule;
					break;
				case "Trigger":
					collider.isTrigger = true;
					break;
				case "Body":
				case "Float":
				case "Kinematic":
					var body = go.AddComponent<Rigidbody>();
					body.mass = n.Length > 0 ? n[0] : 1f;
					body.useGravity = kv[0] == "Body";
					body.isKinematic = kv[0] == "Kinematic";
					body.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionZ;
					break;
				default:
					if (token[0] == 'L' && int.TryParse(token.Substring(1), out int l)) layer = l;
					else if (token.Contains('=')) Set(last, token.Split('=')[0], token.Split('=')[1]);
					else
					{
						last = Wiring.Add(go, Wiring.TypeNamed(token.TrimStart('-')));
						if (token[0] == '-') ((Behaviour)last).enabled = false;
					}
					break;
			}
		}
		if (clips != null)
		{
			GameObject visual = (go.transform.Find("Visual") ?? go.transform).gameObject;
			Set(visual.GetComponent<Animation>() ?? visual.AddComponent<Animation>(), "clips", clips.Replace(' ', ';'));
		}
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
		foreach (Component c in go.GetComponentsInChildren<Component>(true).ToList())
			if (IsGame(c.GetType())) Wire(c, go.transform);
		return go;
	}

	// A field or property of c from text; clips=A;B:0.5 gives an Animation its clips (1 s unless said).
	static void Set(Component c, string member, string value)
	{
		if (member == "clips")
		{
			foreach (string clip in value.Split(';'))
			{
				string[] kv = clip.Split(':');
				((Animation)c).SetClipLength(kv[0], kv.Length > 1 ? float.Parse(kv[1], CultureInfo.InvariantCulture) : 1f);
			}
			return;
		}
		FieldInfo f = c.GetType().GetField(member);
		PropertyInfo p = f == null ? c.GetType().GetProperty(member) : null;
		Type t = f?.FieldType ?? p.PropertyType;
		object v = t.IsEnum ? Enum.Parse(t, value) : Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
		if (f != null) f.SetValue(c, v);
		else p.SetValue(c, v);
	}

	// Named children from a spec as Wiring.Tree reads it ("A:Comp+Comp{B, -C}", '-' = inactive), but the components are
	// added bare (Obj wires the game ones once the whole tree exists), and a "member=value" entry in the component list
	// sets that member of the component before it.
	public static void Tree(Transform parent, string spec)
	{
		int i = 0;
		Nodes(parent, spec, ref i);
	}

	static void Nodes(Transform parent, string spec, ref int i)
	{
		while (i < spec.Length && spec[i] != '}')
		{
			int start = i;
			while (i < spec.Length && ",{}".IndexOf(spec[i]) < 0) i++;
			string node = spec.Substring(start, i - start).Trim();
			string[] parts = node.TrimStart('-').Split(':', 2);
			GameObject go = node.Length > 0 ? (parent.Find(parts[0].Trim())?.gameObject ?? Wiring.Child(parent, parts[0].Trim())) : null;
			if (i < spec.Length && spec[i] == '{')
			{
				i++;
				Nodes(go.transform, spec, ref i);
				i++;
			}
			Component last = null;
			if (parts.Length > 1)
				foreach (string t in parts[1].Split('+'))
					if (t.Contains('=')) Set(last, t.Split('=', 2)[0].Trim(), t.Split('=', 2)[1].Trim());
					else last = go.GetComponent(Wiring.TypeNamed(t.Trim())) ?? Wiring.Add(go, Wiring.TypeNamed(t.Trim()));
			if (node.StartsWith("-")) go.SetActive(false);
			if (i < spec.Length && spec[i] == ',') i++;
		}
	}

	// Wires the still-empty inspector fields of a game component c inside the object tree `root`, as its prefab or scene
	// file would: a prefab field (see s_prefabField) gets its prefab; another Transform/GameObject field the descendant
	// named after it (m_visual: "Visual"), else a new child of that name; a field of another game component the one in
	// the tree (never c itself) when it is a ControlBase, else a new child carrying it; an engine or NGUI component a
	// child carrying it; art a blank placeholder; a [Serializable] game class an instance wired under a child of its
	// name; arrays get s_lengths elements; strings and lists are empty.
	public static void Wire(Component c, Transform root) => Wire(c, c.GetType(), c.transform, root, c);

	static void Wire(object target, Type type, Transform at, Transform root, Component self)
	{
		for (Type t = type; t != null && IsGame(t); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Members))
			{
				if (f.IsStatic || f.IsInitOnly || f.IsLiteral || !Serialized(f) || (f.FieldType.IsArray && f.FieldType.GetArrayRank() > 1)) continue;
				Type ft = f.FieldType, et = ft.IsArray ? ft.GetElementType() : ft;
				object value = f.GetValue(target);
				if (ft == typeof(string)) { if (value == null) f.SetValue(target, ""); continue; }
				if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { if (value == null) f.SetValue(target, Activator.CreateInstance(ft)); continue; }
				bool group = IsGame(et) && et.IsClass && et.IsDefined(typeof(SerializableAttribute), false) && et.GetConstructor(Type.EmptyTypes) != null;
				if (!typeof(UnityEngine.Object).IsAssignableFrom(et) && !group)
				{
					if (ft.IsArray && value == null) f.SetValue(target, Array.CreateInstance(et, 0));
					continue;
				}
				int n = s_lengths.TryGetValue(t.Name + "." + f.Name, out int len) || s_lengths.TryGetValue(f.Name, out len) ? len : 1;
				if (value != null && !(value is Array a0 && a0.Length == 0 && n > 0)) continue;
				if (!ft.IsArray)
				{
					f.SetValue(target, Make(at, root, self, f, et, 0, false));
					continue;
				}
				Array array = Array.CreateInstance(et, n);
				for (int i = 0; i < n; i++) array.SetValue(Make(at, root, self, f, et, i, true), i);
				f.SetValue(target, array);
			}
	}

	static object Make(Transform at, Transform root, Component self, FieldInfo f, Type type, int index, bool array)
	{
		string child = Name(f.Name) + (array ? index.ToString() : "");
		if ((type == typeof(Transform) || type == typeof(GameObject)) && (s_prefabField.IsMatch(f.Name) || s_prefabField.IsMatch(self.GetType().Name + "." + f.Name)))
		{
			GameObject prefab = Ref(self.GetType(), f.Name, index, array);
			return type == typeof(Transform) ? prefab.transform : prefab;
		}
		if (IsGame(type) && typeof(ControlBase).IsAssignableFrom(type) && !array)
			return root.GetComponentsInChildren<Component>(true).FirstOrDefault(x => type.IsInstanceOfType(x) && x != self);
		Transform node = null;
		if (!typeof(UnityEngine.Object).IsAssignableFrom(type) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
		{
			node = Wiring.Find(at, child) ?? Wiring.Find(at, f.Name);
			// A new part is drawn (its users switch its renderer).
			if (node == null && (node = Wiring.Child(at, child).transform) != null && (type == typeof(Transform) || type == typeof(GameObject)))
				node.gameObject.AddComponent<MeshRenderer>();
		}
		if (!typeof(UnityEngine.Object).IsAssignableFrom(type))
		{
			object group = Activator.CreateInstance(type);
			Wire(group, type, node, root, self);
			return group;
		}
		if (type == typeof(GameObject)) return node.gameObject;
		if (type == typeof(Transform)) return node;
		if (typeof(Component).IsAssignableFrom(type))
		{
			Component comp = node.GetComponent(type);
			if (comp == null)
			{
				comp = Wiring.Add(node.gameObject, type == typeof(Renderer) ? typeof(MeshRenderer) : type);
				if (IsGame(type)) Wire(comp, root);
			}
			return comp;
		}
		if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
		var art = (UnityEngine.Object)Activator.CreateInstance(type);
		art.name = child;
		return art;
	}

	static bool IsGame(Type t) => t.Assembly == typeof(GridWorld).Assembly;

	static bool Serialized(FieldInfo f) =>
		(f.IsPublic || f.GetCustomAttributes().Any(a => a.GetType().Name == "SerializeField"))
		&& !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsDefined(typeof(HideInInspector));
}
