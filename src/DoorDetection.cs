/*
 * Attached to a door frame by CloisonPart.CheckEncadrement, it registers in CloisonManager's list
 * on Start and leaves it on destroy. While its furniture is mivatix_porte's selected door and is
 * of Standard or Multiple type, it tests every registered door each frame for an overlapping swing
 * area. Each door that newly overlaps is mirrored on Z and recorded as an orientation
 * modification.
 */
using System.Collections.Generic;
using UnityEngine;

public class DoorDetection : MonoBehaviour
{
    public FurnitureBehaviour m_Furniture;
    public CloisonPart m_Ouverture;
    /// <summary>
    /// Doors already mirrored for the current overlap. A door is mirrored once per continuous
    /// overlap; it is removed when it stops colliding, so a later overlap mirrors it again.
    /// </summary>
    private HashSet<DoorDetection> m_MirroredDoors = new HashSet<DoorDetection>();

    /// <summary>
    /// Reads the opening from the furniture and removes this component if either is missing.
    /// </summary>
    void Start()
    {
        m_Furniture = GetComponent<FurnitureBehaviour>();
        if (m_Furniture != null)
        {
            m_Ouverture = m_Furniture.m_DoorOuverture;
        }
        if (m_Furniture == null || m_Ouverture == null)
        {
            Destroy(this);
        }

        CloisonManager.instance.m_DoorDetectionList.Add(this);
    }

    private void Update()
    {
        if (CloisonManager.instance.mivatix_porte != null)
        {
            if (CloisonManager.instance.mivatix_porte.m_SelectedDoor != null)
            {
                if (CloisonManager.instance.mivatix_porte.m_SelectedDoor.furni != null)
                {
                    if (CloisonManager.instance.mivatix_porte.m_SelectedDoor.furni == m_Furniture)
                    {
                        switch (m_Furniture.m_PorteType)
                        {
                            case PorteType.Standard:
                            case PorteType.Multiple:
                                for (int i = 0; i < CloisonManager.instance.m_DoorDetectionList.Count; i++)
                                {
                                    var door = CloisonManager.instance.m_DoorDetectionList[i];
                                    if (CheckCollision(door))
                                    {
                                        if (!m_MirroredDoors.Add(door))
                                        {
                                            continue;
                                        }
                                        door.m_Furniture.MirrorFurnitureZ();
                                        CloisonManager.instance.mivatix_porte.AddModification(door.m_Furniture, TypeModification.Orientation);
                                        Debug.Log("detect door");
                                    }
                                    else
                                    {
                                        m_MirroredDoors.Remove(door);
                                    }
                                }
                                break;
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Each door's reference point is its local position mapped through its wall, shifted half its
    /// door space along its scaled right axis. Points farther apart than the sum of both door
    /// spaces are rejected at once. Otherwise overlap needs all four angles between the cross
    /// vectors and the other door's axes to be at most 90 degrees. A door never collides with
    /// itself.
    /// </summary>
    bool CheckCollision(DoorDetection other)
    {
        if (other == this)
        {
            return false;
        }

        var x1 = -transform.right * transform.localScale.x;
        var y1 = -transform.forward * transform.localScale.z;

        var x2 = -other.transform.right * other.transform.localScale.x;
        var y2 = -other.transform.forward * other.transform.localScale.z;

        var x1_range = m_Furniture.m_DoorOuverture.m_DoorSpace;
        var x2_range = other.m_Furniture.m_DoorOuverture.m_DoorSpace;

        var x1_point = m_Ouverture.m_CloisonParent.transform.TransformPoint(transform.localPosition) - (x1) * (x1_range/2);
        var x2_point = other.m_Ouverture.m_CloisonParent.transform.TransformPoint(other.transform.localPosition) - (x2) * (x2_range/2);

        if (Vector3.Distance(x1_point, x2_point) > (x1_range+x2_range))
        {
            return false;
        }

        var x1_point_end = x1_point + y1 * m_Ouverture.m_DoorSpace;
        var x2_point_end = x2_point + y2 * other.m_Ouverture.m_DoorSpace;

        var x1x2 = x1_point_end - x2_point;
        var x1x2_end = x2_point_end - x1_point;

        // Scene-view debug drawing of both doors' axes and the cross lines.
        Debug.DrawRay(x1_point, x1, Color.red);
        Debug.DrawRay(x1_point, y1, Color.blue);
        Debug.DrawRay(x2_point, x2, Color.magenta);
        Debug.DrawRay(x2_point, y2, Color.cyan);
        Debug.DrawLine(x2_point, x1_point_end, Color.green);
        Debug.DrawLine(x1_point, x1_point_end, Color.black);
        if (Vector3.Angle(x1x2, x2) <= 90 && Vector3.Angle(x1x2, y2) <= 90 && Vector3.Angle(x1x2_end, x1) <= 90 && Vector3.Angle(x1x2_end, y1) <= 90)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Keeps the shared list free of destroyed components.
    /// </summary>
    private void OnDestroy()
    {
        if (CloisonManager.instance.m_DoorDetectionList.Contains(this))
        {
            CloisonManager.instance.m_DoorDetectionList.Remove(this);
        }
    }
}
