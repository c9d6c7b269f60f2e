/*
 * Gizmo that mirrors the door of the parent's partition along Z when released. Each frame it moves
 * its parent transform to the door centre at the partition's base height. On release it flips the
 * door and forces a partition update, then runs the shared Handler release that restores camera
 * orbiting.
 */
using UnityEngine;

public class GizmoSens : Handler
{
    protected override void Start()
    {
        base.Start();
    }

    private void Update()
    {
        if (m_Parent.m_Cloison == null || m_Parent.m_Cloison.m_DoorPart == null)
            return;

        var parent = m_Parent.m_Cloison.m_DoorPart.m_Center;
        // Y is zeroed in the partition's local space, so the gizmo sits under the door centre at
        // the partition's base.
        transform.parent.position = m_Parent.m_Cloison.transform.TransformPoint(new Vector3(parent.x, 0, parent.z));
    }

    protected override void OnMouseDown()
    {
        base.OnMouseDown();
    }

    protected override void OnMouseDrag()
    {
        base.OnMouseDrag();
    }

    protected override void OnMouseUp()
    {
        // With no partition, door part or door object, the release only runs the base handling.
        if (m_Parent.m_Cloison != null && m_Parent.m_Cloison.m_DoorPart != null && m_Parent.m_Cloison.m_DoorPart.m_DoorObject != null)
        {
            m_Parent.m_Cloison.m_DoorPart.m_DoorObject.MirrorFurnitureZ();
            m_Parent.m_Cloison.m_ForceUpdate = true;
            m_Parent.m_Cloison.CustomUpdate();
        }
        base.OnMouseUp();
    }
}
