/*
 * Base class for draggable handles placed under a CloisonMovementHandlers. Start finds that parent
 * and shares its colour list. Pressing a handle marks it selected and turns off the main camera's
 * orbit control and rotation, so a drag is not read as a camera move. Releasing it clears the
 * partition's rigidbody velocity and turns orbiting back on. Subclasses override the mouse
 * callbacks, call these base versions and use GetMouseAsWorldPoint to turn the pointer into a
 * world point.
 */
using System.Collections.Generic;
using UnityEngine;

public class Handler : MonoBehaviour
{
    public HandlersMode m_Mode;
    public MovementDirection m_Direction;
    public bool m_IsSelected = false;
    public List<Color> m_HandlerState = new List<Color>();

    public CloisonMovementHandlers m_Parent;

    private MeshRenderer m_Renderer;

    protected virtual void Start()
    {
        // Searches this object and its ancestors; the next line reads from the result, so a handle
        // with no such parent fails here.
        m_Parent = GetComponentInParent<CloisonMovementHandlers>();
        m_HandlerState = m_Parent.m_HandlerState;
        m_Renderer = GetComponent<MeshRenderer>();
    }

    protected virtual void OnMouseDown()
    {
        m_IsSelected = true;
        Camera.main.GetComponent<elronor.OrbitControls>().isEnable = false;
        Camera.main.GetComponent<elronor.OrbitControls>().enableRotate = false;
    }

    protected virtual void OnMouseDrag()
    {
    }

    protected virtual void OnMouseUp()
    {
        m_IsSelected = false;
        // Stops any motion the drag left on the partition's body; this needs m_Cloison to be set
        // and to carry a Rigidbody.
        m_Parent.m_Cloison.GetComponent<Rigidbody>().velocity = Vector3.zero;
        Camera.main.GetComponent<elronor.OrbitControls>().isEnable = true;
        Camera.main.GetComponent<elronor.OrbitControls>().MouseUpEvent();
        Camera.main.GetComponent<elronor.OrbitControls>().enableRotate = true;
    }

    protected Vector3 GetMouseAsWorldPoint(GameObject go)
    {
        Vector3 mousePoint = Vector3.zero;
        // Non-desktop builds read the first touch, so a touch must be active during the call.
        if (LoadingManager.instance.m_IsDesktop)
        {
            mousePoint = Input.mousePosition;
        }
        else
        {
            var pos = Input.GetTouch(0).position;
            mousePoint = new Vector3(pos.x, pos.y, 0);
        }

        // Takes go's depth from the camera, so the pointer is turned into a world point at the
        // same camera depth as go.
        mousePoint.z = Camera.main.WorldToScreenPoint(go.transform.position).z;
        return Camera.main.ScreenToWorldPoint(mousePoint);
    }
}
