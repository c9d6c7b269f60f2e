/*
 * Moves a piece of furniture or a group across the "Appartement" layer by mouse drag and keeps it
 * attached to the surface it sits on. Start caches the Rigidbody, reads the movement limits and
 * raycasts to learn whether the object rests on a floor or on a surface behind it. When that
 * surface belongs to a CloisonParent, the object registers there and stores its position in that
 * surface's local space, so MoveByCloison can carry it along. The collision callbacks keep
 * m_OnCollide up to date, and FixedUpdate uses that list with CloisonManager's selected cloison to
 * flip doors and run crush checks. Update re-runs surface detection whenever a collision raises
 * m_UpdateLocal.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovementBehaviour : MonoBehaviour
{
    /// <summary>
    /// OnMouseDrag does nothing unless this is true.
    /// </summary>
    public bool m_Selected = false;
    /// <summary>
    /// Scales the drag velocity: with a far target and a deltaTime of 0.02, the velocity length is
    /// 1 × 0.02 × 200 = 4.
    /// </summary>
    public float m_Speed = 200;
    public Rigidbody m_Rigidbody;
    /// <summary>
    /// Objects currently in contact, each listed at most once: added on the first OnCollisionEnter
    /// and removed on exit.
    /// </summary>
    public List<GameObject> m_OnCollide = new List<GameObject>();

    public bool m_IsGroup;

    elronor.OrbitControls cam;

    private Vector3 m_BasePosition;

    /// <summary>
    /// Restored on every FixedUpdate, so a Rigidbody that FixedUpdate recreates gets back the
    /// centre of mass read in Start.
    /// </summary>
    private Vector3 baseMassCenter;
    private float baseY;

    bool removed;

    public FurnitureBehaviour furni;
    public GroupBehaviour group;

    public bool debug;

    /// <summary>
    /// Set by DefineMovableType. Only Vertical changes anything in the LimitMovement methods.
    /// </summary>
    public MovableType m_SurfaceType;
    public GameObject m_DirectSurface;

    public CloisonParent m_DirectCloison;
    /// <summary>
    /// This object's position in the local space of m_DirectCloison. It is valid only after
    /// CalculateLocalByCloison.
    /// </summary>
    public Vector3 m_LocalByCloison;

    /// <summary>
    /// Minimum distances to keep from surrounding surfaces. GetLimit fills them from list entries 0
    /// to 3 in the order bot, top, left, right.
    /// </summary>
    struct Limit
    {

        public float top;
        public float bot;
        public float left;
        public float right;
    }

    Limit m_Limit;

    public bool updatePosition;

    /// <summary>
    /// Set by OnCollisionEnter and cleared in the next Update, which then calls DefineMovableType.
    /// </summary>
    public bool m_UpdateLocal;

    private void OnDestroy()
    {
        // Grouped furniture never adds itself in Start, so this Remove then finds nothing and
        // leaves the list as it is.
        ObjectManager.instance.m_MovementBehaviours.Remove(this);
    }

    void GetLimit(FurnitureBehaviour furniture)
    {
        List<float> limits = MIVATIXManager.instance.m_Limitations.GetLimitations(furniture);
        // With an empty list m_Limit keeps its current value, which is all zeros unless set
        // before. A non-empty list must hold at least four entries.
        if (limits.Count == 0) return;
        m_Limit = new Limit();
        m_Limit.bot = limits[0];
        m_Limit.top = limits[1];
        m_Limit.left = limits[2];
        m_Limit.right = limits[3];
    }

    void IsBasePosition()
    {
        if(Vector3.Distance(m_BasePosition, transform.position) <= 1)
        {
            return;
        }
    }

    public void DefineMovableType(bool debug = false)
    {
        // The previous cloison's dependant entry is removed first, so re-detection never leaves
        // this object registered on two cloisons.
        m_DirectSurface = null;
        if (m_DirectCloison != null && m_DirectCloison.m_DependantObject.Contains(this))
        {
            m_DirectCloison.m_DependantObject.Remove(this);
        }
        m_DirectCloison = null;

        // Probes 0.5 units backwards along -forward from a point 1/70 unit in front of the pivot,
        // to find a surface directly behind the object.
        m_DirectSurface = GetDirectSurfaceInDirection(transform.position + transform.forward / 70, -transform.forward, .5f, debug);
        if(m_DirectSurface == null)
        {
            // No surface behind, so it probes 5 units downward from 1/40 unit above the pivot and
            // treats the object as floor-standing. m_DirectCloison stays null in this branch, so
            // floor objects are never carried by a cloison.
            m_DirectSurface = GetDirectSurfaceInDirection(transform.position + transform.up / 40, -transform.up, 5, debug);
            m_SurfaceType = MovableType.Floor;
        }
        else
        {
            // Unity's Vector3 == compares with a small tolerance: an upright object mounted on a
            // surface counts as Vertical, and any other tilt counts as Ceiling.
            if (gameObject.transform.up == Vector3.up || gameObject.transform.up == -Vector3.up)
            {
                m_SurfaceType = MovableType.Vertical;
            }
            else
            {
                m_SurfaceType = MovableType.Ceiling;
            }

            m_DirectCloison = m_DirectSurface.GetComponentInParent<CloisonParent>();
            if (m_DirectCloison != null)
            {
                m_DirectCloison.m_DependantObject.Add(this);
            }

            // Captures the offset right away, so a later MoveByCloison keeps the object where it
            // is now.
            CalculateLocalByCloison();
        }

        
    }

    public bool NextPositionSurfaceBehindExist(Transform nextPosition)
    {
        // Repeats the behind-surface probe of DefineMovableType from a candidate transform,
        // without changing any state.
        if (GetDirectSurfaceInDirection(nextPosition.position + nextPosition.forward / 70, -nextPosition.forward, .5f, debug) != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void CalculateLocalByCloison()
    {
        // Call this after every change to the object's position that must survive a cloison move;
        // otherwise MoveByCloison snaps the object back to the old offset.
        if(m_DirectCloison != null)
        {
            m_LocalByCloison = m_DirectCloison.transform.InverseTransformPoint(transform.position);
        }
    }

    public void MoveByCloison()
    {
        // Requires m_DirectCloison to be non-null.
        transform.position = m_DirectCloison.transform.TransformPoint(m_LocalByCloison);
    }

    /// <summary>
    /// Returns the first collider hit on the "Appartement" layer within dist, or null. The debug
    /// ray is drawn one unit long for 100 seconds, whatever dist is.
    /// </summary>
    GameObject GetDirectSurfaceInDirection(Vector3 origin, Vector3 direction, float dist, bool debug = false)
    {
        RaycastHit hit;
        Ray ray = new Ray(origin, direction);
        int layer = LayerMask.GetMask("Appartement");

        bool hitted = Physics.Raycast(ray, out hit, dist, layer);
        if (debug)
        {
            Debug.DrawRay(origin, direction, Color.red, 100);
        }
        if (hitted)
        {
            return hit.collider.gameObject;
        }
        else
        {
            return null;
        }
    }

    public void StickOnSurface(Vector3 origin, Vector3 direction)
    {
        RaycastHit hit;
        Ray ray = new Ray(origin, direction);
        int layer = LayerMask.GetMask("Appartement");
        // Moves the pivot onto the first hit within 10 units and leaves rotation alone; with no
        // hit the object stays put.
        if (Physics.Raycast(ray, out hit, 10, layer))
        {
            transform.position = hit.point;
        }
    }

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Start reads centerOfMass here, so the object must already have a Rigidbody.
        baseMassCenter = m_Rigidbody.centerOfMass;
        cam = Camera.main.GetComponent<elronor.OrbitControls>();
        baseY = transform.position.y;

        furni = GetComponent<FurnitureBehaviour>();
        group = GetComponent<GroupBehaviour>();

        // Limits are loaded before DefineMovableType, and both run before the group check below.
        GetLimit(furni);

        DefineMovableType();

        bool isObject = true;

        if (furni != null && furni.m_FurnitureInfo.idGroup > 0)
        {
            // Furniture that belongs to a group (idGroup > 0) removes its own component. Destroy
            // is deferred, so the rest of Start still runs, but the object is not added to the
            // registry.
            Destroy(gameObject.GetComponent<MovementBehaviour>());
            isObject = false;
        }

        m_BasePosition = transform.position;

        // add only if it is object
        if (isObject)
        {
            ObjectManager.instance.m_MovementBehaviours.Add(this);
        }
    }

    public void UpdateCollision()
    {
        // Every mesh child that has a MeshCollider loses the first Collider GetComponent returns.
        // Every mesh child without a BoxCollider then gets one, which Unity sizes to that mesh's
        // bounds.
        MeshRenderer[] meshChildList = gameObject.GetComponentsInChildren<MeshRenderer>();

        for (int i = 0; i < meshChildList.Length; i++)
        {
            if (meshChildList[i].gameObject.GetComponent<MeshCollider>())
            {
                Destroy(meshChildList[i].gameObject.GetComponent<Collider>());
            }
        }

        for (int i = 0; i < meshChildList.Length; i++)
        {
            if (!meshChildList[i].gameObject.GetComponent<BoxCollider>())
            {
                meshChildList[i].gameObject.AddComponent<BoxCollider>();
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Handles only the first contact with each object; repeated enters are ignored until the
        // object exits.
        if (!m_OnCollide.Contains(collision.gameObject))
        {
            if((CloisonManager.instance.m_SelectedCloison != null && collision.gameObject == CloisonManager.instance.m_SelectedCloison.gameObject)
                || (CloisonManager.instance.mivatix_porte.m_SelectedDoor != null && CloisonManager.instance.mivatix_porte.m_SelectedDoor.furni != null && collision.gameObject == CloisonManager.instance.mivatix_porte.m_SelectedDoor.furni.gameObject))
            {
                if (CloisonManager.instance.m_SelectedCloison != null && collision.gameObject == CloisonManager.instance.m_SelectedCloison.gameObject && m_DirectCloison == null)
                {
                    // Only movable items attach to the selected cloison on contact: non-technical,
                    // non-static furniture or a non-static group.
                    if ((furni != null && furni.m_ObjectInfo.technical ==  false && furni.m_FurnitureInfo.is_static == false) ||
                        (group != null && !group.m_GroupInfo.is_static))
                    {
                        m_DirectCloison = collision.gameObject.GetComponentInParent<CloisonParent>();
                        if(m_DirectCloison != null)
                        {
                            if (!m_DirectCloison.m_DependantObject.Contains(this))
                            {
                                m_DirectCloison.m_DependantObject.Add(this);
                            }
                        }
                        CalculateLocalByCloison();
                    }
                }

                // Both the selected cloison and the selected door set these flags, whether or not
                // the object attached. DefineMovableType on the next Update may replace the
                // cloison attached just above.
                updatePosition = true;

                m_UpdateLocal = true;
            }
            
            // Every new contact is recorded, not only cloisons and doors.
            m_OnCollide.Add(collision.gameObject);
        }
    }
    
    private void OnCollisionExit(Collision collision)
    {
        if (m_OnCollide.Contains(collision.gameObject))
        {
            m_OnCollide.Remove(collision.gameObject);
        }
    }

    void FixedUpdate()
    {
        // Non-static groups that have no Rigidbody get one without gravity.
        if (group != null)
        {
            if (!group.m_GroupInfo.is_static && m_Rigidbody != null)
            {
            }
            else
            {
                if (!group.m_GroupInfo.is_static && m_Rigidbody == null)
                {
                    m_Rigidbody = gameObject.AddComponent<Rigidbody>();
                    m_Rigidbody.useGravity = false;
                }
            }
        }

       

        if (furni != null)
        {
            // Static furniture loses its Rigidbody, so OnMouseDrag returns early for it.
            // Non-static furniture gets one back, with default gravity.
            if (furni.m_FurnitureInfo.is_static)
            {
                if (m_Rigidbody != null)
                {
                    Destroy(m_Rigidbody);
                    m_Rigidbody = null;
                }
            }
            else
            {
                if(m_Rigidbody == null){
                    m_Rigidbody = gameObject.AddComponent<Rigidbody>();
                }
            }
        }






        if(m_Rigidbody != null)
        {
            m_Rigidbody.centerOfMass = baseMassCenter;
        }


        // Door furniture touching the selected cloison, when that cloison's door part holds a
        // different door object.
        if (furni != null && furni.m_ObjectInfo != null && furni.m_ObjectInfo.m_TypeID.Contains(284) && // we run this only if it is a door
            CloisonManager.instance.m_SelectedCloison != null && m_OnCollide.Contains(CloisonManager.instance.m_SelectedCloison.gameObject))
        {
            if(CloisonManager.instance.m_SelectedCloison.m_DoorPart != null && CloisonManager.instance.m_SelectedCloison.m_DoorPart.m_DoorObject != null && 
                CloisonManager.instance.m_SelectedCloison.m_DoorPart.m_DoorObject != furni)
            {
                if (CloisonManager.instance.m_SelectedCloison.CheckHitDoor(this) && !CloisonManager.instance.m_SelectedCloison.DoorExistInDirectLinked(furni))
                {
                    // Dropping the contact means the crush check below skips this object in this
                    // step. Negating the local z scale mirrors the door, for example (1, 1, 1)
                    // becomes (1, 1, -1).
                    m_OnCollide.Remove(CloisonManager.instance.m_SelectedCloison.gameObject);
                    CloisonManager.instance.m_SelectedCloison.m_CollideDoor = false;

                    Vector3 maxRotScale = furni.transform.localScale;

                    furni.transform.localScale = new Vector3(maxRotScale.x, maxRotScale.y, -maxRotScale.z);

                    furni.ToggleMeshCollider(false);
                }
            }
        }

        if(CloisonManager.instance.m_SelectedCloison != null && m_OnCollide.Contains(CloisonManager.instance.m_SelectedCloison.gameObject))
        {
            // Runs on every physics step while this object touches the selected cloison.
            CloisonManager.instance.m_SelectedCloison.CheckIfObjectIsCrush(this);
        }
    }

    void Update()
    {
        if (debug)
        {
            // debug works once: it redoes detection with rays drawn and then clears itself.
            DefineMovableType(true);
            debug = false;
        }

        if (m_UpdateLocal)
        {
            m_UpdateLocal = false;
            DefineMovableType();
        }
        
    }

    /// <summary>
    /// Takes a velocity in local space. It predicts the next position, casts rays along ±right and
    /// zeros x only when moving toward a side closer than its limit: left limit 0.3, left distance
    /// 0.25, x = -1 gives x = 0, while x = +1 passes.
    /// </summary>
    public Vector3 LimitMovementX(Vector3 initialVelocity)
    {
        switch (m_SurfaceType)
        {
            case MovableType.Vertical:
                float leftDistance = GetDistanceInDirection(transform.position + initialVelocity* Time.deltaTime, -transform.right);
                float rightDistance = GetDistanceInDirection(transform.position + initialVelocity* Time.deltaTime, transform.right);
                if ((leftDistance <= m_Limit.left && initialVelocity.x < 0) || (rightDistance <= m_Limit.right && initialVelocity.x > 0))
                {
                    initialVelocity.x = 0;
                    
                }
                break;
            case MovableType.Floor:
                break;
            case MovableType.Ceiling:
                break;
        }

        return initialVelocity;
    }

    /// <summary>
    /// Same rule on the y axis, using the top and bot limits along ±up.
    /// </summary>
    public Vector3 LimitMovementY(Vector3 initialVelocity)
    {
        switch (m_SurfaceType)
        {
            case MovableType.Vertical:
                float topDistance = GetDistanceInDirection(transform.position + initialVelocity* Time.deltaTime, transform.up);
                float botDistance = GetDistanceInDirection(transform.position + initialVelocity* Time.deltaTime, -transform.up);
                if ((topDistance <= m_Limit.top && initialVelocity.y > 0) || (botDistance <= m_Limit.bot && initialVelocity.y < 0))
                {
                    initialVelocity.y = 0;
                }
                break;
            case MovableType.Floor:
                break;
            case MovableType.Ceiling:
                break;
        }

        return initialVelocity;
    }

    public Vector3 LimitMovementZ(Vector3 initialVelocity)
    {
        switch (m_SurfaceType)
        {
            case MovableType.Vertical:
                // Zeroing local z keeps a Vertical object from leaving its surface or pushing into
                // it.
                initialVelocity.z = 0;
                break;
            case MovableType.Floor:
                break;
            case MovableType.Ceiling:
                break;
        }

        return initialVelocity;
    }

    private void OnMouseDown()
    {

    }

    private void OnMouseDrag()
    {
        if (m_Selected)
        {
            Quaternion rotation = transform.rotation;

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            int layer = LayerMask.GetMask("Appartement");

            // Only hits on the "Appartement" layer steer the drag, at any distance.
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, layer))
            {
                bool checkSide = true;

                switch (m_SurfaceType)
                {
                    case MovableType.Floor:
                        // check if the object"hit" is the floor
                        if(Vector3.Angle(hit.normal, transform.up) > 1)
                        {
                            // Floor objects follow the cursor only on hits whose normal is within
                            // 1 degree of their up axis. Vertical and Ceiling objects need the
                            // normal within 1 degree of their forward axis.
                            checkSide = false;
                        }
                        break;
                    case MovableType.Vertical:
                        // check if the object"hit" is the right wall
                        if (Vector3.Angle(hit.normal, transform.forward) > 1)
                        {
                            checkSide = false;
                        }
                        break;
                    case MovableType.Ceiling:
                        // check if the object"hit" is the right wall
                        if (Vector3.Angle(hit.normal, transform.forward) > 1)
                        {
                            checkSide = false;
                        }
                        break;
                    default:
                        break;
                }

                // checkSide = true is it hit the right current surface

                if(m_Rigidbody == null)
                {
                    // Static furniture has no Rigidbody, so it cannot be dragged.
                    return;
                }

                if (checkSide)
                {
                    Vector3 hitVector3 = hit.point;

                    // Delta with the hit
                    Vector3 delta = (hitVector3 - transform.position);

                    // Beyond 1 unit the direction is normalized. Closer than that the raw delta is
                    // used, so the object slows on approach: at 0.5 units with a deltaTime of
                    // 0.02, the velocity length is 0.5 × 0.02 × 200 = 2.
                    Vector3 normalDelata = (Vector3.Distance(hitVector3, transform.position) > 1) ? delta.normalized : delta;
                    Vector3 initialVelocity = normalDelata * Time.deltaTime * m_Speed;
                    // Clamping happens in local axes, so the limits apply relative to the surface
                    // the object hangs on.
                    initialVelocity = transform.InverseTransformDirection(initialVelocity);
                    initialVelocity = LimitMovementX(initialVelocity);
                    initialVelocity = LimitMovementY(initialVelocity);
                    initialVelocity = LimitMovementZ(initialVelocity);
                    initialVelocity = transform.TransformDirection(initialVelocity);

                    m_Rigidbody.velocity = initialVelocity;
                }
                else
                {
                    // A hit on a different surface stops the object instead of letting it jump
                    // planes.
                    m_Rigidbody.velocity = Vector3.zero;
                }

 

            }

        }
    }

    private void OnMouseUp()
    {

    }

    void ManageCamera(bool needToMove)
    {
        // Enabling the camera also calls MouseUpEvent before rotation is allowed again.
        elronor.OrbitControls cam = Camera.main.GetComponent<elronor.OrbitControls>();
        if (needToMove)
        {
            cam.isEnable = true;
            cam.MouseUpEvent();
            cam.enableRotate = true;
        }
        else
        {
            cam.isEnable = false;
            cam.enableRotate = false;
        }
    }

    /// <summary>
    /// Returns Infinity when nothing is hit, so limits never trigger toward open space. The ray
    /// starts 1/40 unit in front along forward, but the distance is measured from the unshifted
    /// origin.
    /// </summary>
    public float GetDistanceInDirection(Vector3 origin, Vector3 direction)
    {
        RaycastHit hit;
        Ray ray = new Ray(origin + transform.forward / 40, direction);
        int layer = LayerMask.GetMask("Appartement");

        float distance = Mathf.Infinity;

        bool hitted = Physics.Raycast(ray, out hit, Mathf.Infinity, layer);
        if (hitted)
        {
            distance = Vector3.Distance(origin, hit.point);
        }

        return distance;
    }
    // bypass for collision
    public bool IsOtherColliderOnMultipleCloison()
    {
        // Stops at the first touching object that has its own MovementBehaviour and touches more
        // than one CloisonParent. It drops that object from m_OnCollide and returns true, so one
        // call removes at most one entry.
        for (int i = 0; i < m_OnCollide.Count; i++)
        {
            if(m_OnCollide[i].GetComponent<MovementBehaviour>() && m_OnCollide[i].GetComponent<MovementBehaviour>().NumberOfCloisonCollide() > 1)
            {
                m_OnCollide.Remove(m_OnCollide[i]);
                return true;
            }
        }
        return false;
    }

    public int NumberOfCloisonCollide()
    {
        int number = 0;

        for (int i = 0; i < m_OnCollide.Count; i++)
        {
            // Counts only contacts that carry CloisonParent on the object itself, not on a parent.
            number += (m_OnCollide[i].GetComponent<CloisonParent>() != null) ? 1 : 0;
        }

        return number;
    }

}
