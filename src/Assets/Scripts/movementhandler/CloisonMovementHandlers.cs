/*
 * Holds the drag handles and door gizmos shown over one selected partition and keeps them on it.
 * AssignCloison stores the partition and mode, snaps this object to the partition's pose and turns
 * on only the children that mode uses: the two side handles to move the partition, the centre
 * handle to move the door, or the two gizmos to flip the door. Update then follows the partition
 * every frame. When the partition has a door object, Update also turns the handle set to face
 * against the door's forward axis. The child handlers read m_Cloison and m_HandlerState from this
 * component.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloisonMovementHandlers : MonoBehaviour
{
    public HandlersMode m_Mode;
    public HandlerCloison m_Left;
    public HandlerCloison m_Right;
    public HandlerPorte m_Center;
    public GizmoSens m_GSens;
    public GizmoTirant m_GTirant;
    public GameObject m_SensParent;
    public CloisonParent m_Cloison;

    public Vector3 lastMousePos = Vector3.zero;
    /// <summary>
    /// Each child Handler copies this list reference in its Start, so every child shares one colour
    /// list.
    /// </summary>
    public List<Color> m_HandlerState = new List<Color>();

    private void Start()
    {
    }

    private void Update()
    {
        if (m_Cloison == null)
            return;

        transform.position = m_Cloison.transform.position;

        if (m_Cloison.m_DoorPart != null && m_Cloison.m_DoorPart.m_DoorObject != null)
        {
            var fb = m_Cloison.m_DoorPart.m_DoorObject;
            var right = fb.transform.right * fb.transform.localScale.x;
            var forward = fb.transform.forward * fb.transform.localScale.z;
            // The door's Z and X scales are swapped into X and Z to match the quarter turn set on
            // the next line, which aligns this frame's right axis with the door's backward axis.
            m_SensParent.transform.localScale = new Vector3(fb.transform.localScale.z, 1, fb.transform.localScale.x);
            // Rotates about world up by the signed angle from the current right axis to -forward
            // of the door; for a door facing +Z, right becomes -Z.
            transform.right = Quaternion.AngleAxis(Vector3.SignedAngle(transform.right, -fb.transform.forward, Vector3.up), Vector3.up) * transform.right;
        }
    }

    public void AssignCloison(CloisonParent cls, HandlersMode mode)
    {
        m_Cloison = cls;
        m_Mode = mode;

        // With a null partition the mode is still stored, but child visibility stays as it was.
        if (m_Cloison == null)
            return;

        transform.position = m_Cloison.transform.position;
        transform.rotation = m_Cloison.transform.rotation;

        // A mode other than these three also leaves child visibility unchanged.
        if (m_Mode == HandlersMode.CloisonDeplacement)
        {
            m_Left.gameObject.SetActive(true);
            m_Right.gameObject.SetActive(true);
            m_Center.gameObject.SetActive(false);
            m_GSens.gameObject.SetActive(false);
            m_GTirant.gameObject.SetActive(false);
        }
        else if (m_Mode == HandlersMode.PorteDeplacement)
        {
            m_Left.gameObject.SetActive(false);
            m_Right.gameObject.SetActive(false);
            m_Center.gameObject.SetActive(true);
            m_GSens.gameObject.SetActive(false);
            m_GTirant.gameObject.SetActive(false);
        }
        else if (m_Mode == HandlersMode.PorteSens)
        {
            m_Left.gameObject.SetActive(false);
            m_Right.gameObject.SetActive(false);
            m_Center.gameObject.SetActive(false);
            m_GSens.gameObject.SetActive(true);
            m_GTirant.gameObject.SetActive(true);
        }
    }
}
