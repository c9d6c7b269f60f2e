/*
 * Models one segment of a partition wall. Init builds it from its child meshes: it collects their
 * MeshUpdater components and takes the segment's start and end from their extent along local Z.
 * Each frame Update compares start, end, door space and floor offset with last-frame copies, and
 * raises the parent's m_ForceUpdate on any change. When m_NeedUpdate is set, CustomUpdate fits the
 * segment between its nearest valid neighbours in the parent's m_CloisonPartList, copies the new
 * span to adjacent and dependant parts, and pushes it into every sub-mesh. Door segments bind a
 * nearby frame object in CheckEncadrement and move it in MoveEncadrement.
 */
using UnityEngine;
using System.Collections.Generic;

public class CloisonPart : MonoBehaviour
{
    /// <summary>
    /// Set from the first child's name in Init. GetNextValidElement treats only Principale parts
    /// that are not deleted as neighbours.
    /// </summary>
    public PositionType m_PositionType;
    public PartType m_Type;

    public CloisonParent m_CloisonParent;
    public List<MeshUpdater> m_SubMesh = new List<MeshUpdater>();
    /// <summary>
    /// In CustomUpdate, Porte and Pleine parts refit each adjacent's meshes to this part's
    /// thickness and copy their span into it.
    /// </summary>
    public List<CloisonPart> m_Adjacents = new List<CloisonPart>();
    /// <summary>
    /// Parts that receive this part's start and end at the end of every CustomUpdate, whatever its
    /// type.
    /// </summary>
    public List<CloisonPart> m_Dependant = new List<CloisonPart>();

    /// <summary>
    /// Points on the parent's local Z axis. CustomUpdate zeroes x and y, so only z carries the
    /// span.
    /// </summary>
    public Vector3 m_Start = Vector3.zero;
    public Vector3 m_End = Vector3.zero;

    /// <summary>
    /// The y component picks the mode of CalculateCenter. While it is exactly zero, the next call
    /// computes a full vertex mean.
    /// </summary>
    public Vector3 m_Center;
    public float m_Height;
    public float m_FromFloor;
    /// <summary>
    /// Door width as measured in Init. Update derives m_DoorSpace from it each frame while a door
    /// object is linked.
    /// </summary>
    public float m_BaseDoorSpace;
    public float m_DoorSpace;
    public float m_Thickness;

    /// <summary>
    /// Span as loaded in Init. A deleted door collapses to the midpoint of this span.
    /// </summary>
    public Vector3 m_BeforeModifStart = Vector3.zero;
    public Vector3 m_BeforeModifEnd = Vector3.zero;

    /// <summary>
    /// Set by other code and consumed once by the next Update.
    /// </summary>
    public bool m_NeedUpdate;
    /// <summary>
    /// Values from the previous frame, used only by Update's change test.
    /// </summary>
    private Vector3 m_LastStart = Vector3.zero;
    private Vector3 m_LastEnd = Vector3.zero;
    public float m_LastFromFloor;
    public float m_LastDoorSpace;

    /// <summary>
    /// Displacement of the door frame from the floor centre recorded the first time
    /// CheckEncadrement ran.
    /// </summary>
    public Vector3 m_MouvementOffset = Vector3.zero;

    public FurnitureBehaviour m_DoorObject;
    public PorteOrientation m_DoorOrientation;

    public bool m_IsLock;
    public bool m_IsDeleted;

    public Vector3 m_DoorFloorBaseCenter = Vector3.zero;
    public Vector3 m_DoorObjectBaseCenter = Vector3.zero;

