/*
 * Manages one movable wall built from child mesh parts. Start groups the children into CloisonPart
 * objects, records the wall's base start and end points, and registers the wall with
 * CloisonManager. Each frame, CustomUpdate drives a rigidbody toward the `movement` target and
 * drags the ends of perpendicular linked walls along. Linked walls then create, move or delete
 * "jonction" clones of themselves that fill gaps opened along this wall. The same frame refreshes
 * part thickness, glass panels and floors. Links found by end-point proximity also feed room
 * pathfinding, move-restriction checks and raycast dimensioning. Clones are instances of this same
 * class, reshaped by PrepareClone.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using elronor;

public class CloisonParent : MonoBehaviour
{
    /// <summary>
    /// Serializable value bundle tying one vertex index of a floor MeshUpdater to a direction and a
    /// ratio; it is filled only through its constructor.
    /// </summary>
    [System.Serializable]
    public struct LinkFloor
    {
        public int _VertexIndex;
        public MeshUpdater _Floor;
        public Vector3 _DirFromStart;
        public float _Ratio;

        public LinkFloor(int vertex, MeshUpdater floor,Vector3 dir,float ratio)
        {
            _VertexIndex = vertex;
            _Floor = floor;
            _DirFromStart = dir;
            _Ratio = ratio;
        }
    }
    /// <summary>
    /// Describes a contact between this wall (_This) and a neighbour (_Linked): which end of each
    /// touches, and whether the two are parallel or perpendicular. It is a class, so list lookups
    /// such as IsJonctionExist and m_CloisonLinked.Contains compare by reference.
    /// </summary>
    [System.Serializable]
    public class LinkCloison
    {
        /// <summary>
        /// End of a wall that touches the other wall; None is used only by the sentinel links that
        /// FindCloisonPath builds for its start and target.
        /// </summary>
        public enum LinkedBy
        {
            Start,
            End,
            None
        }

        /// <summary>
        /// Set by FindCloisonAround from the angle between the two walls' forward axes; None when
        /// the angle falls in neither tolerance band.
        /// </summary>
        public enum OrientationType
        {
            Perpendiculaire,
            Parallele,
            None
        }

        public CloisonParent _This;
        public CloisonParent _Linked;
        public LinkedBy _ThisBy;
        public LinkedBy _By;
        public OrientationType _Type;

        /// <summary>
        /// Back-pointer written by FindCloisonPath while it explores, and walked by RetracePath to
        /// rebuild the route.
        /// </summary>
        public CloisonParent.LinkCloison parentT;
        public LinkCloison(CloisonParent thisC, CloisonParent linked, LinkedBy thisBy, LinkedBy by, OrientationType type)
        {
            _This = thisC;
            _Linked = linked;
            _ThisBy = thisBy;
            _By = by;
            _Type = type;
        }
    }
    /// <summary>
    /// Pairs the link that opened a gap with the clone wall created to fill it; lists hold it as a
    /// nullable so IsJonctionExist can return null for "not found".
    /// </summary>
    [System.Serializable]
    public struct Jonction
    {
        public LinkCloison _Link;
        public CloisonParent _Clone;
        public Jonction(LinkCloison link, CloisonParent cloned)
        {
            _Link = link;
            _Clone = cloned;
        }
    }
    /// <summary>
    /// Extension record kept twice: on the wall that was cloned (m_Extention) and on the moving
    /// wall that caused the clone (m_AttachedExtention). _LinkPos tells which end of the owner the
    /// clone sits at.
    /// </summary>
    [System.Serializable]
    public class CloisonExtention
    {
        public CloisonParent _Mesh;
        public LinkCloison.LinkedBy _LinkPos;
        public CloisonParent _OrderedBy;
        public CloisonParent _Creator;
        public CloisonParent _OtherLink;
        public CloisonExtention(CloisonParent mesh, LinkCloison.LinkedBy link,CloisonParent orderedBy,CloisonParent creator,CloisonParent otherLink)
        {
            _Mesh = mesh;
            _LinkPos = link;
            _OrderedBy = orderedBy;
            _Creator = creator;
            _OtherLink = otherLink;
        }
    }

    /// <summary>
    /// One group of modification flags copied from user data; LateStart builds three groups: two
    /// glass flags, then base/sound/reinforced flags, then one half-height flag.
    /// </summary>
    public class CloisonTypeAssociation
    {
        public List<bool> m_Associated = new List<bool>();
    }

    /// <summary>
    /// Filled only in LateStart and only when a UserDataBehaviour is present, always with three
    /// entries in the order above.
    /// </summary>
    public List<CloisonTypeAssociation> m_TypeAssociation = new List<CloisonTypeAssociation>();
    /// <summary>
    /// Built by ReparentParts in child order, so index 0 is the first group of children;
    /// PrepareClone replaces it with a shorter list for clones.
    /// </summary>
    public List<CloisonPart> m_CloisonPartList = new List<CloisonPart>();

    public List<FurnitureBehaviour> m_ContactFurniture;

    public CloisonType m_CloisonType;
    public MovementDirection m_Movement;

    public ColorState m_State;

    /// <summary>
    /// Neighbours whose ends touch this wall, rebuilt from scratch by FindCloisonAround;
    /// CheckJonctions drops entries whose wall has been destroyed.
    /// </summary>
    public List<LinkCloison> m_CloisonLinked = new List<LinkCloison>();
    /// <summary>
    /// Gap-filling clones this wall created for its links, at most one per link, looked up by link
    /// reference.
    /// </summary>
    public List<Jonction?> m_Jonctions = new List<Jonction?>();
    /// <summary>
    /// Jonctions handed over by other walls' UnDoJunction; RemoveOldJunctions destroys them all
    /// once this wall is back at its base position.
    /// </summary>
    public List<Jonction?> m_OldJonctions = new List<Jonction?>();

    public bool m_IsLoaded = false;



    /// <summary>
    /// Clones owned by this wall; CustomUpdate prunes entries whose mesh has been destroyed and
    /// pushes this wall's thickness onto the rest.
    /// </summary>
    public List<CloisonExtention> m_Extention = new List<CloisonExtention>();

    /// <summary>
    /// Clones found at the start and end of this wall by CalculateStartEndExtention; ManageVerriere
    /// extends the glass span to their far ends.
    /// </summary>
    public CloisonParent extentionStart, extentionEnd;

    /// <summary>
    /// First and last principal parts. Their m_Start and m_End, in this wall's local space, are the
    /// wall end points used throughout.
    /// </summary>
    public CloisonPart m_StartPart, m_EndPart;

    public CloisonPart m_DoorPart;

    public Rigidbody m_Rigidbody;
    /// <summary>
    /// For a clone: the wall it was instantiated from, and the moving wall whose CheckJonctions
    /// call created it.
    /// </summary>
    public CloisonParent whoCreatedMe;
    public CloisonParent whoGiveOrder;

    /// <summary>
    /// Clones created on other walls because this wall moved; MoveCloison refreshes their floors
    /// and labels when the move ends.
    /// </summary>
    public List<CloisonExtention> m_AttachedExtention = new List<CloisonExtention>();
    /// <summary>
    /// Route produced by the last successful FindCloisonPath; m_InitialRoomLink keeps a copy of the
    /// first route and is never refilled once non-empty.
    /// </summary>
    public List<LinkCloison> m_RoomLink = new List<LinkCloison>();
    public List<LinkCloison> m_InitialRoomLink = new List<LinkCloison>();

    public bool haveOpenSide = false;

    /// <summary>
    /// World position at Start, or at PrepareClone for clones. Offsets, snapping, amplitude limits
    /// and the return-to-base test are all measured from it.
    /// </summary>
    public Vector3 m_BasePosition;

    /// <summary>
    /// Overwritten every CustomUpdate with thickness + 0.05; FindCloisonAround subtracts 0.02 from
    /// it to get its contact radius.
    /// </summary>
    public float m_DetectionDistance = 0.11f;

    /// <summary>
    /// True only until the first Start. Unity's Instantiate copies it as false, so copies made
    /// later take the clone branch of Start.
    /// </summary>
    public bool once = true;

    /// <summary>
    /// Local end points and world direction captured once at Start; linked walls are re-snapped
    /// from these base points, not from their current ones.
    /// </summary>
    public Vector3 m_BaseStartPos, m_BaseEndPos;
    public Vector3 m_BaseDirection;

    /// <summary>
    /// Refreshed every CustomUpdate after the movement step, in local and in world space;
    /// CotateCloison reads the world pair.
    /// </summary>
    public Vector3 m_CurrentStartPos;
    public Vector3 m_CurrentEndPos;
    public Vector3 m_CurrentWorldStartPos;
    public Vector3 m_CurrentWorldEndPos;

    /// <summary>
    /// Distances found by CotateCloison on each side; they stay 999999 when no ray hits.
    /// </summary>
    public float m_LeftCotation;
    public float m_RightCotation;

    /// <summary>
    /// Wall hit at the shortest distance on each side; CheckIfObjectIsCrush needs both of them to
    /// be set.
    /// </summary>
    public CloisonParent m_LeftCotationCloison;
    public CloisonParent m_RightCotationCloison;


    /// <summary>
    /// Floors touching this wall, rebuilt by GetDirectFloor and pushed to CloisonManager for
    /// refresh after each movement step.
    /// </summary>
    public List<MeshUpdater> m_DirectFloor = new List<MeshUpdater>();

    /// <summary>
    /// Snapshot of the first non-empty floor list; GetDirectFloor fills it only while it is empty,
    /// and clones inherit their caller's floors here.
    /// </summary>
    public List<MeshUpdater> m_BaseDirectFloor = new List<MeshUpdater>();

    /// <summary>
    /// World-space target for a move; zero means no move is pending, and MoveCloison resets it to
    /// zero on arrival.
    /// </summary>
    public Vector3 movement = Vector3.zero;

    public float m_BaseLength;
    public float m_CurrentLength;

    /// <summary>
    /// Default height, replaced in LateStart by the user data base height clamped to its min and
    /// max.
    /// </summary>
    public float m_Height = 3f;

    public Vector3 m_PositionOffset;
    public bool m_IsMaster;

    /// <summary>
    /// Position at the end of the previous CustomUpdate; the difference from it gives this frame's
    /// motion direction.
    /// </summary>
    public Vector3 m_LastParentMovement;

    /// <summary>
    /// Spawned glass panels, jambs and top pieces. They are parented outside this wall, so
    /// MoveVerriereElement must move them explicitly.
    /// </summary>
    public List<GameObject> m_VerriereObject = new List<GameObject>();

    /// <summary>
    /// World positions at the left and right amplitude limits, computed in LateStart from the base
    /// position.
    /// </summary>
    public Vector3 m_MaxLeftPos = Vector3.zero, m_MaxRightPos = Vector3.zero;

    /// <summary>
    /// Forces the part refresh in the next CustomUpdate even when the wall did not move; that
    /// refresh also restarts the collider rebuild and clears the flag.
    /// </summary>
    public bool m_ForceUpdate;

    /// <summary>
    /// Crush flags are raised by CheckIfObjectIsCrush and cleared by Restricted, which reads them
    /// once.
    /// </summary>
    public bool m_Collinding;
    public bool m_BlockRight;
    public bool m_BlockLeft;

    public List<MovementBehaviour> m_DependantObject = new List<MovementBehaviour>();

    public bool m_CrushObjectLeft;
    public bool m_CrushObjectRight;
    /// <summary>
    /// Raised by CheckHitDoor; this class only ever sets it to true.
    /// </summary>
    public bool m_CollideDoor;

    public bool m_UpdateAdj;

    public bool debug;
    /// <summary>
    /// Set in the clone branch of Start. CustomUpdate stops early while cloned is set and
    /// cloneIsValid, which PrepareClone sets at its end, is not.
    /// </summary>
    public bool cloned;

    public bool cloneIsValid;

    public bool findpath;

    public int numberOfMovement;

    public UserDataBehaviour m_UserData;

    public bool m_IsSelected = false;

    public bool m_IsLock;

    /// <summary>
    /// Path cost that FindCloisonPath writes on a wall when it is reached as a neighbour; it is
    /// used to sort neighbours and is added onto the next hop.
    /// </summary>
    public int cost;

    /// <summary>
    /// Copied from user data; perpendicular gaine neighbours are not stretched by ExtendByMovement
    /// and limit movement in Restricted.
    /// </summary>
    public bool m_IsGaine;


    /// <summary>
    /// Deferred requests: each is cleared before its DeleteWall call in CustomUpdate, so the
    /// request runs once.
    /// </summary>
    public bool m_NeedDelete;
    public bool m_NeedUp;

    /// <summary>
    /// m_Thickness sizes principal and secondary parts, m_AdjThickness sizes adjacent parts; both
    /// are clamped to user data bounds during the part refresh.
    /// </summary>
    public float m_Thickness;
    public float m_AdjThickness;


    public bool m_HaveFaience;

    /// <summary>
    /// Half thickness of the thickest perpendicular neighbour at each end, recomputed every five
    /// seconds by LongUpdate.
    /// </summary>
    public float m_StartOffsetNoCollide;
    public float m_EndOffsetNoCollide;

    public int existIn;

    public bool redolink;
    private bool debugcreate;
    /// <summary>
    /// Height recorded at the last ChangeCloisonType call.
    /// </summary>
    private float lastHeight;

    // Use this for initialization
    void Start()
    {
        // once is already false only in a copy made by Instantiate after the source's Start, so
        // this object is a clone. It marks itself and rebuilds colliders; PrepareClone, called by
        // its creator, does the rest of the set-up.
        if (!once)
        {
            cloned = true;
            StartCoroutine(ReplaceCollision());
            return;
        }
        // Cleared before anything else so that any later Instantiate of this wall copies the false
        // value.
        once = false;
        m_BasePosition = transform.position;
        // ReparentParts fills m_CloisonPartList, so it must run before the part loop below.
        ReparentParts();


        // Each part collects the adjacent and secondary parts that share its exact start and end;
        // any faience part marks the whole wall.
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            FindPartAdjacent(m_CloisonPartList[i]);

            if (m_CloisonPartList[i].m_Type == PartType.Faience)
                m_HaveFaience = true;
        }


        // Walls whose name holds "_mext" stay out of the manager list, and FindCloisonAround skips
        // them too.
        if (!gameObject.name.ToLower().Contains("_mext"))
            CloisonManager.instance.m_CloisonList.Add(this);

        GetStartEndPart();

        // Base points come from the first and last principal parts in local space, and the
        // direction is converted to world space. Example: local start (0,0,-2) and end (0,0,2)
        // give length 4 and direction transform.forward.
        m_BaseStartPos = m_StartPart.m_Start;
        m_BaseEndPos = m_EndPart.m_End;
        m_BaseDirection = transform.TransformDirection(m_BaseEndPos - m_BaseStartPos).normalized;
        m_BaseLength = Vector3.Distance(m_BaseStartPos, m_BaseEndPos);
        StartCoroutine(LateStart());
    }

    private IEnumerator LateStart()
    {
        // Runs 0.1 s after Start; floor lookup, user data and rigidbody set-up happen here rather
        // than in Start.
        yield return new WaitForSeconds(0.1f);

        if (!gameObject.name.ToLower().Contains("_mext"))
            GetDirectFloor();

        // Name tags are tested in sequence and a later match overwrites an earlier one, so a name
        // holding both "_mpeinture_" and "_mgaine_" ends as Gaine.
        if (gameObject.name.ToLower().Contains("_mpeinture_"))
            m_CloisonType = CloisonType.Peinture;
        if (gameObject.name.ToLower().Contains("_mext_"))
            m_CloisonType = CloisonType.Ext;
        if (gameObject.name.ToLower().Contains("_mgaine_"))
            m_CloisonType = CloisonType.Gaine;

        m_UserData = GetComponent<UserDataBehaviour>();

        m_IsGaine = m_UserData.gaine;

        if (m_UserData.base_delete)
            m_NeedDelete = true;

        // Height comes from user data and is clamped next. Example: base 3.2 with min 2.5 and max
        // 3.0 gives 3.0.
        m_Height = m_UserData.base_height;

        if (m_UserData != null)
        {
            m_Height = Mathf.Clamp(m_Height, m_UserData.height_min, m_UserData.height_max);
            // Builds the three association groups in fixed order (two, three, then one flag), so
            // callers can index them by group and position.
            for (int i = 0; i < 3; i++)
            {
                CloisonTypeAssociation cta = new CloisonTypeAssociation();
                if (i == 0)
                {
                    cta.m_Associated.Add(m_UserData.modif_verriere_demi);
                    cta.m_Associated.Add(m_UserData.modif_verriere_full);
                }
                if (i == 1)
                {
                    cta.m_Associated.Add(m_UserData.modif_base);
                    cta.m_Associated.Add(m_UserData.modif_phonique);
                    cta.m_Associated.Add(m_UserData.modif_renforcer);
                }
                if (i == 2)
                    cta.m_Associated.Add(m_UserData.modif_demi);

                m_TypeAssociation.Add(cta);
            }
        }


        // A heavy, gravity-free, fully frozen rigidbody is added only to non-"_mext" walls, then
        // made kinematic. MoveCloison later turns kinematic off and unfreezes X and Z to move it.
        if (!gameObject.name.ToLower().Contains("_mext"))
        {
            m_Rigidbody = gameObject.AddComponent<Rigidbody>();
            m_Rigidbody.useGravity = false;
            m_Rigidbody.isKinematic = false;
            m_Rigidbody.mass = 100000f;
            m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll;
            m_Rigidbody.drag = 20f;
        }
        if (m_Rigidbody != null)
            m_Rigidbody.isKinematic = true;

        // Limits lie along the wall's right axis from the base position. Example: base (2,0,0),
        // right (1,0,0) and right amplitude 0.5 give a max right of (2.5,0,0).
        m_MaxLeftPos = m_BasePosition + -transform.right * m_UserData.left_amplitude;
        m_MaxRightPos = m_BasePosition + transform.right * m_UserData.right_amplitude;
        m_IsLoaded = true;

        // The forced update makes the next CustomUpdate refresh all parts even though nothing has
        // moved yet.
        m_ForceUpdate = true;
        StartCoroutine(ReplaceCollision());
        StartCoroutine(LongUpdate());
        yield return null;
    }

    private IEnumerator LongUpdate()
    {
        // Recomputes both end offsets, waits five real-time seconds, then starts a fresh copy of
        // itself rather than looping, so it runs until the object is destroyed or its coroutines
        // are stopped.
        m_StartOffsetNoCollide = GetLinkedThickness(LinkCloison.LinkedBy.Start);
        m_EndOffsetNoCollide = GetLinkedThickness(LinkCloison.LinkedBy.End);
        yield return new WaitForSecondsRealtime(5f);
        StartCoroutine(LongUpdate());
    }

    // Update is called once per frame
    void Update()
    {
        // All per-frame work lives in CustomUpdate so that ResetPosition can also call it
        // directly.
        CustomUpdate();
    }

    /// <summary>
    /// True when the given wall is the mesh of one of this wall's extensions; used so that the
    /// selected wall's clones keep their velocity.
    /// </summary>
    public bool IsExtentionExist(CloisonParent extention)
    {
        for (int i = 0; i < m_Extention.Count; i++)
        {
            if (m_Extention[i]._Mesh == extention)
                return true;
        }
        return false;
    }

    public void CustomUpdate()
    {
        // While any wall is selected, this wall's door object is frozen with gravity off.
        if (CloisonManager.instance.m_SelectedCloison != null && m_DoorPart != null && m_DoorPart.m_DoorObject != null)
            m_DoorPart.m_DoorObject.ChangeObjectRigidbodyValues(false, RigidbodyConstraints.FreezeAll);
        // Local-space length between the two ends. It is measured before the early clone return,
        // so unfinished clones still report a length.
        m_CurrentLength = Vector3.Distance(m_StartPart.m_Start, m_EndPart.m_End);

        // Example: thickness 0.1 gives a detection distance of 0.15, so FindCloisonAround links
        // ends closer than 0.13.
        m_DetectionDistance = m_Thickness + 0.05f;

        if (cloned && !cloneIsValid)
            return;

        // Velocity is zeroed unless this wall is the selected one or one of the selected wall's
        // extensions, so only those can drift under physics.
        if ((CloisonManager.instance.m_SelectedCloison == null
            || ((CloisonManager.instance.m_SelectedCloison != this) && !CloisonManager.instance.m_SelectedCloison.IsExtentionExist(this))) 
            && m_Rigidbody != null)
            m_Rigidbody.velocity = Vector3.zero;
        // Physics motion is applied first; the next line then pins the height back to the base Y
        // before offsets and end points are read.
        MoveCloison();

        transform.position = new Vector3(transform.position.x, m_BasePosition.y, transform.position.z);
        m_PositionOffset = transform.position - m_BasePosition;

        m_CurrentStartPos = m_StartPart.m_Start;
        m_CurrentEndPos = m_EndPart.m_End;

        m_CurrentWorldStartPos = transform.TransformPoint(m_StartPart.m_Start);
        m_CurrentWorldEndPos = transform.TransformPoint(m_EndPart.m_End);

        // A non-clone stretched past its base length snaps both ends back. Example: base 4,
        // current 4.3 gives ends reset to the base points.
        if (m_CurrentLength > m_BaseLength && !cloned)
        {
            m_StartPart.m_Start = m_BaseStartPos;
            m_EndPart.m_End = m_BaseEndPos;
        }

        // Unity's approximate Vector3 equality is used, so only motion purely along ±right is
        // classified; any other motion leaves m_Movement as it was.
        Vector3 dir = transform.position - m_LastParentMovement;
        if (dir.normalized == transform.right)
            m_Movement = MovementDirection.Right;
        if (dir.normalized == -transform.right)
            m_Movement = MovementDirection.Left;
        if (dir.normalized == Vector3.zero)
            m_Movement = MovementDirection.Static;

        // Each flag is cleared before DeleteWall so the request cannot repeat on the next frame.
        if (m_NeedDelete)
        {
            m_NeedDelete = false;
            DeleteWall(true);
        }
        if (m_NeedUp)
        {
            m_NeedUp = false;
            DeleteWall(false);
        }



        // The door object is hidden when the wall is deleted, fully or half glass, or when its
        // door part is deleted.
        if (m_DoorPart != null && m_DoorPart.m_DoorObject != null)
            m_DoorPart.m_DoorObject.gameObject.SetActive((m_CloisonType == CloisonType.Delete || m_CloisonType == CloisonType.MiVerriere || m_CloisonType == CloisonType.ToutVerriere || m_DoorPart.m_IsDeleted) == true ? false : true);

        LimitLeftRightPosition(transform);
        // Parts are refreshed only when the wall moved this frame or an update is forced. The
        // order is principal doors, other principal parts, adjacent parts with the plinth
        // thickness, then secondary parts.
        if (dir != Vector3.zero || m_ForceUpdate)
        {
            for (int i = 0; i < m_CloisonPartList.Count; i++)
            {
                // Thickness is clamped to the user data range before it is copied into each part,
                // so parts never receive an out-of-range value.
                if (m_CloisonPartList[i].m_PositionType == PositionType.Principale && m_CloisonPartList[i].m_Type == PartType.Porte)
                {
                    if (m_UserData != null)
                    {
                        m_Thickness = Mathf.Clamp(m_Thickness, m_UserData.thick_min, m_UserData.thick_max);
                    }
                    m_CloisonPartList[i].m_Thickness = m_Thickness;
                    m_CloisonPartList[i].CustomUpdate();
                }
            }


            for (int i = 0; i < m_CloisonPartList.Count; i++)
            {
                if (m_CloisonPartList[i].m_PositionType == PositionType.Principale && m_CloisonPartList[i].m_Type != PartType.Porte)
                {
                    if (m_UserData != null)
                    {
                        m_Thickness = Mathf.Clamp(m_Thickness, m_UserData.thick_min, m_UserData.thick_max);
                    }
                    m_CloisonPartList[i].m_Thickness = m_Thickness;
                    m_CloisonPartList[i].CustomUpdate();
                }
            }


            for (int i = 0; i < m_CloisonPartList.Count; i++)
            {
                if (m_CloisonPartList[i].m_PositionType == PositionType.Adjacente)
                {
                    if (m_UserData != null)
                    {
                        // Adjacent parts use their own clamp range and m_AdjThickness rather than
                        // the main thickness.
                        m_AdjThickness = Mathf.Clamp(m_AdjThickness, m_UserData.plinthe_thick_min, m_UserData.plinthe_thick_max);
                    }
                    m_CloisonPartList[i].m_Thickness = m_AdjThickness;
                    m_CloisonPartList[i].CustomUpdate();
                }
            }

            for (int i = 0; i < m_CloisonPartList.Count; i++)
            {
                if (m_CloisonPartList[i].m_PositionType == PositionType.Secondaire)
                {
                    if (m_UserData != null)
                    {
                        m_Thickness = Mathf.Clamp(m_Thickness, m_UserData.thick_min, m_UserData.thick_max);
                    }
                    m_CloisonPartList[i].m_Thickness = m_Thickness;
                    m_CloisonPartList[i].CustomUpdate();
                }
            }

            for (int i = 0; i < m_Extention.Count; i++)
            {
                // Destroyed clones compare equal to null in Unity, so the entry is removed and the
                // index stepped back to stay on the next entry.
                if (m_Extention[i]._Mesh == null)
                {
                    m_Extention.Remove(m_Extention[i]);
                    i--;
                    continue;
                }
                m_Extention[i]._Mesh.m_Thickness = m_Thickness;
                m_Extention[i]._Mesh.m_AdjThickness = m_AdjThickness;
            }
            CalculateStartEndExtention();

            // The forced update is consumed here and triggers one collider rebuild.
            if (m_ForceUpdate)
            {
                StartCoroutine(ReplaceCollision());
                m_ForceUpdate = false;
            }
        }


        // Stored after all movement so the next frame's direction covers exactly one frame.
        m_LastParentMovement = transform.position;

        // Clones never build glass; only their creator does, spanning the clones' ends.
        if (!cloned)
            ManageVerriere();
    }

    public void AdjustLinkedCloison(bool force = false)
    {
        // Used by ResetPosition with force true to put linked walls back without the shrink-only
        // check.
        ExtendByMovement(force);
    }

    /// <summary>
    /// For each perpendicular, non-gaine neighbour, moves that neighbour's touching end to its base
    /// end shifted by this wall's displacement. The change is kept only if the neighbour gets
    /// shorter than its base length, or if forced; lengthening is left to a jonction clone.
    /// Example: base length 3 and a shift of 0.4 inward gives 2.6, which is accepted; outward gives
    /// 3.4, which is rejected.
    /// </summary>
    public void ExtendByMovement(bool force = false)
    {
        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            float orgiLenght = m_CloisonLinked[i]._Linked.m_BaseLength;
            if (m_CloisonLinked[i]._Type == LinkCloison.OrientationType.Perpendiculaire && ! m_CloisonLinked[i]._Linked.m_IsGaine)
            {
                switch (m_CloisonLinked[i]._By)
                {
                    case LinkCloison.LinkedBy.Start:
                        // Passing this transform makes SnapPointCloison use the live displacement
                        // tr.position minus m_BasePosition, not the stored offset.
                        Vector3 PosSLocal = SnapPointCloison(m_CloisonLinked[i]._Linked, LinkCloison.LinkedBy.Start, transform);
                        if (Vector3.Distance(PosSLocal, m_CloisonLinked[i]._Linked.m_EndPart.m_End) < orgiLenght || force)
                        {
                            m_CloisonLinked[i]._Linked.m_StartPart.m_Start = PosSLocal;
                        }
                        break;
                    case LinkCloison.LinkedBy.End:
                        Vector3 PosELocal = SnapPointCloison(m_CloisonLinked[i]._Linked, LinkCloison.LinkedBy.End, transform);
                        if (Vector3.Distance(m_CloisonLinked[i]._Linked.m_StartPart.m_Start, PosELocal) < orgiLenght || force)
                        {
                            m_CloisonLinked[i]._Linked.m_EndPart.m_End = PosELocal;
                        }
                        break;
                }
            }
            // Glass is rebuilt on every neighbour, stretched or not, because its span may depend
            // on this wall's extensions.
            m_CloisonLinked[i]._Linked.ManageVerriere(true);
        }
    }

    /// <summary>
    /// Adjacent parts are shown or hidden by activating their GameObjects; ChangeCloisonType hides
    /// them for fully glazed and deleted walls.
    /// </summary>
    public void SetAdjacentVisibility(bool visible)
    {
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if (m_CloisonPartList[i].m_PositionType == PositionType.Adjacente)
            {
                m_CloisonPartList[i].gameObject.SetActive(visible);
            }

        }
    }

    /// <summary>
    /// Each neighbour checks its own links against this moving wall, creating, moving or deleting
    /// gap clones; clones handed back earlier are then removed if this wall is at its base.
    /// </summary>
    public void JonctionGestion()
    {
        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            m_CloisonLinked[i]._Linked.CheckJonctions(this);
        }
        RemoveOldJunctions();
    }

    /// <summary>
    /// While a non-zero target is more than 0.01 away, the rigidbody moves toward it at unit speed
    /// with Y and rotation frozen, and junctions, neighbours, extensions and glass follow each
    /// frame. On arrival, the velocity stops, everything is frozen, the target is cleared, and
    /// attached clones refresh their floors and labels.
    /// </summary>
    public void MoveCloison()
    {
        if (movement != Vector3.zero)
        {
            Vector3 dist = movement - transform.position;
            if (Vector3.Distance(movement, transform.position) > 0.01f)
            {
                m_Rigidbody.constraints = RigidbodyConstraints.FreezePositionY 
                                        | RigidbodyConstraints.FreezeRotation;
                m_Rigidbody.isKinematic = false;
                // The normalised direction gives a speed of one unit per second before drag; the
                // 0.01 threshold above stops it.
                m_Rigidbody.velocity = dist.normalized;
                JonctionGestion();
                AdjustLinkedCloison();
                SetExtentionPosition();
                MoveVerriereElement();

            }
            else
            {
                m_Rigidbody.velocity = Vector3.zero;
                m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll;
                m_Rigidbody.isKinematic = false;
                movement = Vector3.zero;

                JonctionGestion();

                for (int e = 0; e < m_AttachedExtention.Count; e++)
                {
                    if (m_AttachedExtention[e]._Mesh != null)
                    {
                        m_AttachedExtention[e]._Mesh.CalculateDirectFloor();
                        m_AttachedExtention[e]._Mesh.AddJonctionTolabel();
                    }
                }
            }
        }
        // Floors and attached objects are updated every frame, moving or not.
        StartCoroutine(CloisonManager.instance.UpdateSpecificSols(m_DirectFloor));
        ObjectManager.instance.MoveObjetWithCloison(this);
    }

    /// <summary>
    /// Clicks select the wall only while the manager is in selection mode; OnSelect turns that mode
    /// off.
    /// </summary>
    private void OnMouseDown()
    {
        if (!CloisonManager.instance.m_OnSelection)
            return;
        OnSelect();
    }

    public void RedoLink()
    {
        FindCloisonAround();
    }

    /// <summary>
    /// Refreshes door parts, then full parts, then plinth parts, after recomputing the length.
    /// </summary>
    private void CloneUpdate()
    {
        GetCurrentLength();
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if (m_CloisonPartList[i].m_Type == PartType.Porte)
                m_CloisonPartList[i].CustomUpdate();
        }
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if (m_CloisonPartList[i].m_Type == PartType.Plein)
                m_CloisonPartList[i].CustomUpdate();
        }
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if (m_CloisonPartList[i].m_Type == PartType.Plinthe)
                m_CloisonPartList[i].CustomUpdate();
        }
    }

    /// <summary>
    /// Runs only within 0.035 of the base position. It then destroys every handed-over clone,
    /// removes it from the manager list, and refreshes pathing once if anything was removed.
    /// </summary>
    public void RemoveOldJunctions()
    {
        if (Vector3.Distance(m_BasePosition, transform.position) < 0.035f)
        {
            bool remove = false;
            for (int i = 0; i < m_OldJonctions.Count; i++)
            {
                CloisonManager.instance.m_CloisonList.Remove(m_OldJonctions[i].Value._Clone);
                Destroy(m_OldJonctions[i].Value._Clone.gameObject);
                remove = true;
            }


            if (remove)
                CloisonManager.instance.RefreshPathing();

            m_OldJonctions.Clear();
        }
    }

    /// <summary>
    /// Each jonction goes to the old list of the wall that ordered its clone, so that wall destroys
    /// it when it returns to base.
    /// </summary>
    public void UnDoJunction()
    {
        for (int i = 0; i < m_Jonctions.Count; i++)
        {
            m_Jonctions[i].Value._Clone.whoGiveOrder.m_OldJonctions.Add(m_Jonctions[i]);
        }
        m_Jonctions.Clear();
    }

    /// <summary>
    /// Called on a neighbour of the moving wall passed as caller. For each perpendicular link, the
    /// gap is the projected distance between the two touching ends along this wall's forward axis.
    /// A gap over 0.035 creates a clone or moves the existing one; a gap at or below it deletes the
    /// existing one. Walls without base floors, and any pair involving a gaine, are skipped.
    /// </summary>
    public void CheckJonctions(CloisonParent caller)
    {
        if (m_BaseDirectFloor.Count == 0)
            return;

        if (caller.gameObject.name.ToLower().Contains("_mgaine") || gameObject.name.ToLower().Contains("_mgaine"))
            return;

        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            // Links to destroyed walls are removed in place, and the index is stepped back to stay
            // on the next entry.
            if (m_CloisonLinked[i]._This == null || m_CloisonLinked[i]._Linked == null)
            {
                m_CloisonLinked.Remove(m_CloisonLinked[i]);
                i--;
                continue;
            }

            // Only perpendicular links are handled, and never when this side is itself a clone.
            if (m_CloisonLinked[i]._Type != LinkCloison.OrientationType.Perpendiculaire || m_CloisonLinked[i]._This.cloned)
                continue;

            Vector3 thisBaseStart = transform.TransformPoint(m_BaseStartPos);
            Vector3 thisBaseEnd = transform.TransformPoint(m_BaseEndPos);
            Vector3 linkedBaseStart = m_CloisonLinked[i]._Linked.transform.TransformPoint(m_CloisonLinked[i]._Linked.m_BaseStartPos);
            Vector3 linkedBaseEnd = m_CloisonLinked[i]._Linked.transform.TransformPoint(m_CloisonLinked[i]._Linked.m_BaseEndPos);

            Vector3 thisStart = transform.TransformPoint(m_StartPart.m_Start);
            Vector3 linkedStart = m_CloisonLinked[i]._Linked.transform.TransformPoint(m_CloisonLinked[i]._Linked.m_StartPart.m_Start);
            Vector3 thisEnd = transform.TransformPoint(m_EndPart.m_End);
            Vector3 linkedEnd = m_CloisonLinked[i]._Linked.transform.TransformPoint(m_CloisonLinked[i]._Linked.m_EndPart.m_End);

            float angle = GetAngleOfLink(m_CloisonLinked[i]);
            float dist = GetDistanceOfLinkProjected(m_CloisonLinked[i]);
            Jonction? jonctionExisting = IsJonctionExist(m_CloisonLinked[i]);

            float minDist = Mathf.Min(m_DetectionDistance, m_CloisonLinked[i]._Linked.m_DetectionDistance);

            // Example: this end at (0,0,2) and the linked end projecting to (0,0,2.3) give a gap
            // of 0.3, which exceeds 0.035 and needs a clone.
            if (dist > 0.035f)
            {
                if (jonctionExisting == null)
                {
                    // No clone is made while the neighbour's current direction is more than 1° off
                    // its base direction, that is, while its end points are reversed or collapsed.
                    if (Vector3.Angle((linkedEnd - linkedStart).normalized, m_CloisonLinked[i]._Linked.m_BaseDirection) > 1f)
                        continue;

                    bool parallele = false;

                    // A parallel link between this wall and the caller means no clone is needed
                    // for this wall.
                    for (int j = 0; j < m_CloisonLinked.Count; j++)
                    {
                        if (m_CloisonLinked[j]._Linked == caller && m_CloisonLinked[j]._Type == LinkCloison.OrientationType.Parallele)
                            parallele = true;
                    }

                    if (parallele || cloned || m_CloisonLinked[i]._Linked != caller && dist <= 0.035f)
                        continue;

                    // The copy inherits once as false, so its Start takes the clone branch;
                    // PrepareClone right after reshapes it to the gap.
                    CloisonParent clone = Instantiate(this, transform.parent);
                    clone.whoCreatedMe = this;
                    clone.whoGiveOrder = caller;

                    // The clone takes the caller's thickness, unless this wall has a parallel link
                    // at the same end, in which case it keeps this wall's own thickness.
                    float thicknessUsedForClone = caller.m_Thickness;
                    CloisonType ctype = clone.whoCreatedMe.m_CloisonType;

                    for (int j = 0; j < m_CloisonLinked.Count; j++)
                    {
                        if (m_CloisonLinked[i]._ThisBy == m_CloisonLinked[j]._ThisBy && m_CloisonLinked[j]._Type == LinkCloison.OrientationType.Parallele)
                        {
                            thicknessUsedForClone = m_Thickness;
                            break;
                        }
                    }

                    // One block per end combination. The clone is centred midway between the two
                    // touching ends, and its start and end are passed in a fixed order. Example:
                    // ends (0,0,2) and (0,0,2.4) give a clone at (0,0,2.2) of length 0.4.
                    if (m_CloisonLinked[i]._By == LinkCloison.LinkedBy.Start && m_CloisonLinked[i]._ThisBy == LinkCloison.LinkedBy.Start)
                    {
                        clone.transform.position = Vector3.Lerp(thisStart, linkedStart, 0.5f);
                        clone.gameObject.name = clone.gameObject.name + " start";
                        clone.PrepareClone(linkedStart, thisStart, thicknessUsedForClone, ctype);
                    }

                    if (m_CloisonLinked[i]._By == LinkCloison.LinkedBy.Start && m_CloisonLinked[i]._ThisBy == LinkCloison.LinkedBy.End)
                    {
                        clone.transform.position = Vector3.Lerp(thisEnd, linkedStart, 0.5f);
                        clone.gameObject.name = clone.gameObject.name + " end";
                        clone.PrepareClone(thisEnd, linkedStart, thicknessUsedForClone, ctype);
                    }

                    if (m_CloisonLinked[i]._By == LinkCloison.LinkedBy.End && m_CloisonLinked[i]._ThisBy == LinkCloison.LinkedBy.Start)
                    {
                        clone.transform.position = Vector3.Lerp(thisStart, linkedEnd, 0.5f);
                        clone.gameObject.name = clone.gameObject.name + " start";
                        clone.PrepareClone(linkedEnd, thisStart, thicknessUsedForClone, ctype);
                    }

                    if (m_CloisonLinked[i]._By == LinkCloison.LinkedBy.End && m_CloisonLinked[i]._ThisBy == LinkCloison.LinkedBy.End)
                    {
                        clone.transform.position = Vector3.Lerp(thisEnd, linkedEnd, 0.5f);
                        clone.gameObject.name = clone.gameObject.name + " end";
                        clone.PrepareClone(thisEnd, linkedEnd, thicknessUsedForClone, ctype);
                    }

                    // The clone is recorded as a jonction and an extension here, and as an
                    // attached extension on the caller, before extensions are realigned and end
                    // references recomputed.
                    m_Jonctions.Add(new Jonction(m_CloisonLinked[i], clone));
                    m_Extention.Add(new CloisonExtention(clone,m_CloisonLinked[i]._ThisBy,caller,this, m_CloisonLinked[i]._Linked));
                    caller.m_AttachedExtention.Add(new CloisonExtention(clone, m_CloisonLinked[i]._By, caller, this,this));

                    clone.whoCreatedMe.SetExtentionPosition();

                    clone.GetCurrentLength();

                    CalculateStartEndExtention();
                }
                else
                {
                    CloisonParent existingClone = jonctionExisting.Value._Clone;
                    // A clone shorter than 0.005 is deleted instead of moved.
                    if (existingClone.m_CurrentLength < 0.005f)
                    {
                        DeleteJonction(jonctionExisting);
                    }
                    else
                    {
                        // Colliders are disabled before the clone is moved, then its centre and
                        // both ends are rewritten in its own local space with the same end pairing
                        // used at creation.
                        existingClone.ToggleCloisonCollider(false);
                        if (m_CloisonLinked[i]._By == LinkCloison.LinkedBy.Start && m_CloisonLinked[i]._ThisBy == LinkCloison.LinkedBy.Start)
                        {
                            existingClone.transform.position = Vector3.Lerp(thisStart, linkedStart, 0.5f);
                            existingClone.m_StartPart.m_Start = existingClone.transform.InverseTransformPoint(linkedStart);
                            existingClone.m_EndPart.m_End = existingClone.transform.InverseTransformPoint(thisStart);
                        }

                        if (m_CloisonLinked[i]._By == LinkCloison.LinkedBy.Start && m_CloisonLinked[i]._ThisBy == LinkCloison.LinkedBy.End)
                        {
                            existingClone.transform.position = Vector3.Lerp(thisEnd, linkedStart, 0.5f);
                            existingClone.m_StartPart.m_Start = existingClone.transform.InverseTransformPoint(thisEnd);
                            existingClone.m_EndPart.m_End = existingClone.transform.InverseTransformPoint(linkedStart);
                        }

                        if (m_CloisonLinked[i]._By == LinkCloison.LinkedBy.End && m_CloisonLinked[i]._ThisBy == LinkCloison.LinkedBy.Start)
                        {
                            existingClone.transform.position = Vector3.Lerp(thisStart, linkedEnd, 0.5f);
                            existingClone.m_StartPart.m_Start = existingClone.transform.InverseTransformPoint(linkedEnd);
                            existingClone.m_EndPart.m_End = existingClone.transform.InverseTransformPoint(thisStart);
                        }

                        if (m_CloisonLinked[i]._By == LinkCloison.LinkedBy.End && m_CloisonLinked[i]._ThisBy == LinkCloison.LinkedBy.End)
                        {
                            existingClone.transform.position = Vector3.Lerp(thisEnd, linkedEnd, 0.5f);
                            existingClone.m_StartPart.m_Start = existingClone.transform.InverseTransformPoint(thisEnd);
                            existingClone.m_EndPart.m_End = existingClone.transform.InverseTransformPoint(linkedEnd);
                        }
                        existingClone.whoCreatedMe.SetExtentionPosition();
                    }
                }
                // The selected wall's floors and its extensions' floors are refreshed whenever any
                // gap clone was created or moved.
                if(CloisonManager.instance.m_SelectedCloison != null)
                {
                    StartCoroutine(CloisonManager.instance.UpdateSpecificSols(CloisonManager.instance.m_SelectedCloison.m_DirectFloor));
                    for (int a = 0; a < CloisonManager.instance.m_SelectedCloison.m_Extention.Count; a++)
                        StartCoroutine(CloisonManager.instance.UpdateSpecificSols(CloisonManager.instance.m_SelectedCloison.m_Extention[a]._Mesh.m_DirectFloor));
                }

                
                // Skips the delete test below, which applies only to gaps of 0.035 or less.
                continue;
            }

            if (dist <= 0.035f && jonctionExisting.HasValue)
            {
                DeleteJonction(jonctionExisting);
                continue;
            }
        }
    }

    /// <summary>
    /// Asks every sub-mesh of every part to check its material.
    /// </summary>
    public void AddJonctionTolabel()
    {
        for (int a = 0; a < m_CloisonPartList.Count; a++)
        {
            for (int b = 0; b < m_CloisonPartList[a].m_SubMesh.Count; b++)
            {
                m_CloisonPartList[a].m_SubMesh[b].CheckRealMaterial();
            }
        }
    }

    /// <summary>
    /// Asks every sub-mesh to check whether a jonction is present in its label; OnDestroy calls
    /// this.
    /// </summary>
    public void DeleteJonctionFromLabel()
    {
        for (int a = 0; a < m_CloisonPartList.Count; a++)
        {
            for (int b = 0; b < m_CloisonPartList[a].m_SubMesh.Count; b++)
            {
                m_CloisonPartList[a].m_SubMesh[b].CheckIfJonctionIsInLabel();
            }
        }
    }

    /// <summary>
    /// The last extension found at each end wins; an end with no extension keeps whatever reference
    /// it held before.
    /// </summary>
    public void CalculateStartEndExtention()
    {
        for (int i = 0; i < m_Extention.Count; i++)
        {
            if (m_Extention[i]._LinkPos == LinkCloison.LinkedBy.Start)
                extentionStart = m_Extention[i]._Mesh;
            if (m_Extention[i]._LinkPos == LinkCloison.LinkedBy.End)
                extentionEnd = m_Extention[i]._Mesh;
        }
    }

    /// <summary>
    /// Removes the clone's modification record and manager entry, then the first extension entry
    /// using it. It then destroys the object and drops the jonction, matched by value, from
    /// m_Jonctions.
    /// </summary>
    public void DeleteJonction(Jonction? jonction)
    {
        CloisonManager.instance.mivatix_cloison.DeleteModification(jonction.Value._Clone, TypeModification.Add);
        CloisonManager.instance.m_CloisonList.Remove(jonction.Value._Clone);

        for (int a = 0; a < m_Extention.Count; a++)
        {
            if (m_Extention[a]._Mesh == jonction.Value._Clone)
            {
                m_Extention.Remove(m_Extention[a]);
                break;
            }
        }
        Destroy(jonction.Value._Clone.gameObject);
        m_Jonctions.Remove(jonction);
    }

    public void ManageJonction(bool loop = true)
    {
    }


    private float GetCountOfLink()
    {
        return 0f;
    }

    /// <summary>
    /// Angle between this wall's forward axis and the vector from this wall's touching end to the
    /// neighbour's touching end; 0 when either side is None.
    /// </summary>
    private float GetAngleOfLink(LinkCloison link)
    {
        Vector3 thisStart = transform.TransformPoint(m_StartPart.m_Start);
        Vector3 linkedStart = link._Linked.transform.TransformPoint(link._Linked.m_StartPart.m_Start);
        Vector3 thisEnd = transform.TransformPoint(m_EndPart.m_End);
        Vector3 linkedEnd = link._Linked.transform.TransformPoint(link._Linked.m_EndPart.m_End);

        Vector3 dirFromStart = transform.forward;

        if (link._By == LinkCloison.LinkedBy.Start && link._ThisBy == LinkCloison.LinkedBy.Start)
        {
            Vector3 distCalc = linkedStart - thisStart;
            return Vector3.Angle(dirFromStart, distCalc);
        }

        if (link._By == LinkCloison.LinkedBy.Start && link._ThisBy == LinkCloison.LinkedBy.End)
        {
            Vector3 distCalc = linkedStart - thisEnd;
            return Vector3.Angle(dirFromStart, distCalc);
        }

        if (link._By == LinkCloison.LinkedBy.End && link._ThisBy == LinkCloison.LinkedBy.Start)
        {
            Vector3 distCalc = linkedEnd - thisStart;
            return Vector3.Angle(dirFromStart, distCalc);
        }

        if (link._By == LinkCloison.LinkedBy.End && link._ThisBy == LinkCloison.LinkedBy.End)
        {
            Vector3 distCalc = linkedEnd - thisEnd;
            return Vector3.Angle(dirFromStart, distCalc);
        }

        return 0f;
    }

    /// <summary>
    /// Straight-line distance between the two touching ends in world space; 0 when either side is
    /// None.
    /// </summary>
    private float GetDistanceOfLink(LinkCloison link)
    {
        Vector3 thisStart = transform.TransformPoint(m_StartPart.m_Start);
        Vector3 linkedStart = link._Linked.transform.TransformPoint(link._Linked.m_StartPart.m_Start);
        Vector3 thisEnd = transform.TransformPoint(m_EndPart.m_End);
        Vector3 linkedEnd = link._Linked.transform.TransformPoint(link._Linked.m_EndPart.m_End);

        if (link._By == LinkCloison.LinkedBy.Start && link._ThisBy == LinkCloison.LinkedBy.Start)
        {
            return Vector3.Distance(thisStart, linkedStart);
        }

        if (link._By == LinkCloison.LinkedBy.Start && link._ThisBy == LinkCloison.LinkedBy.End)
        {
            return Vector3.Distance(thisEnd, linkedStart);
        }

        if (link._By == LinkCloison.LinkedBy.End && link._ThisBy == LinkCloison.LinkedBy.Start)
        {
            return Vector3.Distance(thisStart, linkedEnd);
        }

        if (link._By == LinkCloison.LinkedBy.End && link._ThisBy == LinkCloison.LinkedBy.End)
        {
            return Vector3.Distance(thisEnd, linkedEnd);
        }

        return 0f;
    }

    /// <summary>
    /// Both neighbour ends are projected onto the line through this wall's start along its forward
    /// axis, which removes sideways offset. Example: thisStart (0,0,-2), thisEnd (0,0,2) and
    /// linkedStart (0.1,0,2.3) project to (0,0,2.3), giving 0.3.
    /// </summary>
    private float GetDistanceOfLinkProjected(LinkCloison link)
    {
        Vector3 thisStart = transform.TransformPoint(m_StartPart.m_Start);
        Vector3 thisEnd = transform.TransformPoint(m_EndPart.m_End);
        Vector3 linkedStart = link._Linked.transform.TransformPoint(link._Linked.m_StartPart.m_Start);
        Vector3 linkedEnd = link._Linked.transform.TransformPoint(link._Linked.m_EndPart.m_End);
        Vector3 PS = Vector3.Project(linkedStart - thisStart, transform.forward);
        Vector3 PE = Vector3.Project(linkedEnd - thisStart, transform.forward);

        PS = thisStart + PS;
        PE = thisStart + PE;

        if (link._By == LinkCloison.LinkedBy.Start && link._ThisBy == LinkCloison.LinkedBy.Start)
        {
            return Vector3.Distance(thisStart, PS);
        }

        if (link._By == LinkCloison.LinkedBy.Start && link._ThisBy == LinkCloison.LinkedBy.End)
        {
            return Vector3.Distance(thisEnd, PS);
        }

        if (link._By == LinkCloison.LinkedBy.End && link._ThisBy == LinkCloison.LinkedBy.Start)
        {
            return Vector3.Distance(thisStart, PE);
        }

        if (link._By == LinkCloison.LinkedBy.End && link._ThisBy == LinkCloison.LinkedBy.End)
        {
            return Vector3.Distance(thisEnd, PE);
        }

        return 0f;
    }

    /// <summary>
    /// Returns the jonction whose link is the same object as the argument, or null.
    /// </summary>
    public Jonction? IsJonctionExist(LinkCloison link)
    {
        for (int i = 0; i < m_Jonctions.Count; i++)
        {
            if (m_Jonctions[i].Value._Link == link)
                return m_Jonctions[i];
        }

        return null;
    }

    /// <summary>
    /// Returns the neighbour's base end shifted by this wall's displacement, in the neighbour's
    /// local space. With a transform, the displacement is tr.position minus m_BasePosition;
    /// otherwise it is the stored m_PositionOffset. Example: base start at world (3,0,0) and a move
    /// of (0.5,0,0) give (3.5,0,0) converted to local.
    /// </summary>
    private Vector3 SnapPointCloison(CloisonParent toSnap, LinkCloison.LinkedBy by, Transform tr)
    {
        if (toSnap == null)
            return Vector3.zero;

        if(tr != null)
        {
            switch (by)
            {
                case LinkCloison.LinkedBy.Start:
                    Vector3 posS = toSnap.transform.TransformPoint(toSnap.m_BaseStartPos) + (tr.position - m_BasePosition);
                    return toSnap.transform.InverseTransformPoint(posS);
                case LinkCloison.LinkedBy.End:
                    Vector3 posE = toSnap.transform.TransformPoint(toSnap.m_BaseEndPos) + (tr.position - m_BasePosition);
                    return toSnap.transform.InverseTransformPoint(posE);
            }
        }

        switch (by)
        {
            case LinkCloison.LinkedBy.Start:
                Vector3 posSWorld = toSnap.transform.TransformPoint(toSnap.m_BaseStartPos) + m_PositionOffset;
                return toSnap.transform.InverseTransformPoint(posSWorld);
            case LinkCloison.LinkedBy.End:
                Vector3 posEWorld = toSnap.transform.TransformPoint(toSnap.m_BaseEndPos) + m_PositionOffset;
                return toSnap.transform.InverseTransformPoint(posEWorld);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Local end point for Start or End, zero for None.
    /// </summary>
    private Vector3 GetLinkPosition(CloisonParent cloison, LinkCloison.LinkedBy by)
    {

        switch (by)
        {
            case LinkCloison.LinkedBy.Start:
                return cloison.m_StartPart.m_Start;
            case LinkCloison.LinkedBy.End:
                return cloison.m_EndPart.m_End;
            case LinkCloison.LinkedBy.None:
                return Vector3.zero;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Parts are matched by GameObject name, and each matching clone part copies the creator part's
    /// active state.
    /// </summary>
    public void CloneCopyCreatorState()
    {
        for (int i = 0; i < whoCreatedMe.m_CloisonPartList.Count; i++)
        {
            for (int j = 0; j < m_CloisonPartList.Count; j++)
            {
                if (whoCreatedMe.m_CloisonPartList[i].gameObject.name == m_CloisonPartList[j].gameObject.name)
                    m_CloisonPartList[j].gameObject.SetActive(whoCreatedMe.m_CloisonPartList[i].gameObject.activeSelf);
            }
        }
    }

    /// <summary>
    /// Turns a fresh copy into a gap filler between two world points. Only the first part and its
    /// adjacents are kept, with one part acting as both start and end. The base position and end
    /// points are taken from the given points, a fresh material is applied, and the clone is
    /// registered before being marked valid.
    /// </summary>
    public void PrepareClone(Vector3 startPos, Vector3 endPos, float heritedThick, CloisonType type)
    {
        m_IsLoaded = true;

        List<CloisonPart> toAdd = new List<CloisonPart>();
        // The loop runs once, keeping the first part plus every adjacent part attached to it.
        for (int i = 0; i < 1; i++)
        {
            if(i == 0)
            {
                toAdd.Add(m_CloisonPartList[i]);

                for (int j = 0; j < m_CloisonPartList[i].m_Adjacents.Count; j++)
                {
                    toAdd.Add(m_CloisonPartList[i].m_Adjacents[j]);

                }
            }
        }
        m_CloisonPartList = toAdd;

        // Walking the list backwards and moving each match to the first sibling slot leaves the
        // kept parts at the front in list order.
        for (int i = m_CloisonPartList.Count-1; i >= 0; i--)
        {
            for (int j = 0; j < transform.childCount; j++)
            {
                if(m_CloisonPartList[i].gameObject.name == transform.GetChild(j).gameObject.name)
                {
                    transform.GetChild(j).SetAsFirstSibling();
                    break;
                }
            }
        }

        // Receives the kept part count, and runs after those parts have been moved to the first
        // child slots.
        elronor.Tools.DeleteChildren(this.gameObject, m_CloisonPartList.Count, "");
        CloneCopyCreatorState();

        m_CloisonLinked.Clear();


        m_StartPart = m_CloisonPartList[0];
        m_EndPart = m_CloisonPartList[0];

        m_BasePosition = transform.position;

        // End points are stored in local space, so the base length is the gap size. Example:
        // points 0.4 apart give m_BaseLength 0.4.
        Vector3 lstart = transform.InverseTransformPoint(startPos);
        Vector3 lend = transform.InverseTransformPoint(endPos);
        m_BaseStartPos = lstart;
        m_BaseEndPos = lend;

        m_BaseLength = Vector3.Distance(m_BaseStartPos, m_BaseEndPos);
        m_StartPart.m_Start = m_BaseStartPos;
        m_EndPart.m_End = m_BaseEndPos;

        m_Thickness = heritedThick;

        m_ForceUpdate = true;

        // Clones thinner than 0.15, other than paint walls, are made editable and deletable.
        if (heritedThick < 0.15f && !gameObject.name.ToLower().Contains("_mpeinture"))
        {
            m_UserData.editable = true;
            m_UserData.deletable = true;
            m_CloisonType = whoGiveOrder.m_CloisonType;
        }

        m_UserData.fusion_adj_floors = false;

        CloisonManager.instance.m_CloisonList.Add(this);

        m_DirectFloor.Clear();

        // Inherits the caller's base floors without duplicates, so CheckJonctions on the clone
        // passes its floor check.
        for (int i = 0; i < whoGiveOrder.m_BaseDirectFloor.Count; i++)
        {
            if (!m_BaseDirectFloor.Contains(whoGiveOrder.m_BaseDirectFloor[i]))
                m_BaseDirectFloor.Add(whoGiveOrder.m_BaseDirectFloor[i]);
        }

        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            for (int j = 0; j < m_CloisonPartList[i].m_SubMesh.Count; j++)
            {
                m_CloisonPartList[i].m_SubMesh[j].GetComponent<Renderer>().material = new Material(Shader.Find("Standard"));
            }
        }

        // The creator's type sets thickness and height, overriding the inherited thickness for
        // types the switch handles.
        ChangeCloisonType(type);

        ToggleCloisonCollider(false);

        // Copies of this wall do not run LateStart, so the offset refresh is started here.
        StartCoroutine(LongUpdate());

        // The list copied from the creator is cleared so the clone does not own the creator's
        // extensions.
        m_Extention.Clear();

        cloneIsValid = true;
    }

    /// <summary>
    /// Skipped when the wall is shorter than twice its thickness; example: thickness 0.1 and length
    /// 0.15 give no recompute.
    /// </summary>
    public void CalculateDirectFloor()
    {
        if (m_CurrentLength < m_Thickness * 2f)
            return;

        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            for (int j = 0; j < m_CloisonPartList[i].m_SubMesh.Count; j++)
            {
                m_CloisonPartList[i].m_SubMesh[j].BeginDrawNormal();
            }
        }

        GetDirectFloor();
    }

    /// <summary>
    /// Each extension clone is moved onto the line through this wall's position along its forward
    /// axis, keeping its distance along that line and dropping sideways drift.
    /// </summary>
    public void SetExtentionPosition()
    {
        for (int e = 0; e < m_Extention.Count; e++)
        {
            Vector3 projectPos = Vector3.Project(m_Extention[e]._Mesh.transform.position - transform.position, transform.forward);
            m_Extention[e]._Mesh.transform.position = transform.position + projectPos;
        }

        ManageVerriere(true);
    }

    /// <summary>
    /// Blocked when either the move checks or the locked-door check fail.
    /// </summary>
    public bool CheckRestrictions(Transform tr, MovementDirection movementDirection)
    {
        return (Restricted(tr, movementDirection) || OtherRestricted(tr));
    }

    /// <summary>
    /// Checks a candidate transform before a move. Crush flags block only in their own direction
    /// and are cleared either way. Every link is tested for reversal, collapse, minimum length and
    /// leaving a gaine, then the amplitude limits are tested. Each failure shows a message; all
    /// checks run, and the result is true if any failed.
    /// </summary>
    private bool Restricted(Transform tr, MovementDirection movementDirection)
    {
        bool res = false;
        if (m_CrushObjectLeft && movementDirection == MovementDirection.Left)
        {
            m_CrushObjectLeft = false;
            CloisonManager.instance.DisplayErrorMessage("Un objet limite le deplacement dans ce sens");
            res = true;
        }

        if (m_CrushObjectRight && movementDirection == MovementDirection.Right)
        {
            m_CrushObjectRight = false;
            CloisonManager.instance.DisplayErrorMessage("Un objet limite le deplacement dans ce sens");
            res = true;
        }
        m_CrushObjectLeft = false;
        m_CrushObjectRight = false;

        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            Vector3 posS = SnapPointCloison(m_CloisonLinked[i]._Linked, LinkCloison.LinkedBy.Start, tr);
            Vector3 posE = SnapPointCloison(m_CloisonLinked[i]._Linked, LinkCloison.LinkedBy.End, tr);

            // Fails when the neighbour would point more than 1° away from its base direction or
            // become shorter than 0.01.
            if (Vector3.Angle(m_CloisonLinked[i]._Linked.transform.TransformDirection(posE - posS).normalized, m_CloisonLinked[i]._Linked.m_BaseDirection) > 1f || Vector3.Distance(posS, posE) < 0.01)
            {
                CloisonManager.instance.DisplayErrorMessage("Une cloison liee ne peut pas etre plus reduite");
                res = true;
            }


            if (m_CloisonLinked[i]._Type == LinkCloison.OrientationType.Perpendiculaire)
            {
                switch (m_CloisonLinked[i]._By)
                {
                    case LinkCloison.LinkedBy.Start:
                        // The remaining length must stay at or above the neighbour's minimum,
                        // which is 0.001 plus the space of its doors.
                        if (Vector3.Distance(posS, m_CloisonLinked[i]._Linked.m_EndPart.m_End) < m_CloisonLinked[i]._Linked.GetCloisonMinLength())
                        {
                            CloisonManager.instance.DisplayErrorMessage("Une cloison liee ne peut pas etre plus reduite");
                            res = true;
                        }
                        break;
                    case LinkCloison.LinkedBy.End:
                        if (Vector3.Distance(posE, m_CloisonLinked[i]._Linked.m_StartPart.m_Start) < m_CloisonLinked[i]._Linked.GetCloisonMinLength())
                        {
                            CloisonManager.instance.DisplayErrorMessage("Une cloison liee ne peut pas etre plus reduite");
                            res = true;
                        }
                        break;
                }
            }

            if (m_CloisonLinked[i]._Type == LinkCloison.OrientationType.Perpendiculaire
                && m_CloisonLinked[i]._Linked.m_IsGaine
                && movementDirection != MovementDirection.Static)
            {
                // This wall's touching end at the candidate transform must stay strictly between
                // the gaine's base ends.
                Vector3 localS = tr.TransformPoint(m_StartPart.m_Start);
                Vector3 localE = tr.TransformPoint(m_EndPart.m_End);
                Vector3 baseS = m_CloisonLinked[i]._Linked.transform.TransformPoint(m_CloisonLinked[i]._Linked.m_BaseStartPos);
                Vector3 baseE = m_CloisonLinked[i]._Linked.transform.TransformPoint(m_CloisonLinked[i]._Linked.m_BaseEndPos);

                if (!PointIsBetween(baseS, baseE, m_CloisonLinked[i]._ThisBy == LinkCloison.LinkedBy.Start ? localS : localE, false, debug ? 1 : 0))
                {
                    if (debug)
                    {
                        Debug.Log("gaine problem");
                        // Debug markers at the gaine's base ends are spawned only once per wall.
                        if (!debugcreate)
                        {
                            GameObject a = Instantiate(CloisonManager.instance.m_VertexPrefab);
                            GameObject a1 = Instantiate(CloisonManager.instance.m_VertexPrefab);
                            a.transform.position = baseS;
                            a1.transform.position = baseE;
                            debugcreate = true;
                        }

                    }
                    CloisonManager.instance.DisplayErrorMessage("La cloison ne peut pas sortir de la gaine");
                    res = true;
                }
            }
        }

        // The current offset is expressed in the candidate's local axes; its x sign tells the
        // side. Example: right amplitude 0.5, offset 0.6 to the right and a rightward move are
        // blocked.
        Vector3 relative = tr.InverseTransformDirection(m_PositionOffset);

        if (relative.x < 0f && m_PositionOffset.magnitude > m_UserData.left_amplitude && movementDirection == MovementDirection.Left)
        {
            CloisonManager.instance.DisplayErrorMessage("Limite de deplacement dans ce sens atteinte");
            res = true;
        }

        if (relative.x > 0f && m_PositionOffset.magnitude > m_UserData.right_amplitude && movementDirection == MovementDirection.Right)
        {
            CloisonManager.instance.DisplayErrorMessage("Limite de deplacement dans ce sens atteinte");
            res = true;
        }


        return res;
    }

    /// <summary>
    /// Returns true as soon as a perpendicular neighbour would be shortened below its base length
    /// with its new end inside one of its locked door spans.
    /// </summary>
    public bool OtherRestricted(Transform tr)
    {
        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            if (m_CloisonLinked[i]._Type == LinkCloison.OrientationType.Perpendiculaire)
            {
                switch (m_CloisonLinked[i]._By)
                {
                    case LinkCloison.LinkedBy.Start:
                        Vector3 posS = SnapPointCloison(m_CloisonLinked[i]._Linked, LinkCloison.LinkedBy.Start, tr);
                        if (Vector3.Distance(posS, m_CloisonLinked[i]._Linked.m_BaseEndPos) < Vector3.Distance(m_CloisonLinked[i]._Linked.m_BaseStartPos, m_CloisonLinked[i]._Linked.m_BaseEndPos)
                            && m_CloisonLinked[i]._Linked.DoorsRestricted(posS))
                            return true;
                        break;
                    case LinkCloison.LinkedBy.End:
                        Vector3 posE = SnapPointCloison(m_CloisonLinked[i]._Linked, LinkCloison.LinkedBy.End, tr);
                        if (Vector3.Distance(m_CloisonLinked[i]._Linked.m_BaseStartPos, posE) < Vector3.Distance(m_CloisonLinked[i]._Linked.m_BaseStartPos, m_CloisonLinked[i]._Linked.m_BaseEndPos)
                            && m_CloisonLinked[i]._Linked.DoorsRestricted(posE))
                            return true;
                        break;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The door span comes from the part's own transform, and the wanted point is converted from
    /// this wall's local space to world; the angle test is off.
    /// </summary>
    public bool DoorsRestricted(Vector3 wantedPos)
    {
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if(m_CloisonPartList[i].m_Type == PartType.Porte && m_CloisonPartList[i].m_IsLock)
            {
                Vector3 posS = m_CloisonPartList[i].transform.TransformPoint(m_CloisonPartList[i].m_Start);
                Vector3 posE = m_CloisonPartList[i].transform.TransformPoint(m_CloisonPartList[i].m_End);
                if(PointIsBetween(posS,posE,transform.TransformPoint(wantedPos), false, 0))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Largest half thickness among perpendicular neighbours at the given end, 0 when there are
    /// none. Example: neighbours 0.1 and 0.2 thick give 0.1.
    /// </summary>
    public float GetLinkedThickness(LinkCloison.LinkedBy linkby)
    {
        float offset = 0;

        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            if(m_CloisonLinked[i]._ThisBy == linkby && m_CloisonLinked[i]._Type == LinkCloison.OrientationType.Perpendiculaire && m_CloisonLinked[i]._Linked.m_Thickness / 2f > offset)
            {
                offset =m_CloisonLinked[i]._Linked.m_Thickness / 2f;
            }
        }

        return offset;
    }

    /// <summary>
    /// Rounds to two decimals, for example 0.707 to 0.71, so direction comparisons tolerate small
    /// float error.
    /// </summary>
    public float FD(float toFloor)
    {
        return Mathf.Round(toFloor * 100f) / 100f;
    }

    /// <summary>
    /// The horizontal offset from base is compared, after rounding, with ±right; if it has reached
    /// the matching amplitude, the wall is set onto that limit. Example: right (1,0,0), offset
    /// (0.6,0,0) and a max 0.5 away snap the wall to m_MaxRightPos.
    /// </summary>
    public void LimitLeftRightPosition(Transform customTransform)
    {
        Vector3 prePos = customTransform.position - m_BasePosition;
        prePos.y = 0;
        Vector3 posR = prePos.normalized;

        if (FD(posR.x) == FD(transform.right.x)
            && FD(posR.y) == FD(transform.right.y)
            && FD(posR.z) == FD(transform.right.z))
        {
            if (prePos.magnitude >= (m_MaxRightPos - m_BasePosition).magnitude)
            {
                transform.position = m_MaxRightPos;
            }
        }
        else if (FD(posR.x) == FD(-transform.right.x)
            && FD(posR.y) == FD(-transform.right.y)
            && FD(posR.z) == FD(-transform.right.z))
        {
            if (prePos.magnitude >= (m_MaxLeftPos - m_BasePosition).magnitude)
            {
                transform.position = m_MaxLeftPos;
            }
        }
    }


    /// <summary>
    /// Finds a chain of linked walls leading from this wall's End back to its Start, and stores it
    /// in m_RoomLink. Nodes are taken from the front of the open list, so the search is
    /// breadth-first, with each node's neighbours appended cheapest first. The two optional floors
    /// restrict neighbours to walls around them when possible.
    /// </summary>
    public void FindCloisonPath(MeshUpdater mendatoryCLM = null, MeshUpdater mendatoryCLM2 = null)
    {
        
        if (m_CloisonLinked.Count == 0)
            return;

        // Sentinel links: the search succeeds when it reaches this wall through a link arriving at
        // its Start.
        LinkCloison startPos = new LinkCloison(null, this, LinkCloison.LinkedBy.End, LinkCloison.LinkedBy.None, LinkCloison.OrientationType.None);
        LinkCloison targetPos = new LinkCloison(null, this, LinkCloison.LinkedBy.Start, LinkCloison.LinkedBy.None, LinkCloison.OrientationType.None);

        List<LinkCloison> openSet = new List<LinkCloison>();
        List<LinkCloison> closedSet = new List<LinkCloison>();
        // Closed by wall rather than by link, so a wall reached through either end is never
        // expanded twice.
        HashSet<CloisonParent> whichClosed = new HashSet<CloisonParent>();

        List<CloisonParent> mendatory = new List<CloisonParent>();
        if (mendatoryCLM != null)
            mendatory.AddRange(mendatoryCLM.m_CloisonAround);
        if (mendatoryCLM2 != null)
            mendatory.AddRange(mendatoryCLM2.m_CloisonAround);


        LinkCloison closestToGo = null;
        LinkCloison closestBorn = null;

        int lowestCost = 1000000;

        // Seeds the search with the cheapest eligible End link: 1 for an ordinary perpendicular
        // wall, 3 for exterior, paint or non-perpendicular. Deleted fusing walls and walls
        // ignoring pathfinding are excluded; on a tie, the first link wins.
        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            m_CloisonLinked[i].parentT = null;
            if (m_CloisonLinked[i]._ThisBy != LinkCloison.LinkedBy.End)
                continue;

            if (m_CloisonLinked[i]._Linked.m_CloisonType == CloisonType.Delete &&
                m_CloisonLinked[i]._Linked.m_UserData.fusion_adj_floors)
                continue;

            if (m_CloisonLinked[i]._Linked.m_UserData.ignore_pathfinding)
                continue;

            if (closestToGo == null)
                closestToGo = m_CloisonLinked[i];


            int cost = 0;

            if (m_CloisonLinked[i]._Linked.m_CloisonType == CloisonType.Ext
                || m_CloisonLinked[i]._Linked.m_CloisonType == CloisonType.Peinture
                || m_CloisonLinked[i]._Type != LinkCloison.OrientationType.Perpendiculaire)
            {
                cost += 3;
            }
            else
            {
                cost += 1;
            }

            if (cost < lowestCost)
            {
                lowestCost = cost;
                closestBorn = m_CloisonLinked[i];
            }
        }

        if (closestToGo != null)
            openSet.Add(closestBorn != null ? closestBorn : closestToGo);

        while (openSet.Count > 0)
        {
            LinkCloison currentNode = openSet[0];
            openSet.Remove(currentNode);

            if (whichClosed.Contains(currentNode._Linked))
                continue;

            closedSet.Add(currentNode);
            whichClosed.Add(currentNode._Linked);

            // Goal reached when the current link leads to this wall and arrives at its Start end.
            if (currentNode._Linked == targetPos._Linked && currentNode._By == targetPos._ThisBy)
            {
                m_RoomLink = RetracePath(new LinkCloison(null,this, LinkCloison.LinkedBy.End, LinkCloison.LinkedBy.None, LinkCloison.OrientationType.None), currentNode);

                if (m_InitialRoomLink.Count == 0)
                {
                    for (int i = 0; i < m_RoomLink.Count; i++)
                    {
                        m_InitialRoomLink.Add(m_RoomLink[i]);
                    }
                }
                return;
            }

            List<LinkCloison> listOrderedByDist = new List<LinkCloison>();

            for (int i = 0; i < currentNode._Linked.m_CloisonLinked.Count; i++)
            {
                // With mandatory floors, only neighbours around them are taken; without any floor,
                // every neighbour is.
                if (mendatory.Contains(currentNode._Linked.m_CloisonLinked[i]._Linked) ||
                    (mendatoryCLM == null && mendatoryCLM2 == null))
                {
                    LinkCloison neighbor = currentNode._Linked.m_CloisonLinked[i];

                    int cost = 0;

                    int linkCost = neighbor._This.cost;

                    // Example cost: a perpendicular base wall without faience costs 1 + 6 = 7; the
                    // current wall's own cost is then added on the neighbour.
                    if (neighbor._Linked.m_CloisonType == CloisonType.Ext
                        || neighbor._Linked.m_CloisonType == CloisonType.Peinture
                        || neighbor._Linked.m_CloisonType == CloisonType.Gaine
                        || neighbor._Type != LinkCloison.OrientationType.Perpendiculaire)
                    {
                        cost += 3;
                    }
                    else
                    {
                        cost += 1;
                    }

                    if (neighbor._Linked.m_HaveFaience)
                    {
                        cost += 1;
                    }
                    else
                    {
                        cost += 6;
                    }

                    // With both floors given, a hop from a wall around them adds 1, any other hop
                    // adds 100, which pushes those hops to the end of the sorted order.
                    if (mendatoryCLM != null && mendatoryCLM2 != null)
                    {
                        if (mendatory.Contains(currentNode._Linked))
                            cost += 1;
                        else
                            cost += 100; // Ajouter un poids si le voisin n'est pas "obligatoire"
                    }


                    neighbor._Linked.cost = cost + neighbor._This.cost;
                    listOrderedByDist.Add(currentNode._Linked.m_CloisonLinked[i]);
                }
            }

            // When no neighbour lies around the mandatory floors, all neighbours are taken with
            // the same costs, so the search can still go on.
            if (listOrderedByDist.Count < 1)
            {
                for (int i = 0; i < currentNode._Linked.m_CloisonLinked.Count; i++)
                {
                    LinkCloison neighbor = currentNode._Linked.m_CloisonLinked[i];

                    int cost = 0;

                    int linkCost = neighbor._This.cost;

                    if (neighbor._Linked.m_CloisonType == CloisonType.Ext
                        || neighbor._Linked.m_CloisonType == CloisonType.Peinture
                        || neighbor._Linked.m_CloisonType == CloisonType.Gaine
                        || neighbor._Type != LinkCloison.OrientationType.Perpendiculaire)
                    {
                        cost += 3;
                    }
                    else
                    {
                        cost += 1;
                    }

                    if (neighbor._Linked.m_HaveFaience)
                    {
                        cost += 1;
                    }
                    else
                    {
                        cost += 6;
                    }

                    if (mendatoryCLM != null && mendatoryCLM2 != null)
                    {
                        if (mendatory.Contains(currentNode._Linked))
                            cost += 1;
                        else
                            cost += 100; // Ajouter un poids si le voisin n'est pas "obligatoire"
                    }

                    neighbor._Linked.cost = cost + neighbor._This.cost;
                    listOrderedByDist.Add(currentNode._Linked.m_CloisonLinked[i]);
                }
            }



            List<LinkCloison> neighbors = new List<LinkCloison>();

            // Only this node's neighbours are sorted; the open list as a whole is not reordered.
            listOrderedByDist.Sort((LinkCloison s1, LinkCloison s2) => s1._Linked.cost.CompareTo(s2._Linked.cost));
            neighbors = listOrderedByDist;

            for (int i = 0; i < neighbors.Count; i++)
            {
                LinkCloison neighbor = neighbors[i];

                if (closedSet.Contains(neighbor) || whichClosed.Contains(neighbor._Linked))
                    continue;

                if (neighbor._Linked.m_CloisonType == CloisonType.Delete &&
                    neighbor._Linked.m_UserData.fusion_adj_floors)
                    continue;

                if (neighbor._Linked == this && neighbor._By == LinkCloison.LinkedBy.End)
                    continue;

                if (neighbor._Linked.m_UserData.ignore_pathfinding)
                    continue;

                if(neighbor._Linked.m_CloisonType == CloisonType.Ext)
                    continue;

                // A link that leaves through the same end the walk arrived by is skipped, so the
                // route crosses each wall to its other end.
                if (currentNode._By == neighbor._ThisBy)
                    continue;

                if (openSet.Contains(neighbor))
                    continue;

                // The parent is set only for links newly added to the open list, so RetracePath
                // follows first discovery.
                neighbor.parentT = currentNode;


                if (!openSet.Contains(neighbor))
                {
                    if (m_InitialRoomLink.Count != 0)
                    {
                        openSet.Add(neighbor);
                    }
                    else
                    {
                        openSet.Add(neighbor);
                    }
                }
            }
        }

    }

    /// <summary>
    /// True when any link of the first recorded route leads to the given wall.
    /// </summary>
    private bool ExistInInitialRoomLink(CloisonParent toTest)
    {
        for (int i = 0; i < m_InitialRoomLink.Count; i++)
        {
            if (m_InitialRoomLink[i]._Linked == toTest)
                return true;
        }

        return false;
    }

    private List<LinkCloison> RetracePath(LinkCloison startNode, LinkCloison targetNode)
    {
        // Initialiser le chemin corrigé avec le nœud de destination initial
        List<LinkCloison> path = new List<LinkCloison>();
        // Walks back from the target along parentT until it reaches a link leading to this wall or
        // a link without a parent, which is the seed.
        LinkCloison currentNode = targetNode.parentT;

        // Ajouter le nœud de destination actuel au chemin corrigé
        path.Add(targetNode);

        // Parcourir la liste du chemin à rebours jusqu'à atteindre la source
        while (currentNode._Linked != startNode._Linked)
        {
            path.Add(currentNode);

            // Mettre à jour le nœud actuel et le nœud parent
            if (currentNode.parentT == null)
                break;
            currentNode = currentNode.parentT;
        }

        // Inverser l'ordre du chemin corrigé pour le mettre dans le bon ordre
        path.Reverse();

        // Renvoyer le chemin corrigé
        return path;
    }

    /// <summary>
    /// Groups consecutive children with the same name keyword into new CloisonPart objects. The
    /// groups are built under a temporary object that copies this transform, so reparenting keeps
    /// poses. A new group starts on each keyword change, and also every sixth child, since the
    /// counter counts every child and resets only at 6. Example: full, full, door, full gives
    /// groups full0, door2 and full3.
    /// </summary>
    private void ReparentParts()
    {
        List<GameObject> cloisons = new List<GameObject>();

        GameObject fake = new GameObject();
        fake.name = "FAKE";
        fake.transform.position = transform.position;
        fake.transform.rotation = transform.rotation;
        fake.transform.localScale = transform.localScale;

        string last = "";

        int lastIndex = -1;
        int count = 0;

        List<List<Transform>> index = new List<List<Transform>>();

        for (int i = 0; i < transform.childCount; i++)
        {
            if (GetMeshKeyword(transform.GetChild(i)) != last || count == 6)
            {
                if (count == 6)
                    count = 0;
                last = GetMeshKeyword(transform.GetChild(i));
                GameObject to_add = new GameObject();
                // The placeholder name is replaced right away by the keyword plus the index of the
                // group's first child.
                to_add.name = "2";
                (to_add.transform).name = last + i;
                cloisons.Add(to_add);
                cloisons[cloisons.Count - 1].transform.parent = fake.transform;
                cloisons[cloisons.Count - 1].AddComponent<CloisonPart>();
                m_CloisonPartList.Add(cloisons[cloisons.Count - 1].GetComponent<CloisonPart>());

                index.Add(new List<Transform>());

                lastIndex++;
            }

            count++;
            index[lastIndex].Add(transform.GetChild(i));
        }

        for (int i = 0; i < index.Count; i++)
        {
            for (int j = 0; j < index[i].Count; j++)
            {
                // Children are moved into their group in original order, which fixes part order
                // and therefore start and end parts.
                index[i][j].parent = fake.transform.GetChild(i);
            }
        }

        List<Transform> parts = new List<Transform>();


        for (int i = 0; i < fake.transform.childCount; i++)
        {
            parts.Add(fake.transform.GetChild(i));
        }

        for (int i = 0; i < parts.Count; i++)
        {
            CloisonPart cpart;

            // Groups return under this wall in creation order and are initialised with it as
            // owner.
            parts[i].parent = transform;
            cpart = parts[i].GetComponent<CloisonPart>();
            cpart.Init(this);

        }





        GetInfoChild();

        Destroy(fake);

    }

    /// <summary>
    /// Main thickness comes from the first part; adjacent thickness from the first plinth part,
    /// else the first faience part, else it is left unchanged.
    /// </summary>
    private void GetInfoChild()
    {
        m_Thickness = m_CloisonPartList[0].m_Thickness;

        CloisonPart initialPart = GetNextCloisonPartOfType(PartType.Plinthe);
        if (initialPart == null)
            initialPart = GetNextCloisonPartOfType(PartType.Faience);
        if (initialPart == null)
        {
            return;
        }

        m_AdjThickness = initialPart.m_Thickness;
    }

    /// <summary>
    /// The first matching tag wins; untagged consecutive children share the "unknow" keyword and so
    /// group together.
    /// </summary>
    private string GetMeshKeyword(Transform t)
    {
        if (t.name.Contains("_Full_"))
            return "full";
        if (t.name.Contains("_Half_"))
            return "half";
        if (t.name.Contains("_Verriere_"))
            return "verriere";
        if (t.name.Contains("_Door_"))
            return "door";
        if (t.name.Contains("_Window_"))
            return "window";
        if (t.name.Contains("_Plinthe_"))
            return "plinthe";
        if (t.name.Contains("_Faience_"))
            return "faience";

        return "unknow";
    }

    /// <summary>
    /// Sets thickness and height from the manager limits or user data for each handled type. Types
    /// outside the switch keep their current thickness and height. Adjacent parts are shown first
    /// and hidden again for fully glazed and deleted walls.
    /// </summary>
    public void ChangeCloisonType(CloisonType type)
    {
        SetAdjacentVisibility(true);
        switch (type)
        {
            case CloisonType.Base:
                m_Thickness = MIVATIXManager.instance.m_Limitations.base_cloison_thick;
                m_Height = m_UserData.base_height;
                Debug.Log("base");
                break;
            case CloisonType.IsolationPhonique:
                m_Thickness = MIVATIXManager.instance.m_Limitations.phonique_cloison_thick;
                m_Height = m_UserData.base_height;
                break;
            case CloisonType.Renforcee:
                m_Thickness = MIVATIXManager.instance.m_Limitations.renforcee_cloison_thick;
                m_Height = m_UserData.base_height;
                break;
            case CloisonType.MiVerriere:
                m_Thickness = MIVATIXManager.instance.m_Limitations.base_cloison_thick;
                m_Height = MIVATIXManager.instance.m_Limitations.verriere_bottom_height;
                break;
            case CloisonType.ToutVerriere:
                m_Thickness = MIVATIXManager.instance.m_Limitations.base_cloison_thick;
                m_Height = 0.01f;
                SetAdjacentVisibility(false);
                break;
            case CloisonType.Demi:
                m_Thickness = MIVATIXManager.instance.m_Limitations.base_cloison_thick;
                m_Height = MIVATIXManager.instance.m_Limitations.half_cloison_height;
                break;
            case CloisonType.Delete:
                m_Thickness = MIVATIXManager.instance.m_Limitations.base_cloison_thick;
                m_Height = 0.01f;
                SetAdjacentVisibility(false);
                Debug.Log("delete");
                break;
        }


        m_CloisonType = type;

        // Extensions take the same type recursively, so clones follow their creator.
        for (int i = 0; i < m_Extention.Count; i++)
        {
            m_Extention[i]._Mesh.ChangeCloisonType(m_CloisonType);
        }

        // Glass is cleared here and rebuilt later by ManageVerriere for the glass types.
        DeleteVerriere();

        lastHeight = m_Height;
        m_ForceUpdate = true;
        StartCoroutine(ReplaceCollision());
    }

    /// <summary>
    /// Rebuilds the list of floors touching this wall and registers the wall in each floor's
    /// m_CloisonAround. Every branch ends up adding each adjacent floor of every sub-mesh once.
    /// haveOpenSide records whether any sub-mesh is open.
    /// </summary>
    public void GetDirectFloor()
    {
        m_DirectFloor.Clear();
        haveOpenSide = false;
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            for (int j = 0; j < m_CloisonPartList[i].m_SubMesh.Count; j++)
            {
                if (m_CloisonPartList[i].m_SubMesh[j].isOpenCloison)
                {
                    for (int n = 0; n < m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor.Count; n++)
                    {
                        if (m_DirectFloor.Contains(m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor[n]))
                            continue;

                        m_DirectFloor.Add(m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor[n]);
                        MeshUpdater mu = m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor[n];
                        if (!mu.m_CloisonAround.Contains(this))
                            mu.m_CloisonAround.Add(this);
                    }
                }
                else
                {
                    if (!m_CloisonPartList[i].m_SubMesh[j].isOpenCloison && m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor.Count == 1)
                    {
                        for (int n = 0; n < m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor.Count; n++)
                        {
                            if (m_DirectFloor.Contains(m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor[n]))
                                continue;

                            if (m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor.Count != 1)
                                continue;

                            m_DirectFloor.Add(m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor[n]);
                            MeshUpdater mu = m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor[n];
                            if (!mu.m_CloisonAround.Contains(this))
                                mu.m_CloisonAround.Add(this);


                        }
                    }
                    else
                    {
                        for (int n = 0; n < m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor.Count; n++)
                        {
                            if (m_DirectFloor.Contains(m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor[n]))
                                continue;

                            m_DirectFloor.Add(m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor[n]);
                            MeshUpdater mu = m_CloisonPartList[i].m_SubMesh[j].m_DirectAdjFloor[n];
                            if (!mu.m_CloisonAround.Contains(this))
                                mu.m_CloisonAround.Add(this);

                        }
                    }
                }

                if (m_CloisonPartList[i].m_SubMesh[j].isOpenCloison)
                {
                    haveOpenSide = true;
                }
            }
        }

        // Only the first non-empty result is kept as the base floors; later calls leave it alone.
        if (m_BaseDirectFloor.Count == 0)
        {
            for (int i = 0; i < m_DirectFloor.Count; i++)
            {
                m_BaseDirectFloor.Add(m_DirectFloor[i]);
            }
        }
    }

    /// <summary>
    /// When user data asks to fuse floors, the smallest and largest base floors by surface are
    /// found; the first one wins ties, and with one floor both are the same. The smaller one is
    /// zeroed and hidden, then its label modification is removed. The larger floor's master then
    /// reruns the path search with both floors as mandatory. Example: surfaces 12 and 5 hide the 5
    /// floor.
    /// </summary>
    public void FusionFloor()
    {
        if (m_UserData.fusion_adj_floors && !m_UserData.ignore_pathfinding)
        {
            Debug.Log("Try fusion");
            MeshUpdater larger = null;
            MeshUpdater small = null;

            for (int i = 0; i < m_BaseDirectFloor.Count; i++)
            {
                if (larger == null)
                    larger = m_BaseDirectFloor[i];
                if (small == null)
                    small = m_BaseDirectFloor[i];

                if (m_BaseDirectFloor[i].m_Surface < small.m_Surface)
                    small = m_BaseDirectFloor[i];

                if (m_BaseDirectFloor[i].m_Surface > larger.m_Surface)
                    larger = m_BaseDirectFloor[i];

            }

            if (larger == null)
                return;

            if (small == null)
                return;

            small.m_Surface = 0;
            small.gameObject.SetActive(false);
            larger.m_CloisonMaster.FindCloisonPath(larger, small);

            small.m_Label.DeleteLabelModification(small.m_Label.m_Label.id);

            StartCoroutine(CloisonManager.instance.UpdateSpecificSols(m_DirectFloor));
        }
    }

    /// <summary>
    /// Deleting sets this wall and its extensions to Delete, with renderers shown only while the
    /// manager's cloison mode is active, and fuses floors unless delayed. Restoring sets Base,
    /// shows everything and re-shows base floors, then re-runs each floor master's path search.
    /// Colliders are rebuilt in both cases.
    /// </summary>
    public void DeleteWall(bool delete, bool delayFloor = false)
    {
        MIVATIXCloison tm = MIVATIXManager.instance.GetMIVATIXParentByTag("cloison") as MIVATIXCloison;
        if (delete)
        {
            ChangeCloisonType(CloisonType.Delete);

            for (int i = 0; i < m_Extention.Count; i++)
            {
                m_Extention[i]._Mesh.ChangeCloisonType(CloisonType.Delete);
                if (tm.isActivate)
                {
                    m_Extention[i]._Mesh.ToggleRenderer(true);
                }
                else
                {
                    m_Extention[i]._Mesh.ToggleRenderer(false);
                }
            }

            if (!delayFloor)
            {
                FusionFloor();
            }

            if (tm.isActivate)
            {
                ToggleRenderer(true);
            }
            else
            {
                ToggleRenderer(false);
            }

        }
        else
        {
            ChangeCloisonType(CloisonType.Base);
            for (int i = 0; i < m_Extention.Count; i++)
            {
                m_Extention[i]._Mesh.ChangeCloisonType(CloisonType.Base);
                m_Extention[i]._Mesh.ToggleRenderer(true);
            }

            if (m_UserData.fusion_adj_floors && !m_UserData.ignore_pathfinding)
            {
                for (int j = 0; j < m_BaseDirectFloor.Count; j++)
                {
                    m_BaseDirectFloor[j].gameObject.SetActive(true);
                }

                for (int i = 0; i < m_BaseDirectFloor.Count; i++)
                {
                    m_BaseDirectFloor[i].m_CloisonMaster.FindCloisonPath();
                }

                StartCoroutine(CloisonManager.instance.UpdateSpecificSols(m_DirectFloor));
            }

            ToggleRenderer(true);
        }


        StartCoroutine(ReplaceCollision());
    }

    private void GetCurrentLength()
    {
        m_CurrentLength = Vector3.Distance(m_StartPart.m_Start, m_EndPart.m_End);
    }

    /// <summary>
    /// Counts principal parts not marked deleted.
    /// </summary>
    public int GetCountValid()
    {
        int val = 0;
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if (m_CloisonPartList[i].m_PositionType == PositionType.Principale && !m_CloisonPartList[i].m_IsDeleted)
                val++;
        }

        return val;
    }

    /// <summary>
    /// Parts are matched by exact start and end equality: adjacent ones become adjacents, secondary
    /// ones become dependants.
    /// </summary>
    public void FindPartAdjacent(CloisonPart cloisonPart)
    {
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if (m_CloisonPartList[i] != cloisonPart && m_CloisonPartList[i].m_Start == cloisonPart.m_Start && m_CloisonPartList[i].m_End == cloisonPart.m_End && m_CloisonPartList[i].m_PositionType == PositionType.Adjacente)
            {
                cloisonPart.m_Adjacents.Add(m_CloisonPartList[i]);
            }
            if (m_CloisonPartList[i] != cloisonPart && m_CloisonPartList[i].m_Start == cloisonPart.m_Start && m_CloisonPartList[i].m_End == cloisonPart.m_End && m_CloisonPartList[i].m_PositionType == PositionType.Secondaire)
            {
                cloisonPart.m_Dependant.Add(m_CloisonPartList[i]);
            }
        }
    }

    /// <summary>
    /// First and last principal parts in list order; with no principal part, both references keep
    /// their previous value.
    /// </summary>
    public void GetStartEndPart()
    {
        List<CloisonPart> principales = new List<CloisonPart>();
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if (m_CloisonPartList[i].m_PositionType == PositionType.Principale)
            {
                principales.Add(m_CloisonPartList[i]);
            }

        }
        if(principales.Count > 0)
        {
            m_StartPart = principales[0];
            m_EndPart = principales[principales.Count - 1];
        }
    }

    /// <summary>
    /// Rebuilds links to every registered wall except this one and "_mext" walls. Vector3.Angle
    /// returns 0 to 180, so below 20 or above 160 is parallel and 70 to 110 is perpendicular. The
    /// contact radius is the larger detection distance minus 0.02: 0.15 and 0.12 give 0.13.
    /// </summary>
    public void FindCloisonAround()
    {
        m_CloisonLinked.Clear();
        Vector3 startPos = transform.TransformPoint(m_StartPart.m_Start);
        Vector3 endPos = transform.TransformPoint(m_EndPart.m_End);

        for (int i = 0; i < CloisonManager.instance.m_CloisonList.Count; i++)
        {
            CloisonParent cx = CloisonManager.instance.m_CloisonList[i];
            if (cx == this || cx.gameObject.name.ToLower().Contains("_mext"))
                continue;

            Vector3 startPX = cx.transform.TransformPoint(cx.m_StartPart.m_Start);
            Vector3 endPX = cx.transform.TransformPoint(cx.m_EndPart.m_End);

            float angle = Vector3.Angle(transform.forward, cx.transform.forward);
            LinkCloison.OrientationType orialink = LinkCloison.OrientationType.None;
            if ((angle < 20f && angle > -20f) || (angle < 200f && angle > 160f))
                orialink = LinkCloison.OrientationType.Parallele;
            else if ((angle < 110f && angle > 70f) || (angle < 290f && angle > 250f))
                orialink = LinkCloison.OrientationType.Perpendiculaire;

            LinkCloison link = null;

            float minDist = Mathf.Max(m_DetectionDistance - 0.02f, cx.m_DetectionDistance - 0.02f);


            // Four end pairs are tested in turn and a later match replaces an earlier one, so each
            // neighbour yields at most one link, with End–End winning.
            if (Vector3.Distance(startPos, startPX) < minDist)
                link = new LinkCloison(this, cx, LinkCloison.LinkedBy.Start, LinkCloison.LinkedBy.Start, orialink);

            if (Vector3.Distance(startPos, endPX) < minDist)
                link = new LinkCloison(this, cx, LinkCloison.LinkedBy.Start, LinkCloison.LinkedBy.End, orialink);

            if (Vector3.Distance(endPos, startPX) < minDist)
                link = new LinkCloison(this, cx, LinkCloison.LinkedBy.End, LinkCloison.LinkedBy.Start, orialink);

            if (Vector3.Distance(endPos, endPX) < minDist)
                link = new LinkCloison(this, cx, LinkCloison.LinkedBy.End, LinkCloison.LinkedBy.End, orialink);

            if (link != null && !m_CloisonLinked.Contains(link) && link._Linked != null)
                m_CloisonLinked.Add(link);
        }
    }

    /// <summary>
    /// With testAngle, any non-zero angle between the two directions rejects the point. The
    /// distance test then requires the point to be closer than the segment length to both ends.
    /// Example: a (0,0,0), b (0,0,2): (0,0,1) passes and (0,0,2.5) fails; (0.5,0,1) also passes
    /// when the angle test is off.
    /// </summary>
    public bool PointIsBetween(Vector3 a, Vector3 b, Vector3 tested, bool testAngle = true, float distMarge = 0f)
    {
        Vector3 toTarget = (tested - a).normalized;
        Vector3 toDegFrom0to1 = (b - a).normalized;

        float dot = Vector3.Angle(toTarget, toDegFrom0to1);

        if (testAngle && dot > 0f)
            return false;

        float dist0to1 = Vector3.Distance(a, b);
        float dist0toTarget = Vector3.Distance(a, tested);
        float dist1toTarget = Vector3.Distance(b, tested);

        if (dist0toTarget >= dist0to1 || dist1toTarget >= dist0to1)
            return false;

        return true;
    }

    /// <summary>
    /// Aligned when forward axes are within 5° of parallel or anti-parallel.
    /// </summary>
    public bool IsAlign(Transform other)
    {
        float marge = 5f;
        if (Vector3.Angle(transform.forward, other.forward) < marge || Vector3.Angle(transform.forward, other.forward) > 180f - marge)
        {
            return true;
        }
        return false;
    }

    public float GetCloisonLength()
    {
        return Vector3.Distance(m_StartPart.m_Start, m_EndPart.m_End);
    }

    /// <summary>
    /// Example: one door part with space 0.9 gives a minimum length of 0.901.
    /// </summary>
    public float GetCloisonMinLength()
    {
        float minLen = 0.001f;
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if (m_CloisonPartList[i].m_Type == PartType.Porte && !m_CloisonPartList[i].m_IsDeleted)
            {
                minLen += m_CloisonPartList[i].m_DoorSpace;
            }
        }

        return minLen;
    }

    public CloisonPart GetNextCloisonPartOfType(PartType type)
    {
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if (m_CloisonPartList[i].m_Type == type)
                return m_CloisonPartList[i];
        }
        return null;
    }

    public CloisonPart GetLastCloisonOfType(PositionType type)
    {
        for (int i = m_CloisonPartList.Count - 1; i >= 0; i--)
        {
            if (m_CloisonPartList[i].m_PositionType == type)
                return m_CloisonPartList[i];
        }
        return null;
    }

    public void CheckAssociation()
    {
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            m_CloisonPartList[i].CheckEncadrement();
        }
    }

    /// <summary>
    /// Removes the move modification of each dependant object through the colour manager, as a
    /// group or as single furniture.
    /// </summary>
    public void ResetDependantPosition()
    {
        MIVATIXCouleur tm_color = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Color) as MIVATIXCouleur;
        for (int i = 0; i < m_DependantObject.Count; i++)
        {
            if (m_DependantObject[i].m_IsGroup)
                tm_color.DeleteModification(null, m_DependantObject[i].group, TypeModification.Move);

            if (!m_DependantObject[i].m_IsGroup)
                tm_color.DeleteModification(m_DependantObject[i].furni, null, TypeModification.Move);
        }
    }

    /// <summary>
    /// Maps states to colour slots 0, 1, 2 and 4; a non-editable wall keeps its current colour for
    /// the before-select state.
    /// </summary>
    public void ChangeColorState(ColorState state)
    {
        m_State = state;

        switch (m_State)
        {
            case ColorState.None:
                ChangeColor(CloisonManager.instance.m_CloisonColorState[0]);
                break;
            case ColorState.BeforeSelect:
                if (m_UserData.editable)
                    ChangeColor(CloisonManager.instance.m_CloisonColorState[1]);
                break;
            case ColorState.Selected:
                ChangeColor(CloisonManager.instance.m_CloisonColorState[2]);
                break;
            case ColorState.Subimpact:
                ChangeColor(CloisonManager.instance.m_CloisonColorState[0]);
                break;
            case ColorState.Deleted:
                ChangeColor(CloisonManager.instance.m_CloisonColorState[4]);
                break;
        }
    }

    /// <summary>
    /// Only "_top_" sub-meshes of non-plinth, non-faience parts are tinted. Each call with the
    /// before-select colour lifts the mesh another 0.00001, and other colours leave it where it is.
    /// Accessing material gives each renderer its own material instance.
    /// </summary>
    private void ChangeColor(Color color)
    {
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            for (int j = 0; j < m_CloisonPartList[i].m_SubMesh.Count; j++)
            {

                if (m_CloisonPartList[i] == null
                    || m_CloisonPartList[i].m_SubMesh[j] == null
                    || m_CloisonPartList[i].m_SubMesh[j].gameObject == null
                    || !m_CloisonPartList[i].m_SubMesh[j].gameObject.name.Contains("_top_")
                    || m_CloisonPartList[i].m_Type == PartType.Plinthe
                    || m_CloisonPartList[i].m_Type == PartType.Faience)
                    continue;

                Vector3 posm = m_CloisonPartList[i].m_SubMesh[j].transform.localPosition;
                if (color == CloisonManager.instance.m_CloisonColorState[1])
                {
                    m_CloisonPartList[i].m_SubMesh[j].transform.localPosition = new Vector3(posm.x, posm.y + .00001f, posm.z);
                }
                else
                {
                    m_CloisonPartList[i].m_SubMesh[j].transform.localPosition = new Vector3(posm.x, posm.y, posm.z);
                }
                m_CloisonPartList[i].m_SubMesh[j].gameObject.GetComponent<MeshRenderer>().material.color = color;
            }
        }
    }

    /// <summary>
    /// Non-editable walls ignore selection. Otherwise selection mode is turned off, every wall is
    /// reset, this wall is marked selected and its neighbours impacted, and the add or delete
    /// button is chosen by type. Ceiling mesh colliders and the door box collider are disabled
    /// until OnUnselect re-enables them.
    /// </summary>
    public void OnSelect()
    {
        if (!m_UserData.editable)
            return;

        CloisonManager cmin = CloisonManager.instance;

        m_IsSelected = true;
        cmin.m_OnSelection = false;

        cmin.ChangeAllCloisonState(ColorState.None);
        ChangeColorState(ColorState.Selected);

        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            m_CloisonLinked[i]._Linked.ChangeColorState(ColorState.Subimpact);
        }
        
        cmin.m_SelectedCloison = this;

        if(m_CloisonType == CloisonType.Delete)
        {
            CanvasManager.instance.m_AddCloison.SetActive(true);
            CanvasManager.instance.m_DeleteCloison.SetActive(false);
        }
        else
        {
            CanvasManager.instance.m_AddCloison.SetActive(false);
            CanvasManager.instance.m_DeleteCloison.SetActive(true);
        }

        CanvasManager.instance.m_CloisonGeneralPopup.SetActive(true);

        List<BaseMaterial> plafond = CanvasManager.instance.m_FileLoader.plafonds;
        for (int i = 0; i < plafond.Count; i++)
        {
            plafond[i].gameObject.GetComponent<MeshCollider>().enabled = false;
        }

        cmin.OnSelectCloisonInterface();

        if(m_DoorPart != null && m_DoorPart.m_DoorObject != null && m_DoorPart.m_DoorObject.GetComponent<BoxCollider>() != null)
            m_DoorPart.m_DoorObject.GetComponent<BoxCollider>().enabled = false;
    }

    /// <summary>
    /// Reverses OnSelect: selection mode back on, every wall set to the before-select state, and
    /// the door and ceiling colliders enabled again.
    /// </summary>
    public void OnUnselect()
    {
        m_IsSelected = false;
        CloisonManager.instance.m_OnSelection = true;
        CloisonManager.instance.m_SelectedCloison = null;
        CloisonManager.instance.ChangeAllCloisonState(ColorState.BeforeSelect);

        if (m_DoorPart != null && m_DoorPart.m_DoorObject != null && m_DoorPart.m_DoorObject.GetComponent<BoxCollider>() != null)
            m_DoorPart.m_DoorObject.GetComponent<BoxCollider>().enabled = true;

        List<BaseMaterial> plafond = CanvasManager.instance.m_FileLoader.plafonds;
        for (int i = 0; i < plafond.Count; i++)
        {
            plafond[i].gameObject.GetComponent<MeshCollider>().enabled = true;
        }
    }

    /// <summary>
    /// Returns this wall plus the walls gathered by GetFaienceSpecial.
    /// </summary>
    public List<CloisonParent> MutualisedMovement()
    {
        List<CloisonParent> res = new List<CloisonParent>();
        List<CloisonParent> list = new List<CloisonParent>();
        list.Add(this);

        res.AddRange(GetFaienceSpecial(list));
        return res;
    }

    /// <summary>
    /// Adds every non-perpendicular neighbour not already in the shared list, along with its
    /// extension clones. It recurses only through neighbours that have faience. The already-in-list
    /// check stops cycles, while extension meshes are appended without that check.
    /// </summary>
    public List<CloisonParent> GetFaienceSpecial(List<CloisonParent> actual)
    {
        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            CloisonParent n = m_CloisonLinked[i]._Linked;
            if (m_CloisonLinked[i]._Type == LinkCloison.OrientationType.Perpendiculaire)
                continue;

            if (actual.Contains(n))
                continue;

            actual.Add(n);

            for (int a = 0; a < n.m_Extention.Count; a++)
            {
                actual.Add(n.m_Extention[a]._Mesh);
            }

            if (n.m_HaveFaience)
                actual = n.GetFaienceSpecial(actual);
        }
        return actual;
    }

    /// <summary>
    /// Casts rays from twelve probe points, six on each side at start, centre and end, each low at
    /// 0.15 and high at height minus 0.15. The lateral offset is half the thickness plus the
    /// adjacent thickness plus 0.075. Start points shift +0.3 and end points −0.3 along local z.
    /// Example: thickness 0.1 and adjacent 0.01 give an offset of 0.135.
    /// </summary>
    public void CotateCloison()
    {
        List<Vector3> points = new List<Vector3>();
        float offset = 0.15f;
        float thickness = m_Thickness / 2f + m_AdjThickness;
        points.Add(m_CurrentWorldStartPos + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3(-(thickness + offset / 2f), offset, offset * 2f)));
        points.Add(transform.position + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3(-(thickness + offset / 2f), offset, 0)));
        points.Add(m_CurrentWorldEndPos + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3(-(thickness + offset / 2f), offset, -offset * 2f)));
        points.Add(m_CurrentWorldStartPos + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3(-(thickness + offset / 2f), m_Height - offset, offset * 2f)));
        points.Add(transform.position + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3(-(thickness + offset / 2f), m_Height - offset, 0)));
        points.Add(m_CurrentWorldEndPos + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3(-(thickness + offset / 2f), m_Height - offset, -offset * 2f)));

        points.Add(m_CurrentWorldStartPos + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3((thickness + offset / 2f), offset, offset * 2f)));
        points.Add(transform.position + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3((thickness + offset / 2f), offset, 0)));
        points.Add(m_CurrentWorldEndPos + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3((thickness + offset / 2f), offset, -offset * 2f)));
        points.Add(m_CurrentWorldStartPos + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3((thickness + offset / 2f), m_Height - offset, offset * 2f)));
        points.Add(transform.position + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3((thickness + offset / 2f), m_Height - offset, 0)));
        points.Add(m_CurrentWorldEndPos + (Quaternion.AngleAxis(transform.localEulerAngles.y, transform.up) * new Vector3((thickness + offset / 2f), m_Height - offset, -offset * 2f)));

        float left = 999999;
        float right = 999999;

        CloisonParent a = null;
        CloisonParent b = null;

        // The first six probes cast toward −right and the rest toward +right, on the "Appartement"
        // layer up to 1000; the shortest hit per side, and the wall it belongs to, are kept.
        for (int i = 0; i < points.Count; i++)
        {
            if (i <= 5)
            {
                if (Physics.Raycast(new Ray(points[i], -transform.right), out RaycastHit r, 1000, LayerMask.GetMask("Appartement")))
                {
                    if (left > Vector3.Distance(r.point, points[i]))
                    {
                        left = Vector3.Distance(r.point, points[i]);
                        a = r.collider.GetComponentInParent<CloisonParent>();
                    }
                }
            }
            else
            {
                if (Physics.Raycast(new Ray(points[i], transform.right), out RaycastHit r, 1000, LayerMask.GetMask("Appartement")))
                {
                    if (right > Vector3.Distance(r.point, points[i]))
                    {
                        right = Vector3.Distance(r.point, points[i]);
                        b = r.collider.GetComponentInParent<CloisonParent>();
                    }
                }
            }
        }

        m_LeftCotation = left;
        m_RightCotation = right;
        m_LeftCotationCloison = a;
        m_RightCotationCloison = b;

        CloisonManager.instance.ManageCloisonCotation();
    }

    /// <summary>
    /// Restores the wall to base over three frames: stop and place the body, then force neighbours
    /// back, then recompute this wall, dimensions and neighbours. Junctions, floors and glass come
    /// last. The waits let each stage's transform changes settle before the next one reads them.
    /// </summary>
    public IEnumerator ResetPosition()
    {
        if (m_Rigidbody != null)
        {
            m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation
                | RigidbodyConstraints.FreezePositionY
                | RigidbodyConstraints.FreezePositionX
                | RigidbodyConstraints.FreezePositionZ;
            m_Rigidbody.velocity = Vector3.zero;
            m_Rigidbody.isKinematic = false;
        }
        transform.position = m_BasePosition;
        SetExtentionPosition();

        yield return new WaitForEndOfFrame();
        m_CrushObjectLeft = false;
        m_CrushObjectRight = false;

        // force true bypasses the shrink-only rule in ExtendByMovement, so neighbours return to
        // their snapped base ends.
        AdjustLinkedCloison(true);
        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            m_CloisonLinked[i]._Linked.m_ForceUpdate = true;
        }

        yield return new WaitForEndOfFrame();

        CustomUpdate();
        CotateCloison();


        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            m_CloisonLinked[i]._Linked.CustomUpdate();
        }

        yield return new WaitForEndOfFrame();


        JonctionGestion();

        StartCoroutine(CloisonManager.instance.UpdateSpecificSols(m_DirectFloor));

        MoveVerriereElement();
    }

    /// <summary>
    /// Removes every BoxCollider on MeshUpdater children, decrementing the manager counter for
    /// each. After 0.1 s, colliders are re-added on eligible meshes. Top sides always get one
    /// without the counter; other sides get one, with the counter incremented, unless the part is a
    /// deleted door or the wall is Delete type.
    /// </summary>
    public IEnumerator ReplaceCollision()
    {
        MeshUpdater[] colliders = GetComponentsInChildren<MeshUpdater>();

        for (int i = 0; i < colliders.Length; i++)
        {
            if(colliders[i].gameObject.GetComponent<BoxCollider>())
            {
                CloisonManager.instance.collider_mesh -= 1;
                DestroyImmediate(colliders[i].gameObject.GetComponent<BoxCollider>());
            }
        }

        yield return new WaitForSeconds(.1f);
        for (int i = 0; i < colliders.Length; i++)
        {
            // The null check covers meshes destroyed during the wait.
            if(colliders[i] != null && colliders[i].IsCollisionEllegible())
            {
                if (colliders[i].gameObject.GetComponent<BoxCollider>())
                {
                    CloisonManager.instance.collider_mesh -= 1;
                    DestroyImmediate(colliders[i].gameObject.GetComponent<BoxCollider>());
                }

                if (colliders[i].m_Side == MeshUpdater.PartSide.Top)
                    colliders[i].gameObject.AddComponent<BoxCollider>();
                else if (colliders[i].m_CloisonPart.m_Type != PartType.Porte || !colliders[i].m_CloisonPart.m_IsDeleted)
                {
                    if (m_CloisonType != CloisonType.Delete)
                    {
                        CloisonManager.instance.collider_mesh += 1;
                        colliders[i].gameObject.AddComponent<BoxCollider>();
                    }
                }
            }

        }

        yield return null;
    }

    /// <summary>
    /// Applies to the BoxColliders on active children, since GetComponentsInChildren skips inactive
    /// objects by default.
    /// </summary>
    public void ToggleCloisonCollider(bool enabled)
    {
        BoxCollider[] bcs = GetComponentsInChildren<BoxCollider>();
        for (int i = 0; i < bcs.Length; i++)
        {
            bcs[i].enabled = enabled;
        }
    }

    /// <summary>
    /// Keeps each glass object's height and moves it onto the line through this wall's position
    /// along its forward axis.
    /// </summary>
    public void MoveVerriereElement()
    {
        for (int i = 0; i < m_VerriereObject.Count; i++)
        {
            Vector3 projectPos = Vector3.Project(m_VerriereObject[i].transform.position - transform.position, transform.forward);
            Vector3 projectedPos = transform.position + projectPos;


            m_VerriereObject[i].transform.position = new Vector3(projectedPos.x, m_VerriereObject[i].transform.position.y, projectedPos.z);
        }
    }

    /// <summary>
    /// Rebuilds glass for glazed walls; any other type just clears it, and clones stop here. The
    /// span runs between the wall ends, or the extension clones' far ends. The expected object
    /// count is compared with the existing count, so unchanged layouts are skipped unless forced.
    /// </summary>
    public void ManageVerriere(bool force = false)
    {
        if (!(m_CloisonType == CloisonType.ToutVerriere || m_CloisonType == CloisonType.MiVerriere))
        {
            DeleteVerriere();
            return;
        }


        if (cloned)
            return;

        List<CloisonPart> pleine = GetPartsOfType(PartType.Pleine);

        float toGenerate = 0;

        float widthPerPannel = MIVATIXManager.instance.m_Limitations.verrierePanelWidth[0] / 100f;
        float topHeight = MIVATIXManager.instance.m_Limitations.verriere_top_height / 100f;

        Vector3 posStart = extentionStart != null ? transform.InverseTransformPoint(extentionStart.transform.TransformPoint(extentionStart.m_StartPart.m_Start)) : m_StartPart.m_Start;
        Vector3 posEnd = extentionEnd != null ? transform.InverseTransformPoint(extentionEnd.transform.TransformPoint(extentionEnd.m_EndPart.m_End)) : m_EndPart.m_End;

        float bottomOffset = m_CloisonType == CloisonType.MiVerriere ? MIVATIXManager.instance.m_Limitations.verriere_bottom_height : 0f;

        // Panel height is min(base, max) minus the glazed base, the top piece and 0.001. Example:
        // base 2.5, max 3, bottom 1.0, top 0.3 gives 1.199.
        float heightAdapted = Mathf.Min(m_UserData.base_height, m_UserData.height_max) - bottomOffset - .001f - topHeight;

        bool linkParallelLeft = HaveLinkCloisonInDirection(true, LinkCloison.OrientationType.Parallele);
        bool linkParallelRight = HaveLinkCloisonInDirection(false, LinkCloison.OrientationType.Parallele);

        // Example without a door: span 2.5 and panel width 1 give two panels and a remainder of
        // 0.5.
        float distanceP = Vector3.Distance(posStart, posEnd);
        float toGenerateBase = distanceP / widthPerPannel;
        float moduloBase = distanceP % widthPerPannel;
        toGenerate += Mathf.Floor(toGenerateBase);


        // Jamb filler: xOffset wide, panel height, wall thickness deep, rotated to face the wall
        // and raised by the glazed base; selecting it replicates to this wall.
        void CreateJoue(Vector3 pos, float xOffset)
        {
            GameObject gjouesd = Instantiate(CloisonManager.instance.m_JoueSidePrefab, CanvasManager.instance.m_ObjNull.transform);
            gjouesd.transform.position = new Vector3(pos.x, pos.y + bottomOffset, pos.z);
            gjouesd.transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y + 90f, 0);
            gjouesd.transform.localScale = new Vector3(xOffset, heightAdapted - .001f, m_Thickness);
            gjouesd.AddComponent<ReplicateSelection>().m_ToReplicate = this;

            m_VerriereObject.Add(gjouesd);
        }

        bool left = false;
        bool right = false;
        bool test = m_DoorPart != null && !m_DoorPart.m_IsDeleted;
        // Two jambs are counted with a door, or with parallel links at both ends or at neither;
        // one jamb with a parallel link at only one end.
        if (test || (linkParallelLeft && linkParallelRight) || (!linkParallelLeft && !linkParallelRight))
        {
            if (test)
            {
                toGenerate = 0;
                for (int i = 0; i < pleine.Count; i++)
                {
                    if (i == 0 && pleine.Count > 1)
                        distanceP = Vector3.Distance(posStart, pleine[i].m_End);
                    else if (i == 1)
                        distanceP = Vector3.Distance(pleine[i].m_Start, posEnd);

                    float toGenerateBase1 = distanceP / widthPerPannel;
                    float moduloBase1 = distanceP % widthPerPannel;
                    // With a door, each side's remainder under 0.04 counts as zero and removes one
                    // object from the expected total.
                    moduloBase1 = moduloBase1 < 0.04f ? 0 : moduloBase1;

                    toGenerate -= moduloBase1 == 0 ? 1 : 0;
                    toGenerate += Mathf.Floor(toGenerateBase1);



                }
            }
            left = true;
            right = true;
            toGenerate += 2;
        }
        else if (linkParallelLeft && !linkParallelRight)
        {
            left = true;
            right = false;
            toGenerate += 1;
        }
        else if (!linkParallelLeft && linkParallelRight)
        {
            left = false;
            right = true;
            toGenerate += 1;
        }



        // A non-zero top height adds one top piece. Example continued: 2 panels + 2 jambs + 1 top
        // = 5 expected.
        if (topHeight != 0)
            toGenerate += 1;


        if ((int)toGenerate == m_VerriereObject.Count && !force)
            return;

        DeleteVerriere();

        // Both ends are projected onto the wall's forward line so panels lie on the axis even when
        // extension ends drift sideways.
        posStart = transform.InverseTransformPoint(Vector3.Project(transform.TransformPoint(posStart) - transform.position, transform.forward) + transform.position);
        posEnd = transform.InverseTransformPoint(Vector3.Project(transform.TransformPoint(posEnd) - transform.position, transform.forward) + transform.position);

        if (topHeight != 0)
        {
            // The top piece is centred on the span, covers its whole length, and sits just under
            // min(base, max) minus the top height.
            Vector3 baseP = transform.TransformPoint((posEnd - posStart) / 2f + posStart);
            float xOffset2 = Vector3.Distance(posStart, posEnd);

            GameObject gjoueUp = Instantiate(CloisonManager.instance.m_JoueUpPrefab, CanvasManager.instance.m_ObjNull.transform);
            gjoueUp.transform.position = new Vector3(baseP.x, baseP.y + (Mathf.Min(m_UserData.base_height, m_UserData.height_max) - topHeight) - 0.01f, baseP.z);
            gjoueUp.transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y + 90f, 0);
            gjoueUp.transform.localScale = new Vector3(xOffset2, topHeight - 0.001f, m_Thickness);
            gjoueUp.transform.GetChild(0).gameObject.AddComponent<ReplicateSelection>().m_ToReplicate = this;

            m_VerriereObject.Add(gjoueUp);
        }

        // With a door, the first full part (when there are two) is filled backward from its end
        // toward the span start, starting at index 1 with one extra step. The second part is
        // filled forward from its start; a jamb closes any remainder of 0.04 or more.
        if (test)
        {
            for (int i = 0; i < pleine.Count; i++)
            {
                if (i == 0 && pleine.Count > 1)
                    distanceP = Vector3.Distance(posStart, pleine[i].m_End);
                else if (i == 1)
                    distanceP = Vector3.Distance(pleine[i].m_Start, posEnd);

                Vector3 dir = pleine[i].m_End - pleine[i].m_Start;
                Vector3 dirN = dir.normalized;

                float toGenerateBase1 = distanceP / widthPerPannel;
                float moduloBase1 = distanceP % widthPerPannel;
                // test is true in this branch, so the remainder is never halved here.
                moduloBase1 = (linkParallelLeft && linkParallelRight || (!linkParallelLeft && !linkParallelRight)) && !test ? moduloBase1 / 2f : moduloBase1;
                moduloBase1 = moduloBase1 < 0.04f ? 0 : moduloBase1;

                int starty = 0;
                Vector3 postest = posStart;
                if (i == 0)
                {
                    postest = pleine[i].m_End;
                    dirN = -dirN;
                    starty = 1;
                    toGenerateBase1++;
                }
                if (i == 1)
                {
                    postest = pleine[i].m_Start;
                }

                left = false;
                right = moduloBase1 == 0 ? false : true;

                for (int j = starty; j < (int)toGenerateBase1; j++)
                {
                    Vector3 pos = transform.TransformPoint(postest + (dirN * (widthPerPannel * j)));
                    GameObject g = Instantiate(CloisonManager.instance.m_VerrierePrefab
                    , CanvasManager.instance.m_ObjNull.transform);
                    g.transform.position = new Vector3(pos.x, pos.y + bottomOffset, pos.z);
                    g.transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y + 90f, 0);
                    g.transform.localScale = new Vector3(widthPerPannel, heightAdapted - .001f, 1);
                    g.AddComponent<ReplicateSelection>().m_ToReplicate = this;

                    m_VerriereObject.Add(g);
                }

                if (right)
                {
                    Vector3 gjouesd1 = transform.TransformPoint(postest + (dirN * (widthPerPannel * (i == 0 && test ? (int)toGenerateBase1 - 1 : (int)toGenerateBase1))));
                    CreateJoue(gjouesd1, moduloBase1 * (i == 0 && test ? -1 : 1));
                }
            }
        }
        else
        {
            Vector3 dirTotal = posEnd - posStart;
            Vector3 dirTotalN = dirTotal.normalized;
            float toGenerateBase1 = distanceP / widthPerPannel;
            float moduloBase1 = distanceP % widthPerPannel;
            // Without a door, with parallel links at both ends or neither, the remainder is split:
            // 0.5 becomes 0.25 for each end jamb. Panels then start that far along local z from
            // the start.
            moduloBase1 = (linkParallelLeft && linkParallelRight || (!linkParallelLeft && !linkParallelRight)) && !test ? moduloBase1 / 2f : moduloBase1;

            Vector3 postest = left ? posStart + new Vector3(0, 0, moduloBase1) : posStart;

            int starty = left ? 0 : 0;

            //left
            if (left)
            {
                Vector3 g1 = transform.TransformPoint(posStart + (dirTotalN * (widthPerPannel * 0)));
                float a1 = moduloBase1;
                CreateJoue(g1, a1);
            }

            //panel
            for (int i = starty; i < (int)toGenerateBase1; i++)
            {
                Vector3 pos = transform.TransformPoint(postest + (dirTotalN * (widthPerPannel * i)));
                GameObject g = Instantiate(CloisonManager.instance.m_VerrierePrefab
                    , CanvasManager.instance.m_ObjNull.transform);
                g.transform.position = new Vector3(pos.x, pos.y + bottomOffset, pos.z);
                g.transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y + 90f, 0);
                g.transform.localScale = new Vector3(widthPerPannel, heightAdapted - .001f, 1);
                g.AddComponent<ReplicateSelection>().m_ToReplicate = this;

                m_VerriereObject.Add(g);
            }

            //right
            if (right)
            {
                Vector3 g3 = transform.TransformPoint(postest + (dirTotalN * (widthPerPannel * (starty != 0 ? (int)toGenerateBase1 - 1 : (int)toGenerateBase1))));
                float a = moduloBase1;
                CreateJoue(g3, a);
            }
        }
    }

    /// <summary>
    /// Destroys glass objects immediately, last to first, then empties the list; it returns at once
    /// when nothing exists.
    /// </summary>
    public void DeleteVerriere()
    {
        if (m_VerriereObject.Count == 0)
            return;

        for (int i = m_VerriereObject.Count - 1; i >= 0; i--)
        {
            DestroyImmediate(m_VerriereObject[i]);
        }

        m_VerriereObject.Clear();
    }

    /// <summary>
    /// True when any link at the chosen end (Start when isStart) has the given orientation.
    /// </summary>
    public bool HaveLinkCloisonInDirection(bool isStart, LinkCloison.OrientationType type)
    {
        bool res = false;
        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            if (isStart)
            {
                if(m_CloisonLinked[i]._ThisBy == LinkCloison.LinkedBy.Start && m_CloisonLinked[i]._Type == type)
                {
                    res = true;
                }
            }
            else
            {
                if (m_CloisonLinked[i]._ThisBy == LinkCloison.LinkedBy.End && m_CloisonLinked[i]._Type == type)
                {
                    res = true;
                }
            }
        }
        return res;
    }

    public List<CloisonPart> GetPartsOfType(PartType type)
    {
        List<CloisonPart> res = new List<CloisonPart>();
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if (m_CloisonPartList[i].m_Type == type)
                res.Add(m_CloisonPartList[i]);
        }
        return res;
    }

    public void ToggleRenderer(bool toggle)
    {
        MeshRenderer[] renders = GetComponentsInChildren<MeshRenderer>();
        if (toggle)
        {
            for (int i = 0; i < renders.Length; i++)
            {
                renders[i].enabled = true;
            }
        }
        else
        {
            for (int i = 0; i < renders.Length; i++)
            {
                renders[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Needs both dimensioning walls. An object touching both this wall and the left wall raises
    /// the left crush flag; the right works the same way. Restricted consumes these flags.
    /// </summary>
    public void CheckIfObjectIsCrush(MovementBehaviour mb)
    {
        if (m_LeftCotationCloison == null || m_RightCotationCloison == null)
            return;

        if (mb.m_OnCollide.Contains(gameObject) && mb.m_OnCollide.Contains(m_LeftCotationCloison.gameObject))
        {
            m_CrushObjectLeft = true;
        }

        if (mb.m_OnCollide.Contains(gameObject) && mb.m_OnCollide.Contains(m_RightCotationCloison.gameObject))
        {
            m_CrushObjectRight = true;
        }
    }

    /// <summary>
    /// Raises the door collision flag when the object touches this wall and returns the flag, which
    /// may still be set from an earlier call.
    /// </summary>
    public bool CheckHitDoor(MovementBehaviour mb)
    {
        if (mb.m_OnCollide.Contains(gameObject))
        {
            m_CollideDoor = true;
        }

        return m_CollideDoor;
    }

    /// <summary>
    /// True when any neighbour's door object is the given furniture.
    /// </summary>
    public bool DoorExistInDirectLinked(FurnitureBehaviour furniture)
    {
        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            CloisonParent clsp = m_CloisonLinked[i]._Linked;
            if (clsp.m_DoorPart != null && clsp.m_DoorPart.m_DoorObject != null && clsp.m_DoorPart.m_DoorObject == furniture)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Movable dependants keep rotation and height frozen; otherwise everything is frozen. Entries
    /// without furniture are skipped.
    /// </summary>
    public void ChangeDependantConstrain(bool movable)
    {
        for (int i = 0; i < m_DependantObject.Count; i++)
        {
            if (m_DependantObject[i] == null || m_DependantObject[i].furni == null)
                continue;

            m_DependantObject[i].furni.ChangeObjectRigidbodyValues(false, movable ? RigidbodyConstraints.FreezePositionY 
                | RigidbodyConstraints.FreezeRotation : RigidbodyConstraints.FreezeAll);
        }
    }

    public bool LinkListContain(CloisonParent toFind)
    {
        for (int i = 0; i < m_CloisonLinked.Count; i++)
        {
            if (m_CloisonLinked[i]._Linked == toFind)
                return true;
        }

        return false;
    }

    /// <summary>
    /// First sub-mesh on the given side among parts of the given type, or null.
    /// </summary>
    public MeshUpdater GetPartSide(PartType part, MeshUpdater.PartSide partSide)
    {
        for (int i = 0; i < m_CloisonPartList.Count; i++)
        {
            if (m_CloisonPartList[i].m_Type != part)
                continue;

            for (int j = 0; j < m_CloisonPartList[i].m_SubMesh.Count; j++)
            {
                if (m_CloisonPartList[i].m_SubMesh[j].m_Side == partSide)
                    return m_CloisonPartList[i].m_SubMesh[j];
            }
        }
        return null;
    }

    private void OnDestroy()
    {
        // Lets every sub-mesh update its label before the wall goes away.
        DeleteJonctionFromLabel();
    }
}
