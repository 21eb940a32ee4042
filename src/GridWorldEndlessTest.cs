/*
 * Inspector-set fields choosing a suit, block index, inversion and optional glue before and after
 * it; Start is empty.
 */
using UnityEngine;

public class GridWorldEndlessTest : MonoBehaviour
{
    public bool m_preGlue;
    public EndlessGlueType m_preGlueType;
    public int m_preGlueIndex;
    public Gadget m_suitName;
    public int m_blockIndex;
    public bool m_getAll;
    public bool m_isInverted;
    public bool m_postGlue;
    public EndlessGlueType m_postGlueType;
    public int m_postGlueIndex;

    void Start ()
    {
    }
}