    /// <summary>
    /// Works in two modes. While m_Center.y is zero, the centre becomes the mean of every sub-mesh
    /// vertex: vertices (0,0,0) and (0,2,4) give (0,1,2). Once y is non-zero, only x and z follow
    /// the midpoint of m_Start and m_End, and y is kept.
    /// </summary>
    public void CalculateCenter()
    {
        if (m_Center.y == 0)
        {
            var mediane = Vector3.zero;
            var nbr = 0;
            for (int i = 0; i < m_SubMesh.Count; i++)
            {
                for (int a = 0; a < m_SubMesh[i].m_Vertexs.Length; a++)
                {
                    nbr++;
                    mediane += m_SubMesh[i].m_Vertexs[a];
                }
            }
            m_Center = mediane / nbr;
        }
        else
        {
            Vector3 vec = Vector3.Lerp(m_Start, m_End, 0.5f);
            vec = new Vector3(vec.x, m_Center.y, vec.z);
            m_Center = vec;
        }
    }

    /// <summary>
    /// Classifies the part by markers in the first child's name. Later checks override earlier
    /// ones, so a name holding both "_Door_" and "_Plinthe_" ends as Plinthe. If no marker matches,
    /// both type fields keep their previous values.
    /// </summary>
    public void Init(CloisonParent parent)
    {
        if (transform.GetChild(0).name.Contains("_Full_"))
        {
            m_PositionType = PositionType.Principale;
            m_Type = PartType.Pleine;
        }
        if (transform.GetChild(0).name.Contains("_Door_"))
        {
            m_PositionType = PositionType.Principale;
            m_Type = PartType.Porte;
        }
        if (transform.GetChild(0).name.Contains("_Window_"))
        {
            m_PositionType = PositionType.Secondaire;
            m_Type = PartType.Fenetre;
        }
        if (transform.GetChild(0).name.Contains("_Plinthe_"))
        {
            m_PositionType = PositionType.Adjacente;
            m_Type = PartType.Plinthe;
        }
        if (transform.GetChild(0).name.Contains("_Faience_"))
        {
            m_PositionType = PositionType.Adjacente;
            m_Type = PartType.Faience;
        }

        m_CloisonParent = parent;

        if (transform.GetChild(0).name.Contains("_Door_"))
        {
            m_CloisonParent.m_DoorPart = this;
        }

        // m_SubMesh[i] is child i, and every child is expected to carry a MeshUpdater.
        for (int i = 0; i < transform.childCount; i++)
        {
            m_SubMesh.Add(transform.GetChild(i).GetComponent<MeshUpdater>());
            m_SubMesh[i].m_CloisonPart = this;
        }

        // Coordinates come from every sub-mesh. Start and end are the minimum and maximum Z, with
        // x and y set to zero.
        var Xvalues = new List<float>();
        var Yvalues = new List<float>();
        var Zvalues = new List<float>();
        for (int i = 0; i < m_SubMesh.Count; i++)
        {
            Xvalues.AddRange(m_SubMesh[i].GetValues("x"));
            Yvalues.AddRange(m_SubMesh[i].GetValues("y"));
            Zvalues.AddRange(m_SubMesh[i].GetValues("z"));
        }

        m_BeforeModifStart = new Vector3(0, 0, Mathf.Min(Zvalues.ToArray()));
        m_BeforeModifEnd = new Vector3(0, 0, Mathf.Max(Zvalues.ToArray()));

        m_Start = new Vector3(0, 0, Mathf.Min(Zvalues.ToArray()));
        m_End = new Vector3(0, 0, Mathf.Max(Zvalues.ToArray()));

        // Height is the highest vertex Y. A door also takes its floor offset from the lowest Y,
        // and its width from the span: Z from 1.0 to 1.9 gives 0.9.
        m_Height = Mathf.Max(Yvalues.ToArray());
        if (m_Type == PartType.Porte)
        {
            m_FromFloor = Mathf.Min(Yvalues.ToArray());

            m_DoorSpace = Vector3.Distance(m_Start, m_End);
            m_BaseDoorSpace = m_DoorSpace;
        }

        // A plinth or faience keeps only what extends past the wall: twice the absolute max X
        // minus the thickness of the parent's first part. For example, 0.06 with a 0.1 wall gives
        // 0.02. If that is zero, min X is tried instead. The first list entry must already have
        // its thickness.
        if (m_Type == PartType.Plinthe || m_Type == PartType.Faience)
        {
            m_Thickness = Mathf.Abs(Mathf.Max(Xvalues.ToArray()) * 2) - m_CloisonParent.m_CloisonPartList[0].m_Thickness;
            if (m_Thickness == 0)
            {
                m_Thickness = Mathf.Abs(Mathf.Min(Xvalues.ToArray()) * 2) - m_CloisonParent.m_CloisonPartList[0].m_Thickness;
            }
        }
        else
        {
            // Assumes the geometry is symmetric about X = 0, so twice the absolute max X is the
            // full depth.
            m_Thickness = Mathf.Abs(Mathf.Max(Xvalues.ToArray()) * 2);
        }

        // m_Center is still zero at this point, so this call takes the vertex-mean path.
        CalculateCenter();

        for (int i = 0; i < m_SubMesh.Count; i++)
        {
            m_SubMesh[i].AssignVertex(m_Start, m_End);
            m_SubMesh[i].AssignHeightVertex();
        }

        // A porte_base_delete flag on the first sub-mesh marks the part as deleted and forces the
        // parent to rebuild.
        if (m_SubMesh[0].m_UserData.porte_base_delete)
        {
            Debug.Log(m_SubMesh[0].gameObject.name);
            m_IsDeleted = true;
            m_CloisonParent.m_ForceUpdate = true;
        }

        gameObject.layer = 9;
    }

