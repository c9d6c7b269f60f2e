/*
 * Keeps the list of modification records for one container and keeps it in step with three server
 * scripts, while moving room fixtures between their base and chosen models. GetModificationList
 * loads the saved records, and ApplyModification replays each model swap on the matching scene
 * furniture. Menu and toggle actions call AddSalledebainModification or
 * DeleteSalledebainModification, which build or find a record and post it through
 * UpdateSalledebainModification or DeleteSalledebainModificationRequest; each successful reply
 * recomputes the price total. GetAssociatedFloor must run before any floor lookup, because those
 * lookups match its per-type lists against OrbitControls.m_LockedFloor, the floor collider that
 * stands for the current room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using elronor;

public class MIVATIXSalleDeBain : MIVATIXParent
{
    /// <summary>
    /// Every record this container knows about, both loaded from the server and created locally.
    /// Each entry is the same object that gets posted, so an id returned by the server is written
    /// back into the entry in this list. A state of 0 marks a record as having changes to send.
    /// </summary>
    public List<ModificationSalleDeBain> m_ModificationList = new List<ModificationSalleDeBain>();
    /// <summary>
    /// Labels whose m_AllSurfaces HighLightLabelSurface highlights or clears; ResetMIVATIX empties
    /// the list.
    /// </summary>
    public List<LabelComponent> m_LabelSDBPur = new List<LabelComponent>();
    public List<LabelComponent> m_LabelFaience = new List<LabelComponent>();
    /// <summary>
    /// Pairs of furniture carrying type ID 244 with the floor collider found under them, rebuilt by
    /// GetAssociatedFloor.
    /// </summary>
    public List<LinkedObjectFloor> m_PareList = new List<LinkedObjectFloor>();
    /// <summary>
    /// Pairs of furniture carrying type ID 252 with their floor collider; LockCategoriesFromFloor
    /// and OpenModificationLaveMain search it.
    /// </summary>
    public List<LinkedObjectFloor> m_LaveMainList = new List<LinkedObjectFloor>();
    /// <summary>
    /// Pairs of furniture carrying type ID 253 with their floor collider; LockCategoriesFromFloor
    /// reads it to decide whether to show m_WCButton.
    /// </summary>
    public List<LinkedObjectFloor> m_WCList = new List<LinkedObjectFloor>();
    /// <summary>
    /// Pairs of furniture carrying type ID 243 with their floor collider; SwitchBainDouche changes
    /// the model of every entry on the locked floor.
    /// </summary>
    public List<LinkedObjectFloor> m_PommeauList = new List<LinkedObjectFloor>();
    /// <summary>
    /// Pairs of furniture carrying type ID 247 or 248 with their floor collider; the floor lookups
    /// take the first entry whose floor is the locked floor.
    /// </summary>
    public List<LinkedObjectFloor> m_ReceiverList = new List<LinkedObjectFloor>();
    private int lastCount;

    /// <summary>
    /// Paths are relative to LoadingManager.root. The read script takes the field "wantedId", the
    /// update script takes a JSON record in "data" and replies with an integer id, and the delete
    /// script takes the record id in "toDelete".
    /// </summary>
    readonly string m_ReadMIVATIXSalledeauPhp = "library/phps/unity/MIVATIX/GetSalledeauModifications.php";
    readonly string m_UpdateMIVATIXSalledeauPhp = "library/phps/unity/MIVATIX/UpdateSalledeauModification2.php";
    readonly string m_DeleteMIVATIXSalledeauPhp = "library/phps/unity/MIVATIX/DeleteSalledeauModification.php";

    /// <summary>
    /// Replies with a bare JSON array of object descriptions; ApplyModification wraps it so
    /// JsonUtility can parse it.
    /// </summary>
    readonly string m_ReadObjectPhp = "library/phps/unity/appartement/GetObjectID.php";

    //Config Panel
    [Header("Choice modification")]
    [Header("UI Elements")]
    public GameObject m_OverviewPanel;
    public Button m_MitigeurButton;
    public Button m_PommeauDoucheButton;
    public Button m_VasqueButton;
    public Button m_SwitchDoucheBainButton;
    public Button m_HauteurFaienceButton;
    public Button m_PareDoucheButton;
    public Button m_SecheServietteButton;
    public Button m_LaveMainButton;
    public Button m_WCButton;

    [Header("Mesh modification panel")]
    public GameObject m_ModificationPanel;
    public TMPro.TextMeshProUGUI m_TitleText;

    [Header("Switch receiver panel")]
    public GameObject m_SwitchReceiverPanel;
    public Toggle m_SwitchReceiverToggle;
    public TMPro.TextMeshProUGUI m_SwitchPrice;
    /// <summary>
    /// The single type ID that UpdateHighlight passes to ObjectManager. SetTypeToHighlight treats
    /// any value above 0 differently from 0 and -1.
    /// </summary>
    public int typeToSelect = -1;
    public List<LabelComponent> m_CurrentFaience = new List<LabelComponent>();
    bool firstLoad = true;
    /// <summary>
    /// When true, the next SwitchBainDouche call only resets this flag and returns, without
    /// touching any model.
    /// </summary>
    bool handSet = false;
    # region Initialisation
    /// <summary>
    /// Replaces the inspector references with the ones held by the CanvasManager singleton, so
    /// those references are already set when base.Start runs.
    /// </summary>
    public override void Start()
    {
        m_TypeMIVATIX = TypeMIVATIX.Sdb;
        m_MIVATIXType = "salledebain";
        m_OverviewPanel = CanvasManager.instance.m_OverviewPanel;
        m_MitigeurButton = CanvasManager.instance.m_MitigeurButton;
        m_PommeauDoucheButton = CanvasManager.instance.m_PommeauDoucheButton;
        m_VasqueButton = CanvasManager.instance.m_VasqueButton;
        m_SwitchDoucheBainButton = CanvasManager.instance.m_SwitchDoucheBainButton;
        m_HauteurFaienceButton = CanvasManager.instance.m_HauteurFaienceButton;
        m_PareDoucheButton = CanvasManager.instance.m_PareDoucheButton;
        m_SecheServietteButton = CanvasManager.instance.m_SecheServietteButton;
        m_LaveMainButton = CanvasManager.instance.m_LaveMainButton;
        m_WCButton = CanvasManager.instance.m_WCButton;
        m_ModificationPanel = CanvasManager.instance.m_ModificationPanel;
        m_TitleText = CanvasManager.instance.m_TitleText;
        m_SwitchReceiverPanel = CanvasManager.instance.m_SwitchReceiverPanel;
        m_SwitchReceiverToggle = CanvasManager.instance.m_SwitchReceiverToggle;
        m_SwitchPrice = CanvasManager.instance.m_SwitchPrice;
        base.Start();
    }
    /// <summary>
    /// This override has an empty body, so the base class per-frame logic never runs for this
    /// container.
    /// </summary>
    public override void Update()
    {
    }
    #endregion

    #region ContainerMethod
    /// <summary>
    /// Returns true as soon as any record has state 0. When none does, it falls back to
    /// MIVATIXManager's global state for "salledebain".
    /// </summary>
    public override bool HaveModificationToSend()
    {
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].state == 0)
            {
                return true;
            }
        }
        if (MIVATIXManager.instance.CheckGlobalModState(m_MIVATIXType))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Rebuilds the floor lists before ApplyModification starts, because the replay reads furniture
    /// state. The coroutine runs across frames, so the button is enabled before the replay has
    /// finished.
    /// </summary>
    public override void OnReadyMIVATIX()
    {
        base.OnReadyMIVATIX();

        GetAssociatedFloor();

        StartCoroutine(ApplyModification());
        CanvasManager.instance.m_SalleDeauButton.GetComponent<ButtonInteractive>().ActivateButton(true);

    }

    public override void OnSendMIVATIX()
    {
        base.OnSendMIVATIX();
        CanvasManager.instance.m_SalleDeauButton.GetComponent<ButtonInteractive>().ActivateButton(true);

    }

    /// <summary>
    /// Empties the same five lists that GetAssociatedFloor clears before refilling them.
    /// </summary>
    public void ResetListingSDB()
    {
        m_PommeauList.Clear();
        m_PareList.Clear();
        m_LaveMainList.Clear();
        m_ReceiverList.Clear();
        m_WCList.Clear();
    }

    /// <summary>
    /// Rebuilds all five furniture-to-floor lists from ObjectManager's current objects, so the
    /// lists drift out of date when objects move or change type between calls.
    /// </summary>
    public void GetAssociatedFloor()
    {
        m_PommeauList.Clear();
        m_PareList.Clear();
        m_LaveMainList.Clear();
        m_ReceiverList.Clear();
        m_WCList.Clear();

        for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
        {
            FurnitureBehaviour fb = ObjectManager.instance.m_ObjectsInfo[i];
            // The tests are an else-if chain in the order 243, 244, 252, 253, then 247 or 248. An
            // object carrying several of these IDs goes only into the first matching list: one
            // with both 244 and 247 lands in m_PareList, not m_ReceiverList. Objects with no floor
            // below them are left out of every list.
            if (fb.m_ObjectInfo.m_TypeID.Contains(243))
            {
                GameObject floor = GetFloor(fb.gameObject);
                if (floor != null)
                {
                    LinkedObjectFloor linkObj = new LinkedObjectFloor(fb, floor);
                    m_PommeauList.Add(linkObj);
                }
            }
            else if (fb.m_ObjectInfo.m_TypeID.Contains(244))
            {
                GameObject floor = GetFloor(fb.gameObject);
                if (floor != null)
                {
                    LinkedObjectFloor linkObj = new LinkedObjectFloor(fb, floor);
                    m_PareList.Add(linkObj);
                }

            }
            else if (fb.m_ObjectInfo.m_TypeID.Contains(252))
            {
                GameObject floor = GetFloor(fb.gameObject);
                if (floor != null)
                {
                    LinkedObjectFloor linkObj = new LinkedObjectFloor(fb, floor);
                    m_LaveMainList.Add(linkObj);
                }

            }
            else if (fb.m_ObjectInfo.m_TypeID.Contains(253))
            {
                GameObject floor = GetFloor(fb.gameObject);
                if (floor != null)
                {
                    LinkedObjectFloor linkObj = new LinkedObjectFloor(fb, floor);
                    m_WCList.Add(linkObj);
                }

            }
            else if (fb.m_ObjectInfo.m_TypeID.Contains(247) || fb.m_ObjectInfo.m_TypeID.Contains(248))
            {
                GameObject floor = GetFloor(fb.gameObject);
                if (floor != null)
                {
                    LinkedObjectFloor linkObj = new LinkedObjectFloor(fb, floor);
                    m_ReceiverList.Add(linkObj);
                }

            }
        }

    }

    GameObject GetFloor(GameObject go)
    {
        // The ray starts 0.1 units above the object's pivot, so a pivot lying exactly on the floor
        // still begins above the collider. It points straight down, reaches up to 1000 units and
        // only tests the "Appartement" layer. The first collider hit counts as the floor.
        int mask = LayerMask.GetMask("Appartement");
        RaycastHit hit;
        if (Physics.Raycast(new Ray(go.transform.position + Vector3.up / 10.0f, -Vector3.up), out hit, 1000, mask))
        {
            return hit.collider.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Pairs a piece of furniture with the floor collider under it. A default-constructed value has
    /// a null _Furniture, which callers use to mean that no match was found.
    /// </summary>
    [Serializable]
    public struct LinkedObjectFloor
    {
        public FurnitureBehaviour _Furniture;
        public GameObject _Floor;

        public LinkedObjectFloor(FurnitureBehaviour furni, GameObject floor)
        {
            _Furniture = furni;
            _Floor = floor;
        }
    }

    /// <summary>
    /// Toggles the container: it does nothing until isReadyToUse is set, opens when inactive and
    /// closes when already active.
    /// </summary>
    public override void OpenMIVATIX()
    {
        if (!isReadyToUse)
            return;
        if (!isActivate)
        {
            base.OpenMIVATIX();

            isActivate = true;
            if (InputController.instance.currentView == InputController.InputMode.FPS)
            {
                RaycastHit hit;
                // In first-person view this casts from the camera straight down, up to 9 units,
                // against every layer. If the collider's name contains "_SDB", "_SAN" or "_SDE",
                // that floor becomes the locked room and the overview panel opens for it directly.
                // Any other result switches to the orbit selection view.
                if (Physics.Raycast(new Ray(Camera.main.transform.position, -Vector3.up), out hit, 9))
                {
                    if (hit.collider.gameObject.name.Contains("_SDB") || hit.collider.gameObject.name.Contains("_SAN") || hit.collider.gameObject.name.Contains("_SDE"))
                    {
                        UpdateMIVATIXIcon();
                        m_SwitchReceiverPanel.SetActive(false);
                        // The lists are rebuilt before LockCategoriesFromFloor and
                        // CheckAllReceiverState, because both match the lists against the floor
                        // that was just locked.
                        GetAssociatedFloor();
                        Camera.main.GetComponent<OrbitControls>().m_LockedFloor = hit.collider.gameObject;
                        HighLightLabelSurface(false);
                        LockCategoriesFromFloor(hit.collider.gameObject);
                        CheckAllReceiverState();
                        m_OverviewPanel.SetActive(true);
                    }
                    else
                    {
                        ChangeCameraForSelection();
                    }
                }
                else
                {
                    ChangeCameraForSelection();
                }
            }
            else
            {
                ChangeCameraForSelection();
            }
        }
        else
        {
            CloseMIVATIX();
        }
    }

    /// <summary>
    /// While ObjectManager reports an active snap-to-wall, the call is ignored and the container
    /// stays open.
    /// </summary>
    public override void CloseMIVATIX()
    {
        if (isActivate && !ObjectManager.instance.IsASnapToWallActivate())
        {
            base.CloseMIVATIX();

            // Passing -1 clears the selected type and hides the overview, then closing hides every
            // label set and panel and releases the locked floor.
            SetTypeToHighlight(-1);
            isActivate = false;

            UpdateLabelVisibility(false);
            UpdateLabelVisibilitySwitch(false);
            UpdateMIVATIXIcon();
            HighLightLabelSurface(false);
            m_OverviewPanel.SetActive(false);
            m_SwitchReceiverPanel.SetActive(false);
            m_ModificationPanel.SetActive(false);

            CanvasManager.instance.m_FaiencePanel.SetActive(false);
            Camera.main.GetComponent<OrbitControls>().m_LockedFloor = null;
        }
    }

    /// <summary>
    /// Used when no room floor was found under the camera. It shows the room labels, unlocks the
    /// floor, forces orbit input and animates the camera above the loaded model.
    /// </summary>
    void ChangeCameraForSelection()
    {
        UpdateLabelVisibility(true);
        UpdateMIVATIXIcon();
        m_SwitchReceiverPanel.SetActive(false);

        Camera.main.GetComponent<OrbitControls>().m_LockedFloor = null;
        HighLightLabelSurface(true);

        if (InputController.instance.currentView != InputController.InputMode.ORBIT)
        {
            InputController.instance.ChangeInputMode(InputController.InputMode.ORBIT, false, false);
        }


        //Call Camera Move

        Bounds objBounds = InputController.GetBounds(CanvasManager.instance.m_FileLoader.gameObject);
        Vector3 container_center = objBounds.center;
        // The camera starts above the centre of the loaded model's bounds, raised by 1.5 times the
        // larger horizontal extent. For example, bounds 20 by 8 on x and z with centre y 0 give a
        // start point 30 units above the centre.
        Vector3 newStartPos = new Vector3(container_center.x, container_center.y + (Mathf.Max(objBounds.size.x, objBounds.size.z) * 1.5f), container_center.z);

        OrbitControls orbitSystem = Camera.main.GetComponent<OrbitControls>();
        Vector3 dir = orbitSystem.target.position - container_center;
        Vector3 _pos = orbitSystem.target.position + dir.normalized / 100f;
        Spherical spheric = orbitSystem.GetSpherical(container_center, newStartPos);


        Animates.OrbitCamera(orbitSystem, spheric, container_center, delegate ()
        {
        }, 0.7f);

        // The lists are rebuilt again after the camera starts moving, so later floor lookups see
        // the current objects.
        GetAssociatedFloor();
    }

    /// <summary>
    /// Stores the type that will be highlighted, hides the overview panel and switch labels, then
    /// refreshes the highlight.
    /// </summary>
    public void SetTypeToHighlight(int type)
    {
        typeToSelect = type;
        // A positive type calls ToggleSelectionMode twice, with false and then true as second
        // argument. A value of 0 or -1 makes only the first call.
        if (typeToSelect > 0)
        {
            InputController.instance.ToggleSelectionMode(true, false);
            InputController.instance.ToggleSelectionMode(true, true);
        }
        else
        {
            InputController.instance.ToggleSelectionMode(true, false);
        }

        m_OverviewPanel.SetActive(false);
        UpdateLabelVisibilitySwitch(false);
        UpdateHighlight(true);
    }

    public void UpdateHighlight(bool enable)
    {
        // Always passes exactly one type, the current typeToSelect, to ObjectManager.
        int[] _types = new int[] { typeToSelect };
        ObjectManager.instance.SetHighLightOnObjectOfType(enable, _types);
    }

    /// <summary>
    /// SetTypeToHighlight hides the switch labels, so the labels are shown only after it returns;
    /// calling the two in the other order would hide them again.
    /// </summary>
    public void ToggleSwitchDB(bool enable)
    {
        SetTypeToHighlight(0);
        UpdateLabelVisibilitySwitch(enable);
    }

    #endregion

    /// <summary>
    /// Clears the records and highlight labels before the base reset. The five floor lists are left
    /// untouched.
    /// </summary>
    public override void ResetMIVATIX()
    {
        m_ModificationList.Clear();
        m_LabelSDBPur.Clear();

        base.ResetMIVATIX();
    }

    /// <summary>
    /// Counts every record whatever its state. The base count is used only when the list is empty.
    /// </summary>
    public override int GetCountModification()
    {
        if (m_ModificationList.Count > 0)
        {

            return m_ModificationList.Count;
        }
        else
        {
            return base.GetCountModification();
        }
    }

    public void HighLightLabelSurface(bool enable)
    {
        for (int i = 0; i < m_LabelSDBPur.Count; i++)
        {
            ObjectManager.instance.HighlightAppartementSurfaces(m_LabelSDBPur[i].m_AllSurfaces, enable);
        }
    }

    #region Data

    /// <summary>
    /// Posts the mivatix_id of the displayed apartment and appends the records it receives.
    /// </summary>
    public override IEnumerator GetModificationList()
    {
        base.GetModificationList();

        //Use ont he form to identify the client
        WWWForm form = new WWWForm();
        form.AddField("wantedId", ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMIVATIXSalledeauPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The server replies with a bare JSON array, and JsonUtility cannot parse a top-level
            // array, so the text is wrapped as the "sdb_modifs" field. Records are appended to the
            // list without clearing it, so calling this twice without ResetMIVATIX leaves
            // duplicates. After a network or HTTP error only the error is logged.
            ListModificationSalleDeBain temp = JsonUtility.FromJson<ListModificationSalleDeBain>("{\"sdb_modifs\":" + www.downloadHandler.text + "}");

            for (int i = 0; i < temp.sdb_modifs.Length; i++)
            {
                m_ModificationList.Add(temp.sdb_modifs[i]);
            }
        }

        yield return 0;
    }

    /// <summary>
    /// First refreshes the WC, receiver and basin state of every object, then replays each model
    /// change that is not deleted. There is one sequential request per matching furniture, and each
    /// waits for ChangeModel to finish before the next begins.
    /// </summary>
    public override IEnumerator ApplyModification()
    {
        for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
        {
            CheckWCState(ObjectManager.instance.m_ObjectsInfo[i]);
            CheckReceiverState(ObjectManager.instance.m_ObjectsInfo[i]);
            ObjectManager.instance.m_ObjectsInfo[i].SetVasqueRobinet(ObjectManager.instance.m_ObjectsInfo[i].gameObject);

        }

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            // Only ModelChange records are replayed; records of any other type, such as
            // tile-height changes, are skipped here.
            if (m_ModificationList[i].state != (int)ModificationMIVATIX.ModifState.Deleted)
            {
                if (m_ModificationList[i].modificationType == (int)ModificationMIVATIX.ModifType.ModelChange)
                {
                    for (int j = 0; j < ObjectManager.instance.m_ObjectsInfo.Count; j++)
                    {
                        // The inner loop does not stop at the first match, so every object sharing
                        // the record's furnitureID is changed. A furnitureID of 0 never matches.
                        if (ObjectManager.instance.m_ObjectsInfo[j].m_FurnitureInfo.id == m_ModificationList[i].furnitureID && m_ModificationList[i].furnitureID != 0)
                        {
                            WWWForm form = new WWWForm();
                            form.AddField("wantedId", m_ModificationList[i].currentObjectID.ToString());

                            UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadObjectPhp, form);
                            www.downloadHandler = new DownloadHandlerBuffer();
                            yield return www.SendWebRequest();

                            if (www.isNetworkError || www.isHttpError)
                            {
                                Debug.Log(www.error);
                            }
                            else
                            {
                                // The reply is wrapped as "listObject" for JsonUtility, and only
                                // its first element is used as the new model.
                                ListObjectDIVE objTemp = JsonUtility.FromJson<ListObjectDIVE>("{\"listObject\":" + www.downloadHandler.text + "}");
                                objTemp.listObject[0].GenerateArray();
                                yield return StartCoroutine(ObjectManager.instance.m_ObjectsInfo[j].ChangeModel(objTemp.listObject[0], null, true));
                                CheckWCState(ObjectManager.instance.m_ObjectsInfo[j]);
                                CheckReceiverState(ObjectManager.instance.m_ObjectsInfo[j]);
                            }
                        }
                    }
                }
            }
        }
        // The project price labels are reset to "+0" followed by the currency, and
        // UpdateModificationPriceTotal then recomputes the real total.
        m_MyProjectTextPrice.text = "+0 " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        m_MyProjectPricePortrait.text = "+0 " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;

        UpdateModificationPriceTotal();
        yield return 0;
    }

    /// <summary>
    /// Posts one record as JSON and updates its id from the reply. It then recomputes prices,
    /// refreshes the receivers and asks the "peinture" container to refresh its own list.
    /// </summary>
    public IEnumerator UpdateSalledebainModification(ModificationSalleDeBain toUpdate)
    {
        BaseUpdateModification();
        WWWForm form = new WWWForm();
        // The state is set to 0 before the record is serialised and stays 0 after a successful
        // reply, so HaveModificationToSend keeps reporting this record.
        toUpdate.state = 0;
        form.AddField("data", JsonUtility.ToJson(toUpdate));

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UpdateMIVATIXSalledeauPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The reply must be plain integer text or int.Parse throws. A nonzero reply becomes
            // the record's id, so a new record posted with id 0 gets the server id, and later
            // posts of the same object carry it.
            if (int.Parse(www.downloadHandler.text) != 0)
            {
                toUpdate.id = int.Parse(www.downloadHandler.text);
            }

            UpdateModificationPriceTotal();
            for (int i = 0; i < m_ReceiverList.Count; i++)
            {
                CheckReceiverState(m_ReceiverList[i]._Furniture);
            }

            (MIVATIXManager.instance.GetMIVATIXParentByTag("peinture") as MIVATIXPeinture).RefreshAllModif();
        }
    }

    /// <summary>
    /// Posts the record's id and, only when the request succeeds, removes the record locally and
    /// refreshes prices, receivers and lists. After a failure the record stays in
    /// m_ModificationList.
    /// </summary>
    public IEnumerator DeleteSalledebainModificationRequest(ModificationSalleDeBain toDelete)
    {

        WWWForm form = new WWWForm();
        form.AddField("toDelete", toDelete.id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_DeleteMIVATIXSalledeauPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // Removes the record by reference, so the object passed in must be the same instance
            // held in the list.
            m_ModificationList.Remove(toDelete);
            UpdateModificationPriceTotal();
            CheckAllReceiverState();

            // The modification list is rebuilt only when this container's project list is the one
            // currently open.
            if (CanvasManager.instance.lastProjectOpen == m_TypeMIVATIX)
            {
                CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);

            }
            (MIVATIXManager.instance.GetMIVATIXParentByTag("peinture") as MIVATIXPeinture).RefreshAllModif();

        }
    }

    #endregion

    #region Modification

    /// <summary>
    /// Records or updates a model change for one piece of furniture; any other type only triggers
    /// the state update at the end.
    /// </summary>
    public void AddSalledebainModification(FurnitureBehaviour furniture, int type)
    {
        ModificationSalleDeBain mivatixMod = null;
        switch (type)
        {

            case (int)ModificationMIVATIX.ModifType.ModelChange:

                // A new record is created and posted even when the current model equals the base
                // one. Only an existing record that returns to its base model is deleted.
                mivatixMod = GetExistingModificationByType(type, furniture);

                if (mivatixMod == null)
                {
                    mivatixMod = new ModificationSalleDeBain();

                    mivatixMod.id = 0;
                    mivatixMod.idMIVATIXSalledeau = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
                    mivatixMod.modificationType = type;
                    mivatixMod.baseObjectID = furniture.m_BaseObjectInfo.id;
                    mivatixMod.currentObjectID = furniture.m_ObjectInfo.id;
                    mivatixMod.furnitureID = furniture.m_FurnitureInfo.id;
                    mivatixMod.addedModificationID = 0;
                    mivatixMod.basePositionX = 0;
                    mivatixMod.basePositionY = 0;
                    mivatixMod.basePositionZ = 0;
                    mivatixMod.currentPositionX = 0;
                    mivatixMod.currentPositionY = 0;
                    mivatixMod.currentPositionZ = 0;
                    mivatixMod.baseRotationX = 0;
                    mivatixMod.baseRotationY = 0;
                    mivatixMod.baseRotationZ = 0;
                    mivatixMod.currentRotationX = 0;
                    mivatixMod.currentRotationY = 0;
                    mivatixMod.currentRotationZ = 0;
                    mivatixMod.state = 0;

                    // The price is that of the model currently on the furniture, as returned by
                    // GetModifPrice.
                    mivatixMod.modif_price = GetModifPrice(furniture, type);
                    mivatixMod.emplacement = GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward);

                    m_ModificationList.Add(mivatixMod);

                    // The WC and receiver state are refreshed before the post starts, so the scene
                    // updates without waiting for the server.
                    CheckWCState(furniture);
                    CheckReceiverState(furniture);

                    StartCoroutine(UpdateSalledebainModification(mivatixMod));
                }
                else if (mivatixMod != null)
                {
                    // Both IDs and the price are refreshed from the furniture. Matching base and
                    // current IDs mean the piece is back to its original model, so the record is
                    // deleted on the server; otherwise it is posted again.
                    mivatixMod.baseObjectID = furniture.m_BaseObjectInfo.id;
                    mivatixMod.currentObjectID = furniture.m_ObjectInfo.id;
                    mivatixMod.modif_price = GetModifPrice(furniture, type);
                    CheckWCState(furniture);
                    CheckReceiverState(furniture);
                    //Update

                    if (mivatixMod.baseObjectID != mivatixMod.currentObjectID)
                    {
                        StartCoroutine(UpdateSalledebainModification(mivatixMod));
                    }
                    else
                    {
                        //Delete
                        DeleteSalledebainModification(furniture, type);
                    }
                }

                break;
            default:
                break;
        }

        // Runs for every call whatever the type, with 0 as the last argument.
        StartCoroutine(UpdateMIVATIXState((int)TypeMIVATIX.Sdb,
            ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, 0));
    }

    /// <summary>
    /// Records or updates a tile-height choice on a label, keyed by the label's id;
    /// m_ActualFaienceDisplayIndex 0 means no change.
    /// </summary>
    public void AddSalledebainModification(LabelComponent label, int type)
    {
        ModificationSalleDeBain mivatixMod = null;
        switch (type)
        {
            case (int)ModificationMIVATIX.ModifType.FaienceModification:
                //Récuperer la modif existante
                mivatixMod = GetExistingModificationByType(type, label);

                //Si modif nul alors Createur de mod et add dans la list avec lien vers mod psécifique
                if (mivatixMod == null)
                {

                    // No record is created for index 0. For example, index 2 creates a record with
                    // type_faience 2 and price 0. Setting that label back to 0 later deletes the
                    // record.
                    if (label.m_ActualFaienceDisplayIndex == 0)
                        return;

                    mivatixMod = new ModificationSalleDeBain();

                    mivatixMod.id = 0;
                    mivatixMod.idMIVATIXSalledeau = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
                    mivatixMod.modificationType = type;
                    mivatixMod.baseObjectID = 0;
                    mivatixMod.currentObjectID = 0;
                    mivatixMod.furnitureID = 0;
                    mivatixMod.addedModificationID = 0;
                    mivatixMod.basePositionX = 0;
                    mivatixMod.basePositionY = 0;
                    mivatixMod.basePositionZ = 0;
                    mivatixMod.currentPositionX = 0;
                    mivatixMod.currentPositionY = 0;
                    mivatixMod.currentPositionZ = 0;
                    mivatixMod.baseRotationX = 0;
                    mivatixMod.baseRotationY = 0;
                    mivatixMod.baseRotationZ = 0;
                    mivatixMod.currentRotationX = 0;
                    mivatixMod.currentRotationY = 0;
                    mivatixMod.currentRotationZ = 0;
                    mivatixMod.state = 0;

                    mivatixMod.modif_price = 0;
                    mivatixMod.emplacement = GetModifEmplacement(label.gameObject.transform.position, label.gameObject.transform.forward, true);
                    mivatixMod.label_id = label.m_Label.id;
                    mivatixMod.type_faience = label.m_ActualFaienceDisplayIndex;

                    m_ModificationList.Add(mivatixMod);
                    StartCoroutine(UpdateSalledebainModification(mivatixMod));
                }
                //Sinon
                else if (mivatixMod != null)
                {
                    mivatixMod.type_faience = label.m_ActualFaienceDisplayIndex;

                    // An existing record always takes the new index first. A nonzero index
                    // re-posts it, and 0 sends a delete request.
                    if (label.m_ActualFaienceDisplayIndex != 0)
                    {
                        StartCoroutine(UpdateSalledebainModification(mivatixMod));
                    }
                    else
                    {
                        DeleteSalledebainModification(label, type);
                    }
                }

                break;
            default:
                break;
        }

        StartCoroutine(UpdateMIVATIXState((int)TypeMIVATIX.Sdb,
            ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, 0));
    }

    /// <summary>
    /// The WC and receiver state are refreshed even when no record exists for this furniture. A
    /// delete request is sent only when a matching record is found.
    /// </summary>
    public void DeleteSalledebainModification(FurnitureBehaviour furniture, int type)
    {
        switch (type)
        {

            case (int)ModificationMIVATIX.ModifType.ModelChange:

                ModificationSalleDeBain existMod = GetExistingModificationByType(type, furniture);
                CheckWCState(furniture);
                CheckReceiverState(furniture);

                if (existMod != null)
                {
                    StartCoroutine(DeleteSalledebainModificationRequest(existMod));
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sends a delete request for the label's FaienceModification record when one exists; other
    /// types do nothing.
    /// </summary>
    public void DeleteSalledebainModification(LabelComponent label, int type)
    {
        switch (type)
        {
            case (int)ModificationMIVATIX.ModifType.FaienceModification:
                ModificationSalleDeBain existMod = GetExistingModificationByType(type, label);

                if (existMod != null)
                {
                    StartCoroutine(DeleteSalledebainModificationRequest(existMod));
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Returns the first record of the given type whose nonzero furnitureID equals the furniture's
    /// id, or null. It also returns null when furniture is null.
    /// </summary>
    public ModificationSalleDeBain GetExistingModificationByType(int type, FurnitureBehaviour furniture)
    {
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].modificationType == type && furniture != null && m_ModificationList[i].furnitureID != 0 && m_ModificationList[i].furnitureID == furniture.m_FurnitureInfo.id)
            {
                return m_ModificationList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same search keyed by the label's id. Records with label_id 0, such as model changes, never
    /// match.
    /// </summary>
    public ModificationSalleDeBain GetExistingModificationByType(int type, LabelComponent label)
    {

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].modificationType == type && label != null && m_ModificationList[i].label_id != 0 && m_ModificationList[i].label_id == label.m_Label.id)
            {
                return m_ModificationList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the scene furniture a record points at. Label records carry furnitureID 0, so this
    /// returns null for them.
    /// </summary>
    public FurnitureBehaviour GetFurnitureLinked(ModificationSalleDeBain mod)
    {
        for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
        {
            if (mod.furnitureID != 0 && mod.furnitureID == ObjectManager.instance.m_ObjectsInfo[i].m_FurnitureInfo.id)
            {
                return ObjectManager.instance.m_ObjectsInfo[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Only ModelChange yields a price, the price of the object now on the furniture. Every other
    /// type, or a null furniture, gives 0.
    /// </summary>
    public float GetModifPrice(FurnitureBehaviour actualFB, int type)
    {
        if (actualFB != null)
        {
            switch (type)
            {
                case (int)ModificationMIVATIX.ModifType.PommeauDouche:
                    break;
                case (int)ModificationMIVATIX.ModifType.ParedDouche:
                    break;
                case (int)ModificationMIVATIX.ModifType.ModelChange:
                    return actualFB.m_ObjectInfo.price;
                case (int)ModificationMIVATIX.ModifType.SwitchedDouBai:
                    return 0;
                default:
                    break;
            }
        }
        return 0;
    }

    /// <summary>
    /// Sums the record prices, adds the manager's global price for this type, stores the result in
    /// m_TotalPrice, pushes it to the server and refreshes every price display and the modification
    /// list.
    /// </summary>
    public override void UpdateModificationPriceTotal()
    {
        float totalPrice = 0f;
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            // Records whose furniture is no longer among ObjectManager's objects add nothing.
            // Label records have furnitureID 0 and are skipped here as well.
            if (GetFurnitureLinked(m_ModificationList[i]) != null)
            {
                switch (m_ModificationList[i].modificationType)
                {
                    case (int)ModificationMIVATIX.ModifType.PommeauDouche:
                        break;
                    case (int)ModificationMIVATIX.ModifType.ParedDouche:
                        break;
                    case (int)ModificationMIVATIX.ModifType.ModelChange:
                        // Records in state 2 add nothing. For example, ModelChange records priced
                        // 120 and 80, with the second in state 2, contribute 120 before the global
                        // price is added.
                        totalPrice += (m_ModificationList[i].state != 2) ? m_ModificationList[i].modif_price : 0;
                        break;
                    case (int)ModificationMIVATIX.ModifType.FaienceModification:
                        totalPrice += (m_ModificationList[i].state != 2) ? m_ModificationList[i].modif_price : 0;
                        break;
                    default:
                        break;
                }
            }
        }
        totalPrice += MIVATIXManager.instance.GlobalGetPriceByType(m_MIVATIXType);
        m_TotalPrice = totalPrice;
        StartCoroutine(UpdateMIVATIXPrice((int)TypeMIVATIX.Sdb, ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, m_TotalPrice));
        UpdateDisplayedPrice();
        CanvasManager.instance.UpdateTotalMIVATIXPrice();
        CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
    }

    #endregion

    #region UI_Action 

    /// <summary>
    /// Opens the model menu for the first item in m_PareList on the locked floor whose type IDs
    /// include that floor's receiver type. With no receiver, the type is 0. When nothing matches,
    /// the call does nothing.
    /// </summary>
    public void OpenModificationPareDouche()
    {
        LinkedObjectFloor linkedFloor = new LinkedObjectFloor();
        for (int i = 0; i < m_PareList.Count; i++)
        {
            if (m_PareList[i]._Floor == Camera.main.GetComponent<OrbitControls>().m_LockedFloor && m_PareList[i]._Furniture.m_ObjectInfo.m_TypeID.Contains(GetTypeOfReceiverInActualFloor()))
            {
                linkedFloor = m_PareList[i];
                break;
            }
        }

        if (linkedFloor._Furniture != null)
        {
            PopulateModificationMenu(linkedFloor._Furniture);
        }
    }

    /// <summary>
    /// Opens the model menu for the first item in m_LaveMainList on the locked floor. When none is
    /// found, the call does nothing.
    /// </summary>
    public void OpenModificationLaveMain()
    {
        LinkedObjectFloor linkedFloor = new LinkedObjectFloor();
        for (int i = 0; i < m_LaveMainList.Count; i++)
        {
            if (m_LaveMainList[i]._Floor == Camera.main.GetComponent<OrbitControls>().m_LockedFloor)
            {
                linkedFloor = m_LaveMainList[i];
                break;
            }
        }

        if (linkedFloor._Furniture != null)
        {
            PopulateModificationMenu(linkedFloor._Furniture);
        }
    }

    /// <summary>
    /// Looks at the first receiver on the locked floor and returns 247 if it carries that ID,
    /// otherwise 248. It returns 0 when no receiver is linked to that floor.
    /// </summary>
    public int GetTypeOfReceiverInActualFloor()
    {
        for (int i = 0; i < m_ReceiverList.Count; i++)
        {
            if (m_ReceiverList[i]._Floor == Camera.main.GetComponent<OrbitControls>().m_LockedFloor)
            {
                if (m_ReceiverList[i]._Furniture.m_ObjectInfo.m_TypeID.Contains(247))
                {
                    return 247;
                }
                else if (m_ReceiverList[i]._Furniture.m_ObjectInfo.m_TypeID.Contains(248))
                {
                    return 248;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the first receiver whose floor is the locked floor, or null.
    /// </summary>
    public FurnitureBehaviour GetReceiverInActualFloor()
    {
        for (int i = 0; i < m_ReceiverList.Count; i++)
        {
            if (m_ReceiverList[i]._Floor == Camera.main.GetComponent<OrbitControls>().m_LockedFloor)
            {
                return m_ReceiverList[i]._Furniture;
            }
        }

        return null;
    }

    /// <summary>
    /// Fills m_ModificationPanel with a title, a collapsible list and a separator for the models
    /// MIVATIXManager offers for caller. When there is no list, it returns before touching the
    /// panel. The list prefab's child 0 holds the scroll view and child 1 holds the two action
    /// buttons.
    /// </summary>
    public void PopulateModificationMenu(FurnitureBehaviour caller)
    {
        List<ObjectDIVE> workingList = MIVATIXManager.instance.GetWorkingList(caller, -1);

        if (workingList == null)
            return;

        m_ModificationPanel.SetActive(true);
        m_OverviewPanel.SetActive(false);

        GameObject go = m_ModificationPanel;
        // The panel's old children are deleted first, so entries from an earlier menu never build
        // up.
        Tools.DeleteChildren(go);

        GameObject title = Instantiate(CanvasManager.instance.m_LabelTitlePrefab, go.transform);
        GameObject list = Instantiate(CanvasManager.instance.m_LabelListPrefab, go.transform);
        Instantiate(CanvasManager.instance.m_LabelLINEPrefab, go.transform);
        // The tablet layout uses list heights of 430 and 380; the other layout uses 860 and 700.
        if (LoadingManager.instance.m_IsTablet)
        {
            RectTransform rt = list.transform as RectTransform;
            RectTransform rtCont = list.transform.GetChild(0).transform as RectTransform;
            rt.sizeDelta = new Vector3(rt.sizeDelta.x, 430);

            rtCont.sizeDelta = new Vector3(rtCont.sizeDelta.x, 380);
        }
        else
        {
            RectTransform rt = list.transform as RectTransform;
            RectTransform rtCont = list.transform.GetChild(0).transform as RectTransform;
            rt.sizeDelta = new Vector3(rt.sizeDelta.x, 860);

            rtCont.sizeDelta = new Vector3(rtCont.sizeDelta.x, 700);
        }

        title.GetComponent<TypeMaterialManager>().m_TypeName.text = MIVATIXManager.instance.GetWorkingListName(caller, -1);
        // Clicking the title shows or hides the list and turns the arrow to 90 degrees when open,
        // -90 when closed.
        title.GetComponent<Button>().onClick.AddListener(() =>
        {
            list.SetActive(!list.activeSelf);

            if (list.activeSelf)
            {
                title.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 90);
            }
            else
            {
                title.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
            }
        });

        // The first button records whatever model caller currently shows as a ModelChange, then
        // goes back to the overview panel.
        list.transform.GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            AddSalledebainModification(caller, (int)ModificationMIVATIX.ModifType.ModelChange);
            m_ModificationPanel.SetActive(false);
            m_OverviewPanel.SetActive(true);
            InputController.instance.ToggleSelectionMode(true, false);
        });

        // The second button restores caller's base model, when there is one, and deletes its
        // record.
        list.transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
        {
            if (caller.m_BaseObjectInfo != null)
                StartCoroutine(caller.ChangeModel(caller.m_BaseObjectInfo, null, true));
            DeleteSalledebainModification(caller, (int)ModificationMIVATIX.ModifType.ModelChange);

            m_ModificationPanel.SetActive(false);
            m_OverviewPanel.SetActive(true);
            InputController.instance.ToggleSelectionMode(true, false);
        });

        // The shared iteration list is cleared so it only holds the entries built below.
        MIVATIXManager.instance.m_ObjectListIteration.Clear();

        int typeReceiver = GetTypeOfReceiverInActualFloor();

        FurnitureBehaviour receiver = GetReceiverInActualFloor();

        for (int i = 0; i < workingList.Count; i++)
        {
            if (typeReceiver != 0)
            {
                // When the floor has a receiver, entries carrying 243 or 244 must also carry that
                // receiver's type. Entries without 243 or 244 are always kept.
                if ((workingList[i].m_TypeID.Contains(243) || workingList[i].m_TypeID.Contains(244)) && !workingList[i].m_TypeID.Contains(typeReceiver))
                    continue;
            }
            if (receiver != null)
            {
                if (workingList[i].m_TypeID.Contains(244))
                {
                    // Entries carrying 244 must share the second '!'-separated field of their
                    // detail with the receiver's detail. For example, "X!A" and "Y!A" match. A
                    // detail with no '!' on either side excludes the entry.
                    string[] detail = workingList[i].detail.Split('!');
                    string[] detailParent = receiver.m_ObjectInfo.detail.Split('!');
                    if (detail.Length <= 1 || detailParent.Length <= 1 || detail[1] != detailParent[1])
                        continue;
                }
            }

            RectTransform content = list.transform.GetChild(0).GetComponent<ScrollRect>().content;

            GameObject listItem = Instantiate(CanvasManager.instance.m_ObjectIterationPrefab, content);
            ObjectListIteration objIte = listItem.GetComponent<ObjectListIteration>();
            MIVATIXManager.instance.m_ObjectListIteration.Add(objIte);
            objIte.m_LinkedGameObject = caller;
            objIte.m_LinkedObject = workingList[i];
            StartCoroutine(MaterialManager.instance.LoadImage(workingList[i].icon, delegate (Sprite sprite)
            {
                objIte.m_Appercu.sprite = sprite;
            }));

            // Only the text before the first '!' of the detail is shown.
            string[] detailSplit = workingList[i].detail.Split('!');
            objIte.m_MaterialName.text = workingList[i].name;
            objIte.m_MaterialMaker.text = workingList[i].maker ?? "";
            objIte.m_MaterialDetail.text = detailSplit[0] ?? "";
            objIte.m_MaterialReference.text = "Reference : " + workingList[i].reference;

            // The entry for the model now on caller starts checked; every other entry starts
            // unchecked.
            if (workingList[i].id == caller.m_ObjectInfo.id)
            {
                objIte.Check();
            }
            else
            {
                objIte.UnCheck();
            }
            Debug.Log("Add Object");
            // The price is cast to int before formatting, so its fractional part is dropped.
            objIte.m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)workingList[i].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        }
    }

    /// <summary>
    /// Builds a menu with two collapsible sections, one for the 247 list and one for the 248 list.
    /// The section that does not match the nearest surface label is removed at the end. It returns
    /// only when both lists are null; a single null list leaves its section empty.
    /// </summary>
    public void PopulateModificationMenuReceveur(FurnitureBehaviour caller)
    {
        List<ObjectDIVE> workingList = MIVATIXManager.instance.GetWorkingList(caller, 247);
        List<ObjectDIVE> workingList2 = MIVATIXManager.instance.GetWorkingList(caller, 248);

        if (workingList == null && workingList2 == null)
            return;

        m_ModificationPanel.SetActive(true);
        m_OverviewPanel.SetActive(false);

        GameObject go = m_ModificationPanel;
        Tools.DeleteChildren(go);

        GameObject title = Instantiate(CanvasManager.instance.m_LabelTitlePrefab, go.transform);
        GameObject list = Instantiate(CanvasManager.instance.m_LabelListPrefab, go.transform);
        GameObject lineBreak = Instantiate(CanvasManager.instance.m_LabelLINEPrefab, go.transform);

        GameObject titleB = Instantiate(CanvasManager.instance.m_LabelTitlePrefab, go.transform);
        GameObject listB = Instantiate(CanvasManager.instance.m_LabelListPrefab, go.transform);
        GameObject lineBreakB = Instantiate(CanvasManager.instance.m_LabelLINEPrefab, go.transform);

        if (LoadingManager.instance.m_IsTablet)
        {
            RectTransform rt = list.transform as RectTransform;
            RectTransform rtCont = list.transform.GetChild(0).transform as RectTransform;
            rt.sizeDelta = new Vector3(rt.sizeDelta.x, 430);

            rtCont.sizeDelta = new Vector3(rtCont.sizeDelta.x, 380);
        }
        else
        {
            RectTransform rt = list.transform as RectTransform;
            RectTransform rtCont = list.transform.GetChild(0).transform as RectTransform;
            rt.sizeDelta = new Vector3(rt.sizeDelta.x, 860);

            rtCont.sizeDelta = new Vector3(rtCont.sizeDelta.x, 700);
        }

        if (LoadingManager.instance.m_IsTablet)
        {
            RectTransform rt = listB.transform as RectTransform;
            RectTransform rtCont = listB.transform.GetChild(0).transform as RectTransform;
            rt.sizeDelta = new Vector3(rt.sizeDelta.x, 430);

            rtCont.sizeDelta = new Vector3(rtCont.sizeDelta.x, 380);
        }
        else
        {
            RectTransform rt = listB.transform as RectTransform;
            RectTransform rtCont = listB.transform.GetChild(0).transform as RectTransform;
            rt.sizeDelta = new Vector3(rt.sizeDelta.x, 860);

            rtCont.sizeDelta = new Vector3(rtCont.sizeDelta.x, 700);
        }

        title.GetComponent<TypeMaterialManager>().m_TypeName.text = MIVATIXManager.instance.GetWorkingListName(caller, 247);
        // Opening one section closes the other. The != null checks rely on Unity's overloaded null
        // for destroyed objects, because one section can be destroyed at the end of this method.
        title.GetComponent<Button>().onClick.AddListener(() =>
        {
            list.SetActive(!list.activeSelf);
            if (listB != null)
            {
                listB.SetActive(false);
            }


            if (list.activeSelf)
            {
                title.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 90);
                if (titleB != null)
                {
                    titleB.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
                }
            }
            else
            {
                title.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
                if (titleB != null)
                {
                    titleB.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
                }
            }
        });

        list.transform.GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            AddSalledebainModification(caller, (int)ModificationMIVATIX.ModifType.ModelChange);
            m_ModificationPanel.SetActive(false);
            m_OverviewPanel.SetActive(true);
            InputController.instance.ToggleSelectionMode(true, false);
        });

        list.transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
        {
            if (caller.m_BaseObjectInfo != null)
                StartCoroutine(caller.ChangeModel(caller.m_BaseObjectInfo, null, true));
            DeleteSalledebainModification(caller, (int)ModificationMIVATIX.ModifType.ModelChange);

            m_ModificationPanel.SetActive(false);
            m_OverviewPanel.SetActive(true);
            InputController.instance.ToggleSelectionMode(true, false);

        });

        titleB.GetComponent<TypeMaterialManager>().m_TypeName.text = MIVATIXManager.instance.GetWorkingListName(caller, 248);
        titleB.GetComponent<Button>().onClick.AddListener(() =>
        {
            listB.SetActive(!listB.activeSelf);
            if (list != null)
            {
                list.SetActive(false);
            }

            if (listB.activeSelf)
            {
                titleB.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 90);
                if (title != null)
                {
                    title.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
                }
            }
            else
            {
                if (title != null)
                {
                    title.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
                }
                titleB.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
            }
        });

        // The second section's buttons also call SwitchBainDouche after recording or deleting the
        // change, so the related fixtures on the locked floor follow the switch.
        listB.transform.GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            AddSalledebainModification(caller, (int)ModificationMIVATIX.ModifType.ModelChange);
            m_ModificationPanel.SetActive(false);
            m_OverviewPanel.SetActive(true);
            SwitchBainDouche();
            InputController.instance.ToggleSelectionMode(true, false);
        });

        listB.transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
        {
            if (caller.m_BaseObjectInfo != null)
                StartCoroutine(caller.ChangeModel(caller.m_BaseObjectInfo, null, true));
            DeleteSalledebainModification(caller, (int)ModificationMIVATIX.ModifType.ModelChange);
            SwitchBainDouche();

            m_ModificationPanel.SetActive(false);
            m_OverviewPanel.SetActive(true);
            InputController.instance.ToggleSelectionMode(true, false);

        });

        MIVATIXManager.instance.m_ObjectListIteration.Clear();
        int typeReceiver = GetTypeOfReceiverInActualFloor();

        // The null test is part of the loop condition, so a null list simply adds no entries.
        for (int i = 0; workingList != null && i < workingList.Count; i++)
        {
            if (typeReceiver != 0)
            {
                if ((workingList[i].m_TypeID.Contains(243) || workingList[i].m_TypeID.Contains(244)) && !workingList[i].m_TypeID.Contains(typeReceiver))
                    continue;
            }
            RectTransform content = list.transform.GetChild(0).GetComponent<ScrollRect>().content;

            GameObject listItem = Instantiate(CanvasManager.instance.m_ObjectIterationPrefab, content);
            ObjectListIteration objIte = listItem.GetComponent<ObjectListIteration>();
            MIVATIXManager.instance.m_ObjectListIteration.Add(objIte);
            objIte.m_LinkedGameObject = caller;
            objIte.m_LinkedObject = workingList[i];
            StartCoroutine(MaterialManager.instance.LoadImage(workingList[i].icon, delegate (Sprite sprite)
            {
                objIte.m_Appercu.sprite = sprite;
            }));

            string[] detail = workingList[i].detail.Split('!');
            objIte.m_MaterialName.text = workingList[i].name;
            objIte.m_MaterialMaker.text = workingList[i].maker ?? "";
            objIte.m_MaterialDetail.text = detail[0] ?? "";
            objIte.m_MaterialReference.text = "Reference : " + workingList[i].reference;

            if (workingList[i].id == caller.m_ObjectInfo.id)
            {
                objIte.Check();
            }
            else
            {
                objIte.UnCheck();
            }
            objIte.m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)workingList[i].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        }
        for (int i = 0; workingList2 != null && i < workingList2.Count; i++)
        {
            if (typeReceiver != 0)
            {
                if ((workingList2[i].m_TypeID.Contains(243) || workingList2[i].m_TypeID.Contains(244)) && !workingList2[i].m_TypeID.Contains(typeReceiver))
                    continue;
            }
            RectTransform content = listB.transform.GetChild(0).GetComponent<ScrollRect>().content;

            GameObject listItem = Instantiate(CanvasManager.instance.m_ObjectIterationPrefab, content);
            ObjectListIteration objIte = listItem.GetComponent<ObjectListIteration>();
            MIVATIXManager.instance.m_ObjectListIteration.Add(objIte);
            objIte.m_LinkedGameObject = caller;
            objIte.m_LinkedObject = workingList2[i];
            StartCoroutine(MaterialManager.instance.LoadImage(workingList2[i].icon, delegate (Sprite sprite)
            {
                objIte.m_Appercu.sprite = sprite;
            }));

            string[] detail = workingList2[i].detail.Split('!');
            objIte.m_MaterialName.text = workingList2[i].name;
            objIte.m_MaterialMaker.text = workingList2[i].maker ?? "";
            objIte.m_MaterialDetail.text = detail[0] ?? "";
            objIte.m_MaterialReference.text = "Reference : " + workingList2[i].reference;

            if (workingList2[i].id == caller.m_ObjectInfo.id)
            {
                objIte.Check();
            }
            else
            {
                objIte.UnCheck();
            }
            objIte.m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)workingList2[i].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        }

        // Looks for the nearest label of type 10 within 2 units of caller. Surface 1 removes the
        // first section and surface 2 removes the second; with no such label, both sections stay.
        int[] types = new int[] { 10 };
        LabelComponent checkSurface = ObjectManager.instance.GetClosestLabelOfTypes(caller.gameObject, types, 2);

        if (checkSurface != null)
        {
            if (checkSurface.m_Label.surface == 1)
            {
                Destroy(title);
                Destroy(list);
                Destroy(lineBreak);
            }

            if (checkSurface.m_Label.surface == 2)
            {
                Destroy(titleB);
                Destroy(listB);
                Destroy(lineBreakB);
            }
        }
    }

    #endregion

    /// <summary>
    /// Shows each category button only when the catalogue offers enough choice. The shower-head and
    /// towel-dryer buttons need more than one entry, the combined bath and shower lists more than
    /// one in total, and the screen and hand-basin buttons at least one.
    /// </summary>
    public void LockUnusedCategorie()
    {
        m_PommeauDoucheButton.gameObject.SetActive(MIVATIXManager.instance.m_Catalogue.m_PommeauDoucheListe.Count > 1);
        m_PareDoucheButton.gameObject.SetActive(MIVATIXManager.instance.m_Catalogue.m_PareDoucheListe.Count > 0);
        m_SwitchDoucheBainButton.gameObject.SetActive(MIVATIXManager.instance.m_Catalogue.m_BaignoireListe.Count + MIVATIXManager.instance.m_Catalogue.m_DoucheListe.Count > 1);
        m_SecheServietteButton.gameObject.SetActive(MIVATIXManager.instance.m_Catalogue.m_SecheServietteListe.Count > 1);
        m_LaveMainButton.gameObject.SetActive(MIVATIXManager.instance.m_Catalogue.m_LaveMainListe.Count > 0);
    }

    /// <summary>
    /// Shows the button only when more than one catalogue entry carries the locked floor's receiver
    /// type. With no receiver the type is 0, and only entries carrying 0 are counted.
    /// </summary>
    void LockPommeau()
    {
        int typeToKeep = GetTypeOfReceiverInActualFloor();
        int countCompatible = 0;

        for (int i = 0; i < MIVATIXManager.instance.m_Catalogue.m_ObjListPommeauDouche.Count; i++)
        {
            if (MIVATIXManager.instance.m_Catalogue.m_ObjListPommeauDouche[i].m_TypeID.Contains(typeToKeep))
            {
                countCompatible++;
            }
        }

        if (countCompatible > 1)
        {
            m_PommeauDoucheButton.gameObject.SetActive(true);
        }
        else
        {
            m_PommeauDoucheButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Same count as LockPommeau, but one compatible catalogue entry is enough to show the button.
    /// </summary>
    void LockPare()
    {
        int typeToKeep = GetTypeOfReceiverInActualFloor();
        int countCompatible = 0;
        for (int i = 0; i < MIVATIXManager.instance.m_Catalogue.m_ObjListPareDouche.Count; i++)
        {
            if (MIVATIXManager.instance.m_Catalogue.m_ObjListPareDouche[i].m_TypeID.Contains(typeToKeep))
            {
                countCompatible++;
            }
        }

        if (countCompatible > 0)
        {
            m_PareDoucheButton.gameObject.SetActive(true);
        }
        else
        {
            m_PareDoucheButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts from the catalogue-based visibility set by LockUnusedCategorie and then narrows it
    /// for the given floor. Floors are compared by reference against the lists and by name against
    /// the labels.
    /// </summary>
    public void LockCategoriesFromFloor(GameObject floor)
    {
        LockUnusedCategorie();

        // On a floor whose name contains "_SAN", the shower buttons are hidden. The WC button
        // depends only on the catalogue, and the hand-basin button appears only when one stands on
        // this floor.
        if (floor.name.Contains("_SAN"))
        {
            m_PommeauDoucheButton.gameObject.SetActive(false);
            m_PareDoucheButton.gameObject.SetActive(false);
            m_SwitchDoucheBainButton.gameObject.SetActive(false);
            m_SecheServietteButton.gameObject.SetActive(false);

            if (MIVATIXManager.instance.m_Catalogue.m_WCListe.Count > 0)
            {
                m_WCButton.gameObject.SetActive(true);
            }
            else
            {
                m_WCButton.gameObject.SetActive(false);
            }
            m_LaveMainButton.gameObject.SetActive(false);

            for (int i = 0; i < m_LaveMainList.Count; i++)
            {
                if (m_LaveMainList[i]._Floor == floor)
                {
                    m_LaveMainButton.gameObject.SetActive(true);
                    break;
                }
            }
        }
        else
        {
            // On other floors the shower-head and screen buttons follow the receiver's
            // compatibility, and the hand-basin button stays hidden.
            LockPommeau();
            LockPare();

            m_LaveMainButton.gameObject.SetActive(false);
            m_WCButton.gameObject.SetActive(false);

            // The WC button appears only when a WC stands on this floor and the catalogue has WC
            // models.
            for (int i = 0; i < m_WCList.Count; i++)
            {
                if (m_WCList[i]._Floor == floor && MIVATIXManager.instance.m_Catalogue.m_WCListe.Count > 0)
                {
                    m_WCButton.gameObject.SetActive(true);
                    break;
                }
            }

            m_SwitchDoucheBainButton.gameObject.SetActive(false);

            // The switch button appears only when a child of m_LabelBaignoireDouche has its first
            // surface named like this floor.
            for (int i = 0; i < CanvasManager.instance.m_LabelBaignoireDouche.transform.childCount; i++)
            {
                if (CanvasManager.instance.m_LabelBaignoireDouche.transform.GetChild(i).GetComponent<LabelComponent>().m_AllSurfaces[0].gameObject.name == floor.name)
                {
                    m_SwitchDoucheBainButton.gameObject.SetActive(true);
                    break;
                }
            }
        }

        m_HauteurFaienceButton.gameObject.SetActive(false);

        for (int i = 0; i < CanvasManager.instance.m_LabelFaience.transform.childCount; i++)
        {
            if (CanvasManager.instance.m_LabelFaience.transform.GetChild(i).GetComponent<LabelComponent>().m_AllSurfaces.Count != 0)
            {
                if (CanvasManager.instance.m_LabelFaience.transform.GetChild(i).GetComponent<LabelComponent>().m_AllSurfaces[0].gameObject.name == floor.name)
                {
                    m_HauteurFaienceButton.gameObject.SetActive(false);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Shows or hides the renderers under the m_LabelSalleDeBain labels.
    /// </summary>
    public void UpdateLabelVisibility(bool enable)
    {
        CanvasManager.instance.SetLabelChildRendererActive(CanvasManager.instance.m_LabelSalleDeBain.transform, enable);
    }

    /// <summary>
    /// Shows or hides the renderers under the m_LabelBaignoireDouche labels.
    /// </summary>
    public void UpdateLabelVisibilitySwitch(bool enable)
    {
        CanvasManager.instance.SetLabelChildRendererActive(CanvasManager.instance.m_LabelBaignoireDouche.transform, enable);
    }

    /// <summary>
    /// Calls CheckReceiverState on each receiver in m_ReceiverList.
    /// </summary>
    public void CheckAllReceiverState()
    {
        for (int i = 0; i < m_ReceiverList.Count; i++)
        {
            CheckReceiverState(m_ReceiverList[i]._Furniture);
        }
    }

    /// <summary>
    /// Shows or hides the linked mesh of the nearest type-10 label, within 2 units, to match the
    /// receiver's type.
    /// </summary>
    public void CheckReceiverState(FurnitureBehaviour receiver)
    {
        // Acts only on objects carrying 247 or 248 that carry neither 243 nor 244, so shower heads
        // and screens are ignored.
        if (!(receiver.m_ObjectInfo.m_TypeID.Contains(247) || receiver.m_ObjectInfo.m_TypeID.Contains(248)) || receiver.m_ObjectInfo.m_TypeID.Contains(243) || receiver.m_ObjectInfo.m_TypeID.Contains(244) || receiver.gameObject == null)
            return;
        int[] types = new int[] { 10 };
        LabelComponent checkSurface = ObjectManager.instance.GetClosestLabelOfTypes(receiver.gameObject, types, 2);

        if (checkSurface != null)
        {
            // 247 is tested first, so an object carrying both IDs hides the linked mesh; 248 alone
            // shows it.
            if (receiver.m_ObjectInfo.m_TypeID.Contains(247))
            {
                checkSurface.ToggleLinkedMesh(false, "", 1, true);
            }
            else if (receiver.m_ObjectInfo.m_TypeID.Contains(248))
            {
                checkSurface.ToggleLinkedMesh(true, "", 1, true);
            }
        }
    }

    public void ToggleSwitchReceiver(bool enable)
    {
    }

    /// <summary>
    /// Switches the locked floor's fixtures to the other receiver kind, resets its screens to their
    /// base models and updates the switch price label. It reads the receiver on the locked floor
    /// without a null check, so it expects a locked floor with a receiver already in
    /// m_ReceiverList.
    /// </summary>
    public void SwitchBainDouche()
    {
        if (handSet)
        {
            handSet = false;
            return;
        }
        LinkedObjectFloor linkedFloor = new LinkedObjectFloor();
        for (int i = 0; i < m_ReceiverList.Count; i++)
        {
            if (m_ReceiverList[i]._Floor == Camera.main.GetComponent<OrbitControls>().m_LockedFloor)
            {
                linkedFloor = m_ReceiverList[i];
                break;
            }
        }

        // typeToLoad is true when the current receiver lacks 247, meaning 248. Shower heads then
        // take the first catalogue entry carrying 248; otherwise they take the first carrying 247.
        bool typeToLoad = (linkedFloor._Furniture.m_ObjectInfo.m_TypeID.Contains(247) ? false : true);

        for (int i = 0; i < m_PareList.Count; i++)
        {
            if (m_PareList[i]._Floor == Camera.main.GetComponent<OrbitControls>().m_LockedFloor)
            {
                // Every screen on the locked floor goes back to its base model, and its
                // ModelChange record is deleted.
                StartCoroutine(m_PareList[i]._Furniture.ChangeModel(m_PareList[i]._Furniture.m_BaseObjectInfo, null, true));
                DeleteSalledebainModification(m_PareList[i]._Furniture, (int)ModificationMIVATIX.ModifType.ModelChange);
            }
        }
        for (int i = 0; i < m_PommeauList.Count; i++)
        {
            if (m_PommeauList[i]._Floor == Camera.main.GetComponent<OrbitControls>().m_LockedFloor)
            {
                // Only the first matching catalogue entry is applied to each shower head, and each
                // change is recorded as a ModelChange.
                if (typeToLoad)
                {
                    for (int j = 0; j < MIVATIXManager.instance.m_Catalogue.m_ObjListPommeauDouche.Count; j++)
                    {
                        if (MIVATIXManager.instance.m_Catalogue.m_ObjListPommeauDouche[j].m_TypeID.Contains(248))
                        {
                            StartCoroutine(m_PommeauList[i]._Furniture.ChangeModel(MIVATIXManager.instance.m_Catalogue.m_ObjListPommeauDouche[j], null, true));
                            AddSalledebainModification(m_PommeauList[i]._Furniture, (int)ModificationMIVATIX.ModifType.ModelChange);
                            break;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < MIVATIXManager.instance.m_Catalogue.m_ObjListPommeauDouche.Count; j++)
                    {
                        if (MIVATIXManager.instance.m_Catalogue.m_ObjListPommeauDouche[j].m_TypeID.Contains(247))
                        {
                            StartCoroutine(m_PommeauList[i]._Furniture.ChangeModel(MIVATIXManager.instance.m_Catalogue.m_ObjListPommeauDouche[j], null, true));

                            AddSalledebainModification(m_PommeauList[i]._Furniture, (int)ModificationMIVATIX.ModifType.ModelChange);
                            break;
                        }
                    }
                }

            }
        }
        // A price is shown only when the switch moves away from the receiver's base type. Loading
        // 248 on a base-247 receiver shows the first bath entry's price, loading 247 on any other
        // base shows the first shower entry's price, and every other case shows "+ 0".
        if (typeToLoad)
        {
            if (linkedFloor._Furniture.m_BaseObjectInfo.m_TypeID.Contains(247))
            {
                m_SwitchPrice.text = "+ " + CanvasManager.FormatNumber((int)MIVATIXManager.instance.m_Catalogue.m_ObjListBaignoire[0].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
            }
            else
            {
                m_SwitchPrice.text = "+ 0" + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
            }
        }
        else
        {
            if (linkedFloor._Furniture.m_BaseObjectInfo.m_TypeID.Contains(247))
            {
                m_SwitchPrice.text = "+ 0" + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
            }
            else
            {
                m_SwitchPrice.text = "+ " + CanvasManager.FormatNumber((int)MIVATIXManager.instance.m_Catalogue.m_ObjListDouche[0].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
            }
        }
        // The shower-head and screen buttons are re-evaluated after the switch, using the receiver
        // type that GetTypeOfReceiverInActualFloor reports for the locked floor.
        LockPommeau();
        LockPare();
    }

    /// <summary>
    /// Places a WC on its linked anchor and updates the nearest type-14 wall label within 1.5
    /// units. Objects lacking 253, or carrying 274, are ignored.
    /// </summary>
    public void CheckWCState(FurnitureBehaviour wc)
    {
        if (!wc.m_ObjectInfo.m_TypeID.Contains(253) || wc.m_ObjectInfo.m_TypeID.Contains(274))
            return;

        List<FurnitureBehaviour> _ConnectedObject = wc.GetLinkedObj();
        int _Type = 0;

        // 272 is tested after 273, so an object carrying both is treated as 272. With neither ID,
        // nothing happens.
        if (wc.m_ObjectInfo.m_TypeID.Contains(273))
        {
            _Type = 273;
        }

        if (wc.m_ObjectInfo.m_TypeID.Contains(272))
        {
            _Type = 272;
        }

        if (_Type == 0)
            return;

        // The WC moves to the position of the first linked object carrying the same type ID. When
        // there is none, it stays where it is.
        foreach (FurnitureBehaviour item in _ConnectedObject)
        {
            if (item.m_ObjectInfo.m_TypeID.Contains(_Type))
            {
                wc.gameObject.transform.position = item.transform.position;
                break;
            }
        }

        // For 272, the label's linked mesh is shown and wcActivate is set to 1. For 273, it is
        // hidden and wcActivate is set to 0. In both cases the label keeps a reference to this WC.
        if (_Type == 272)
        {
            int[] types = new int[] { 14 };
            LabelComponent checkSurface = ObjectManager.instance.GetClosestLabelOfTypes(wc.gameObject, types, 1.5f);
            if (checkSurface != null)
            {
                if (checkSurface.m_FaienceParent != null)
                {
                    // The "_mfaience_1000" variant is used unless the label's tile parent has
                    // display index 2; a label with no tile parent always gets that variant.
                    if (checkSurface.m_FaienceParent.m_ActualFaienceDisplayIndex == 2)
                    {
                        checkSurface.ToggleLinkedMesh(true, "", 0, false);
                    }
                    else
                    {
                        checkSurface.ToggleLinkedMesh(true, "_mfaience_1000", 0, false);
                    }
                }
                else
                {
                    checkSurface.ToggleLinkedMesh(true, "_mfaience_1000", 0, false);
                }

                checkSurface.wcActivate = 1;
                checkSurface.wcObject = wc;
            }
        }
        else
        {
            int[] types = new int[] { 14 };
            LabelComponent checkSurface = ObjectManager.instance.GetClosestLabelOfTypes(wc.gameObject, types, 1.5f);
            if (checkSurface != null)
            {
                checkSurface.ToggleLinkedMesh(false, "", 0, false);
                checkSurface.wcActivate = 0;
                checkSurface.wcObject = wc;
            }
        }
    }

    /// <summary>
    /// True when any record, of any type or state, points at this furniture's id. An id of 0 never
    /// matches.
    /// </summary>
    public override bool FurnitureExist(FurnitureBehaviour furni)
    {
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (furni.m_FurnitureInfo.id != 0 && m_ModificationList[i].furnitureID == furni.m_FurnitureInfo.id)
            {
                return true;
            }
        }
        return false;

    }

    /// <summary>
    /// The type argument is ignored. The result is a new list, but its entries are the same record
    /// objects, so changing one changes the record held here.
    /// </summary>
    public override List<ModificationMIVATIX> GetMivatixModifications(TypeMIVATIX _typeMivatix)
    {
        List<ModificationMIVATIX> tmp_list = new List<ModificationMIVATIX>();
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            tmp_list.Add(m_ModificationList[i]);
        }
        return tmp_list;
    }

}
