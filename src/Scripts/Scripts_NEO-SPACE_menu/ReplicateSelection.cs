/*
 * Forwards mouse clicks on this collider to m_ToReplicate's OnSelect, but only while
 * CloisonManager's selection mode is on.
 */
using UnityEngine;

public class ReplicateSelection : MonoBehaviour
{
    public CloisonParent m_ToReplicate;

    private void OnMouseDown()
    {
        if (m_ToReplicate != null)
        {
            if(CloisonManager.instance.m_OnSelection == false)
            {
                return;
            }
            m_ToReplicate.OnSelect();
        }
    }
}