    /// <summary>
    /// Recomputes the span from the current sub-mesh Z values, extending only one end by half the
    /// parent's thickness. "s" lowers the start and "e" raises the end: Z from 2 to 3 with
    /// thickness 0.1 and "e" gives 2 to 3.05. Any other string keeps the span but still rebuilds
    /// the base lists.
    /// </summary>
    public void ReasignBasValues(string toMove)
    {
        var Zvalues = new List<float>();
        for (int i = 0; i < m_SubMesh.Count; i++)
        {
            Zvalues.AddRange(m_SubMesh[i].GetValues("z"));
        }

        var Zvals = new List<float>();
        Zvals.AddRange(Zvalues);
        for (int i = 0; i < Zvalues.Count; i++)
        {
            if (toMove == "s")
            {
                Zvals[i] -= m_CloisonParent.m_Thickness/2f;
            }
            else if (toMove == "e")
            {
                Zvals[i] += m_CloisonParent.m_Thickness / 2f;
            }
        }

        if (toMove == "s")
        {
            m_Start = new Vector3(0, 0, Mathf.Min(Zvals.ToArray()));
            m_End = new Vector3(0, 0, Mathf.Max(Zvalues.ToArray()));
        }
        else if (toMove == "e")
        {
            m_Start = new Vector3(0, 0, Mathf.Min(Zvalues.ToArray()));
            m_End = new Vector3(0, 0, Mathf.Max(Zvals.ToArray()));
        }

        for (int i = 0; i < m_SubMesh.Count; i++)
        {
            m_SubMesh[i].ClearBaseList();
            m_SubMesh[i].AssignVertex(m_Start, m_End);
        }
    }

    /// <summary>
    /// With a linked frame whose type IDs contain 286, door space is 1.5 times the base: 0.8 gives
    /// 1.2.
    /// </summary>
    private void Update()
    {
        if (m_DoorObject != null)
        {
            if (m_DoorObject.m_ObjectInfo.m_TypeID.Contains(286))
            {
                m_DoorSpace = m_BaseDoorSpace + m_BaseDoorSpace / 2;
            }
            else
            {
                m_DoorSpace = m_BaseDoorSpace;
            }
            // Frame-linked objects are hidden while this part is deleted or the parent type is
            // Delete, MiVerriere or ToutVerriere.
            if (m_IsDeleted || m_CloisonParent.m_CloisonType == CloisonType.Delete || m_CloisonParent.m_CloisonType == CloisonType.MiVerriere || m_CloisonParent.m_CloisonType == CloisonType.ToutVerriere)
            {
                for (int i = 0; i < m_DoorObject.linkedObj.Count; i++)
                {
                    m_DoorObject.linkedObj[i].gameObject.SetActive(false);
                }
            }
        }

        // Any change since the last frame forces a parent rebuild. This includes the door-space
        // change made just above, so it takes effect in the same frame.
        if (m_LastStart != m_Start || m_LastEnd != m_End || m_LastDoorSpace != m_DoorSpace || m_LastFromFloor != m_FromFloor)
        {
            m_CloisonParent.m_ForceUpdate = true;
        }

        m_LastStart = m_Start;
        m_LastEnd = m_End;
        m_LastDoorSpace = m_DoorSpace;
        m_LastFromFloor = m_FromFloor;

        // After CustomUpdate, the part deactivates itself if the first sub-mesh's user data is not
        // visible.
        if (m_NeedUpdate)
        {
            CustomUpdate();
            if (!m_SubMesh[0].m_UserData.visible)
            {
                gameObject.SetActive(false);
            }
            m_NeedUpdate = false;
        }
    }

