/*
 * Turns left clicks in the 3D view into selections and moves the camera between orbit and
 * first-person views. Update detects a click and OnClick raycasts it. The hit then goes to surface
 * placement, electrical linking, a label, or an object or door choice, depending on the active
 * flag. The selection methods open the panels of whichever module IsOpen reports. m_InputMode
 * holds a visit mode or a choosing mode, m_VisitMode keeps the visit mode to restore, and
 * m_SelectedGO is the one selected object, released through ReleaseSelected before it changes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using elronor;

public class InputController : MonoBehaviour
{
    // ORBIT, FPS, EXPLORATION : visite ; COLORCHANGE, SELECTIONDOOR : choix d'un objet ou d'une porte
    public enum InputMode { ORBIT, FPS, EXPLORATION, COLORCHANGE, SELECTIONDOOR }

    /// <summary>
    /// Set in Awake; if there are several instances, the last one awakened wins.
    /// </summary>
    public static InputController instance;

    /// <summary>
    /// Holds the current visit mode, or COLORCHANGE or SELECTIONDOOR while choosing; IsChoosing
    /// tests this field.
    /// </summary>
    public InputMode m_InputMode = InputMode.ORBIT;
    public InputMode currentView = InputMode.ORBIT; // vue de la camera : ORBIT ou FPS
    public GameObject m_SelectedGO;
    public bool in360;
    public LoadFile loadingFile;
    public TextMeshProUGUI m_FPSCount;

    /// <summary>
    /// Turning one of the three click flags on through its Toggle method switches the other two
    /// off.
    /// </summary>
    bool m_SelectionMode = false;            // un clic choisit un objet
    bool m_SelectionAppartementMode = false; // un clic choisit une surface de l'appartement
    bool m_SelectionLinkMode = false;        // un clic lie un objet electrique a l'objet choisi
    bool m_TechnicalOnly = false;
    InputMode m_VisitMode = InputMode.ORBIT; // repris en sortant d'un choix
    Vector3 m_MouseDownPosition;
    bool m_MouseDownOn3D = false;

    /// <summary>
    /// Distance in screen pixels between press and release; a move of 5 or more counts as a camera
    /// drag, not a click.
    /// </summary>
    const float m_ClickMaxMove = 5f; // au-dela, le bouton gauche a tourne la camera
    /// <summary>
    /// Bits 2, 13 and 14, i.e. 4 + 8192 + 16384 = 24580; OnClick raycasts against every layer
    /// except these.
    /// </summary>
    const int m_HiddenLayers = (1 << 2) | (1 << 13) | (1 << 14);

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        // Example: an unscaled frame time of 0.02 s shows "50 FPS". A zero frame time is skipped,
        // so nothing divides by zero.
        if (m_FPSCount != null && m_FPSCount.gameObject.activeInHierarchy && Time.unscaledDeltaTime > 0)
            m_FPSCount.text = Mathf.RoundToInt(1f / Time.unscaledDeltaTime) + " FPS";

        // dans la sphere 360 la camera tourne sur place, sans suivre le sol
        if (in360 && Camera.main != null)
            Camera.main.GetComponent<OrbitControls>().isOrbit = true;

        // A click needs both press and release away from the UI, outside the 360 sphere, and less
        // than m_ClickMaxMove pixels apart. The press position and the UI test are stored here for
        // the release check.
        if (Input.GetMouseButtonDown(0))
        {
            m_MouseDownPosition = Input.mousePosition;
            m_MouseDownOn3D = !IsPointerOverUI();
        }
        if (Input.GetMouseButtonUp(0))
        {
            if (m_MouseDownOn3D && !in360 && !IsPointerOverUI() && Vector3.Distance(Input.mousePosition, m_MouseDownPosition) < m_ClickMaxMove)
                OnClick();
            m_MouseDownOn3D = false;
        }
    }

    #region Click
    bool IsPointerOverUI()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }

    void OnClick()
    {
        if (Camera.main == null)
            return;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        // In appartement mode only layer 9 (mask 1 << 9 = 512) can be hit; otherwise the first hit
        // outside the hidden layers decides.
        if (m_SelectionAppartementMode)
        {
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 9))
                OnSelectSurface(hit);
            return;
        }

        if (!Physics.Raycast(ray, out hit, Mathf.Infinity, ~m_HiddenLayers))
            return;
        // The FurnitureBehaviour is taken from the hit collider or any parent, so clicking a child
        // part selects the whole piece.
        FurnitureBehaviour furni = hit.collider.GetComponentInParent<FurnitureBehaviour>();

        if (m_SelectionLinkMode)
        {
            if (furni != null)
                LinkObject(furni);
            return;
        }

        // Labels are handled before the m_SelectionMode check, so a label click works even when
        // object selection is off.
        LabelComponent label = hit.collider.GetComponentInParent<LabelComponent>();
        if (label != null)
        {
            label.SelectLabelMaterial();
            return;
        }

        // Objects are picked only in selection mode. In SELECTIONDOOR only doors count; otherwise
        // CanSelect filters.
        if (furni == null || !m_SelectionMode)
            return;
        if (m_InputMode == InputMode.SELECTIONDOOR)
        {
            if (IsDoor(furni))
                SelectPorte(furni);
        }
        else if (CanSelect(furni))
        {
            OnSelectObject(furni.gameObject);
        }
    }

    // Surface pour un nouvel objet (MIVATIXManager.CreateNewObject) ou pour l'objet choisi qui change de mur
    void OnSelectSurface(RaycastHit hit)
    {
        // With no selected object, the hit creates a new object. With one, the object moves to the
        // hit surface, by plumbing rules while plomberie is open and by electric rules otherwise.
        if (m_SelectedGO == null)
            MIVATIXManager.instance.CreateNewObjectOfType(hit);
        else if (IsOpen("plomberie"))
            MIVATIXManager.instance.PositionSelectedObjectPlomberie(m_SelectedGO, hit);
        else
            MIVATIXManager.instance.PositionSelectedObjectElectric(m_SelectedGO, hit);
    }

    bool CanSelect(FurnitureBehaviour furni)
    {
        // Checks run in a fixed order and the first open module decides: technical filter,
        // electrique, plomberie, couleur, salle de bain, menuiserie. With none open, every object
        // passes.
        if (m_TechnicalOnly && !furni.m_ObjectInfo.technical)
            return false;
        if (IsOpen("electrique"))
            return !furni.m_FurnitureInfo.locked && MIVATIXManager.instance.GetTypeMIVATIXByObjType(furni) == TypeMIVATIX.Elec;
        if (IsOpen("plomberie"))
            return !furni.m_FurnitureInfo.locked && MIVATIXManager.instance.GetTypeMIVATIXByObjType(furni) == TypeMIVATIX.Plom;
        if (IsOpen("couleur"))
            return furni.m_ObjectInfo.editable;
        MIVATIXSalleDeBain sdb = MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain") as MIVATIXSalleDeBain;
        // In the bathroom, a typeToSelect of 0 or less rejects every object, while the menuiserie
        // check below accepts every object in that case.
        if (sdb != null && sdb.isActivate)
            return sdb.typeToSelect > 0 && furni.m_ObjectInfo.m_TypeID.Contains(sdb.typeToSelect);
        MIVATIXMenuiserie menuiserie = MIVATIXManager.instance.GetMIVATIXParentByTag("menuiserie") as MIVATIXMenuiserie;
        if (menuiserie != null && menuiserie.isActivate)
            return menuiserie.typeToSelect <= 0 || furni.m_ObjectInfo.m_TypeID.Contains(menuiserie.typeToSelect);
        return true;
    }

    // Bloc porte, panneau, ou la partie que MIVATIXPorte.SetTypeToHighlight propose
    bool IsDoor(FurnitureBehaviour furni)
    {
        MIVATIXPorte porte = MIVATIXManager.instance.GetMIVATIXParentByTag("porte") as MIVATIXPorte;
        // A door matches on type id 284, on the Panneau part's id, or on the part the porte module
        // currently asks for when its typeToSelect is positive.
        return furni.m_ObjectInfo.m_TypeID.Contains(284) || furni.m_ObjectInfo.m_TypeID.Contains((int)PortePart.Panneau) ||
            (porte != null && porte.typeToSelect > 0 && furni.m_ObjectInfo.m_TypeID.Contains(porte.typeToSelect));
    }

    bool IsOpen(string tag)
    {
        MIVATIXParent parent = MIVATIXManager.instance.GetMIVATIXParentByTag(tag);
        return parent != null && parent.isActivate;
    }
    #endregion

    #region Modes
    /// <summary>
    /// ORBIT, FPS, EXPLORATION : vue exterieure ou interieure de l'appartement (anim : deplacement anime, sinon immediat).
    /// COLORCHANGE, SELECTIONDOOR : choix d'un objet ou d'une porte (selection : active le choix, technicalOnly : objets techniques seulement).
    /// </summary>
    public void ChangeInputMode(InputMode mode, bool anim = true, bool keepLockedFloor = false, bool selection = false, bool technicalOnly = false)
    {
        // For every mode, the orbit's locked floor is cleared first unless keepLockedFloor is set.
        OrbitControls orbit = Camera.main.GetComponent<OrbitControls>();
        if (!keepLockedFloor)
            orbit.m_LockedFloor = null;

        // Choosing modes only change m_InputMode and, with selection, switch selection on; the
        // camera and m_VisitMode stay as they were.
        if (mode == InputMode.COLORCHANGE || mode == InputMode.SELECTIONDOOR)
        {
            m_InputMode = mode;
            if (selection)
            {
                ToggleSelectionMode(true, true);
                m_TechnicalOnly = technicalOnly;
            }
            return;
        }

        if (in360)
            return;
        bool fps = mode != InputMode.ORBIT;
        SetView(fps);
        // Set after SetView has stored FPS or ORBIT, so EXPLORATION survives as the visit mode.
        m_VisitMode = mode;
        if (!IsChoosing())
            m_InputMode = mode;

        Appartement appart = loadingFile != null ? loadingFile.m_CurrentAppart : null;
        // The camera moves only when the apartment defines the matching view string, viewIn for
        // first person and viewExt for orbit. With anim false, the move has zero duration.
        if (appart == null || string.IsNullOrEmpty(fps ? appart.viewIn : appart.viewExt))
            return;
        MoveCamera(fps ? appart.GetViewInCam() : appart.GetViewExtCam(), fps ? appart.GetViewInTar() : appart.GetViewExtTar(), anim ? 1f : 0f, fps, () =>
        {
            if (fps)
                loadingFile.ApplyFloorDistance(false);
        });
    }

    /// <summary>
    /// force : enable donne l'etat, sinon bascule. Sans choix, l'objet choisi est relache et le mode de visite revient.
    /// </summary>
    public void ToggleSelectionMode(bool force, bool enable = false)
    {
        // With force, enable becomes the new state; without it, the flag flips. The surface and
        // link flags are cleared in both cases.
        m_SelectionMode = force ? enable : !m_SelectionMode;
        m_SelectionAppartementMode = false;
        m_SelectionLinkMode = false;
        // Enabling returns here, so m_TechnicalOnly and the current selection are kept; only
        // disabling resets them.
        if (m_SelectionMode)
            return;
        m_TechnicalOnly = false;
        // Each unselect call releases the selection and restores only its own module's panels, so
        // calling all three covers whichever module is open.
        OnUnselectObject();
        OnUnselectObjectPlomberie();
        OnUnselectObjectCouleur();
        if (IsChoosing())
            m_InputMode = m_VisitMode;
    }

    public void ToggleSelectionAppartementMode(bool force, bool enable)
    {
        // This flag clears the others only when it turns on; turning it off leaves them as they
        // were.
        m_SelectionAppartementMode = force ? enable : !m_SelectionAppartementMode;
        if (m_SelectionAppartementMode)
        {
            m_SelectionMode = false;
            m_SelectionLinkMode = false;
        }
    }

    public void ToggleSelectionLinkMode(bool force, bool enable)
    {
        m_SelectionLinkMode = force ? enable : !m_SelectionLinkMode;
        if (m_SelectionLinkMode)
        {
            m_SelectionMode = false;
            m_SelectionAppartementMode = false;
        }
    }

    // Les objets qu'on peut lier a l'objet choisi s'allument
    public void EnableLinkMode()
    {
        FurnitureBehaviour start = m_SelectedGO != null ? m_SelectedGO.GetComponent<FurnitureBehaviour>() : null;
        if (start != null)
            ObjectManager.instance.HighlightTechnicalForLink(start);
    }

    // Meme regle que ObjectManager.HighlightTechnicalForLink : les interrupteurs et les liens d'origine sont verrouilles
    void LinkObject(FurnitureBehaviour target)
    {
        FurnitureBehaviour start = m_SelectedGO != null ? m_SelectedGO.GetComponent<FurnitureBehaviour>() : null;
        MIVATIXElectrique electrique = MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique;
        // The target must be a different technical object carrying type id 235, 236 or 237. It
        // must not carry 238 and must not already be in the start object's saved link list.
        if (start == null || electrique == null || target == start || !target.m_ObjectInfo.technical)
            return;
        if (!target.m_ObjectInfo.m_TypeID.Contains(235) && !target.m_ObjectInfo.m_TypeID.Contains(236) && !target.m_ObjectInfo.m_TypeID.Contains(237))
            return;
        if (target.m_ObjectInfo.m_TypeID.Contains(238) || start.m_FurnitureInfo.m_LinkedList.Contains(target.m_FurnitureInfo.id))
            return;

        // Clicking the same target a second time undoes the first click: the target leaves
        // m_TempLinked and its LinkLampe modification is deleted. The highlight is then refreshed
        // either way.
        if (start.m_TempLinked.Contains(target))
        {
            start.m_TempLinked.Remove(target);
            electrique.DeleteElectricityModification(start, (int)TypeModification.LinkLampe);
        }
        else
        {
            start.m_TempLinked.Add(target);
            electrique.AddElectricityModification(start, (int)TypeModification.LinkLampe);
        }
        ObjectManager.instance.HighlightTechnicalForLink(start);
    }

    bool IsChoosing()
    {
        return m_InputMode == InputMode.COLORCHANGE || m_InputMode == InputMode.SELECTIONDOOR;
    }
    #endregion

    #region Selection
    public void OnSelectObject(GameObject go)
    {
        FurnitureBehaviour furni = go != null ? go.GetComponent<FurnitureBehaviour>() : null;
        if (furni == null)
            return;
        // While the porte module is open, every selection goes through SelectPorte instead.
        if (IsOpen("porte"))
        {
            SelectPorte(furni);
            return;
        }
        // Reselecting the current object keeps its SnapToWall state; selecting a different object
        // releases the previous one first.
        if (m_SelectedGO != go)
            ReleaseSelected();
        m_SelectedGO = go;

        if (IsOpen("electrique") || IsOpen("plomberie"))
        {
            // L'objet en cours de placement quitte sa cloison : valider ou annuler l'y rattache (m_UpdateLocal, DefineMovableType)
            MovementBehaviour movement = go.GetComponent<MovementBehaviour>();
            if (movement != null && movement.m_DirectCloison != null)
            {
                movement.m_DirectCloison.m_DependantObject.Remove(movement);
                movement.m_DirectCloison = null;
            }
            // SnapToWall regle les curseurs et les boutons valider / annuler de l'objet (OnEnable)
            SnapToWall snap = go.GetComponent<SnapToWall>();
            if (snap == null)
            {
                go.AddComponent<SnapToWall>();
            }
            else
            {
                // Disabling and then enabling makes Unity call OnEnable again, even when the
                // component was already on.
                snap.enabled = false;
                snap.enabled = true;
            }
            ObjectManager.instance.SetHighLightOnObject(true, new GameObject[] { go });
            if (IsOpen("electrique"))
            {
                CanvasManager.instance.ToggleAddElectriquePopup(false);
                CanvasManager.instance.ToggleGeneralMenuElectric(true, true);
            }
            else
            {
                CanvasManager.instance.ToggleAddPlomberiePopup(false);
                CanvasManager.instance.ToggleGeneralMenuPlomberie(true, true);
            }
        }
        else if (IsOpen("couleur"))
        {
            furni.PopulateZoneModificationMenu();
        }
        else if (IsOpen("menuiserie"))
        {
            (MIVATIXManager.instance.GetMIVATIXParentByTag("menuiserie") as MIVATIXMenuiserie).EnableCurrentMode(furni);
        }
        else if (IsOpen("salledebain"))
        {
            MIVATIXSalleDeBain sdb = MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain") as MIVATIXSalleDeBain;
            // Type ids 247 and 248 open the receveur menu; any other object opens the general
            // bathroom menu.
            if (furni.m_ObjectInfo.m_TypeID.Contains(247) || furni.m_ObjectInfo.m_TypeID.Contains(248))
                sdb.PopulateModificationMenuReceveur(furni);
            else
                sdb.PopulateModificationMenu(furni);
        }
    }

    public void SelectPorte(FurnitureBehaviour door)
    {
        MIVATIXPorte porte = MIVATIXManager.instance.GetMIVATIXParentByTag("porte") as MIVATIXPorte;
        if (door == null || porte == null)
            return;
        // porte d'une cloison supprimee : rien a modifier
        if (door.m_DoorOuverture != null && door.m_DoorOuverture.m_CloisonParent.m_CloisonType == CloisonType.Delete)
            return;
        // The previous selection is released only after both checks pass, so an ignored door
        // leaves it selected.
        ReleaseSelected();
        m_SelectedGO = door.gameObject;
        // top is null when the door has no m_DoorOuverture.
        porte.m_SelectedDoor = new MIVATIXPorte.DoorSelection { furni = door, top = door.m_DoorOuverture };
        CanvasManager.instance.m_GeneralPanelPorte.SetActive(true);
        porte.OnSelectDoor();
    }

    void ReleaseSelected()
    {
        // Only objects carrying SnapToWall get it disabled and m_UpdateLocal set; m_SelectedGO is
        // cleared in every case.
        if (m_SelectedGO != null && m_SelectedGO.GetComponent<SnapToWall>() != null)
        {
            m_SelectedGO.GetComponent<SnapToWall>().enabled = false;
            if (m_SelectedGO.GetComponent<MovementBehaviour>() != null)
                m_SelectedGO.GetComponent<MovementBehaviour>().m_UpdateLocal = true;
        }
        m_SelectedGO = null;
    }

    // Electricite : retour au menu d'ajout
    public void OnUnselectObject()
    {
        ReleaseSelected();
        if (IsOpen("electrique"))
        {
            CanvasManager.instance.ToggleGeneralMenuElectric(true, false);
            CanvasManager.instance.ToggleMovingMenuElectric(true, false);
            CanvasManager.instance.m_ElectriqueSupprimerPopup.SetActive(false);
            CanvasManager.instance.ToggleAddElectriquePopup(true);
            ObjectManager.instance.SetHighLightElectricTechnicalObject(true);
        }
    }

    public void OnUnselectObjectPlomberie()
    {
        ReleaseSelected();
        if (IsOpen("plomberie"))
        {
            CanvasManager.instance.ToggleGeneralMenuPlomberie(true, false);
            CanvasManager.instance.ToggleMovingMenuPlomberie(true, false);
            CanvasManager.instance.m_PlomberieSupprimerPopup.SetActive(false);
            CanvasManager.instance.ToggleAddPlomberiePopup(true);
            ObjectManager.instance.SetHighLightOnObject(false, new GameObject[0]);
        }
    }

    public void OnUnselectObjectCouleur()
    {
        ReleaseSelected();
        if (IsOpen("couleur"))
            CanvasManager.instance.m_ModificationChoicePanelPorte.SetActive(false);
    }

    // Seul un objet ajoute se supprime : sa modification d'ajout et celles qui en dependent partent avec lui
    public void DeleteElectricObject()
    {
        FurnitureBehaviour furni = m_SelectedGO != null ? m_SelectedGO.GetComponent<FurnitureBehaviour>() : null;
        MIVATIXElectrique electrique = MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique;
        // Objects without an existing Add modification are left untouched.
        if (furni == null || electrique == null || electrique.GetExistingModificationByType(TypeModification.Add, furni) == null)
            return;
        electrique.DeleteElectricityModification(furni, (int)TypeModification.Add);
        CanvasManager.instance.m_ElectriqueSupprimerPopup.SetActive(false);
        // The modification and the list entry go first. OnUnselectObject then clears m_SelectedGO
        // and restores the add menu. The local reference still lets the object be destroyed, which
        // Unity carries out at the end of the frame.
        ObjectManager.instance.DeleteObjectFromList(furni.gameObject);
        OnUnselectObject();
        Destroy(furni.gameObject);
    }

    public void DeletePlomberieObject()
    {
        FurnitureBehaviour furni = m_SelectedGO != null ? m_SelectedGO.GetComponent<FurnitureBehaviour>() : null;
        MIVATIXPlomberie plomberie = MIVATIXManager.instance.GetMIVATIXParentByTag("plomberie") as MIVATIXPlomberie;
        if (furni == null || plomberie == null || plomberie.GetExistingModificationByType((int)TypeModification.Add, furni) == null)
            return;
        plomberie.DeletePlomberieModification(furni, (int)TypeModification.Add);
        CanvasManager.instance.m_PlomberieSupprimerPopup.SetActive(false);
        ObjectManager.instance.DeleteObjectFromList(furni.gameObject);
        OnUnselectObjectPlomberie();
        Destroy(furni.gameObject);
    }
    #endregion

    #region Camera
    // Vue de dessus de tout l'appartement, puis callback
    public void ChangeCameraForSelection(Action callback)
    {
        Camera.main.GetComponent<OrbitControls>().m_LockedFloor = null;
        if (currentView != InputMode.ORBIT)
            SetView(false);
        // Example: bounds 10 wide, 3 high and 6 deep put the camera 1.5 × max(10, 6) = 15 units
        // above the centre, looking down at it over 0.7 s.
        Bounds bounds = GetBounds(loadingFile.gameObject);
        Vector3 top = bounds.center + Vector3.up * Mathf.Max(bounds.size.x, bounds.size.z) * 1.5f;
        MoveCamera(top, bounds.center, 0.7f, false, callback);
    }

    /// <summary>
    /// Camera a distance du point en duration secondes, a la premiere personne (fps) ou en orbite ;
    /// inFront : devant la face avant du point, sinon du cote ou la camera se trouve.
    /// </summary>
    public void SetCameraOnPoint(Transform point, float distance, float duration, bool fps, bool inFront = false)
    {
        if (point == null)
            return;
        OrbitControls orbit = Camera.main.GetComponent<OrbitControls>();
        SetView(fps);
        // Example: with the camera 3 units along x and 4 above the point, fps and distance 2, side
        // (3, 4, 0) flattens to (3, 0, 0) and the camera goes to point + (2, 0, 0).
        Vector3 side = inFront ? point.forward : orbit.transform.position - point.position;
        if (fps)
            side.y = 0; // regard a l'horizontale
        // A zero direction, such as the camera straight above the point in first person, falls
        // back to Vector3.back, because a zero vector cannot be normalized.
        if (side == Vector3.zero)
            side = Vector3.back;
        MoveCamera(point.position + side.normalized * distance, point.position, duration, fps, () =>
        {
            if (fps)
                orbit.isOrbit = false;
        });
    }

    // Label camera : visite de point de vue en point de vue
    public void CameraOnPoint(Transform point, float distance, float duration, bool fps)
    {
        SetCameraOnPoint(point, distance, duration, fps);
        // Orbit views keep the visit mode SetView stored; first-person views record EXPLORATION
        // instead.
        if (point == null || !fps)
            return;
        m_VisitMode = InputMode.EXPLORATION;
        if (!IsChoosing())
            m_InputMode = InputMode.EXPLORATION;
    }

    // Premiere personne : plafonds visibles et regard libre ; orbite : plafonds transparents au clic, pas de vue par dessous
    void SetView(bool fps)
    {
        currentView = fps ? InputMode.FPS : InputMode.ORBIT;
        m_VisitMode = currentView;
        if (!IsChoosing())
            m_InputMode = currentView;

        OrbitControls orbit = Camera.main.GetComponent<OrbitControls>();
        // First person can look down to -90 degrees; orbit stops at 0, so the camera cannot go
        // below the scene.
        orbit.minPolarAngle = fps ? -90 : 0;
        if (!fps)
            orbit.isOrbit = true;
        if (loadingFile != null)
        {
            for (int i = 0; i < loadingFile.plafonds.Count; i++)
                loadingFile.plafonds[i].SwitchToBase(fps);
        }
        CanvasManager.instance.SwitchCameraIcon(!fps);
    }

    void MoveCamera(Vector3 position, Vector3 center, float duration, bool fps, Action done)
    {
        OrbitControls orbit = Camera.main.GetComponent<OrbitControls>();
        Spherical to = orbit.GetSpherical(center, position);
        // Field of view is 80 in first person and 60 in orbit.
        to.fov = fps ? 80 : 60;
        Animates.OrbitCamera(orbit, to, center, done, duration);
    }
    #endregion

    #region Static
    public static void SetLayerOnAll(GameObject go, int layer)
    {
        // Covers the object itself and all children, inactive ones included.
        foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
            child.gameObject.layer = layer;
    }

    public static Bounds GetBounds(GameObject go)
    {
        // Starting at zero size on the object's position keeps that position inside the result.
        // Example: an object at the origin with one renderer spanning x 4 to 6 gives bounds from x
        // 0 to 6. Inactive renderers are not counted.
        Bounds bounds = new Bounds(go.transform.position, Vector3.zero);
        foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>())
            bounds.Encapsulate(renderer.bounds);
        return bounds;
    }
    #endregion
}
