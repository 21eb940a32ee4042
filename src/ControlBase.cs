/*
Project Mayhem - BASE
Just a small utility class to find objects
*/
using UnityEngine;

/// <summary>
/// Shared base for grid objects: resolves the world and sound manager from the main camera and
/// offers tile and water lookups.
/// </summary>
public class ControlBase : MonoBehaviour {
    [HideInInspector]
    public GridWorld m_world;
    [HideInInspector]
    public SoundMan m_sound;
    public float m_damageHitRadius = 0.45f;
    [HideInInspector]
    public int m_shockCounter = -1;

    // Layer mask of the player (layer 10).
    public const int BIT_ControlPlayer = 1 << 10;

    // Awake - get local variables
    public virtual void Awake() {
        // Requires a main camera that carries GridWorld and SoundMan; without one this throws
        // before Start.
        m_world = Camera.main.GetComponent<GridWorld>();
        m_sound = Camera.main.GetComponent<SoundMan>();
    }

    public virtual void Start() {

    }

    /* -- UTILS -- */

    // FindTransform
	public Transform FindTransform(string name, Transform curr = null) 
	{
		// A null root means the search starts from this object.
		if (curr == null)
			curr = this.transform;
		if (curr.name == name)
			return curr;
		// This includes inactive children; depth-first recursion follows as a fallback, though the
		// flat list already covers every descendant.
		Transform[] list = curr.GetComponentsInChildren<Transform>(true);
		for (int count = 0; count < list.Length; count++)
		{
			if (list[count] != curr && list[count].name == name)
				return list[count];
		}
		for (int count = 0; count < list.Length; count++)
		{
			if (list[count] != curr)
			{
				Transform res = FindTransform(name, list[count]);
				if (res != null)
					return res;
			}
		}
		return null;
	}
	
	// GetDeltaTile - Returns a tile at a certain position away from this one
	public GridTile GetDeltaTileNoStatic(int dx, int dy)
	{
		// A factor of 0.501 instead of 0.5 nudges the probe past a tile edge so rounding lands in
		// the neighbour; for example dx=1 probes +0.501 on x.
		GridPos pos = new GridPos(transform.position+new Vector3(dx*0.501f, dy*0.501f, 0));
		return m_world.GetTileNoStaticTile(pos);
	}	
	
	// GetDeltaTile - Returns a tile at a certain position away from this one
	public GridTile GetDeltaTile(int dx, int dy)
	{
		GridPos pos = new GridPos(transform.position+new Vector3(dx*0.501f, dy*0.501f, 0));
		return m_world.GetTile(pos);
	}
	
	// GetDeltaWater - Returns whether there's water a certain position away from this one
	public bool GetDeltaWater(int dx, int dy)
	{
		// This is false whenever the world has no water simulation.
		return m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position+new Vector3(dx*0.501f, dy*0.501f, 0));
	}

	/* -- VIRTUAL -- */
		
	// Die - destroys the controlbase object in whatever way (stone can fall, player lose)
	public virtual int Die(DieMode mode, object caller)
	{
		return 0;
	}

	// TryPush - tries to push an object
	public virtual bool TryPush(TilePush dir)
	{
		return false;
	}

	// IsFrozen - determines if the object is frozen
	public virtual bool IsFrozen()
	{
		return false;
	}

    // InBubble
    public virtual bool InBubble() {
        return false;
    }
}