    /// <summary>
    /// For a door part without a frame, finds the nearest ObjectManager object with type ID 284
    /// within half the base door space of the door's floor-level centre. A 0.9 door searches a 0.45
    /// radius. If nothing is found, it returns without binding.
    /// </summary>
    public void CheckEncadrement()
    {
        CalculateCenter();
        if (m_DoorObject == null && m_Type == PartType.Porte)
        {
            Vector3 wVec = m_CloisonParent.transform.TransformPoint(new Vector3(m_Center.x, 0, m_Center.z));
            // Captured only the first time, so m_MouvementOffset is always measured from the first
            // position.
            if (m_DoorFloorBaseCenter == Vector3.zero)
            {
                m_DoorFloorBaseCenter = wVec;
            }
            FurnitureBehaviour closest = null;

            float dist = m_BaseDoorSpace / 2;
            for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
            {
                float linedist = Vector3.Distance(ObjectManager.instance.m_ObjectsInfo[i].gameObject.transform.position, wVec);
                if (linedist < dist)
                {
                    if (ObjectManager.instance.m_ObjectsInfo[i].m_ObjectInfo.m_TypeID.Contains(284))
                    {
                        dist = linedist;
                        closest = ObjectManager.instance.m_ObjectsInfo[i];
                    }
                }
            }

            if (closest == null)
            {
                return;
            }

            m_DoorObject = closest;
            // The frame's m_DoorOuverture is set before DoorDetection is added, because that
            // component reads it in its Start.
            m_DoorObject.m_DoorOuverture = this;
            m_DoorObjectBaseCenter = m_DoorObject.transform.position;
            m_DoorObject.m_BaseScale = m_DoorObject.transform.localScale;
            m_DoorObject.transform.SetParent(m_CloisonParent.transform);
            m_DoorObject.m_CanChangeConstrain = false;
            m_DoorObject.gameObject.AddComponent<DoorDetection>();

            closest.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        }
    }

    /// <summary>
    /// Places the frame at the door centre at floor level in world space. It uses the last computed
    /// m_Center, so CustomUpdate refreshes the centre first.
    /// </summary>
    public void MoveEncadrement()
    {
        if (m_DoorObject != null && m_Type == PartType.Porte)
        {
            Vector3 wVec = m_CloisonParent.transform.TransformPoint(new Vector3(m_Center.x, 0, m_Center.z));
            m_MouvementOffset = wVec - m_DoorFloorBaseCenter;
            m_DoorObject.transform.position = wVec;
           
        }
    }

    public bool allowDoubleLength;

