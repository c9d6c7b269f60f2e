/*
 * Keeps the colour and move modifications of the displayed apartment in one shared list and syncs
 * that list with server scripts over POST. GetModificationList appends the stored records, and
 * ApplyModification moves furniture and groups to their saved positions. ApplyExistingModification
 * puts saved materials back on the zones of a given piece of furniture. AddModification finds or
 * creates a record, fills it, and hands it to UpdateModification, which sends it, stores the
 * returned id and adds it to the list. The delete methods pick records and hand them to
 * DeleteModificationRequest, which removes them once the server answers. Every successful change
 * ends by recomputing the price total.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using elronor;

public class MIVATIXCouleur : MIVATIXParent
{
    /// <summary>
    /// Shared by every method here: records loaded from the server plus those added locally.
    /// UpdateModification adds a record only when Contains does not find it, and
    /// DeleteModificationRequest removes the exact instance it was given.
    /// </summary>
    public List<ModificationCouleur> m_ModificationList = new List<ModificationCouleur>();
    /// <summary>
    /// Relative script paths; each is joined to LoadingManager.root to build a POST URL.
    /// </summary>
    private readonly string m_ReadMIVATIXCouleurPhp = "library/phps/unity/MIVATIX/GetMobilier.php";
    private readonly string m_UpdateMIVATIXCouleurPhp = "library/phps/unity/MIVATIX/UpdateMobilier.php";
    private readonly string DeleteMIVATIXCouleurPhp = "library/phps/unity/MIVATIX/DeleteMobilier.php";
    private readonly string m_ReadObjectPhp = "library/phps/unity/appartement/GetObjectID.php";

    private int lastCount;

    public int typeToSelect = -1;

    private bool firstLoad = true;

    /// <summary>
    /// The type fields are set before base.Start runs, so they are already in place for the base
    /// setup.
    /// </summary>
    public override void Start()
    {
        m_TypeMIVATIX = TypeMIVATIX.Color;
        m_MIVATIXType = "couleur";
        base.Start();
    }

    /// <summary>
    /// This empty override does not call base.Update, so this component does no per-frame work.
    /// </summary>
    public override void Update()
    {
    }

    /// <summary>
    /// Stored moves are applied once the base ready step has run, and the colour button is then
    /// enabled.
    /// </summary>
    public override void OnReadyMIVATIX()
    {
        base.OnReadyMIVATIX();
        StartCoroutine(ApplyModification());
        CanvasManager.instance.m_CouleurButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }
    public override void OnSendMIVATIX()
    {
        base.OnSendMIVATIX();
        CanvasManager.instance.m_CouleurButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    /// <summary>
    /// Works as a toggle and does nothing until isReadyToUse is set. Opening sets isActivate,
    /// refreshes the icon, animates the camera and highlights editable objects. Calling it while
    /// already open closes it.
    /// </summary>
    public override void OpenMIVATIX()
    {
        if (!isReadyToUse)
            return;
        if (!isActivate)
        {
            base.OpenMIVATIX();
            isActivate = true;
            UpdateMIVATIXIcon();
            // The COLORCHANGE input mode is switched on in the callback, so it takes effect only
            // after the camera animation ends.
            ChangeCameraForSelection(delegate
            {
                InputController.instance.ChangeInputMode(InputController.InputMode.COLORCHANGE, true, false, true);
            });
            ObjectManager.instance.SetHightlightOnEditableObject(true);
        }
        else
        {
            CloseMIVATIX();
        }
    }
    /// <summary>
    /// Does nothing while closed or while a snap-to-wall is active. Otherwise it restores selection
    /// mode, removes the highlights and hides the door modification panel before the base close.
    /// </summary>
    public override void CloseMIVATIX()
    {
        if (isActivate && !ObjectManager.instance.IsASnapToWallActivate())
        {
            InputController.instance.ToggleSelectionMode(true, false);
            isActivate = false;
            UpdateMIVATIXIcon();
            ObjectManager.instance.SetHightlightOnEditableObject(false);
            CanvasManager.instance.m_ModificationChoicePanelPorte.SetActive(false);
            base.CloseMIVATIX();
        }
    }

    /// <summary>
    /// Clears the locked floor, forces orbit mode, then orbits the camera for 0.7 seconds to a
    /// point above the centre of the loaded model's bounds. The callback is invoked when that
    /// animation finishes.
    /// </summary>
    private void ChangeCameraForSelection(System.Action callback)
    {        
        Camera.main.GetComponent<OrbitControls>().m_LockedFloor = null;
        if (InputController.instance.currentView != InputController.InputMode.ORBIT)
        {
            // Orbit mode is requested only when it is not already the current view, which avoids a
            // redundant switch.
            InputController.instance.ChangeInputMode(InputController.InputMode.ORBIT, false);
        }

        Bounds bound = new Bounds();
        bound = InputController.GetBounds(CanvasManager.instance.m_FileLoader.gameObject);
        Vector3 newCenter = bound.center;
        // The height above the centre is 1.5 times the larger horizontal size. For example, a
        // centre of (0,1,0) with size x=20 and z=10 gives a camera position of (0,31,0).
        Vector3 newPos = new Vector3(newCenter.x, (newCenter.y + Mathf.Max(bound.size.x, bound.size.z) * 1.5f), newCenter.z);
        OrbitControls oc = Camera.main.GetComponent<OrbitControls>();

        Vector3 toTarget = oc.target.position - newCenter;
        Vector3 newTarget = oc.target.position + toTarget.normalized / 100;
        Spherical orbitUp = oc.GetSpherical(newCenter, newPos);
        Animates.OrbitCamera(oc, orbitUp, newCenter, delegate
        {
            // The null-conditional call lets callers pass no callback.
            callback?.Invoke();
        }, 0.7f); ;
    }

    /// <summary>
    /// Returns true as soon as any record is still NEW_TO_DATABASE. With an empty list or no
    /// pending record, the answer comes only from the manager's global check for "couleur".
    /// </summary>
    public override bool HaveModificationToSend()
    {
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].state == MIVATIXObjectState.NEW_TO_DATABASE)
            {
                return true;
            }
        }
        if (MIVATIXManager.instance.CheckGlobalModState(m_MIVATIXType)){ return true; }
        return false;
    }

    /// <summary>
    /// The list is cleared first, so the base reset runs with no colour records left.
    /// </summary>
    public override void ResetMIVATIX()
    {
        m_ModificationList.Clear();
        base.ResetMIVATIX();
    }
    /// <summary>
    /// Returns the local record count when there is at least one record; otherwise the base value
    /// is used.
    /// </summary>
    public override int GetCountModification()
    {
        if (m_ModificationList.Count > 0) { return m_ModificationList.Count; }
        return base.GetCountModification();
    }

    /// <summary>
    /// Posts the displayed apartment's mivatix_id and appends each returned record to whatever the
    /// list already holds. On a network or HTTP error it logs the error and leaves the list
    /// unchanged.
    /// </summary>
    public override IEnumerator GetModificationList()
    {
        base.GetModificationList();

        WWWForm form = new WWWForm();
        form.AddField("wantedId", ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id);
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMIVATIXCouleurPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // JsonUtility cannot parse a top-level array, so the response is wrapped under the key
            // couleur_modifs. For example, "[{...},{...}]" becomes
            // {"couleur_modifs":[{...},{...}]}, which matches ListModificationCouleur.
            ListModificationCouleur monJsonMot = JsonUtility.FromJson<ListModificationCouleur>("{\"couleur_modifs\":" + www.downloadHandler.text + "}");
            for (int i = 0; i < monJsonMot.couleur_modifs.Length; i++)
            {
                m_ModificationList.Add(monJsonMot.couleur_modifs[i]);
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Only records not yet DATABASE_VALIDATED are applied, and only Move records act here. Colour
    /// records are applied per piece of furniture by ApplyExistingModification. The price total is
    /// recomputed afterwards.
    /// </summary>
    public override IEnumerator ApplyModification()
    {
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].state != MIVATIXObjectState.DATABASE_VALIDATED)
            {
                ModificationCouleur modif = m_ModificationList[i];
                TypeModification typeModif = (TypeModification)modif.modification_type;
                
                switch (typeModif)
                {
                    case TypeModification.Move:
                        if (modif.furniture_id > 0)
                        {
                            FurnitureBehaviour furni= ObjectManager.instance.GetFurnitureByID(modif.furniture_id);
                            furni.transform.position = new Vector3(modif.pos_x, modif.pos_y, modif.pos_z);
                        }
                        // This check is separate from the furniture check, so a record carrying
                        // both ids moves both the furniture and the group to the same position.
                        if (modif.group_id > 0)
                        {
                            GroupBehaviour group= ObjectManager.instance.GetGroupByID(modif.group_id);
                            group.transform.position = new Vector3(modif.pos_x, modif.pos_y, modif.pos_z);
                        }

                        break;
                }
            }
        }

        UpdateModificationPriceTotal();

        yield return 0;
    }

    /// <summary>
    /// For each Colour record tied to this furniture, it finds the zone index by name and the
    /// material index by id, then starts ApplyMaterialOnZone. Nothing is applied unless
    /// GetAddedFurnitureID is non-zero and added_mivatix_type matches the furniture's. If no
    /// material in m_AllZoneMat has the record's material_id, the record is skipped silently.
    /// </summary>
    public void ApplyExistingModification(FurnitureBehaviour furni)
    {

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            TypeModification type = (TypeModification)m_ModificationList[i].modification_type;
            ModificationCouleur modif;
            switch (type)
            {
                case TypeModification.Move:
                    break;
                case TypeModification.Color:
                    modif = m_ModificationList[i];
                    if (modif.furniture_id == furni.GetAddedFurnitureID() || modif.added_furniture == furni.GetAddedFurnitureID())
                    {
                        if (furni.GetAddedFurnitureID() != 0 && furni.GetAddedMIVATIXType() == modif.added_mivatix_type)
                        {
                            int zoneMeshIndex = -1;
                            // With no zone list at all, every colour record of this furniture is
                            // deleted. The return also stops the scan, so later records are not
                            // examined.
                            if (furni.m_ObjectInfo.matList.zoneMats == null)
                            {
                                DeleteAllModificationOfFurniture(furni, null, TypeModification.Color);
                                return;
                            }
                            for (int j = 0; j < furni.m_ObjectInfo.matList.zoneMats.Length; j++)
                            {
                                // Names are compared in lower case, so a zone "Facade" matches a
                                // record zone "facade".
                                if (furni.m_ObjectInfo.matList.zoneMats[j].zone.ToLower()==modif.zone.ToLower())
                                {
                                    zoneMeshIndex = j;
                                    break;
                                }
                            }

                            if (zoneMeshIndex != -1)
                            {
                                for (int j = 0; j < furni.m_AllZoneMat.Count; j++)
                                {
                                    if (furni.m_AllZoneMat[j].id == modif.material_id)
                                    {
                                        StartCoroutine(furni.ApplyMaterialOnZone(zoneMeshIndex, j));
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // The saved zone does not exist on this object, so the record for
                                // that zone is deleted on the server.
                                DeleteModification(furni, null, TypeModification.Color, modif.zone);
                            }
                           
                        }
                    }
                    break;
            }
        }

    }

    /// <summary>
    /// Marks the record NEW_TO_DATABASE and posts it as JSON in the "data" field. On success it
    /// stores the returned id, adds the record if it is new and recomputes the price. On error the
    /// record is only logged and never added to the list.
    /// </summary>
    public IEnumerator UpdateModification(ModificationCouleur toUpdate)
    {
        WWWForm form = new WWWForm();
        BaseUpdateModification();
        toUpdate.state = MIVATIXObjectState.NEW_TO_DATABASE;

        form.AddField("data", JsonUtility.ToJson(toUpdate));
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UpdateMIVATIXCouleurPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The response must be an integer, or int.Parse throws and the coroutine ends before
            // the list is touched. A response of 0 keeps the current id, while any other value,
            // such as 42, becomes the record's id.
            if (int.Parse(www.downloadHandler.text) != 0)
            {
                toUpdate.id = int.Parse(www.downloadHandler.text);
            }

            if (!m_ModificationList.Contains(toUpdate))
            {
                m_ModificationList.Add(toUpdate);
            }
            UpdateModificationPriceTotal();
        }
    }

    public IEnumerator DeleteModificationRequest (ModificationCouleur toDelete)
    {
                WWWForm form = new WWWForm();
        // DeleteModification passes null when nothing matched, so the coroutine ends here without
        // sending anything.
        if (toDelete == null) { yield break; }
        form.AddField("toDelete", toDelete.id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + DeleteMIVATIXCouleurPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();

        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The record is removed only after the server answers without error, so a failed
            // request leaves it in the list.
            m_ModificationList.Remove(toDelete);
            UpdateModificationPriceTotal();
            if (CanvasManager.instance.lastProjectOpen == m_TypeMIVATIX)
            {
                CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
            }
        }
    }

    /// <summary>
    /// Builds a blank record in the NEW_TO_DATABASE state. Its id stays 0 until UpdateModification
    /// stores the id the server returns.
    /// </summary>
    public ModificationCouleur CreateModification()
    {
        ModificationCouleur newModification = new ModificationCouleur()
        {
            id = 0,
            mivatix_id = 0,
            modification_type = 0,
            furniture_id = 0,
            group_id = 0,
            zone = "",
            material_id = 0,
            pos_x = 0,
            pos_y = 0,
            pos_z = 0,
            added_furniture = 0,
            added_mivatix_type = 0,
            modif_price = 0,
            state = MIVATIXObjectState.NEW_TO_DATABASE,
            comment = "",
            emplacement = "",
        };
        return newModification;
    }

    /// <summary>
    /// Reuses the record GetModification finds, or creates one with the apartment id, type, owner
    /// ids and emplacement. It then fills in the position or colour fields. The record is always
    /// sent through UpdateModification, including when an existing record is reused.
    /// </summary>
    public void AddModification(FurnitureBehaviour furniture, GroupBehaviour group, TypeModification type, string zone="", DiveMaterial material=null)
    {
        ModificationCouleur mod = GetModification(type, furniture, group, zone, material);

        if (mod == null)
        {
            mod = CreateModification();
            mod.mivatix_id = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
            mod.modification_type = (int)type;

            if (furniture != null)
            {
                mod.furniture_id = furniture.m_FurnitureInfo.id;
                mod.emplacement = GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward);

                // The electrical object is checked first, so when both added objects have ids,
                // added_mivatix_type becomes 0. With neither, the record gets 0 and -1.
                if (furniture.m_AddedObjectModificationElectrique.id != 0)
                {
                    mod.added_furniture = furniture.m_AddedObjectModificationElectrique.id;
                    mod.added_mivatix_type = 0;
                }
                else if (furniture.m_AddedObjectModificationPlomberie.id != 0)
                {
                    mod.added_furniture = furniture.m_AddedObjectModificationPlomberie.id;
                    mod.added_mivatix_type = 7;
                }
                else
                {
                    mod.added_furniture = 0;
                    mod.added_mivatix_type = -1;
                }
            }

            if (group != null)
            {
                mod.group_id = group.m_GroupInfo.id;
                // When both furniture and group are given, the group's emplacement replaces the
                // furniture's.
                mod.emplacement = GetModifEmplacement(group.gameObject.transform.position, group.gameObject.transform.forward);
            }

            mod.state = MIVATIXObjectState.NEW_TO_DATABASE;
        }

        switch (type)
        {
            case TypeModification.Move:
                // Furniture is preferred over the group. With neither given, objectTr is null and
                // reading its position throws.
                Transform objectTr = furniture != null ? furniture.transform : group != null ? group.transform : null;
                mod.pos_x = objectTr.position.x;
                mod.pos_y = objectTr.position.y;
                mod.pos_z = objectTr.position.z;
                break;
            case TypeModification.Color:
                // Zone, material and price are written only when both a zone and a material are
                // given. Otherwise a Colour record is resent unchanged.
                if (zone != "" && material != null)
                {
                    mod.zone = zone;
                    mod.material_id = material.id;
                    mod.modif_price = material.price;
                }
                break;

        }

        StartCoroutine(UpdateModification(mod));
    }

    /// <summary>
    /// Scans records of the requested type without stopping at the first hit, so the last matching
    /// record is the one deleted. Move records match on furniture or group id. Colour records need
    /// an exact, case-sensitive zone match and then the furniture id, the electrical id with type
    /// 0, or the plumbing id with type 7. The Colour path reads furniture, so it needs a non-null
    /// furniture.
    /// </summary>
    public void DeleteModification(FurnitureBehaviour furniture, GroupBehaviour group, TypeModification type, string zone="")
    {
        ModificationCouleur modToDelete = null;
        for (int i = 0; i < m_ModificationList.Count; i++)
        {

            TypeModification typeModif = (TypeModification)m_ModificationList[i].modification_type;
            if (typeModif != type) continue;
            switch (typeModif)
            {
                case TypeModification.Move:
                    if (furniture != null)
                    {
                        if (m_ModificationList[i].furniture_id == furniture.m_FurnitureInfo.id)
                        {
                            modToDelete = m_ModificationList[i];
                        }
                    }
                    if (group != null)
                    {
                        if (m_ModificationList[i].group_id == group.m_GroupInfo.id)
                        {
                            modToDelete = m_ModificationList[i];
                        }
                    }

                    break;
                case TypeModification.Color:
                        if (m_ModificationList[i].zone == zone)
                        { 
                    if (m_ModificationList[i].furniture_id == furniture.m_FurnitureInfo.id)
                    {
                        modToDelete = m_ModificationList[i];
                    }
                    else if (m_ModificationList[i].added_furniture == furniture.m_AddedObjectModificationElectrique.id && m_ModificationList[i].added_mivatix_type == 0)
                    {
                        modToDelete = m_ModificationList[i];
                    }
                    else if (m_ModificationList[i].added_furniture == furniture.m_AddedObjectModificationPlomberie.id && m_ModificationList[i].added_mivatix_type == 7)
                    {
                        modToDelete = m_ModificationList[i];
                    }
                }
                break;
            }
        }
        StartCoroutine(DeleteModificationRequest(modToDelete));
    }

    /// <summary>
    /// Starts one delete request for each Colour condition a record meets, so a record matching two
    /// conditions is requested twice. Removal happens only after each request returns, on a later
    /// frame, so the list does not change while this loop walks it. The Move type deletes nothing.
    /// </summary>
    public void DeleteAllModificationOfFurniture(FurnitureBehaviour furniture, GroupBehaviour group, TypeModification type)
    {

        for (int i = 0; i < m_ModificationList.Count; i++)
        {

            switch (type)
            {
                case TypeModification.Move:
                    break;
                case TypeModification.Color:
                    if (m_ModificationList[i].furniture_id == furniture.m_FurnitureInfo.id)
                    {
                        StartCoroutine(DeleteModificationRequest(m_ModificationList[i]));
                    }
                    if (m_ModificationList[i].added_furniture == furniture.m_AddedObjectModificationElectrique.id && m_ModificationList[i].added_mivatix_type == 0)
                    {
                        StartCoroutine(DeleteModificationRequest(m_ModificationList[i]));
                    }
                    if (m_ModificationList[i].added_furniture == furniture.m_AddedObjectModificationPlomberie.id && m_ModificationList[i].added_mivatix_type == 7)
                    {
                        StartCoroutine(DeleteModificationRequest(m_ModificationList[i]));
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Returns the first record of the given type whose positive furniture or group id matches.
    /// When both a zone and a material are given, it also requires the same zone on the same
    /// furniture id. For example, with Colour records for furniture 5 in zones "porte" then
    /// "cadre", a request for "cadre" with a material returns the second record, and the same
    /// request without a material returns the first.
    /// </summary>
    public ModificationCouleur GetModification(TypeModification modification_type, FurnitureBehaviour furniture, GroupBehaviour group, string zone = "", DiveMaterial material = null)
    {
        ModificationCouleur mod = null;

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].modification_type == (int)modification_type)
            {
                if ((furniture != null && m_ModificationList[i].furniture_id > 0 && m_ModificationList[i].furniture_id == furniture.m_FurnitureInfo.id) || (group != null && m_ModificationList[i].group_id > 0 && m_ModificationList[i].group_id == group.m_GroupInfo.id))
                {
                    if (zone != "" && material != null)
                    {
                        if (m_ModificationList[i].zone == zone && furniture.m_FurnitureInfo.id == m_ModificationList[i].furniture_id)
                        {
                            mod = m_ModificationList[i];
                            break;
                        }
                        continue;
                    }
                    else
                    {
                        mod = m_ModificationList[i];
                        break;
                    }
                }
            }
        }

        return mod;
    }

    /// <summary>
    /// Collects records of any type by furniture_id only; records linked through added_furniture
    /// are not included.
    /// </summary>
    public List<ModificationCouleur> GetAllModifications(FurnitureBehaviour furniture)
    {
        List<ModificationCouleur> list = new List<ModificationCouleur>();
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].furniture_id == furniture.m_FurnitureInfo.id)
            {
                list.Add(m_ModificationList[i]);
            }
        }

        return list;
    }

    /// <summary>
    /// Scans the scene objects in order and returns the first whose furniture id, or electrical
    /// added id with type 0, equals the record's non-zero link. It returns null when nothing
    /// matches.
    /// </summary>
    public FurnitureBehaviour GetFurnitureLinked(ModificationCouleur mod)
    {
        FurnitureBehaviour furniture = null;
        for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
        {
            if (mod.furniture_id != 0 && mod.furniture_id == ObjectManager.instance.m_ObjectsInfo[i].m_FurnitureInfo.id)
            {
                furniture = ObjectManager.instance.m_ObjectsInfo[i];
                return furniture;
            }
            else if (mod.added_furniture != 0 && mod.added_furniture == ObjectManager.instance.m_ObjectsInfo[i].m_AddedObjectModificationElectrique.id && mod.added_mivatix_type == 0)
            {
                furniture = ObjectManager.instance.m_ObjectsInfo[i];
                return furniture;
            }
        }
        return furniture;
    }

    public float GetModifPrice(FurnitureBehaviour actualFB)
    {
        return 0;
    }
    /// <summary>
    /// Adds modif_price for each record that is linked to a scene object and not yet
    /// DATABASE_VALIDATED, then adds the manager's global price for "couleur". The total is stored,
    /// sent to the server and shown in both price texts. For example, records at 120.5 and 80 plus
    /// a global 50 give 250.5.
    /// </summary>
    public override void UpdateModificationPriceTotal()
    {
        float price = 0;
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (GetFurnitureLinked(m_ModificationList[i]) != null)
            {
                if (m_ModificationList[i].state != MIVATIXObjectState.DATABASE_VALIDATED)
                {
                    price += m_ModificationList[i].modif_price;
                }
            }
        }

        price += MIVATIXManager.instance.GlobalGetPriceByType(m_MIVATIXType);

        m_TotalPrice = price;
        StartCoroutine(UpdateMIVATIXPrice(10, ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, m_TotalPrice));
        // The cast truncates, so 250.5 is shown as "+" followed by FormatNumber(250) and the
        // apartment's currency.
        m_MyProjectTextPrice.text = "+" + CanvasManager.FormatNumber((int)price) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        m_MyProjectPricePortrait.text = "+" + CanvasManager.FormatNumber((int)price) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        CanvasManager.instance.UpdateTotalMIVATIXPrice();
        CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
    }

    public void PopulateModificationMenu(FurnitureBehaviour caller)
    {
    }

    public void LockUnusedCategorie()
    {
    }

    public override bool FurnitureExist(FurnitureBehaviour furni)
    {
        return false;
    }

    /// <summary>
    /// The argument is not read. Every record is copied into a new list typed as the base class, so
    /// changing that list leaves m_ModificationList as it is, though the record objects themselves
    /// are shared.
    /// </summary>
    public override List<ModificationMIVATIX> GetMivatixModifications(TypeMIVATIX _typeMivatix)
    {
        List<ModificationMIVATIX> newList = new List<ModificationMIVATIX>();
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            newList.Add(m_ModificationList[i]);

        }
        return newList;
    }

}



/// <summary>
/// Wrapper needed by JsonUtility; the field name must match the couleur_modifs key added in
/// GetModificationList.
/// </summary>
[System.Serializable]
public class ListModificationCouleur
{
    public ModificationCouleur[] couleur_modifs;
}
/// <summary>
/// Field names are the JSON keys sent to and read from the server. modification_type holds a
/// TypeModification cast to int. added_mivatix_type is 0 for m_AddedObjectModificationElectrique, 7
/// for m_AddedObjectModificationPlomberie and -1 for neither.
/// </summary>
[System.Serializable]
public class ModificationCouleur : ModificationMIVATIX
{
    public int modification_type;
    public int furniture_id;
    public int group_id;
    public string zone;
    public int material_id;
    public float pos_x;
    public float pos_y;
    public float pos_z;
    public int added_furniture;
    public int added_mivatix_type;
}
