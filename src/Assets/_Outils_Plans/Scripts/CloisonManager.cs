/*
 * Coordinates the partition walls of a loaded plan and the user actions on the selected wall. A
 * singleton MonoBehaviour's Update waits until every wall in m_CloisonList reports loaded. It then
 * runs one initialization pass, guarded by tokenUse: refresh collisions, draw normals, find
 * floors, redo junctions, find neighbours and paths, and pick a master per floor. The remaining
 * methods are UI callbacks for m_SelectedCloison. They show or hide canvas buttons, place the
 * dimension lines in m_Cotations, drive m_MovementHandlers, and add or remove entries in
 * mivatix_cloison and mivatix_porte, which Update resolves lazily. Clearing tokenUse, through
 * RefreshPathing or m_RelinkCloison, makes Update rerun the initialization pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using elronor;
using DG.Tweening;
using System.Linq;

public class CloisonManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first component to run Awake; later components keep running but never replace it.
    /// </summary>
    public static CloisonManager instance;
    /// <summary>
    /// Main wall list that every loop here walks; IsCloisonnementLoaded returns false while it is
    /// empty.
    /// </summary>
    public List<CloisonParent> m_CloisonList = new List<CloisonParent>();
    /// <summary>
    /// Filled once, on the first initialization, with the walls whose lower-cased name lacks
    /// "_mext"; later passes leave it unchanged because it is no longer empty.
    /// </summary>
    public List<CloisonParent> m_BaseCloisonList = new List<CloisonParent>();
    public List<CloisonParent> m_CloisonMasterList = new List<CloisonParent>();

    /// <summary>
    /// Floors; their order sets heightZFighting in UpdateSols.
    /// </summary>
    public List<MeshUpdater> m_SolList = new List<MeshUpdater>();

    public List<DoorDetection> m_DoorDetectionList = new List<DoorDetection>();

    public Transform m_UVCubeParent;
    public GameObject m_AppartUVCube;
    public GameObject m_CubePrefab;

    /// <summary>
    /// One-shot request: Update clears it and tokenUse, so initialization runs again on the
    /// following frame, once all walls are loaded.
    /// </summary>
    public bool m_RelinkCloison;

    public GameObject m_VertexPrefab;

    public GameObject m_VerrierePrefab;
    public GameObject m_JoueSidePrefab;
    public GameObject m_JoueUpPrefab;

    public bool m_Cloisonnement;
    /// <summary>
    /// One-shot request consumed by Update, which then runs CheckAssociation on every wall.
    /// </summary>
    public bool m_Association;

    public bool m_OnSelection;
    public CloisonParent m_SelectedCloison;

    public CloisonMovementHandlers m_MovementHandlers;

    public CloisonErrorMessage m_CloisonErrorPopup;

    public List<Color> m_CloisonColorState = new List<Color>();

    /// <summary>
    /// The base total is taken at the end of each initialization pass; the current total is
    /// recomputed every frame.
    /// </summary>
    public float m_BaseTotalLength = 0.0f, m_CurrentTotalLength = 0.0f;

    /// <summary>
    /// Entries 0 and 1 are the left and right wall dimensions, and entries 2 and 3 the door
    /// dimensions, so ManagePorteCotation needs at least four entries.
    /// </summary>
    public List<Cotations> m_Cotations = new List<Cotations>();
    [System.Serializable]
    public struct Cotations
    {
        public LineRenderer line;
        public TextMeshPro text3D;
    }

    /// <summary>
    /// Left null in the inspector is fine: Update fetches both from MIVATIXManager each frame until
    /// they are found.
    /// </summary>
    public MIVATIXCloison mivatix_cloison;
    public MIVATIXPorte mivatix_porte;
    public ModificationCloison currentModification;
    public bool currentModificationExistingBefore;
    public Color m_EnabledPMRColor;
    public Color m_DisabledPMRColor;


    public int total_mesh;
    public int collider_mesh;

    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }
    /// <summary>
    /// False means the initialization pass is still due; Update sets it true as soon as the pass
    /// starts.
    /// </summary>
    public bool tokenUse = false;
    /// <summary>
    /// Forces the initialization pass to run again on a later Update, once every wall is loaded.
    /// </summary>
    public void  RefreshPathing()
    {
        tokenUse = false;
    }
    // Update is called once per frame
    void Update()
    {
        if(mivatix_cloison == null)
            mivatix_cloison = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Cloi) as MIVATIXCloison;
        if(mivatix_porte == null)
            mivatix_porte = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Pte) as MIVATIXPorte;
        // If any wall is unloaded again, the pass is re-armed so it runs when loading completes.
        if (!IsCloisonnementLoaded()) tokenUse = false;

        if (Input.GetKeyDown(KeyCode.M))
        {
        }

        if (IsCloisonnementLoaded() && !tokenUse)
        {
            m_Cloisonnement = true;
            tokenUse = true;

            LoadFile.instance.transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);

            if (m_BaseCloisonList.Count == 0)
            {

                for (int i = 0; i < m_CloisonList.Count; i++)
                {
                    if (!m_CloisonList[i].gameObject.name.ToLower().Contains("_mext"))
                        m_BaseCloisonList.Add(m_CloisonList[i]);
                }
            }
            // Every sub-mesh of every wall part is flagged for a collision refresh before the
            // geometry steps below run.
            for (int i = 0; i < m_CloisonList.Count; i++)
            {
                for (int j = 0; j < m_CloisonList[i].m_CloisonPartList.Count; j++)
                {
                    for (int z = 0; z < m_CloisonList[i].m_CloisonPartList[j].m_SubMesh.Count; z++)
                    {
                        m_CloisonList[i].m_CloisonPartList[j].m_SubMesh[z].refreshCollision = true;
                    }
                }
            }
            // Floors are flagged too, and their surrounding-wall lists are emptied so they can be
            // rebuilt from scratch.
            for (int i = 0; i < m_SolList.Count; i++)
            {
                m_SolList[i].refreshCollision = true;
                m_SolList[i].m_SuroundedBy.Clear();
            }
            for (int i = 0; i < m_CloisonList.Count; i++)
            {
                for (int j = 0; j < m_CloisonList[i].m_CloisonPartList.Count; j++)
                {
                    for (int z = 0; z < m_CloisonList[i].m_CloisonPartList[j].m_SubMesh.Count; z++)
                    {
                        m_CloisonList[i].m_CloisonPartList[j].m_SubMesh[z].BeginDrawNormal();
                    }
                }
            }
            // Walls named with "_mext" or "_mcaisson" (case-insensitive) are skipped for the floor
            // lookup.
            for (int i = 0; i < m_CloisonList.Count; i++)
            {
                if (!m_CloisonList[i].gameObject.name.ToLower().Contains("_mext"))
                    if (!m_CloisonList[i].gameObject.name.ToLower().Contains("_mcaisson"))
                        m_CloisonList[i].GetDirectFloor();
            }
            // All junctions are undone before the neighbour search, which then runs only on walls
            // without "_mext" in their name.
            for (int i = 0; i < m_CloisonList.Count; i++)
            {
                m_CloisonList[i].UnDoJunction();
            }
            for (int i = 0; i < m_CloisonList.Count; i++)
            {
                if (!m_CloisonList[i].gameObject.name.ToLower().Contains("_mext")) m_CloisonList[i].FindCloisonAround();
            }
            // All costs are zeroed before each wall's path search, so every search starts clean.
            // For n walls this makes n×n resets.
            for (int i = 0; i < m_CloisonList.Count; i++)
            {
                for (int j = 0; j < m_CloisonList.Count; j++)
                {
                    m_CloisonList[j].cost = 0;
                }
                m_CloisonList[i].FindCloisonPath();
            }
            // Floor masters are chosen only after all paths exist.
            for (int i = 0; i < m_SolList.Count; i++)
            {
                m_SolList[i].FindMostAccurateMaster();
            }
            m_BaseTotalLength = GetTotalCloisonLength();
            UpdateSols();
            LoadFile.instance.transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);

            CanvasManager.instance.m_PMR.SetActive(true);
        }

        if ( !tokenUse) UpdateSols();

        if (m_RelinkCloison)
        {
            m_RelinkCloison = false;
            tokenUse = false;
        }
        if (m_Association)
        {
            m_Association = false;
            CheckAssociation();
        }
        m_CurrentTotalLength = GetTotalCloisonLength();
    }

    /// <summary>
    /// Enables the confirm button for deleting an opening only if CheckDoor passes on every floor.
    /// Each floor is checked even after a failure, and an empty floor list leaves the button
    /// enabled.
    /// </summary>
    public void CheckDeleteDoorValidate()
    {
        bool door = true;
        for (int i = 0; i < m_SolList.Count; i++)
        {
            if (!m_SolList[i].CheckDoor())
                door = false;
        }
        CanvasManager.instance.m_CloisonValiderSupprimerOuverturePopup.interactable = door;
    }

    /// <summary>
    /// Gets the cloison with the specified name (as shown int eh inspector, gameobject naming)
    /// </summary>
    /// <param name="name">a join string</param>
    public CloisonParent GetCloisonByNameWithoutJoin(string name)
    {
        for (int i = 0; i < m_CloisonList.Count; i++)
        {
            if (name == m_CloisonList[i].gameObject.name && !name.Contains("(Clone)"))
            {
                return m_CloisonList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the cloison with the specified name (as shown int eh inspector, gameobject naming)
    /// </summary>
    /// <param name="name">a join string</param>
    public CloisonParent GetCloisonByName(string name)
    {
        for (int i = 0; i < m_CloisonList.Count; i++)
        {
            if (name == m_CloisonList[i].gameObject.name)
            {
                return m_CloisonList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Update the state of all the room in the scene. check each sols to uncover error at compile
    /// </summary>
    public void UpdateSols()
    {
        // Flags every floor for collision and mesh refresh. heightZFighting counts down from the
        // list size, so three floors get 3, 2, 1 and earlier floors get the larger value.
        for (int i = 0; i < m_SolList.Count; i++)
        {
            m_SolList[i].refreshCollision = true;
            m_SolList[i].update = true;
            m_SolList[i].heightZFighting = m_SolList.Count - i;
        }
    }

    /// <summary>
    /// Coroutine, so it must go through StartCoroutine. It waits for the end of the frame, then
    /// flags only the given floors and leaves heightZFighting as it is.
    /// </summary>
    public IEnumerator UpdateSpecificSols(List<MeshUpdater> sols)
    {
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < sols.Count; i++)
        {
            sols[i].refreshCollision = true;
            sols[i].update = true;
        }
    }

    /// <summary>
    /// Calculate the total length of the appartment.
    /// </summary>
    /// <returns></returns>
    public float GetTotalCloisonLength()
    {
        // Sums m_CurrentLength over every wall in the list, including exterior walls and walls of
        // type Delete.
        float value = 0.0f;

        for (int i = 0; i < m_CloisonList.Count; i++)
        {
            value += m_CloisonList[i].m_CurrentLength;
        }

        return value;
    }

    /// <summary>
    /// Runs the association check on every cloison
    /// </summary>
    public void CheckAssociation()
    {
        for (int i = 0; i < m_CloisonList.Count; i++)
        {
            m_CloisonList[i].CheckAssociation();
        }
    }

    /// <summary>
    /// Check if all the cloison are loaded in the scene
    /// </summary>
    /// <returns></returns>
    public bool IsCloisonnementLoaded()
    {
        // An empty list counts as not loaded, which keeps Update from initializing before any wall
        // has registered.
        if (m_CloisonList.Count == 0) return false;
        for (int i = 0; i < m_CloisonList.Count; i++)
        {
            if (!m_CloisonList[i].m_IsLoaded)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Besides recolouring each wall, this re-enables its collider.
    /// </summary>
    public void ChangeAllCloisonState(ColorState state)
    {
        for (int i = 0; i < m_CloisonList.Count; i++)
        {
            m_CloisonList[i].ChangeColorState(state);
            m_CloisonList[i].ToggleCloisonCollider(true);
        }
    }

    public void DeselectCloison()
    {
        if (m_SelectedCloison == null) return;

        m_SelectedCloison.OnUnselect();
        m_SelectedCloison = null;
    }

    /// <summary>
    /// Unlike DeselectCloison, this calls OnUnselect but leaves m_SelectedCloison assigned. It also
    /// resets all colours and hides the handlers.
    /// </summary>
    public void ResetState()
    {
        if (m_SelectedCloison != null)
        {
            m_SelectedCloison.OnUnselect();
        }
        m_OnSelection = false;
        ChangeAllCloisonState(ColorState.None);

        m_MovementHandlers.gameObject.SetActive(false);
    }

    /// <summary>
    /// The handlers are enabled and assigned before the null check, so they activate even with no
    /// selection; only the dimension lines need a selected wall.
    /// </summary>
    public void PrepareCloisonHandlers()
    {
        m_MovementHandlers.gameObject.SetActive(true);

        m_MovementHandlers.AssignCloison(m_SelectedCloison, HandlersMode.CloisonDeplacement);

        if (m_SelectedCloison == null) return;

        ActivateCotation();

        m_SelectedCloison.CotateCloison();
    }

    /// <summary>
    /// Requires m_SelectedCloison to be set, since it is dereferenced before any check. The handler
    /// centre is the door centre at local height 0, converted to world space.
    /// </summary>
    public void PreparePorteHandlers(HandlersMode mode)
    {
        if (m_SelectedCloison.m_DoorPart == null) return;

        m_MovementHandlers.gameObject.SetActive(true);

        m_MovementHandlers.AssignCloison(m_SelectedCloison, mode);

        Vector3 center = m_SelectedCloison.m_DoorPart.m_Center;
        m_MovementHandlers.m_Center.transform.position = m_SelectedCloison.transform.TransformPoint(new Vector3(center.x, 0, center.z));
    }

    public void RemoveHandlers()
    {
        // The mode is cleared before the object is disabled, so the handlers do not keep a stale
        // mode.
        m_MovementHandlers.m_Mode = HandlersMode.None;
        m_MovementHandlers.gameObject.SetActive(false);
    }

    public void ActivateCotation()
    {
        // Only the two wall-dimension entries are enabled here; the door entries 2 and 3 are
        // handled by ManagePorteCotation.
        for (int i = 0; i < 2; i++)
        {
            m_Cotations[i].line.positionCount = 2;
            m_Cotations[i].line.gameObject.SetActive(true);
            m_Cotations[i].text3D.gameObject.SetActive(true);
        }
    }
    public void RemoveCotation()
    {
        // Clears every entry and sets positionCount to 0, so no line is drawn.
        for (int i = 0; i < m_Cotations.Count; i++)
        {
            m_Cotations[i].line.positionCount = 0;
            m_Cotations[i].line.gameObject.SetActive(false);
            m_Cotations[i].text3D.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Both lines start at the wall origin raised by half the height. Each runs along ∓right, from
    /// thickness/1.5 out to the left or right cotation distance. For a thickness of 0.1 a line
    /// starts 0.0667 from the centre; a left cotation of 1.234 is labelled "1.23m".
    /// </summary>
    public void ManageCloisonCotation()
    {
        if (m_SelectedCloison != null)
        {
            List<Vector3> line01 = new List<Vector3>();
            List<Vector3> line02 = new List<Vector3>();
            Vector3 centerPos = m_SelectedCloison.transform.position + new Vector3(0, m_SelectedCloison.m_Height / 2, 0);

            line01.Add(centerPos + -m_SelectedCloison.transform.right * (m_SelectedCloison.m_Thickness / 1.5f));
            line01.Add(centerPos + -m_SelectedCloison.transform.right * m_SelectedCloison.m_LeftCotation);

            line02.Add(centerPos + m_SelectedCloison.transform.right * (m_SelectedCloison.m_Thickness / 1.5f));
            line02.Add(centerPos + m_SelectedCloison.transform.right * m_SelectedCloison.m_RightCotation);

            m_Cotations[0].line.SetPositions(line01.ToArray());
            m_Cotations[1].line.SetPositions(line02.ToArray());

            // Labels sit 0.5 along each side and 0.1 behind along -forward.
            m_Cotations[0].text3D.transform.position = centerPos + -m_SelectedCloison.transform.right * 0.5f + -m_SelectedCloison.transform.forward * 0.1f;
            m_Cotations[1].text3D.transform.position = centerPos + m_SelectedCloison.transform.right * 0.5f + -m_SelectedCloison.transform.forward * 0.1f;

            // The label's x axis is aligned with its line, then tilted 90° about x to lie flat.
            // The right label turns a further 180° about y so both read the same way.
            m_Cotations[0].text3D.transform.right = (line01[1] - line01[0]).normalized;
            m_Cotations[1].text3D.transform.right = (line02[1] - line02[0]).normalized;

            m_Cotations[0].text3D.transform.localEulerAngles = new Vector3(90, m_Cotations[0].text3D.transform.localEulerAngles.y, m_Cotations[0].text3D.transform.localEulerAngles.z);
            m_Cotations[1].text3D.transform.localEulerAngles = new Vector3(90, m_Cotations[1].text3D.transform.localEulerAngles.y + 180, m_Cotations[1].text3D.transform.localEulerAngles.z);

            // Rounds to centimetres through Round(v×100)/100; float.ToString follows the current
            // culture, so the decimal separator can vary.
            m_Cotations[0].text3D.text = (Mathf.Round(m_SelectedCloison.m_LeftCotation * 100.0f) / 100.0f).ToString() + "m";
            m_Cotations[1].text3D.text = (Mathf.Round(m_SelectedCloison.m_RightCotation * 100.0f) / 100.0f).ToString() + "m";
        }
    }

    /// <summary>
    /// Clears every dimension first, then uses only entries 2 and 3. The door argument supplies
    /// just door.top; the wall start and end come from the selected wall.
    /// </summary>
    public void ManagePorteCotation(MIVATIXPorte.DoorSelection door)
    {
        RemoveCotation();
        if (m_SelectedCloison != null)
        {
            for (int i = 2; i < 4; i++)
            {
                m_Cotations[i].line.positionCount = 2;
                m_Cotations[i].line.gameObject.SetActive(true);
                m_Cotations[i].text3D.gameObject.SetActive(true);
            }

            List<Vector3> line01 = new List<Vector3>();
            List<Vector3> line02 = new List<Vector3>();
            // All three anchor points are raised by half the wall height and shifted 0.15 along
            // right, so the lines float beside the wall. The door centre keeps only its local x
            // and z.
            Vector3 centerPos = m_SelectedCloison.transform.TransformPoint(new Vector3(door.top.m_Center.x, 0, door.top.m_Center.z)) + new Vector3(0, m_SelectedCloison.m_Height / 2, 0) + m_SelectedCloison.transform.right * 0.15f;
            Vector3 startPos = m_SelectedCloison.transform.TransformPoint(m_SelectedCloison.m_StartPart.m_Start) + new Vector3(0, m_SelectedCloison.m_Height / 2, 0) + m_SelectedCloison.transform.right * 0.15f;
            Vector3 endPos = m_SelectedCloison.transform.TransformPoint(m_SelectedCloison.m_EndPart.m_End) + new Vector3(0, m_SelectedCloison.m_Height / 2, 0) + m_SelectedCloison.transform.right * 0.15f;

            // Each line runs from one door edge, half of m_DoorSpace from the centre along
            // ∓forward, to the wall's start or end point. With a 0.9 door whose centre is 1.5
            // behind it along forward, the start line measures 1.05.
            line01.Add(centerPos + -m_SelectedCloison.transform.forward * door.top.m_DoorSpace / 2);
            line01.Add(startPos);

            line02.Add(centerPos + m_SelectedCloison.transform.forward * door.top.m_DoorSpace / 2);
            line02.Add(endPos);

            m_Cotations[2].line.SetPositions(line01.ToArray());
            m_Cotations[3].line.SetPositions(line02.ToArray());

            // Labels sit 0.1 along right from the door edge and 0.25 further out along the wall
            // axis.
            m_Cotations[2].text3D.transform.position = line01[0] + m_SelectedCloison.transform.right * 0.1f + -m_SelectedCloison.transform.forward * 0.25f;
            m_Cotations[3].text3D.transform.position = line02[0] + m_SelectedCloison.transform.right * 0.1f + m_SelectedCloison.transform.forward * 0.25f;

            m_Cotations[2].text3D.transform.right = (line01[1] - line01[0]).normalized;
            m_Cotations[3].text3D.transform.right = (line02[1] - line02[0]).normalized;

            m_Cotations[2].text3D.transform.localEulerAngles = new Vector3(90, m_Cotations[2].text3D.transform.localEulerAngles.y, m_Cotations[2].text3D.transform.localEulerAngles.z);
            m_Cotations[3].text3D.transform.localEulerAngles = new Vector3(90, m_Cotations[3].text3D.transform.localEulerAngles.y + 180, m_Cotations[3].text3D.transform.localEulerAngles.z);

            // Unlike the wall dimensions, these labels show the measured 3D length of each line.
            float valueOne = Vector3.Distance(line01[1], line01[0]);
            float valueTwo = Vector3.Distance(line02[1], line02[0]);

            m_Cotations[2].text3D.text = (Mathf.Round(valueOne * 100.0f) / 100.0f).ToString() + "m";
            m_Cotations[3].text3D.text = (Mathf.Round(valueTwo * 100.0f) / 100.0f).ToString() + "m";
        }
    }

    /// <summary>
    /// Defaults to the selected wall. MutualisedMovement gives the set of walls that move together,
    /// and each one is reset.
    /// </summary>
    public void ResetCloisonPosition(CloisonParent cloison = null)
    {
        if (cloison == null) cloison = m_SelectedCloison;
        if (cloison == null) return;
        List<CloisonParent> selected = cloison.MutualisedMovement();
        for (int i = 0; i < selected.Count; i++)
        {
            // MoveObjetWithCloison runs right after the reset coroutine is started, not after it
            // finishes.
            StartCoroutine(selected[i].ResetPosition());
            ObjectManager.instance.MoveObjetWithCloison(selected[i]);
        }
        // The selected wall is re-dimensioned even when a different wall was passed in.
        if (m_SelectedCloison != null) m_SelectedCloison.CotateCloison();
    }

    /// <summary>
    /// Only walls of type Delete have their renderers toggled.
    /// </summary>
    public void ManageDisableCloison(bool needToBeVisible)
    {
        for (int i = 0; i < m_CloisonList.Count; i++)
        {
            if (m_CloisonList[i].m_CloisonType == CloisonType.Delete)
            {
                m_CloisonList[i].ToggleRenderer(needToBeVisible);
            }
        }
    }

    public void DisplayErrorMessage(string error)
    {
        m_CloisonErrorPopup.ActivateErrorMessage(error);
    }

    /// <summary>
    ///Fonction Activer lors de la sélection d'une cloison
    /// Active les boutons d'interactions selon l'état de la cloison 
    /// </summary>
    public void OnSelectCloisonInterface()
    {

        // Calls ForceUpdateCanvases before and after so button layout reflects the new active
        // states in the same frame.
        if(m_SelectedCloison == null) return;
        CanvasManager manager = CanvasManager.instance;
        bool isCloned = m_SelectedCloison.cloned;
        Canvas.ForceUpdateCanvases();
        UserDataBehaviour user = m_SelectedCloison.m_UserData;
        // The move button appears only if either amplitude is nonzero, and it is disabled for
        // cloned walls.
        if(user.left_amplitude == 0 && user.right_amplitude == 0)
        {
            manager.m_DeplacerCloison.SetActive(false);
        }
        else
        {
            manager.m_DeplacerCloison.SetActive(true);
        }
        manager.m_DeplacerCloison.GetComponent<Button>().interactable = isCloned ? false : true;
        manager.m_ModifierCloison.SetActive(true);
        // The modify button is disabled for Delete-typed or cloned walls, and it is hidden when
        // none of the six modif_ flags is set.
        manager.m_ModifierCloison.GetComponent<Button>().interactable = (m_SelectedCloison.m_CloisonType == CloisonType.Delete || isCloned) ? false : true;
        if(!m_SelectedCloison.m_UserData.modif_base && !m_SelectedCloison.m_UserData.modif_demi && !m_SelectedCloison.m_UserData.modif_phonique && 
        !m_SelectedCloison.m_UserData.modif_renforcer && !m_SelectedCloison.m_UserData.modif_verriere_demi && !m_SelectedCloison.m_UserData.modif_verriere_full)
        {
            manager.m_ModifierCloison.SetActive(false);
        }

        // Both opening buttons start hidden. One is shown only for a non-deleted wall that has a
        // door part and door_possible: add if the door is deleted, otherwise delete.
        manager.m_AddOuvertureCloison.SetActive(false);
        manager.m_DeleteOuvertureCloison.SetActive(false);
        if (m_SelectedCloison.m_CloisonType != CloisonType.Delete && m_SelectedCloison.m_DoorPart != null)
        {
            if(user.door_possible)
            {
                if (m_SelectedCloison.m_DoorPart.m_IsDeleted)
                {
                    manager.m_AddOuvertureCloison.SetActive(true);
                    manager.m_DeleteOuvertureCloison.SetActive(false);
                }
                else
                {
                    manager.m_AddOuvertureCloison.SetActive(false);
                    manager.m_DeleteOuvertureCloison.SetActive(true);
                }
            }
        }

        if(m_SelectedCloison != null && m_SelectedCloison.m_DoorPart != null)
        {
            // Interactability is set even on hidden buttons. Adding is blocked when the wall is no
            // longer than the base door space (for example 0.8 against 0.9), for clones, or when
            // the door's porte_candelete is false.
            manager.m_AddOuvertureCloison.GetComponent<Button>().interactable = ((m_SelectedCloison.m_CurrentLength <= m_SelectedCloison.m_DoorPart.m_BaseDoorSpace) || isCloned ||
            !m_SelectedCloison.m_DoorPart.m_SubMesh[0].m_UserData.porte_candelete) ? false : true;
            manager.m_DeleteOuvertureCloison.GetComponent<Button>().interactable = (isCloned || !m_SelectedCloison.m_DoorPart.m_SubMesh[0].m_UserData.porte_candelete) ? false : true;
        }

        // The add and delete wall buttons appear only for deletable walls, and the current type
        // picks which one.
        manager.m_AddCloison.SetActive(false);
        manager.m_DeleteCloison.SetActive(false);
        if (user.deletable)
        {
            if (m_SelectedCloison.m_CloisonType == CloisonType.Delete)
            {
                manager.m_AddCloison.SetActive(true);
                manager.m_DeleteCloison.SetActive(false);
            }
            else
            {
                manager.m_AddCloison.SetActive(false);
                manager.m_DeleteCloison.SetActive(true);
            }
        }

        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Fonction Au clique du bouton déplacé de l'interface de compilation
    /// </summary>
    public void OnSelectDeplacer()
    {
        if (m_SelectedCloison == null) return;

        // Refreshes the move price, dimensions the wall, then shows the movement handlers.
        CanvasManager.instance.UpdateDeplacementCloisonPrix(true);

        m_SelectedCloison.CotateCloison();

        PrepareCloisonHandlers();
    }

    /// <summary>
    /// Removes only the recorded Move modification and refreshes the price; the wall's position is
    /// not changed here.
    /// </summary>
    public void OnResetDeplacer()
    {
        if (m_SelectedCloison == null) return;
        mivatix_cloison.DeleteModification(m_SelectedCloison, TypeModification.Move);
        CanvasManager.instance.UpdateDeplacementCloisonPrix(true);
        ObjectManager.instance.CheckMoveListeners(false);
    }

    /// <summary>
    /// Fonction Au clique du bouton "valider déplacé de l'interface de compilation
    /// </summary>
    public void OnValidateDeplacer()
    {
        if (m_SelectedCloison == null) return;

        // Handlers and dimensions are removed and the buttons refreshed before anything is
        // recorded.
        RemoveCotation();
        RemoveHandlers();
        OnSelectCloisonInterface();
        // Each attached extension that has a mesh is recorded as an Add and labelled with its
        // junction.
        for (int i = 0; i < m_SelectedCloison.m_AttachedExtention.Count; i++)
        {
            if(m_SelectedCloison.m_AttachedExtention[i]._Mesh != null)
            {
                mivatix_cloison.AddModification(m_SelectedCloison.m_AttachedExtention[i]._Mesh, TypeModification.Add);
                m_SelectedCloison.m_AttachedExtention[i]._Mesh.AddJonctionTolabel();
            }
        }
        // A wall back at its base position drops its Move record; any other position adds one.
        // Unity's Vector3 equality treats nearly equal positions as equal.
        if(m_SelectedCloison.transform.position == m_SelectedCloison.m_BasePosition)
        {
            mivatix_cloison.DeleteModification(m_SelectedCloison, TypeModification.Move);
        }
        else
        {
            mivatix_cloison.AddModification(m_SelectedCloison, TypeModification.Move);
        }
        ObjectManager.instance.CheckMoveListeners(false);
    }

    /// <summary>
    /// Fonction Au clique du bouton modifié de l'interface de compilation 
    /// </summary>
    public void OnSelectModifierCloison()
    {
        if (m_SelectedCloison == null) return;

        // For each panel i, the title and contents are hidden first. Button j is then shown only
        // if m_TypeAssociation[i].m_Associated[j] is true, so both structures must have matching
        // shapes.
        for (int i = 0; i < CanvasManager.instance.m_OpenModifierPanelCloison.Count; i++)
        {
            OpenPanelCloison panelOpener = CanvasManager.instance.m_OpenModifierPanelCloison[i].m_OpenModifierTitle;

            panelOpener.ResetArrow();

            panelOpener.gameObject.SetActive(false);

            panelOpener.m_ToToggle.SetActive(false);

            for (int j = 0; j < CanvasManager.instance.m_OpenModifierPanelCloison[i].m_AssociatedButton.Count; j++)
            {
                CloisonOptionButton actualButton = CanvasManager.instance.m_OpenModifierPanelCloison[i].m_AssociatedButton[j];

                bool active = m_SelectedCloison.m_TypeAssociation[i].m_Associated[j];

                actualButton.gameObject.SetActive(active);

                actualButton.UpdatePrice();

                // The button matching the wall's current type is checked and all others unchecked.
                if (m_SelectedCloison.m_CloisonType == actualButton.m_ButtonLinkedType)
                {
                    actualButton.Check();
                }
                else
                {
                    actualButton.UnCheck();
                }

                // A panel title reappears as soon as one of its buttons is active.
                if (active)
                {
                    panelOpener.gameObject.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// Fonction Au clique du type de cloison de l'interface de compilation 
    /// </summary>
    public void ChangeTypeOfSelectedCloison(int type)
    {
        if (m_SelectedCloison == null) return;

        // The int is cast straight to the enum and also used as an index into
        // m_PossibleChangeCheckCloison, so that list's order must follow the enum values.
        CloisonType cloisType = (CloisonType)type;

        // Types below Delete, other than Standard, Phonique and Renforcer, are refused when the
        // wall carries technical objects; a popup is shown and the type is left unchanged.
        if (cloisType != CloisonType.Standard &&
            cloisType != CloisonType.Phonique &&
            cloisType != CloisonType.Renforcer &&
            cloisType < CloisonType.Delete &&
            ObjectManager.instance.CheckIfCloisonHaveTechnicalObjects(m_SelectedCloison))
        {
            CanvasManager.instance.m_CloisonBlockChangePopup.SetActive(true);
            return;
        }
        CanvasManager.instance.m_PossibleChangeCheckCloison[type].Check();
        m_SelectedCloison.ChangeCloisonType((CloisonType)type);
    }

    /// <summary>
    /// Fonction Au clique du bouton "valider modifié" ou "supprimer modifié"
    /// </summary>
    public void OnValidateModifierCloison()
    {

        // Needs a selection, since there is no null check. Standard drops the type-switch record,
        // other types below Delete add one, and Delete or higher records nothing.
        if (m_SelectedCloison.m_CloisonType == CloisonType.Standard)
        {
            mivatix_cloison.DeleteModification(m_SelectedCloison, TypeModification.Switch_mivatix);
            return;
        }
        if (m_SelectedCloison.m_CloisonType < CloisonType.Delete)
        {
            mivatix_cloison.AddModification(m_SelectedCloison, TypeModification.Switch_mivatix);
        }
    }

    /// <summary>
    ///Fonction de désactivation de du bouton modifié de la cloison
    /// </summary>
    public void OnDeleteModifierCloison()
    {
        // Value 0 goes through the same checks as a user choice; the switch record is then removed
        // whether or not the change was allowed.
        ChangeTypeOfSelectedCloison(0);
        mivatix_cloison.DeleteModification(m_SelectedCloison, TypeModification.Switch_mivatix);
    }

    /// <summary>
    /// Fonction Au clique du bouton "ajouter cloison" de l'interface de compilation 
    /// </summary>
    public void OnSelectAjouterCloison()
    {
        if (m_SelectedCloison == null) return;

        // Restores the wall. A wall flagged base_delete gets an Add record; otherwise its earlier
        // Delete record is removed.
        m_SelectedCloison.DeleteWall(false, false);
        m_SelectedCloison.m_ForceUpdate = true;

        if (m_SelectedCloison.m_UserData.base_delete)
            mivatix_cloison.AddModification(m_SelectedCloison, TypeModification.Add);
        else
            mivatix_cloison.DeleteModification(m_SelectedCloison, TypeModification.Delete);
        // Every extension mesh is recorded as an Add, and the displayed price is the Add price of
        // the wall.
        for (int i = 0; i < m_SelectedCloison.m_Extention.Count; i++)
        {
            mivatix_cloison.AddModification(m_SelectedCloison.m_Extention[i]._Mesh, TypeModification.Add);
        }
        CanvasManager.instance.m_AddCloisonPrice.text = Tools.RoundCM(mivatix_cloison.GetPrice(m_SelectedCloison, TypeModification.Add)).ToString() + " €";
        OnSelectCloisonInterface();
    }

    /// <summary>
    /// Fonction Au clique du bouton "supprimer cloison" de l'interface de compilation 
    /// </summary>
    public void OnSelectSupprimerCloison()
    {
        if (m_SelectedCloison == null) return;

        // A wall carrying technical objects cannot be deleted: the block popup replaces the
        // confirm popup and the buttons are refreshed.
        if (ObjectManager.instance.CheckIfCloisonHaveTechnicalObjects(m_SelectedCloison))
        {
            CanvasManager.instance.m_CloisonBlockDeletePopup.SetActive(true);
            CanvasManager.instance.m_CloisonSupprimerCloisonPopup.SetActive(false);
            CanvasManager.instance.m_CloisonGeneralPopup.SetActive(true);
            OnSelectCloisonInterface();
            return;
        }
        m_SelectedCloison.DeleteWall(true, true);
        m_SelectedCloison.m_ForceUpdate = true;

        // Mirror of OnSelectAjouterCloison: a base_delete wall loses its Add record, and any other
        // wall gains a Delete record.
        if (m_SelectedCloison.m_UserData.base_delete)
            mivatix_cloison.DeleteModification(m_SelectedCloison, TypeModification.Add);
        else
            mivatix_cloison.AddModification(m_SelectedCloison, TypeModification.Delete);
        for (int i = 0; i < m_SelectedCloison.m_Extention.Count; i++)
        {
            mivatix_cloison.AddModification(m_SelectedCloison.m_Extention[i]._Mesh, TypeModification.Add);
        }
        // Floors are merged after deletion, before the Delete price is shown.
        m_SelectedCloison.FusionFloor();
        CanvasManager.instance.m_DeleteCloisonPrice.text = Tools.RoundCM(mivatix_cloison.GetPrice(m_SelectedCloison, TypeModification.Delete)).ToString() + " €";
        OnSelectCloisonInterface();
    }

    /// <summary>
    /// Fonction Au clique du bouton "ajouter ouverture" de l'interface de compilation 
    /// </summary>
    public void OnSelectAjouterOuverture()
    {
        if (m_SelectedCloison == null) return;
        if (m_SelectedCloison.m_DoorPart == null) return;

        CloisonPart door = m_SelectedCloison.m_DoorPart;

        // The price is asked for with a null object, so it does not depend on the specific door.
        CanvasManager.instance.m_AddOuvertureCloisonPrice.text = mivatix_porte.GetModifPrice(null, TypeModification.Add).ToString() + " €";

        SelectAjouterOuverture(door);
    }

    public void SelectAjouterOuverture(CloisonPart door)
    {
        // Reopens the door at its start from before the change and forces its wall to rebuild
        // immediately with CustomUpdate.
        door.m_IsDeleted = false;
        door.SetPartStartPosition(door.m_BeforeModifStart);
        door.m_CloisonParent.m_ForceUpdate = true;
        door.m_CloisonParent.CustomUpdate();
        OnSelectCloisonInterface();
    }

    /// <summary>
    /// Fonction Au clique du bouton "valider ajouter" de l'interface de compilation 
    /// </summary>
    public void OnValiderAjouterOuverture()
    {
        if (m_SelectedCloison == null) return;
        if (m_SelectedCloison.m_DoorPart == null) return;

        CloisonPart door = m_SelectedCloison.m_DoorPart;

        ValidateAjouterOuverture(door);
    }
    public void ValidateAjouterOuverture(CloisonPart door)
    {
        // A door part without a door object records nothing. The MIVATIXPorte is fetched again
        // locally instead of using the field.
        if(door.m_DoorObject == null) return;
        MIVATIXPorte mivatix_porte = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Pte) as MIVATIXPorte;
        // A door flagged porte_base_delete gets an Add record; otherwise its earlier Delete record
        // is removed.
        if(door.m_SubMesh[0].m_UserData.porte_base_delete)
        {
            mivatix_porte.AddModification(door.m_DoorObject, TypeModification.Add);
        }
        else
        {
            mivatix_porte.DeleteModification(door.m_DoorObject, TypeModification.Delete);
        }
    }

    /// <summary>
    /// Fonction Au clique du bouton "supprimer ouverture" de l'interface de compilation 
    /// </summary>
    public void OnSelectSupprimerOuverture()
    {
        if (m_SelectedCloison == null) return;
        if (m_SelectedCloison.m_DoorPart == null) return;

        CloisonPart door = m_SelectedCloison.m_DoorPart;

        CanvasManager.instance.m_DeleteOuvertureCloisonPrice.text = mivatix_porte.GetModifPrice(null, TypeModification.Delete).ToString() + " €";

        SelectSupprimerOuverture(door);
    }

    public void SelectSupprimerOuverture(CloisonPart door)
    {
        // The door is marked deleted and its wall rebuilt before CheckDeleteDoorValidate updates
        // the confirm button.
        door.m_IsDeleted = true;
        door.m_CloisonParent.m_ForceUpdate = true;
        door.m_CloisonParent.CustomUpdate();
        CheckDeleteDoorValidate();

        OnSelectCloisonInterface();
    }

    /// <summary>
    /// Fonction Au clique du bouton "valider supprimer" de l'interface de compilation 
    /// </summary>
    public void OnValiderSupprimerOuverture()
    {
        if (m_SelectedCloison == null) return;
        if (m_SelectedCloison.m_DoorPart == null) return;


        CloisonPart door = m_SelectedCloison.m_DoorPart;

        ValidateSupprimerOuverture(door);
    }
    public void ValidateSupprimerOuverture(CloisonPart door)
    {
        if(door.m_DoorObject == null) return;
        MIVATIXPorte mivatix_porte = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Pte) as MIVATIXPorte;
        // The flag is read first, then all records for the door are cleared so only one remains: a
        // removed Add for porte_base_delete doors, or a new Delete for the others.
        bool haveToBeDelete = door.m_SubMesh[0].m_UserData.porte_base_delete;
        mivatix_porte.DeleteAllModification(door.m_DoorObject);
        if(haveToBeDelete)
        {
            mivatix_porte.DeleteModification(door.m_DoorObject, TypeModification.Add);
        }
        else
        {
            mivatix_porte.AddModification(door.m_DoorObject, TypeModification.Delete);
        }
    }
}
