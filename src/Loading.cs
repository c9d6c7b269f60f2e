/*
 * Loads one apartment into the scene: it picks an entry from the client's overview list, caches
 * the model and images under Application.persistentDataPath, imports them with UnityGLTF and
 * restyles their materials. It then fetches configurations, groups, labels and furniture from
 * server endpoints and instantiates them. Each frame, Update compares m_CountLoaded and
 * labelLoaded with the fetched arrays and unlocks the UI once both match. Control runs
 * SetCurrentAppartement, StartDLAppart, DownloadAppartement, StartAppartLoading, LoadAppartement
 * and LoadConfiguration, then LoadGroups with LoadFurniture and GetObjectID, alongside LoadLabel.
 * The class also exports the edited scene as GLB, uploads it and queues one render request per 360
 * viewpoint.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityGLTF;
using elronor;
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine.Audio;

/// <summary>
/// The imported apartment model becomes children of this GameObject, which the
/// GetComponentsInChildren calls in the material and export code rely on. Groups and furniture are
/// placed under m_ObjNull instead.
/// </summary>
[System.Serializable]
public class LoadFile : MonoBehaviour
{
    /// <summary>
    /// Only the first instance to run Awake is stored here. A later instance keeps running but does
    /// not replace it.
    /// </summary>
    public static LoadFile instance = null;
    public List<BaseMaterial> plafonds = new List<BaseMaterial>();
    /// <summary>
    /// Set by LoadLogo after the promoter logo is decoded. It is static, so it can be read without
    /// a reference to this component.
    /// </summary>
    public static Texture2D logoPromoteur;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Pairs a transform with the parent it had when LaunchRender moved it away for export, so that
    /// parent can be reassigned afterwards.
    /// </summary>
    public struct HiddenTransform
    {
        public Transform _me;
        public Transform _Parent;

        public HiddenTransform(Transform me, Transform parent)
        {
            _me = me; _Parent = parent;
        }
    }

    /// <summary>
    /// Same pair as HiddenTransform, kept in its own list for transforms whose MeshRenderer is
    /// disabled rather than whose GameObject is inactive.
    /// </summary>
    public struct HiddenRenderer
    {
        public Transform _me;
        public Transform _Parent;
        public HiddenRenderer(Transform me, Transform parent)
        {
            _me = me; _Parent = parent;
        }
    }

    public float CurrentUpdateProgress { get; private set; }

    public static readonly string root = "https://www.apartment-viewer.example/library/";
    /// <summary>
    /// These paths are relative. The requests in this class prefix them with LoadingManager.root.
    /// </summary>
    private readonly string m_ReadAppartPhp = "library/phps/unity/appartement/BMReadAppartementidDB.php";
    private readonly string m_ReadConfigPhp = "library/phps/unity/appartement/BMReadConfigidDB.php";
    private readonly string m_ReadPointPhp = "library/phps/unity/appartement/ReadPoint.php";
    private readonly string m_ReadCloisonPhp = "library/phps/unity/appartement/ReadCloison.php";
    private readonly string m_ReadZonePhp = "library/phps/unity/appartement/ReadZone.php";
    private readonly string m_ReadGroupsPhp = "library/phps/unity/appartement/BMReadGroupidDB.php";
    private readonly string m_ReadFurniturePhp = "library/phps/unity/appartement/BMReadFurnitureidDB.php";
    private readonly string m_ReadLabelPhp = "library/phps/unity/appartement/ReadLabel.php";
    private readonly string m_CreateFolderPhp = "library/phps/unity/client/CreateFolder.php";
    private readonly string m_UploadFilePhp = "library/phps/unity/client/UploadFile.php";
    private readonly string m_SendRenderRequestPhp = "library/phps/unity/client/SendRenderRequest.php";
    private readonly string m_GetRenderPhp = "library/phps/unity/client/GetRender360.php";
    private readonly string m_GetOngoingRenderPhp = "library/phps/unity/client/GetOngoingRender.php";

    /*
        Api calls for statistics
    */
    private readonly string m_ClientActivity = "library/phps/unity/client/ClientActivity.php";
    private readonly string m_SendActivity = "library/phps/unity/client/SendAction.php";
    private readonly string m_ReadObjectPhp = "library/phps/unity/appartement/GetObjectID.php";
    private readonly string m_ReadProgramPhp = "library/phps/unity/appartement/ReadProgam.php";
    private readonly string m_ReadBuildingPhp = "library/phps/unity/appartement/ReadBuilding.php";

    /*
        Appartement Ids
    */
    // Connexion ID
    public static int idPromoteur = 0;
    /// <summary>
    /// The current ids, copied from the selected overview entry by SetCurrentAppartement. They are
    /// static and feed the server paths, cache folders and form fields of every loader below.
    /// StartDLAppart can later override idAppartement from the input field.
    /// </summary>
    public static int idProgram = 0;
    public static int idIlot = 0;
    public static int idBuilding = 0;
    public static int idAppartement = 0;

    //program/ilot/building/id
    public bool isLocal = false;
    /// <summary>
    /// Server folder of the current apartment, always ending with '/'. The trailing slash matters:
    /// splitting on '/' leaves an empty last element, so element Length-2 is the apartment segment.
    /// For example, '.../p3/i1/b2/a42/' gives 'a42', which also prefixes the cached model file
    /// name.
    /// </summary>
    public string m_AppartPath;
    /// <summary>
    /// When this field shows text, StartDLAppart replaces the apartment segment of m_AppartPath and
    /// idAppartement with it.
    /// </summary>
    public InputField m_IdAppartField;
    /// <summary>
    /// Server name of the apartment model file. The local copy is stored as the apartment segment
    /// followed by this name, e.g. 'a42' + m_FileName.
    /// </summary>
    public string m_FileName;
    public Material m_BasicMaterial;
    public TextMeshProUGUI debug;
    public TextMeshProUGUI debugError;
    public TextMeshProUGUI debugCount;
    public OrbitControls m_MainCam;
    public bool m_IsOrbital = false;
    /// <summary>
    /// Static copy set by GetProgramInfo. The instance field program is assigned the same object.
    /// </summary>
    public static ProgramInfo m_ProgramInfo;
    public ProgramInfo program;
    /// <summary>
    /// Set by GetBuildingInfo from the building endpoint's JSON object.
    /// </summary>
    public static BuildingInfo m_BuildingInfo;


    /// <summary>
    /// Overview record of the loaded apartment. Its devise, filePath, view targets and orientations
    /// feed the price texts, server paths, environment rotation and export offset.
    /// </summary>
    public Appartement m_CurrentAppart;
    public GameObject m_GlobalUVCube;

    /* Configuration */
    private Configuration[] m_AllConfig;
    public Configuration m_CurrentConfig;
    public GameObject m_ObjNull;
    /// <summary>
    /// Starts with one slot rather than zero so that DoOnFullLoading, which compares m_CountLoaded
    /// (0 after a reset) with this length, cannot report completion before LoadFurniture replaces
    /// the array with the real list.
    /// </summary>
    private Furniture[] m_AllFurniture = new Furniture[1];
    /// <summary>
    /// Every furniture GameObject created by GetObjectID. ChangePorteCollider scans this list.
    /// </summary>
    public List<GameObject> m_AllFurniGO = new List<GameObject>();
    /// <summary>
    /// Filled by GetObjectID with the furniture that has one specific name, and emptied by
    /// ClearAll.
    /// </summary>
    public List<GameObject> m_FurnitureToHide = new List<GameObject>();
    private Group[] m_AllGroup;
    public GameObject m_GroupPrefab;
    public GameObject m_FurniturePrefab;
    public GameObject m_LabelNull;
    /// <summary>
    /// Stays null until LoadLabel first succeeds. LoadingBarRefresh and DoOnFullLoading do nothing
    /// while it is null.
    /// </summary>
    private Label[] m_AllLabel;
    public GameObject m_LabelPrefab;
    /// <summary>
    /// Number of furniture entries handled by GetObjectID, including entries that were skipped. It
    /// is compared against m_AllFurniture.Length.
    /// </summary>
    private int m_CountLoaded = 0;
    /// <summary>
    /// Number of label init coroutines started by LoadLabel. For most labels the count rises when
    /// the init starts, not when it ends.
    /// </summary>
    private int labelLoaded = 0;
    private bool m_ForceImport = false;
    /// <summary>
    /// Stays true while an apartment is loading. DoOnFullLoading sets it to false, so the
    /// completion work runs once per apartment. Set360ButtonInteractivity keeps the render button
    /// disabled while it is true.
    /// </summary>
    private bool OnceUpdate = true;
    /// <summary>
    /// Starts at -1 so the first SetCurrentAppartement(0) call is not rejected as a reselection of
    /// the current index.
    /// </summary>
    public int m_CurrentAppartIndex = -1;
    /// <summary>
    /// False while StartAppartLoading awaits the GLTF import. During that window
    /// SetCurrentAppartement returns without doing anything.
    /// </summary>
    private bool canLoadOtherAppart = true;
    public GameObject m_InstanciateProbe;
    public GameObject m_ProbeParent;
    public GameObject m_HeadLight;
    /// <summary>
    /// Update counts waitTime (one second) down and then calls StartDLAppart once. Start selects
    /// the first apartment with loadAppart false, so this delayed call is what starts its download.
    /// </summary>
    private bool firstFrame = true;
    private float waitTime = 1f;
    public float pastRange = 0;
    public int wantedAppartIndex = 0;
    public GameObject prefabMirror = null;
    private bool isCloisonnement = false;
    /// <summary>
    /// Temporary parent for inactive transforms and disabled renderers while LaunchRender exports
    /// the scene.
    /// </summary>
    public Transform m_RenderOutMesh;
    private float waitDoorColl;
    /// <summary>
    /// True while a 360 render is shown. The render buttons built in GetRender set it, and
    /// ReturnFrom360 clears it.
    /// </summary>
    public bool on360;
    public bool updateDoorColl = true;

    /// <summary>
    /// Clears the previous apartment's manager lists, labels, scene children and price texts, then
    /// stops every coroutine started on this component. It reads m_CurrentAppart.devise, so
    /// m_CurrentAppart must already be assigned. SetCurrentAppartement assigns it first and starts
    /// its new coroutines only after this call; otherwise StopAllCoroutines would cancel them.
    /// </summary>
    private void ResetAppartMIVATIXValues()
    {
        ObjectManager.instance.m_ObjectsInfo.Clear();
        ObjectManager.instance.m_GroupInfo.Clear();
        ObjectManager.instance.m_ElectriqueLabel.Clear();
        ObjectManager.instance.m_SDBSelectLabel.Clear();
        ObjectManager.instance.m_Labels.Clear();
        ObjectManager.instance.m_MovementBehaviours.Clear();
        CanvasManager.instance.m_CarouselAppartement.ClearCarousel();
        CanvasManager.instance.m_CarouselProgram.ClearCarousel();
        Tools.DeleteChildren(CanvasManager.instance.m_LabelInfo);
        ClearAll();
        // This stops only coroutines started through this MonoBehaviour. Coroutines started on
        // other managers keep running.
        StopAllCoroutines();
        CanvasManager.instance.m_DisplayAppartPiece.text = "0 pieces";
        CanvasManager.instance.m_DisplayAppartSurface.text = "0 m²";
        CanvasManager.instance.m_DisplayAppartFloor.text = "etage 0";
        CanvasManager.instance.m_DisplayAppartPrice.text = "+0 " + m_CurrentAppart.devise;
        CanvasManager.instance.m_DisplayAppartMIVATIXPrice.text = "+0 " + m_CurrentAppart.devise;
        CanvasManager.instance.m_MIVATIXHeaderPrice.text = "+0 " + m_CurrentAppart.devise;
        CanvasManager.instance.m_Render.GetComponent<Button>().interactable = false;
        CanvasManager.instance.m_ElectriciteButton.GetComponent<Button>().interactable = false;
        CanvasManager.instance.m_SolButton.SetActive(true);
        CanvasManager.instance.m_PlintheButton.SetActive(true);
        CanvasManager.instance.m_PeintureButton.SetActive(true);
        CanvasManager.instance.m_ElectriciteButton.SetActive(true);
        CanvasManager.instance.m_CuisineButton.SetActive(true);
        CanvasManager.instance.m_MenuiserieButton.SetActive(true);
        CanvasManager.instance.m_PlomberieButton.SetActive(true);
        CanvasManager.instance.m_PorteButton.SetActive(true);
        CanvasManager.instance.m_CouleurButton.SetActive(true);
        CanvasManager.instance.m_CloisonButton.SetActive(true);
        CanvasManager.instance.m_SalleDeauButton.SetActive(true);
        CanvasManager.instance.m_ElectriciteButton.GetComponent<ButtonInteractive>().ActivateButton(false);
        CanvasManager.instance.m_PlomberieButton.GetComponent<ButtonInteractive>().ActivateButton(false);
        CanvasManager.instance.m_SalleDeauButton.GetComponent<ButtonInteractive>().ActivateButton(false);
        CanvasManager.instance.m_MenuiserieButton.GetComponent<ButtonInteractive>().ActivateButton(false);
        CanvasManager.instance.m_SendRequest.onClick.RemoveAllListeners();
        CanvasManager.instance.m_SendRequest.interactable = false;
        Tools.DeleteChildren(CanvasManager.instance.m_ModificationScroll.m_Content, 3);
        CanvasManager.instance.m_MIVATIXHeaderPrice.text = "+0 " + m_CurrentAppart.devise;
        MIVATIXManager.instance.ResetMIVATIXPrices();
        // CloisonManager may be absent from the scene, so its lists are cleared only when an
        // instance exists.
        if (CloisonManager.instance != null)
        {
            CloisonManager.instance.m_Cloisonnement = false;
            CloisonManager.instance.m_CloisonList.Clear();
            CloisonManager.instance.m_BaseCloisonList.Clear();
            CloisonManager.instance.m_CloisonMasterList.Clear();
            CloisonManager.instance.m_SolList.Clear();
        }
    }

    /// <summary>
    /// Switches to overview entry index. It copies the entry's ids into the static fields, rebuilds
    /// m_AppartPath, resets state, fires the info, pricing, render and activity requests, shows the
    /// loading popup and, when loadAppart is true, starts the download. Reselecting the current
    /// index is ignored unless force is true, and every call is ignored while canLoadOtherAppart is
    /// false. index must be valid for m_MIVATIXOverviewList.
    /// </summary>
    private void SetCurrentAppartement(int index, bool loadAppart = true, bool force = false)
    {
        if ((m_CurrentAppartIndex == index && !force) || !canLoadOtherAppart)
            return;
        DeleteFile("gestion/appartement");
        if (CanvasManager.instance.m_PMR != null) {
            CanvasManager.instance.m_PMR.SetActive(false);
        }
        CanvasManager.instance.m_FileLoader = this;
        CanvasManager.instance.OpenListAppart(true);
        idPromoteur = ClientManager.instance.m_Client.m_MIVATIXOverviewList[index].m_AppartementInfo.idPromoteur;
        idProgram = ClientManager.instance.m_Client.m_MIVATIXOverviewList[index].m_AppartementInfo.idProgram;
        idIlot = ClientManager.instance.m_Client.m_MIVATIXOverviewList[index].m_AppartementInfo.idIlot;
        idBuilding = ClientManager.instance.m_Client.m_MIVATIXOverviewList[index].m_AppartementInfo.idBuilding;
        idAppartement = ClientManager.instance.m_Client.m_MIVATIXOverviewList[index].m_AppartementInfo.id;
        // Example: program 3, ilot 1, building 2 and apartment 42 give root +
        // 'library/architecture/p3/i1/b2/a42/'. The trailing slash is required by StartDLAppart
        // and DownloadAppartement.
        m_AppartPath = LoadingManager.root + "library/architecture/p" + idProgram.ToString() + "/i" +
                       idIlot.ToString() + "/b" +
                       idBuilding.ToString() + "/a" +
                       idAppartement + "/";
        m_CurrentAppartIndex = index;
        ClientManager.instance.m_DisplayedAppartement = index;

        m_CurrentAppart = ClientManager.instance.m_Client.m_MIVATIXOverviewList[m_CurrentAppartIndex].m_AppartementInfo;
        m_CurrentAppart.ParseUv();

        // Runs after m_CurrentAppart is set, because the reset writes price texts with its devise.
        ResetAppartMIVATIXValues();
        WWWForm activityForm = new WWWForm();
        activityForm.AddField("type", LoadingManager.instance.osType);
        activityForm.AddField("promoteur_id", idPromoteur);
        activityForm.AddField("program_id", idProgram);
        activityForm.AddField("appart_id", idAppartement);
        // Client activity is reported only when the overview entry's id differs from -1.
        if (ClientManager.instance.m_Client.m_MIVATIXOverviewList[m_CurrentAppartIndex].id != -1)
            StartCoroutine(Tools.SendRequest(LoadingManager.root + m_ClientActivity, activityForm, (string result) => { }));
        // These requests run in parallel and can finish in any order. None of them gates the
        // apartment download.
        StartCoroutine(GetProgramInfo());
        StartCoroutine(GetBuildingInfo());
        StartCoroutine(MIVATIXManager.instance.GetLimitationsAndPrices(idProgram));
        StartCoroutine(CanvasManager.instance.GetAuthorisationInterface());
        StartCoroutine(GetRender());
        StartCoroutine(Set360ButtonInteractivity());
        CanvasManager.instance.CarouselCouroutine("../../../../library/architecture/p" + idProgram + "/programCarousel/", CanvasManager.instance.m_CarouselProgram, "programCarousel");
        CanvasManager.instance.SetClientInfo(ClientManager.instance.m_Client);
        CanvasManager.instance.SetInfoOnSelectAppart(m_CurrentAppart);
        MIVATIXManager.instance.ClearMIVATIX();
        CanvasManager.instance.CreateFloorButton();
        StartCoroutine(MIVATIXManager.instance.GetMIVATIXByAppartement(idAppartement, (MIVATIXList tmas) =>
        {

        }));
        CanvasManager.instance.m_IsPlanLoaded = false;
        // Both counters and OnceUpdate are reset here so that DoOnFullLoading can fire again for
        // the new apartment.
        m_CountLoaded = 0;
        labelLoaded = 0;
        if (CanvasManager.instance.m_LoadingPopupScript != null)
        {
            CanvasManager.instance.m_LoadingPopupScript.Reset();
            CanvasManager.instance.m_LoadingPopupScript.gameObject.SetActive(true);
            if (CanvasManager.instance.m_LoadingBarScript != null)
            {
                CanvasManager.instance.m_LoadingBarScript.Reset();
                CanvasManager.instance.m_LoadingBarScript.gameObject.SetActive(true);
            }
        }
        OnceUpdate = true;
        CanvasManager.instance.m_Render.GetComponent<Button>().interactable = false;
        CanvasManager.instance.SetMIVATIXButtonInteractivity(false);

        MIVATIXSalleDeBain sdbMivatixParent = MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain") as MIVATIXSalleDeBain;
        if (sdbMivatixParent != null) sdbMivatixParent.ResetListingSDB();
        // Start passes false here because Update starts the first download after its one-second
        // delay.
        if (loadAppart)
            StartDLAppart();
        // When osType is 'android', the occlusion effect on the main camera is turned off each
        // time an apartment is selected.
        if (LoadingManager.instance.osType == "android")
        {
            Camera.main.GetComponent<AmplifyOcclusionEffect>().enabled = false;
        }

    }

    /// <summary>
    /// Runs only when a ClientManager exists. It builds the apartment menu: one button per overview
    /// entry, then Rafraichir (remote mode only), Deconnexion and Quitter. It then registers this
    /// loader with InputController and ObjectManager and selects entry 0 without downloading it.
    /// </summary>
    void Start()
    {
        if (ClientManager.instance != null)
        {
            Camera.main.GetComponent<AmplifyOcclusionEffect>().enabled = LoadingManager.instance.m_ActivateAO;
            for (int i = 0; i < ClientManager.instance.m_Client.m_MIVATIXOverviewList.Count; i++)
            {
                GameObject tmp = Instantiate(CanvasManager.instance.m_AppartButtonPrefab, CanvasManager.instance.m_ListAppart.transform);
                tmp.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text =
                    ClientManager.instance.m_Client.m_MIVATIXOverviewList[i].m_AppartementInfo.name;
                if (i == 0)
                    tmp.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = CanvasManager.instance.m_AppartActivateColor;
                // The click handler walks the menu children, colours the clicked one active and
                // the rest inactive, and passes the clicked child's position to
                // SetCurrentAppartement. That position equals the overview index because the
                // apartment buttons are appended first and in list order, provided m_ListAppart
                // holds no earlier children.
                tmp.GetComponent<Button>().onClick.AddListener(() =>
                {
                    for (int j = 0; j < CanvasManager.instance.m_ListAppart.transform.childCount; j++)
                    {
                        if (CanvasManager.instance.m_ListAppart.transform.GetChild(j) == tmp.transform)
                        {
                            CanvasManager.instance.m_ListAppart.transform.GetChild(j).GetChild(0).GetComponent<TextMeshProUGUI>().color =
                                CanvasManager.instance.m_AppartActivateColor;
                            SetCurrentAppartement(j);
                        }
                        else
                            CanvasManager.instance.m_ListAppart.transform.GetChild(j).GetChild(0).GetComponent<TextMeshProUGUI>().color =
                                CanvasManager.instance.m_AppartDesactivateColor;
                    }
                });
            }
            if (!isLocal)
            {
                GameObject tmp2 = Instantiate(CanvasManager.instance.m_AppartButtonPrefab, CanvasManager.instance.m_ListAppart.transform);
                tmp2.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Rafraichir";
                tmp2.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Wipes the whole gestion cache folder, which throws if the folder is missing,
                    // then force-reloads the current apartment so every file is fetched again.
                    ResetCache("gestion", "gestion");
                    SetCurrentAppartement(m_CurrentAppartIndex, true, true);
                });
            }
            GameObject tmp3 = Instantiate(CanvasManager.instance.m_AppartButtonPrefab, CanvasManager.instance.m_ListAppart.transform);
            tmp3.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Deconnexion";
            tmp3.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Destroys the client and material managers, then loads scene 0.
                Destroy(ClientManager.instance.gameObject);
                Destroy(MaterialManager.instance.gameObject);
                SceneManager.LoadSceneAsync(0);
            });
            GameObject tmp4 = Instantiate(CanvasManager.instance.m_AppartButtonPrefab, CanvasManager.instance.m_ListAppart.transform);
            tmp4.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Quitter";
            tmp4.GetComponent<Button>().onClick.AddListener(() =>
            {
                Application.Quit();
            });
            InputController.instance.loadingFile = this;
            ObjectManager.instance.m_AppartParent = gameObject;
            SetCurrentAppartement(0, false);
        }
        if (CanvasManager.instance != null)
        {
            CanvasManager.instance.m_FileLoader = this;
            CanvasManager.instance.SetMIVATIXButtonInteractivity(false);
        }
    }

    /// <summary>
    /// Each frame this handles the delayed first download, pushes progress to both loading bars,
    /// checks for full load, and polls the keyboard shortcuts.
    /// </summary>
    void Update()
    {
        waitTime -= Time.deltaTime;
        if (waitTime <= 0 && firstFrame)
        {
            StartDLAppart();
            firstFrame = false;
        }
        LoadingBarRefresh();
        DoOnFullLoading();
        BonusInputListener();
    }

    /// <summary>
    /// Furniture and labels are counted together. For example, 10 of 40 furniture and 5 of 8 labels
    /// show 15 of 48. The values stop updating once both counts are reached.
    /// </summary>
    private void LoadingBarRefresh()
    {
        if (null != m_AllFurniture && null != m_AllLabel)
        {
            if (m_CountLoaded < m_AllFurniture.Length || labelLoaded < m_AllLabel.Length)
            {
                CanvasManager.instance.m_LoadingPopupScript.m_ActualLoaded = m_CountLoaded + labelLoaded;
                CanvasManager.instance.m_LoadingPopupScript.m_NeededToLoad = m_AllFurniture.Length + m_AllLabel.Length;
                CanvasManager.instance.m_LoadingBarScript.m_ActualLoaded = m_CountLoaded + labelLoaded;
                CanvasManager.instance.m_LoadingBarScript.m_NeededToLoad = m_AllFurniture.Length + m_AllLabel.Length;
            }
        }
    }

    /// <summary>
    /// Runs once when every furniture entry and every label has been counted and OnceUpdate is
    /// still true. It hides the loading UI, marks TypeMIVATIX values 0 to 11 ready, enables the
    /// render button, resolves linked objects and disables door colliders. The counters track
    /// started work, so some objects may still be finishing their GLTF import at this point.
    /// </summary>
    private void DoOnFullLoading()
    {
        if (m_CountLoaded == m_AllFurniture.Length && null != m_AllLabel && labelLoaded == m_AllLabel.Length && OnceUpdate == true)
        {
            // Cleared before Set360ButtonInteractivity starts, so that coroutine no longer forces
            // the render button off.
            OnceUpdate = false;
            StartCoroutine(Set360ButtonInteractivity());
            CloisonManager.instance.CheckAssociation();
            CanvasManager.instance.m_LoadingPopupScript.gameObject.SetActive(false);
            CanvasManager.instance.m_LoadingBarScript.gameObject.SetActive(false);
            for (int i = 0; i < 12; i++)
                MIVATIXManager.instance.SetReadyMIVATIX((TypeMIVATIX)i, true);
            CanvasManager.instance.m_Render.GetComponent<Button>().interactable = true;
            for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
            {
                // Links are resolved only now, when every created furniture behaviour is in
                // m_ObjectsInfo.
                if (ObjectManager.instance.m_ObjectsInfo[i].m_FurnitureInfo.m_LinkedList.Count != 0)
                    ObjectManager.instance.m_ObjectsInfo[i].linkedObj = ObjectManager.instance.m_ObjectsInfo[i].GetLinkedObj();
            }
            ObjectManager.instance.GetCuisineFakeLinked();
            MIVATIXManager.instance.RefreshButtonMIVATIX(false);
            ChangePorteCollider(false);
        }
    }

    private void BonusInputListener()
    {
        if (Input.GetKey(KeyCode.Y))
        {
            Input.GetKeyUp(KeyCode.O);
        }
        if (Input.GetKey(KeyCode.I))
        {
            Input.GetKeyDown(KeyCode.H);
        }
        // Ctrl+R+L force-reloads the current apartment. N refreshes the modification counts.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.R) && Input.GetKeyDown(KeyCode.L))
        {
            SetCurrentAppartement(m_CurrentAppartIndex, true, true);
        }
        if (Input.GetKeyDown(KeyCode.N))
        {
            MIVATIXManager.instance.UpdateModifsNumbers();
        }
    }

    /// <summary>
    /// Enables or disables every MeshCollider under furniture whose name contains 'porte' in any
    /// case, or whose type list contains 284. The name test runs first, so only furniture without
    /// 'porte' in its name needs a FurnitureBehaviour to be checked.
    /// </summary>
    public void ChangePorteCollider(bool enable) // Desactivate collider on doors 
    {
        for (int i = 0; i < m_AllFurniGO.Count; i++)
        {
            if (m_AllFurniGO[i].name.ToLower().Contains("porte") || m_AllFurniGO[i].GetComponent<FurnitureBehaviour>().m_ObjectInfo.m_TypeID.Contains(284))
            {
                MeshCollider[] coll = m_AllFurniGO[i].GetComponentsInChildren<MeshCollider>();
                for (int j = 0; j < coll.Length; j++)
                {
                    coll[j].enabled = enable;
                }
            }
        }
    }

    public void ForceImportObject()
    {
        m_ForceImport = true;
    }

    /// <summary>
    /// Non-empty field text replaces the apartment segment of m_AppartPath. With '.../b2/a42/' and
    /// text 'a7', the split gives [..., 'b2', 'a42', ''], the segment becomes 'a7', and rejoining
    /// all but the empty last element restores the trailing slash. idAppartement is parsed from the
    /// text after the first 'a', here 7; text without that part throws. Remote mode then downloads
    /// the model, while local mode goes straight to StartAppartLoading.
    /// </summary>
    void StartDLAppart()
    {
        if (!string.IsNullOrWhiteSpace(m_IdAppartField.textComponent.text))
        {
            string[] tmpSplit = m_AppartPath.Split(new char[] { '/' });
            string testField = m_IdAppartField.textComponent.text;
            tmpSplit[tmpSplit.Length - 2] = testField;
            m_AppartPath = "";
            for (int j = 0; j < tmpSplit.Length - 1; j++)
            {
                m_AppartPath += tmpSplit[j] + "/";
            }
            idAppartement = int.Parse(testField.Split(new char[] { 'a' })[1]);
        }
        if (!isLocal)
        {
            StartCoroutine(DownloadAppartement(m_FileName, "gestion/appartement/a" + idAppartement.ToString()));
        }
        else
        {
            StartAppartLoading();
        }
    }

    /// <summary>
    /// Uses the cached model at persistentDataPath/gestion/appartement/a{id}/{segment}{file} when
    /// it exists, and otherwise downloads it from m_AppartPath and writes it there. Either way
    /// GLTFUri points at the local file and StartAppartLoading runs. On a network or HTTP error
    /// only the error is logged, and StartAppartLoading never runs.
    /// </summary>
    IEnumerator DownloadAppartement(string file, string directory)
    {
        CreateNewFolderInPDP("", directory, false);
        string folder = System.IO.Path.Combine(Application.persistentDataPath, directory);
        string[] appartSplit = m_AppartPath.Split(new char[] { '/' });
        string localAppartPath = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("gestion/appartement/a" + idAppartement.ToString(), appartSplit[appartSplit.Length - 2] + file));
        if (!File.Exists(localAppartPath))
        {
            string webPath = System.IO.Path.Combine(m_AppartPath, file);
            UnityWebRequest www = new UnityWebRequest(webPath);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SendWebRequest();
            // Polls isDone about once per frame instead of yielding the request operation.
            while (!www.isDone)
            {
                yield return new WaitForSeconds(Time.deltaTime);
            }
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                byte[] bytes = www.downloadHandler.data;
                File.WriteAllBytes(System.IO.Path.Combine(folder, appartSplit[appartSplit.Length - 2] + file), bytes);
                GetComponent<GLTFComponent>().GLTFUri = localAppartPath;
                StartAppartLoading();
                yield return 0;
            }
        }
        else
        {
            GetComponent<GLTFComponent>().GLTFUri = localAppartPath;
            StartAppartLoading();
            yield return 0;
        }
        yield return 0;
    }

    /// <summary>
    /// Looks for an existing local copy under gestion/appartement/a{id}, named renameFile when that
    /// is non-empty or else the server name. The download itself is written into directoryToSave
    /// under the same name. Errors are only logged.
    /// </summary>
    IEnumerator DownloadFileGeneral(string filePathOnServer, string fileNameOnServer, string directoryToSave, string renameFile = "")
    {
        CreateNewFolderInPDP("", directoryToSave, false);
        string folder = System.IO.Path.Combine(Application.persistentDataPath, directoryToSave);
        string[] appartSplit = m_AppartPath.Split(new char[] { '/' });
        string localAppartPath = "";
        if (renameFile != "")
        {
            localAppartPath = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("gestion/appartement/a" + idAppartement.ToString(), renameFile));
        }
        else
        {
            localAppartPath = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("gestion/appartement/a" + idAppartement.ToString(), fileNameOnServer));
        }
        if (!File.Exists(localAppartPath))
        {
            string webPath = System.IO.Path.Combine(filePathOnServer, fileNameOnServer);

            UnityWebRequest www = new UnityWebRequest(webPath);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SendWebRequest();
            while (!www.isDone)
            {
                yield return new WaitForSeconds(Time.deltaTime);
            }
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(filePathOnServer + fileNameOnServer);
                Debug.Log(www.error);
            }
            else
            {
                byte[] bytes = www.downloadHandler.data;
                string dirPath = "";
                if (renameFile != "")
                {
                    dirPath = System.IO.Path.Combine(folder, renameFile);
                }
                else
                {
                    dirPath = System.IO.Path.Combine(folder, fileNameOnServer);
                }
                File.WriteAllBytes(dirPath, bytes);
                yield return 0;
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Fetches filePathOnServer/fileNameOnServer into persistentDataPath/directoryToSave, named
    /// renameFile when that is non-empty. It skips the request when that local file already exists,
    /// unless eraseElder is true. Errors are only logged, so callers must check for the file
    /// themselves. A failed forced refresh leaves the older copy in place.
    /// </summary>
    public IEnumerator DownloadFile(string filePathOnServer, string fileNameOnServer, string directoryToSave, string renameFile = "", bool eraseElder = false)
    {
        CreateNewFolderInPDP("", directoryToSave, false);
        string folder = System.IO.Path.Combine(Application.persistentDataPath, directoryToSave);
        string[] appartSplit = m_AppartPath.Split(new char[] { '/' });
        string localAppartPath = "";
        if (renameFile != "")
        {
            localAppartPath = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine(directoryToSave, renameFile));
        }
        else
        {
            localAppartPath = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine(directoryToSave, fileNameOnServer));
        }
        if (!File.Exists(localAppartPath) || eraseElder)
        {
            string webPath = System.IO.Path.Combine(filePathOnServer, fileNameOnServer);

            UnityWebRequest www = new UnityWebRequest(webPath);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SendWebRequest();
            while (!www.isDone)
            {
                yield return new WaitForSeconds(Time.deltaTime);
            }
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(filePathOnServer);
                Debug.Log(www.error);
            }
            else
            {
                byte[] bytes = www.downloadHandler.data;
                string dirPath = "";
                if (renameFile != "")
                {
                    dirPath = System.IO.Path.Combine(folder, renameFile);
                }
                else
                {
                    dirPath = System.IO.Path.Combine(folder, fileNameOnServer);
                }
                File.WriteAllBytes(dirPath, bytes);
                yield return 0;
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Downloads the environment image once, decodes it into a new texture for the environment
    /// sphere, and turns the sphere about Y by the negated enviroOrientation. File.ReadAllBytes
    /// throws if the download failed and no cached copy exists.
    /// </summary>
    IEnumerator LoadEnvironnement()
    {
        yield return StartCoroutine(DownloadFile(m_AppartPath, "sample-enviro.jpg", "gestion/appartement/a" + idAppartement.ToString(), "", false));
        byte[] bytes = File.ReadAllBytes(System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("gestion/appartement/a" + idAppartement.ToString(), "sample-enviro.jpg")));
        bytes.ToString();
        Texture2D tex = null;
        tex = new Texture2D(1, 1, TextureFormat.RGBA32, false, false);
        // LoadImage resizes the 1×1 placeholder texture to the decoded image's dimensions.
        tex.LoadImage(bytes);
        MaterialManager.instance.m_EnvSphere.GetComponent<Renderer>().material.mainTexture = tex;
        MaterialManager.instance.m_EnvSphere.transform.localEulerAngles = new Vector3(0, -m_CurrentAppart.enviroOrientation, 0);
    }

    /// <summary>
    /// Loads the plan image from the apartment cache, downloading it once, and builds a
    /// centre-pivot sprite from it. m_IsPlanLoaded is set only after the sprite is assigned;
    /// SetCurrentAppartement resets it to false.
    /// </summary>
    public IEnumerator LoadPlan()
    {
        yield return StartCoroutine(DownloadFile(m_AppartPath, "sample-plan.jpg", "gestion/appartement/a" + idAppartement.ToString(), "", false));
        byte[] bytes = File.ReadAllBytes(System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("gestion/appartement/a" + idAppartement.ToString(), "sample-plan.jpg")));
        bytes.ToString();
        Texture2D tex = null;
        tex = new Texture2D(1, 1, TextureFormat.RGBA32, false, false);
        tex.LoadImage(bytes);
        CanvasManager.instance.m_PlanSprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        CanvasManager.instance.m_FSPlan.preserveAspect = true;
        CanvasManager.instance.m_IsPlanLoaded = true;
    }

    /// <summary>
    /// Always re-downloads because eraseElder is true. The callback then receives a sprite built
    /// from the local file, or null when no file is present.
    /// </summary>
    IEnumerator LoadImageInAppartement(string serverPath, string localPath, string imageName, System.Action<Sprite> callback)
    {
        yield return StartCoroutine(DownloadFile(serverPath, imageName, localPath, "", true));
        string dir = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine(localPath, imageName));
        if (!System.IO.File.Exists(dir))
        {
            callback?.Invoke(null);
            yield break;
        }
        byte[] imageData = File.ReadAllBytes(dir);
        imageData.ToString();
        Texture2D tex = null;
        tex = new Texture2D(1, 1, TextureFormat.RGBA32, false, false);
        tex.LoadImage(imageData);
        Sprite newSprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        callback?.Invoke(newSprite);
    }


    /// <summary>
    /// Tries '{idPromoteur}.png' first and falls back to '.jpg' under gestion/promoteur. If neither
    /// file ends up on disk, ReadAllBytes throws and the logo stays unset.
    /// </summary>
    IEnumerator LoadLogo()
    {
        yield return StartCoroutine(DownloadFileGeneral(LoadingManager.root + "library/architecture/logo/", idPromoteur + ".png", "gestion/promoteur", ""));
        string dir = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("gestion/promoteur", idPromoteur + ".png"));
        if (!File.Exists(dir))
        {
            yield return StartCoroutine(DownloadFileGeneral(LoadingManager.root + "library/architecture/logo/", idPromoteur + ".jpg", "gestion/promoteur", ""));
            dir = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("gestion/promoteur", idPromoteur + ".jpg"));
        }
        byte[] imageData = File.ReadAllBytes(dir);
        imageData.ToString();
        Texture2D tex = null;
        tex = new Texture2D(1, 1, TextureFormat.RGBA32, false, false);
        tex.LoadImage(imageData);
        logoPromoteur = tex;
        CanvasManager.instance.m_LogoPromoteurImage.overrideSprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        CanvasManager.instance.m_LogoPromoteurImage.preserveAspect = true;
    }

    /// <summary>
    /// In remote mode this awaits the GLTF import; in local mode it skips the import. It then adds
    /// mesh updaters, puts every child on layer 9, restyles materials and starts LoadAppartement.
    /// canLoadOtherAppart stays false until the import's await returns, so apartment switches are
    /// refused meanwhile. Callers do not await the returned Task.
    /// </summary>
    async Task StartAppartLoading()
    {
        var m_GLTFComp = GetComponent<GLTFComponent>();
        canLoadOtherAppart = false;
        if (!isLocal)
        {
            await m_GLTFComp.Load();
        }
        MeshInformations();

        canLoadOtherAppart = true;
        InputController.SetLayerOnAll(m_GLTFComp.gameObject, 9);
        ApplayMatAppart();
        StartCoroutine(LoadAppartement());
    }

    /// <summary>
    /// Adds a MeshUpdater to every GameObject under this object that has a MeshFilter, except when
    /// the current apartment id is 1036.
    /// </summary>
    void MeshInformations()
    {
        if (m_CurrentAppart.id == 1036) { return; }
        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
        foreach (var item in meshFilters)
        {
            item.gameObject.AddComponent<MeshUpdater>();
        }
    }

    /// <summary>
    /// Walks every renderer of the imported apartment and reassigns material, layer or collider
    /// according to its GameObject name. Several rules can match one name and run in order, so a
    /// later rule sees the material an earlier rule set.
    /// </summary>
    void ApplayMatAppart()
    {
        Renderer[] rend = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < rend.Length; i++)
        {
            GameObject go = rend[i].gameObject;
            Renderer rendTmp = rend[i];
            string name = go.name;
            if (!isLocal)
            {
                // In remote mode every renderer first receives m_BasicMaterial. Later reads of
                // .material in this loop give the renderer its own copy of that material.
                rendTmp.material.shader = UnityEngine.Shader.Find("Standard");
                rendTmp.material.color = Color.white;
                rendTmp.material.mainTextureScale = new Vector2(-rendTmp.material.mainTextureScale.x, rendTmp.material.mainTextureScale.y);
                rendTmp.material = m_BasicMaterial;
                // Wall and floor meshes get their V coordinate flipped, so a UV of (0.3, 0.25)
                // becomes (0.3, 0.75).
                if (rendTmp.gameObject.name.ToLower().Contains("mur") ||
                    rendTmp.gameObject.name.ToLower().Contains("sol"))
                {
                    // MeshFilter.mesh returns this filter's own mesh copy, so the flip does not
                    // alter other users of the shared mesh.
                    Mesh mesh = rendTmp.GetComponent<MeshFilter>().mesh;
                    Vector2[] uvs = new Vector2[mesh.uv.Length];
                    for (int j = 0; j < mesh.uv.Length; j++)
                        uvs[j] = new Vector2(mesh.uv[j].x, 1 - mesh.uv[j].y);
                    mesh.uv = uvs;
                    rendTmp.GetComponent<MeshFilter>().mesh = mesh;
                }
            }
            // Glass keeps its imported colour at alpha 0 and moves to layer 0 together with all
            // its children.
            if (name.ToLower().Contains("verre"))
            {
                Color mainCol = rendTmp.material.color;
                rendTmp.material = MaterialManager.instance.m_Verre;
                go.layer = 0;
                InputController.SetLayerOnAll(go, 0);
                rendTmp.material.color = new Color(mainCol.r, mainCol.g, mainCol.b, 0);


            }
            // Names containing '_menuiserie' move to layer 0 with all their children.
            if (name.Contains("_menuiserie"))
            {
                go.layer = 0;
                InputController.SetLayerOnAll(go, 0);
            }
            // In remote mode, floors other than 'Etage_courant' ones switch to the shared m_Sol
            // material and keep their imported texture when they have one.
            if ((name.Contains("Sol_") || name.Contains("sol_")))
            {
                if (!name.Contains("Etage_courant") && !isLocal)
                {
                    Material tmpMaterial = rendTmp.material;
                    rendTmp.material = MaterialManager.instance.m_Sol;
                    if (tmpMaterial.mainTexture != null)
                    {
                        rendTmp.material.mainTexture = tmpMaterial.mainTexture;
                    }
                    Destroy(tmpMaterial.mainTexture);
                    Destroy(tmpMaterial);
                }
            }
            // Names containing one of these tokens get m_SecTexture when they still lack a
            // texture, in remote mode only. '_CHA' on its own already matches '_CHAF_' and
            // '_CHAG_'.
            if (name.Contains("_SEJO_") || name.Contains("_CHPA_") || name.Contains("_DEGT_") ||
                name.Contains("_CHAF_") || name.Contains("_CHEG_") || name.Contains("_CHEF_") ||
                name.Contains("_CHAG_") || name.Contains("_ENTR_") || name.Contains("_CHA"))
            {
                if (!isLocal)
                    if (rendTmp.material.mainTexture == null)
                        rendTmp.material.mainTexture = MaterialManager.instance.m_SecTexture;
            }
            // Names containing these tokens get m_HumideTexture under the same conditions.
            if (name.Contains("_CUIS_") || name.Contains("_SANI_") || name.Contains("_SDEB_"))
            {
                if (!isLocal)
                    if (rendTmp.material.mainTexture == null)
                        rendTmp.material.mainTexture = MaterialManager.instance.m_HumideTexture;
            }
            // '_MPlinthe' objects go to layer 11 together with their children.
            if (name.Contains("_MPlinthe"))
            {
                InputController.SetLayerOnAll(go, 11);
            }
            // Ceilings and the current-floor slab are registered in plafonds, with their real
            // material saved and m_Invisible as the swap target. They are then drawn with
            // m_Invisible and ShadowsOnly, so they still cast shadows while hidden from view.
            if (name.ToLower().Contains("plf") || name.Contains("Plafond") || name.Contains("Sol_Etage_courant"))
            {
                BaseMaterial tmp = go.AddComponent<BaseMaterial>();
                rendTmp.material.SetFloat("_Glossiness", 0f);
                tmp.m_BaseMaterial = rendTmp.material;
                tmp.m_ToSwitch = MaterialManager.instance.m_Invisible;
                plafonds.Add(tmp);
                rendTmp.material = MaterialManager.instance.m_Invisible;
                rendTmp.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
            }
            // Colliders are disabled on names containing both 'garde' and 'corps', in any case.
            if (name.ToLower().Contains("garde") && name.ToLower().Contains("corps"))
            {
                MeshCollider mshCol = go.GetComponent<MeshCollider>();
                if (mshCol)
                {
                    mshCol.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Expects the GLTF hierarchy obj → child 0 → child 0 → child 0, and styles the renderers under
    /// each child of that node by name and material tags. The FurnitureBehaviour then saves its
    /// base and true materials, so those saved copies include the adjustments. cloned is true for
    /// duplicates of an object that was already processed.
    /// </summary>
    public void ApplayMatObj(GameObject obj, bool cloned = false)
    {
        obj.tag = "Movable";

        Transform o = obj.transform.GetChild(0).GetChild(0).GetChild(0);

        /* 
        * Applay material to items
        */
        for (int j = 0; j < o.childCount; j++)
        {
            string name = o.GetChild(j).name;
            Renderer[] rend = o.GetChild(j).GetComponentsInChildren<Renderer>();
            for (int i = 0; i < rend.Length; i++)
            {
                name = rend[i].gameObject.name;
                // Glossiness is inverted only on fresh imports, e.g. 0.2 becomes 0.8. Clones skip
                // the inversion because their source object already went through this step.
                if (rend[i].material.GetTag("_Glossiness", true) != null && !cloned)
                    rend[i].material.SetFloat("_Glossiness", 1 - rend[i].material.GetFloat("_Glossiness"));
                if (name.Contains("branches") || name.Contains("Plante") || name.Contains("plante") ||
                    name.Contains("feuille") || name.Contains("Feuille") || name.Contains("rose") ||
                    name.Contains("BureauHeure"))
                {
                    rend[i].material = SetupMaterialWithBlendMode(rend[i].material, "Fade");
                }
                // A 'Cube' part with no '0' or '_' in its name becomes an invisible shadow caster
                // with a convex collider, on layer 9.
                if (name.Contains("Cube") && !name.Contains("0") && !name.Contains("_"))
                {
                    rend[i].material = MaterialManager.instance.m_None;

                    rend[i].shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                    o.GetChild(j).GetComponent<MeshRenderer>().enabled = false;
                    rend[i].GetComponent<MeshCollider>().convex = true;
                    InputController.SetLayerOnAll(o.GetChild(j).gameObject, 9);

                }
                if (name.Contains("verre") || name.Contains("Verre"))
                {
                    rend[i].material = SetupMaterialWithBlendMode(rend[i].material, "Transparent");
                }
                // The rules run in sequence, so a glass part whose colour alpha is below 1 ends in
                // Fade rather than Transparent.
                if (rend[i].material.color.a < 1)
                {
                    rend[i].material = SetupMaterialWithBlendMode(rend[i].material, "Fade");
                }
                // Any AlphaTest tag other than empty or '0' switches the material to Cutout. The
                // tag, parsed as an integer, becomes _Cutoff; for example '1' sets 1, while a
                // non-integer tag leaves the shader's cutoff unchanged.
                if (rend[i].material.GetTag("AlphaTest", true) != "0" && rend[i].material.GetTag("AlphaTest", true) != "")
                {
                    rend[i].material = SetupMaterialWithBlendMode(rend[i].material, "Cutout");
                    int valTmp = 0;
                    int.TryParse(rend[i].material.GetTag("AlphaTest", true), out valTmp);
                    if (valTmp != 0)
                        rend[i].material.SetFloat("_Cutoff", valTmp);
                }
            }
        }

        FurnitureBehaviour fb = obj.GetComponent<FurnitureBehaviour>();
        fb.SaveBaseMaterial();
        fb.SaveTrueMaterial();
        // Objects whose type list contains 230 have all their MeshColliders made convex.
        if (obj.GetComponent<FurnitureBehaviour>().m_ObjectInfo.m_TypeID.Contains(230))
        {
            MeshCollider[] mshCol = obj.GetComponentsInChildren<MeshCollider>();
            foreach (MeshCollider item in mshCol)
            {
                item.convex = true;
            }
        }
    }

    //Camera Loading

    public void SetCameraCenter()
    {
        // Places the orbit centre 6 units above the centre of the combined renderer bounds of the
        // apartment.
        m_MainCam.center.transform.position = GetMaxBounds(gameObject).center + new Vector3(0, 6, 0);
    }

    /// <summary>
    /// Starts from a zero-size box at the object's position, so that point always lies inside the
    /// result. With no renderers, the result is just that point.
    /// </summary>
    private Bounds GetMaxBounds(GameObject g)
    {
        var b = new Bounds(g.transform.position, Vector3.zero);
        foreach (Renderer r in g.GetComponentsInChildren<Renderer>())
        {
            b.Encapsulate(r.bounds);
        }
        return b;
    }

    /// <summary>
    /// Runs after the model import. It refreshes the apartment record and its UI, switches to
    /// orbit, applies the light rotation and starts environment, logo and configuration loading in
    /// parallel. It then positions the probe parent and fills the plan and image carousels.
    /// LoadConfiguration carries the chain on to groups, labels and furniture.
    /// </summary>
    IEnumerator LoadAppartement()
    {
        m_CurrentAppart = ClientManager.instance.m_Client.m_MIVATIXOverviewList[m_CurrentAppartIndex].m_AppartementInfo;
        m_CurrentAppart.ParseUv();
        CanvasManager.instance.SetInfoOnSelectAppart(m_CurrentAppart);
        InputController.instance.ChangeInputMode(InputController.InputMode.ORBIT);
        CanvasManager.instance.m_LightManager.ApplyStartRotation(m_CurrentAppart.lightOrientation);
        StartCoroutine(LoadEnvironnement());
        StartCoroutine(LoadLogo());
        StartCoroutine(LoadConfiguration());
        m_ProbeParent.transform.position = m_CurrentAppart.GetViewInTar();
        CanvasManager.instance.m_CarouselPlan.gameObject.SetActive(true);
        CanvasManager.instance.CarouselCouroutine("../../../.." + m_CurrentAppart.filePath + "planCarousel/", CanvasManager.instance.m_CarouselPlan, "planCarousel");
        CanvasManager.instance.m_CarouselAppartement.gameObject.SetActive(true);
        CanvasManager.instance.CarouselCouroutine("../../../.." + m_CurrentAppart.filePath + "sampleImage/", CanvasManager.instance.m_CarouselAppartement, "sampleImage");
        LoadSpecialCalendar();
        yield return 0;
    }

    /// <summary>
    /// Re-downloads the apartment's sample.jpg into its cache folder on each call and shows it when
    /// the file exists.
    /// </summary>
    public void OldLoadPerspective()
    {
        CanvasManager.instance.LockFooterButton(false);
        StartCoroutine(LoadImageInAppartement(m_AppartPath, "gestion/appartement/a" + idAppartement.ToString(), "sample.jpg", (Sprite sprite) =>
        {
            if (sprite == null)
                return;
            CanvasManager.instance.m_AppartementImage.sprite = sprite;
            CanvasManager.instance.m_AppartementImage.preserveAspect = true;
        }));
    }

    /// <summary>
    /// Same as OldLoadPerspective, but for the program image, cached under gestion/program/p{id}.
    /// </summary>
    public void OldLoadProgramPerspective()
    {
        CanvasManager.instance.LockFooterButton(false);
        StartCoroutine(LoadImageInAppartement(LoadingManager.root + "library/architecture/p" + idProgram.ToString() + "/", "gestion/program/p" + idProgram.ToString(), "sample.jpg", (Sprite sprite) =>
        {
            if (sprite == null)
                return;
            CanvasManager.instance.m_ProgramImage.sprite = sprite;
            CanvasManager.instance.m_ProgramImage.preserveAspect = true;
        }));
    }

    /// <summary>
    /// Deletes the building's cached folder, then loads its special calendar image. If an image
    /// arrives, the two standard calendar panels are hidden and the image shown; otherwise the
    /// reverse. If Directory.Delete throws, for instance because the folder does not exist, the
    /// finally block still starts the load, but the exception then leaves this method.
    /// </summary>
    private void LoadSpecialCalendar()
    {
        CanvasManager.instance.LockFooterButton(false);
        try
        {
            Directory.Delete(System.IO.Path.Combine(Application.persistentDataPath, "gestion/program/p" + idProgram.ToString() + "/i" + idIlot.ToString() + "/b" + idBuilding.ToString()), true);
        }
        finally
        {
            StartCoroutine(LoadImageInAppartement(LoadingManager.root + "library/architecture/p" + idProgram.ToString() + "/i" + idIlot.ToString() + "/b" + idBuilding.ToString() + "/specialCalendar/", "gestion/program/p" + idProgram.ToString() + "/i" + idIlot.ToString() + "/b" + idBuilding.ToString(), "calendar.jpg", (Sprite sprite) =>
            {
                if (sprite == null)
                {
                    CanvasManager.instance.m_CalendarLeft.SetActive(true);
                    CanvasManager.instance.m_CalendarRight.SetActive(true);
                    CanvasManager.instance.m_SpecialCalendarImage.gameObject.SetActive(false);
                    return;
                }
                CanvasManager.instance.m_CalendarLeft.SetActive(false);
                CanvasManager.instance.m_CalendarRight.SetActive(false);
                CanvasManager.instance.m_SpecialCalendarImage.gameObject.SetActive(true);
                CanvasManager.instance.m_SpecialCalendarImage.sprite = sprite;
                CanvasManager.instance.m_SpecialCalendarImage.preserveAspect = true;
            }));
        }
    }

    /// <summary>
    /// Toggles between FPS and orbit. When entering FPS while MIVATIXManager's active type is Cloi,
    /// that panel is closed first.
    /// </summary>
    public void ChangeCameraView(bool anim = true)
    {
        InputController.InputMode viewMode = InputController.instance.currentView == InputController.InputMode.FPS ? InputController.InputMode.ORBIT: InputController.InputMode.FPS;
        if (viewMode == InputController.InputMode.FPS && MIVATIXManager.instance.mivatix_active == TypeMIVATIX.Cloi) MIVATIXManager.instance.CloseMIVATIX();
        InputController.instance.ChangeInputMode(viewMode);
    }

    public void ApplyFloorDistance(bool isOrbit)
    {
        m_MainCam.SetBaseDistanceFromFloor();
        m_MainCam.isOrbit = isOrbit;
    }
    /// <summary>
    /// Sets the field of view (60 for orbit, 80 otherwise) and the sub-camera that renders the
    /// Handlers layer. Without animation it snaps to the spherical position of camera around center
    /// and lowers phi by 90. With animation, the floor distance is applied only when the animation
    /// ends, and only for non-orbit views.
    /// </summary>
    public void SetOrbitView(Vector3 camera, Vector3 center, bool anim = true, bool isOrbit = true)
    {
        m_MainCam.spherical.fov = isOrbit ? 60 : 80;
        m_MainCam.m_SubCam.fieldOfView = 60;
        m_MainCam.m_SubCam.cullingMask = LayerMask.GetMask("Handlers");
        if (!anim)
        {
            m_MainCam.SetSpherical(center, camera);
            m_MainCam.spherical.phi -= 90;
            m_MainCam.target.position = center;
            return;
        }
        m_MainCam.target.position = center;
        Spherical target = m_MainCam.GetSpherical(camera);
        Animates.OrbitCamera(m_MainCam, target, center, () =>
        {
            if (!isOrbit)
            {
                m_MainCam.SetBaseDistanceFromFloor();
                m_MainCam.isOrbit = isOrbit;
            }
        });
    }

    /// <summary>
    /// Posts the apartment id, splits the JSON array text into objects, and selects the
    /// configuration with principale 1, taking the last one if several qualify; otherwise it takes
    /// the first. Groups and labels are requested only for apartments with appart_state 0 in remote
    /// mode. On a request error only the error is logged.
    /// </summary>
    IEnumerator LoadConfiguration()
    {
        WWWForm form = new WWWForm();
        form.AddField("wantedId", idAppartement.ToString());
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadConfigPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string[] array = ClearArrayForDeserialize(www.downloadHandler.text);
            m_CurrentConfig = null;
            m_AllConfig = new Configuration[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                // Re-adds the braces removed by ClearArrayForDeserialize. For
                // '[{"a":1},{"a":2},{"a":3}]', the pieces '{"a":1', '"a":2' and '"a":3}' become
                // '{"a":1}', '{"a":2}' and '{"a":3}'. A single piece already has both braces.
                if (i == 0 && array.Length == 1)
                    array[i] = array[i];
                else if (i == 0)
                    array[i] = array[i] + "}";
                else if (i == array.Length - 1)
                    array[i] = "{" + array[i];
                else
                    array[i] = "{" + array[i] + "}";
                m_AllConfig[i] = JsonUtility.FromJson<Configuration>(array[i]);
            }
            for (int j = 0; j < m_AllConfig.Length; j++)
            {
                if (m_AllConfig[j].principale == 1)
                {
                    m_CurrentConfig = m_AllConfig[j];
                }
            }
            // The fallback to the first configuration is safe here: string.Split never returns an
            // empty array, so m_AllConfig has at least one element.
            if (null == m_CurrentConfig)
                m_CurrentConfig = m_AllConfig[0];
            if (m_CurrentAppart.appart_state == 0 && !isLocal)
            {
                StartCoroutine(LoadGroups());
                StartCoroutine(LoadLabel());
            }
            // The carousel is built only after every configuration has been parsed.
            PopulateCloisnnementCarousel();
            yield return 0;
        }
        yield return 0;
    }

    /// <summary>
    /// Adds one ConfigurationCard per configuration to m_CarouselCloisonnement, and does nothing
    /// when the canvas has no such carousel.
    /// </summary>
    private void PopulateCloisnnementCarousel()
    {
        Carousel tmp = CanvasManager.instance.m_CarouselCloisonnement;
        if (tmp == null)
            return;
        tmp.ClearCarousel();
        for (int i = 0; i < m_AllConfig.Length; i++)
        {
            GameObject image = Instantiate(tmp.m_ImagePrefab, tmp.transform);
            tmp.m_ListImage.Add(image.GetComponent<Image>());
            image.GetComponent<ConfigurationCard>().m_Configuration = m_AllConfig[i];
            image.GetComponent<ConfigurationCard>().Init();
            StartCoroutine(tmp.AlignImage());
        }
        tmp.ToggleCarousel(true);
    }

    /// <summary>
    /// Fetches the labels of m_CurrentConfig, parses their offsets and UVs, and instantiates one
    /// prefab per label under a parent chosen by type. This happens in three passes: types 8 and
    /// 12, then every type other than 1, 2, 4, 8 and 12, then types 1, 2 and 4. Only in the last
    /// pass, and only on non-desktop, non-WebGL platforms, does each init finish before the next
    /// starts.
    /// </summary>
    IEnumerator LoadLabel()
    {
        WWWForm form = new WWWForm();
        if (m_AllConfig.Length == 0)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }
        form.AddField("wantedId", m_CurrentConfig.id.ToString());
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadLabelPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if (!www.isNetworkError && !www.isHttpError)
        {
            // A '[]' response leaves an empty array, so a labelLoaded of 0 already equals the
            // expected count.
            m_AllLabel = new Label[0];
            if (www.downloadHandler.text != "[]")
            {
                string[] array = ClearArrayForDeserialize(www.downloadHandler.text);
                m_AllLabel = new Label[array.Length];
                for (int i = 0; i < array.Length; i++)
                {
                    if (i == 0 && array.Length == 1)
                        array[i] = array[i];
                    else if (i == 0)
                        array[i] = array[i] + "}";
                    else if (i == array.Length - 1)
                        array[i] = "{" + array[i];
                    else
                        array[i] = "{" + array[i] + "}";
                    m_AllLabel[i] = JsonUtility.FromJson<Label>(array[i]);
                    m_AllLabel[i].ParseOffset();
                    m_AllLabel[i].ParseUv();
                }
                // Creates gestion/label/icon under persistentDataPath before any label init
                // starts.
                LoadFile.CreateNewFolderInPDP("gestion", "label");
                LoadFile.CreateNewFolderInPDP(System.IO.Path.Combine("gestion", "label"), "icon");
                for (int i = 0; i < m_AllLabel.Length; i++)
                {
                    if (m_AllLabel[i].type == 8 || m_AllLabel[i].type == 12)
                    {
                        GameObject goLabel = Instantiate(m_LabelPrefab, CanvasManager.instance.GetLabelParentByType(m_AllLabel[i].type));
                        goLabel.name = m_AllLabel[i].name;
                        LabelComponent label = goLabel.GetComponent<LabelComponent>();
                        MIVATIXManager.instance.m_LabelMaterialList.Add(label);
                        goLabel.transform.position = m_AllLabel[i].GetPosition();
                        label.m_Appartement = gameObject;
                        StartCoroutine(label.InitLabel(m_AllLabel[i]));
                        labelLoaded++;
                    }
                }
                for (int i = 0; i < m_AllLabel.Length; i++)
                {
                    if (m_AllLabel[i].type != 1 && m_AllLabel[i].type != 2 && m_AllLabel[i].type != 4 && m_AllLabel[i].type != 8 && m_AllLabel[i].type != 12)
                    {
                        GameObject goLabel = Instantiate(m_LabelPrefab, CanvasManager.instance.GetLabelParentByType(m_AllLabel[i].type));
                        goLabel.name = m_AllLabel[i].name;
                        LabelComponent label = goLabel.GetComponent<LabelComponent>();
                        MIVATIXManager.instance.m_LabelMaterialList.Add(label);
                        goLabel.transform.position = m_AllLabel[i].GetPosition();
                        label.m_Appartement = gameObject;
                        StartCoroutine(label.InitLabel(m_AllLabel[i]));
                        labelLoaded++;
                    }
                }
                for (int i = 0; i < m_AllLabel.Length; i++)
                {
                    if (m_AllLabel[i].type == 1 || m_AllLabel[i].type == 2 || m_AllLabel[i].type == 4)
                    {
                        GameObject goLabel = Instantiate(m_LabelPrefab, CanvasManager.instance.GetLabelParentByType(m_AllLabel[i].type));
                        goLabel.name = m_AllLabel[i].name;
                        LabelComponent label = goLabel.GetComponent<LabelComponent>();
                        MIVATIXManager.instance.m_LabelMaterialList.Add(label);
                        goLabel.transform.position = m_AllLabel[i].GetPosition();
                        label.m_Appartement = gameObject;
                        if (LoadingManager.instance.m_IsDesktop)
                        {
                            StartCoroutine(label.InitLabel(m_AllLabel[i]));
                            labelLoaded++;
                        }
                        else if (Application.platform == RuntimePlatform.WebGLPlayer)
                        {
                            StartCoroutine(label.InitLabel(m_AllLabel[i]));
                            labelLoaded++;
                        }
                        else
                        {
                            yield return StartCoroutine(label.InitLabel(m_AllLabel[i]));
                            labelLoaded++;
                        }
                    }
                }
                // Links are resolved only after every label has been instantiated, and the
                // end-of-load operation runs only after all links are set.
                for (int i = 0; i < MIVATIXManager.instance.m_LabelMaterialList.Count; i++)
                {
                    MIVATIXManager.instance.m_LabelMaterialList[i].m_LinkedLabels = MIVATIXManager.instance.m_LabelMaterialList[i].GetLinkedLabels();
                }
                for (int i = 0; i < MIVATIXManager.instance.m_LabelMaterialList.Count; i++)
                {
                    MIVATIXManager.instance.m_LabelMaterialList[i].AdditionalEndLoadOperation(true);
                }
                (MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain") as MIVATIXSalleDeBain).LockUnusedCategorie();
                yield return 0;
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Instantiates one group prefab per entry under m_ObjNull, with X mirrored and rotation
    /// converted from three.js Euler angles, and registers its GroupBehaviour. It then starts
    /// LoadFurniture, which needs m_AllGroup to parent grouped furniture. The Rigidbody is removed
    /// when CloisonManager.m_CloisonList is empty.
    /// </summary>
    IEnumerator LoadGroups()
    {
        if (m_AllConfig.Length == 0)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }
        WWWForm form = new WWWForm();
        form.AddField("wantedId", m_CurrentConfig.id.ToString());
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadGroupsPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The bare JSON array is wrapped in an object with a 'groups' field because
            // JsonUtility cannot deserialize a top-level array.
            ListGroup list = JsonUtility.FromJson<ListGroup>("{\"groups\":" + www.downloadHandler.text + "}");
            // When the list is empty, m_AllGroup keeps whatever value it held before.
            if (list.groups.Length != 0)
            {
                m_AllGroup = list.groups;
                for (int i = 0; i < m_AllGroup.Length; i++)
                {
                    if (m_GroupPrefab != null)
                    {
                        GameObject groupGO = Instantiate(m_GroupPrefab, m_ObjNull.transform);
                        if (CloisonManager.instance.m_CloisonList.Count == 0)
                            Destroy(groupGO.GetComponent<Rigidbody>());
                        m_AllGroup[i].m_GameObject = groupGO;
                        // The source X is negated, so posX 2.5 places the group at x = -2.5.
                        groupGO.transform.position = new Vector3(-m_AllGroup[i].posX, m_AllGroup[i].posY, m_AllGroup[i].posZ);
                        groupGO.transform.eulerAngles = ConvertThreejsEulerToUnity(new Vector3(m_AllGroup[i].rotX, m_AllGroup[i].rotY, m_AllGroup[i].rotZ));
                        groupGO.transform.localScale = new Vector3(m_AllGroup[i].sclX, m_AllGroup[i].sclY, m_AllGroup[i].sclZ);
                        groupGO.name = m_AllGroup[i].name;
                        GroupBehaviour gover = groupGO.GetComponent<GroupBehaviour>();
                        gover.m_GroupInfo = m_AllGroup[i];
                        ObjectManager.instance.m_GroupInfo.Add(gover);
                        gover.Init();
                    }
                }
            }
            StartCoroutine(LoadFurniture());
            yield return 0;
        }
        yield return 0;
    }

    /// <summary>
    /// Parses the furniture list of m_CurrentConfig. An empty array gives a first piece of '',
    /// which leaves a zero-length array, so m_CountLoaded 0 already matches. On desktop with fewer
    /// than 300 entries every GetObjectID runs in parallel; with 300 or more, and on all other
    /// platforms, they run one after another.
    /// </summary>
    IEnumerator LoadFurniture()
    {
        if (m_AllConfig.Length == 0)
        {
            yield return null;
        }
        WWWForm form = new WWWForm();
        form.AddField("wantedId", m_CurrentConfig.id.ToString());
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadFurniturePhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string[] array = ClearArrayForDeserialize(www.downloadHandler.text);
            m_AllFurniture = new Furniture[0];
            if (array[0] != "")
            {
                m_AllFurniture = new Furniture[array.Length];
                for (int i = 0; i < array.Length; i++)
                {
                    if (i == 0 && array.Length == 1)
                        array[i] = array[i];
                    else if (i == 0)
                        array[i] = array[i] + "}";
                    else if (i == array.Length - 1)
                        array[i] = "{" + array[i];
                    else
                        array[i] = "{" + array[i] + "}";
                    m_AllFurniture[i] = JsonUtility.FromJson<Furniture>(array[i]);
                }
                CreateNewFolderInPDP("gestion", "furniture");
                for (int i = 0; i < m_AllFurniture.Length; i++)
                {
                    m_AllFurniture[i].ParseList();
                    if (LoadingManager.instance.m_IsDesktop)
                    {
                        if (m_AllFurniture.Length < 300)
                            StartCoroutine(GetObjectID(m_AllFurniture[i]));
                        else
                            yield return StartCoroutine(GetObjectID(m_AllFurniture[i]));
                        continue;
                    }

                    yield return StartCoroutine(GetObjectID(m_AllFurniture[i]));
                }
            }
            yield return 0;
        }
        yield return 0;
    }

    /// <summary>
    /// Fetches the object record for one furniture entry. It builds a GameObject when decoration
    /// loading is on or the object is technical, and counts the entry in m_CountLoaded. Grouped
    /// furniture is parented to its group with local placement; ungrouped furniture is placed in
    /// world space. The GLB is cached at gestion/furniture/{object id}.glb. An existing import of
    /// the same object is duplicated instead of imported again.
    /// </summary>
    IEnumerator GetObjectID(Furniture furni)
    {
        WWWForm form = new WWWForm();
        form.AddField("wantedId", furni.idObject.ToString());
        UnityWebRequest www = UnityWebRequest.Post(System.IO.Path.Combine(LoadingManager.root, m_ReadObjectPhp), form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
            // On a request error the loading popup, loading bar and LoadingManager enter their
            // error states, and the entry is not counted.
            CanvasManager.instance.m_LoadingPopupScript.OnError();
            CanvasManager.instance.m_LoadingBarScript.OnError();
            LoadingManager.instance.OnLoadingError();
            debugError.text = www.error;
        }
        else
        {
            // Uses the same top-level array wrapping as LoadGroups, and only the first returned
            // object is read.
            ListObjectDIVE array = JsonUtility.FromJson<ListObjectDIVE>("{\"listObject\":" + www.downloadHandler.text + "}");
            ObjectDIVE currentObj = array.listObject[0];
            currentObj.GenerateArray();
            if (LoadingManager.instance.m_LoadDecoration || currentObj.technical)
            {
                if (m_FurniturePrefab != null)
                {
                    GameObject furniGO = null;
                    if (furni.idGroup <= 0)
                    {
                        furniGO = Instantiate(m_FurniturePrefab, m_ObjNull.transform);
                        furniGO.transform.position = new Vector3(-furni.posX, furni.posY, furni.posZ);
                        furniGO.transform.eulerAngles = ConvertThreejsEulerToUnity(new Vector3(furni.rotX, furni.rotY, furni.rotZ));
                    }
                    else
                    {
                        for (int i = 0; i < m_AllGroup.Length; i++)
                        {
                            if (m_AllGroup[i].id == furni.idGroup)
                            {
                                furniGO = Instantiate(m_FurniturePrefab, m_ObjNull.transform, false);
                                furniGO.transform.parent = m_AllGroup[i].m_GameObject.transform;
                                furniGO.transform.localPosition = new Vector3(-furni.posX, furni.posY, furni.posZ);
                                furniGO.transform.localEulerAngles = ConvertThreejsEulerToUnity(new Vector3(furni.rotX, furni.rotY, furni.rotZ));
                                break;
                            }
                        }
                    }
                    if (null != furniGO)
                    {
                        furniGO.GetComponent<FurnitureBehaviour>().m_FurnitureInfo = furni;
                        furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo = currentObj;
                        // m_BaseObjectInfo is filled only while its id is still 0, so an existing
                        // base object is kept.
                        if (furniGO.GetComponent<FurnitureBehaviour>().m_BaseObjectInfo.id == 0)
                            furniGO.GetComponent<FurnitureBehaviour>().m_BaseObjectInfo = currentObj;
                        // The base and true-base transforms are captured before the entry's scale
                        // is applied a few lines below, so the stored scales are the prefab's own
                        // local scale.
                        furniGO.GetComponent<FurnitureBehaviour>().m_BasePosition = furniGO.transform.localPosition;
                        furniGO.GetComponent<FurnitureBehaviour>().m_BaseRotation = furniGO.transform.localEulerAngles;
                        furniGO.GetComponent<FurnitureBehaviour>().m_BaseScale = furniGO.transform.localScale;
                        furniGO.GetComponent<FurnitureBehaviour>().m_TrueBasePosition = furniGO.transform.localPosition;
                        furniGO.GetComponent<FurnitureBehaviour>().m_TrueBaseRotation = furniGO.transform.localEulerAngles;
                        furniGO.GetComponent<FurnitureBehaviour>().m_TrueBaseScale = furniGO.transform.localScale;
                        // The behaviour joins m_ObjectsInfo before FindInstantiateObject runs. The
                        // search only matches behaviours whose first child carries an
                        // InstantiatedGLTFObject.
                        ObjectManager.instance.m_ObjectsInfo.Add(furniGO.GetComponent<FurnitureBehaviour>());
                        furniGO.transform.localScale = new Vector3(furni.sclX, furni.sclY, furni.sclZ);
                        furniGO.name = furni.name;

                        furni.m_GameObject = furniGO;
                        string localPath = System.IO.Path.Combine(System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("gestion/", "furniture")), currentObj.id + ".glb");
                        m_AllFurniGO.Add(furniGO);
                        if (!File.Exists(localPath))
                        {
                            // Yielding the IEnumerator makes Unity run the download as a nested
                            // coroutine and wait for it before the import.
                            yield return DownloadFurniture(LoadingManager.root + "library/models", currentObj.id + ".glb", System.IO.Path.Combine("gestion/", "furniture"), furniGO);
                        }
                        yield return new WaitForSeconds(Time.deltaTime);
                        InstantiatedGLTFObject existingInstantiation = FindInstantiateObject(furniGO.GetComponent<FurnitureBehaviour>());
                        if (null == existingInstantiation)
                        {
                            furniGO.GetComponent<GLTFComponent>().GLTFUri = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine(System.IO.Path.Combine("gestion", "furniture"), currentObj.id + ".glb"));
                            // LoadObjectAsync is not awaited, so the entry is counted below while
                            // its import is still running.
                            LoadObjectAsync(furniGO);
                            yield return new WaitForSeconds(Time.deltaTime);
                        }
                        else
                        {
                            Component clone = existingInstantiation.Duplicate();
                            clone.gameObject.transform.parent = furniGO.transform;
                            clone.transform.localPosition = Vector3.zero;
                            clone.transform.localEulerAngles = Vector3.zero;
                            clone.transform.localScale = Vector3.one;
                            SetObjectValues(furniGO, true);
                            furniGO.GetComponent<FurnitureBehaviour>().m_ChildrenMat = existingInstantiation.transform.parent.GetComponent<FurnitureBehaviour>().m_ChildrenMat;
                        }
                        m_CountLoaded++;
                        furniGO.tag = "Movable";
                        if (furniGO.name == "D_00_0000_C_SDEB_DIV_PLB_7")
                        {
                            m_FurnitureToHide.Add(furniGO);
                        }
                        yield return 0;
                    }
                }
            }
            else
            {
                // Skipped decoration still counts, so completion can be reached without those
                // objects.
                m_CountLoaded++;
            }
            yield return 0;
        }
        yield return 0;
    }

    /// <summary>
    /// Returns the InstantiatedGLTFObject of the first registered furniture with the same object id
    /// whose first child carries one, or null. An object that is still importing has no such child
    /// and is not matched, so the caller imports it again.
    /// </summary>
    InstantiatedGLTFObject FindInstantiateObject(FurnitureBehaviour furni)
    {
        for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
        {
            if (ObjectManager.instance.m_ObjectsInfo[i].m_ObjectInfo.id == furni.m_ObjectInfo.id && ObjectManager.instance.m_ObjectsInfo[i].transform.childCount > 0 && ObjectManager.instance.m_ObjectsInfo[i].transform.GetChild(0) != null && ObjectManager.instance.m_ObjectsInfo[i].transform.GetChild(0).GetComponent<InstantiatedGLTFObject>())
            {
                return ObjectManager.instance.m_ObjectsInfo[i].transform.GetChild(0).GetComponent<InstantiatedGLTFObject>();
            }
        }
        return null;
    }

    /// <summary>
    /// Tries to open the file exclusively for read and write. Any IOException returns true,
    /// including a missing file, since FileNotFoundException derives from IOException. The stream
    /// is closed in finally in both cases.
    /// </summary>
    public static bool IsFileLocked(FileInfo file)
    {
        FileStream stream = null;

        try
        {
            stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException)
        {
            //the file is unavailable because it is:
            //still being written to
            //or being processed by another thread
            //or does not exist (has already been processed)
            return true;
        }
        finally
        {
            if (stream != null)
                stream.Close();
        }

        //file is not locked
        return false;
    }

    /// <summary>
    /// Keeps the object inactive during the import and passes the platform flags to GLTFComponent.
    /// It then reactivates the object and finishes setup through SetObjectValues.
    /// </summary>
    async Task LoadObjectAsync(GameObject furniGO)
    {
        furniGO.SetActive(false);
        furniGO.GetComponent<GLTFComponent>().isMobile = !LoadingManager.instance.m_IsDesktop;
        furniGO.GetComponent<GLTFComponent>().osType = LoadingManager.instance.osType;
        if (!isLocal)
        {
            await furniGO.GetComponent<GLTFComponent>().Load();
        }
        furniGO.SetActive(true);
        SetObjectValues(furniGO);
    }

    /// <summary>
    /// Puts the object on layer 11, or on layer 12 when it is technical. It computes its
    /// emplacement from world position and forward, passing a flag when the type list contains 255,
    /// then styles materials and initialises the behaviour. The 'Garbage' tag set first is replaced
    /// with 'Movable' by ApplayMatObj.
    /// </summary>
    void SetObjectValues(GameObject furniGO, bool cloned = false)
    {
        furniGO.tag = "Garbage";
        if (!furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo.technical)
            InputController.SetLayerOnAll(furniGO, 11);
        else
            InputController.SetLayerOnAll(furniGO, 12);
        FurnitureBehaviour tmpFurni = furniGO.GetComponent<FurnitureBehaviour>();
        tmpFurni.m_Emplacement = tmpFurni.GetEmplacement(tmpFurni.transform.position, tmpFurni.transform.forward, false, tmpFurni.m_ObjectInfo.m_TypeID.Contains(255));
        ApplayMatObj(furniGO, cloned);
        tmpFurni.SetVasqueRobinet(furniGO);
        tmpFurni.Init();
        StartCoroutine(tmpFurni.GetZoneMaterial());
    }

    /// <summary>
    /// Downloads one furniture GLB and writes it only if the file is still absent when the download
    /// ends, so a copy written meanwhile by another entry is kept. On error it only sets
    /// debugError.
    /// </summary>
    IEnumerator DownloadFurniture(string webPath, string file, string directory, GameObject furniGO)
    {
        string folder = System.IO.Path.Combine(Application.persistentDataPath, directory);
        string filePath = System.IO.Path.Combine(folder, file);
        string webUri = System.IO.Path.Combine(webPath, file);

        UnityWebRequest www = new UnityWebRequest(webUri);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SendWebRequest();
        while (!www.isDone)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }
        if (www.isNetworkError || www.isHttpError)
        {
            debugError.text = "Connection Error";
        }
        else
        {
            byte[] bytes = www.downloadHandler.data;
            if (!File.Exists(filePath))
            {
                File.WriteAllBytes(filePath, bytes);
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Asks the server whether renders are pending in this client's 360 folder. A reply of '0'
    /// enables the render button; any other reply disables it and labels the 360 button as in
    /// progress. While OnceUpdate is true the button is forced off, so it is enabled only after
    /// loading completes.
    /// </summary>
    IEnumerator Set360ButtonInteractivity()
    {
        CanvasManager.instance.m_Render.GetComponent<Button>().interactable = false;
        WWWForm form = new WWWForm();
        form.AddField("destinationPath", m_CurrentAppart.filePath + "360/uc" + ClientManager.instance.m_Client.id + "/");
        form.AddField("user", ClientManager.instance.m_Client.id);
        form.AddField("state", 0);
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_GetOngoingRenderPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            if (www.downloadHandler.text == "0")
            {
                CanvasManager.instance.m_Render.GetComponent<Button>().interactable = true;
            }
            else
            {
                CanvasManager.instance.m_360Button.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Rendus 360 en cours";
                CanvasManager.instance.m_Render.GetComponent<Button>().interactable = false;
            }
            if (OnceUpdate)
                CanvasManager.instance.m_Render.GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// Lists this client's finished 360 renders and builds one button per file. A reply of '[]' or
    /// 'false' disables the 360 button instead. The reply is split on commas, and each file name is
    /// taken between its first pair of double quotes, so names must contain neither.
    /// </summary>
    IEnumerator GetRender()
    {
        Tools.DeleteChildren(CanvasManager.instance.m_360ButtonParent);
        WWWForm form = new WWWForm();
        form.AddField("path", "../../../.." + m_CurrentAppart.filePath + "360/uc" + ClientManager.instance.m_Client.id + "/");
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_GetRenderPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            if (www.downloadHandler.text == "[]" || www.downloadHandler.text == "false")
            {
                CanvasManager.instance.m_360Button.GetComponent<Button>().interactable = false;
                CanvasManager.instance.m_360Button.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Aucun rendus 360 n'a ete lance";
                yield break;
            }
            CanvasManager.instance.m_360Button.GetComponent<Button>().interactable = true;
            CanvasManager.instance.m_360Button.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Mes rendus 360 pour cet appartement";
            List<string> allRenderName = new List<string>();
            string[] array = www.downloadHandler.text.Split(',');
            foreach (string item in array)
            {
                string[] array2 = item.Split('"');
                allRenderName.Add(array2[1]);
            }
            for (int i = 0; i < allRenderName.Count; i++)
            {
                GameObject resultButton = Instantiate(CanvasManager.instance.m_360ButtonPrefab, CanvasManager.instance.m_360ButtonParent.transform);
                TextMeshProUGUI resultText = resultButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                // The button text is the first '.'-piece with '_' turned into spaces and the first
                // letter capitalised, followed by fields 3/2/1 and 5:6 of the third '.'-piece
                // split on '_'. A name with fewer than three '.'-pieces, or fewer than seven
                // '_'-pieces overall or in that third piece, throws here.
                string[] resultRenderNameSplit1 = allRenderName[i].Split('.');
                string[] resultRenderNameSplit2 = allRenderName[i].Split('_');
                string[] resultRenderNameSplit3 = resultRenderNameSplit2[6].Split('.');
                string[] test = resultRenderNameSplit1[2].Split('_');
                resultText.text = Tools.ReformatCSVString(UppercaseFirst(resultRenderNameSplit1[0].Replace("_", " "))) + " " + test[3] + "/" + test[2] + "/" + test[1] + " " + test[5] + ":" + test[6];
                string currentRender = Tools.ReformatCSVString(allRenderName[i]);
                // Clicking closes the panel, loads the image onto the 360 sphere, switches from
                // orbit to FPS, hides the menus and the sun, and places the camera at height
                // 10000. ReturnFrom360 reverses this.
                resultButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    MIVATIXManager.instance.CloseMIVATIX();
                    StartCoroutine(Load360(m_AppartPath + "360/uc" + ClientManager.instance.m_Client.id, currentRender));
                    on360 = true;
                    CanvasManager.instance.SelectFooterButton(2);
                    if (InputController.instance.m_InputMode == InputController.InputMode.ORBIT)
                        InputController.instance.ChangeInputMode(InputController.InputMode.FPS, false);
                    InputController.instance.in360 = true;
                    CanvasManager.instance.m_FooterButton[0].transform.parent.parent.gameObject.SetActive(false);
                    CanvasManager.instance.m_RightMenu.gameObject.SetActive(false);
                    CanvasManager.instance.m_LeftMenu.gameObject.SetActive(false);
                    CanvasManager.instance.m_ReturnFrom360.SetActive(true);
                    LightManager.instance.m_Sunlight.gameObject.SetActive(false);
                    SetOrbitView(new Vector3(-0.1f, 10000, 0), new Vector3(0, 10000, 0));
                });
            }
            yield return 0;
        }
        yield return 0;
    }

    /// <summary>
    /// Reverses the 360 view: restores the sun, footer and side menus, hides the return button and
    /// goes back to orbit with footer button 0 selected.
    /// </summary>
    public void ReturnFrom360()
    {
        on360 = false;
        LightManager.instance.m_Sunlight.gameObject.SetActive(true);
        InputController.instance.in360 = false;
        CanvasManager.instance.m_FooterButton[0].transform.parent.parent.gameObject.SetActive(true);
        CanvasManager.instance.m_RightMenu.gameObject.SetActive(true);
        CanvasManager.instance.m_LeftMenu.gameObject.SetActive(true);
        CanvasManager.instance.m_ReturnFrom360.SetActive(false);
        InputController.instance.ChangeInputMode(InputController.InputMode.ORBIT, false);
        CanvasManager.instance.SelectFooterButton(0);
    }

    /// <summary>
    /// Caches each render under its file name in the apartment folder and applies the decoded
    /// texture to the 360 sphere.
    /// </summary>
    IEnumerator Load360(string serverpath, string name)
    {
        yield return StartCoroutine(DownloadFile(serverpath, name, "gestion/appartement/a" + idAppartement.ToString(), "", false));
        byte[] bytes = File.ReadAllBytes(System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("gestion/appartement/a" + idAppartement.ToString(), name)));
        bytes.ToString();
        Texture2D tex = null;
        tex = new Texture2D(1, 1, TextureFormat.RGBA32, false, false);
        tex.LoadImage(bytes);
        CanvasManager.instance.m_360RenderSphere.material.mainTexture = tex;
    }


    public void ButtonLaunchRender()
    {
        StartCoroutine(LaunchRender());
    }

    /// <summary>
    /// Reports the action, opens the render popup, and stops with a message when there is no 360
    /// viewpoint label. Otherwise, after three seconds, it prepares the scene, writes
    /// lastAppart.glb, restores the scene, and uploads the file under a timestamped name;
    /// UploadAppartFile then queues the render requests. Preparation moves inactive transforms and
    /// disabled renderers 10000 units down under m_RenderOutMesh, lowercases furniture names,
    /// forces the Standard shader and shifts texture offsets.
    /// </summary>
    public IEnumerator LaunchRender()
    {
        WWWForm form = new WWWForm();
        form.AddField("type", LoadingManager.instance.osType);
        form.AddField("label", "Rendu");
        form.AddField("promoteur_id", idPromoteur);
        form.AddField("program_id", idProgram);
        form.AddField("appart_id", idAppartement);
        StartCoroutine(Tools.SendRequest(LoadingManager.root + m_SendActivity, form, (string result) => { Debug.Log("Rendu"); }));
        MIVATIXManager.instance.CloseMIVATIX();
        CanvasManager.instance.m_Render.GetComponent<Button>().interactable = false;
        CanvasManager.instance.m_CloseRenderButton.SetActive(false);
        CanvasManager.instance.m_RenderPopup.SetActive(true);
        CanvasManager.SetText(CanvasManager.instance.m_RenderText, ((MIVATIXManager.instance.m_Texts.renderExport == "") ? "Sauvegarde de vos choix en cours.\nVeuillez patienter ..." : MIVATIXManager.instance.m_Texts.renderExport));
        if (CanvasManager.instance.m_Label360.transform.childCount <= 0) {
            CanvasManager.SetText(CanvasManager.instance.m_RenderText, ((MIVATIXManager.instance.m_Texts.renderNoView == "") ? "Aucun point de vue disponible.\nVeuillez-vous rapprocher du promoteur pour plus d'information." : MIVATIXManager.instance.m_Texts.renderNoView));
            CanvasManager.instance.m_CloseRenderButton.SetActive(true);
            CanvasManager.instance.m_Render.GetComponent<Button>().interactable = true;
            yield break;
        }
        yield return new WaitForSeconds(3);
        Transform[] admin = GetComponentsInChildren<Transform>(true);
        // tempAppart is emptied on each run, so lastAppart.glb is always the file just exported.
        CreateNewFolderInPDP("gestion", "tempAppart", true);
        List<HiddenTransform> hiddenTransfoms = new List<HiddenTransform>();
        List<HiddenRenderer> hiddenRenderers = new List<HiddenRenderer>();
        for (int i = 0; i < admin.Length; i++)
        {
            // Every transform is nudged 0.0001 along X, and the nudge is not undone afterwards.
            admin[i].localPosition = new Vector3(admin[i].localPosition.x + 0.0001f, admin[i].localPosition.y, admin[i].localPosition.z);
            if (!admin[i].gameObject.activeSelf)
            {
                hiddenTransfoms.Add(new HiddenTransform(admin[i], admin[i].parent));
                admin[i].position = new Vector3(admin[i].position.x, admin[i].position.y - 10000, admin[i].position.z);
                admin[i].parent = m_RenderOutMesh;
            }
        }
        // Names are saved in oldNames in traversal order and restored by the same index after
        // export.
        Transform[] objNull = m_ObjNull.GetComponentsInChildren<Transform>(true);
        List<string> oldNames = new List<string>();
        for (int i = 0; i < objNull.Length; i++)
        {
            oldNames.Add(objNull[i].gameObject.name);
            objNull[i].gameObject.name = objNull[i].gameObject.name.ToLower();
            objNull[i].localPosition = new Vector3(objNull[i].localPosition.x + 0.0001f, objNull[i].localPosition.y, objNull[i].localPosition.z);
            if (!objNull[i].gameObject.activeSelf)
            {
                hiddenTransfoms.Add(new HiddenTransform(objNull[i], objNull[i].parent));
                objNull[i].position = new Vector3(objNull[i].position.x, objNull[i].position.y - 10000, objNull[i].position.z);
                objNull[i].parent = m_RenderOutMesh;
            }
        }
        MeshRenderer[] rend = GetComponentsInChildren<MeshRenderer>(true);
        for (int n = 0; n < rend.Length; n++)
        {
            if (!rend[n].gameObject.name.Contains("verre") && !rend[n].gameObject.name.Contains("Verre"))
            {
                rend[n].material.name = rend[n].material.name;
                rend[n].material.shader = Shader.Find("Standard");
            }
            if (rend[n].gameObject.name.ToLower().Contains("sol") || rend[n].gameObject.name.ToLower().Contains("plinthe"))
            {
                // Floor and plinth textures shift by -0.32 in V and all others by 0.27. After
                // export every offset is set to (0, 0), whatever it was before.
                rend[n].material.mainTextureOffset = new Vector2(0, -0.32f);
            }
            else
            {
                rend[n].material.mainTextureOffset = new Vector2(0, 0.27f);
            }
            if (!rend[n].enabled)
            {
                hiddenRenderers.Add(new HiddenRenderer(rend[n].transform, rend[n].transform.parent));
                rend[n].transform.position = new Vector3(rend[n].transform.position.x, rend[n].transform.position.y - 10000, rend[n].transform.position.z);
                rend[n].transform.parent = m_RenderOutMesh;
            }
        }
        var options = new UnityGLTF.ExportOptions();
        // Both roots are shifted by -GetViewExtTar so the export origin sits at that target.
        // Afterwards they are set to zero rather than to their previous positions.
        transform.position -= m_CurrentAppart.GetViewExtTar();
        m_ObjNull.transform.position -= m_CurrentAppart.GetViewExtTar();
        var exporter = new GLTFSceneExporter(new Transform[] { transform, m_ObjNull.transform }, options);

        string[] split = m_AppartPath.Split(new char[] { '/' });
        string fileName = System.IO.Path.Combine(Application.persistentDataPath, "gestion/appartement/a" + idAppartement.ToString());
        exporter.SaveGLB(System.IO.Path.Combine(Application.persistentDataPath, "gestion/tempAppart"), "lastAppart");
        UnityEngine.Debug.Log("replace");
        transform.position = Vector3.zero;
        m_ObjNull.transform.position = Vector3.zero;
        for (int n = 0; n < hiddenTransfoms.Count; n++)
        {
            hiddenTransfoms[n]._me.position = new Vector3(hiddenTransfoms[n]._me.position.x, hiddenTransfoms[n]._me.position.y + 10000, hiddenTransfoms[n]._me.position.z);
            hiddenTransfoms[n]._me.parent = hiddenTransfoms[n]._Parent;
        }
        for (int n = 0; n < hiddenRenderers.Count; n++)
        {
            hiddenRenderers[n]._me.position = new Vector3(hiddenRenderers[n]._me.position.x, hiddenRenderers[n]._me.position.y + 10000, hiddenRenderers[n]._me.position.z);
            hiddenRenderers[n]._me.parent = hiddenRenderers[n]._Parent;
        }
        for (int n = 0; n < rend.Length; n++)
        {
            if (!rend[n].gameObject.name.Contains("verre") && !rend[n].gameObject.name.Contains("Verre"))
            {
                rend[n].material.shader = Shader.Find("Standard");
                // Material names are cut at their first '~'.
                rend[n].material.name = rend[n].material.name.Split('~')[0];
            }
            rend[n].material.mainTextureOffset = new Vector2(0, 0);
        }
        for (int n = 0; n < objNull.Length; n++)
        {
            objNull[n].gameObject.name = oldNames[n];
        }

        byte[] exportData = File.ReadAllBytes(System.IO.Path.Combine(Application.persistentDataPath, "gestion/tempAppart/lastAppart.glb"));
        // With InvariantCulture, DateTime.ToString gives 'MM/dd/yyyy HH:mm:ss', so the pieces join
        // as month_day_year_hour_minute_second. This suffix names the upload and later rebuilds
        // the model URL in each render request.
        string[] datetime = System.DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(' ');
        string[] date = datetime[0].Split('/');
        string[] time = datetime[1].Split(':');
        string remastered = date[0] + "_" + date[1] + "_" + date[2] + "_" + time[0] + "_" + time[1] + "_" + time[2];
        string newName = m_CurrentAppart.name.Replace(' ', '_');
        string webPath = "../../../../library/architecture/render/" + newName + "_" + remastered + ".glb";
        // The upload starts before the local copy below is written.
        StartCoroutine(UploadAppartFile(webPath, exportData, newName + "_" + remastered, remastered));

        // The second GLB comes from SaveGLBToByteArray after the scene has been restored, and is
        // saved as '{segment}appartFile.glb' in the apartment cache.
        File.WriteAllBytes(System.IO.Path.Combine(fileName, split[split.Length - 2] + "appartFile.glb"), exporter.SaveGLBToByteArray("Configurateur"));
    }

    /// <summary>
    /// Sends one request per child of m_Label360, recursing with renderIndex + 1 after each
    /// success. Once renderIndex reaches the child count, it refreshes the 360 state and shows the
    /// success text. A failed request ends the chain at that label.
    /// </summary>
    IEnumerator SendRenderRequest(int renderType, int renderIndex, bool toCenter, string appartName, string dateRemastered, Vector3 dir)
    {
        if (renderIndex >= CanvasManager.instance.m_Label360.transform.childCount)
        {
            StartCoroutine(Set360ButtonInteractivity());
            CanvasManager.SetText(CanvasManager.instance.m_RenderText, ((MIVATIXManager.instance.m_Texts.renderSuccess == "") ? "Requette envoyee.\nVos rendus seront visibles sur la page d'accueil une fois traites." : MIVATIXManager.instance.m_Texts.renderSuccess));
            CanvasManager.instance.m_CloseRenderButton.SetActive(true);
            yield break;
        }
        LabelComponent pointOfView = CanvasManager.instance.m_Label360.transform.GetChild(renderIndex).GetComponent<LabelComponent>();

        Vector3 tmpPos = pointOfView.transform.position;
        Vector3 view = pointOfView.transform.position;
        string floorName = m_CurrentAppart.name;
        var dirBuild = Tools.GetFloorName(pointOfView.m_Label.surfaceList);
        if (dirBuild != "")
            floorName = dirBuild;
        // dir is the offset applied to the exported model, so the viewpoints line up with the
        // shifted scene.
        tmpPos = tmpPos + dir;
        view = view + dir;

        // Unity (x, y, z) becomes (-x, -z, y) for the renderer. A viewpoint at (2, 1.5, 3) with
        // zero offset is sent as (-2, -3, 1.5), and the target is the same point.
        float posX = tmpPos.x * -1;
        float posY = tmpPos.z * -1;
        float posZ = tmpPos.y;
        float targetX = view.x * -1;
        float targetY = view.z * -1;
        float targetZ = view.y;

        string mail = ClientManager.instance.m_Client.mail;

        // The folder creation is started but not awaited before the request is posted.
        StartCoroutine(CreateServerFolder("../../../../" + m_CurrentAppart.filePath + "360/uc" + ClientManager.instance.m_Client.id));
        WWWForm form = new WWWForm();
        RenderRequest rr = new RenderRequest();
        rr.user = ClientManager.instance.m_Client.id;
        rr.mail = mail;
        rr.Ip = "255.255.255.255";
        rr.appartement = floorName;
        rr.state = 0;
        rr.model = LoadingManager.root + "library/architecture/render/" + appartName.Replace(' ', '_') + "_" + dateRemastered + ".glb";
        // renderType 1 gives 4096×2048 and any other value 2048×2048. UploadAppartFile passes 1.
        rr.width = renderType == 1 ? 4096 : 2048;
        rr.height = 2048;
        rr.posX = posX;
        rr.posY = posY;
        rr.posZ = posZ;
        rr.targetX = targetX;
        rr.targetY = targetY;
        rr.targetZ = targetZ;
        rr.renderType = renderType;
        rr.destinationPath = m_CurrentAppart.filePath + "360/uc" + ClientManager.instance.m_Client.id + "/";
        rr.enviroOrientation = m_CurrentAppart.enviroOrientation;
        // The whole request is serialized with JsonUtility into a single 'data' form field.
        form.AddField("data", JsonUtility.ToJson(rr));
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_SendRenderRequestPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            StartCoroutine(SendRenderRequest(renderType, renderIndex + 1, toCenter, appartName, dateRemastered, dir));
            yield return 0;
        }
        yield return 0;
    }

    /// <summary>
    /// Posts the GLB as binary field 'source' with its destination path. On success it starts the
    /// render request chain at index 0, using the offset -GetViewExtTar. Errors are only logged.
    /// </summary>
    IEnumerator UploadAppartFile(string destination, byte[] file, string name, string remastered)
    {
        CanvasManager.SetText(CanvasManager.instance.m_RenderText, ((MIVATIXManager.instance.m_Texts.renderSendRequest == "") ? "Envois de vos choix au serveur de rendu en cours.\nVeuillez patienter ..." : MIVATIXManager.instance.m_Texts.renderSendRequest));
        WWWForm form = new WWWForm();
        print(file.Length);
        form.AddField("dest", destination);
        form.AddBinaryData("source", file, name);
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UploadFilePhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string newName = m_CurrentAppart.name;
            newName = newName.Replace(' ', '_');
            CanvasManager.instance.m_RenderText.text = "Creation des points de vues en cours.\nVeuillez patienter ...";
            StartCoroutine(SendRenderRequest(1, 0, true, newName, remastered, Vector3.zero - m_CurrentAppart.GetViewExtTar()));
            yield return 0;
        }
        yield return 0;
    }

    /// <summary>
    /// Asks the server to create the given folder. Errors are only logged.
    /// </summary>
    IEnumerator CreateServerFolder(string path)
    {
        WWWForm form = new WWWForm();
        form.AddField("path", path);
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_CreateFolderPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            yield return 0;
        }
    }

    /// <summary>
    /// In remote mode this destroys the imported apartment and all groups and furniture. In every
    /// mode it empties the label parents and lists, resets m_CountLoaded and writes FPS straight
    /// into m_InputMode without calling ChangeInputMode. labelLoaded is reset separately by
    /// SetCurrentAppartement.
    /// </summary>
    private void ClearAll()
    {
        if (!isLocal)
        {
            Tools.DeleteChildren(gameObject);
            Tools.DeleteChildren(m_ObjNull);
        }
        Tools.DeleteChildren(CanvasManager.instance.m_LabelSol);
        Tools.DeleteChildren(CanvasManager.instance.m_LabelPeinture);
        Tools.DeleteChildren(CanvasManager.instance.m_LabelPlinthe);
        Tools.DeleteChildren(CanvasManager.instance.m_LabelAutre);
        Tools.DeleteChildren(CanvasManager.instance.m_LabelBaignoireDouche);
        Tools.DeleteChildren(CanvasManager.instance.m_LabelElectrique);
        Tools.DeleteChildren(CanvasManager.instance.m_LabelSalleDeBain);
        Tools.DeleteChildren(CanvasManager.instance.m_Label360);
        Tools.DeleteChildren(CanvasManager.instance.m_LabelInfo);
        Tools.DeleteChildren(CanvasManager.instance.m_LabelFaience);
        Tools.DeleteChildren(CanvasManager.instance.m_LabelCamera);
        m_FurnitureToHide.Clear();
        plafonds.Clear();
        m_AllFurniGO.Clear();
        MaterialManager.instance.matDives.Clear();
        ObjectManager.instance.m_ObjectsInfo.Clear();
        m_CountLoaded = 0;
        InputController.instance.m_InputMode = InputController.InputMode.FPS;
    }

    #region Static Functions

    /// <summary>
    /// Converts radians to degrees, negates Y and Z, and composes Z·Y·X, so the X rotation is
    /// applied first. For example, (0, π/2, 0) becomes a -90° turn about Unity's up axis.
    /// </summary>
    public static Quaternion ConvertTHREEToUnity(Vector3 rot)
    {
        Vector3 eulerFromMatrix = new Vector3(rot.x * Mathf.Rad2Deg, -rot.y * Mathf.Rad2Deg, -rot.z * Mathf.Rad2Deg);

        var rotX = Quaternion.AngleAxis(eulerFromMatrix.x, Vector3.right);
        var rotY = Quaternion.AngleAxis(eulerFromMatrix.y, Vector3.up);
        var rotZ = Quaternion.AngleAxis(eulerFromMatrix.z, Vector3.forward);
        return rotZ * rotY * rotX;
    }

    /// <summary>
    /// Modifies and returns the same Material object, so every renderer sharing it changes too.
    /// 'Blend' is configured exactly like 'Fade', and an unknown mode leaves the material
    /// untouched. _ZWrite receives the BlendMode values One (1) and Zero (0) as on and off.
    /// </summary>
    public static Material SetupMaterialWithBlendMode(Material material, string blendMode)
    {
        Material newmat = material;
        switch (blendMode)
        {
            case "Opaque":
                newmat.SetFloat("_Mode", (int)StandardShaderUtils.BlendMode.Opaque);
                newmat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                newmat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                newmat.SetInt("_ZWrite", (int)UnityEngine.Rendering.BlendMode.One);
                newmat.DisableKeyword("_ALPHATEST_ON");
                newmat.DisableKeyword("_ALPHABLEND_ON");
                newmat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // A render queue of -1 makes the material use its shader's own queue.
                newmat.renderQueue = -1;
                break;
            case "Cutout":
                newmat.SetFloat("_Mode", (int)StandardShaderUtils.BlendMode.Cutout);
                newmat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                newmat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                newmat.SetInt("_ZWrite", (int)UnityEngine.Rendering.BlendMode.One);
                newmat.EnableKeyword("_ALPHATEST_ON");
                newmat.DisableKeyword("_ALPHABLEND_ON");
                newmat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                newmat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.AlphaTest;
                break;
            case "Fade":
                newmat.SetFloat("_Mode", (int)StandardShaderUtils.BlendMode.Fade);
                newmat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                newmat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                newmat.SetInt("_ZWrite", (int)UnityEngine.Rendering.BlendMode.Zero);
                newmat.DisableKeyword("_ALPHATEST_ON");
                newmat.EnableKeyword("_ALPHABLEND_ON");
                newmat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                newmat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                break;
            case "Transparent":
                newmat.SetFloat("_Mode", (int)StandardShaderUtils.BlendMode.Transparent);
                newmat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                newmat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                newmat.SetInt("_ZWrite", (int)UnityEngine.Rendering.BlendMode.Zero);
                newmat.DisableKeyword("_ALPHATEST_ON");
                newmat.DisableKeyword("_ALPHABLEND_ON");
                newmat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                newmat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                break;
            case "Blend":
                newmat.SetFloat("_Mode", (int)StandardShaderUtils.BlendMode.Fade);
                newmat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                newmat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                newmat.SetInt("_ZWrite", (int)UnityEngine.Rendering.BlendMode.Zero);
                newmat.DisableKeyword("_ALPHATEST_ON");
                newmat.EnableKeyword("_ALPHABLEND_ON");
                newmat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                newmat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                break;
        }
        return newmat;
    }

    /// <summary>
    /// Builds the path under persistentDataPath and calls Directory.Delete recursively only when
    /// File.Exists reports that path.
    /// </summary>
    public static void DeleteFile(string directoryFromPersistent)
    {
        string folder = System.IO.Path.Combine(Application.persistentDataPath, directoryFromPersistent);
        if (File.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Deletes the folder with its contents and recreates it empty. Directory.Delete throws
    /// DirectoryNotFoundException when the folder is missing.
    /// </summary>
    public static void ResetCache(string directoryFromPersistent, string file)
    {
        string folder = System.IO.Path.Combine(Application.persistentDataPath, directoryFromPersistent);
        Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
    }

    /// <summary>
    /// Same reset as ResetCache, followed by a forced reload of the current apartment.
    /// </summary>
    public void ResetCacheReload(string directoryFromPersistent, string file)
    {
        string folder = System.IO.Path.Combine(Application.persistentDataPath, directoryFromPersistent);
        Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
        SetCurrentAppartement(m_CurrentAppartIndex, true, true);
    }

    /// <summary>
    /// Ensures persistentDataPath/directoryFromPersistent/file exists; CreateDirectory also builds
    /// missing parent folders. With erase true, an existing folder is emptied by deleting and
    /// recreating it.
    /// </summary>
    public static void CreateNewFolderInPDP(string directoryFromPersistent, string file, bool erase = false)
    {
        string folder = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine(directoryFromPersistent, file));
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        else
        {
            if (erase)
            {
                Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
            }
        }
    }
    #endregion

    /// <summary>
    /// Takes the text between the first '[' and the next ']', and splits it on '},{'. The first
    /// piece loses its closing brace and the last its opening one; callers re-add them. '[]' yields
    /// one empty string, and text without '[' throws. Element values must not contain '[', ']' or
    /// '},{'.
    /// </summary>
    public static string[] ClearArrayForDeserialize(string requestText)
    {
        var split = requestText.Split('[')[1].Split(']');
        string[] split2 = new string[] { "},{" };
        return split[0].Split(split2, System.StringSplitOptions.None);
    }

    /// <summary>
    /// Returns null when the text has no '[{'. Otherwise it takes the text up to the next '}]' and
    /// splits on '},{', so every piece lacks both outer braces: '[{"a":1},{"a":2}]' gives '"a":1'
    /// and '"a":2'.
    /// </summary>
    public static string[] ClearArrayForDeserializeLabel(string requestText)
    {
        string[] split0 = new string[] { "[{" };
        var split1 = requestText.Split(split0, System.StringSplitOptions.None);
        if (split1.Length <= 1)
        {
            return null;
        }
        string[] split = new string[] { "}]" };
        var split2 = split1[1].Split(split, System.StringSplitOptions.None);
        string[] split3 = new[] { "},{" };
        return split2[0].Split(split3, System.StringSplitOptions.None);
    }

    /// <summary>
    /// Takes three.js XYZ Euler angles in radians, negates X and Z, and builds the three.js
    /// rotation matrix. It then negates the terms linking the Z axis to X and Y (m02, m12, m20,
    /// m21) and reads the result back as a quaternion, returning Unity Euler angles in degrees.
    /// Zero input gives the identity and so (0, 0, 0).
    /// </summary>
    public static Vector3 ConvertThreejsEulerToUnity(Vector3 eulerThreejs)
    {
        eulerThreejs.x *= -1;
        eulerThreejs.z *= -1;

        var matrix = CreateRotationalMatrixThreejs(ref eulerThreejs);

        matrix.m02 *= -1;
        matrix.m12 *= -1;
        matrix.m20 *= -1;
        matrix.m21 *= -1;

        Quaternion rotation = ExtractRotationFromMatrix(ref matrix);
        return rotation.eulerAngles;
    }

    /// <summary>
    /// Builds the three.js rotation matrix for XYZ order from angles in radians. Only the 3×3
    /// rotation and m33 are set, so the translation is zero. The ref argument is only read.
    /// </summary>
    private static Matrix4x4 CreateRotationalMatrixThreejs(ref Vector3 eulerThreejs)
    {
        float cosine_x = Mathf.Cos(eulerThreejs.x);
        float cosine_y = Mathf.Cos(eulerThreejs.y);
        float cosine_z = Mathf.Cos(eulerThreejs.z);
        float sine_x = Mathf.Sin(eulerThreejs.x);
        float sine_y = Mathf.Sin(eulerThreejs.y);
        float sine_z = Mathf.Sin(eulerThreejs.z);

        Matrix4x4 result = new Matrix4x4()
        {
            m00 = cosine_y * cosine_z,
            m01 = -cosine_y * sine_z,
            m02 = sine_y,

            m10 = cosine_x * sine_z + cosine_z * sine_x * sine_y,
            m11 = cosine_x * cosine_z - sine_x * sine_y * sine_z,
            m12 = -cosine_y * sine_x,

            m20 = sine_x * sine_z - cosine_x * cosine_z * sine_y,
            m21 = cosine_z * sine_x + cosine_x * sine_y * sine_z,
            m22 = cosine_x * cosine_y,

            m33 = 1
        };

        return result;
    }

    /// <summary>
    /// Uses the third column as forward and the second as up, then calls LookRotation, which
    /// orthonormalises up against forward. The identity matrix gives the identity quaternion.
    /// </summary>
    public static Quaternion ExtractRotationFromMatrix(ref Matrix4x4 matrix)
    {
        Vector3 forward;
        forward.x = matrix.m02;
        forward.y = matrix.m12;
        forward.z = matrix.m22;

        Vector3 upwards;
        upwards.x = matrix.m01;
        upwards.y = matrix.m11;
        upwards.z = matrix.m21;

        return Quaternion.LookRotation(forward, upwards);
    }

    /// <summary>
    /// value must carry a Toggle; the head light follows its isOn state.
    /// </summary>
    public void ToggleHeadLight(GameObject value)
    {
        m_HeadLight.SetActive(value.GetComponent<Toggle>().isOn);
    }

    /// <summary>
    /// Returns empty for null or empty input and capitalises only the first character, so 'salon
    /// double' becomes 'Salon double'.
    /// </summary>
    private string UppercaseFirst(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
        char[] chars = s.ToCharArray();
        chars[0] = char.ToUpper(chars[0]);
        return new string(chars);
    }

    /// <summary>
    /// Runs Tools.SendRequest on this component's coroutine runner. callback must not be null,
    /// since it is invoked without a check.
    /// </summary>
    public void Request(string URL, WWWForm param, System.Action<string> callback)
    {
        StartCoroutine(Tools.SendRequest(URL, param, (string state) => { callback.Invoke(state); }));
    }

    /// <summary>
    /// The response is parsed as a single JSON object. On success the CRM return button is hidden,
    /// and both the static and instance fields receive the result.
    /// </summary>
    public IEnumerator GetProgramInfo()
    {
        WWWForm form5 = new WWWForm();
        form5.AddField("wantedId", idProgram.ToString());
        UnityWebRequest www5 = UnityWebRequest.Post(LoadingManager.root + m_ReadProgramPhp, form5);
        www5.downloadHandler = new DownloadHandlerBuffer();
        yield return www5.SendWebRequest();
        if (www5.isNetworkError || www5.isHttpError)
        {
            Debug.Log(www5.error);
        }
        else
        {
            CanvasManager.instance.m_ReturnCRMButton.gameObject.SetActive(false);
            m_ProgramInfo = JsonUtility.FromJson<ProgramInfo>(www5.downloadHandler.text);
            program = m_ProgramInfo;
        }

    }

    /// <summary>
    /// Posts the building id and parses the response as a single BuildingInfo JSON object into the
    /// static field. Errors are only logged.
    /// </summary>
    public IEnumerator GetBuildingInfo()
    {
        WWWForm form5 = new WWWForm();
        form5.AddField("wantedId", idBuilding.ToString());
        UnityWebRequest www5 = UnityWebRequest.Post(LoadingManager.root + m_ReadBuildingPhp, form5);
        www5.downloadHandler = new DownloadHandlerBuffer();
        yield return www5.SendWebRequest();
        if (www5.isNetworkError || www5.isHttpError)
        {
            Debug.Log(www5.error);
        }
        else
        {
            Debug.Log(www5.downloadHandler.text);
            m_BuildingInfo = JsonUtility.FromJson<BuildingInfo>(www5.downloadHandler.text);
        }

    }
}
