/*
 * Keeps the menuiserie modifications of the displayed MIVATIX project in sync between the scene,
 * the UI and a set of server PHP endpoints. Modification records are fetched into
 * m_ModificationList, applied to scene furniture as model swaps or zone materials, and written
 * back through coroutines that post WWWForm data. User choices reach AddMenuiserieModification or
 * DeleteMenuiserieModification. These edit the shared list and start the server requests, and a
 * successful reply leads to UpdateModificationPriceTotal, which recomputes m_TotalPrice and
 * refreshes the canvas. Start must copy the panel references from CanvasManager before base.Start
 * runs. Later, OnReadyMIVATIX and OpenMIVATIX rebuild the pairs of type-252 furniture and the
 * floor beneath them, which the lave-main toggle methods look up by the camera's locked floor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using elronor;
using TMPro;
using melderex;
using Newtonsoft.Json;

/// <summary>
/// Overrides the lifecycle, control and pricing hooks of MIVATIXParent. Records are matched to
/// scene furniture through furniture_id, and several lookups treat a furniture_id of 0 as linked to
/// nothing.
/// </summary>
public class MIVATIXMenuiserie : MIVATIXParent
{
    private int lastCount;

    /// <summary>
    /// Every menuiserie record of the displayed project. GetModificationList appends to it,
    /// AddMenuiserieModification adds or edits entries in place, and an entry leaves only after the
    /// server confirms its deletion. NonSerialized keeps Unity from storing it with the component.
    /// </summary>
    [NonSerialized] public List<ModificationMenuiserie> m_ModificationList = new List<ModificationMenuiserie>();
    /// <summary>
    /// Rebuilt by GetAssociatedFloor. CheckToggleStatut and ChangeLaveMainEnable pick the entry
    /// whose _Floor is the OrbitControls locked floor.
    /// </summary>
    [NonSerialized] public List<LinkedObjectFloor> m_LaveMainList = new List<LinkedObjectFloor>();
    [NonSerialized] public List<int> m_TypeSupported = new List<int>();

    /// <summary>
    /// Each path is appended to LoadingManager.root to form the URL of a POST request.
    /// </summary>
    private readonly string m_ReadMIVATIXMenuiseriePhp = "library/phps/unity/MIVATIX/GetMenuiserieModifications.php";
    private readonly string m_UpdateMIVATIXMenuiseriePhp = "library/phps/unity/MIVATIX/UpdateMenuiserieModification2.php";
    private readonly string m_DeleteMIVATIXMenuiseriePhp = "library/phps/unity/MIVATIX/DeleteMenuiserieModification.php";
    /// <summary>
    /// Returns a JSON array of object descriptions for a posted object id. The model-change code
    /// reads its first element.
    /// </summary>
    private readonly string m_ReadObjectPhp = "library/phps/unity/appartement/GetObjectID.php";

    #region UI ELEMENTS


    [Header("Choice modification")]

    public int typeToSelect = -1;

    [Header("UI Elements")]
    public GameObject m_OverviewPanel;

    public Button m_MitigeurButton;
    public Button m_VasqueButton;
    public Button m_LaveMainButton;

    [Header("Mesh modification panel")]
    public GameObject m_ModificationPanel;
    public TextMeshProUGUI m_TitleText;
    #endregion
    private bool firstLoad = true;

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



    #region Class Flow
    /// <summary>
    /// Sets the category identity and the UI references first, so they are already in place when
    /// base.Start runs.
    /// </summary>
    public override void Start()
    {
        m_TypeMIVATIX = TypeMIVATIX.Menui;
        m_MIVATIXType = "menuiserie";

        m_OverviewPanel = CanvasManager.instance.m_OverviewPanel;
        m_MitigeurButton = CanvasManager.instance.m_MitigeurButton;
        m_VasqueButton = CanvasManager.instance.m_VasqueButton;
        m_LaveMainButton = CanvasManager.instance.m_LaveMainButton;

        m_ModificationPanel = CanvasManager.instance.m_ModificationPanel;
        m_TitleText = CanvasManager.instance.m_TitleText;

        base.Start();
    }

    /// <summary>
    /// Overridden with an empty body and without calling base, so no per-frame base logic runs for
    /// this category.
    /// </summary>
    public override void Update()
    {
    }

    /// <summary>
    /// Once the base reports readiness, pairs the lave-main furniture with its floors and enables
    /// the menuiserie button.
    /// </summary>
    public override void OnReadyMIVATIX()
    {
        base.OnReadyMIVATIX();
        GetAssociatedFloor();
        CanvasManager.instance.m_MenuiserieButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    public override void OnSendMIVATIX()
    {
        base.OnSendMIVATIX();
        CanvasManager.instance.m_MenuiserieButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    /// <summary>
    /// Returns true as soon as one record has state NEW. If none does, including when the list is
    /// empty, the answer comes from MIVATIXManager's global check for the "menuiserie" type.
    /// </summary>
    public override bool HaveModificationToSend()
    {
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].state == (int)ModificationMIVATIX.ModifState.NEW)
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
    #endregion

    #region Start functions


    /// <summary>
    /// Empties the furniture/floor pairs without rebuilding them. GetAssociatedFloor must be called
    /// before the toggle methods can find a floor again.
    /// </summary>
    public void ResetListingSDB()
    {
        m_LaveMainList.Clear();
    }

    /// <summary>
    /// Clears first so that the repeated calls from OnReadyMIVATIX and OpenMIVATIX do not duplicate
    /// pairs. Furniture whose type IDs include 252 but which has no floor under it is left out.
    /// </summary>
    public void GetAssociatedFloor()
    {
        m_LaveMainList.Clear();
        for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
        {
            FurnitureBehaviour furniture = ObjectManager.instance.m_ObjectsInfo[i];

            if (furniture.m_ObjectInfo.m_TypeID.Contains(252))
            {
                GameObject floor = GetFloor(furniture.gameObject);
                if (floor != null)
                {
                    LinkedObjectFloor linkObjFloor = new LinkedObjectFloor(furniture, floor);
                    m_LaveMainList.Add(linkObjFloor);
                }
            }
        }
    }

    /// <summary>
    /// Casts a ray straight down, up to 1000 units, against the "Appartement" layer only. The start
    /// point is lifted 0.1 above the pivot so that a floor at pivot height is still hit. For
    /// example, a pivot at y=0 on a floor at y=0 starts the ray at y=0.1, which hits the floor.
    /// Returns null when nothing is hit.
    /// </summary>
    private GameObject GetFloor(GameObject go)
    {
        int layerMask = LayerMask.GetMask("Appartement");
        RaycastHit hit;
        if (Physics.Raycast(go.transform.position + (Vector3.up / 10), -Vector3.up, out hit, 1000f, layerMask))
        {
            return hit.collider.gameObject;
        }
        return null;
    }
    #endregion

    #region MIVATIX control
    /// <summary>
    /// Acts as a toggle. It does nothing until isReadyToUse is set, opens the mode when inactive,
    /// and otherwise closes it.
    /// </summary>
    public override void OpenMIVATIX()
    {
        if (!isReadyToUse)
            return;
        if (!isActivate)
        {
            base.OpenMIVATIX();
            isActivate = true;
            ObjectManager.instance.SetHightlightOnEditableObject(true);
            UpdateLabelVisibility(true);
            UpdateMIVATIXIcon();
            // The COLORCHANGE input switch is handed over as a callback, so it runs when
            // ChangeCameraForSelection invokes it rather than at this point.
            InputController.instance.ChangeCameraForSelection(() =>
            {
                InputController.instance.ChangeInputMode(InputController.InputMode.COLORCHANGE, true, false, true, true);
            });

            // Rebuilds the floor pairs at each opening, so they match the objects present at that
            // moment.
            GetAssociatedFloor();

        }
        else
        {
            CloseMIVATIX();
        }
    }

    /// <summary>
    /// Does nothing while a snap-to-wall operation is active, so that operation keeps the mode
    /// open. Otherwise it clears the type highlight first, then releases the camera's locked floor
    /// and hides every cuisine and vasque sub-panel before the base close.
    /// </summary>
    public override void CloseMIVATIX()
    {
        if (isActivate && !ObjectManager.instance.IsASnapToWallActivate())
        {
            SetTypeToHighlight(-1);
            isActivate = false;
            UpdateLabelVisibility(false);
            UpdateLabelVisibilitySwitch(false);
            UpdateMIVATIXIcon();
            Camera.main.GetComponent<OrbitControls>().m_LockedFloor = null;
            ObjectManager.instance.SetHightlightOnEditableObject(false);

            CanvasManager.instance.m_CuisineMenu.SetActive(false);
            CanvasManager.instance.m_MitigeurCuisineModel.SetActive(false);
            CanvasManager.instance.m_CuisineFinition.SetActive(false);

            CanvasManager.instance.m_VasqueMenu.SetActive(false);
            CanvasManager.instance.m_MitigeurVasqueModel.SetActive(false);
            CanvasManager.instance.m_VasqueIntermediaire.SetActive(false);
            CanvasManager.instance.m_VasqueModel.SetActive(false);
            CanvasManager.instance.m_VasqueFinition.SetActive(false);
            base.CloseMIVATIX();
        }
    }

    /// <summary>
    /// For a type above 0, toggles selection mode twice, the second time with the extra flag. For 0
    /// or -1 it toggles only once. In both cases it hides the overview panel and re-applies the
    /// highlight with enable true. For example, CloseMIVATIX passes -1, which gives one toggle and
    /// then a highlight request for type -1.
    /// </summary>
    public void SetTypeToHighlight(int type)
    {
        typeToSelect = type;
        if (typeToSelect > 0)
        {
            InputController.instance.ToggleSelectionMode(true);
            InputController.instance.ToggleSelectionMode(true, true);
        }
        else
        {
            InputController.instance.ToggleSelectionMode(true);
        }
        m_OverviewPanel.SetActive(false);
        UpdateLabelVisibilitySwitch(false);

        UpdateHighlight(true);
    }

    /// <summary>
    /// Wraps the single current type in an array, because SetHighLightOnObjectOfType takes a list
    /// of types.
    /// </summary>
    public void UpdateHighlight(bool enable)
    {
        int[] typesToHighlight = new int[] { typeToSelect };
        ObjectManager.instance.SetHighLightOnObjectOfType(enable, typesToHighlight);
    }
    #endregion

    #region MIVATIX Basic function


    /// <summary>
    /// Empties the local records before the base reset runs.
    /// </summary>
    public override void ResetMIVATIX()
    {
        m_ModificationList.Clear();

        base.ResetMIVATIX();
    }

    /// <summary>
    /// Returns the local record count when there is at least one record, otherwise the base count.
    /// For example, 3 records give 3, and an empty list falls through to base.GetCountModification.
    /// </summary>
    public override int GetCountModification()
    {
        if (m_ModificationList.Count > 0)
            return m_ModificationList.Count;
        return base.GetCountModification();
    }



    /// <summary>
    /// Posts the mivatix_id of the displayed apartment and appends the returned records to
    /// m_ModificationList without clearing it. ResetMIVATIX is what empties the list.
    /// </summary>
    public override IEnumerator GetModificationList()
    {
        base.GetModificationList();
        WWWForm form = new WWWForm();
        form.AddField("wantedId", ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id);

        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMIVATIXMenuiseriePhp, form))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();

            // On a network or HTTP error, only the error is logged and the list is left as it was.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                // The server returns a bare JSON array. Unity's JsonUtility cannot parse a
                // top-level array, so the text is wrapped as the menuiserie_modifs field of a
                // ListModificationMenuiserie object.
                ListModificationMenuiserie modifs = JsonUtility.FromJson<ListModificationMenuiserie>("{\"menuiserie_modifs\":" + www.downloadHandler.text + "}");
                for (int i = 0; i < modifs.menuiserie_modifs.Length; i++)
                {
                    m_ModificationList.Add(modifs.menuiserie_modifs[i]);
                }
            }
        }
        yield return 0;
    }

    /// <summary>
    /// First calls SetVasqueRobinet on every scene object. It then replays each ChangeModel record
    /// that is not REMOVED onto each scene object sharing its non-zero furniture_id, one after
    /// another, because each request and ChangeModel is awaited. Material records are not applied
    /// here, and prices are refreshed at the end.
    /// </summary>
    public override IEnumerator ApplyModification()
    {
        for (int obj = 0; obj < ObjectManager.instance.m_ObjectsInfo.Count; obj++)
        {
            ObjectManager.instance.m_ObjectsInfo[obj].SetVasqueRobinet(ObjectManager.instance.m_ObjectsInfo[obj].gameObject);
        }

        for (int k = 0; k < m_ModificationList.Count; k++)
        {
            if (m_ModificationList[k].state != (int)ModificationMIVATIX.ModifState.REMOVED)
            {
                if (m_ModificationList[k].modification_type == (int)ModificationMIVATIXType.ChangeModel)
                {
                    for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
                    {
                        if (ObjectManager.instance.m_ObjectsInfo[i].m_FurnitureInfo.id == m_ModificationList[k].furniture_id && m_ModificationList[k].furniture_id != 0)
                        {
                            WWWForm form = new WWWForm();
                            // The record's current_object_id is the object to display. Its full
                            // description is fetched because ChangeModel needs an ObjectDIVE.
                            form.AddField("wantedId", m_ModificationList[k].current_object_id.ToString());

                            using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadObjectPhp, form))
                            {
                                www.downloadHandler = new DownloadHandlerBuffer();
                                yield return www.SendWebRequest();

                                if (www.isNetworkError || www.isHttpError)
                                {
                                    Debug.Log(www.error);
                                }
                                else
                                {
                                    // The same array-wrapping trick as in GetModificationList.
                                    // Only the first returned object is used, and GenerateArray
                                    // runs on it before it is handed to ChangeModel.
                                    ObjectDIVE obj = JsonUtility.FromJson<ListObjectDIVE>("{\"listObject\":" + www.downloadHandler.text + "}").listObject[0];
                                    obj.GenerateArray();
                                    yield return StartCoroutine(ObjectManager.instance.m_ObjectsInfo[i].ChangeModel(obj, null, true));
                                }
                            }
                        }
                    }
                }
            }
        }
        UpdateDisplayedPrice();
        UpdateModificationPriceTotal();
        yield return 0;
    }

    /// <summary>
    /// Re-applies the saved zone materials of one furniture without waiting. A record must match
    /// the furniture id, then pass the added-furniture id and added MIVATIX type checks. The zone
    /// is matched case-insensitively. For example, a record zone "Facade" against zones
    /// ["plan","facade"] gives index 1, and the record's material_id is then looked up in
    /// m_AllZoneMat.
    /// </summary>
    public void ApplyExistingModificationColor(FurnitureBehaviour furni)
    {

        for (int j = 0; j < m_ModificationList.Count; j++)
        {
            if (m_ModificationList[j].modification_type == (int)ModificationMIVATIXType.ModifyMaterial)
            {
                if (m_ModificationList[j].furniture_id == furni.m_FurnitureInfo.id)
                {
                    ModificationMenuiserie mod = (ModificationMenuiserie)m_ModificationList[j];

                    if (mod.furniture_id == furni.GetAddedFurnitureID() || mod.added_furniture == furni.GetAddedFurnitureID())
                    {
                        if (furni.GetAddedFurnitureID() != 0 && furni.GetAddedMIVATIXType() == mod.added_mivatix_type)
                        {
                            int index = -1;

                            // When the object has no zone list, every material record of this
                            // furniture is deleted (an empty zone means all zones) and the method
                            // stops. The removal from m_ModificationList happens only after the
                            // server replies, so this loop is not disturbed.
                            if (furni.m_ObjectInfo.matList.zoneMats == null)
                            {
                                DeleteMenuiserieModification(furni, (int)ModificationMIVATIXType.ModifyMaterial, "");
                                return;
                            }

                            for (int i = 0; i < furni.m_ObjectInfo.matList.zoneMats.Length; i++)
                            {
                                if (furni.m_ObjectInfo.matList.zoneMats[i].zone.ToLower() == mod.zone.ToLower())
                                {
                                    index = i;
                                    break;
                                }
                            }
                            if (index != -1)
                            {
                                for (int z = 0; z < furni.m_AllZoneMat.Count; z++)
                                {
                                    if (furni.m_AllZoneMat[z].id == mod.material_id)
                                    {
                                        StartCoroutine(furni.ApplyMaterialOnZone(index, z));
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // The saved zone no longer exists on the current model, so only
                                // that zone's record is deleted.
                                DeleteMenuiserieModification(furni, (int)ModificationMIVATIXType.ModifyMaterial, mod.zone);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Coroutine form of the replay for one furniture. Model changes come first and each is
    /// awaited, so the materials are then matched against the new model's zones. REMOVED records
    /// are not skipped here. Unlike ApplyExistingModificationColor, a missing zone list ends the
    /// whole coroutine without deleting anything, and an unknown zone is left alone.
    /// </summary>
    public IEnumerator ApplyExistingModification(FurnitureBehaviour furni)
    {
        for (int k = 0; k < m_ModificationList.Count; k++)
        {
            if (m_ModificationList[k].modification_type == (int)ModificationMIVATIXType.ChangeModel)
            {
                if (m_ModificationList[k].furniture_id == furni.m_FurnitureInfo.id)
                {
                    // Scans every scene object whose furniture id equals the record's, so each
                    // object sharing that id gets the model.
                    for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
                    {
                        if (ObjectManager.instance.m_ObjectsInfo[i].m_FurnitureInfo.id == m_ModificationList[k].furniture_id && m_ModificationList[k].furniture_id != 0)
                        {
                            WWWForm form = new WWWForm();
                            form.AddField("wantedId", m_ModificationList[k].current_object_id.ToString());

                            using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadObjectPhp, form))
                            {
                                www.downloadHandler = new DownloadHandlerBuffer();
                                yield return www.SendWebRequest();

                                if (www.isNetworkError || www.isHttpError)
                                {
                                    Debug.Log(www.error);
                                }
                                else
                                {
                                    ObjectDIVE obj = JsonUtility.FromJson<ListObjectDIVE>("{\"listObject\":" + www.downloadHandler.text + "}").listObject[0];
                                    obj.GenerateArray();
                                    yield return StartCoroutine(ObjectManager.instance.m_ObjectsInfo[i].ChangeModel(obj, null, true));
                                }
                            }
                        }
                    }
                }
            }
        }
        for (int j = 0; j < m_ModificationList.Count; j++)
        {
            if (m_ModificationList[j].modification_type == (int)ModificationMIVATIXType.ModifyMaterial)
            {
                if (m_ModificationList[j].furniture_id == furni.m_FurnitureInfo.id)
                {
                    ModificationMenuiserie mod = (ModificationMenuiserie)m_ModificationList[j];

                    if (mod.furniture_id == furni.GetAddedFurnitureID() || mod.added_furniture == furni.GetAddedFurnitureID())
                    {
                        if (furni.GetAddedFurnitureID() != 0 && furni.GetAddedMIVATIXType() == mod.added_mivatix_type)
                        {
                            int index = -1;

                            if (furni.m_ObjectInfo.matList.zoneMats == null)
                            {
                                yield break;
                            }

                            for (int i = 0; i < furni.m_ObjectInfo.matList.zoneMats.Length; i++)
                            {
                                if (furni.m_ObjectInfo.matList.zoneMats[i].zone.ToLower() == mod.zone.ToLower())
                                {
                                    index = i;
                                    break;
                                }
                            }
                            if (index != -1)
                            {
                                for (int z = 0; z < furni.m_AllZoneMat.Count; z++)
                                {
                                    if (furni.m_AllZoneMat[z].id == mod.material_id)
                                    {
                                        // The material application is started without being
                                        // awaited, so this coroutine can finish before the zone is
                                        // repainted.
                                        StartCoroutine(furni.ApplyMaterialOnZone(index, z));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region Modification Modular Function
    /// <summary>
    /// Marks the record NEW and posts the whole record, serialized by JsonUtility, as "data". The
    /// reply must be an integer, otherwise int.Parse throws and the price refresh is skipped. A
    /// non-zero reply becomes the record id, which is how a record created with id 0 receives its
    /// server id, and 0 keeps the current id.
    /// </summary>
    public IEnumerator UpdateMenuiserieModification(ModificationMenuiserie toUpdate)
    {
        BaseUpdateModification();

        WWWForm form = new WWWForm();
        toUpdate.state = (int)ModificationMIVATIX.ModifState.NEW;
        form.AddField("data", JsonUtility.ToJson(toUpdate));

        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UpdateMIVATIXMenuiseriePhp, form))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                int val = int.Parse(www.downloadHandler.text);
                if (val != 0)
                {
                    toUpdate.id = val;
                }
                UpdateModificationPriceTotal();
            }
        }
    }

    /// <summary>
    /// Posts the record id and removes the record from m_ModificationList only on success, so a
    /// failed request leaves it listed. The modification list panel is repopulated only when this
    /// category was the last one opened in CanvasManager.
    /// </summary>
    public IEnumerator DeleteMenuiserieModificationRequest(ModificationMenuiserie toDelete)
    {
        WWWForm form = new WWWForm();
        form.AddField("toDelete", toDelete.id);

        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_DeleteMIVATIXMenuiseriePhp, form))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                m_ModificationList.Remove(toDelete);
                UpdateModificationPriceTotal();
                Debug.Log(CanvasManager.instance.lastProjectOpen);
                if (CanvasManager.instance.lastProjectOpen == m_TypeMIVATIX)
                {
                    CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
                }
            }
        }
    }

    /// <summary>
    /// Creates or updates the record that matches the type, furniture and, for materials, the zone,
    /// then saves it through UpdateMenuiserieModification. For ChangeModel the material argument is
    /// not read, which is why ChangeLaveMainEnable can pass null. For ModifyMaterial it is
    /// dereferenced for its id and price. In every case the project is then marked active on the
    /// server.
    /// </summary>
    public void AddMenuiserieModification(FurnitureBehaviour furniture, int type, string zone, DiveMaterial material)
    {
        ModificationMenuiserie newMod = null;

        if (type == (int)ModificationMIVATIXType.ChangeModel)
        {
            newMod = GetExistingModificationByType((int)type, furniture);
            if (newMod == null)
            {
                newMod = new ModificationMenuiserie();

                // A new record starts with id 0 until the server reply of
                // UpdateMenuiserieModification supplies the real id. Position and rotation fields
                // are zero because a model change does not move the furniture.
                newMod.id = 0;
                newMod.mivatix_id = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
                newMod.modification_type = type;
                newMod.base_object_id = furniture.m_BaseObjectInfo.id;
                newMod.current_object_id = furniture.m_ObjectInfo.id;
                newMod.furniture_id = furniture.m_FurnitureInfo.id;

                newMod.added_furniture = 0;
                newMod.added_mivatix_type = -1;

                newMod.base_pos_x = 0f;
                newMod.base_pos_y = 0f;
                newMod.base_pos_z = 0f;

                newMod.pos_x = 0f;
                newMod.pos_y = 0f;
                newMod.pos_z = 0f;

                newMod.base_rot_x = 0f;
                newMod.base_rot_y = 0f;
                newMod.base_rot_z = 0f;

                newMod.rot_x = 0f;
                newMod.rot_y = 0f;
                newMod.rot_z = 0f;

                newMod.zone = "";
                newMod.material_id = 0;

                newMod.state = (int)ModificationMIVATIX.ModifState.NEW;

                // For ChangeModel, GetModifPrice returns the price of the furniture's current
                // object.
                newMod.modif_price = GetModifPrice(furniture, (int)type);
                newMod.emplacement = GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward, false, false);

                m_ModificationList.Add(newMod);

                StartCoroutine(UpdateMenuiserieModification(newMod));
            }
            else if (newMod != null)
            {
                newMod.base_object_id = furniture.m_BaseObjectInfo.id;
                newMod.current_object_id = furniture.m_ObjectInfo.id;
                newMod.modif_price = GetModifPrice(furniture, (int)type);

                // When the current object equals the base object again, the furniture is back to
                // its original model, so the record is deleted instead of saved. For example, base
                // 10 and current 14 sends an update, while base 10 and current 10 deletes the
                // record.
                if (newMod.base_object_id != newMod.current_object_id)
                {
                    StartCoroutine(UpdateMenuiserieModification(newMod));
                }
                else
                {
                    DeleteMenuiserieModification(furniture, (int)type, "");
                }
            }
        }

        if (type == (int)ModificationMIVATIXType.ModifyMaterial)
        {
            // Material records are keyed by furniture and zone, so each zone of a furniture holds
            // its own record and price.
            newMod = GetExistingModificationByType((int)type, furniture, zone);
            if (newMod == null)
            {
                newMod = new ModificationMenuiserie();

                newMod.id = 0;
                newMod.mivatix_id = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
                newMod.modification_type = type;
                newMod.base_object_id = 0;
                newMod.current_object_id = 0;
                newMod.furniture_id = furniture.m_FurnitureInfo.id;

                newMod.added_furniture = 0;
                newMod.added_mivatix_type = -1;

                newMod.base_pos_x = 0f;
                newMod.base_pos_y = 0f;
                newMod.base_pos_z = 0f;

                newMod.pos_x = 0f;
                newMod.pos_y = 0f;
                newMod.pos_z = 0f;

                newMod.base_rot_x = 0f;
                newMod.base_rot_y = 0f;
                newMod.base_rot_z = 0f;

                newMod.rot_x = 0f;
                newMod.rot_y = 0f;
                newMod.rot_z = 0f;

                newMod.zone = zone;
                newMod.material_id = material.id;

                newMod.state = (int)ModificationMIVATIX.ModifState.NEW;

                // The material's own price is stored, because GetModifPrice returns 0 for
                // ModifyMaterial.
                newMod.modif_price = material.price;
                newMod.emplacement = GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward, false, false);

                m_ModificationList.Add(newMod);
                StartCoroutine(UpdateMenuiserieModification(newMod));
            }
            else if (newMod != null)
            {
                newMod.zone = zone;
                newMod.material_id = material.id;
                newMod.modif_price = material.price;

                StartCoroutine(UpdateMenuiserieModification(newMod));
            }
        }
        StartCoroutine(UpdateMIVATIXState((int)TypeMIVATIX.Menui, ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, (int)TypeStateMIVATIX.MIVATIXIsActive));
    }

    /// <summary>
    /// ChangeModel deletes the single record of the furniture. ModifyMaterial with a zone deletes
    /// that zone's record. An empty zone deletes every material record of the furniture, each
    /// through its own request running in parallel; for example, three zone records start three
    /// requests.
    /// </summary>
    public void DeleteMenuiserieModification(FurnitureBehaviour furniture, int type, string zone)
    {
        ModificationMenuiserie mod = null;

        if (type == (int)ModificationMIVATIXType.ChangeModel)
        {
            mod = GetExistingModificationByType((int)type, furniture);
            if (mod != null)
            {
                StartCoroutine(DeleteMenuiserieModificationRequest(mod));
            }
        }

        if (type == (int)ModificationMIVATIXType.ModifyMaterial)
        {
            if (zone != "")
            {
                mod = GetExistingModificationByType((int)type, furniture, zone);
                if (mod != null)
                {
                    StartCoroutine(DeleteMenuiserieModificationRequest(mod));
                    return;
                }
            }
            else
            {
                List<ModificationMenuiserie> mods = GetAllExistingModificationByType((int)type, furniture, zone);
                for (int i = 0; i < mods.Count; i++)
                {
                    StartCoroutine(DeleteMenuiserieModificationRequest(mods[i]));
                }
                
            }
        }
    }
    #endregion

    #region Utils

    /// <summary>
    /// Returns the first record of the given type for this furniture, or null when furniture is
    /// null or nothing matches. Records with furniture_id 0 never match. For ModifyMaterial the
    /// zone must be exactly equal, case included, unlike the lower-cased comparison used when
    /// replaying materials.
    /// </summary>
    public ModificationMenuiserie GetExistingModificationByType(int type, FurnitureBehaviour furniture, string zone = "")
    {
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].modification_type == type && furniture != null && m_ModificationList[i].furniture_id != 0)
            {
                if (m_ModificationList[i].furniture_id == furniture.m_FurnitureInfo.id)
                {
                    if (type == (int)ModificationMIVATIXType.ModifyMaterial)
                    {
                        if (m_ModificationList[i].zone == zone)
                        {
                            return m_ModificationList[i];
                        }
                    }
                    else
                    {
                        return m_ModificationList[i];
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same filter as GetExistingModificationByType, but it collects every matching record
    /// regardless of zone.
    /// </summary>
    public List<ModificationMenuiserie> GetAllExistingModificationByType(int type, FurnitureBehaviour furniture, string zone = "")
    {
        List<ModificationMenuiserie> toRet = new List<ModificationMenuiserie>();
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].modification_type == type && furniture != null && m_ModificationList[i].furniture_id != 0)
            {
                if (m_ModificationList[i].furniture_id == furniture.m_FurnitureInfo.id)
                {
                    toRet.Add(m_ModificationList[i]);
                }
            }
        }
        return toRet;
    }

    /// <summary>
    /// Returns the first scene object whose furniture id equals the record's non-zero furniture_id.
    /// A record with furniture_id 0, or one whose furniture is not in the scene, gives null.
    /// </summary>
    public FurnitureBehaviour GetFurnitureLinked(ModificationMenuiserie mod)
    {
        for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
        {
            if (mod.furniture_id != 0 && mod.furniture_id == ObjectManager.instance.m_ObjectsInfo[i].m_FurnitureInfo.id)
            {
                return ObjectManager.instance.m_ObjectsInfo[i];
            }
        }
        return null;
    }

    /// <summary>
    /// A type of -1 acts as a wildcard. For example, GetModificationsLinked(f, -1) returns both the
    /// ChangeModel and the ModifyMaterial records of f, which ChangeLaveMainEnable then deletes
    /// together.
    /// </summary>
    public List<ModificationMenuiserie> GetModificationsLinked(FurnitureBehaviour furni, int type)
    {
        List<ModificationMenuiserie> toRet = new List<ModificationMenuiserie>();

        for (int j = 0; j < m_ModificationList.Count; j++)
        {
            if (m_ModificationList[j].furniture_id == furni.m_FurnitureInfo.id)
            {
                if (m_ModificationList[j].modification_type == type || type == -1)
                {
                    toRet.Add(m_ModificationList[j]);
                }
            }
        }

        return toRet;
    }

    /// <summary>
    /// ChangeModel is priced at the current object's price. ModifyMaterial, SnapToWall, any other
    /// type and a null furniture all give 0.
    /// </summary>
    public float GetModifPrice(FurnitureBehaviour actualFB, int type)
    {
        if (actualFB != null)
        {
            switch (type)
            {
                case (int)ModificationMIVATIXType.ChangeModel:
                    {
                        return actualFB.m_ObjectInfo.price;
                    }
                case (int)ModificationMIVATIXType.ModifyMaterial:
                    {
                        break;
                    }
                case (int)ModificationMIVATIXType.SnapToWall:
                    {
                        return 0f;
                    }
            }
        }
        return 0f;
    }

    /// <summary>
    /// Adds the modif_price of each ChangeModel or ModifyMaterial record that is not REMOVED and
    /// whose furniture is in the scene, then adds the global price for "menuiserie". For example, a
    /// model change of 120 plus a material of 35 (a REMOVED record of 50 skipped) plus a global 10
    /// gives 165. The total is then posted to the server and the displays refreshed.
    /// </summary>
    public override void UpdateModificationPriceTotal()
    {
        float bundlePrice = 0f;

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            FurnitureBehaviour furni = GetFurnitureLinked(m_ModificationList[i]);
            // Records whose furniture is not in the scene add nothing to the total.
            if (furni != null)
            {
                switch (m_ModificationList[i].modification_type)
                {
                    case (int)ModificationMIVATIXType.ChangeModel:
                        {
                            bundlePrice += m_ModificationList[i].state == (int)ModificationMIVATIX.ModifState.REMOVED ? 0 : m_ModificationList[i].modif_price;
                            break;
                        }
                    case (int)ModificationMIVATIXType.Translation:
                        {
                            bundlePrice += 0;
                            break;
                        }
                    case (int)ModificationMIVATIXType.ModifyMaterial:
                        {
                            bundlePrice += m_ModificationList[i].state == (int)ModificationMIVATIX.ModifState.REMOVED ? 0 : m_ModificationList[i].modif_price;
                            break;
                        }
                }
            }
        }

        bundlePrice += MIVATIXManager.instance.GlobalGetPriceByType(m_MIVATIXType);

        m_TotalPrice = bundlePrice;

        StartCoroutine(UpdateMIVATIXPrice((int)TypeMIVATIX.Menui, ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, m_TotalPrice));

        UpdateDisplayedPrice();
        CanvasManager.instance.UpdateTotalMIVATIXPrice();
        CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
    }

    public void OpenModificationLaveMain()
    {
        for (int i = 0; i < m_LaveMainList.Count; i++)
        {
            if (m_LaveMainList[i]._Floor == Camera.main.GetComponent<OrbitControls>().m_LockedFloor)
            {
                LinkedObjectFloor linkObjFloor = m_LaveMainList[i];
                break;
            }
        }
    }

    /// <summary>
    /// The mitigeur and vasque buttons need more than one catalogue entry to be shown, while the
    /// lave-main button needs at least one.
    /// </summary>
    public void LockUnusedCategorie()
    {
        m_MitigeurButton.gameObject.SetActive(MIVATIXManager.instance.m_Catalogue.m_RobinetListe.Count > 1);
        m_VasqueButton.gameObject.SetActive(MIVATIXManager.instance.m_Catalogue.m_VasqueListe.Count > 1);
        m_LaveMainButton.gameObject.SetActive(MIVATIXManager.instance.m_Catalogue.m_LaveMainListe.Count > 0);
    }
    #endregion

    public void UpdateLabelVisibility(bool enable)
    {
    }

    public void UpdateLabelVisibilitySwitch(bool enable)
    {
    }

    /// <summary>
    /// True when any record refers to this furniture's id. A furniture id of 0 never counts.
    /// </summary>
    public override bool FurnitureExist(FurnitureBehaviour furni)
    {
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (furni.m_FurnitureInfo.id != 0 && m_ModificationList[i].furniture_id == furni.m_FurnitureInfo.id)
            {
                return true;
            }
        }
        return false;
    }


    #region Interface Populate
    /// <summary>
    /// Closes and reopens the mode to return to the overview with the highlight reset and the floor
    /// pairs rebuilt. If a snap-to-wall blocks the close, OpenMIVATIX finds the mode still active
    /// and calls CloseMIVATIX again, so nothing changes.
    /// </summary>
    public void BackFromTheMenuiserie()
    {
        CloseMIVATIX();
        OpenMIVATIX();
    }

    /// <summary>
    /// Picks the sub-menu from the furniture's type IDs: 280 opens the cuisine menu, and 245 or 252
    /// opens the vasque menu. The 245 branch is checked first, so an object listing both IDs gets
    /// the "Vasques" icons and text. For cuisine, the zones are read from InputController's
    /// selected object, not from the furni argument.
    /// </summary>
    public void EnableCurrentMode(FurnitureBehaviour furni)
    {
        if (furni.m_ObjectInfo.m_TypeID.Contains(280))
        {
            GetActiveZoneCuisine(InputController.instance.m_SelectedGO.GetComponent<FurnitureBehaviour>());
            CanvasManager.instance.m_CuisineMenu.SetActive(true);
        }
        else if (furni.m_ObjectInfo.m_TypeID.Contains(245) || furni.m_ObjectInfo.m_TypeID.Contains(252))
        {
            CanvasManager.instance.m_VasqueMenu.SetActive(true);

            if (furni.m_ObjectInfo.m_TypeID.Contains(245))
            {
                for (int i = 0; i < CanvasManager.instance.m_VLMIconToSwitch.Length; i++)
                {
                    CanvasManager.instance.m_VLMIconToSwitch[i].sprite = CanvasManager.instance.m_VasqueIcon;
                }
                for (int i = 0; i < CanvasManager.instance.m_VLMTextToSwitch.Length; i++)
                {
                    CanvasManager.instance.m_VLMTextToSwitch[i].text = "Vasques";
                }

                // The model button is shown only when the catalogue offers more than one object of
                // this kind.
                CanvasManager.instance.m_VasqueModelButton.SetActive(MIVATIXManager.instance.m_Catalogue.m_ObjListVasque.Count > 1);
            }
            else if (furni.m_ObjectInfo.m_TypeID.Contains(252))
            {
                for (int i = 0; i < CanvasManager.instance.m_VLMIconToSwitch.Length; i++)
                {
                    CanvasManager.instance.m_VLMIconToSwitch[i].sprite = CanvasManager.instance.m_LaveMainIcon;
                }
                for (int i = 0; i < CanvasManager.instance.m_VLMTextToSwitch.Length; i++)
                {
                    CanvasManager.instance.m_VLMTextToSwitch[i].text = "Lave main";
                }

                CanvasManager.instance.m_VasqueModelButton.SetActive(MIVATIXManager.instance.m_Catalogue.m_ObjListLaveMain.Count > 1);
            }

            // The mitigeur button is hidden when the furniture has no linked mitigeur or the
            // robinet catalogue holds one entry or fewer.
            if (furni.GetLinkedMitigeur().Count == 0 || MIVATIXManager.instance.m_Catalogue.m_ObjListRobinet.Count <= 1)
            {
                CanvasManager.instance.m_MitigeurVasqueButton.SetActive(false);
            }
            else
            {
                CanvasManager.instance.m_MitigeurVasqueButton.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Appends to the list passed in, and returns that same list, every distinct lower-cased zone
    /// name of furni and of its linked objects in the same idGroup. When m_FakeLinkedObj is
    /// non-empty it replaces linkedObj as the source of links.
    /// </summary>
    public List<string> CompileZone(List<string> compiled, FurnitureBehaviour furni)
    {
        for (int i = 0; i < furni.m_ObjectInfo.matList.zoneMats.Length; i++)
        {
            if (!compiled.Contains(furni.m_ObjectInfo.matList.zoneMats[i].zone.ToLower()))
            {
                compiled.Add(furni.m_ObjectInfo.matList.zoneMats[i].zone.ToLower());
            }
        }

        List<FurnitureBehaviour> initLinked = furni.linkedObj;
        if (furni.m_FakeLinkedObj.Count > 0)
        {
            initLinked = furni.m_FakeLinkedObj;
        }

        for (int i = 0; i < initLinked.Count; i++)
        {
            if (initLinked[i].m_FurnitureInfo.idGroup == furni.m_FurnitureInfo.idGroup)
            {
                for (int j = 0; j < initLinked[i].m_ObjectInfo.matList.zoneMats.Length; j++)
                {
                    if (!compiled.Contains(initLinked[i].m_ObjectInfo.matList.zoneMats[j].zone.ToLower()))
                    {
                        compiled.Add(initLinked[i].m_ObjectInfo.matList.zoneMats[j].zone.ToLower());
                    }
                }
            }
        }

        return compiled;
    }

    /// <summary>
    /// Collects the loaded materials of every zone named finition on furni and its same-group
    /// linked objects, skipping material ids already taken, with furni's own materials first. Own
    /// zones are compared case-insensitively, but linked zones are compared with finition as given,
    /// so linked objects match only when finition is already lower-case.
    /// </summary>
    public List<DiveMaterial> CompileMaterial(FurnitureBehaviour furni, string finition)
    {
        List<DiveMaterial> toRet = new List<DiveMaterial>();
        List<int> compiled = new List<int>();

        for (int i = 0; i < furni.m_ObjectInfo.matList.zoneMats.Length; i++)
        {
            Debug.Log(furni.m_ObjectInfo.matList.zoneMats[i].zone.ToLower() + " / " + finition.ToLower());
            if (furni.m_ObjectInfo.matList.zoneMats[i].zone.ToLower() == finition.ToLower())
            {
                List<DiveMaterial> mats = furni.GetLoadedMaterialOfZone(furni.m_ObjectInfo.matList.zoneMats[i]);
                for (int j = 0; j < mats.Count; j++)
                {
                    if (!compiled.Contains(mats[j].id))
                    {
                        compiled.Add(mats[j].id);
                        toRet.Add(mats[j]);
                    }
                }
            }
        }

        List<FurnitureBehaviour> initLinked = furni.linkedObj;
        if (furni.m_FakeLinkedObj.Count > 0)
        {
            initLinked = furni.m_FakeLinkedObj;
        }
        for (int i = 0; i < initLinked.Count; i++)
        {
            if (initLinked[i].m_FurnitureInfo.idGroup == furni.m_FurnitureInfo.idGroup)
            {
                for (int j = 0; j < initLinked[i].m_ObjectInfo.matList.zoneMats.Length; j++)
                {
                    if (initLinked[i].m_ObjectInfo.matList.zoneMats[j].zone.ToLower() == finition)
                    {
                        List<DiveMaterial> mats = initLinked[i].GetLoadedMaterialOfZone(initLinked[i].m_ObjectInfo.matList.zoneMats[j]);
                        for (int m = 0; m < mats.Count; m++)
                        {
                            if (!compiled.Contains(mats[m].id))
                            {
                                compiled.Add(mats[m].id);
                                toRet.Add(mats[m]);
                            }
                        }
                    }
                }
            }
        }
        return toRet;
    }

    /// <summary>
    /// Enables all cuisine buttons, then hides each one whose zone is absent from the compiled
    /// names. Button indices follow a fixed order from facade at 0 to mur at 6, so
    /// m_CuisineButtonList needs at least seven entries. The compiled names are lower-cased, so
    /// each CuisineType name is compared as written.
    /// </summary>
    public void GetActiveZoneCuisine(FurnitureBehaviour furni)
    {
        List<string> compiled = new List<string>();
        compiled = CompileZone(compiled, furni);

        for (int i = 0; i < CanvasManager.instance.m_CuisineButtonList.Length; i++)
        {
            CanvasManager.instance.m_CuisineButtonList[i].SetActive(true);
        }

        if (!compiled.Contains(CuisineType.facade.ToString()))
        {
            CanvasManager.instance.m_CuisineButtonList[0].SetActive(false);
        }
        if (!compiled.Contains(CuisineType.serrurerie.ToString()))
        {
            CanvasManager.instance.m_CuisineButtonList[1].SetActive(false);
        }
        if (!compiled.Contains(CuisineType.plan.ToString()))
        {
            CanvasManager.instance.m_CuisineButtonList[2].SetActive(false);
        }
        if (!compiled.Contains(CuisineType.caisson.ToString()))
        {
            CanvasManager.instance.m_CuisineButtonList[3].SetActive(false);
        }
        if (!compiled.Contains(CuisineType.joue.ToString()))
        {
            CanvasManager.instance.m_CuisineButtonList[4].SetActive(false);
        }
        if (!compiled.Contains(CuisineType.plinthe.ToString()))
        {
            CanvasManager.instance.m_CuisineButtonList[5].SetActive(false);
        }
        if (!compiled.Contains(CuisineType.mur.ToString()))
        {
            CanvasManager.instance.m_CuisineButtonList[6].SetActive(false);
        }

        if (furni.GetLinkedMitigeur().Count == 0)
        {
            CanvasManager.instance.m_MitigeurCuisineButton.SetActive(false);
        }
        else
        {
            CanvasManager.instance.m_MitigeurCuisineButton.SetActive(true);
        }
    }

    /// <summary>
    /// Rebuilds the cuisine finish list for the selected object and one finish name, clearing old
    /// children and the object's m_MaterialListElement first. m_Zone is -1 because the list can mix
    /// zones of linked objects, and m_Iteration indexes the compiled list, not m_AllZoneMat.
    /// </summary>
    public void PopulateCuisineFinition(string finition)
    {
        FurnitureBehaviour furni = InputController.instance.m_SelectedGO.GetComponent<FurnitureBehaviour>();
        List<DiveMaterial> iteration = new List<DiveMaterial>();
        iteration = CompileMaterial(furni, finition);


        GameObject parent = CanvasManager.instance.m_CuisineFinitionContent;
        Tools.DeleteChildren(parent);
        furni.m_MaterialListElement.Clear();

        if (iteration.Count > 0)
        {
            Debug.Log(iteration.Count);
            for (int i = 0; i < iteration.Count; i++)
            {
                GameObject go = Instantiate(CanvasManager.instance.m_FinitionPrefab, parent.transform);
                go.GetComponent<Button>().onClick.RemoveAllListeners();

                MaterialIteration matIte = go.GetComponent<MaterialIteration>();
                furni.m_MaterialListElement.Add(matIte);

                matIte.m_LinkedObj = furni;
                matIte.m_Iteration = i;
                matIte.m_Zone = -1;
                matIte.m_ZoneName = finition;
                matIte.m_Material = iteration[i];
                StartCoroutine(MaterialManager.instance.LoadImageIcon(iteration[i].icon, (sprite) =>
                {
                    matIte.m_Appercu.sprite = sprite;
                }));

                matIte.m_MaterialName.text = iteration[i].name;
                matIte.m_MaterialMaker.text = iteration[i].maker ?? "";
                matIte.m_MaterialDetail.text = iteration[i].detail ?? "";

                // The price is cast to int before formatting, so a price of 12.9 is shown as 12,
                // followed by the apartment's currency text.
                matIte.m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)iteration[i].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
            }
        }
    }

    /// <summary>
    /// Lists the catalogue alternatives for the first linked mitigeur, but gives every entry the
    /// whole linked list as m_ToModify. typeName "cuisine" or "vasque" chooses the panel, and any
    /// other value builds nothing. The entry whose id equals the first mitigeur's current object is
    /// checked.
    /// </summary>
    public void PopulateMitigeurModel(string typeName)
    {
        FurnitureBehaviour furniture = InputController.instance.m_SelectedGO.GetComponent<FurnitureBehaviour>();
        List<FurnitureBehaviour> mitigeur = furniture.GetLinkedMitigeur();
        if (mitigeur.Count > 0)
        {
            List<ObjectDIVE> objects = MIVATIXManager.instance.GetWorkingList(mitigeur[0]);
            Debug.Log(objects);
            GameObject parent = null;
            if (typeName == "cuisine")
            {
                parent = CanvasManager.instance.m_MitigeurCuisineModelContent;
            }
            else if (typeName == "vasque")
            {
                parent = CanvasManager.instance.m_MitigeurVasqueModelContent;
            }


            if (parent != null)
            {
                Tools.DeleteChildren(parent);
                MIVATIXManager.instance.m_ObjectMenuiserieIteration.Clear();
                for (int i = 0; i < objects.Count; i++)
                {
                    GameObject go = Instantiate(CanvasManager.instance.m_ModelPrefab, parent.transform);



                    ObjectMenuiserieIteration objIte = go.GetComponent<ObjectMenuiserieIteration>();

                    MIVATIXManager.instance.m_ObjectMenuiserieIteration.Add(objIte);

                    objIte.m_LinkedObject = objects[i];
                    objIte.m_ToModify = mitigeur;

                    StartCoroutine(MaterialManager.instance.LoadImage(objects[i].icon, (sprite) =>
                    {
                        objIte.m_Appercu.sprite = sprite;
                    }));

                    // Only the text before the first '!' of detail is shown.
                    string[] splitDetail = objects[i].detail.Split('!');

                    objIte.m_MaterialName.text = objects[i].name;
                    objIte.m_MaterialMaker.text = objects[i].maker ?? "";
                    objIte.m_MaterialDetail.text = splitDetail[0] ?? "";
                    objIte.m_MaterialReference.text = "Reference : " + objects[i].reference;


                    if (objects[i].id == mitigeur[0].m_ObjectInfo.id)
                    {
                        objIte.Check();
                    }
                    else
                    {
                        objIte.UnCheck();
                    }

                    objIte.m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)objects[i].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;

                }
            }
        }
    }

    /// <summary>
    /// Builds the model list for the selected vasque alone. Catalogue objects whose type IDs
    /// include 283 are offered only when the vasque has at least two linked objects of type 242.
    /// For example, a count of 1 hides an object with types [245,283], and a count of 2 shows it.
    /// </summary>
    public void PopulateVasqueModel()
    {
        FurnitureBehaviour furniture = InputController.instance.m_SelectedGO.GetComponent<FurnitureBehaviour>();
        List<FurnitureBehaviour> vasque = new List<FurnitureBehaviour>();

        vasque.Add(furniture);

        if (vasque.Count > 0)
        {
            int vasqueIntermCount = vasque[0].GetCountOfLinkedByType(242);

            List<ObjectDIVE> objects = MIVATIXManager.instance.GetWorkingList(vasque[0]);
            Debug.Log(objects);

            GameObject parent = CanvasManager.instance.m_VasqueModelContent;

            if (parent != null)
            {
                Tools.DeleteChildren(parent);
                MIVATIXManager.instance.m_ObjectMenuiserieIteration.Clear();

                for (int i = 0; i < objects.Count; i++)
                {
                    if((vasqueIntermCount < 2 && !objects[i].m_TypeID.Contains(283)) || vasqueIntermCount >= 2)
                    {
                        GameObject go = Instantiate(CanvasManager.instance.m_ModelPrefab, parent.transform);

                        ObjectMenuiserieIteration objIte = go.GetComponent<ObjectMenuiserieIteration>();

                        MIVATIXManager.instance.m_ObjectMenuiserieIteration.Add(objIte);

                        objIte.m_LinkedObject = objects[i];
                        objIte.m_ToModify = vasque;

                        StartCoroutine(MaterialManager.instance.LoadImage(objects[i].icon, (sprite) =>
                        {
                            objIte.m_Appercu.sprite = sprite;
                        }));

                        string[] splitDetail = objects[i].detail.Split('!');

                        objIte.m_MaterialName.text = objects[i].name;
                        objIte.m_MaterialMaker.text = objects[i].maker ?? "";
                        objIte.m_MaterialDetail.text = splitDetail[0] ?? "";
                        objIte.m_MaterialReference.text = "Reference : " + objects[i].reference;

                        if (objects[i].id == vasque[0].m_ObjectInfo.id)
                        {
                            objIte.Check();
                        }
                        else
                        {
                            objIte.UnCheck();
                        }

                        objIte.m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)objects[i].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the finish panel of the selected object from scratch: old element lists and
    /// children are cleared first, and the method stops when there are no loaded materials or no
    /// zone list. Each zone that has a name and at least one material gets a title, a collapsible
    /// list and a separator line.
    /// </summary>
    public void PopulateVasqueFinition()
    {
        FurnitureBehaviour FB = InputController.instance.m_SelectedGO.GetComponent<FurnitureBehaviour>();
        FB.m_MaterialListElement.Clear();
        FB.m_TitleElement.Clear();
        FB.m_ListElement.Clear();

        GameObject parent = CanvasManager.instance.m_VasqueFinitionContent;
        Tools.DeleteChildren(parent);

        if (FB.m_AllZoneMat.Count == 0)
        {
            return;
        }

        if (FB.m_ObjectInfo.matList == null || FB.m_ObjectInfo.matList.zoneMats == null)
        {
            return;
        }
        for (int i = 0; i < FB.m_ObjectInfo.matList.zoneMats.Length; i++)
        {
            ZoneMat mat = FB.m_ObjectInfo.matList.zoneMats[i];
            if (mat.zone != "" && mat.mat.Length != 0)
            {
                // Copied into locals so that each click handler captures this zone's own index and
                // name rather than a later value.
                int currInd = i;
                string zoneName = mat.zone.ToLower();

                GameObject title = Instantiate(CanvasManager.instance.m_FinitionTitlePrefab, parent.transform);
                GameObject list = Instantiate(CanvasManager.instance.m_FinitionListPrefab, parent.transform);
                GameObject label = Instantiate(CanvasManager.instance.m_LabelLINEPrefab, parent.transform);

                FB.m_TitleElement.Add(title);
                FB.m_ListElement.Add(list);

                title.GetComponent<TypeMaterialManager>().m_TypeName.text = mat.zone;
                // Clicking a title records the zone as last selected, resets the last material to
                // -1, toggles its list and points its arrow at 90 or -90 degrees. It then
                // collapses every other zone's list, so at most one stays open.
                title.GetComponent<Button>().onClick.AddListener(delegate
                {
                    FB.m_LastZoneSelected = currInd;
                    FB.m_LastZoneNameSelected = zoneName;
                    FB.m_LastMaterialSelected = -1;
                    list.SetActive(!list.activeSelf);

                    if (list.activeSelf)
                    {
                        title.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0f, 0f, 90f);
                    }
                    else
                    {
                        title.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0f, 0f, -90f);
                    }

                    for (int j = 0; j < FB.m_ListElement.Count; j++)
                    {
                        if (FB.m_ListElement[j] != list)
                        {
                            FB.m_ListElement[j].SetActive(false);
                            FB.m_TitleElement[j].GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0f, 0f, -90f);
                        }
                    }

                    FB.CheckCurrentZoneMaterial(currInd);
                });

                // The list prefab's first child must carry a ScrollRect, whose content holds the
                // finish entries.
                RectTransform parentGrid = list.transform.GetChild(0).GetComponent<ScrollRect>().content as RectTransform;
                for (int k = 0; k < mat.mat.Length; k++)
                {
                    // Each material id of the zone is matched against m_AllZoneMat, and the first
                    // match is used. Ids with no loaded material are skipped, and m_Iteration
                    // stores the index into m_AllZoneMat.
                    for (int z = 0; z < FB.m_AllZoneMat.Count; z++)
                    {
                        if (mat.mat[k] == FB.m_AllZoneMat[z].id)
                        {
                            GameObject go = Instantiate(CanvasManager.instance.m_FinitionPrefab, parentGrid);
                            MaterialIteration matIte = go.GetComponent<MaterialIteration>();
                            FB.m_MaterialListElement.Add(matIte);

                            matIte.m_LinkedObj = FB;
                            matIte.m_Iteration = z;
                            matIte.m_Zone = i;
                            matIte.m_ZoneName = mat.zone.ToLower();
                            matIte.m_Material = FB.m_AllZoneMat[z];

                            StartCoroutine(MaterialManager.instance.LoadImageIcon(FB.m_AllZoneMat[z].icon, (sprite) =>
                            {
                                matIte.m_Appercu.sprite = sprite;
                            }));

                            matIte.m_MaterialName.text = FB.m_AllZoneMat[z].name;
                            matIte.m_MaterialMaker.text = FB.m_AllZoneMat[z].maker ?? "";
                            matIte.m_MaterialDetail.text = FB.m_AllZoneMat[z].detail ?? "";
                            matIte.m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)FB.m_AllZoneMat[z].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the lave-main pair on the camera's locked floor and leaves the toggle untouched if
    /// there is none. It sets the toggle on without notification, so ChangeLaveMainEnable is not
    /// triggered, then turns it off if that furniture has a ChangeModel record. In effect, on means
    /// no model change is recorded.
    /// </summary>
    public void CheckToggleStatut(Toggle toggle)
    {
        LinkedObjectFloor currFloor = new LinkedObjectFloor();
        bool foundFurni = false;
        for (int i = 0; i < m_LaveMainList.Count; i++)
        {
            if (Camera.main.GetComponent<OrbitControls>().m_LockedFloor == m_LaveMainList[i]._Floor)
            {
                currFloor = m_LaveMainList[i];
                foundFurni = true;
                break;
            }
        }
        if (!foundFurni)
        {
            return;
        }

        toggle.SetIsOnWithoutNotify(true);

        for (int k = 0; k < m_ModificationList.Count; k++)
        {
            if (m_ModificationList[k].furniture_id == currFloor._Furniture.m_FurnitureInfo.id && m_ModificationList[k].modification_type == (int)ModificationMIVATIXType.ChangeModel)
            {
                toggle.SetIsOnWithoutNotify(false);
                return;
            }
        }
    }

    public void ChangeLaveMainEnable(Toggle toggle)
    {
        LinkedObjectFloor currFloor = new LinkedObjectFloor();
        bool foundFurni = false;
        for (int i = 0; i < m_LaveMainList.Count; i++)
        {
            if (Camera.main.GetComponent<OrbitControls>().m_LockedFloor == m_LaveMainList[i]._Floor)
            {
                currFloor = m_LaveMainList[i];
                foundFurni = true;
                break;
            }
        }
        if (!foundFurni)
        {
            return;
        }

        // Turning the toggle on restores the base object and deletes every record of that
        // furniture. Turning it off swaps to the first lave-main of the catalogue and records a
        // ChangeModel, with no material.
        if (toggle.isOn)
        {
            StartCoroutine(currFloor._Furniture.ChangeModel(currFloor._Furniture.m_BaseObjectInfo, () =>
            {
            }, true));
            List<ModificationMenuiserie> mods = GetModificationsLinked(currFloor._Furniture, -1);

            for (int i = 0; i < mods.Count; i++)
            {
                StartCoroutine(DeleteMenuiserieModificationRequest(mods[i]));
            }
        }
        else
        {
            StartCoroutine(currFloor._Furniture.ChangeModel(MIVATIXManager.instance.m_Catalogue.m_ObjListLaveMain[0], () =>
            {
            }, true));

            AddMenuiserieModification(currFloor._Furniture, (int)ModificationMIVATIXType.ChangeModel, "",null);
        }
    }

    /// <summary>
    /// Copies every menuiserie record into a new list of the base type, so changes the caller makes
    /// to the list do not touch m_ModificationList.
    /// </summary>
    public override List<ModificationMIVATIX> GetMivatixModifications(TypeMIVATIX _typeMivatix)
    {
        List<ModificationMIVATIX> toRet = new List<ModificationMIVATIX>();
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            toRet.Add(m_ModificationList[i]);
        }
        return toRet;
    }

    #endregion
}
