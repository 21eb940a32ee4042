/*
 * Inspector fields: a Gadget array of suits plus two display toggles.
 */
using UnityEngine;

public class GridWorldEndlessSettings : MonoBehaviour
{
    public Gadget[] m_suits;
    public bool m_showBlockNames;
    public bool m_showBlockDifficulty;
}
