/*
 * Snow attack whose super takes two steps. For the super, PrepareForAction requires the player to
 * be on ground or water with no temporary tile pending. It then looks one cell ahead in the facing
 * direction and, if that cell has no tile and no colliders, places a GridTileTemp there as
 * m_bombTempTile. PerformAction's super later removes that placeholder and spawns an ice cube at
 * its grid position if nothing occupies it. The normal action throws a snowball.
 */
using UnityEngine;

public class ControlSuitSnowball : ControlSuit
{
    public Transform m_snowballPrefab;
    
    public Transform m_iceCubePrefab;

    public override bool PrepareForAction(bool isSuper = false)
    {
        m_controlPlayer.m_actionTrigger = 0.0f;
        if(m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>()) {
            m_controlPlayer.m_visual.GetComponent<Animation>().Play("Action");
        }
        
        if(isSuper)
        {
            // Check if can drop ice
            if(!m_controlPlayer.m_onGround && !m_controlPlayer.m_onWater)
            {
                // In mid-air the super is refused, and false reports that it could not start.
                return false;
            }

            // Check if a temp tile is being dropped
            if (m_bombTempTile != null)
            {
                return false;
            }
       
            // Check for tile below
            Vector3 lookDownPos = new Vector3(Mathf.Round(transform.position.x + m_controlPlayer.m_dir * 1), Mathf.Round(transform.position.y), 0f);
            GridPos lookDownGridPos = new GridPos(lookDownPos);
            GridTile lookDownTile = m_world.GetTile(lookDownGridPos);

            // Check for entities
            Collider[] colliders = Physics.OverlapSphere(lookDownPos, 0.45f, 6324737);

            // Drop snow item and play action animation
            if (lookDownTile == null && colliders.Length == 0)
            {
                // The placeholder is kept in m_bombTempTile until PerformAction consumes it.
                m_bombTempTile = new GridTileTemp(m_world, lookDownGridPos, false, null);
                m_world.SetTile(m_bombTempTile, m_bombTempTile.m_gridPos, SetTileFX.None);
                m_controlPlayer.m_visual.GetComponent<Animation>().Play("Action");
            }
        }

        return true;
    }
    
    public override bool PerformAction(bool isSuper = false)
    {
        // Ball!
        Vector3 createPos = transform.position;
        Quaternion rot = m_snowballPrefab.transform.rotation;
        if(isSuper)
        {
            // Prevents releasing if can't be dropped
            if (m_bombDropOverPlayer)
            {
                // While m_bombDropOverPlayer is set, the super returns false and the placeholder
                // stays in place.
                return false;
            }

            // Create the snow item
            if (m_bombTempTile != null)
            {
                // The position is read first because the placeholder is cleared from the world,
                // destroyed and nulled right after.
                Vector3 gridPosV = m_bombTempTile.m_gridPos.GridToVector3();
                m_world.SetTile(null, m_bombTempTile.m_gridPos, SetTileFX.None);
                m_bombTempTile.Destroy();
                m_bombTempTile = null;

                // Avoid spawning if something is already there
                Collider[] spawnCols = Physics.OverlapSphere(gridPosV, 0.45f, 6324993);
                if (spawnCols.Length == 0)
                {
                    // Create ice cube
                    Transform iceCube = (Transform)Instantiate(m_iceCubePrefab, createPos, rot);
                    iceCube.parent = m_world.m_entitiesRoot.transform;
                    // The cube is instantiated at the player's position and receives the grid
                    // position through Launch.
                    iceCube.GetComponent<ControlIceCube>().Launch(gridPosV);
                }
                // The 0.75-second lock applies once the placeholder is consumed, even when the
                // overlap check skipped the cube.
                m_controlPlayer.m_actionTimer = 0.75f;
            }
        }
        else
        {
            if (m_controlPlayer.m_dir == -1)
            {
                rot *= Quaternion.Euler(0, 0, 180);
            }
            Transform snowball = (Transform)Instantiate(m_snowballPrefab, createPos, rot);
            snowball.parent = m_world.m_entitiesRoot.transform;
            Physics.IgnoreCollision(m_controlPlayer.GetComponent<Collider>(), snowball.GetComponent<Collider>(), true);
            snowball.GetComponent<ControlSnowball>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);

            m_controlPlayer.m_actionTimer = 0.25f;
        }
        return true;
    }
}
