/*
 * Keeps the list of partition modifications for the displayed apartment, applies them to the
 * scene, and keeps that list in step with the server and the displayed prices. GetModificationList
 * appends the server's entries to m_ModificationList, and OnReadyMIVATIX then starts
 * ApplyModification, which replays them and finally sets MIVATIXManager's m_CloisonIsLoaded. Once
 * that flag is set, Update makes one pass that deletes stored entries whose clone-named partition
 * no longer exists. User edits go through AddModification and DeleteModification, which change the
 * scene and start UpdateModification or DeleteModificationRequest. Both requests end in
 * UpdateModificationPriceTotal when they succeed, which recomputes m_TotalPrice and pushes it to
 * the server and the canvas.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using elronor;

public class MIVATIXCloison : MIVATIXParent
{
    /// <summary>
    /// Holds entries loaded from the server and entries added locally, in insertion order; an entry
    /// whose state is 0 makes HaveModificationToSend return true.
    /// </summary>
    public List<ModificationCloison> m_ModificationList = new List<ModificationCloison>();

    /// <summary>
    /// The three endpoint paths are relative and are appended to LoadingManager.root when each
    /// request is built.
    /// </summary>
    readonly string m_ReadMIVATIXCloisonPhp = "library/phps/unity/MIVATIX/GetCloison.php";
    readonly string m_UpdateMIVATIXCloisonPhp = "library/phps/unity/MIVATIX/UpdateCloison.php";
    readonly string DeleteMIVATIXCloisonPhp = "library/phps/unity/MIVATIX/DeleteCloison.php";

    public int typeToSelect = -1;

    bool firstLoad = true;
    /// <summary>
    /// Lets Update's pruning pass run only once; each successful DeleteModificationRequest sets it
    /// back to true, so another pass can follow every successful delete.
    /// </summary>
    bool allowAutomaticRemove = true;

    int lastCount;

    public override void Start()
    {
        m_TypeMIVATIX = TypeMIVATIX.Cloi;
        m_MIVATIXType = "cloison";
        base.Start();
    }

    /// <summary>
    /// Runs every frame: the PMR toggle becomes interactable and shows the disabled colour while
    /// any modification exists, and reverts when the list is empty.
    /// </summary>
    public override void Update()
    {
        if(m_ModificationList.Count > 0)
        {
            CanvasManager.instance.m_PMR.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().color = CloisonManager.instance.m_DisabledPMRColor;
            CanvasManager.instance.m_PMR.GetComponent<UnityEngine.UI.Toggle>().interactable = true;
            if(MIVATIXManager.instance.m_CloisonIsLoaded && allowAutomaticRemove)
            {
                // The loop only starts deletion requests; entries leave the list later, when each
                // request succeeds, so the list is not changed during this loop.
                for (int i = m_ModificationList.Count - 1; i >= 0; i--)
                {
                    // Only entries whose name contains Unity's "(Clone)" suffix are candidates,
                    // and only when CloisonManager finds no partition with that name.
                    if (m_ModificationList[i].name.Contains("(Clone)") && CloisonManager.instance.GetCloisonByName(m_ModificationList[i].name) == null)
                    {
                        StartCoroutine(DeleteModificationRequest(m_ModificationList[i]));
                    }
                }
                // Cleared in the same frame so that later frames do not start duplicate delete
                // requests while the first ones are still in flight.
                allowAutomaticRemove = false;
            }
        }
        else
        {
            CanvasManager.instance.m_PMR.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().color = CloisonManager.instance.m_EnabledPMRColor;
            CanvasManager.instance.m_PMR.GetComponent<UnityEngine.UI.Toggle>().interactable = false;
        }

       
    }

    /// <summary>
    /// Once the base is ready, refreshes behind-movement on objects, starts the replay coroutine,
    /// and enables the partition button.
    /// </summary>
    public override void OnReadyMIVATIX()
    {
        base.OnReadyMIVATIX();
        ObjectManager.instance.UpdateAllBehindMovement();
        StartCoroutine(ApplyModification());
        CanvasManager.instance.m_CloisonButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }
    
    public override void OnSendMIVATIX()
    {
        base.OnSendMIVATIX();
        CanvasManager.instance.m_CloisonButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }
    
    /// <summary>
    /// Acts as a toggle: if the mode is already active it closes instead, and it does nothing until
    /// isReadyToUse is true.
    /// </summary>
    public override void OpenMIVATIX()
    {
        if (!isReadyToUse) return;

        if (!isActivate)
        {
            base.OpenMIVATIX();
            isActivate = true;

            CloisonManager.instance.ManageDisableCloison(true);
            UpdateMIVATIXIcon();
            ObjectManager.instance.ToggleObject(true, true, false);

            // Outside orbit view, the selection setup runs as the callback of the camera change,
            // and only that path hides the label camera's renderers; in orbit view the same setup
            // runs at once.
            if (InputController.instance.currentView != InputController.InputMode.ORBIT)
            {
                InputController.instance.ChangeCameraForSelection(() => {
                    CloisonManager.instance.ChangeAllCloisonState(ColorState.BeforeSelect);
                    CloisonManager.instance.m_OnSelection = true;
                    CanvasManager.instance.m_SurfaceCanvas.gameObject.SetActive(true);

                    // While partitions are being edited, objects may not rotate or move
                    // vertically.
                    ObjectManager.instance.ChangeRigidbodyValues(false, RigidbodyConstraints.FreezeRotation |
                                                                        RigidbodyConstraints.FreezePositionY);
                    CanvasManager.instance.SetLabelChildRendererActive(CanvasManager.instance.m_LabelCamera.transform, false);
                });
            }
            else
            {
                CloisonManager.instance.ChangeAllCloisonState(ColorState.BeforeSelect);
                CloisonManager.instance.m_OnSelection = true;
                CanvasManager.instance.m_SurfaceCanvas.gameObject.SetActive(true);

                ObjectManager.instance.ChangeRigidbodyValues(false, RigidbodyConstraints.FreezeRotation |
                                                                        RigidbodyConstraints.FreezePositionY);
            }
            CanvasManager.instance.m_FileLoader.ChangePorteCollider(true);
        }
        else
        {
            CloseMIVATIX();
        }
    }

    public override void CloseMIVATIX()
    {
        // Closing is refused while a snap-to-wall is active; isActivate then stays true and
        // nothing below runs.
        if (isActivate && !ObjectManager.instance.IsASnapToWallActivate())
        {
            base.CloseMIVATIX();
            isActivate = false;

            CloisonManager.instance.ManageDisableCloison(false);
            UpdateMIVATIXIcon();

            CloisonManager.instance.ResetState();

            CanvasManager.instance.CloseAllSiblings(CanvasManager.instance.m_CloisonGeneralPopup.transform);
            CanvasManager.instance.m_SurfaceCanvas.gameObject.SetActive(false);

            CloisonManager.instance.RemoveCotation();

            // FreezeAll locks every object again once editing ends.
            ObjectManager.instance.ChangeRigidbodyValues(false, RigidbodyConstraints.FreezeAll);

            CanvasManager.instance.m_FileLoader.ChangePorteCollider(false);

            CanvasManager.instance.m_CloisonBlockDeletePopup.SetActive(false);
        }
    }

    /// <summary>
    /// Returns true if any entry has state 0, or if the manager reports a global modification state
    /// for the "cloison" type.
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

        if(MIVATIXManager.instance.CheckGlobalModState(m_MIVATIXType))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clearing m_CloisonIsLoaded keeps Update's pruning pass from running until ApplyModification
    /// completes again.
    /// </summary>
    public override void ResetMIVATIX()
    {
        m_ModificationList.Clear();
        MIVATIXManager.instance.m_CloisonIsLoaded = false;
        base.ResetMIVATIX();
    }

    /// <summary>
    /// Falls back to the base count when no partition entries are stored.
    /// </summary>
    public override int GetCountModification()
    {
        if(m_ModificationList.Count > 0)
        {
            return m_ModificationList.Count;
        }

        return base.GetCountModification();
    }

    #region Request

    public override IEnumerator GetModificationList()
    {
        base.GetModificationList();

        WWWForm readMIVATIXData = new WWWForm();
        // The request is keyed by the mivatix_id of the apartment currently displayed.
        readMIVATIXData.AddField("wantedId", ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMIVATIXCloisonPhp, readMIVATIXData);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        // On a network or HTTP error the list is left unchanged and the error is only logged.
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The response is a bare JSON array, which JsonUtility cannot parse at top level, so
            // it is wrapped as {"cloison_modifs": [...]} to match ListModificationCloison's field.
            ListModificationCloison data = JsonUtility.FromJson<ListModificationCloison>("{\"cloison_modifs\":" + www.downloadHandler.text + "}");
            for (int i = 0; i < data.cloison_modifs.Length; i++)
            {
                // Entries are appended rather than replacing the list, which is why ResetMIVATIX
                // clears it.
                m_ModificationList.Add(data.cloison_modifs[i]);
            }
        }

        yield return 0;
    }

    /// <summary>
    /// Replays in two passes: every Move entry first, then Add, Delete and Switch_mivatix entries.
    /// Each applied entry waits 1 s. For example, 3 moves and 2 others give 0.5 + 3 + 2 + 1 = 6.5 s
    /// before m_CloisonIsLoaded is set.
    /// </summary>
    public override IEnumerator ApplyModification()
    {
        yield return new WaitForSeconds(0.5f);
        for (int i = 0; i < m_ModificationList.Count ; i++)
        {
            if (m_ModificationList[i].state != (int)ModificationState.INVALID)
            { 
                if(m_ModificationList[i].modification_type == (int)TypeModification.Move)
                {
                    // An entry whose partition cannot be found by name is skipped with no wait.
                    CloisonParent joint = CloisonManager.instance.GetCloisonByNameWithoutJoin(m_ModificationList[i].name);
                    if (joint == null) continue;
                    
                    if (m_ModificationList[i].modification_type == (int)TypeModification.Move)
                    {
                        // Only the stored movement is assigned; the partition itself moves to that
                        // position.
                        joint.movement = new Vector3(m_ModificationList[i].pos_x, m_ModificationList[i].pos_y, m_ModificationList[i].pos_z);

                    }


                    yield return new WaitForSeconds(1);
                    Debug.Log("done : " + i);
                }

            }            
        }

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].state != (int)ModificationState.INVALID )
            {

                if (m_ModificationList[i].modification_type != (int)TypeModification.Move)
                {
                    CloisonParent joint = CloisonManager.instance.GetCloisonByNameWithoutJoin(m_ModificationList[i].name);
                    if (joint == null) continue;


                    switch ((TypeModification)m_ModificationList[i].modification_type)
                    {
                        case TypeModification.Add :
                            // A stored Add is replayed as DeleteWall(false) and a stored Delete as
                            // DeleteWall(true); m_ForceUpdate makes the partition refresh after
                            // the change.
                            joint.DeleteWall(false);
                            joint.m_ForceUpdate = true;
                            break;
                        case TypeModification.Delete:
                            joint.DeleteWall(true);
                            joint.m_ForceUpdate = true;
                            break;
                        case TypeModification.Switch_mivatix:
                            // aspect holds the target CloisonType as an int, written by
                            // AddModification.
                            joint.ChangeCloisonType((CloisonType)m_ModificationList[i].aspect);
                            break;
                    }


                    yield return new WaitForSeconds(1);
                    Debug.Log("done : " + i);
                }

            }
        }

        UpdateModificationPriceTotal();
        yield return new WaitForSeconds(1);
        // Set only after the final wait, so Update's pruning pass starts only after both passes
        // have run.
        MIVATIXManager.instance.m_CloisonIsLoaded = true;
        yield return 0;
    }

    /// <summary>
    /// Marks the entry PENDING before sending and posts the whole entry serialized as JSON in the
    /// "data" field.
    /// </summary>
    public IEnumerator UpdateModification(ModificationCloison toUpdate)
    {
        BaseUpdateModification();
        toUpdate.state = (int)ModificationState.PENDING;

        WWWForm updateMIVATIXData = new WWWForm();        
        updateMIVATIXData.AddField("data", JsonUtility.ToJson(toUpdate));

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UpdateMIVATIXCloisonPhp, updateMIVATIXData);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        // On failure the entry stays PENDING, and a newly created entry is never added to the
        // list.
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {     
            
            // The response must be an integer, or int.Parse throws. A nonzero value becomes the
            // entry's id, so a new entry created with id 0 takes the server's id, while a reply of
            // 0 leaves the id as it was.
            if(int.Parse(www.downloadHandler.text) != 0)
            {
                toUpdate.id = int.Parse(www.downloadHandler.text);
            }

            // An entry that was reused from the list is not added a second time.
            if (!m_ModificationList.Contains(toUpdate))
            {
                m_ModificationList.Add(toUpdate);
            }
            UpdateModificationPriceTotal();
        }

    }

    /// <summary>
    /// Posts only the entry's id; the entry is removed locally and prices refreshed only when the
    /// request succeeds, otherwise it stays in the list.
    /// </summary>
    public IEnumerator DeleteModificationRequest(ModificationCloison toDelete)
    {
        WWWForm softSupprData = new WWWForm();
        softSupprData.AddField("toDelete", toDelete.id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + DeleteMIVATIXCloisonPhp, softSupprData);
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
            CanvasManager.instance.UpdateDeplacementCloisonPrix(true);

            // The modification panel is rebuilt only when the last opened project is the partition
            // type.
            if (CanvasManager.instance.lastProjectOpen == m_TypeMIVATIX)
            {
                CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
            }

            allowAutomaticRemove = true;
        }


    }

    #endregion



    /// <summary>
    /// Builds a blank Add entry in PENDING state with zeros and empty strings; AddModification
    /// fills in the apartment id, type, name, dependency and location.
    /// </summary>
    public ModificationCloison CreateModification()
    {
        ModificationCloison modification = new ModificationCloison()
        {
            id = 0,
            mivatix_id = 0,
            modification_type = (int)TypeModification.Add,
            name = "",
            dependency = "",
            pos_x = 0,
            pos_y = 0,
            pos_z = 0,
            aspect = 0,
            unit_price = 0,
            modif_price = 0,
            state = (int)ModificationState.PENDING,
            comment = "",
            emplacement = ""
        };

        return modification;
    }

    /// <summary>
    /// Add, Move and each switch target read their unit and selling price from the AUTRES phase's
    /// price table, at that phase's current step, by a fixed price id per case. Delete reads from
    /// the manager's partition price object. A switch to any other CloisonType leaves the struct at
    /// its defaults, with price 0.
    /// </summary>
    public PriceAssembly GetModificationPrice(CloisonParent cloison, TypeModification type)
    {
        PriceAssembly assembly = new PriceAssembly();
        MIVATIXPriceCloisonnement price = MIVATIXManager.instance.m_CloisonnementPrices;
        Phase current_phase = LoadFile.m_ProgramInfo.FamilyPhase((int)PhaseType.AUTRES);
        int phase_step = current_phase.GetPhaseStep();

        switch (type)
        {
            case TypeModification.Add:
                assembly.unit = (PricesType)current_phase.GetPrice(57, phase_step).type_created;
                assembly.price = current_phase.GetPrice(57, phase_step).SellingPrice;
                break;
            case TypeModification.Move:
                assembly.unit = (PricesType)current_phase.GetPrice(56, phase_step).type_created;
                assembly.price = current_phase.GetPrice(56, phase_step).SellingPrice;
                break;
            case TypeModification.Delete:
                assembly.unit = (PricesType)price.type_suppression_cloison;
                assembly.price = price.suppression_cloison;

                break;
            case TypeModification.Switch_mivatix:
                switch (cloison.m_CloisonType)
                {
                    case CloisonType.IsolationPhonique:
                        assembly.unit = (PricesType)current_phase.GetPrice(59, phase_step).type_created;
                        assembly.price = current_phase.GetPrice(59, phase_step).SellingPrice;
                        break;
                    case CloisonType.Renforcee:
                        assembly.unit = (PricesType)current_phase.GetPrice(58, phase_step).type_created;
                        assembly.price = current_phase.GetPrice(58, phase_step).SellingPrice;
                        break;
                    case CloisonType.Demi:
                        assembly.unit = (PricesType)current_phase.GetPrice(60, phase_step).type_created;
                        assembly.price = current_phase.GetPrice(60, phase_step).SellingPrice;
                        break;
                    case CloisonType.MiVerriere:
                        assembly.unit = (PricesType)current_phase.GetPrice(61, phase_step).type_created;
                        assembly.price = current_phase.GetPrice(61, phase_step).SellingPrice;
                        break;
                    case CloisonType.ToutVerriere:
                        assembly.unit = (PricesType)current_phase.GetPrice(62, phase_step).type_created;
                        assembly.price = current_phase.GetPrice(62, phase_step).SellingPrice;
                        break;

                }
                break;
        }

        

        return assembly;
    }

    /// <summary>
    /// Converts unit and rate into an amount. Linear: length × rate, so 3.2 × 40 = 128. Carre:
    /// length × height × rate, so 3.2 × 2.5 × 40 = 320. Forfait: the rate itself. Global: the rate
    /// only while no entry of this type exists under any name. Any other unit gives 0.
    /// </summary>
    public float GetPrice(CloisonParent cloison, TypeModification type)
    {
        PriceAssembly assembly = GetModificationPrice(cloison, type);

        float returnPrice = 0;
        switch (assembly.unit)
        {
            case PricesType.Linear:
                returnPrice = cloison.m_CurrentLength * assembly.price;
                break;
            case PricesType.Carre:
                returnPrice = cloison.m_CurrentLength * cloison.m_Height * assembly.price;
                break;
            case PricesType.Forfait:
                returnPrice = assembly.price;
                break;
            case PricesType.Global:
                // GetModification is called without a name, so a second partition of the same type
                // already finds an entry and is charged 0.
                returnPrice = GetModification(type) == null ? assembly.price : 0;
                break;
        }

        return returnPrice;
    }

    public void AddModification(CloisonParent cloison, TypeModification type)
    {
        // An existing entry of the same type and partition name is reused and updated, so each
        // partition holds at most one entry per type.
        ModificationCloison modification = GetModification(type, cloison.gameObject.name);
        if (modification == null)
        {
            modification = CreateModification();
            modification.mivatix_id = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
            modification.modification_type = (int)type;
            modification.name = cloison.gameObject.name;
            modification.dependency = cloison.whoCreatedMe != null ? cloison.whoCreatedMe.gameObject.name : "";
            modification.emplacement = GetModifEmplacementCloison(cloison);
        }

        PriceAssembly assembly = GetModificationPrice(cloison, type);
        // The price is taken before the switch below changes any door openings or switch entries.
        float price = GetPrice(cloison, type);

        if(type == TypeModification.Add)
        {
            // Adding is free when the location text contains "Exterieur", or when the partition is
            // a clone that is in the Delete state.
            if (modification.emplacement.Contains("Exterieur") || ( cloison.m_CloisonType == CloisonType.Delete && cloison.cloned) )
            {
                price = 0;
            }
        }

        MIVATIXPorte porteMivatix = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Pte) as MIVATIXPorte;

        switch (type)
        {
            case TypeModification.Add:
                // The opening is added back only when the door part has a first sub-mesh whose
                // base door is not flagged as deleted.
                if (cloison.m_DoorPart != null && cloison.m_DoorPart.m_SubMesh.Count > 0 && !cloison.m_DoorPart.m_SubMesh[0].m_UserData.porte_base_delete)
                {
                    CloisonManager.instance.OnSelectAjouterOuverture();
                    CloisonManager.instance.OnValiderAjouterOuverture();
                }
                break;
            case TypeModification.Move:
                modification.pos_x = cloison.transform.position.x;
                modification.pos_y = cloison.transform.position.y;
                modification.pos_z = cloison.transform.position.z;
                break;
            case TypeModification.Delete:
                // Deleting a partition first undoes its type switch and removes every door
                // modification on its door object, then removes its opening.
                DeleteModification(cloison, TypeModification.Switch_mivatix);

                if(cloison.m_DoorPart != null && cloison.m_DoorPart.m_DoorObject != null)
                {
                    porteMivatix.DeleteAllModification(cloison.m_DoorPart.m_DoorObject);
                }

                CloisonManager.instance.OnSelectSupprimerOuverture();
                CloisonManager.instance.OnValiderSupprimerOuverture();

                break;
            case TypeModification.Switch_mivatix:
                // Records the type the partition has already been switched to, which
                // ApplyModification later replays.
                modification.aspect = (int)cloison.m_CloisonType;
                break;
        }

        modification.modif_price = price;
        modification.unit_price = (int)assembly.unit;
        
        // Both coroutines are started without waiting; the entry joins m_ModificationList only
        // when the update request succeeds.
        StartCoroutine(UpdateModification(modification));
        StartCoroutine(UpdateMIVATIXState(8, ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, 0));

    }

    /// <summary>
    /// Undoes the scene effect of the given type even when no stored entry exists; a server delete
    /// is sent only when an entry is found.
    /// </summary>
    public void DeleteModification(CloisonParent cloison, TypeModification type)
    {
        ModificationCloison modification = GetModification(type, cloison.gameObject.name);
        MIVATIXPorte porteMivatix = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Pte) as MIVATIXPorte;

        switch (type)
        {
            case TypeModification.Add:
                // Undoing an Add also removes the partition's type switch and door modifications,
                // removes the opening if it is selected, deletes the wall, and records an Add for
                // each extension mesh through AddModification.
                DeleteModification(cloison, TypeModification.Switch_mivatix);

                if (cloison.m_DoorPart != null && cloison.m_DoorPart.m_DoorObject != null)
                {
                    porteMivatix.DeleteAllModification(cloison.m_DoorPart.m_DoorObject);
                }

                if (cloison == CloisonManager.instance.m_SelectedCloison)
                {
                    CloisonManager.instance.OnSelectSupprimerOuverture();
                    CloisonManager.instance.OnValiderSupprimerOuverture();
                }

                cloison.DeleteWall(true);
                cloison.m_ForceUpdate = true;

                for (int i = 0; i < cloison.m_Extention.Count; i++)
                {
                    AddModification(cloison.m_Extention[i]._Mesh, TypeModification.Add);
                }
                break;
            case TypeModification.Move:
                // Undoing a Move restores the partition and its dependants, then checks the
                // junctions again.
                CloisonManager.instance.ResetCloisonPosition(cloison);
                cloison.ResetDependantPosition();
                cloison.CheckJonctions(cloison);
                break;
            case TypeModification.Delete:
                // Undoing a Delete restores the opening only for the selected partition with an
                // intact base door, shows and restores the wall, and records Adds for its
                // extensions again.
                if (cloison.m_DoorPart != null && cloison.m_DoorPart.m_SubMesh.Count > 0 && !cloison.m_DoorPart.m_SubMesh[0].m_UserData.porte_base_delete)
                {
                    if (cloison == CloisonManager.instance.m_SelectedCloison)
                    {
                        CloisonManager.instance.OnSelectAjouterOuverture();
                        CloisonManager.instance.OnValiderAjouterOuverture();
                    }
                }
                cloison.ToggleRenderer(true);
                cloison.DeleteWall(false);
                cloison.m_ForceUpdate = true;

                for (int i = 0; i < cloison.m_Extention.Count; i++)
                {
                    AddModification(cloison.m_Extention[i]._Mesh, TypeModification.Add);
                }

                break;
            case TypeModification.Switch_mivatix:
                // A type switch reverts to Base unless the partition is in the Delete state, which
                // is left as it is.
                if (cloison.m_CloisonType != CloisonType.Delete)
                {
                    cloison.ChangeCloisonType(CloisonType.Base);
                }
                break;
        }

        if (modification == null) return;

        StartCoroutine(DeleteModificationRequest(modification));
    }

    /// <summary>
    /// Sums modif_price over all entries except INVALID ones and adds the global price for
    /// "cloison". For example, entries of 128, 320 and an INVALID 50 with a global 0 give 448. The
    /// total is then pushed to the server and the canvas.
    /// </summary>
    public override void UpdateModificationPriceTotal()
    {
        float total = 0;

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            total += m_ModificationList[i].state != (int)ModificationState.INVALID ? m_ModificationList[i].modif_price : 0;
        }

        total += MIVATIXManager.instance.GlobalGetPriceByType(m_MIVATIXType);

        m_TotalPrice = total;

        StartCoroutine(UpdateMIVATIXPrice((int)m_TypeMIVATIX, ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, m_TotalPrice));
        UpdateDisplayedPrice();

        CanvasManager.instance.UpdateTotalMIVATIXPrice();
        CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
    }

    #region Helpers
    public void PopulateModificationMenu(FurnitureBehaviour caller)
    {
    }

    /// <summary>
    /// Returns false for every furniture argument.
    /// </summary>
    public override bool FurnitureExist(FurnitureBehaviour furni)
    {
        return false;
    }

    /// <summary>
    /// With an empty name, returns the first entry of the type whatever its partition; with a name,
    /// the first entry matching both type and name. Returns null when nothing matches.
    /// </summary>
    public ModificationCloison GetModification(TypeModification modification_type, string cloison_name = "")
    {
        ModificationCloison modif = null;

        if (cloison_name == "")
        {
            for (int i = 0; i < m_ModificationList.Count; i++)
            {
                if (m_ModificationList[i].modification_type == (int)modification_type)
                {
                    modif = m_ModificationList[i];
                    break;
                }
            }
        }
        else
        {

            for (int i = 0; i < m_ModificationList.Count; i++)
            {
                if (m_ModificationList[i].modification_type == (int)modification_type && m_ModificationList[i].name == cloison_name)
                {
                    modif = m_ModificationList[i];
                    break;
                }
            }
        }


        return modif;
    }

    /// <summary>
    /// Collects every entry of any type for the partition name, in list order; the result is empty
    /// if none match.
    /// </summary>
    public List<ModificationCloison> GetModifications(string cloison_name)
    {
        List<ModificationCloison> list = new List<ModificationCloison>();
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].name == cloison_name)
            {
                list.Add(m_ModificationList[i]);
            }
        }
        return list;
    }

    /// <summary>
    /// Counts entries with the given type code and returns the count as a float.
    /// </summary>
    public float GetModificationCount(int modification_type)
    {
        float count = 0;
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].modification_type == modification_type)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Copies every entry into a new list of the base type; the _typeMivatix argument does not
    /// filter anything.
    /// </summary>
    public override List<ModificationMIVATIX> GetMivatixModifications(TypeMIVATIX _typeMivatix)
    {
        List<ModificationMIVATIX> listModification = new List<ModificationMIVATIX>();

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            listModification.Add(m_ModificationList[i]);
        }

        return listModification;
    }

    #endregion

    /// <summary>
    /// Pairs the pricing unit with the rate that GetPrice multiplies by length, by area, or uses as
    /// is.
    /// </summary>
    public struct PriceAssembly
    {
        public PricesType unit;
        public float price;
    }
}

/// <summary>
/// Wrapper needed by JsonUtility; its field name must equal the key inserted in
/// GetModificationList.
/// </summary>
[Serializable]
public class ListModificationCloison
{
    public ModificationCloison[] cloison_modifs;
}

/// <summary>
/// Serializable so that JsonUtility maps its public fields by name to and from the server's JSON.
/// </summary>
[Serializable]
public class ModificationCloison : ModificationMIVATIX
{
    /// <summary>
    /// Holds a TypeModification value as an int.
    /// </summary>
    public int modification_type;

    /// <summary>
    /// Name of the partition's GameObject, used to find the partition again when replaying.
    /// </summary>
    public string name;
    /// <summary>
    /// Name of the partition's whoCreatedMe object, or empty when it has none.
    /// </summary>
    public string dependency;

    /// <summary>
    /// World position, filled only for Move entries and replayed as the partition's movement.
    /// </summary>
    public float pos_x;
    public float pos_y;
    public float pos_z;

    /// <summary>
    /// CloisonType as an int, written for Switch_mivatix entries.
    /// </summary>
    public int aspect;
    /// <summary>
    /// Despite its name, holds the PricesType unit as an int, not a price.
    /// </summary>
    public int unit_price;

    public int verriere_obj_id;
}
