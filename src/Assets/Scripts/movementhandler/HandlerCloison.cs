/*
 * Side handle that slides a partition, with the partitions that move along with it, along the
 * handle's right axis. A press collects the group from MutualisedMovement and arms the drag. Each
 * drag frame turns pointer distance into a velocity and probes every partition one small step
 * ahead against its restrictions. It then either applies the velocity and refreshes junctions,
 * linked partitions, extensions, glazing and attached objects, or stops the group and disarms the
 * drag until the next press. Release freezes the bodies in place, repeats the refresh, restarts
 * collider rebuilds and redraws dimensions.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class HandlerCloison : Handler
{
    /// <summary>
    /// Divisor for the probe step: the test position moves by a unit vector divided by speed, so 30
    /// gives a step of about 0.033.
    /// </summary>
    public int speed = 30;
    /// <summary>
    /// Caps the screen-pixel distance used as the speed factor; a pointer 250 pixels away still
    /// gives 10, so at deltaTime 0.02 the velocity length is 0.2.
    /// </summary>
    public int maxadaptive = 10;
    public List<CloisonParent> toMove = new List<CloisonParent>();
    /// <summary>
    /// Set on press and cleared when a restriction is hit, so a blocked drag stays stopped until
    /// the next press.
    /// </summary>
    private bool canCalculate = false;

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnMouseDown()
    {
        toMove.Clear();
        toMove = m_Parent.m_Cloison.MutualisedMovement();
        canCalculate = true;
        base.OnMouseDown();
    }

    protected override void OnMouseDrag()
    {
        base.OnMouseDrag();
        if (canCalculate)
        {
            // Offset from the handle to the pointer, taken at the handle's camera depth.
            Vector3 md = (GetMouseAsWorldPoint(gameObject) - transform.position);

            Vector3 toProject = md.normalized;
            // Only a pointer on the handle's +right side moves the group; on the other side every
            // velocity is zeroed.
            if (Vector3.Dot(md, transform.right) > 0)
            {
                Vector3 direction = Vector3.Project(toProject, transform.right);
                // toProject is a unit vector, so this drops the move when the pointer lies almost
                // across the axis (|cos| under 0.1).
                if (direction.magnitude < 0.1)
                    direction = Vector3.zero;

                float distance = Vector3.Distance(Camera.main.WorldToScreenPoint(transform.position), Input.mousePosition);
                Vector3 vel = direction.normalized * Mathf.Clamp(distance, 0, maxadaptive) * Time.deltaTime;

                // The whole group is stopped before probing, so no body moves while restrictions
                // are tested.
                for (int i = 0; i < toMove.Count; i++)
                {
                    if (toMove[i].m_Rigidbody != null)
                        toMove[i].m_Rigidbody.velocity = Vector3.zero;
                }
                for (int i = 0; i < toMove.Count; i++)
                {
                    if (toMove[i] == null)
                        continue;

                    if (toMove[i].m_Rigidbody != null)
                    {
                        // Frees X and Z motion for the drag while rotation and height stay locked.
                        toMove[i].m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
                        toMove[i].m_Rigidbody.isKinematic = false;
                    }
                    // Temporary transform placed one probe step ahead; it is destroyed after the
                    // check.
                    GameObject testgo = new GameObject();
                    testgo.transform.position = toMove[i].transform.position;
                    testgo.transform.rotation = toMove[i].transform.rotation;
                    testgo.name = "1";
                    testgo.transform.position += vel.normalized / speed;
                    // Cloned partitions ignore the restriction result. One blocked member zeroes
                    // vel for the whole group, and later members are then probed at their current
                    // position because vel.normalized is zero.
                    if (toMove[i].CheckRestrictions(testgo.transform, m_Direction) && toMove[i].cloned == false)
                    {
                        Debug.Log("Restricted");
                        vel = Vector3.zero;
                        canCalculate = false;
                    }
                    Destroy(testgo);
                }
                if (vel != Vector3.zero)
                {

                    for (int i = 0; i < toMove.Count; i++)
                    {
                        if (toMove[i] == null)
                            continue;

                        if (toMove[i].m_Rigidbody != null)
                            toMove[i].m_Rigidbody.velocity = vel;
                        toMove[i].JonctionGestion();
                        toMove[i].AdjustLinkedCloison(false);
                        toMove[i].SetExtentionPosition();
                        toMove[i].MoveVerriereElement();
                        ObjectManager.instance.MoveObjetWithCloison(toMove[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < toMove.Count; i++)
                    {
                        if (toMove[i].m_Rigidbody != null)
                            toMove[i].m_Rigidbody.velocity = Vector3.zero;
                        // When blocked, each partition is clamped back inside its left/right
                        // limits instead of moving.
                        toMove[i].LimitLeftRightPosition(toMove[i].transform);
                        ObjectManager.instance.MoveObjetWithCloison(toMove[i]);
                    }
                }
                // Redraws the dimensions of the partition that CloisonManager holds as selected.
                CloisonManager.instance.m_SelectedCloison.CotateCloison();
            }
            else
            {
                for (int i = 0; i < toMove.Count; i++)
                {
                    if (toMove[i].m_Rigidbody != null)
                        toMove[i].m_Rigidbody.velocity = Vector3.zero;
                }
            }
        }
        // The move price is refreshed on every drag call, even when the drag is disarmed.
        CanvasManager.instance.UpdateDeplacementCloisonPrix(false);
    }

    protected override void OnMouseUp()
    { 
        for (int i = 0; i < toMove.Count; i++)
        {
            if (toMove[i] == null)
                continue;

            if (toMove[i].m_Rigidbody != null)
            {
                // Locks every position axis so the group stays where it was released.
                toMove[i].m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
                toMove[i].m_Rigidbody.isKinematic = false;
                toMove[i].m_Rigidbody.velocity = Vector3.zero;
            }
            toMove[i].LimitLeftRightPosition(toMove[i].transform);
            toMove[i].JonctionGestion();
            toMove[i].AdjustLinkedCloison(false);
            toMove[i].SetExtentionPosition();
            toMove[i].MoveVerriereElement();
            for (int j = 0; j < toMove[i].m_Jonctions.Count; j++)
            {
                // Each junction clone rebuilds its collider in a coroutine owned by this handler,
                // so the rebuild stops if this object is disabled or destroyed.
                StartCoroutine(toMove[i].m_Jonctions[j].Value._Clone.ReplaceCollision());
            }
            // Permet de générer la collider de la cloison au sol ou plafond
            for (int j = 0; j < toMove[i].m_CloisonLinked.Count; j++)
            {
                for (int x = 0; x < toMove[i].m_CloisonLinked[j]._Linked.m_Extention.Count; x++)
                {
                    StartCoroutine(toMove[i].m_CloisonLinked[j]._Linked.m_Extention[x]._Mesh.ReplaceCollision());
                    toMove[i].m_CloisonLinked[j]._Linked.m_Extention[x]._Mesh.CloneCopyCreatorState();
                }
            }
            if (toMove[i].m_Rigidbody != null)
                toMove[i].m_Rigidbody.velocity = Vector3.zero;
        }
        CloisonManager.instance.m_SelectedCloison.CotateCloison();
        base.OnMouseUp();
    }
}
