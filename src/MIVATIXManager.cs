/*
 * Singleton Unity component that coordinates the per-category modification modules held in
 * m_MIVATIXList for the displayed apartment. It loads each category's record, dates and enabled
 * flags from server PHP endpoints, builds the calendar and project-summary entries, and routes
 * open, close, label and ready calls to the module whose tag or TypeMIVATIX matches.
 * GetLimitationsAndPrices runs its requests one after another: custom titles, limitations,
 * catalogue (then one request per catalogue object), texts, prices and partition prices. Global
 * modifications are cached in m_GlobalModifications, filled on Start and after ClearMIVATIX, and
 * kept in step with the server by the update and delete coroutines. Electric and plumbing
 * placement passes state between calls through m_NextCreationType and m_NextSurfaceHit:
 * CreateNewObject sets the type, CreateNewObjectOfType stores the clicked hit and spawns, and
 * PositionNewObject reads both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using DG.Tweening;

using static CanvasManager;
using static ClientManager;
using static LoadingManager;
using static DiveEnum;

using CameraMode = LoadingManager.CameraMode;

using Button = UnityEngine.UI.Button;
using Slider = UnityEngine.UI.Slider;


using GLTF;
using GLTF.Extensions;
using UnityGLTF;
using UnityGLTF.Extensions;
using Light = UnityEngine.Light;
using Random = UnityEngine.Random;
using elronor;

/// <summary>
/// Other scripts reach this component through the static instance field rather than through scene
/// references.
/// </summary>
public class MIVATIXManager : MonoBehaviour
{
    /// <summary>
    /// Assigned by the first Awake that finds it null; a second component in the scene leaves it
    /// unchanged, so static callers keep reaching the first one.
    /// </summary>
    public static MIVATIXManager instance;
    

    // PHP files
    private readonly string m_ReadLimitationPhp = "library/phps/unity/MIVATIX/ReadMIVATIXLimitations.php";
    /// <summary>
    /// These endpoint paths are relative; each request appends one to the statically imported root
    /// before posting.
    /// </summary>
    private readonly string m_ReadPricePhp = "library/phps/unity/MIVATIX/ReadMIVATIXPrices.php";
    private readonly string m_ReadCloisonnementPricePhp = "library/phps/unity/MIVATIX/ReadMIVATIXCloisonnementPrices.php";
    private readonly string m_ReadTextPhp = "library/phps/unity/MIVATIX/ReadMIVATIXText.php";
    private readonly string m_ReadCataloguePhp = "library/phps/unity/MIVATIX/ReadMIVATIXCatalogue.php";
    /// <summary>
    /// Posted by GetMIVATIXByAppartement with an apt_id field; its JSON response replaces
    /// m_ListMIVATIX as a whole.
    /// </summary>
    private readonly string m_ReadTMASPhp = "library/phps/unity/MIVATIX/GetAllCurrentMIVATIX.php";
    private readonly string m_UpdateGlobalModifPhp = "library/phps/unity/MIVATIX/UpdateGlobalModification.php";
    /// <summary>
    /// Read by GetGlobalModificationList, which sends the displayed apartment overview's mivatix_id
    /// as wantedId.
    /// </summary>
    private readonly string m_GetGlobalModifPhp = "library/phps/unity/MIVATIX/GetGlobalModifications.php";
    private readonly string m_DeleteGlobalModifPhp = "library/phps/unity/MIVATIX/DeleteGlobalModification.php";
    private readonly string m_GetCustomTitlePhp = "library/phps/unity/MIVATIX/GetCustomTitle.php";
    /// <summary>
    /// Shared object lookup used by GetObject, once per catalogue id.
    /// </summary>
    private readonly string m_ReadObjectPhp = "library/phps/unity/appartement/GetObjectID.php";
    /// <summary>
    /// Receives the paired ids_switch[] and ids[] arrays built by SendRequestGroupOfModification.
    /// </summary>
    private readonly string m_SendRequestGroupPhp = "library/phps/unity/MIVATIX/SendRequestMIVATIXGroup.php";

    // Classes
    // 0: electrique
    // 1: solrevetement
    // 2: murpeinture
    // 3: salledebain
    // 4: plinthes
    // 5: cuisine
    // 6: portes
    // 7: plomberie
    // 8: cloison
    // 9: fauxplafond
    // 10: couleur
    // 11: menuiserie
    public List<MIVATIXParent> m_MIVATIXList = new List<MIVATIXParent>();

    // Lists
    public List<LabelComponent> m_LabelMaterialList = new List<LabelComponent>();
    /// <summary>
    /// Serialized so its entries can be set in the Inspector.
    /// </summary>
    [SerializeField] public List<ObjectListIteration> m_ObjectListIteration = new List<ObjectListIteration>();
    [SerializeField] public List<ObjectMenuiserieIteration> m_ObjectMenuiserieIteration = new List<ObjectMenuiserieIteration>();
    /// <summary>
    /// Emptied by ClearMIVATIX along with the material labels and the global modifications.
    /// </summary>
    public List<LabelComponent> m_CustomLabel = new List<LabelComponent>();
    /// <summary>
    /// Local cache of server global modifications. GetGlobalModificationList appends to it without
    /// clearing, so ClearMIVATIX clears it before fetching again; otherwise each entry would appear
    /// twice and the per-type price sums would double.
    /// </summary>
    public List<GlobalModification> m_GlobalModifications = new List<GlobalModification>();

    // MIVATIX graphical
    public int m_CurrentOverview;
    /// <summary>
    /// Indexed by the integer value of TypeMIVATIX in UniqueRefreshMIVATIX, so it needs one entry
    /// per refreshed category, in enum order.
    /// </summary>
    public GameObject[] mivatixExpiredTooltip;
    /// <summary>
    /// Opaque white, used as the normal button colour for every state except 3.
    /// </summary>
    private Color normalZero = new Color(1f, 1f, 1f, 1f);
    /// <summary>
    /// Red-tinted normal colour used only for state 3.
    /// </summary>
    private Color normalRefuse = new Color(1f, 0.5f, 0.5f, 1f);
    /// <summary>
    /// Half grey and half transparent; the disabled colour for every state except 2.
    /// </summary>
    private Color disableOne = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    /// <summary>
    /// Green disabled colour used only for state 2.
    /// </summary>
    private Color disableAccept = new Color(0.5f, 1f, 0.5f, 1f);
    /// <summary>
    /// The channels are 0-255 values scaled to Unity's 0-1 range: 98/255 ≈ 0.384, 160/255 ≈ 0.627,
    /// 173/255 ≈ 0.678.
    /// </summary>
    private Color roundBaseColor = new Color(98f / 255f, 160f / 255f, 173f / 255f, 1f);

    // MIVATIX
    public MIVATIXLimitation m_Limitations;
    /// <summary>
    /// Filled from the custom title response only when that response is not the literal "[]".
    /// </summary>
    public CustomOption[] m_Options;
    /// <summary>
    /// Replaced by the fifth request of GetLimitationsAndPrices; it keeps its previous value when
    /// that request fails.
    /// </summary>
    public MIVATIXPrice m_Prices;
    public MIVATIXPriceCloisonnement m_CloisonnementPrices;
    /// <summary>
    /// Its contact and renderValidate texts are pushed into canvas fields right after parsing.
    /// </summary>
    public MIVATIXText m_Texts;
    /// <summary>
    /// Holds, for each category, an id list from the server and an object list that GetObject fills
    /// one id at a time.
    /// </summary>
    public MIVATIXCatalogue m_Catalogue;
    /// <summary>
    /// Per-category server record (dates, state, id). GetMIVATIXByType and GetMIVATIXObjectByTag
    /// read fields from it, so they return stale records until GetMIVATIXByAppartement replaces it.
    /// </summary>
    public MIVATIXList m_ListMIVATIX;
    /// <summary>
    /// Starts at Count, and both OpenMIVATIX overloads reset it to Count before opening a module.
    /// </summary>
    public TypeMIVATIX mivatix_active = TypeMIVATIX.Count;

    /* 
    * MIVATIX custom import 
    */
    public GameObject m_OnImportObject;

    /*
    * Manage electric
    */
    public int m_NextCreationType;
    /// <summary>
    /// Written by CreateNewObjectOfType before it spawns anything, then read by PositionNewObject
    /// for the placement point and normal.
    /// </summary>
    public RaycastHit m_NextSurfaceHit;
    /// <summary>
    /// Initialised once a new category list has been applied in GetMIVATIXByAppartement.
    /// </summary>
    public Calendar calendar;
    /// <summary>
    /// When set and holding surfaces while the electric module is active, new electric objects can
    /// only be created on those surfaces.
    /// </summary>
    public LabelComponent m_ElecLabel;
    /// <summary>
    /// Lazily built cache of the per-category enabled bits. GetMIVATIXByAppartement sets it back to
    /// null so the next MIVATIXEnable call rebuilds it from the current overview.
    /// </summary>
    public bool[] mivatixEnable;

    /*
    * MIVATIX instantiated elements
    */
    public GameObject m_MPPrefab;
    /// <summary>
    /// When null, RefreshButtonMIVATIX returns before touching anything.
    /// </summary>
    public Transform m_MPParent;
    /// <summary>
    /// Calendar entry prefab; one copy is made per category on each refresh, under m_CParent.
    /// </summary>
    public GameObject m_CPrefab;
    /// <summary>
    /// SortDateElement reorders the children of this transform by deadline.
    /// </summary>
    public Transform m_CParent;

    /// <summary>
    /// Handed to every instantiated calendar entry, so all entries share this one calendar.
    /// </summary>
    public Calendar m_Calendar;

    public bool m_CloisonIsLoaded;

    /// <summary>
    /// Returns the record field for a category; Custom, Option, Count and any other value give
    /// null.
    /// </summary>
    public MIVATIX GetMIVATIXByType(TypeMIVATIX type)
    {
        switch (type)
        {
            case TypeMIVATIX.Elec:
                return m_ListMIVATIX.elec;
            case TypeMIVATIX.Sol:
                return m_ListMIVATIX.sol;
            case TypeMIVATIX.Mur:
                return m_ListMIVATIX.mur;
            case TypeMIVATIX.Sdb:
                return m_ListMIVATIX.sdb;
            case TypeMIVATIX.Plin:
                return m_ListMIVATIX.plinthe;
            case TypeMIVATIX.Cuis:
                return m_ListMIVATIX.cuisine;
            case TypeMIVATIX.Pte:
                return m_ListMIVATIX.porte;
            case TypeMIVATIX.Plom:
                return m_ListMIVATIX.plomberie;
            case TypeMIVATIX.Cloi:
                return m_ListMIVATIX.cloison;
            case TypeMIVATIX.Plaf:
                return m_ListMIVATIX.plafond;
            case TypeMIVATIX.Color:
                return m_ListMIVATIX.couleur;
            case TypeMIVATIX.Menui:
                return m_ListMIVATIX.menuiserie;
            default:
                return null;
        }
    }
    /// <summary>
    /// Only the first instance claims the singleton; a later one stays alive but cannot be reached
    /// through instance.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }



    // Start is called before the first frame update
    void Start()
    {
        // First fetch of global modifications. It indexes the client's overview list with
        // m_DisplayedAppartement, so ClientManager must already have a client and a displayed
        // apartment when this component starts.
        StartCoroutine(GetGlobalModificationList());
    }

    // Update is called once per frame
    void Update()
    {
    }
    /// <summary>
    /// Unpacks the overview's mivatix_enable bit field into 12 flags, with bit i becoming entry i.
    /// For example, a value of 5 (binary 101) gives entries 0 and 2 true and all others false. Bits
    /// above 11 are ignored. The result is cached until mivatixEnable is set back to null.
    /// </summary>
    public bool[] MIVATIXEnable()
    {
        if (mivatixEnable == null)
        {
            // The overview belongs to the apartment displayed when the cache is first built;
            // changing the displayed apartment without clearing mivatixEnable keeps the old flags.
            MIVATIXOverview currAppOv = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement];
            mivatixEnable = new bool[] {
                (bool)((currAppOv.mivatix_enable >> 0 & 1) == 1), (bool)((currAppOv.mivatix_enable >> 1 & 1) == 1), (bool)((currAppOv.mivatix_enable >> 2 & 1) == 1),
                (bool)((currAppOv.mivatix_enable >> 3 & 1) == 1), (bool)((currAppOv.mivatix_enable >> 4 & 1) == 1), (bool)((currAppOv.mivatix_enable >> 5 & 1) == 1),
                (bool)((currAppOv.mivatix_enable >> 6 & 1) == 1), (bool)((currAppOv.mivatix_enable >> 7 & 1) == 1), (bool)((currAppOv.mivatix_enable >> 8 & 1) == 1),
                (bool)((currAppOv.mivatix_enable >> 9 & 1) == 1), (bool)((currAppOv.mivatix_enable >> 10 & 1) == 1), (bool)((currAppOv.mivatix_enable >> 11 & 1) == 1),
            };
        }
        // Callers index this array with (int)TypeMIVATIX, so the enum order must match the bit
        // order.
        return mivatixEnable;
    }
    /// <summary>
    /// Clears each module's running total and resets its landscape and portrait price labels to "+0
    /// " followed by the current apartment's currency. Null slots and missing labels are skipped.
    /// </summary>
    public void ResetMIVATIXPrices()
    {
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            m_MIVATIXList[i].m_TotalPrice = 0;
            if (m_MIVATIXList[i].m_MyProjectTextPrice != null)
                m_MIVATIXList[i].m_MyProjectTextPrice.text = "+0 " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
            if (m_MIVATIXList[i].m_MyProjectPricePortrait != null)
                m_MIVATIXList[i].m_MyProjectPricePortrait.text = "+0 " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        }
    }

    /// <summary>
    /// Rebuilds the display for one category. It copies the record's start and end dates into the
    /// matching module and derives date validity and the enabled flag, then creates one calendar
    /// entry and one project entry, each hidden when the category is disabled. Finally it sets the
    /// expired tooltip and the button's active state from the deadline and the record state.
    /// </summary>
    private void UniqueRefreshMIVATIX(TypeMIVATIX _type, MIVATIX _mivatix, GameObject _MIVATIXButton, bool _first, bool forceFirst = false)
    {
        // Captured once so that the validity test, the calendar button flag and the tooltip all
        // compare against the same instant.
        System.DateTime now = System.DateTime.Now;

        // The enum's integer value indexes both the enabled flags and mivatixExpiredTooltip.
        int mivatix_enable_value = (int)_type;

        ButtonInteractive button = _MIVATIXButton.GetComponent<ButtonInteractive>();

        MIVATIXParent _mivatixP = GetMIVATIXParentByType(_type);

        if (_mivatixP != null)
        {
            // Convert.ToDateTime parses the server strings with the current culture; a string it
            // cannot parse throws FormatException and stops the refresh part way.
            _mivatixP.m_StartDate = Convert.ToDateTime(_mivatix.dateStart);
            _mivatixP.m_EndDate = Convert.ToDateTime(_mivatix.dateLimit);

            // The start is inclusive and the end exclusive: when now equals the end date exactly,
            // the category is already invalid. SendRequestGroupOfModification only sends
            // categories where this and isActivateInManager are both true.
            _mivatixP.isDateValid = (now.Ticks >= _mivatixP.m_StartDate.Ticks && now.Ticks < _mivatixP.m_EndDate.Ticks);
            _mivatixP.isActivateInManager = MIVATIXEnable()[mivatix_enable_value];
        }

        if (m_CPrefab != null)
        {
            GameObject objectMIVATIX = Instantiate(m_CPrefab, m_CParent);
            objectMIVATIX.SetActive(MIVATIXEnable()[mivatix_enable_value]);

            CalendarElement calendarObject = objectMIVATIX.GetComponent<CalendarElement>();
            // The entry's date is set to the deadline and its start to the start date before
            // SetDate shows the deadline.
            calendarObject.m_CalendarScript.m_Calendar = m_Calendar;
            calendarObject.m_CalendarScript.dateTime = Convert.ToDateTime(_mivatix.dateLimit);
            calendarObject.m_CalendarScript.startDateTime = Convert.ToDateTime(_mivatix.dateStart);
            calendarObject.m_CalendarScript.SetDate(calendarObject.m_CalendarScript.dateTime);

            // True only while the deadline is strictly in the future. At the exact deadline this
            // is false and the tooltip below stays hidden, because neither strict comparison
            // holds.
            button.SetMivatixDate(calendarObject.m_CalendarScript.dateTime.Ticks > now.Ticks);
            calendarObject.Init(_type);
        }

        if (m_MPPrefab != null)
        {
            GameObject objectMIVATIX = Instantiate(m_MPPrefab, m_MPParent);
            objectMIVATIX.SetActive(MIVATIXEnable()[mivatix_enable_value]);

            // The project entry is made interactable before its colours are set from the record
            // state.
            SetInteractableButton(objectMIVATIX, true);
            // The colours follow the record state through ChangeColorByState, which expects the
            // prefab's child hierarchy.
            ChangeColorByState(objectMIVATIX.GetComponent<Button>(), _mivatix.state);

            MyProjectElement myProjectObject = objectMIVATIX.GetComponent<MyProjectElement>();
            myProjectObject.Init(_type);
        }

        // The deadline is compared in ticks; a deadline earlier than now shows this category's
        // expired tooltip and hides it otherwise.
        if (Convert.ToDateTime(_mivatix.dateLimit).Ticks < now.Ticks)
        {
            mivatixExpiredTooltip[mivatix_enable_value].SetActive(true);
        }
        else
        {
            mivatixExpiredTooltip[mivatix_enable_value].SetActive(false);
        }

        if (button)
        {
            // The button stays active unless the state is 1 or 2; state 0, state 3 and any other
            // value leave it active.
            button.SetMivatixActive((_mivatix.state == 1 || _mivatix.state == 2) ? false : true);
        }
    }

    /// <summary>
    /// Clears and rebuilds every calendar and project entry, relinks each module to its record,
    /// sorts the calendar entries by deadline, and refreshes the project entries.
    /// SendRequestGroupOfModification calls it after a successful send, so the new state 1 reaches
    /// the buttons' colours and active flags.
    /// </summary>
    public void RefreshButtonMIVATIX(bool first)
    {
        DateTime now = System.DateTime.Now;

        if (m_MPParent != null)
        {
            // Old entries are removed through Tools before new ones are made below. m_CParent is
            // cleared in this same branch, so it has to be set whenever m_MPParent is.
            Tools.DeleteChildrenType(m_MPParent.gameObject, 0, Type.GetType("MyProjectElement"));
            Tools.DeleteChildren(m_CParent.gameObject, 0, "");
        }
        else
        {
            return;
        }

        // Relinks each module to the record from the current m_ListMIVATIX by its tag.
        // SendRequestGroupOfModification later reads the id and writes the state through this
        // link.
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            m_MIVATIXList[i].m_MIVATIXObject = GetMIVATIXObjectByTag(m_MIVATIXList[i].m_MIVATIXType);
        }

        // These calls create the project entries in this fixed order; only the calendar entries
        // are re-sorted afterwards.
        UniqueRefreshMIVATIX(TypeMIVATIX.Elec, m_ListMIVATIX.elec, CanvasManager.instance.m_ElectriciteButton, first);
        UniqueRefreshMIVATIX(TypeMIVATIX.Sol, m_ListMIVATIX.sol, CanvasManager.instance.m_SolButton, first, true);
        UniqueRefreshMIVATIX(TypeMIVATIX.Mur, m_ListMIVATIX.mur, CanvasManager.instance.m_PeintureButton, first, true);
        UniqueRefreshMIVATIX(TypeMIVATIX.Sdb, m_ListMIVATIX.sdb, CanvasManager.instance.m_SalleDeauButton, first);
        UniqueRefreshMIVATIX(TypeMIVATIX.Plin, m_ListMIVATIX.plinthe, CanvasManager.instance.m_PlintheButton, first, true);
        UniqueRefreshMIVATIX(TypeMIVATIX.Cuis, m_ListMIVATIX.cuisine, CanvasManager.instance.m_CuisineButton, first, true);
        UniqueRefreshMIVATIX(TypeMIVATIX.Pte, m_ListMIVATIX.porte, CanvasManager.instance.m_PorteButton, first);
        UniqueRefreshMIVATIX(TypeMIVATIX.Plom, m_ListMIVATIX.plomberie, CanvasManager.instance.m_PlomberieButton, first);
        UniqueRefreshMIVATIX(TypeMIVATIX.Cloi, m_ListMIVATIX.cloison, CanvasManager.instance.m_CloisonButton, first, true);
        UniqueRefreshMIVATIX(TypeMIVATIX.Plaf, m_ListMIVATIX.plafond, CanvasManager.instance.m_FauxPlafondButton, first, true);
        UniqueRefreshMIVATIX(TypeMIVATIX.Color, m_ListMIVATIX.couleur, CanvasManager.instance.m_CouleurButton, first);
        UniqueRefreshMIVATIX(TypeMIVATIX.Menui, m_ListMIVATIX.menuiserie, CanvasManager.instance.m_MenuiserieButton, first);

        // Sorting runs once every calendar entry exists, so the sibling indices cover the full
        // set.
        SortDateElement();

        // Refresh runs only after all project entries are created and coloured.
        foreach (var _script in m_MPParent.GetComponentsInChildren<MyProjectElement>())
        {
            _script.Refresh();
        }
    }

    /// <summary>
    /// Orders the calendar entries by deadline, earliest first. Array.Sort(keys, items) moves the
    /// components in step with their tick keys; for example, keys [30,10,20] for entries a,b,c
    /// reorder them to b,c,a, which then get sibling indices 0,1,2. The sort is not stable, so
    /// entries with equal deadlines may swap.
    /// </summary>
    private void SortDateElement()
    {
        CalendarElement[] elementChildren = m_CParent.GetComponentsInChildren<CalendarElement>();

        long[] longSumArray = new long[elementChildren.Length];

        for (int i = 0; i < elementChildren.Length; i++)
        {
            longSumArray[i] = elementChildren[i].m_CalendarScript.dateTime.Ticks;
        }

        Array.Sort(longSumArray, elementChildren);

        for (int i = 0; i < elementChildren.Length; i++)
        {
            elementChildren[i].transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Posts the apartment id and, on success, replaces the category list. It then clears the
    /// enabled-flag cache, rebuilds the entries, initialises the calendar, hides blocked categories
    /// and invokes the callback. On a network or HTTP error it only logs, and the callback is never
    /// invoked.
    /// </summary>
    public IEnumerator GetMIVATIXByAppartement(int appartID, Action<MIVATIXList> callback)
    {
        // ------------
        // This reads data from the apps database
        // ------------
        WWWForm form = new WWWForm();

        form.AddField("apt_id", appartID);

        UnityWebRequest www1 = UnityWebRequest.Post(root + m_ReadTMASPhp, form);
        www1.downloadHandler = new DownloadHandlerBuffer();
        yield return www1.SendWebRequest();

        if (www1.isNetworkError || www1.isHttpError)
        {
            Debug.Log(www1.error);
        }
        else
        {
            m_ListMIVATIX = JsonUtility.FromJson<MIVATIXList>(www1.downloadHandler.text);
            // Cleared before the refresh so that MIVATIXEnable rebuilds the flags from the current
            // overview instead of using the previous apartment's bits.
            mivatixEnable = null;
            RefreshButtonMIVATIX(true);
            calendar.Init();
            CanvasManager.instance.HideBlockedMIVATIX();
            // The callback may be null; it receives the freshly parsed list.
            callback?.Invoke(m_ListMIVATIX);
        }

        // Yielding 0 waits one frame before the coroutine ends.
        yield return 0;
    }
    /// <summary>
    /// Does nothing when the object has no Button.
    /// </summary>
    public void SetInteractableButton(GameObject obj, bool interactable)
    {
        Button _button = obj.GetComponent<Button>();

        if (_button == null)
        {
            return;
        }

        _button.interactable = interactable;
    }

    /// <summary>
    /// Sets a button's normal and disabled colours from a record state. States 0, 1 and unknown
    /// values use white and half grey, state 2 uses a green disabled colour, and state 3 uses a
    /// red-tinted normal colour.
    /// </summary>
    public void ChangeColorByState(Button button, int state)
    {
        if (button == null)
        {
            return;
        }

        ColorBlock colors = button.colors;
        // Reads the Image two levels down, at child 1 of child 1; a button with a shallower
        // hierarchy makes GetChild throw.
        Color currentColor = button.transform.GetChild(1).GetChild(1).GetComponent<Image>().color;

        switch (state)
        {
            case 0:
                colors.normalColor = normalZero;
                colors.disabledColor = disableOne;
                break;
            case 1:
                colors.normalColor = normalZero;
                colors.disabledColor = disableOne;
                break;
            case 2:
                colors.normalColor = normalZero;
                colors.disabledColor = disableAccept;
                break;
            case 3:
                colors.normalColor = normalRefuse;
                colors.disabledColor = disableOne;
                break;
            default:
                colors.normalColor = normalZero;
                colors.disabledColor = disableOne;
                break;
        }

        // ColorBlock is a struct, so the edited copy has to be assigned back for the button to
        // change.
        button.colors = colors;
    }

    /// <summary>
    /// Closes every module whose tag differs from toOpen and opens the matching one. The tag must
    /// match a listed module, because the module found is opened without a check. With duplicate
    /// tags the last match is opened.
    /// </summary>
    public void OpenMIVATIX(string toOpen)
    {
        MIVATIXParent script = null;
        mivatix_active = TypeMIVATIX.Count;
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            if (toOpen == m_MIVATIXList[i].m_MIVATIXType)
            {
                script = m_MIVATIXList[i];
            }
            else
            {
                m_MIVATIXList[i].CloseMIVATIX();
            }
        }
        script.OpenMIVATIX();
    }

    /// <summary>
    /// Same as the string overload but matches on m_TypeMIVATIX; the last module with that type is
    /// the one opened.
    /// </summary>
    public void OpenMIVATIX(TypeMIVATIX toOpen)
    {
        MIVATIXParent script = null;
        mivatix_active = TypeMIVATIX.Count;
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            if (toOpen == m_MIVATIXList[i].m_TypeMIVATIX)
            {
                script = m_MIVATIXList[i];
            }
            else
            {
                m_MIVATIXList[i].CloseMIVATIX();
            }
        }
        script.OpenMIVATIX();
    }

    /// <summary>
    /// Closes every non-null module and then hides the add-electric popup.
    /// </summary>
    public void CloseMIVATIX()
    {
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            m_MIVATIXList[i].CloseMIVATIX();
        }
        CanvasManager.instance.ToggleAddElectriquePopup(false);
    }

    /// <summary>
    /// Empties the label, custom-label and global-modification caches, resets every module, then
    /// fetches global modifications again. The clear has to come before the fetch, because the
    /// fetch appends.
    /// </summary>
    public void ClearMIVATIX()
    {
        m_LabelMaterialList.Clear();
        m_GlobalModifications.Clear();
        m_CustomLabel.Clear();

        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            m_MIVATIXList[i].ResetMIVATIX();
        }

        StartCoroutine(GetGlobalModificationList());
    }

    /// <summary>
    /// Finds the first module whose tag equals the label's type string and runs that module's
    /// update coroutine on this manager. A label whose type matches no module reaches
    /// StartCoroutine with a null module.
    /// </summary>
    public void UpdateLabelModification(LabelComponent label, bool toDelete = false)
    {
        MIVATIXParent script = null;
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            if (m_MIVATIXList[i].m_MIVATIXType == label.GetLabelStringByType(label.m_Label.type))
            {
                script = m_MIVATIXList[i];
                break;
            }
        }

        StartCoroutine(script.UpdateLabelModification(label, toDelete));
    }
    /// <summary>
    /// Asks the module matching the label's type for the material id of its modification, where 0
    /// means none, and switches the label to every material-map entry carrying that id.
    /// </summary>
    public void GetLabelModification(LabelComponent label)
    {
        MIVATIXParent script = null;
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            if (m_MIVATIXList[i].m_MIVATIXType == label.GetLabelStringByType(label.m_Label.type))
            {
                script = m_MIVATIXList[i];
                break;
            }
        }

        // Returns quietly when no module has the label's type string.
        if (script == null)
            return;

        int id = script.GetIdMaterialOfModification(label);
        if (id != 0)
        {
            for (int y = 0; y < label.m_AllMaterialMap.Length; y++)
            {
                if (label.m_AllMaterialMap[y].matInfo.id == id)
                {
                    label.SwitchMat(y, true);
                }
            }
        }

        return;
    }
    /// <summary>
    /// Returns the index in label.m_AllMaterial of the modification's material. It returns 0 when
    /// no module matches, when there is no modification, when no material has the id, and when the
    /// match is at index 0.
    /// </summary>
    public int GetLabelModificationID(LabelComponent label)
    {
        MIVATIXParent script = null;
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            if (m_MIVATIXList[i].m_MIVATIXType == label.GetLabelStringByType(label.m_Label.type))
            {
                script = m_MIVATIXList[i];
                break;
            }
        }

        if (script == null)
            return 0;

        int id = script.GetIdMaterialOfModification(label);
        if (id != 0)
        {
            for (int y = 0; y < label.m_AllMaterial.Length; y++)
            {
                if (label.m_AllMaterial[y].id == id)
                {
                    return y;
                }
            }
        }
        return 0;
    }
    
    /// <summary>
    /// True when the matching module reports a non-zero material id for the label; false when no
    /// module matches or the id is 0.
    /// </summary>
    public bool GetLabelModificationExist(LabelComponent label)
    {
        MIVATIXParent script = null;
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            if (m_MIVATIXList[i].m_MIVATIXType == label.GetLabelStringByType(label.m_Label.type))
            {
                script = m_MIVATIXList[i];
                break;
            }
        }

        if (script == null)
            return false;

        if (script.GetIdMaterialOfModification(label) != 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Linear search over the modules; returns the first one whose tag matches, or null.
    /// </summary>
    public MIVATIXParent GetMIVATIXParentByTag(string type)
    {
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            if (m_MIVATIXList[i].m_MIVATIXType == type)
            {
                return m_MIVATIXList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search by category; returns the first match or null.
    /// </summary>
    public MIVATIXParent GetMIVATIXParentByType(TypeMIVATIX type)
    {
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i].m_TypeMIVATIX == type)
            {
                return m_MIVATIXList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Readies modules in the order given by m_LoadingOrder, skipping categories with no module.
    /// Each found module gets OnReadyMIVATIX here and again inside SetReadyMIVATIX, after its price
    /// total is updated. All entries are handled in one frame, followed by a single yield.
    /// </summary>
    public IEnumerator StartLoadingModification()
    {

        for (int i = 0; i < m_LoadingOrder.Count; i++)
        {
            MIVATIXParent script = GetMIVATIXParentByType(m_LoadingOrder[i]);
            if (script == null)
                continue;
            script.OnReadyMIVATIX();
            SetReadyMIVATIX(m_LoadingOrder[i], true);
        }
        yield return 0;
    }

    /// <summary>
    /// Categories listed here are readied in list order; a repeated category is readied again.
    /// </summary>
    public List<TypeMIVATIX> m_LoadingOrder = new List<TypeMIVATIX>();
    /// <summary>
    /// Applies to every module of the given category, not just the first: it recomputes the price
    /// total, sets isReadyToUse, then calls OnReadyMIVATIX. The default ready value is false.
    /// </summary>
    public void SetReadyMIVATIX(TypeMIVATIX type, bool ready = false)
    {
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i] == null)
                continue;
            if (m_MIVATIXList[i].m_TypeMIVATIX == type)
            {
                m_MIVATIXList[i].UpdateModificationPriceTotal();
                m_MIVATIXList[i].isReadyToUse = ready;
                m_MIVATIXList[i].OnReadyMIVATIX();
            }
        }
    }
    /// <summary>
    /// Loads program-level data in sequence: custom options, limitations, catalogue plus one
    /// request per catalogue object, texts, prices, then partition prices. Each request is awaited
    /// before the next starts, and a failed one only logs, so later steps still run.
    /// </summary>
    public IEnumerator GetLimitationsAndPrices(int idProgram)
    {
        // ------------
        // This reads data from the apps database
        // ------------

        WWWForm form = new WWWForm();
        // The custom-title request is the only one that sends both the program and the apartment
        // id.
        form.AddField("program_id", idProgram);
        form.AddField("appart_id", LoadFile.idAppartement);

        UnityWebRequest www0 = UnityWebRequest.Post(root + m_GetCustomTitlePhp, form);
        www0.downloadHandler = new DownloadHandlerBuffer();
        yield return www0.SendWebRequest();
        if (www0.isNetworkError || www0.isHttpError)
        {
            Debug.Log(www0.error);
        }
        else
        {
            // The literal "[]" means no custom options, so the option button is hidden without
            // parsing.
            if (www0.downloadHandler.text == "[]")
            {
                CanvasManager.instance.m_OptionButton.SetActive(false);
            }
            else
            {
                CanvasManager.instance.m_OptionButton.SetActive(true);

                // JsonUtility cannot parse a top-level JSON array, so the array is wrapped as the
                // custom_options field of an object.
                ListCustomOption CustomOption = JsonUtility.FromJson<ListCustomOption>("{\"custom_options\":" + www0.downloadHandler.text + "}");
                m_Options = CustomOption.custom_options;
                // Catches empty arrays that are not the exact "[]" text; "[ ]", for example,
                // parses to a length of 0 and hides the button here.
                if (m_Options.Length == 0)
                {
                    CanvasManager.instance.m_OptionButton.SetActive(false);
                }

                // The options module's list fetch is started but not awaited, so it runs alongside
                // the requests below. A module tagged "option" must exist and be a MIVATIXOptions.
                MIVATIXOptions script = GetMIVATIXParentByTag("option") as MIVATIXOptions;
                StartCoroutine(script.GetModificationList());
            }
        }

        // This single form, with wantedId set to the program id, is reused for the limitation,
        // catalogue, text, price and partition-price requests.
        WWWForm form2 = new WWWForm();
        form2.AddField("wantedId", idProgram);

        UnityWebRequest www1 = UnityWebRequest.Post(root + m_ReadLimitationPhp, form2);
        www1.downloadHandler = new DownloadHandlerBuffer();
        yield return www1.SendWebRequest();

        if (www1.isNetworkError || www1.isHttpError)
        {
            Debug.Log(www1.error);
        }
        else
        {
            m_Limitations = JsonUtility.FromJson<MIVATIXLimitation>(www1.downloadHandler.text);
        }
        // Parse runs whether or not the request succeeded.
        m_Limitations.Parse();

        UnityWebRequest www3 = UnityWebRequest.Post(root + m_ReadCataloguePhp, form2);
        www3.downloadHandler = new DownloadHandlerBuffer();
        yield return www3.SendWebRequest();

        if (www3.isNetworkError || www3.isHttpError)
        {
            Debug.Log(www3.error);
        }
        else
        {
            // ParseList runs before the loops below read the catalogue's id lists.
            m_Catalogue = JsonUtility.FromJson<MIVATIXCatalogue>(www3.downloadHandler.text);
            m_Catalogue.ParseList();

            // The bathroom module locks unused categories once the catalogue is known; the as cast
            // gives null if the "salledebain" module is another type, and then this step is
            // skipped.
            MIVATIXSalleDeBain script = GetMIVATIXParentByTag("salledebain") as MIVATIXSalleDeBain;
            if (script != null)
                script.LockUnusedCategorie();
            
            // Each id is fetched by its own awaited coroutine, so the object list fills in id
            // order. Three outlet ids, for example, mean three round trips before the RJ45 list
            // starts.
            for (int i = 0; i < m_Catalogue.m_PriseListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_PriseListe[i], m_Catalogue.m_ObjListPriseCourant));
            }

            // Every category below follows the same pattern; an object list only receives ids
            // whose request succeeded and returned at least one object.
            for (int i = 0; i < m_Catalogue.m_PriseRJListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_PriseRJListe[i], m_Catalogue.m_ObjListPriseRJ));
            }

            for (int i = 0; i < m_Catalogue.m_PriseTVListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_PriseTVListe[i], m_Catalogue.m_ObjListPriseTV));
            }

            for (int i = 0; i < m_Catalogue.m_PriseUSBListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_PriseUSBListe[i], m_Catalogue.m_ObjListPriseUSB));
            }

            for (int i = 0; i < m_Catalogue.m_InterrupteurListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_InterrupteurListe[i], m_Catalogue.m_ObjListInterrupteur));
            }

            for (int i = 0; i < m_Catalogue.m_AppliqueListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_AppliqueListe[i], m_Catalogue.m_ObjListApplique));
            }

            for (int i = 0; i < m_Catalogue.m_PlafonnierListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_PlafonnierListe[i], m_Catalogue.m_ObjListPlafonnier));
            }

            for (int i = 0; i < m_Catalogue.m_RobinetListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_RobinetListe[i], m_Catalogue.m_ObjListRobinet));
            }

            for (int i = 0; i < m_Catalogue.m_PommeauDoucheListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_PommeauDoucheListe[i], m_Catalogue.m_ObjListPommeauDouche));
            }

            for (int i = 0; i < m_Catalogue.m_VasqueListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_VasqueListe[i], m_Catalogue.m_ObjListVasque));
            }

            for (int i = 0; i < m_Catalogue.m_PareDoucheListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_PareDoucheListe[i], m_Catalogue.m_ObjListPareDouche));
            }

            for (int i = 0; i < m_Catalogue.m_BaignoireListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_BaignoireListe[i], m_Catalogue.m_ObjListBaignoire));
            }

            for (int i = 0; i < m_Catalogue.m_DoucheListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_DoucheListe[i], m_Catalogue.m_ObjListDouche));
            }

            for (int i = 0; i < m_Catalogue.m_SecheServietteListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_SecheServietteListe[i], m_Catalogue.m_ObjListSecheServiette));
            }

            for (int i = 0; i < m_Catalogue.m_LaveMainListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_LaveMainListe[i], m_Catalogue.m_ObjListLaveMain));
            }

            for (int i = 0; i < m_Catalogue.m_WCListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_WCListe[i], m_Catalogue.m_ObjListWC));
            }

            // The door-related lists are filled after the bathroom lists, following the same
            // one-request-per-id sequence.
            for (int i = 0; i < m_Catalogue.m_PanneauPorteListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_PanneauPorteListe[i], m_Catalogue.m_ObjListPanneauPorte));
            }

            for (int i = 0; i < m_Catalogue.m_EncadrementPorteListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_EncadrementPorteListe[i], m_Catalogue.m_ObjListEncadrementPorte));
            }

            for (int i = 0; i < m_Catalogue.m_PoigneePorteListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_PoigneePorteListe[i], m_Catalogue.m_ObjListPoigneePorte));
            }

            for (int i = 0; i < m_Catalogue.m_ManivelleManoeuvreListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_ManivelleManoeuvreListe[i], m_Catalogue.m_ObjListManivelleManoeuvre));
            }

            for (int i = 0; i < m_Catalogue.m_InterrupteurManoeuvreListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_InterrupteurManoeuvreListe[i], m_Catalogue.m_ObjListInterrupteurManoeuvre));
            }

            for (int i = 0; i < m_Catalogue.m_PriseSpecialListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_PriseSpecialListe[i], m_Catalogue.m_ObjListPriseSpecial));
            }

            for (int i = 0; i < m_Catalogue.m_PriseExtListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_PriseExtListe[i], m_Catalogue.m_ObjListPriseExt));
            }

            for (int i = 0; i < m_Catalogue.m_BlocPorteListe.Count; i++)
            {
                yield return StartCoroutine(GetObject(m_Catalogue.m_BlocPorteListe[i], m_Catalogue.m_ObjListBlocPorte));
            }
        }

        // Runs after the catalogue step, whether or not the catalogue request succeeded.
        UnityWebRequest www4 = UnityWebRequest.Post(root + m_ReadTextPhp, form2);
        www4.downloadHandler = new DownloadHandlerBuffer();
        yield return www4.SendWebRequest();

        if (www4.isNetworkError || www4.isHttpError)
        {
            Debug.Log(www4.error);
        }
        else
        {
            m_Texts = JsonUtility.FromJson<MIVATIXText>(www4.downloadHandler.text);
            
            // Only the contact and render-validation texts are pushed to the canvas; the other
            // fields stay in m_Texts.
            SetText(CanvasManager.instance.m_ContactInfo, m_Texts.contact);
            SetText(CanvasManager.instance.m_RenderText, m_Texts.renderValidate);
        }

        // Prices load after the catalogue and texts, so code that reads m_Prices has to wait for
        // this coroutine to finish.
        UnityWebRequest www2 = UnityWebRequest.Post(root + m_ReadPricePhp, form2);
        www2.downloadHandler = new DownloadHandlerBuffer();
        yield return www2.SendWebRequest();

        if (www2.isNetworkError || www2.isHttpError)
        {
            Debug.Log(www2.error);
        }
        else
        {
            m_Prices = JsonUtility.FromJson<MIVATIXPrice>(www2.downloadHandler.text);
        }

        // Last step; when it fails, m_CloisonnementPrices keeps its previous value.
        UnityWebRequest www5 = UnityWebRequest.Post(root + m_ReadCloisonnementPricePhp, form2);
        www5.downloadHandler = new DownloadHandlerBuffer();
        yield return www5.SendWebRequest();

        if (www5.isNetworkError || www5.isHttpError)
        {
            Debug.Log(www5.error);
        }
        else
        {
            m_CloisonnementPrices = JsonUtility.FromJson<MIVATIXPriceCloisonnement>(www5.downloadHandler.text);
        }
    }

    /// <summary>
    /// Fetches one object by id and adds the first result to the given list after GenerateArray
    /// prepares it. An empty response array adds nothing, extra elements are ignored, and errors
    /// are only logged.
    /// </summary>
    public IEnumerator GetObject(int id, List<ObjectDIVE> list)
    {
        WWWForm form = new WWWForm();
        form.AddField("wantedId", id.ToString());

        UnityWebRequest www = UnityWebRequest.Post(root + m_ReadObjectPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // Wrapped as the listObject field because JsonUtility needs an object at the top
            // level.
            ListObjectDIVE list_tmp = JsonUtility.FromJson<ListObjectDIVE>("{\"listObject\":" + www.downloadHandler.text + "}");

            if (list_tmp.listObject.Length != 0)
            {
                ObjectDIVE tmp = list_tmp.listObject[0];
                tmp.GenerateArray();
                list.Add(tmp);
            }
            yield return 0;
        }

        yield return 0;
    }

    /// <summary>
    /// Treats a surface as a wall unless its normal lies within 85 degrees of straight down. A
    /// ceiling normal (0,-1,0) gives 0 degrees and returns false; a wall normal (1,0,0) gives 90
    /// and returns true; a floor normal (0,1,0) gives 180 and also returns true. For that reason
    /// callers add object-name checks to tell walls from floors.
    /// </summary>
    bool isOnWall(Vector3 hitDirection)
    {
        if (Vector3.Angle(-Vector3.up, hitDirection.normalized) < 85)
            return false;
        return true;
    }
    
    /// <summary>
    /// Handles a surface click after CreateNewObject has set m_NextCreationType. When plumbing is
    /// active, the click must land on a plumbing-label surface, and a valid hit ends the highlight.
    /// When electric is active and m_ElecLabel has surfaces, the click must land on one of those.
    /// It then spawns the first catalogue id of the chosen category if the surface fits. The
    /// "plomberie" and "electrique" modules must both exist.
    /// </summary>
    public void CreateNewObjectOfType(RaycastHit hit)
    {
        if (GetMIVATIXParentByTag("plomberie").isActivate && !ObjectManager.instance.m_PlomberieLabel.m_AllSurfaces.Contains(hit.collider.gameObject))
        {
            return;
        }
        // A valid plumbing click turns off the surface highlight that CreateNewObject switched on
        // for type 8.
        if (GetMIVATIXParentByTag("plomberie").isActivate && ObjectManager.instance.m_PlomberieLabel.m_AllSurfaces.Contains(hit.collider.gameObject))
        {
            ObjectManager.instance.HighlightAppartementSurfaces(ObjectManager.instance.m_PlomberieLabel.m_AllSurfaces, false);
        }

        // A null or empty electric label lets any surface through at creation time.
        if (m_ElecLabel != null && m_ElecLabel.m_AllSurfaces.Count > 0 && GetMIVATIXParentByTag("electrique").isActivate && !m_ElecLabel.m_AllSurfaces.Contains(hit.collider.gameObject))
        {
            return;
        }
        // Stored before the switch, so it is kept even when no case spawns anything.
        m_NextSurfaceHit = hit;
        // A wall needs both a name containing "Mur_" or "Wall_" and a normal that is not near
        // straight down, which excludes floors and ceilings named as walls.
        bool isOnWallBool = (hit.collider.gameObject.name.Contains("Mur_")|| hit.collider.gameObject.name.Contains("Wall_")) && isOnWall(hit.normal);

        // Wall items take the first id of their catalogue list, so that list must not be empty.
        // Type 4 needs a surface that is neither wall-named nor wall-facing. Type 8 checks only
        // the normal and uses a fixed object id. Any other value spawns nothing.
        switch (m_NextCreationType)
        {
            case 1:
                if(isOnWallBool)
                    StartCoroutine(ObjectManager.instance.InstantiateObjectToSnap(m_Catalogue.m_PriseListe[0]));
                break;
            case 2:
                if (isOnWallBool)
                    StartCoroutine(ObjectManager.instance.InstantiateObjectToSnap(m_Catalogue.m_InterrupteurListe[0]));
                break;
            case 3:
                if (isOnWallBool)
                    StartCoroutine(ObjectManager.instance.InstantiateObjectToSnap(m_Catalogue.m_AppliqueListe[0]));
                break;
            case 4:
                if (!hit.collider.gameObject.name.Contains("Mur_") && !hit.collider.gameObject.name.Contains("Wall_") && !isOnWall(hit.normal))
                    StartCoroutine(ObjectManager.instance.InstantiateObjectToSnap(m_Catalogue.m_PlafonnierListe[0]));
                break;
            case 5:
                if (isOnWallBool)
                    StartCoroutine(ObjectManager.instance.InstantiateObjectToSnap(m_Catalogue.m_PriseTVListe[0]));
                break;
            case 6:
                if (isOnWallBool)
                    StartCoroutine(ObjectManager.instance.InstantiateObjectToSnap(m_Catalogue.m_PriseRJListe[0]));
                break;
            case 7:
                if (isOnWallBool)
                    StartCoroutine(ObjectManager.instance.InstantiateObjectToSnap(m_Catalogue.m_PriseUSBListe[0]));
                break;
            case 8:
                if (isOnWall(hit.normal))
                    StartCoroutine(ObjectManager.instance.InstantiateObjectToSnap(824));
                break;
            case 9:
                if (isOnWallBool)
                    StartCoroutine(ObjectManager.instance.InstantiateObjectToSnap(m_Catalogue.m_PriseSpecialListe[0]));
                break;
            case 10:
                if (isOnWallBool)
                    StartCoroutine(ObjectManager.instance.InstantiateObjectToSnap(m_Catalogue.m_PriseExtListe[0]));
                break;
        }
    }

    /// <summary>
    /// Stores the creation type for the next surface click. Type 8 closes the plumbing popup and
    /// highlights the plumbing surfaces; every other type closes the electric popup. Selection mode
    /// is then switched on so that a click can be taken.
    /// </summary>
    public void CreateNewObject(int type)
    {
        m_NextCreationType = type;
        if (type == 8)
        {
            CanvasManager.instance.ToggleAddPlomberiePopup(false);
            ObjectManager.instance.HighlightAppartementSurfaces(ObjectManager.instance.m_PlomberieLabel.m_AllSurfaces, true);
        }
        else
        {
            CanvasManager.instance.ToggleAddElectriquePopup(false);
        }
        InputController.instance.ToggleSelectionAppartementMode(true, true);
    }

    /// <summary>
    /// Places a newly spawned object at the stored hit. With a maximum step of 4 radians, which is
    /// more than pi, RotateTowards turns the forward vector fully onto the hit normal in one call,
    /// and a magnitude step of 0 keeps its length.
    /// </summary>
    public void PositionNewObject(GameObject obj)
    {
        obj.transform.position = m_NextSurfaceHit.point;
        var forward = Vector3.RotateTowards(obj.transform.forward, m_NextSurfaceHit.normal, 4f, 0);
        obj.transform.rotation = Quaternion.LookRotation(forward);
        InputController.instance.ToggleSelectionMode(false);
        // Added without a prior check, so this is meant for fresh objects; the repositioning
        // methods check before adding.
        obj.AddComponent<SnapToWall>();

        // Types 1, 5, 6, 7, 9 and 10 snap as outlets, 2 as a switch, 3 as a wall light, 4 to the
        // ceiling and 8 as water; other values keep SnapToWall's own default.
        switch (m_NextCreationType)
        {
            case 1:
                obj.GetComponent<SnapToWall>().ForceSurfaceType(SnapToWall.MovableType.OUTLET);
                break;
            case 2:
                obj.GetComponent<SnapToWall>().ForceSurfaceType(SnapToWall.MovableType.SWITCH);
                break;
            case 3:
                obj.GetComponent<SnapToWall>().ForceSurfaceType(SnapToWall.MovableType.WALLLIGHT);
                break;
            case 4:
                obj.GetComponent<SnapToWall>().ForceSurfaceType(SnapToWall.MovableType.CEILING);
                break;
            case 5:
                obj.GetComponent<SnapToWall>().ForceSurfaceType(SnapToWall.MovableType.OUTLET);
                break;
            case 6:
                obj.GetComponent<SnapToWall>().ForceSurfaceType(SnapToWall.MovableType.OUTLET);
                break;
            case 7:
                obj.GetComponent<SnapToWall>().ForceSurfaceType(SnapToWall.MovableType.OUTLET);
                break;
            case 8:
                obj.GetComponent<SnapToWall>().ForceSurfaceType(SnapToWall.MovableType.WATER);
                break;
            case 9:
                obj.GetComponent<SnapToWall>().ForceSurfaceType(SnapToWall.MovableType.OUTLET);
                break;
            case 10:
                obj.GetComponent<SnapToWall>().ForceSurfaceType(SnapToWall.MovableType.OUTLET);
                break;
        }

        // The true-base and base transforms start equal. The repositioning methods below update
        // only the base values, so the true-base values keep the creation placement.
        obj.GetComponent<FurnitureBehaviour>().m_TrueBasePosition = obj.transform.position;
        obj.GetComponent<FurnitureBehaviour>().m_TrueBaseRotation = obj.transform.localEulerAngles;
        obj.GetComponent<FurnitureBehaviour>().m_TrueBaseScale = obj.transform.localScale;
        obj.GetComponent<FurnitureBehaviour>().m_BasePosition = obj.transform.position;
        obj.GetComponent<FurnitureBehaviour>().m_BaseRotation = obj.transform.localEulerAngles;
        obj.GetComponent<FurnitureBehaviour>().m_BaseScale = obj.transform.localScale;

        // Electric is checked first, so when both modules are active only an electric modification
        // is recorded. Creation passes 1 here, while the repositioning methods pass 2.
        if (GetMIVATIXParentByTag("electrique").isActivate)
        {
            CanvasManager.instance.ToggleAddElectriquePopup(true);
            (instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique).AddElectricityModification(obj.GetComponent<FurnitureBehaviour>(), 1);
        }
        else if (GetMIVATIXParentByTag("plomberie").isActivate)
        {
            CanvasManager.instance.ToggleAddPlomberiePopup(true);
            (instance.GetMIVATIXParentByTag("plomberie") as MIVATIXPlomberie).AddPlomberieModification(obj.GetComponent<FurnitureBehaviour>(), 1);
        }
        // The movement type and partition-relative position are computed only after the base
        // transform is saved, and then the object is selected.
        obj.GetComponent<MovementBehaviour>().DefineMovableType(false);
        obj.GetComponent<MovementBehaviour>().CalculateLocalByCloison();
        InputController.instance.OnSelectObject(obj);
    }

    /// <summary>
    /// Moves an existing plumbing object to a clicked surface. While plumbing is active, surfaces
    /// outside the plumbing label are refused. Only the base transform is updated, and snapping is
    /// forced to water and recomputed from the new spot before the modification is recorded with
    /// code 2.
    /// </summary>
    public void PositionSelectedObjectPlomberie(GameObject obj, RaycastHit hit)
    {
        if (GetMIVATIXParentByTag("plomberie").isActivate && !ObjectManager.instance.m_PlomberieLabel.m_AllSurfaces.Contains(hit.collider.gameObject))
        {
            return;
        }
        obj.transform.position = hit.point;
        var forward = Vector3.RotateTowards(obj.transform.forward, hit.normal, 4f, 0);
        obj.transform.rotation = Quaternion.LookRotation(forward);


        obj.GetComponent<FurnitureBehaviour>().m_BasePosition = obj.transform.position;
        obj.GetComponent<FurnitureBehaviour>().m_BaseRotation = obj.transform.localEulerAngles;
        obj.GetComponent<FurnitureBehaviour>().m_BaseScale = obj.transform.localScale;

        // Existing objects may already carry SnapToWall, so it is added only when missing to avoid
        // a duplicate component.
        if (obj.GetComponent<SnapToWall>() == null)
            obj.AddComponent<SnapToWall>();
        obj.GetComponent<SnapToWall>().ForceSurfaceType(SnapToWall.MovableType.WATER);
        obj.GetComponent<SnapToWall>().GetLeftRightMinMax();
        obj.GetComponent<SnapToWall>().RaycastToDefineValue();

        if (GetMIVATIXParentByTag("plomberie").isActivate)
        {
            CanvasManager.instance.ToggleGeneralMenuPlomberie(true, false);
            (instance.GetMIVATIXParentByTag("plomberie") as MIVATIXPlomberie).AddPlomberieModification(obj.GetComponent<FurnitureBehaviour>(), 2);
        }
        obj.GetComponent<MovementBehaviour>().DefineMovableType(false);
        obj.GetComponent<MovementBehaviour>().CalculateLocalByCloison();
        CanvasManager.instance.ToggleChangePiecePlomberiePopup(false);
    }

    /// <summary>
    /// Electric counterpart of the plumbing reposition. While electric is active, a missing
    /// m_ElecLabel refuses every surface, which is stricter than creation, where a null label lets
    /// any surface through.
    /// </summary>
    public void PositionSelectedObjectElectric(GameObject obj, RaycastHit hit)
    {
        if (GetMIVATIXParentByTag("electrique").isActivate && (m_ElecLabel == null || !m_ElecLabel.m_AllSurfaces.Contains(hit.collider.gameObject)))
        {
            return;
        }

        obj.transform.position = hit.point;
        var forward = Vector3.RotateTowards(obj.transform.forward, hit.normal, 4f, 0);
        obj.transform.rotation = Quaternion.LookRotation(forward);


        obj.GetComponent<FurnitureBehaviour>().m_BasePosition = obj.transform.position;
        obj.GetComponent<FurnitureBehaviour>().m_BaseRotation = obj.transform.localEulerAngles;
        obj.GetComponent<FurnitureBehaviour>().m_BaseScale = obj.transform.localScale;

        if (obj.GetComponent<SnapToWall>() == null)
            obj.AddComponent<SnapToWall>();
        // Keeps the object's current movable type rather than forcing one, then recomputes the
        // limits for the new position.
        obj.GetComponent<SnapToWall>().ForceSurfaceType(obj.GetComponent<SnapToWall>().m_MovableType);
        obj.GetComponent<SnapToWall>().GetLeftRightMinMax();
        obj.GetComponent<SnapToWall>().RaycastToDefineValue();
        if (GetMIVATIXParentByTag("electrique").isActivate)
        {
            CanvasManager.instance.ToggleGeneralMenuElectric(true, false);
            (instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique).AddElectricityModification(obj.GetComponent<FurnitureBehaviour>(), 2);
        }
        obj.GetComponent<MovementBehaviour>().DefineMovableType(false);
        obj.GetComponent<MovementBehaviour>().CalculateLocalByCloison();
        CanvasManager.instance.ToggleChangePieceElectricPopup(false);
    }

    /// <summary>
    /// Picks the catalogue object list that matches an object's type ids, or the forced directType.
    /// Checks run in order and the first hit wins: an object tagged 238 with directType 239 gets
    /// the TV list, because 239 is tested first. Id 237 is chosen only when none of 239, 240, 241,
    /// 278 and 279 is present. Unknown ids give null.
    /// </summary>
    public List<ObjectDIVE> GetWorkingList(FurnitureBehaviour obj, int directType = -1)
    {
        if ((obj.m_ObjectInfo.m_TypeID.Contains(237)
            && !obj.m_ObjectInfo.m_TypeID.Contains(239)
            && !obj.m_ObjectInfo.m_TypeID.Contains(240)
            && !obj.m_ObjectInfo.m_TypeID.Contains(241)
            && !obj.m_ObjectInfo.m_TypeID.Contains(278)
            && !obj.m_ObjectInfo.m_TypeID.Contains(279)) || directType == 237)
        {
            return m_Catalogue.m_ObjListPriseCourant;
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(239) || directType == 239)
        {
            return m_Catalogue.m_ObjListPriseTV;
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(240) || directType == 240)
        {
            return m_Catalogue.m_ObjListPriseRJ;
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(241) || directType == 241)
        {
            return m_Catalogue.m_ObjListPriseUSB;
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(238) || directType == 238)
        {
            return m_Catalogue.m_ObjListInterrupteur;
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(236) || directType == 236)
        {
            return m_Catalogue.m_ObjListPlafonnier;
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(235) || directType == 235)
        {
            return m_Catalogue.m_ObjListApplique;
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(242) || directType == 242)
        {
            return m_Catalogue.m_ObjListRobinet;
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(243) || directType == 243)
        {
            return m_Catalogue.m_ObjListPommeauDouche;
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(244) || directType == 244)
        {
            return m_Catalogue.m_ObjListPareDouche;
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(245) || directType == 245)
        {
            return m_Catalogue.m_ObjListVasque;
        }
        // For ids 247 and 248, only directType decides. An object tagged {247} with directType 248
        // enters this branch and gets the bathtub list; with directType -1 neither inner test
        // matches and the method falls through to null.
        if (obj.m_ObjectInfo.m_TypeID.Contains(247) || directType == 247)
        {
            if (directType == 247)
            {
                return m_Catalogue.m_ObjListDouche;
            }
            if (directType == 248)
            {
                return m_Catalogue.m_ObjListBaignoire;
            }
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(248) || directType == 248)
        {
            if (directType == 247)
            {
                return m_Catalogue.m_ObjListDouche;
            }
            if (directType == 248)
            {
                return m_Catalogue.m_ObjListBaignoire;
            }
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(251) || directType == 251)
        {
            return m_Catalogue.m_ObjListSecheServiette;
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(252) || directType == 252)
        {
            return m_Catalogue.m_ObjListLaveMain;
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(253) || directType == 253)
        {
            return m_Catalogue.m_ObjListWC;
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(254) || directType == 254)
        {
            return m_Catalogue.m_ObjListPanneauPorte;
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(255) || directType == 255)
        {
            return m_Catalogue.m_ObjListEncadrementPorte;
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(256) || directType == 256)
        {
            return m_Catalogue.m_ObjListPoigneePorte;
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(262) || directType == 262)
        {
            return m_Catalogue.m_ObjListManivelleManoeuvre;
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(263) || directType == 263)
        {
            return m_Catalogue.m_ObjListInterrupteurManoeuvre;
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(278) || directType == 278)
        {
            return m_Catalogue.m_ObjListPriseSpecial;
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(279) || directType == 279)
        {
            return m_Catalogue.m_ObjListPriseExt;
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(284) || directType == 284)
        {
            return m_Catalogue.m_ObjListBlocPorte;
        }
        else
        {
            return null;
        }
        return null;
    }

    /// <summary>
    /// Returns a display name using the same id tests as GetWorkingList. It also knows 230, tests
    /// 279 and 278 before 238, and has no name for 284, which gives "None".
    /// </summary>
    public string GetWorkingListName(FurnitureBehaviour obj, int directType = -1)
    {
        if ((obj.m_ObjectInfo.m_TypeID.Contains(237)
            && !obj.m_ObjectInfo.m_TypeID.Contains(239)
            && !obj.m_ObjectInfo.m_TypeID.Contains(240)
            && !obj.m_ObjectInfo.m_TypeID.Contains(241)
            && !obj.m_ObjectInfo.m_TypeID.Contains(278)
            && !obj.m_ObjectInfo.m_TypeID.Contains(279)) || directType == 237)
        {
            return "Prise de courant";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(239) || directType == 239)
        {
            return "Prise TV";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(240) || directType == 240)
        {
            return "Prise RJ45";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(241) || directType == 241)
        {
            return "Prise USB";
        }

        if (obj.m_ObjectInfo.m_TypeID.Contains(279) || directType == 279)
        {
            return "Prise exterieur";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(278) || directType == 278)
        {
            return "Prise speciale";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(238) || directType == 238)
        {
            return "Interrupteur";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(236) || directType == 236)
        {
            return "Plafonnier";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(235) || directType == 235)
        {
            return "Applique Murale";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(230) || directType == 230)
        {
            return "Arrivee eau";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(242) || directType == 242)
        {
            return "Mitigeur";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(243) || directType == 243)
        {
            return "Pommeau de douche";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(244) || directType == 244)
        {
            return "Pare douche";
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(245) || directType == 245)
        {
            return "Vasque";
        }
        // As in GetWorkingList, 247 and 248 are named only from directType; without one the result
        // falls through to "None".
        if (obj.m_ObjectInfo.m_TypeID.Contains(247) || directType == 247)
        {
            if (directType == 247)
            {
                return "Douche";
            }
            if (directType == 248)
            {
                return "Baignoire";
            }
        }
        else if(obj.m_ObjectInfo.m_TypeID.Contains(248) || directType == 248)
        {
            if (directType == 247)
            {
                return "Douche";
            }
            if (directType == 248)
            {
                return "Baignoire";
            }
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(251) || directType == 251)
        {
            return "Seche serviette";
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(252) || directType == 252)
        {
            return "Lave main";
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(253) || directType == 253)
        {
            return "WC";
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(254) || directType == 254)
        {
            return "Panneau porte";
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(255) || directType == 255)
        {
            return "Encadrement porte";
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(256) || directType == 256)
        {
            return "Poignee porte";
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(262) || directType == 262)
        {
            return "Manivelle Manoeuvre";
        }
        else if (obj.m_ObjectInfo.m_TypeID.Contains(263) || directType == 263)
        {
            return "Interrupteur Manoeuvre";
        }
        else
        {
            return "None";
        }
        return "None";
    }

    /// <summary>
    /// Returns the first object in the list whose type ids contain type, or null; an empty list
    /// gives null.
    /// </summary>
    public ObjectDIVE GetObjectInWorkingList(List<ObjectDIVE> workingList, int type)
    {
        for (int i = 0; i < workingList.Count; i++)
        {
            if (workingList[i].m_TypeID.Contains(type))
            {
                return workingList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Electrical type ids map to Elec and 230 maps to Plom; every other object, including one with
    /// no ids, falls back to Color.
    /// </summary>
    public TypeMIVATIX GetTypeMIVATIXByObjType(FurnitureBehaviour obj)
    {
        if (obj.m_ObjectInfo.m_TypeID.Contains(237) || obj.m_ObjectInfo.m_TypeID.Contains(239) ||
            obj.m_ObjectInfo.m_TypeID.Contains(240) || obj.m_ObjectInfo.m_TypeID.Contains(241) ||
            obj.m_ObjectInfo.m_TypeID.Contains(279) || obj.m_ObjectInfo.m_TypeID.Contains(278) ||
            obj.m_ObjectInfo.m_TypeID.Contains(238) || obj.m_ObjectInfo.m_TypeID.Contains(236) ||
            obj.m_ObjectInfo.m_TypeID.Contains(235) || obj.m_ObjectInfo.m_TypeID.Contains(262) ||
            obj.m_ObjectInfo.m_TypeID.Contains(263))
        {
            return TypeMIVATIX.Elec;
        }
        if (obj.m_ObjectInfo.m_TypeID.Contains(230))
        {
            return TypeMIVATIX.Plom;
        }
        return TypeMIVATIX.Color;
    }

    /// <summary>
    /// Tag-to-record lookup used when relinking modules. It has no "cuisine" case, so that tag
    /// returns null just as an unknown tag does.
    /// </summary>
    public MIVATIX GetMIVATIXObjectByTag(string tag)
    {
        switch (tag) {
            case "electrique":
                return m_ListMIVATIX.elec;
            case "peinture":
                return m_ListMIVATIX.mur;
            case "plinthe":
                return m_ListMIVATIX.plinthe;
            case "plomberie":
                return m_ListMIVATIX.plomberie;
            case "salledebain":
                return m_ListMIVATIX.sdb;
            case "sol":
                return m_ListMIVATIX.sol;
            case "fauxplafond":
                return m_ListMIVATIX.plafond;
            case "cloison":
                return m_ListMIVATIX.cloison;
            case "porte":
                return m_ListMIVATIX.porte;
            case "couleur":
                return m_ListMIVATIX.couleur;
            case "menuiserie":
                return m_ListMIVATIX.menuiserie;
            default:
                return null;
        }
    }

    /// <summary>
    /// Numbering follows the comment list on m_MIVATIXList and the ids_switch values sent to the
    /// server. An unknown tag returns 10, the same as "couleur", so global-modification lookups for
    /// an unknown tag read couleur entries.
    /// </summary>
    public int GetSpecificMIVATIXByTag(string tag)
    {
        switch (tag)
        {
            case "electrique":
                return 0;
            case "sol":
                return 1;
            case "peinture":
                return 2;
            case "salledebain":
                return 3;
            case "plinthe":
                return 4;
            case "cuisine":
                return 5;
            case "porte":
                return 6;
            case "plomberie":
                return 7;
            case "cloison":
                return 8;
            case "fauxplafond":
                return 9;
            case "couleur":
                return 10;
            case "menuiserie":
                return 11;
            default:
                return 10;
        }
    }

    /// <summary>
    /// Inverse of GetSpecificMIVATIXByTag for 0 to 11; any other number returns an empty string.
    /// </summary>
    public string GetSpecificTagByType(int type)
    {
        switch (type)
        {
            case 0:
                return "electrique";
            case 1:
                return "sol";
            case 2:
                return "peinture";
            case 3:
                return "salledebain";
            case 4:
                return "plinthe";
            case 5:
                return "cuisine";
            case 6:
                return "porte";
            case 7:
                return "plomberie";
            case 8:
                return "cloison";
            case 9:
                return "fauxplafond";
            case 10:
                return "couleur";
            case 11:
                return "menuiserie";
            default:
                return "";
        }
    }

    /// <summary>
    /// True when any cached global modification has the tag's category number.
    /// </summary>
    public bool GlobalModExist(string tag)
    {
        int type = GetSpecificMIVATIXByTag(tag);
        for (int i = 0; i < m_GlobalModifications.Count; i++)
        {
            if (m_GlobalModifications[i].MIVATIX_type == type)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Builds a new list on each call, so changes to the result do not touch the cache.
    /// </summary>
    public List<GlobalModification> GetGlobalModificationOfType(string tag)
    {
        List<GlobalModification> toReturn = new List<GlobalModification>();
        int type = GetSpecificMIVATIXByTag(tag);
        for (int i = 0; i < m_GlobalModifications.Count; i++)
        {
            if (m_GlobalModifications[i].MIVATIX_type == type)
                toReturn.Add(m_GlobalModifications[i]);
        }
        return toReturn;
    }
    /// <summary>
    /// True when at least one global modification of the category has state 0; an empty category
    /// gives false.
    /// </summary>
    public bool CheckGlobalModState(string tag)
    {
        List<GlobalModification> list = GetGlobalModificationOfType(tag);
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].state == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds up modif_price for the category; for example, entries of 12.5 and 7.5 give 20, and a
    /// category with no entries gives 0.
    /// </summary>
    public float GlobalGetPriceByType(string tag)
    {
        int type = GetSpecificMIVATIXByTag(tag);
        float toReturn = 0f;
        for (int i = 0; i < m_GlobalModifications.Count; i++)
        {
            if (m_GlobalModifications[i].MIVATIX_type == type)
                toReturn += m_GlobalModifications[i].modif_price;
        }
        return toReturn;
    }

    /// <summary>
    /// Fetches the displayed apartment's global modifications and appends them to the cache without
    /// clearing it, so callers clear first when reloading.
    /// </summary>
    public IEnumerator GetGlobalModificationList()
    {
        WWWForm form = new WWWForm();
        form.AddField("wantedId", ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id);

        UnityWebRequest www = UnityWebRequest.Post(root + m_GetGlobalModifPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The response array is wrapped as the global_mods field because JsonUtility needs an
            // object at the top level.
            ListGlobalModification newList = JsonUtility.FromJson<ListGlobalModification>("{\"global_mods\":" + www.downloadHandler.text + "}");
            for (int i = 0; i < newList.global_mods.Length; i++)
            {
                m_GlobalModifications.Add(newList.global_mods[i]);
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Sends the modification as JSON. A non-zero numeric reply becomes its id and the entry is
    /// added to the cache; a reply of 0 adds nothing. A non-numeric body makes int.Parse throw,
    /// which ends the coroutine before the price total is updated.
    /// </summary>
    public IEnumerator UpdateGlobalModification(GlobalModification toUpdate, TypeMIVATIX type)
    {
        WWWForm form = new WWWForm();
        form.AddField("data", JsonUtility.ToJson(toUpdate));

        UnityWebRequest www = UnityWebRequest.Post(root + m_UpdateGlobalModifPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            if (int.Parse(www.downloadHandler.text) != 0)
            {
                toUpdate.id = int.Parse(www.downloadHandler.text);
                m_GlobalModifications.Add(toUpdate);
            }
            // A module of this category must exist; its price total is recomputed from the updated
            // cache.
            GetMIVATIXParentByType(type).UpdateModificationPriceTotal();
        }
    }

    /// <summary>
    /// Deletes on the server by id and, only on success, removes the entry from the cache and
    /// recomputes the category's price total.
    /// </summary>
    public IEnumerator DeleteGlobalModificationRequest(GlobalModification toDelete, TypeMIVATIX type)
    {
        WWWForm form = new WWWForm();
        form.AddField("toDelete", toDelete.id);

        UnityWebRequest www = UnityWebRequest.Post(root + m_DeleteGlobalModifPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // List.Remove drops the first cached entry equal to toDelete and does nothing when
            // there is none.
            m_GlobalModifications.Remove(toDelete);
            GetMIVATIXParentByType(type).UpdateModificationPriceTotal();
        }
    }

    /// <summary>
    /// Returns the first material label whose label id matches, or null.
    /// </summary>
    public LabelComponent GetLinkedLabelByID(int id)
    {
        for (int i = 0; i < instance.m_LabelMaterialList.Count; i++)
        {
            if (instance.m_LabelMaterialList[i].m_Label.id == id)
                return instance.m_LabelMaterialList[i];
        }

        return null;
    }
    /// <summary>
    /// True as soon as any module reports the furniture; every slot of m_MIVATIXList is queried.
    /// </summary>
    public bool FurnitureExist(FurnitureBehaviour furni)
    {
        bool foundObject = false;
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if (m_MIVATIXList[i].FurnitureExist(furni))
            {
                foundObject = true;
                break;
            }
        }
        return foundObject;
    }

    /// <summary>
    /// Sorts categories into the two request groups; Custom, Option, Count and unlisted values fall
    /// into Choice.
    /// </summary>
    public static TypeRequest GetTypeRequest(TypeMIVATIX typeMIVATIX)
    {
        switch (typeMIVATIX)
        {
            case TypeMIVATIX.Sol:
            case TypeMIVATIX.Mur:
            case TypeMIVATIX.Plin:
            case TypeMIVATIX.Cuis:
            case TypeMIVATIX.Plaf:
            case TypeMIVATIX.Color:
            case TypeMIVATIX.Menui:
                return TypeRequest.Choice;

            case TypeMIVATIX.Elec:
            case TypeMIVATIX.Sdb:
            case TypeMIVATIX.Pte:
            case TypeMIVATIX.Plom:
            case TypeMIVATIX.Cloi:
                return TypeRequest.Mivatix;

            case TypeMIVATIX.Custom:
            case TypeMIVATIX.Option:
            case TypeMIVATIX.Count:
            default:
                return TypeRequest.Choice;
        }
    }
    /// <summary>
    /// Sends one request for every category in the group that is date-valid and enabled in the
    /// manager. The loop walks the integer values from 0 to Count-1, so the enum values must be
    /// contiguous, and each category in the group needs a module.
    /// </summary>
    public IEnumerator SendRequestGroupOfModification(TypeRequest group)
    {
        WWWForm form = new WWWForm();
        for(int i = 0; i < (int)TypeMIVATIX.Count; i++)
        {
            if(GetTypeRequest((TypeMIVATIX)i) == group)
            {
                MIVATIXParent obj = GetMIVATIXParentByType((TypeMIVATIX)i);
                if(obj.isDateValid && obj.isActivateInManager)
                {
                    // The switch number matches GetSpecificMIVATIXByTag. It is added just before
                    // the record id, which keeps the two arrays paired by position: Elec and Plom,
                    // for example, give ids_switch[] 0,7 and ids[] elec id, plom id.
                    switch ((TypeMIVATIX)i)
                    {
                        case TypeMIVATIX.Elec:
                            {
                                form.AddField("ids_switch[]", 0);
                                break;
                            }
                        case TypeMIVATIX.Sol:
                            {
                                form.AddField("ids_switch[]", 1);
                                break;
                            }
                        case TypeMIVATIX.Mur:
                            {
                                form.AddField("ids_switch[]", 2);
                                break;
                            }
                        case TypeMIVATIX.Sdb:
                            {
                                form.AddField("ids_switch[]", 3);
                                break;
                            }
                        case TypeMIVATIX.Plin:
                            {
                                form.AddField("ids_switch[]", 4);
                                break;
                            }
                        case TypeMIVATIX.Cuis:
                            {
                                form.AddField("ids_switch[]", 5);
                                break;
                            }
                        case TypeMIVATIX.Pte:
                            {
                                form.AddField("ids_switch[]", 6);
                                break;
                            }
                        case TypeMIVATIX.Plom:
                            {
                                form.AddField("ids_switch[]", 7);
                                break;
                            }
                        case TypeMIVATIX.Cloi:
                            {
                                form.AddField("ids_switch[]", 8);
                                break;
                            }
                        case TypeMIVATIX.Plaf:
                            {
                                form.AddField("ids_switch[]", 9);
                                break;
                            }
                        case TypeMIVATIX.Color:
                            {
                                form.AddField("ids_switch[]", 10);
                                break;
                            }
                        case TypeMIVATIX.Menui:
                            {
                                form.AddField("ids_switch[]", 11);
                                break;
                            }
                    }
                    form.AddField("ids[]", obj.m_MIVATIXObject.id);
                    // The local state is set to 1 before the response arrives, so it stays 1 even
                    // when the request fails.
                    obj.m_MIVATIXObject.state = 1;
                }
            }
        }
        UnityWebRequest www1 = UnityWebRequest.Post(LoadingManager.root + m_SendRequestGroupPhp, form);
        www1.downloadHandler = new DownloadHandlerBuffer();
        yield return www1.SendWebRequest();

        if (www1.isNetworkError || www1.isHttpError)
        {
            Debug.Log(www1.error);
            Debug.Log(www1.downloadHandler.text);
        }
        else
        {
            // The rebuild comes first so that the buttons and colours show state 1, and then each
            // module of the group is told the send is done.
            RefreshButtonMIVATIX(false);
            for (int i = 0; i < (int)TypeMIVATIX.Count; i++)
            {
                if (GetTypeRequest((TypeMIVATIX)i) == group)
                {
                    MIVATIXParent obj = GetMIVATIXParentByType((TypeMIVATIX)i);
                    // The tag lookup returns the first module with that tag, which is the same
                    // module whenever tags are unique.
                    GetMIVATIXParentByTag(obj.m_MIVATIXType).OnSendMIVATIX();
                }
            }
        }

        yield return 0;
    }
    /// <summary>
    /// Numbers the modifications of every module whose request type has integer value 0 with one
    /// running counter starting at 1, in module order. Two modifications in the first module and
    /// three in the next get 1, 2 and then 3, 4, 5. already_use is reset on each one.
    /// </summary>
    public void UpdateModifsNumbers()
    {
        int currModifNumber = 1;
        for (int i = 0; i < m_MIVATIXList.Count; i++)
        {
            if((int)GetTypeRequest(m_MIVATIXList[i].m_TypeMIVATIX) == 0)
            {
                List<ModificationMIVATIX> obj = m_MIVATIXList[i].GetMivatixModifications(m_MIVATIXList[i].m_TypeMIVATIX);
                for(int j = 0; j < obj.Count; j++)
                {
                    obj[j].number_plan = currModifNumber++;
                    obj[j].already_use = false;
                }
            }
        }
    }
}
