/*
 * Writes a console message whenever the object it is attached to starts or stops a collision or
 * trigger contact, and holds a SnapToWall reference.
 */
using UnityEngine;

public class ChildColliderScript : MonoBehaviour
{
    public SnapToWall m_ParentCollision;

    private void OnCollisionEnter(Collision collision)
    {
        Debug.Log("Collide Enter");
    }

    private void OnCollisionExit(Collision collision)
    {
        Debug.Log("Collide Exit");
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("Trigger Enter");
    }

    private void OnTriggerExit(Collider other)
    {
        Debug.Log("Trigger Exit");
    }
}