    /// <summary>
    /// True when twice the parent door part's space is strictly shorter than the wall. A 0.9 door
    /// on a 2.0 wall gives true, since 1.8 &lt; 2.0; a 1.0 door gives false. The parent must have a
    /// door part.
    /// </summary>
    public bool AllowDoubleLengthDoor()
    {
        if (m_CloisonParent.m_DoorPart.m_DoorSpace*2 < m_CloisonParent.m_CurrentLength)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Dry run of CustomUpdate's door placement, using copies of start and end. It returns true if
    /// any parent dependant object's wall-local Z lies strictly inside that span. Type IDs are
    /// checked on nextObj, porte_canmove false also locks, and m_IsLock is never written. Non-door
    /// parts test their own span.
    /// </summary>
    public bool isObjectIsOnOuverture(ObjectDIVE nextObj)
    {
        CalculateCenter();
        var prevCloison = m_CloisonParent.m_CloisonPartList[GetNextValidElement(-1)];
        var nextCloison = m_CloisonParent.m_CloisonPartList[GetNextValidElement(1)];

        // Each side gets a 0.02 margin. The parent's offsets are added while the door part is
        // intact. When double length is allowed and the type is 269 or 270, the full door space
        // goes to the side the frame's scaled right axis faces relative to wall forward.
        float startOffsetNoCollide = 0.02f;
        float endOffsetNoCollide = 0.02f;
        if (m_CloisonParent.m_DoorPart != null && m_CloisonParent.m_DoorPart.m_DoorObject != null)
        {
            var doorCloison = m_CloisonParent.m_DoorPart;
            var doorEncad = doorCloison.m_DoorObject;

            if (!doorCloison.m_IsDeleted)
            {
                startOffsetNoCollide += m_CloisonParent.m_StartOffsetNoCollide;
                endOffsetNoCollide += m_CloisonParent.m_EndOffsetNoCollide;
                // The result is stored in allowDoubleLength as well as tested.
                if (allowDoubleLength = AllowDoubleLengthDoor())
                {
                    if (nextObj.m_TypeID.Contains(269) || nextObj.m_TypeID.Contains(270))
                    {
                        var cross = doorEncad.transform.right * doorEncad.transform.localScale.x;
                        var crossdepth = doorEncad.transform.forward * doorEncad.transform.localScale.z;
                        if (Vector3.Angle(cross, m_CloisonParent.transform.forward) < 90)
                        {
                            endOffsetNoCollide += doorCloison.m_DoorSpace;
                        }
                        else
                        {
                            startOffsetNoCollide += doorCloison.m_DoorSpace;
                        }
                    }
                }
            }
        }

        var tmpStart = m_Start;
        var tmpEnd = m_End;
        if (m_Type == PartType.Porte)
        {
            var nolock = false;

            // Example: wall 0.9, door 0.9, margins 0.02 give 0.9 < 0.94, so the door is pinned to
            // the end.
            if (!m_SubMesh[0].m_UserData.porte_canmove || m_CloisonParent.m_CurrentLength < m_DoorSpace + startOffsetNoCollide + endOffsetNoCollide)
            {
                nolock = true;
            }
            if (!nolock && m_DoorObject != null)
            {
                Debug.Log("Enter");
                // Keeps the door at least the start margin past the previous part's start, then
                // slides it back if it overshoots the next part's end. With previous start 0, door
                // 0.9 and margin 0.02, a start of -0.1 becomes 0.02..0.92.
                if (tmpStart.z < prevCloison.m_Start.z + startOffsetNoCollide)
                {
                    tmpStart = prevCloison.m_Start + new Vector3(0, 0, startOffsetNoCollide);
                }
                tmpEnd.z = tmpStart.z + m_DoorSpace;
                if (tmpEnd.z > nextCloison.m_End.z - endOffsetNoCollide)
                {
                    tmpStart.z = nextCloison.m_End.z - endOffsetNoCollide - m_DoorSpace;
                    tmpEnd.z = tmpStart.z + m_DoorSpace;
                }
            }
            else if (nolock)
            {
                tmpStart.z = nextCloison.m_End.z - endOffsetNoCollide - m_DoorSpace;
                tmpEnd.z = tmpStart.z + m_DoorSpace;
            }
        }

        // Every dependant needs a MovementBehaviour. Its wall-local position is refreshed before
        // the comparison.
        for (int i = 0; i < m_CloisonParent.m_DependantObject.Count; i++)
        {
            var mvb = m_CloisonParent.m_DependantObject[i].GetComponent<MovementBehaviour>();
            mvb.CalculateLocalByCloison();
            if (mvb.m_LocalByCloison.z > tmpStart.z && mvb.m_LocalByCloison.z < tmpEnd.z)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs in order: neighbour lookup, margins, door placement, full-wall fitting, flattening to
    /// Z, propagation, then mesh rebuild and frame move. Neighbours are the nearest Principale
    /// parts that are not deleted, or this part itself if there are none.
    /// </summary>
    public void CustomUpdate()
    {
        CalculateCenter();

        var prevCloison = m_CloisonParent.m_CloisonPartList[GetNextValidElement(-1)];
        var nextCloison = m_CloisonParent.m_CloisonPartList[GetNextValidElement(1)];

        // Move Part
        // Door - Fenetre

        float startOffsetNoCollide = 0.02f;
        float endOffsetNoCollide = 0.02f;
        if (m_CloisonParent.m_DoorPart != null && m_CloisonParent.m_DoorPart.m_DoorObject != null)
        {
            var doorCloison = m_CloisonParent.m_DoorPart;
            var doorEncad = doorCloison.m_DoorObject;

            if (!doorCloison.m_IsDeleted)
            {
                startOffsetNoCollide += m_CloisonParent.m_StartOffsetNoCollide;
                endOffsetNoCollide += m_CloisonParent.m_EndOffsetNoCollide;

                if (allowDoubleLength = AllowDoubleLengthDoor())
                {
                    if (doorEncad.m_ObjectInfo.m_TypeID.Contains(269) || doorEncad.m_ObjectInfo.m_TypeID.Contains(270))
                    {
                        var cross = doorEncad.transform.right * doorEncad.transform.localScale.x;
                        var crossdepth = doorEncad.transform.forward * doorEncad.transform.localScale.z;
                        if (Vector3.Angle(cross, m_CloisonParent.transform.forward) < 90)
                        {
                            endOffsetNoCollide += doorCloison.m_DoorSpace;
                        }
                        else
                        {
                            startOffsetNoCollide += doorCloison.m_DoorSpace;
                        }
                    }
                }
            }
        }
        if (m_Type == PartType.Porte)
        {
            // Once set, m_IsLock is never cleared here. A locked door is pinned against the next
            // part's end minus the margin.
            if (m_CloisonParent.m_CurrentLength < m_DoorSpace + startOffsetNoCollide + endOffsetNoCollide)
            {
                m_IsLock = true;
            }
            if (!m_IsLock && m_DoorObject != null)
            {
                if (m_Start.z < prevCloison.m_Start.z + startOffsetNoCollide)
                {
                    m_Start = prevCloison.m_Start + new Vector3(0, 0, startOffsetNoCollide);
                }
                m_End.z = m_Start.z + m_DoorSpace;
                if (m_End.z > nextCloison.m_End.z - endOffsetNoCollide)
                {
                    m_Start.z = nextCloison.m_End.z - endOffsetNoCollide - m_DoorSpace;
                    m_End.z = m_Start.z + m_DoorSpace;
                }
            }
            else if (m_IsLock)
            {
                m_Start.z = nextCloison.m_End.z - endOffsetNoCollide - m_DoorSpace;
                m_End.z = m_Start.z + m_DoorSpace;
            }
            // A deleted door collapses to zero length at its original midpoint: 1..2 becomes
            // 1.5..1.5.
            if (m_IsDeleted)
            {
                m_Start = Vector3.Lerp(m_BeforeModifStart, m_BeforeModifEnd, 0.5f);
                m_End = Vector3.Lerp(m_BeforeModifStart, m_BeforeModifEnd, 0.5f);
            }
            
            // Adjacents are refit to this thickness using their own current X extents and take the
            // door span. Faience also follows the door's floor offset.
            for (int i = 0; i < m_Adjacents.Count; i++)
            {
                var xTampon = new List<float>();
                for (int z = 0; z < m_Adjacents[i].m_SubMesh.Count; z++)
                {
                    xTampon.AddRange(m_Adjacents[i].m_SubMesh[z].GetValues("x"));
                }
                var minX = Mathf.Min(xTampon.ToArray());
                var maxX = Mathf.Max(xTampon.ToArray());

                for (int z = 0; z < m_Adjacents[i].m_SubMesh.Count; z++)
                {
                    m_Adjacents[i].m_SubMesh[z].ReplaceAdjFromThick(m_Thickness, minX, maxX);
                }
                if (m_Adjacents[i].m_Type == PartType.Faience)
                {
                    m_Adjacents[i].m_FromFloor = m_FromFloor;
                }

                m_Adjacents[i].m_Start = m_Start;
                m_Adjacents[i].m_End = m_End;
            }
        }
        // The first list entry takes its end from the next valid part. The last valid part, which
        // is its own next valid element, takes its start from the previous part. Middle parts take
        // both. The ends change only when more than one part is valid.
        if(m_Type == PartType.Pleine)
        {
            if (m_CloisonParent.m_CloisonPartList.IndexOf(this) == 0)
            {
                if(m_CloisonParent.GetCountValid() > 1)
                {
                    m_End = nextCloison.m_Start;
                }
            }
            else if (m_CloisonParent.m_CloisonPartList.IndexOf(this) == GetNextValidElement(1))
            {
                if (m_CloisonParent.GetCountValid() > 1)
                {
                    m_Start = prevCloison.m_End;
                }
            }
            else
            {
                m_Start = prevCloison.m_End;
                m_End = nextCloison.m_Start;
            }
            // Unless the parent is cloned, the first part is kept at least the start margin long
            // and the last at least the end margin. For example, 0..0.01 becomes 0..0.02. A
            // reversed span is collapsed to one point.
            if (!m_CloisonParent.cloned)
            {
                if (m_CloisonParent.m_CloisonPartList.IndexOf(this) == 0)
                {
                    if (m_End.z - startOffsetNoCollide < m_Start.z)
                    {
                        m_End = m_Start + new Vector3(0, 0, startOffsetNoCollide);
                    }
                }
                else if (m_CloisonParent.m_CloisonPartList.IndexOf(this) == GetNextValidElement(1))
                {
                    if (m_Start.z + endOffsetNoCollide > m_End.z)
                    {
                        m_Start = m_End - new Vector3(0, 0, endOffsetNoCollide);
                    }
                }

                if (m_Start.z > m_End.z) m_Start = m_End;
                if (m_End.z < m_Start.z) m_End = m_Start;
            }

            for (int i = 0; i < m_Adjacents.Count; i++)
            {
                var xTampon = new List<float>();
                for (int z = 0; z < m_Adjacents[i].m_SubMesh.Count; z++)
                {
                    xTampon.AddRange(m_Adjacents[i].m_SubMesh[z].GetValues("x"));
                }
                var minX = Mathf.Min(xTampon.ToArray());
                var maxX = Mathf.Max(xTampon.ToArray());

                for (int z = 0; z < m_Adjacents[i].m_SubMesh.Count; z++)
                {
                    m_Adjacents[i].m_SubMesh[z].ReplaceAdjFromThick(m_Thickness, minX, maxX);
                }
                m_Adjacents[i].m_Start = m_Start;
                m_Adjacents[i].m_End = m_End;
            }
        }
        // Drops x and y so that dependants and sub-meshes receive a pure Z span.
        m_Start = new Vector3(0, 0, m_Start.z);
        m_End = new Vector3(0, 0, m_End.z);

        for (int i = 0; i < m_Dependant.Count; i++)
        {
            m_Dependant[i].m_Start = m_Start;
            m_Dependant[i].m_End = m_End;
        }

        // Change mesh
        var hasHeightNeedApply = false;
        // Every sub-mesh is repositioned, thickened (except plinth or faience), height-adjusted
        // and flagged for update. Only ApplyHeight results up to the first true are kept.
        for (int i = 0; i < m_SubMesh.Count; i++)
        {
            m_SubMesh[i].SetVertexNewPos(m_Start, m_End);
            if (m_Type != PartType.Plinthe && m_Type != PartType.Faience)
            {
                m_SubMesh[i].ApplyThickness();
            }

            if(hasHeightNeedApply == false)
            {
                hasHeightNeedApply = m_SubMesh[i].ApplyHeight();
            }
            else
            {
                m_SubMesh[i].ApplyHeight();
            }

            m_SubMesh[i].update = true;
        }

        // The frame is shown only if some sub-mesh reported true from ApplyHeight and the part is
        // not deleted.
        if (m_IsDeleted && m_DoorObject != null)
        {
            hasHeightNeedApply = false;
        }
        if (m_DoorObject != null)
        {
            m_DoorObject.gameObject.SetActive(hasHeightNeedApply);
        }

        // The centre is recomputed after the span changes so the frame follows the new midpoint.
        CalculateCenter();
        MoveEncadrement();
    }
    
    /// <summary>
    /// Returns the index of the nearest Principale, non-deleted part after this one (positive
    /// direction) or before it (negative direction). If there is none, or direction is zero, it
    /// returns its own index. For [Full, Window, Door], Full with +1 gives 2.
    /// </summary>
    public int GetNextValidElement(int direction)
    {
        if (direction > 0)
        {
            for (int i = m_CloisonParent.m_CloisonPartList.IndexOf(this) + 1; i < m_CloisonParent.m_CloisonPartList.Count; i++)
            {
                if (m_CloisonParent.m_CloisonPartList[i].m_PositionType == PositionType.Principale && !m_CloisonParent.m_CloisonPartList[i].m_IsDeleted)
                {
                    return i;
                }
            }
        }
        if (direction < 0)
        {
            for (int i = m_CloisonParent.m_CloisonPartList.IndexOf(this) - 1; i >= 0; i--)
            {
                if (m_CloisonParent.m_CloisonPartList[i].m_PositionType == PositionType.Principale && !m_CloisonParent.m_CloisonPartList[i].m_IsDeleted)
                {
                    return i;
                }
            }
        }
        return m_CloisonParent.m_CloisonPartList.IndexOf(this);
    }

    /// <summary>
    /// Destroys the materials saved by ApplyEmissive and their main textures.
    /// </summary>
    private void OnDestroy()
    {
        for (int i = materials.Count - 1; i >= 0; i--)
        {
            Destroy(materials[i].mainTexture);
            Destroy(materials[i]);
        }
    }

    public List<Material> materials = new List<Material>();
    /// <summary>
    /// Off desktop, saves each renderer's instance material, then swaps in m_OkayMaterial. On
    /// desktop, turns on emission with green 0.7 scaled by 2 to the power of the intensity.
    /// </summary>
    public void ApplyEmissive()
    {
        MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        if (!LoadingManager.instance.m_IsDesktop)
        {
            materials.Clear();
            for (int i = 0; i < renderers.Length; i++)
            {
                materials.Add(renderers[i].material);
            }
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].material = MaterialManager.instance.m_OkayMaterial;
            }
        }
        else
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].material.EnableKeyword("_EMISSION");
                float intensity = 0.58309996f;
                Color baseCol = new Color(0, 0.7f, 0);
                Color finalCol = baseCol * Mathf.Pow(2, intensity);
                renderers[i].material.SetColor("_EmissionColor", finalCol);
            }
        }
    }
    /// <summary>
    /// Restores by index, so the child renderers must match those ApplyEmissive saw, and off
    /// desktop ApplyEmissive must have run first. On desktop, emission is turned off and set to
    /// black.
    /// </summary>
    public void DisableLightEmissive()
    {
        MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        if (!LoadingManager.instance.m_IsDesktop)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].material = materials[i];
            }
        }
        else
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].material.DisableKeyword("_EMISSION");
                Color finalCol = Color.black;
                renderers[i].material.SetColor("_EmissionColor", finalCol);
            }
        }
    }

    /// <summary>
    /// Sets only the start. Update notices the change on the next frame and forces a parent
    /// rebuild.
    /// </summary>
    public void SetPartStartPosition(Vector3 wantedPos)
    {
        m_Start = wantedPos;
    }
}
