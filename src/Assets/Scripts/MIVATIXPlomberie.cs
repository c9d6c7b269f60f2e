/*
 * Keeps the list of plomberie modifications for the apartment selected in ClientManager and
 * mirrors it to the server through PHP endpoints. GetModificationList fills m_ModificationList
 * from the server. OnReadyMIVATIX then starts ApplyModification, which spawns added objects and
 * moves scene objects to their stored poses. Scene edits go through AddPlomberieModification and
 * DeletePlomberieModification, which create or find an entry and post it with
 * UpdatePlomberieModification or DeletePlomberieModificationRequest. A successful response
 * triggers UpdateModificationPriceTotal, which sums the prices, posts the total and refreshes the
 * canvas. Entries are class instances shared with
 * FurnitureBehaviour.m_AddedObjectModificationPlomberie, so a change made through either
 * reference, such as a server-assigned id, is seen by both.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityGLTF;
using UnityEngine.Networking;
using elronor;

/// <summary>
/// Plomberie flavour of MIVATIXParent: it overrides the open, close, send, reset and pricing hooks
/// and keeps its own typed modification list.
/// </summary>
public class MIVATIXPlomberie : MIVATIXParent
{
    /// <summary>
    /// Holds every entry loaded or created for the displayed apartment, including entries with
    /// state 2, which the apply and price code skip. Removing an entry here does not clear a
    /// furniture's m_AddedObjectModificationPlomberie reference to it.
    /// </summary>
    public List<ModificationPlomberie> m_ModificationList = new List<ModificationPlomberie>();

    /// <summary>
    /// Relative endpoint paths; each request prefixes them with LoadingManager.root.
    /// </summary>
    private readonly string m_ReadMIVATIXPlomberiePhp = "library/phps/unity/MIVATIX/GetPlomberieModifications.php";
    private readonly string m_UpdateMIVATIXPlomberiePhp = "library/phps/unity/MIVATIX/UpdatePlomberieModification2.php";
    private readonly string m_DeleteMIVATIXPlomberiePhp = "library/phps/unity/MIVATIX/DeletePlomberieModification.php";
    private readonly string m_ReadObjectPhp = "library/phps/unity/appartement/GetObjectID.php";

    int lastCount = 0;
    bool firstLoad = true;

	/// <summary>
	/// The type and the "plomberie" key are set before base.Start so the parent already sees them.
	/// m_MIVATIXType is the key later passed to MIVATIXManager for global state and price.
	/// </summary>
	public override void Start()
	{
        m_TypeMIVATIX = TypeMIVATIX.Plom;
        m_MIVATIXType = "plomberie";
        base.Start();
    }

    /// <summary>
    /// Overridden with an empty body and no base call, so the parent's per-frame Update does not
    /// run for this type.
    /// </summary>
    public override void Update()
	{
	}

    /// <summary>
    /// ApplyModification is started as a coroutine and not awaited, so the plomberie button is
    /// activated before the saved objects are spawned and placed.
    /// </summary>
    public override void OnReadyMIVATIX()
	{
        base.OnReadyMIVATIX();

        StartCoroutine(ApplyModification());

        CanvasManager.instance.m_PlomberieButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    public override void OnSendMIVATIX()
	{
        base.OnSendMIVATIX();
        CanvasManager.instance.m_PlomberieButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    /// <summary>
    /// Works as a toggle and does nothing until isReadyToUse is set. When closed it opens the
    /// panel: it sets isActivate before refreshing the label and icon, switches scene objects and
    /// selection mode, then shows the add popup. When already open it closes.
    /// </summary>
    public override void OpenMIVATIX()
	{
        if (!isReadyToUse) { return; }

        if (!isActivate)
        {
            base.OpenMIVATIX();

            //Set variables
            isActivate = true;

            //Update label visibility
            UpdateLabelVisibility();

            //Update MIVATIX icon
            UpdateMIVATIXIcon();

            ObjectManager.instance.ToggleObject(false, enable:false, all:false);
            InputController.instance.ToggleSelectionMode(true, true);

            CanvasManager.instance.ToggleAddPlomberiePopup(true);
        }
       else
        {
            CloseMIVATIX();
        }
    }

    /// <summary>
    /// Closing is refused while ObjectManager reports an active snap-to-wall, so isActivate stays
    /// true and the panel stays open. Popups are hidden and objects re-enabled first. isActivate is
    /// cleared before the label and icon refresh so they see the closed state, and
    /// base.CloseMIVATIX runs last.
    /// </summary>
    public override void CloseMIVATIX()
	{
        if (isActivate && !ObjectManager.instance.IsASnapToWallActivate())
        {
            //Deactivate all plomberie elements
            CanvasManager.instance.ToggleChangePiecePlomberiePopup(false);
            CanvasManager.instance.ToggleDeleteMenuPlomberie(false);

            ObjectManager.instance.ToggleObject(true, enable:true, all:true);
            InputController.instance.ToggleSelectionMode(true, false);

            //Add plomberie placement popup
            CanvasManager.instance.ToggleAddPlomberiePopup(false);

            CanvasManager.instance.ToggleMovingMenuPlomberie(false);
            CanvasManager.instance.ToggleGeneralMenuPlomberie(true, false);

            // The null and count guard skips un-highlighting when no label or surfaces are set.
            if (ObjectManager.instance.m_PlomberieLabel != null && ObjectManager.instance.m_PlomberieLabel.m_AllSurfaces.Count > 0)
            {
                ObjectManager.instance.HighlightAppartementSurfaces(ObjectManager.instance.m_PlomberieLabel.m_AllSurfaces, false);
            }

            //Set variables
            isActivate = false;

            //Update label visibility.
            UpdateLabelVisibility();

            //Update mivatix icon
            UpdateMIVATIXIcon();

            base.CloseMIVATIX();
        }
    }

    /// <summary>
    /// Returns true as soon as any entry has state 0, which UpdatePlomberieModification sets before
    /// every post. Otherwise it falls back to the global plomberie state in MIVATIXManager, so an
    /// empty list depends on that check alone.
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
    /// Clears the typed list before the parent reset runs.
    /// </summary>
    public override void ResetMIVATIX()
    {
        m_ModificationList.Clear();
        base.ResetMIVATIX();
    }

    #region modifications

    /// <summary>
    /// For example, three entries return 3. An empty list defers to the parent's count.
    /// </summary>
    public override int GetCountModification()
    {
        if (m_ModificationList.Count > 0)
        {
            return m_ModificationList.Count;
        }

        return base.GetCountModification();
    }

    /// <summary>
    /// Sends the displayed apartment's mivatix_id as "wantedId". Entries are appended to the
    /// existing list, so a second load without ResetMIVATIX adds the same entries again. On a
    /// network or HTTP error it only logs, and the list is left as it was.
    /// </summary>
    public override IEnumerator GetModificationList()
    {
        base.GetModificationList();

        WWWForm form = new WWWForm();
        form.AddField("wantedId", ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMIVATIXPlomberiePhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);          
        }
        else
        {
            // The response is a bare JSON array. JsonUtility cannot parse a top-level array, so
            // the text is wrapped in an object whose key matches
            // ListModificationPlomberie.plomberie_modifs.
            ListModificationPlomberie listPlomberie = JsonUtility.FromJson<ListModificationPlomberie>("{\"plomberie_modifs\":" + www.downloadHandler.text + "}");

            for (int i = 0; i < listPlomberie.plomberie_modifs.Length; i++)
            {
                m_ModificationList.Add(listPlomberie.plomberie_modifs[i]);
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Runs two passes over entries whose state is not 2. The first pass spawns each type-1 entry
    /// and waits for it. It then finds the spawned object by its linked add id, poses it at the
    /// base position and records both base and true-base values. The second pass moves every type-1
    /// or type-2 target to its current pose and refreshes only the base values. The true base
    /// therefore keeps the loaded pose, and later move entries use it as their origin.
    /// </summary>
    public override IEnumerator ApplyModification()
    {
        //Spawning new objects
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].state != 2 && m_ModificationList[i].modificationType == 1)
            {
                // Yielding on the nested coroutine makes sure the object exists in m_ObjectsInfo
                // before the search below.
                yield return StartCoroutine(ObjectManager.instance.InstantiateObjectSavedPlomberie(m_ModificationList[i].baseObjectID, m_ModificationList[i]));

                for (int find = 0; find < ObjectManager.instance.m_ObjectsInfo.Count; find++)
                {
                    if(ObjectManager.instance.m_ObjectsInfo[find].m_AddedObjectModificationPlomberie.id == m_ModificationList[i].id)
                    {
                        ObjectManager.instance.m_ObjectsInfo[find].gameObject.transform.localPosition =
                            new Vector3(m_ModificationList[i].basePositionX, m_ModificationList[i].basePositionY, m_ModificationList[i].basePositionZ);

                        ObjectManager.instance.m_ObjectsInfo[find].gameObject.transform.localEulerAngles =
                            new Vector3(m_ModificationList[i].currentRotationX, m_ModificationList[i].currentRotationY, m_ModificationList[i].currentRotationZ);

                        // The base values are read back from the transform after the local pose is
                        // set, so m_BasePosition holds the resulting world position.
                        ObjectManager.instance.m_ObjectsInfo[find].m_BasePosition = ObjectManager.instance.m_ObjectsInfo[find].transform.position;
                        ObjectManager.instance.m_ObjectsInfo[find].m_BaseRotation = ObjectManager.instance.m_ObjectsInfo[find].transform.localEulerAngles;
                        ObjectManager.instance.m_ObjectsInfo[find].m_BaseScale = ObjectManager.instance.m_ObjectsInfo[find].transform.localScale;

                        ObjectManager.instance.m_ObjectsInfo[find].m_TrueBasePosition = ObjectManager.instance.m_ObjectsInfo[find].transform.position;
                        ObjectManager.instance.m_ObjectsInfo[find].m_TrueBaseRotation = ObjectManager.instance.m_ObjectsInfo[find].transform.localEulerAngles;
                        ObjectManager.instance.m_ObjectsInfo[find].m_TrueBaseScale = ObjectManager.instance.m_ObjectsInfo[find].transform.localScale;

                        break;
                    }
                }
            }
        }

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].state != 2)
            {
                if (m_ModificationList[i].modificationType == 2 || m_ModificationList[i].modificationType == 1)
                {
                    for (int find = 0; find < ObjectManager.instance.m_ObjectsInfo.Count; find++)
                    {
                        // && binds tighter than ||, so the furnitureID != 0 guard applies only to
                        // the furniture-id comparison. There is no break, so every object that
                        // matches is moved.
                        if (ObjectManager.instance.m_ObjectsInfo[find].m_AddedObjectModificationPlomberie.id == m_ModificationList[i].id || 
                            ObjectManager.instance.m_ObjectsInfo[find].m_FurnitureInfo.id == m_ModificationList[i].furnitureID && m_ModificationList[i].furnitureID != 0)
                        {
                            ObjectManager.instance.m_ObjectsInfo[find].transform.localPosition =
                               new Vector3(m_ModificationList[i].currentPositionX, m_ModificationList[i].currentPositionY, m_ModificationList[i].currentPositionZ);

                            ObjectManager.instance.m_ObjectsInfo[find].transform.localEulerAngles =
                                new Vector3(m_ModificationList[i].currentRotationX, m_ModificationList[i].currentRotationY, m_ModificationList[i].currentRotationZ);

                            ObjectManager.instance.m_ObjectsInfo[find].m_BasePosition = ObjectManager.instance.m_ObjectsInfo[find].transform.position;
                            ObjectManager.instance.m_ObjectsInfo[find].m_BaseRotation = ObjectManager.instance.m_ObjectsInfo[find].transform.localEulerAngles;
                            ObjectManager.instance.m_ObjectsInfo[find].m_BaseScale = ObjectManager.instance.m_ObjectsInfo[find].transform.localScale;
                        }
                    }
                }

            }
        }

        // The price labels are reset to "+0" followed by the apartment currency before the total
        // is recomputed below.
        m_MyProjectTextPrice.text = "+0 " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        m_MyProjectPricePortrait.text = "+0 " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;

        UpdateModificationPriceTotal();

        yield return 0;
    }

    /// <summary>
    /// State is set to 0 before serialising, so the entry counts as pending in
    /// HaveModificationToSend. The whole entry is posted as JSON in the "data" field.
    /// </summary>
    public IEnumerator UpdatePlomberieModification(ModificationPlomberie toUpdate)
    {
        BaseUpdateModification();
        WWWForm form = new WWWForm();

        toUpdate.state = 0;
        form.AddField("data", JsonUtility.ToJson(toUpdate));

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UpdateMIVATIXPlomberiePhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);            
        }
        else
        {
            // The reply body must be an integer, otherwise int.Parse throws. A non-zero reply
            // becomes the entry id: for example, "42" on a new entry changes id from 0 to 42.
            // Because the object is shared, the linked furniture's add reference gets the same id.
            // A reply of "0" keeps the current id.
            if (int.Parse(www.downloadHandler.text) != 0)
            {
                toUpdate.id = int.Parse(www.downloadHandler.text);
            }

            UpdateModificationPriceTotal();
        }
    }

    /// <summary>
    /// The entry is removed locally and the total recomputed only after the server call succeeds.
    /// On failure the entry stays in the list. The modification list UI is repopulated only when
    /// this type is the last opened project.
    /// </summary>
    public IEnumerator DeletePlomberieModificationRequest(ModificationPlomberie toDelete)
    {
        WWWForm form = new WWWForm();
        form.AddField("toDelete", toDelete.id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_DeleteMIVATIXPlomberiePhp, form);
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

            if (CanvasManager.instance.lastProjectOpen == m_TypeMIVATIX)
            {
                CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
            }
        }
    }

    /// <summary>
    /// Type 1 records a newly placed object and type 2 records a move; any other type builds
    /// nothing but still reaches the state update at the end. A new entry gets id 0 until the
    /// server reply assigns one. Positions come from transform.position and rotations from
    /// localEulerAngles.
    /// </summary>
    public void AddPlomberieModification(FurnitureBehaviour furniture, int type, LabelComponent label = null)
    {
        ModificationPlomberie actualModification = null;

        if (type == 1) //Add new object
        {
            actualModification = new ModificationPlomberie();
            actualModification.id = 0;
            actualModification.idMIVATIXPlomberie = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
            actualModification.modificationType = type;

            actualModification.baseObjectID = furniture.m_ObjectInfo.id;
            actualModification.currentObjectID = furniture.m_ObjectInfo.id;

            actualModification.furnitureID = 0;
            actualModification.addedModificationID = 0;

            actualModification.basePositionX = furniture.gameObject.transform.position.x;
            actualModification.basePositionY = furniture.gameObject.transform.position.y;
            actualModification.basePositionZ = furniture.gameObject.transform.position.z;

            actualModification.currentPositionX = furniture.gameObject.transform.position.x;
            actualModification.currentPositionY = furniture.gameObject.transform.position.y;
            actualModification.currentPositionZ = furniture.gameObject.transform.position.z;

            actualModification.baseRotationX = furniture.gameObject.transform.localEulerAngles.x;
            actualModification.baseRotationY = furniture.gameObject.transform.localEulerAngles.y;
            actualModification.baseRotationZ = furniture.gameObject.transform.localEulerAngles.z;

            actualModification.currentRotationX = furniture.gameObject.transform.localEulerAngles.x;
            actualModification.currentRotationY = furniture.gameObject.transform.localEulerAngles.y;
            actualModification.currentRotationZ = furniture.gameObject.transform.localEulerAngles.z;

            actualModification.state = 0;
            actualModification.modif_price = GetModifPrice(furniture, type);

            actualModification.emplacement = GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward, false, false);

            m_ModificationList.Add(actualModification);
            // Links the furniture to the very instance just added, so the id set later by
            // UpdatePlomberieModification reaches the furniture too.
            furniture.m_AddedObjectModificationPlomberie = m_ModificationList[m_ModificationList.Count - 1];

            StartCoroutine(UpdatePlomberieModification(actualModification));
        }

        if (type == 2) //Modification du placement
        {
            actualModification = GetExistingModificationByType(type, furniture);
            ModificationPlomberie surfaceModif = null;

            // A separate move entry is created only when none exists and the furniture is not an
            // added object. Its base pose comes from m_TrueBase*, so the move is measured from the
            // loaded pose rather than the last applied one.
            if (actualModification == null && furniture.m_AddedObjectModificationPlomberie.id == 0)
            {
                actualModification = new ModificationPlomberie();
                actualModification.id = 0;
                actualModification.idMIVATIXPlomberie = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
                actualModification.modificationType = type;

                actualModification.baseObjectID = 0;
                actualModification.currentObjectID = 0;

                if (furniture.m_AddedObjectModificationPlomberie.id != 0)
                {
                    actualModification.furnitureID = 0;
                    actualModification.addedModificationID = furniture.m_AddedObjectModificationPlomberie.id;
                }
                else
                {
                    actualModification.furnitureID = furniture.m_FurnitureInfo.id;
                    actualModification.addedModificationID = 0;
                }

                actualModification.basePositionX = furniture.m_TrueBasePosition.x;
                actualModification.basePositionY = furniture.m_TrueBasePosition.y;
                actualModification.basePositionZ = furniture.m_TrueBasePosition.z;

                actualModification.currentPositionX = furniture.gameObject.transform.position.x;
                actualModification.currentPositionY = furniture.gameObject.transform.position.y;
                actualModification.currentPositionZ = furniture.gameObject.transform.position.z;

                actualModification.baseRotationX = furniture.m_TrueBaseRotation.x;
                actualModification.baseRotationY = furniture.m_TrueBaseRotation.y;
                actualModification.baseRotationZ = furniture.m_TrueBaseRotation.z;

                actualModification.currentRotationX = furniture.gameObject.transform.localEulerAngles.x;
                actualModification.currentRotationY = furniture.gameObject.transform.localEulerAngles.y;
                actualModification.currentRotationZ = furniture.gameObject.transform.localEulerAngles.z;

                actualModification.state = 0;
                actualModification.modif_price = GetModifPrice(furniture, type);
                actualModification.emplacement = GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward, false, false);
                m_ModificationList.Add(actualModification);

                StartCoroutine(UpdatePlomberieModification(actualModification));
            }
            else if (furniture.m_AddedObjectModificationPlomberie.id != 0)
            {
                surfaceModif = furniture.m_AddedObjectModificationPlomberie;
                surfaceModif.currentPositionX = furniture.gameObject.transform.position.x;
                surfaceModif.currentPositionY = furniture.gameObject.transform.position.y;
                surfaceModif.currentPositionZ = furniture.gameObject.transform.position.z;

                surfaceModif.currentRotationX = furniture.gameObject.transform.localEulerAngles.x;
                surfaceModif.currentRotationY = furniture.gameObject.transform.localEulerAngles.y;
                surfaceModif.currentRotationZ = furniture.gameObject.transform.localEulerAngles.z;

                StartCoroutine(UpdatePlomberieModification(surfaceModif));
            }
            else if (actualModification != null)
            {
                actualModification.currentPositionX = furniture.gameObject.transform.position.x;
                actualModification.currentPositionY = furniture.gameObject.transform.position.y;
                actualModification.currentPositionZ = furniture.gameObject.transform.position.z;

                actualModification.currentRotationX = furniture.gameObject.transform.localEulerAngles.x;
                actualModification.currentRotationY = furniture.gameObject.transform.localEulerAngles.y;
                actualModification.currentRotationZ = furniture.gameObject.transform.localEulerAngles.z;

                actualModification.modif_price = GetModifPrice(furniture, type);

                if (actualModification.currentPositionX == actualModification.basePositionX &&
                    actualModification.currentPositionY == actualModification.basePositionY &&
                    actualModification.currentPositionZ == actualModification.basePositionZ)
                {
                    DeletePlomberieModification(furniture, type);
                }
                else
                {
                    StartCoroutine(UpdatePlomberieModification(actualModification));
                }
            }
        }

        // Runs after every call whatever the type, posting state 0 for the displayed apartment's
        // mivatix_id.
        StartCoroutine(UpdateMIVATIXState(7,
            ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, 0));
    }

    /// <summary>
    /// Type 1 deletes the matching add entry on the server. Type 2 deletes an existing move entry.
    /// Without one, for an added object, the add entry's current pose is reset to its base and
    /// posted again, so the object itself stays recorded.
    /// </summary>
    public void DeletePlomberieModification(FurnitureBehaviour furniture, int type, LabelComponent label = null)
    {
        ModificationPlomberie actualModification = null;

        if (type == 1) //delete objet complet
        {
            actualModification = GetExistingModificationByType(type, furniture);

            if (actualModification != null)
            {
                StartCoroutine(DeletePlomberieModificationRequest(actualModification));
            }
        }

        if (type == 2) //Is it an object modification or a deco one ?
        {
            actualModification = GetExistingModificationByType(type, furniture);

            if (actualModification != null)
            {
                StartCoroutine(DeletePlomberieModificationRequest(actualModification));
            }
            else if(furniture.m_AddedObjectModificationPlomberie.id != 0)
            {
                ModificationPlomberie surfaceModif = furniture.m_AddedObjectModificationPlomberie;
                surfaceModif.currentPositionX = surfaceModif.basePositionX;
                surfaceModif.currentPositionY = surfaceModif.basePositionY;
                surfaceModif.currentPositionZ = surfaceModif.basePositionZ;

                surfaceModif.currentRotationX = surfaceModif.baseRotationX;
                surfaceModif.currentRotationY = surfaceModif.baseRotationY;
                surfaceModif.currentRotationZ = surfaceModif.baseRotationZ;

                StartCoroutine(UpdatePlomberieModification(surfaceModif));
            }
        }
    }
    #endregion

    #region Get methodes

    //Get a modification by his type
    public ModificationPlomberie GetExistingModificationByType(int type, FurnitureBehaviour furniture = null, LabelComponent label = null)
    {
        // Returns the first entry of the given type that refers to the furniture. For an added
        // object that means an entry whose addedModificationID or own id equals the furniture's
        // add id. Otherwise it means an entry whose non-zero furnitureID equals
        // m_FurnitureInfo.id. A null furniture always gives null.
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].modificationType == type)
            {
                if(furniture != null && furniture.m_AddedObjectModificationPlomberie.id != 0) //C'est un meuble ajouté avec une modif dessus.
                {
                    if(m_ModificationList[i].addedModificationID == furniture.m_AddedObjectModificationPlomberie.id || m_ModificationList[i].id == furniture.m_AddedObjectModificationPlomberie.id)
                    {
                        return m_ModificationList[i];
                    }
                }

                if (furniture != null && m_ModificationList[i].furnitureID != 0 && m_ModificationList[i].furnitureID == furniture.m_FurnitureInfo.id)
                {
                    return m_ModificationList[i];
                }
            }
        }
        return null;
    }

    public FurnitureBehaviour GetFurnitureLinked(ModificationPlomberie mod)
    {
        // Reverse lookup that checks each scene object in order against three link rules and
        // returns the first match. An entry with neither furnitureID nor addedModificationID set
        // is an add entry, so it is matched by its own id.
        for (int mark = 0; mark < ObjectManager.instance.m_ObjectsInfo.Count; mark++)
        {         
            if (mod.furnitureID != 0 && mod.furnitureID == ObjectManager.instance.m_ObjectsInfo[mark].m_FurnitureInfo.id)
            {
                return ObjectManager.instance.m_ObjectsInfo[mark];
            }

            if (mod.addedModificationID != 0 && mod.addedModificationID == ObjectManager.instance.m_ObjectsInfo[mark].m_AddedObjectModificationPlomberie.id)
            {
                return ObjectManager.instance.m_ObjectsInfo[mark];
            }

            if (mod.addedModificationID == 0 && mod.furnitureID == 0 && mod.id == ObjectManager.instance.m_ObjectsInfo[mark].m_AddedObjectModificationPlomberie.id)
            {
                return ObjectManager.instance.m_ObjectsInfo[mark];
            }
        }

        return null;
    }

    //Get the calculated price of the modification depending of type modification
    public float GetModifPrice(FurnitureBehaviour actualFB, int type)
    {
        // Returns 0 for a null furniture, for any type other than 1 or 2, and when the
        // working-list name is not "Arrivee eau". Otherwise it returns the selling price of the
        // entry chosen by the type, read from the family-7 phase at its current step.
        if (actualFB != null)
        {
            Phase etape = LoadFile.m_ProgramInfo.FamilyPhase(7);
            
            int _stepAppart = etape.GetPhaseStep();

            switch (type)
            {
                case 1:
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Arrivee eau")
                    {
                        return etape.GetPrice(55, _stepAppart).SellingPrice;
                    }
                    break;
                case 2:
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Arrivee eau")
                    {
                        return etape.GetPrice(54, _stepAppart).SellingPrice;
                    }
                    break;
            }
        }

        return 0;
    }

    public override void UpdateModificationPriceTotal()
    {
        // Adds the price of every entry whose state is not 2, then the global plomberie price. For
        // example, entries of 120 (state 0) and 80 (state 2) plus a global 30 give 150. The total
        // is stored in m_TotalPrice and posted to the server, then the displayed price, canvas
        // total and modification list are refreshed.
        float newPrice = 0;

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            newPrice += m_ModificationList[i].state != 2 ? m_ModificationList[i].modif_price : 0;
        }

        newPrice += MIVATIXManager.instance.GlobalGetPriceByType(m_MIVATIXType);
        m_TotalPrice = newPrice;

        StartCoroutine(
            UpdateMIVATIXPrice(7, 
                ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id,
                m_TotalPrice));

        UpdateDisplayedPrice();

        CanvasManager.instance.UpdateTotalMIVATIXPrice();
        CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
    }

    #endregion

    public void UpdateLabelVisibility()
    {
    }
    /// <summary>
    /// Demande si FurnitureBehavior est utilisé pour les modification de data de type plomberie
    /// </summary>
    /// <param name="furni"></param>
    /// <returns></returns>
    public override bool FurnitureExist(FurnitureBehaviour furni)
    {
        // Returns true when any entry points at the furniture through a non-zero furnitureID or
        // addedModificationID. An add entry is linked only by its own id, which this check does
        // not compare, so an added object whose move was written into its add entry returns false.
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (furni.m_FurnitureInfo.id != 0 && m_ModificationList[i].furnitureID == furni.m_FurnitureInfo.id)
            {
                return true;
            }

            if (furni.m_AddedObjectModificationPlomberie.id != 0 && m_ModificationList[i].addedModificationID == furni.m_AddedObjectModificationPlomberie.id)
            {
                return true;
            }
        }
        return false;
    }

    public override List<ModificationMIVATIX> GetMivatixModifications(TypeMIVATIX _typeMivatix)
    {
        // Returns a new list holding every entry whatever _typeMivatix is. Callers may change the
        // list itself without touching m_ModificationList, but the entries are shared.
        List<ModificationMIVATIX> modification = new List<ModificationMIVATIX>();

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            modification.Add(m_ModificationList[i]);
        }

        return modification;
    }
}

/// <summary>
/// Wrapper that lets JsonUtility read the server array. The field name must match the key written
/// in GetModificationList.
/// </summary>
[System.Serializable]
public class ListModificationPlomberie
{
    public ModificationPlomberie[] plomberie_modifs;
}

/// <summary>
/// Serialised both ways by JsonUtility, so field names must match the server's JSON keys. The base
/// fields hold the starting pose and the current fields hold the changed pose. furnitureID links to
/// existing furniture and addedModificationID to an add entry's id, and 0 means no link.
/// </summary>
[System.Serializable]
public class ModificationPlomberie : ModificationMIVATIX
{
    public int idMIVATIXPlomberie;
    /// <summary>
    /// 1 marks an added object and 2 a placement change, as AddPlomberieModification sets them.
    /// </summary>
    public int modificationType;

    public int baseObjectID;
    public int currentObjectID;

    public int furnitureID;
    public int addedModificationID;

    public float basePositionX;
    public float basePositionY;
    public float basePositionZ;

    public float currentPositionX;
    public float currentPositionY;
    public float currentPositionZ;

    public float baseRotationX;
    public float baseRotationY;
    public float baseRotationZ;

    public float currentRotationX;
    public float currentRotationY;
    public float currentRotationZ;
}
