/*
 * Centre handle that slides the door opening along the partition's forward axis, following the
 * door centre at base height every frame. A press adds a temporary box collider to the door, sized
 * from the opening, and switches dependent constraints on. Each drag step moves the door part's
 * start by a small fixed step toward or away from the pointer, then rebuilds the partition, door
 * dimensions and glazing. Release starts the collider rebuild, removes the box, switches the
 * constraints off and notifies move listeners.
 */
using UnityEngine;
using DG.Tweening;

public class HandlerPorte : Handler
{
    /// <summary>
    /// Divisor of the drag step: any pointer offset longer than 0.01 moves the start by 1/70, about
    /// 0.014, in the partition's local space.
    /// </summary>
    public int speed = 70;
    /// <summary>
    /// Direction of the last step taken while the door touched colliders on several partitions; a
    /// repeat of that direction is skipped.
    /// </summary>
    private Vector3 localLastDir = Vector3.zero;
    protected override void Start()
    {
        base.Start();
    }

    private void Update()
    {
        if (m_Parent.m_Cloison == null || m_Parent.m_Cloison.m_DoorPart == null)
            return;

        var parent = m_Parent.m_Cloison.m_DoorPart.m_Center;
        transform.position = m_Parent.m_Cloison.transform.TransformPoint(new Vector3(parent.x, 0, parent.z));
    }

    protected override void OnMouseDown()
    {
        base.OnMouseDown();

        FurnitureBehaviour fur = m_Parent.m_Cloison.m_DoorPart.m_DoorObject;
        CloisonPart part = m_Parent.m_Cloison.m_DoorPart;
        BoxCollider b = fur.gameObject.AddComponent<BoxCollider>();
        // Width is the opening plus 0.075, height is twice m_FromFloor and depth is 0.5; OnMouseUp
        // removes this collider.
        b.size = new Vector3(part.m_DoorSpace + .075f, 2 * part.m_FromFloor, .5f);
        localLastDir = Vector3.zero;
        m_Parent.m_Cloison.ChangeDependantConstrain(true);
    }

    protected override void OnMouseDrag()
    {
        base.OnMouseDrag();
        FurnitureBehaviour door = m_Parent.m_Cloison.m_DoorPart.m_DoorObject;
        var parent = m_Parent.m_Cloison.m_DoorPart.m_Center;
        transform.position = m_Parent.m_Cloison.transform.TransformPoint(new Vector3(parent.x, 0, parent.z));

        m_Parent.m_Cloison.GetComponent<Rigidbody>().velocity = Vector3.zero;
        m_Parent.m_Cloison.transform.TransformPoint(new Vector3(parent.x, 0, parent.z));
        Vector3 mp = GetMouseAsWorldPoint(gameObject);

        CloisonPart part = m_Parent.m_Cloison.m_DoorPart;
        float dWidth = part.m_DoorSpace;

        Vector3 localcenter = m_Parent.m_Cloison.transform.TransformPoint(parent);

        // Keeps only the part of the pointer offset along the partition's forward axis, then
        // converts it to local space.
        Vector3 mouseDir = Vector3.Project(mp - localcenter, m_Parent.m_Cloison.transform.forward);
        Vector3 locmvmt = m_Parent.m_Cloison.transform.InverseTransformDirection(mouseDir);
        // Offsets shorter than 0.01 pass through unscaled; longer ones become a 1/speed step, so a
        // 2-unit offset gives 2/(70·2) = 1/70.
        Vector3 realmove = locmvmt.magnitude < 0.01f ? locmvmt : locmvmt / (speed * locmvmt.magnitude);

        if (realmove.normalized == localLastDir)
            return;

        // Cleared before the move, so a direction is remembered again only if the door still
        // touches several partitions.
        localLastDir = Vector3.zero;
        bool b = door.m_MovementBehaviour.IsOtherColliderOnMultipleCloison();
        // The start is the centre's z minus half the door width, plus the step; the step is
        // reversed while the door touches colliders on several partitions, and x and y are zero.
        Vector3 move = new Vector3(0, 0, parent.z - dWidth/2) + (!b ? realmove : -realmove);

        part.m_Start = move;
        m_Parent.m_Cloison.CustomUpdate();
        MIVATIXPorte mivatix = MIVATIXManager.instance.GetMIVATIXParentByTag("porte") as MIVATIXPorte;
        if (mivatix != null && mivatix.m_SelectedDoor != null)
            CloisonManager.instance.ManagePorteCotation(mivatix.m_SelectedDoor);
        m_Parent.m_Cloison.ManageVerriere(true);
        if (b)
            localLastDir = realmove.normalized;
    }

    protected override void OnMouseUp()
    {
        // The rebuild coroutine runs on this handler, so it needs this object to stay active.
        StartCoroutine(m_Parent.m_Cloison.ReplaceCollision());
        if(m_Parent.m_Cloison.m_DoorPart.m_DoorObject.GetComponent<BoxCollider>())
            Destroy(m_Parent.m_Cloison.m_DoorPart.m_DoorObject.GetComponent<BoxCollider>());
        m_Parent.m_Cloison.ChangeDependantConstrain(false);
        ObjectManager.instance.CheckMoveListeners(true);
        base.OnMouseUp();
    }
}
