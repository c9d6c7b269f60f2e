/*
 * Keeps a wall-mounted or ceiling-mounted electrical or plumbing fitting attached to the apartment
 * surface behind it, and enforces distance limits from the floor and side walls while the user
 * moves it with sliders. On enable and start, the component reads its FurnitureBehaviour,
 * classifies itself into a MovableType, loads limits from MIVATIXManager, measures free space
 * around the base position with raycasts, and pushes slider ranges and current values to
 * CanvasManager. SnapWithSliderX and SnapWithSliderY move the object, re-probe the surface, and
 * undo the move when LimitOfWall or LimitOfCeilling rejects it. Collision callbacks fill a
 * collider list that IsColliding turns into the material, the isValidPosition flag and the
 * validate button state, which FixedUpdate re-evaluates every physics step. SetResetButton rebinds
 * the shared canvas buttons so validate and reset act on this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SnapToWall : MonoBehaviour
{
    /// <summary>
    /// Chosen by GetSurfaceType or ForceSurfaceType, this selects the branch each slider, range and
    /// validation method takes. NONE matches none of the slider or range branches and fails
    /// IsValidPosition, while LAMP passes IsValidPosition but is ignored by the sliders.
    /// </summary>
    public enum MovableType
    {
        NONE = -1,
        OUTLET,         //0
        WALLLIGHT,      //1
        CEILING,        //2
        LAMP,           //3
        SWITCH,         //4
        WATER,          //5
    }
    /// <summary>
    /// Floor limits are used as a pair of downward rays in LimitOfWall: the max-length ray must
    /// reach the floor and the min-length ray must not. SetLimitValues replaces these defaults for
    /// wall lights on a wall, outlets, switches and water fittings.
    /// </summary>
    public float m_LimitMaxFromFloor = 1.3f;
    public float m_LimitMinFromFloor = 0.1f;

    public float m_LimitMaxFromCeil = 10000;
    public float m_LimitMinFromCeil = 10000;

    /// <summary>
    /// Side limits work the same way along transform.right and its reverse. With Infinity as the
    /// max, any wall on that side satisfies the max ray, so only the 0.15 minimum clearance
    /// constrains the position. LimitOfCeilling also reuses the left-side values for its up axis.
    /// </summary>
    public float m_LimitMaxFromLeftSide = Mathf.Infinity;
    public float m_LimitMinFromLeftSide = 0.15f;

    public float m_LimitMaxFromRightSide = Mathf.Infinity;
    public float m_LimitMinFromRightSide = 0.15f;
    Quaternion trueRotation;
    /// <summary>
    /// Holds the outcome of the last IsColliding call. FixedUpdate requires it together with both
    /// geometric checks before enabling the validate button, and the reset handlers set it back to
    /// true.
    /// </summary>
    bool isValidPosition = true;
    /// <summary>
    /// Set by contact with an object on layer 9; all other contacts go to collidedObj instead.
    /// </summary>
    public bool m_CollideWithAppartement = false;
    public MovableType m_MovableType = MovableType.NONE;
    public int m_LastCollisionCounted;
    /// <summary>
    /// Surface the fitting is mounted on, found by a ray along -forward. CheckFloorBehind compares
    /// later probe hits against it.
    /// </summary>
    public GameObject m_PlacedSurface;
    /// <summary>
    /// Distances from the base position to the nearest Appartement surface along ±right, and along
    /// ±up for ceilings. They become the slider bounds and are 0 when a ray hits nothing.
    /// </summary>
    public float m_RightDistance;
    public float m_LeftDistance;
    public float m_TopDistance;
    public float m_BottomDistance;

    /// <summary>
    /// Colliders currently touching this object, excluding layer 9. A non-empty list marks the
    /// position invalid in IsColliding.
    /// </summary>
    List<Collider> collidedObj = new List<Collider>();
    /// <summary>
    /// Cached in OnEnable; its m_BasePosition is the origin every slider offset is measured from.
    /// </summary>
    FurnitureBehaviour m_Furniture;
    /// <summary>
    /// Set by ForceSurfaceType so that GetSurfaceType in Start does not overwrite the imposed type.
    /// </summary>
    bool forcedSurface = false;
    Vector3 pastPosSaved = Vector3.zero;
    Quaternion pastRotSaved;
    /// <summary>
    /// Last accepted ceiling slider offsets. Each ceiling slider rebuilds the full point from the
    /// base position, so it needs the other axis's latest value; reset sets both back to zero.
    /// </summary>
    float m_LastValueX;
    float m_LastValueY;
    #region Basic

    // Used to capture the surface type of the moving object
    void GetSurfaceType()
    {
        if (forcedSurface)
            return;

        // The angle between forward and straight down decides the mount. Forward (0,-1,0) gives 0°
        // and a ceiling, while a horizontal forward gives 90° and falls through to the type-string
        // checks.
        if (Vector3.Angle(-Vector3.up, this.transform.forward) < 85)
            m_MovableType = MovableType.CEILING;

        else
        {
            // Each check below can overwrite the previous one, so when several quoted codes appear
            // in the type string the last match wins. With no match, the type keeps its current
            // value.
            FurnitureBehaviour furni = GetComponent<FurnitureBehaviour>();
            if (furni.m_ObjectInfo.type.Contains("\"235\""))
                m_MovableType = MovableType.WALLLIGHT;

            if (furni.m_ObjectInfo.type.Contains("\"237\""))
                m_MovableType = MovableType.OUTLET;

            if (furni.m_ObjectInfo.type.Contains("\"238\""))
                m_MovableType = MovableType.SWITCH;

            if (furni.m_ObjectInfo.type.Contains("\"230\""))
                m_MovableType = MovableType.WATER;
        }
    }

    // Used by the movement behaviour to indentify the type of surface where the object is currently at
    bool isOnWall()
    {
        // Uses the same 85° test as GetSurfaceType, so anything whose forward is not within 85° of
        // straight down counts as wall, including a forward pointing up.
        if (Vector3.Angle(-Vector3.up, this.transform.forward) < 85)
            return false;

        return true;
    }

    private void OnEnable()
    {
        // Contacts from a previous activation are dropped so a stale entry cannot keep the
        // position invalid.
        collidedObj.Clear();

        m_Furniture = GetComponent<FurnitureBehaviour>();
        // Limits can nudge the object's height, so they are applied before the displayed values
        // are read from its position.
        SetLimitValues(m_Furniture);
        // While the type is still NONE, as it is by default before Start runs GetSurfaceType, this
        // call and RaycastToDefineValue match no branch; Start repeats both.
        GetLeftRightMinMax();

        RaycastToDefineValue();
        // Unity needs MeshColliders on a non-kinematic Rigidbody to be convex. Making the body
        // non-kinematic lets the collisions that fill collidedObj be reported.
        foreach (var item in GetComponentsInChildren<MeshCollider>())
        {
            item.convex = true;
            gameObject.GetComponent<Rigidbody>().isKinematic = false;
        }

        // Points the shared canvas buttons at this instance.
        SetResetButton();
    }

    private void OnDisable()
    {
    }

    // Used when we add an object, we need to identify the surface behind it
    void AssigBehindSurface()
    {
        // The ray starts one unit in front of the object and points back through it, so with
        // length 10 it can find a surface up to about nine units behind the pivot. On a miss,
        // m_PlacedSurface and the rotation stay unchanged.
        int mask = LayerMask.GetMask("Appartement");
        Ray ray = new Ray(transform.position + transform.forward, -transform.forward);
        Debug.DrawRay(transform.position + transform.forward, -transform.forward, Color.red, 10000);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 10, mask))
        {
            m_PlacedSurface = hit.collider.gameObject;
            // RotateTowards with 1 radian turns forward at most about 57° toward the surface
            // normal, keeping unit length because the magnitude delta is 0. LookRotation makes
            // that the new forward, so the object faces out of the surface.
            Vector3 placement = Vector3.RotateTowards(transform.forward, hit.normal, 1f, 0);
            transform.rotation = Quaternion.LookRotation(placement);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // An object that already has a surface keeps it; otherwise the surface behind is looked up
        // before the rotation is stored.
        if (m_PlacedSurface == null)
        {
            AssigBehindSurface();
        }
        trueRotation = transform.rotation;

        // The type is derived here, after OnEnable, so the range and value calls below are the
        // first ones that can match a branch for an object whose type started as NONE.
        GetSurfaceType();
        GetLeftRightMinMax();

        RaycastToDefineValue();
        foreach (var item in GetComponentsInChildren<MeshCollider>())
        {
            item.convex = true;
            gameObject.GetComponent<Rigidbody>().isKinematic = false;
        }

        SetResetButton();
    }

    /// <summary>
    /// Imposes a type, then probes backwards from a tenth of a unit in front, over 10 units on
    /// layer 9, to record and face the surface. It reloads limits for the new type, and
    /// forcedSurface makes GetSurfaceType a no-op afterwards.
    /// </summary>
    public void ForceSurfaceType(MovableType type)
    {
        m_MovableType = type;

        Ray ray = new Ray(transform.position + transform.forward / 10, -transform.forward);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 10, (1 << 9)))
        {
            m_PlacedSurface = hit.collider.gameObject;
            Vector3 placement = Vector3.RotateTowards(transform.forward, hit.normal, 1f, 0);
            transform.rotation = Quaternion.LookRotation(placement);
        }
        // SetLimitValues also runs in OnEnable; calling it here lets the imposed type select its
        // limits immediately.
        SetLimitValues(GetComponent<FurnitureBehaviour>());
        forcedSurface = true;
    }

    /// <summary>
    /// Layer 9 contacts only raise the flag; every other collider is tracked until it exits.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.gameObject.layer == 9)
        {
            m_CollideWithAppartement = true;
        }
        else
        {
            collidedObj.Add(collision.collider);
        }
    }

    private void OnCollisionStay(Collision collision)
    {
    }

    private void OnCollisionExit(Collision collision)
    {
        if (collision.transform.gameObject.layer == 9)
        {
            m_CollideWithAppartement = true;
        }

        // List.Remove drops one occurrence, so each enter is paired with one exit. Removing a
        // collider that was never added, such as a layer 9 one, does nothing.
        collidedObj.Remove(collision.collider);
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Runs every physics step and calls both IsValidPosition overloads, which also refresh the
    /// material and isValidPosition through IsColliding. The button is enabled only when the
    /// horizontal check, the vertical check and the flag all pass.
    /// </summary>
    void FixedUpdate()
    {
        if (IsValidPosition(true) && IsValidPosition(false) && isValidPosition)
        {
            CanvasManager.instance.ValidatePositionSetInteractivityElectrique(true);
            CanvasManager.instance.ValidatePositionSetInteractivityPlomberie(true);
        }
        else
            CanvasManager.instance.ValidatePositionSetInteractivityElectrique(false);
    }

    /// <summary>
    /// Pushes the current position to the canvas as slider values, measured from
    /// m_Furniture.m_BasePosition and split by type.
    /// </summary>
    public void RaycastToDefineValue()
    {
        int mask = LayerMask.GetMask("Appartement");
        if (m_MovableType == MovableType.OUTLET || m_MovableType == MovableType.WALLLIGHT || m_MovableType == MovableType.SWITCH)
        {
            CanvasManager.instance.UpdatePositionValuesYElectrique(GetDistanceInDirection(this.transform.position, -transform.up));

            // For wall types, X is the horizontal distance from the base to the point at base
            // height above or below the object, signed by the side of transform.right it lies on.
            // For example, base (0,1,0), position (0.3,0.5,0) and right (1,0,0) give the point
            // (0.3,1,0), distance 0.3 and a positive dot, so X is 0.3; at x = -0.3, X becomes
            // -0.3.
            Vector3 pointAtMaxY = new Vector3(transform.position.x, m_Furniture.m_BasePosition.y, transform.position.z);
            float distance = Vector3.Distance(m_Furniture.m_BasePosition, pointAtMaxY);

            if (Vector3.Dot(transform.right, pointAtMaxY - m_Furniture.m_BasePosition) > 0)
                CanvasManager.instance.UpdatePositionValuesXElectrique(distance);
            else
                CanvasManager.instance.UpdatePositionValuesXElectrique(-distance);
        }
        else if (m_MovableType == MovableType.CEILING)
        {
            Vector3 tP = this.transform.position;
            // A ceiling fitting's forward points down, so right and up lie along the ceiling.
            // Projecting the offset from the base onto each axis and taking the dot gives signed
            // offsets; an offset of 0.4 along -right yields X = -0.4.
            Vector3 newPos = Vector3.Project(this.transform.position - m_Furniture.m_BasePosition, this.transform.right);
            CanvasManager.instance.UpdatePositionValuesXElectrique(Vector3.Dot(newPos, this.transform.right));

            newPos = Vector3.Project(this.transform.position - m_Furniture.m_BasePosition, this.transform.up);
            CanvasManager.instance.UpdatePositionValuesYElectrique(Vector3.Dot(newPos, this.transform.up));
            this.transform.position = tP;
        }
        else if (m_MovableType == MovableType.WATER)

        {
            // Water fittings only report X, using the same signed horizontal distance as wall
            // types, to the plumbing fields.
            Vector3 pointAtMaxY = new Vector3(transform.position.x, m_Furniture.m_BasePosition.y, transform.position.z);
            float distance = Vector3.Distance(m_Furniture.m_BasePosition, pointAtMaxY);

            if (Vector3.Dot(transform.right, pointAtMaxY - m_Furniture.m_BasePosition) > 0)
                CanvasManager.instance.UpdatePositionValuesXPlomberie(distance);
            else
                CanvasManager.instance.UpdatePositionValuesXPlomberie(-distance);
        }
    }

    /// <summary>
    /// Casts from the origin nudged 1/40 unit along forward, so the ray starts just in front of the
    /// surface. It returns the distance from the unshifted origin to the first Appartement hit, or
    /// 0 when nothing is hit.
    /// </summary>
    public float GetDistanceInDirection(Vector3 origin, Vector3 direction)
    {
        int mask = LayerMask.GetMask("Appartement");
        float result = 0;

        Ray ray = new Ray(origin + transform.forward / 40, direction);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, mask))
        {
            result = Vector3.Distance(origin, hit.point);
        }

        return result;
    }

    /// <summary>
    /// Measures free space from the base position rather than the current one, so the bounds do not
    /// depend on where the slider currently sits.
    /// </summary>
    public void GetLeftRightMinMax()
    {
        Vector3 tP = this.transform.position;

        if (m_MovableType == MovableType.OUTLET || m_MovableType == MovableType.WALLLIGHT || m_MovableType == MovableType.SWITCH)
        {
            // For wall types, the left and right distances bound X, and the floor limits, max then
            // min, bound Y.
            m_RightDistance = GetDistanceInDirection(m_Furniture.m_BasePosition, transform.right);
            m_LeftDistance = GetDistanceInDirection(m_Furniture.m_BasePosition, -transform.right);
            CanvasManager.instance.SetPositionSlidersMinMaxElectrique(m_LeftDistance,
                m_RightDistance,
                m_LimitMaxFromFloor,
                m_LimitMinFromFloor);
        }
        else if (m_MovableType == MovableType.CEILING)
        {
            m_RightDistance = GetDistanceInDirection(m_Furniture.m_BasePosition, transform.right);
            m_LeftDistance = GetDistanceInDirection(m_Furniture.m_BasePosition, -transform.right);
            // Ceiling fittings also need the ±up distances because their second slider runs along
            // the ceiling rather than upward.
            m_TopDistance = GetDistanceInDirection(m_Furniture.m_BasePosition, transform.up);
            m_BottomDistance = GetDistanceInDirection(m_Furniture.m_BasePosition, -transform.up);
            CanvasManager.instance.SetPositionSlidersMinMaxElectriqueCeilling(m_LeftDistance,
                m_RightDistance,
                m_TopDistance,
                m_BottomDistance);
        }
        else if (m_MovableType == MovableType.WATER)
        {
            m_RightDistance = GetDistanceInDirection(m_Furniture.m_BasePosition, transform.right);
            m_LeftDistance = GetDistanceInDirection(m_Furniture.m_BasePosition, -transform.right);
            // Plumbing ranges are pulled in by 0.125 on each side, so a distance of 1.0 to the
            // right wall gives a bound of 0.875.
            CanvasManager.instance.SetPositionSlidersMinMaxPlomberie(m_LeftDistance - 0.125f,
                m_RightDistance - 0.125f);
        }

        this.transform.position = tP;
    }

    /// <summary>
    /// Probes backwards over one unit on layer 9, starting 1/40 unit in front, and checks that the
    /// surface found is the one the object was placed on.
    /// </summary>
    bool CheckFloorBehind()
    {
        int mask = 1 << 9;
        RaycastHit hit;
        Ray ray = new Ray(transform.position + transform.forward / 40, -transform.forward);
        if (Physics.Raycast(ray, out hit, 1f, mask))
        {
            // When both surfaces carry a MeshUpdater with an m_CloisonPart, pieces sharing the
            // same m_CloisonParent count as one surface, so the object can slide across pieces of
            // one partition. If both have parts but different parents, the result is false without
            // trying the identity test.
            if (m_PlacedSurface.GetComponent<MeshUpdater>() && hit.collider.gameObject.GetComponent<MeshUpdater>()
                && m_PlacedSurface.GetComponent<MeshUpdater>().m_CloisonPart && hit.collider.gameObject.GetComponent<MeshUpdater>().m_CloisonPart)
            {
                if (hit.collider.gameObject.GetComponent<MeshUpdater>().m_CloisonPart.m_CloisonParent ==
                    m_PlacedSurface.GetComponent<MeshUpdater>().m_CloisonPart.m_CloisonParent)
                    return true;
            }
            else if (m_PlacedSurface == hit.collider.gameObject)
                return true;
        }
        // No hit within one unit also yields false.
        return false;
    }

    /// <summary>
    /// Turns the collider list into the material, the isValidPosition flag and the canvas state of
    /// the electric or plumbing validate button. Every branch returns false, so inside the ||
    /// chains of the limit checks it never rejects a position itself; a rejection reaches the UI
    /// through the flag and the canvas call.
    /// </summary>
    bool IsColliding()
    {
        if (m_MovableType != MovableType.WATER)
        {
            if (collidedObj.Count > 0)
            {
                GetComponent<FurnitureBehaviour>().ApplyNotOkayMaterial();
                isValidPosition = false;
                CanvasManager.instance.ValidatePositionSetInteractivityElectrique(isValidPosition);
                return false;
            }
            GetComponent<FurnitureBehaviour>().ApplyOkayMaterial();
            isValidPosition = true;
            CanvasManager.instance.ValidatePositionSetInteractivityElectrique(isValidPosition);
            return false;
        }
        else
        {
            if (collidedObj.Count > 0)
            {
                GetComponent<FurnitureBehaviour>().ApplyNotOkayMaterial();
                isValidPosition = false;
                CanvasManager.instance.ValidatePositionSetInteractivityPlomberie(isValidPosition);
                return false;
            }
            else
            {
                // When nothing is touching, water fittings go back to their own material rather
                // than the okay material.
                GetComponent<FurnitureBehaviour>().ResetTrueMaterial();
                isValidPosition = true;
                CanvasManager.instance.ValidatePositionSetInteractivityPlomberie(isValidPosition);
                return false;
            }
        }
    }

    /// <summary>
    /// Moves the object by x along transform.right from the base position, keeping its height, then
    /// checks the new spot. On rejection, position and rotation are restored and the X field is
    /// redrawn from its current text, so the slider snaps back.
    /// </summary>
    public void SnapWithSliderX(float x)
    {
        if (m_MovableType == MovableType.OUTLET || m_MovableType == MovableType.WALLLIGHT || m_MovableType == MovableType.SWITCH)
        {
            Vector3 point = m_Furniture.m_BasePosition + transform.right * x;
            Vector3 saved = transform.position;
            // Only x and z come from the target point; y is kept, so the result of the vertical
            // slider survives.
            transform.position = new Vector3(point.x, transform.position.y, point.z);

            int mask = 1 << 9;
            RaycastHit hit;
            Ray ray = new Ray(transform.position + transform.forward / 40, -transform.forward);

            // The probe starts 1/40 unit in front and is only 0.1 long, so a move off the end of
            // the surface finds nothing and is reverted.
            if (Physics.Raycast(ray, out hit, 0.1f, mask))
            {
                Quaternion savedRot = transform.rotation;

                // Up to one radian of turn toward the new normal lets the fitting follow an angled
                // surface; the old rotation is kept for a revert.
                Vector3 placement = Vector3.RotateTowards(transform.forward, hit.normal, 1f, 0);
                transform.rotation = Quaternion.LookRotation(placement);

                if (!IsValidPosition(hit, true))
                {
                    transform.position = saved;
                    transform.rotation = savedRot;
                    CanvasManager.instance.UpdatePositionValuesXElectrique(float.Parse(CanvasManager.instance.m_LeftRightInputFieldElectrique.text), false);
                    return;
                }
                else
                    CanvasManager.instance.UpdatePositionValuesXElectrique(x);
            }
            else
            {
                transform.position = saved;
                CanvasManager.instance.UpdatePositionValuesXElectrique(float.Parse(CanvasManager.instance.m_LeftRightInputFieldElectrique.text), false);
                return;
            }
        }
        else if (m_MovableType == MovableType.CEILING)
        {
            // For ceilings, the target also adds the last accepted Y offset along up, since both
            // axes lie in the ceiling plane and the point is rebuilt from the base each time.
            // m_LastValueX is stored only on success.
            Vector3 point = m_Furniture.m_BasePosition + transform.right * x + transform.up * m_LastValueY;
            Vector3 saved = transform.position;
            transform.position = new Vector3(point.x, transform.position.y, point.z);

            int mask = 1 << 9;
            RaycastHit hit;
            Ray ray = new Ray(transform.position + transform.forward / 40, -transform.forward);

            if (Physics.Raycast(ray, out hit, 0.1f, mask))
            {
                Quaternion savedRot = transform.rotation;

                Vector3 placement = Vector3.RotateTowards(transform.forward, hit.normal, 1f, 0);
                transform.rotation = Quaternion.LookRotation(placement);

                if (!IsValidPosition(hit, true))
                {
                    transform.position = saved;
                    transform.rotation = savedRot;
                    CanvasManager.instance.UpdatePositionValuesXElectrique(float.Parse(CanvasManager.instance.m_LeftRightInputFieldElectrique.text), false);
                    return;
                }
                else
                {
                    m_LastValueX = x;
                    CanvasManager.instance.UpdatePositionValuesXElectrique(x);
                }
            }
            else
            {
                transform.position = saved;
                CanvasManager.instance.UpdatePositionValuesXElectrique(float.Parse(CanvasManager.instance.m_LeftRightInputFieldElectrique.text), false);
                return;
            }
        }
        else if (m_MovableType == MovableType.WATER)
        {
            // Water uses the same steps as wall types but reports to the plumbing fields.
            Vector3 point = m_Furniture.m_BasePosition + transform.right * x;
            Vector3 saved = transform.position;
            transform.position = new Vector3(point.x, transform.position.y, point.z);

            int mask = 1 << 9;
            RaycastHit hit;
            Ray ray = new Ray(transform.position + transform.forward / 40, -transform.forward);

            if (Physics.Raycast(ray, out hit, 0.1f, mask))
            {
                Quaternion savedRot = transform.rotation;

                Vector3 placement = Vector3.RotateTowards(transform.forward, hit.normal, 1f, 0);
                transform.rotation = Quaternion.LookRotation(placement);

                if (!IsValidPosition(hit, true))
                {
                    transform.position = saved;
                    transform.rotation = savedRot;
                    CanvasManager.instance.UpdatePositionValuesXPlomberie(float.Parse(CanvasManager.instance.m_LeftRightInputFieldPlomberie.text), false);
                    return;
                }
                else
                    CanvasManager.instance.UpdatePositionValuesXPlomberie(x);
            }
            else
            {
                transform.position = saved;
                CanvasManager.instance.UpdatePositionValuesXPlomberie(float.Parse(CanvasManager.instance.m_LeftRightInputFieldPlomberie.text), false);
                return;
            }
        }
    }

    /// <summary>
    /// Sets the height above the floor for wall types, or the offset along up for ceilings; LAMP,
    /// WATER and NONE match no branch and change nothing.
    /// </summary>
    public void SnapWithSliderY(float y)
    {
        Debug.Log(y);
        int mask = LayerMask.GetMask("Appartement");
        if (m_MovableType == MovableType.OUTLET || m_MovableType == MovableType.WALLLIGHT || m_MovableType == MovableType.SWITCH)
        {
            float h = 0;
            // Regular outlets snap to the nearest height in priseInterHeight when that list is not
            // empty, while outlets whose TypeID list contains 278 keep the raw value. The
            // Aggregate keeps the running value only when it is strictly closer, so ties go to the
            // later entry: [0.3, 1.1] with 0.5 gives 0.3, and [0.3, 0.7] with 0.5 gives 0.7.
            if (m_MovableType == MovableType.OUTLET && MIVATIXManager.instance.m_Limitations.priseInterHeight.Count > 0 && !GetComponent<FurnitureBehaviour>().m_ObjectInfo.m_TypeID.Contains(278))
            {
                y = MIVATIXManager.instance.m_Limitations.priseInterHeight.Aggregate((x, f) => Math.Abs(x - y) < Math.Abs(f - y) ? x : f);
            }

            RaycastHit hit;
            // The floor is searched straight below within 1000 units, and h is its world y, so y
            // is a height above that floor. Without a floor the method returns and nothing
            // changes.
            if (Physics.Raycast(new Ray(transform.position + transform.forward / 40, -transform.up), out hit, 1000, mask))
            {
                h = hit.point.y;
            }
            else
                return;

            Vector3 point = transform.position;
            // For example, a floor at 0.2 and y = 1.1 put the object at world height 1.3.
            transform.position = new Vector3(transform.position.x, h + y, transform.position.z);

            RaycastHit hit2;
            Ray ray2 = new Ray(transform.position + transform.forward / 40, -transform.forward);

            if (Physics.Raycast(ray2, out hit2, 0.1f, mask))
            {
                Quaternion savedRot = transform.rotation;
                // Four radians exceeds π, so unlike the X slider this fully aligns forward with
                // the surface normal.
                Vector3 placement = Vector3.RotateTowards(transform.forward, hit2.normal, 4f, 0);
                transform.rotation = Quaternion.LookRotation(placement);

                if (!IsValidPosition(hit2, false))
                {
                    transform.position = point;
                    transform.rotation = savedRot;
                    // The field shows the previous height above the floor, point.y - h.
                    CanvasManager.instance.UpdatePositionValuesYElectrique(point.y - h, false);
                    return;
                }
                else
                    CanvasManager.instance.UpdatePositionValuesYElectrique(y);
            }
            else
            {
                transform.position = point;
                CanvasManager.instance.UpdatePositionValuesYElectrique(point.y - h, false);
                return;
            }
        }
        else if (m_MovableType == MovableType.CEILING)
        {
            // The point is rebuilt from the base with the remembered X offset along right. Only x
            // and z are applied because both ceiling slider axes are horizontal.
            Vector3 point = m_Furniture.m_BasePosition + transform.up * y + transform.right * m_LastValueX;
            Vector3 saved = transform.position;
            transform.position = new Vector3(point.x, transform.position.y, point.z);

            RaycastHit hit;
            Ray ray = new Ray(transform.position + transform.forward / 40, -transform.forward);

            if (Physics.Raycast(ray, out hit, 0.1f, mask))
            {
                Quaternion savedRot = transform.rotation;

                Vector3 placement = Vector3.RotateTowards(transform.forward, hit.normal, 4f, 0);
                transform.rotation = Quaternion.LookRotation(placement);

                if (!IsValidPosition(hit, false))
                {
                    transform.position = saved;
                    transform.rotation = savedRot;
                    CanvasManager.instance.UpdatePositionValuesYElectrique(float.Parse(CanvasManager.instance.m_TopDownInputFieldElectrique.text), false);
                    return;
                }
                else
                {
                    m_LastValueY = y;
                    CanvasManager.instance.UpdatePositionValuesYElectrique(y);
                }
            }
            else
            {
                transform.position = saved;
                CanvasManager.instance.UpdatePositionValuesYElectrique(float.Parse(CanvasManager.instance.m_TopDownInputFieldElectrique.text), false);
            }
        }
    }

    /// <summary>
    /// Dispatches a hit already in hand to the wall or ceiling limit test; LAMP always passes and
    /// NONE always fails.
    /// </summary>
    bool IsValidPosition(RaycastHit hit, bool isHorizontal)
    {
        int mask = LayerMask.GetMask("Appartement");
        switch (m_MovableType)
        {
            case MovableType.OUTLET:
                return LimitOfWall(hit, isHorizontal);
            case MovableType.WALLLIGHT:
                return LimitOfWall(hit, isHorizontal);
            case MovableType.CEILING:
                return LimitOfCeilling(hit, isHorizontal);
            case MovableType.LAMP:
                return true;
            case MovableType.SWITCH:
                return LimitOfWall(hit, isHorizontal);
            case MovableType.WATER:
                return LimitOfWall(hit, isHorizontal);
            default:
                return false;
        }
    }

    /// <summary>
    /// Performs the same dispatch, but the hit comes from a fresh 0.1-unit probe backwards from
    /// 1/40 unit in front. With no surface in reach, or type NONE, the position is invalid.
    /// </summary>
    bool IsValidPosition(bool isHorizontal)
    {
        int mask = LayerMask.GetMask("Appartement");
        RaycastHit hit;
        Ray ray = new Ray(this.transform.position + this.transform.forward / 40, -this.transform.forward);

        if (Physics.Raycast(ray, out hit, 0.1f, mask))
        {
            switch (m_MovableType)
            {
                case MovableType.OUTLET:
                    return LimitOfWall(hit, isHorizontal);
                case MovableType.WALLLIGHT:
                    return LimitOfWall(hit, isHorizontal);
                case MovableType.CEILING:
                    return LimitOfCeilling(hit, isHorizontal);
                case MovableType.LAMP:
                    return true;
                case MovableType.SWITCH:
                    return LimitOfWall(hit, isHorizontal);
                case MovableType.WATER:
                    return LimitOfWall(hit, isHorizontal);
                default:
                    break;
            }
        }
        return false;
    }

    /// <summary>
    /// Validates a spot on a wall. pV is the hit point lifted 1/40 unit off the surface, and rP and
    /// lP lie along the wall at the minimum side clearances, in the direction given by
    /// Cross(normal, up).
    /// </summary>
    bool LimitOfWall(RaycastHit hit, bool isHorizontal)
    {
        int mask = LayerMask.GetMask("Appartement");

        Vector3 pV = (hit.point + hit.normal / 40);
        Vector3 rP = pV + Vector3.Cross(hit.normal, transform.up) * m_LimitMinFromRightSide;
        Vector3 lP = pV + -(Vector3.Cross(hit.normal, transform.up) * m_LimitMinFromLeftSide);

        // Each limit is a pair of rays of max and min length and passes only when exactly one
        // hits, meaning the obstacle is farther than min and within max. With 0.1 and 1.3, a floor
        // 0.5 below gives hit/miss and passes; a floor 0.05 below gives hit/hit and one 2.0 below
        // gives miss/miss, both failing.
        bool maxFloorLine = Physics.Raycast(new Ray(pV, -transform.up), m_LimitMaxFromFloor, mask);
        bool minFloorLine = Physics.Raycast(new Ray(pV, -transform.up), m_LimitMinFromFloor, mask);
        bool maxRightLine = Physics.Raycast(new Ray(pV, transform.right), m_LimitMaxFromRightSide, mask);
        bool minRightLine = Physics.Raycast(new Ray(pV, transform.right), m_LimitMinFromRightSide, mask);
        bool maxLeftLine = Physics.Raycast(new Ray(pV, -transform.right), m_LimitMaxFromLeftSide, mask);
        bool minLeftLine = Physics.Raycast(new Ray(pV, -transform.right), m_LimitMinFromLeftSide, mask);

        // These rays use no layer mask, so any collider under an edge point counts. They come back
        // false when that edge of the fitting extends past where any surface lies within 0.1
        // behind it.
        bool rPBehind = Physics.Raycast(new Ray(rP, -hit.normal), 0.1f);
        bool lPBehind = Physics.Raycast(new Ray(lP, -hit.normal), 0.1f);

        if (isHorizontal)
        {
            // Horizontal moves also reject a surface whose normal is exactly up or down. Because
            // || short-circuits, IsColliding and CheckFloorBehind run only once every ray test has
            // passed, so the material and flag change only for geometrically acceptable spots.
            if ((maxRightLine && minRightLine) || (!maxRightLine && !minRightLine) ||
    (maxLeftLine && minLeftLine) || (!maxLeftLine && !minLeftLine) ||
    (Vector3.Dot(hit.normal, Vector3.up) == 1 || Vector3.Dot(hit.normal, Vector3.up) == -1) ||
    !rPBehind || !lPBehind
    || IsColliding() || !CheckFloorBehind())
            {
                return false;
            }
            return true;
        }
        else
        {
            // Vertical moves check only the floor pair, collisions and the surface behind; side
            // clearances are left to the horizontal check.
            if ((maxFloorLine && minFloorLine) || (!maxFloorLine && !minFloorLine) ||
                IsColliding() || !CheckFloorBehind())
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// This is the ceiling counterpart of LimitOfWall. Along ±right it uses the right and left
    /// limits, along ±up both directions use the left-side limits, and rP/lP and rP1/lP1 are the
    /// edge points on each axis.
    /// </summary>
    bool LimitOfCeilling(RaycastHit hit, bool isHorizontal)
    {
        int mask = LayerMask.GetMask("Appartement");

        Vector3 pV = (hit.point + hit.normal / 40);
        Vector3 rP = pV + transform.right * m_LimitMinFromRightSide;
        Vector3 lP = pV + -(transform.right * m_LimitMinFromLeftSide);
        Vector3 rP1 = pV + transform.up * m_LimitMinFromRightSide;
        Vector3 lP1 = pV + -(transform.up * m_LimitMinFromLeftSide);

        bool maxLeftLine = Physics.Raycast(new Ray(pV, -transform.up), m_LimitMaxFromLeftSide, mask);
        bool minLeftLine = Physics.Raycast(new Ray(pV, -transform.up), m_LimitMinFromLeftSide, mask);
        bool maxLeftLineD = Physics.Raycast(new Ray(pV, transform.up), m_LimitMaxFromLeftSide, mask);
        bool minLeftLineD = Physics.Raycast(new Ray(pV, transform.up), m_LimitMinFromLeftSide, mask);
        bool maxRightLine = Physics.Raycast(new Ray(pV, transform.right), m_LimitMaxFromRightSide, mask);
        bool minRightLine = Physics.Raycast(new Ray(pV, transform.right), m_LimitMinFromRightSide, mask);
        bool maxLeftLineH = Physics.Raycast(new Ray(pV, -transform.right), m_LimitMaxFromLeftSide, mask);
        bool minLeftLineH = Physics.Raycast(new Ray(pV, -transform.right), m_LimitMinFromLeftSide, mask);

        bool rPBehind = Physics.Raycast(new Ray(rP, -hit.normal), 0.1f);
        bool lPBehind = Physics.Raycast(new Ray(lP, -hit.normal), 0.1f);
        bool rP1Behind = Physics.Raycast(new Ray(rP1, -hit.normal), 0.1f);
        bool lP1Behind = Physics.Raycast(new Ray(lP1, -hit.normal), 0.1f);

        // Horizontal moves test the right-axis pairs and rP/lP, while vertical moves test the
        // up-axis pairs and rP1/lP1. Both then run IsColliding and CheckFloorBehind in the same
        // short-circuit order as the wall case.
        if (isHorizontal)
        {
            if ((maxRightLine && minRightLine) || (!maxRightLine && !minRightLine) ||
                (maxLeftLineH && minLeftLineH) || (!maxLeftLineH && !minLeftLineH) ||
                !rPBehind || !lPBehind
                || IsColliding() || !CheckFloorBehind())
            {
                return false;
            }
            return true;
        }
        else
        {
            if ((maxLeftLine && minLeftLine) || (!maxLeftLine && !minLeftLine) ||
            (maxLeftLineD && minLeftLineD) || (!maxLeftLineD && !minLeftLineD) ||
            !rP1Behind || !lP1Behind
            || IsColliding() || !CheckFloorBehind())
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Measures straight down along -up, from 1/40 unit in front of go, to the first layer 9
    /// collider; returns 0 when nothing is below.
    /// </summary>
    public float DistanceFromFloor(GameObject go)
    {
        RaycastHit hit;
        Ray rayFloor = new Ray(go.transform.position + go.transform.forward / 40, -go.transform.up);
        if (Physics.Raycast(rayFloor, out hit, Mathf.Infinity, 1 << 9))
        {
            return Vector3.Distance(go.transform.position + go.transform.forward / 40, hit.point);
        }
        return 0;
    }

    /// <summary>
    /// Loads limits for the fitting's kind from MIVATIXManager and clamps the current height into
    /// the floor range. The blocks are independent ifs keyed on the type string or the current
    /// m_MovableType, so when several apply, the later one overwrites the earlier limits.
    /// </summary>
    public void SetLimitValues(FurnitureBehaviour furni)
    {
        if (furni.m_ObjectInfo.type.Contains("\"235\"") || m_MovableType == MovableType.WALLLIGHT)
        {
            // Wall-light limits apply only when the fitting is mounted on a wall.
            if (isOnWall())
            {
                m_LimitMinFromFloor = MIVATIXManager.instance.m_Limitations.appliqueMinSol;
                m_LimitMaxFromFloor = MIVATIXManager.instance.m_Limitations.appliqueMaxSol;

                m_LimitMinFromLeftSide = MIVATIXManager.instance.m_Limitations.appliqueBord;
                m_LimitMinFromRightSide = MIVATIXManager.instance.m_Limitations.appliqueBord;

                float floorDist = DistanceFromFloor(furni.gameObject);

                // With a min of 0.3 and a measured 0.1, the object rises by 0.2; with a max of 1.3
                // and a measured 1.5, it drops by 0.2. When no floor is found the distance is 0,
                // which raises the object by the full minimum.
                if (floorDist < m_LimitMinFromFloor)
                    furni.gameObject.transform.position = new Vector3(furni.gameObject.transform.position.x,
                        furni.gameObject.transform.position.y + (m_LimitMinFromFloor - floorDist),
                        furni.gameObject.transform.position.z);
                else if (floorDist > m_LimitMaxFromFloor)
                    furni.gameObject.transform.position = new Vector3(furni.gameObject.transform.position.x,
                        furni.gameObject.transform.position.y + (m_LimitMaxFromFloor - floorDist),
                        furni.gameObject.transform.position.z);
            }
        }

        if (furni.m_ObjectInfo.type.Contains("\"236\"") || m_MovableType == MovableType.CEILING)
        {
            // Ceiling fittings change only their side clearances and leave the floor limits as
            // they were.
            if (!isOnWall())
            {
                m_LimitMinFromLeftSide = MIVATIXManager.instance.m_Limitations.plafonnierBord;
                m_LimitMinFromRightSide = MIVATIXManager.instance.m_Limitations.plafonnierBord;
            }
        }

        if (furni.m_ObjectInfo.type.Contains("\"237\"") || m_MovableType == MovableType.OUTLET)
        {
            // Outlets whose TypeID list contains 278 use the priseSpe height range instead of the
            // regular one.
            if (furni.m_ObjectInfo.m_TypeID.Contains(278))
            {
                m_LimitMinFromFloor = MIVATIXManager.instance.m_Limitations.priseSpeMinSol;
                m_LimitMaxFromFloor = MIVATIXManager.instance.m_Limitations.priseSpeMaxSol;
            }
            else
            {
                m_LimitMinFromFloor = MIVATIXManager.instance.m_Limitations.priseMinSol;
                m_LimitMaxFromFloor = MIVATIXManager.instance.m_Limitations.priseMaxSol;
            }

            m_LimitMinFromLeftSide = MIVATIXManager.instance.m_Limitations.priseBord;
            m_LimitMinFromRightSide = MIVATIXManager.instance.m_Limitations.priseBord;

            float floorDist = DistanceFromFloor(furni.gameObject);

            if (floorDist < m_LimitMinFromFloor)
                furni.gameObject.transform.position = new Vector3(furni.gameObject.transform.position.x,
                    furni.gameObject.transform.position.y + (m_LimitMinFromFloor - floorDist),
                    furni.gameObject.transform.position.z);
            else if (floorDist > m_LimitMaxFromFloor)
                furni.gameObject.transform.position = new Vector3(furni.gameObject.transform.position.x,
                    furni.gameObject.transform.position.y + (m_LimitMaxFromFloor - floorDist),
                    furni.gameObject.transform.position.z);
        }

        if (furni.m_ObjectInfo.type.Contains("\"238\"") || m_MovableType == MovableType.SWITCH)
        {
            m_LimitMinFromFloor = MIVATIXManager.instance.m_Limitations.interrupteurMinSol;
            m_LimitMaxFromFloor = MIVATIXManager.instance.m_Limitations.interrupteurMaxSol;

            m_LimitMinFromLeftSide = MIVATIXManager.instance.m_Limitations.interrupteurBord;
            m_LimitMinFromRightSide = MIVATIXManager.instance.m_Limitations.interrupteurBord;

            float floorDist = DistanceFromFloor(furni.gameObject);

            if (floorDist < m_LimitMinFromFloor)
                furni.gameObject.transform.position = new Vector3(furni.gameObject.transform.position.x,
                    furni.gameObject.transform.position.y + (m_LimitMinFromFloor - floorDist),
                    furni.gameObject.transform.position.z);
            else if (floorDist > m_LimitMaxFromFloor)
                furni.gameObject.transform.position = new Vector3(furni.gameObject.transform.position.x,
                    furni.gameObject.transform.position.y + (m_LimitMaxFromFloor - floorDist),
                    furni.gameObject.transform.position.z);
        }

        if (furni.m_ObjectInfo.type.Contains("\"230\"") || m_MovableType == MovableType.WATER)
        {
            // Min and max are both 0.01, so the clamp below pins water fittings 0.01 above the
            // floor.
            m_LimitMinFromFloor = 0.01f;
            m_LimitMaxFromFloor = 0.01f;

            m_LimitMinFromLeftSide = MIVATIXManager.instance.m_Limitations.eauBord;
            m_LimitMinFromRightSide = MIVATIXManager.instance.m_Limitations.eauBord;

            float floorDist = DistanceFromFloor(furni.gameObject);

            if (floorDist < m_LimitMinFromFloor)
                furni.gameObject.transform.position = new Vector3(furni.gameObject.transform.position.x,
                    furni.gameObject.transform.position.y + (m_LimitMinFromFloor - floorDist),
                    furni.gameObject.transform.position.z);
            else if (floorDist > m_LimitMaxFromFloor)
                furni.gameObject.transform.position = new Vector3(furni.gameObject.transform.position.x,
                    furni.gameObject.transform.position.y + (m_LimitMaxFromFloor - floorDist),
                    furni.gameObject.transform.position.z);
        }
    }

    /// <summary>
    /// Rebinds the shared validate, reset and modifier buttons to this instance. RemoveAllListeners
    /// runs first so that handlers bound by a previously selected object no longer react.
    /// </summary>
    void SetResetButton()
    {
        if (m_MovableType == MovableType.CEILING ||
            m_MovableType == MovableType.LAMP ||
            m_MovableType == MovableType.OUTLET ||
            m_MovableType == MovableType.SWITCH ||
            m_MovableType == MovableType.WALLLIGHT)
        {
            CanvasManager.instance.m_ValidatePositionButtonElectrique.onClick.RemoveAllListeners();
            CanvasManager.instance.m_ValidatePositionButtonElectrique.onClick.AddListener(() =>
            {
                // The validate handler re-runs the horizontal check against the surface found
                // within 10 units. It then flags the MovementBehaviour for a local update, records
                // the change with the electric parent using argument 2, and returns to the general
                // menu.
                RaycastHit hit;
                Ray ray = new Ray(this.transform.position + this.transform.forward / 10, -this.transform.forward);
                if (Physics.Raycast(ray, out hit, 10, 1 << 9))
                    IsValidPosition(hit, true);

                GetComponent<MovementBehaviour>().m_UpdateLocal = true;
                (MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique).AddElectricityModification(GetComponent<FurnitureBehaviour>(), 2, null);

                ObjectManager.instance.ToggleObject(true, false, false);
                ObjectManager.instance.SetHighLightElectricTechnicalObject(true);
                CanvasManager.instance.ToggleGeneralMenuElectric(true, true);
                CanvasManager.instance.ToggleMovingMenuElectric(true, false);
            });

            CanvasManager.instance.m_ResetPositionButtonElectrique.onClick.RemoveAllListeners();
            CanvasManager.instance.m_ResetPositionButtonElectrique.onClick.AddListener(() =>
            {
                MIVATIXElectrique electrique = (MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique);

                // Reset first verifies that the original placement still has a surface behind it;
                // otherwise it shows the error popup and leaves the object where it is.
                if (!BasePositionIsValid())
                {
                    CanvasManager.instance.m_ResetPosErrorPopupEP.SetActive(true);
                    return;
                }

                // Restores the true base position and rotation, reattaches to the surface behind,
                // and zeroes the remembered ceiling offsets so both sliders start from the base
                // again.
                transform.position = m_Furniture.m_TrueBasePosition;
                transform.localEulerAngles = m_Furniture.m_TrueBaseRotation;
                AssigBehindSurface();

                m_LastValueX = 0;
                m_LastValueY = 0;

                GetLeftRightMinMax();
                RaycastToDefineValue();

                // Back at the base, the position is declared valid without running the checks.
                isValidPosition = true;
                GetComponent<FurnitureBehaviour>().ApplyOkayMaterial();
                CanvasManager.instance.ValidatePositionSetInteractivityElectrique(isValidPosition);

                ObjectManager.instance.ToggleObject(true, false, false);
                ObjectManager.instance.SetHighLightElectricTechnicalObject(true);
                CanvasManager.instance.ToggleGeneralMenuElectric(true, true);
                CanvasManager.instance.ToggleMovingMenuElectric(true, false);

                // The stored change is deleted only after the object has been restored and the
                // menus switched.
                electrique.DeleteElectricityModification(GetComponent<FurnitureBehaviour>(), 2, null);
                GetComponent<MovementBehaviour>().m_UpdateLocal = true;
                GetComponent<MovementBehaviour>().DefineMovableType();
            });

            // The modifier button is cleared and disabled first. It is re-enabled only when the
            // type string holds the quoted 237 or 238 code and the working list has more than one
            // entry; && binds tighter than ||, so each code is paired with its own count test.
            CanvasManager.instance.m_ElectriqueGeneralModifier.onClick.RemoveAllListeners();
            CanvasManager.instance.m_ElectriqueGeneralModifier.interactable = false;

            if (GetComponent<FurnitureBehaviour>().m_ObjectInfo.type.Contains("\"237\"") && MIVATIXManager.instance.GetWorkingList(GetComponent<FurnitureBehaviour>(), -1).Count > 1 ||
                GetComponent<FurnitureBehaviour>().m_ObjectInfo.type.Contains("\"238\"") && MIVATIXManager.instance.GetWorkingList(GetComponent<FurnitureBehaviour>(), -1).Count > 1)
            {
                CanvasManager.instance.m_ElectriqueGeneralModifier.interactable = true;
                CanvasManager.instance.m_ElectriqueGeneralModifier.onClick.AddListener(() =>
                {
                    (MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique).PopulateModificationElectricMenu(GetComponent<FurnitureBehaviour>());
                });
            }
        }
        else if (m_MovableType == MovableType.WATER)
        {
            // Plumbing validate records the change with the plumbing parent and returns to the
            // general plumbing menu without re-running a position check.
            CanvasManager.instance.m_ValidatePositionButtonPlomberie.onClick.RemoveAllListeners();
            CanvasManager.instance.m_ValidatePositionButtonPlomberie.onClick.AddListener(() =>
            {
                (MIVATIXManager.instance.GetMIVATIXParentByTag("plomberie") as MIVATIXPlomberie).AddPlomberieModification(GetComponent<FurnitureBehaviour>(), 2, null);

                ObjectManager.instance.ToggleObject(true, false, false);
                CanvasManager.instance.ToggleGeneralMenuPlomberie(true, true);
                CanvasManager.instance.ToggleMovingMenuPlomberie(true, false);
            });

            CanvasManager.instance.m_ResetPositionButtonPlomberie.onClick.RemoveAllListeners();
            CanvasManager.instance.m_ResetPositionButtonPlomberie.onClick.AddListener(() =>
            {
                MIVATIXPlomberie mivatixPlomberie = (MIVATIXManager.instance.GetMIVATIXParentByTag("plomberie") as MIVATIXPlomberie);

                if (!BasePositionIsValid())
                {
                    CanvasManager.instance.m_ResetPosErrorPopupEP.SetActive(true);
                    return;
                }


                if (GetComponent<FurnitureBehaviour>().m_AddedObjectModificationElectrique.id == 0)
                {
                    mivatixPlomberie.GetExistingModificationByType(2, GetComponent<FurnitureBehaviour>());
                }

                transform.position = m_Furniture.m_TrueBasePosition;
                transform.localEulerAngles = m_Furniture.m_TrueBaseRotation;

                GetLeftRightMinMax();
                RaycastToDefineValue();

                isValidPosition = true;
                GetComponent<FurnitureBehaviour>().ApplyOkayMaterial();
                CanvasManager.instance.ValidatePositionSetInteractivityPlomberie(isValidPosition);

                ObjectManager.instance.ToggleObject(true, false, false);
                CanvasManager.instance.ToggleGeneralMenuPlomberie(true, true);
                CanvasManager.instance.ToggleMovingMenuPlomberie(true, false);

                mivatixPlomberie.DeletePlomberieModification(GetComponent<FurnitureBehaviour>(), 2, null);
                GetComponent<MovementBehaviour>().DefineMovableType();
            });

            // The change-wall button is interactable only for object id 824.
            CanvasManager.instance.m_PlomberieChangeWallButton.interactable = (GetComponent<FurnitureBehaviour>().m_ObjectInfo.id == 824 ? true : false);
        }
    }
    /// <summary>
    /// Uses a throwaway GameObject as a transform at the true base position and rotation for
    /// MovementBehaviour's surface test, and destroys it on both paths; Unity carries out Destroy
    /// at the end of the frame.
    /// </summary>
    public bool BasePositionIsValid()
    {
        GameObject obj = new GameObject();
        obj.transform.position = m_Furniture.m_TrueBasePosition;
        obj.transform.localEulerAngles = m_Furniture.m_TrueBaseRotation;
        if (!gameObject.GetComponent<MovementBehaviour>().NextPositionSurfaceBehindExist(obj.transform))
        {
            Destroy(obj);
            return false;
        }
        Destroy(obj);
        return true;
    }

    /// <summary>
    /// Casts along ±right and ±forward within 1000 units and keeps the hit closest to the position.
    /// It then turns forward fully toward the reverse of that hit's normal, since 4 radians exceeds
    /// π.
    /// </summary>
    Quaternion OrientOnClosestWall(Vector3 position)
    {
        int mask = LayerMask.GetMask("Appartement");
        Vector3[] orientArray = new Vector3[] {
            -this.transform.right,
            this.transform.right,
            this.transform.forward,
            -this.transform.forward
        };
        RaycastHit hit = new RaycastHit();
        float lastDistance = 100000;
        for (int i = 0; i < orientArray.Length; i++)
        {
            RaycastHit o;
            Physics.Raycast(new Ray(position, orientArray[i]), out o, 1000, mask);

            if (lastDistance > Vector3.Distance(o.point, position))
            {
                lastDistance = Vector3.Distance(o.point, position);
                hit = o;
            }
        }
        return Quaternion.LookRotation(Vector3.RotateTowards(this.transform.forward, -hit.normal, 4f, 0));
    }
    #endregion
}
