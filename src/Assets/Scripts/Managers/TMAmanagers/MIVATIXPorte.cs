/*
 * Manages door modifications in an apartment project: selecting doors, moving them, flipping their
 * opening direction, swapping door models or door types, and spreading a chosen model to every
 * door. Each user action calls AddModification or DeleteModification, which revert or record a
 * ModificationPorte in m_ModificationList and sync it with server PHP endpoints through
 * coroutines. After each successful server reply the price total is recomputed and pushed back. On
 * load, GetModificationList fills the list from the server, then ApplyModification replays every
 * entry on the scene's furniture and partitions. The selected door (m_SelectedDoor) and the last
 * chosen panel, frame and handle models are shared state that the menus, propagation panel and
 * validation handlers all read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;
using elronor;

/// <summary>
/// Door-specific project: works with the base class's activation flags (isReadyToUse, isActivate)
/// and price fields, and keeps its own list of door modifications.
/// </summary>
public class MIVATIXPorte : MIVATIXParent
{
    private int lastCount;

    /// <summary>
    /// Last panel, frame and handle catalogue entries picked, set by ChangeLinkedObject;
    /// TogglePropagationPanel prices them and PropagateDoorChangeToAll applies them.
    /// </summary>
    public ObjectDIVE m_LastPanneauSelected;
    public ObjectDIVE m_LastEncadrementSelected;
    public ObjectDIVE m_LastPoigneeSelected;

    /// <summary>
    /// Current door under edit, pairing its furniture with its partition door part; either half can
    /// be null, and most handlers check for that before use.
    /// </summary>
    public DoorSelection m_SelectedDoor = null;

    /// <summary>
    /// Door type last shown in the model list, set at the end of SwitchSelectedType;
    /// OnValiderAspect compares the door's base type ids against it.
    /// </summary>
    public PorteType m_LastSelectedType;

    /// <summary>
    /// True when the last model change came from a panel or frame, false when it came from a
    /// handle; it picks which lists propagation prices and changes.
    /// </summary>
    private bool isADoorLast;

    /// <summary>
    /// Local copy of this project's door modifications, loaded from the server and kept in step
    /// with each update or delete reply; it is the source for price totals and for replaying
    /// changes.
    /// </summary>
    public List<ModificationPorte> m_ModificationList = new List<ModificationPorte>();

    /// <summary>
    /// Furniture in the scene grouped by door part, refreshed at the end of ApplyModification;
    /// propagation walks these lists.
    /// </summary>
    public List<FurnitureBehaviour> m_PanneauPorteListe = new List<FurnitureBehaviour>();
    public List<FurnitureBehaviour> m_PoigneePorteListe = new List<FurnitureBehaviour>();
    public List<FurnitureBehaviour> m_EncadrementPorteListe = new List<FurnitureBehaviour>();

    readonly string m_ReadMIVATIXPortePhp = "library/phps/unity/MIVATIX/GetPorte.php";
    readonly string m_UpdateMIVATIXPortePhp = "library/phps/unity/MIVATIX/UpdatePorte.php";
    readonly string DeleteMIVATIXPortePhp = "library/phps/unity/MIVATIX/DeletePorte.php";
    readonly string m_ReadObjectPhp = "library/phps/unity/appartement/GetObjectID.php";

    /// <summary>
    /// Type id to highlight; a value of zero or less means no door selection mode is forced by
    /// SetTypeToHighlight.
    /// </summary>
    public int typeToSelect = -1;

    bool firstLoad = true;

    public List<SortedPorte> m_SortedPorte = new List<SortedPorte>();

    /// <summary>
    /// One group of catalogue entries sharing a door type, built by PopulateBlockPorteMenu; order
    /// is the display rank used to sort the groups.
    /// </summary>
    public struct SortedPorte
    {
        public int type;
        public int order;
        public List<ObjectDIVE> list;
    }

    /// <summary>
    /// Sets the project kind and its "porte" key before base.Start runs, so anything the base start
    /// reads from these fields already holds the door values.
    /// </summary>
    public override void Start()
    {
        m_TypeMIVATIX = TypeMIVATIX.Pte;
        m_MIVATIXType = "porte";
        base.Start();
    }

    /// <summary>
    /// Overridden with an empty body and no call to base.Update, so no per-frame work runs for this
    /// project.
    /// </summary>
    public override void Update()
    {
    }

    /// <summary>
    /// Once the project is ready, replays the stored modifications on the scene and enables the
    /// door button in the main canvas.
    /// </summary>
    public override void OnReadyMIVATIX()
    {
        base.OnReadyMIVATIX();
        StartCoroutine(ApplyModification());
        CanvasManager.instance.m_PorteButton.GetComponent<ButtonInteractive>().ActivateButton(isActive: true);
    }

    public override void OnSendMIVATIX()
    {
        base.OnSendMIVATIX();
        CanvasManager.instance.m_PorteButton.GetComponent<ButtonInteractive>().ActivateButton(isActive: true);
    }

    /// <summary>
    /// Acts as a toggle: the first call opens the project, turns off the file loader's door
    /// collider updates, refreshes the icon and enters door selection; a call while active closes
    /// it instead. Nothing happens until the project is ready to use.
    /// </summary>
    public override void OpenMIVATIX()
    {
        if (!isReadyToUse)
            return;

        if (!isActivate)
        {
            base.OpenMIVATIX();
            CanvasManager.instance.m_FileLoader.updateDoorColl = false;
            isActivate = true;
            UpdateMIVATIXIcon();
            EnterSelectionMode();
            return;
        }
        else
        {
            CloseMIVATIX();
            return;
        }
    }

    //Section selection
    public void OnSelectDoor()
    {
        // The three action buttons are hidden first and then re-shown one by one, so a new
        // selection never inherits buttons from the previous door.
        if (m_SelectedDoor == null)
            return;
        // Doors whose partition is marked for deletion cannot be edited, so no buttons are shown
        // for them.
        if (m_SelectedDoor.top != null && m_SelectedDoor.top.m_CloisonParent.m_CloisonType == CloisonType.Delete)
            return;

        CanvasManager.instance.m_GeneralDeplacerPorte.SetActive(false);
        CanvasManager.instance.m_GeneralModifierPorte.SetActive(false);
        CanvasManager.instance.m_GeneralOrientationPorte.SetActive(false);

        // The modify button needs the door's furniture, while the move and orientation buttons
        // need its partition door part.
        if (m_SelectedDoor.furni != null)
            CanvasManager.instance.m_GeneralModifierPorte.SetActive(true);

        if (m_SelectedDoor.top != null)
        {
            // Moving is offered only on an unlocked partition longer than the door opening plus
            // 0.3. For example, a door space of 0.9 gives a threshold of 1.2: a partition of 1.3
            // shows the move button, one of 1.1 does not.
            if (!m_SelectedDoor.top.m_IsLock && m_SelectedDoor.top.m_CloisonParent.m_CurrentLength > m_SelectedDoor.top.m_DoorSpace + 0.3f)
                CanvasManager.instance.m_GeneralDeplacerPorte.SetActive(true);

            CanvasManager.instance.m_GeneralOrientationPorte.SetActive(true);
        }
    }

    /// <summary>
    /// Clears any prior selection, turns on door colliders and the door selection input mode,
    /// highlights objects of types 254 and 284, and removes rigidbodies from type 254 objects.
    /// </summary>
    public void EnterSelectionMode()
    {
        m_SelectedDoor = null;
        CanvasManager.instance.m_FileLoader.ChangePorteCollider(true);
        InputController.instance.ChangeInputMode(InputController.InputMode.SELECTIONDOOR, true, false, true, true);
        ObjectManager.instance.SetHighLightOnObjectOfType(true, new int[] { 254, 284 });
        ObjectManager.instance.DeleteRigidbody(new int[] { 254 });
    }

    //Section modification
    public void SelectModificationPorte()
    {
        PopulateModificationMenu(m_SelectedDoor.furni);
    }

    /// <summary>
    /// Handles are taken from the first linked object of the door furniture; a door without linked
    /// objects opens no menu.
    /// </summary>
    public void SelectModificationPoignee()
    {
        if (m_SelectedDoor.furni.linkedObj.Count == 0)
            return;
        PopulateModificationMenu(m_SelectedDoor.furni.linkedObj[0]);
    }

    //Section déplacement
    public void SelectDeplacementPorte()
    {
        // Points the partition manager at the door's partition before preparing handlers, because
        // PreparePorteHandlers and the dimension display work on that selected partition. The move
        // price is shown with no furniture, since GetModifPrice only needs the type for moves.
        CloisonManager.instance.m_SelectedCloison = m_SelectedDoor.top.m_CloisonParent;
        CloisonManager.instance.PreparePorteHandlers(HandlersMode.PorteDeplacement);
        CloisonManager.instance.ManagePorteCotation(m_SelectedDoor);
        CanvasManager.instance.m_DeplacerPortePrix.text = GetModifPrice(null, TypeModification.Move).ToString() + " €";
    }

    /// <summary>
    /// Validation records the move from the door's current position; cancelling reverts the door to
    /// its position before the move and drops the record. Both then remove the handlers.
    /// </summary>
    public void OnSelectValiderDeplacementPorte()
    {
        if (m_SelectedDoor == null || m_SelectedDoor.furni == null) return;
        AddModification(m_SelectedDoor.furni, TypeModification.Move);
        RemoveHandlersPorte();
    }

    public void OnSelectAnnulerDeplacementPorte()
    {
        if (m_SelectedDoor == null || m_SelectedDoor.furni == null)
            return;
        DeleteModification(m_SelectedDoor.furni, TypeModification.Move);
        RemoveHandlersPorte();
    }

    /// <summary>
    /// Clears the partition selection before removing handlers, then refreshes the dimension
    /// display for the selected door.
    /// </summary>
    public void RemoveHandlersPorte()
    {
        CloisonManager.instance.m_SelectedCloison = null;
        CloisonManager.instance.RemoveHandlers();
        CloisonManager.instance.ManagePorteCotation(m_SelectedDoor);
    }

    //Section orientation
    public void SelectSensPorte()
    {
        // Same setup as moving, but with orientation handlers; no dimension display is shown for
        // orientation.
        CloisonManager.instance.m_SelectedCloison = m_SelectedDoor.top.m_CloisonParent;
        CloisonManager.instance.PreparePorteHandlers(HandlersMode.PorteSens);
        CanvasManager.instance.m_OrientationPortePrix.text = GetModifPrice(null, TypeModification.Orientation).ToString() + " €";
    }

    public void OnValiderOrientation()
    {
        if (m_SelectedDoor == null || m_SelectedDoor.furni == null) return;
        AddModification(m_SelectedDoor.furni, TypeModification.Orientation);
        RemoveHandlersPorte();
    }

    public void OnAnnulerOrientation()
    {
        if (m_SelectedDoor == null || m_SelectedDoor.furni == null) return;
        DeleteModification(m_SelectedDoor.furni, TypeModification.Orientation);
        RemoveHandlersPorte();
    }

    //Section aspect
    public void OnValiderAspect()
    {
        if (m_SelectedDoor == null) return;
        // Two independent records: a type switch is kept only when the door's base object does not
        // carry the last selected type id, and a model switch is kept only when the current object
        // info is a different reference from the base one. For example, a Standard door switched
        // to another Standard model keeps only the model switch.
        if(m_SelectedDoor.furni.m_BaseObjectInfo.m_TypeID.Contains((int)m_LastSelectedType))
            DeleteModification(m_SelectedDoor.furni, TypeModification.Switch_mivatix);
        else
            AddModification(m_SelectedDoor.furni, TypeModification.Switch_mivatix);

        if(m_SelectedDoor.furni.m_BaseObjectInfo == m_SelectedDoor.furni.m_ObjectInfo)
            DeleteModification(m_SelectedDoor.furni, TypeModification.Switch_choice);
        else
            AddModification(m_SelectedDoor.furni, TypeModification.Switch_choice);
    }

    /// <summary>
    /// Drops both aspect records; DeleteModification with Switch_choice also restores the base
    /// model when one exists.
    /// </summary>
    public void OnResetAspect()
    {
        if (m_SelectedDoor == null) return;
        DeleteModification(m_SelectedDoor.furni, TypeModification.Switch_mivatix);
        DeleteModification(m_SelectedDoor.furni, TypeModification.Switch_choice);
    }

    public override void CloseMIVATIX()
    {
        // Closing is refused while a snap-to-wall action is active, so the door state is not torn
        // down mid-placement.
        if (isActivate && !ObjectManager.instance.IsASnapToWallActivate())
        {
            base.CloseMIVATIX();
            // Restores door collider updates and highlighting, hides every door panel, removes
            // handlers, leaves selection mode and clears the selected door.
            CanvasManager.instance.m_FileLoader.updateDoorColl = true;
            ObjectManager.instance.SetHighLightOnObjectOfType(false, new int[] { 254, 284 });
            isActivate = false;
            UpdateMIVATIXIcon();
            CanvasManager.instance.m_GeneralPanelPorte.SetActive(false);
            CanvasManager.instance.m_PopupModifierPorte.SetActive(false);
            CanvasManager.instance.m_SensPanelPorte.SetActive(false);
            CanvasManager.instance.m_DeplacerPanelPorte.SetActive(false);
            CanvasManager.instance.m_SummaryPanelPorte.SetActive(false);
            CanvasManager.instance.m_ModificationChoicePanelPorte.SetActive(false);
            CanvasManager.instance.m_PropagatePortePanel.SetActive(false);
            RemoveHandlersPorte();
            CanvasManager.instance.m_FileLoader.ChangePorteCollider(false);
            InputController.instance.ToggleSelectionMode(true, false);
            m_SelectedDoor = null;
            ForceViewLabel();
        }
    }

    public override bool HaveModificationToSend()
    {
        //Check for local changes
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

    public override void ResetMIVATIX()
    {
        m_ModificationList.Clear();
        base.ResetMIVATIX();
    }

    /// <summary>
    /// Reports the local count when the list is not empty, and otherwise falls back to the base
    /// class count.
    /// </summary>
    public override int GetCountModification()
    {
        if (m_ModificationList.Count > 0)
            return m_ModificationList.Count;
        else
            return base.GetCountModification();
    }
    /// <summary>
    /// Loads the project's door modifications for the displayed apartment by posting its project
    /// id.
    /// </summary>
    public override IEnumerator GetModificationList()
    {
        base.GetModificationList();

        WWWForm form = new WWWForm();
        form.AddField("wantedId", ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMIVATIXPortePhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // JsonUtility cannot parse a top-level JSON array, so the reply is wrapped in an
            // object with a porte_modifs field before parsing. Parsed entries are appended, not
            // replacing what the list already holds.
            ListModificationPorte list = JsonUtility.FromJson<ListModificationPorte>("{\"porte_modifs\":" + www.downloadHandler.text + "}");

            for (int i = 0; i < list.porte_modifs.Length; i++)
            {
                m_ModificationList.Add(list.porte_modifs[i]);
            }
        }
        yield return 0;
    }

    //Apply the modif to the doors on MIVATIX
    public override IEnumerator ApplyModification()
    {
        // Replays each stored modification on the scene; entries with state 2 are skipped.
        // Furniture and partition are looked up by id and by partition name, and each case checks
        // the one it needs for null.
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            FurnitureBehaviour fb = ObjectManager.instance.GetFurnitureByID(m_ModificationList[i].furniture_id);
            CloisonParent cloi = CloisonManager.instance.GetCloisonByName(m_ModificationList[i].linked_cloison);

            if (m_ModificationList[i].state != 2)
            {
                switch ((TypeModification)m_ModificationList[i].modification_type)
                {
                    // A door type switch needs no replay here; the chosen model is restored
                    // through the Switch_choice entry.
                    case TypeModification.Switch_mivatix:
                        break;
                    case TypeModification.Add:
                        if (cloi != null)
                        {
                            // Marking the door part as present or deleted and forcing the update
                            // makes CustomUpdate rebuild the partition even when it would
                            // otherwise see no change.
                            cloi.m_DoorPart.m_IsDeleted = false;
                            cloi.m_ForceUpdate = true;
                            cloi.CustomUpdate();
                        }
                        break;
                    case TypeModification.Move:
                        if (cloi != null)
                        {
                            // The stored z is the door centre, and the part start is its leading
                            // edge. For example, pos_z 2.0 with a door space of 0.9 gives a start
                            // z of 1.55.
                            cloi.m_DoorPart.m_Start = new Vector3(0, 0, m_ModificationList[i].pos_z - (cloi.m_DoorPart.m_DoorSpace / 2));
                            cloi.CustomUpdate();
                        }
                        break;
                    case TypeModification.Switch_choice:
                        if (fb != null)
                        {
                            // Fetches the stored object by id, then waits for the model change to
                            // finish before moving to the next entry. A network error or an empty
                            // reply leaves the furniture unchanged.
                            WWWForm form = new WWWForm();
                            form.AddField("wantedId", m_ModificationList[i].current_object_id.ToString());
                            UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadObjectPhp, form);
                            www.downloadHandler = new DownloadHandlerBuffer();
                            yield return www.SendWebRequest();

                            if (www.isNetworkError || www.isHttpError)
                            {
                                Debug.Log(www.error);
                                break;
                            }

                            // The reply is wrapped in a listObject field for the same JsonUtility
                            // reason as the modification list; only the first object is used.
                            ListObjectDIVE list = JsonUtility.FromJson<ListObjectDIVE>("{\"listObject\":" + www.downloadHandler.text + "}");
                            if (list.listObject.Length == 0) break;
                            ObjectDIVE obj = list.listObject[0];
                            
                            obj.GenerateArray();
                            yield return StartCoroutine(fb.ChangeModel(obj));
                        }
                        break;
                    case TypeModification.Delete:
                        if (cloi != null)
                        {
                            cloi.m_DoorPart.m_IsDeleted = true;
                            cloi.m_ForceUpdate = true;
                            cloi.CustomUpdate();
                        }
                        break;
                    case TypeModification.Orientation:
                        if (fb == null) break;
                        // Orientation is applied by mirroring the current scale: SensInverse
                        // negates z, TirantInverse negates x, and ToutInverse negates both. Since
                        // it flips the present scale, it yields the stored direction only when
                        // starting from an unflipped scale.
                        switch ((PorteOrientation)m_ModificationList[i].opening_direction)
                        {
                            case PorteOrientation.Base:
                                break;
                            case PorteOrientation.SensInverse:
                                fb.transform.localScale = new Vector3(fb.transform.localScale.x, fb.transform.localScale.y, -fb.transform.localScale.z);
                                break;
                            case PorteOrientation.TirantInverse:
                                fb.transform.localScale = new Vector3(-fb.transform.localScale.x, fb.transform.localScale.y, fb.transform.localScale.z);
                                break;
                            case PorteOrientation.ToutInverse:
                                fb.transform.localScale = new Vector3(-fb.transform.localScale.x, fb.transform.localScale.y, -fb.transform.localScale.z);
                                break;
                        }
                        break;
                }
            }
        }

        //Populate each general list for MIVATIX
        int[] allDoorBlock = { (int)PortePart.Panneau };
        // Rebuilds the panel, frame and handle lists from the scene after the replay, so they
        // reflect any models just swapped.
        m_PanneauPorteListe = ObjectManager.instance.GetFurnituresOfTypes(allDoorBlock);
        
        int[] allGalandageDoorBlock = { (int)PortePart.Encadrement };
        m_EncadrementPorteListe = ObjectManager.instance.GetFurnituresOfTypes(allGalandageDoorBlock);

        int[] allHandleDoorBlock = { (int)PortePart.Poignée };
        m_PoigneePorteListe = ObjectManager.instance.GetFurnituresOfTypes(allHandleDoorBlock);

        // The project price labels are set to +0 first; UpdateModificationPriceTotal then
        // recomputes the real total and redisplays it.
        m_MyProjectTextPrice.text = "+0 " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        m_MyProjectPricePortrait.text = "+0 " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;

        UpdateModificationPriceTotal();
        

        yield return 0;
    }

    //Update/delete modif's request
    public IEnumerator UpdateModification(ModificationPorte toUpdate)
    {
        // Sends one modification to the server, marking it state 0 before serialising so the
        // stored copy is flagged as not yet sent.
        BaseUpdateModification();

        WWWForm form = new WWWForm();
        toUpdate.state = 0;
        form.AddField("data", JsonUtility.ToJson(toUpdate));

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UpdateMIVATIXPortePhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // A non-zero reply is taken as the server id; new records come from CreateModification
            // with id 0, and DeleteModificationRequest needs the real id. The reply must be an
            // integer or int.Parse throws.
            if(int.Parse(www.downloadHandler.text)!=0)
            {
                toUpdate.id = int.Parse(www.downloadHandler.text);
            }
            //Update local list
            if (!m_ModificationList.Contains(toUpdate))
            {
                m_ModificationList.Add(toUpdate);
            }
            //Update price

            UpdateModificationPriceTotal();
        }
    }
    /// <summary>
    /// Asks the server to delete a record by its id; the local entry is removed and prices
    /// refreshed only after a successful reply.
    /// </summary>
    public IEnumerator DeleteModificationRequest(ModificationPorte toDelete)
    {
        WWWForm form = new WWWForm();
        form.AddField("toDelete", toDelete.id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + DeleteMIVATIXPortePhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            //Update local list
            m_ModificationList.Remove(toDelete);
            //Update price
            UpdateModificationPriceTotal();
            // The modification list panel is rebuilt only when the door project is the one
            // currently open in the canvas.
            if(CanvasManager.instance.lastProjectOpen == m_TypeMIVATIX)
                CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
        }
    }

    /// <summary>
    /// Builds a blank record with zeroed ids and position, base orientation and empty strings;
    /// callers fill in the fields they need.
    /// </summary>
    public ModificationPorte CreateModification()
    {
        return new ModificationPorte
        {
            id = 0,

            mivatix_id = 0,

            modification_type = 0,

            base_object_id = 0,
            current_object_id = 0,

            furniture_id = 0,

            pos_x = 0,
            pos_y = 0,
            pos_z = 0,

            opening_direction = (int) PorteOrientation.Base,

            door_type = 0,

            linked_cloison = "",

            modif_price = 0f,

            state = 0,

            comment = "",
            emplacement = "",
        };
    }

    /// <summary>
    /// Creates or updates the record for one furniture and modification type. An existing record
    /// for that pair is reused, so each furniture holds at most one record per type through this
    /// path.
    /// </summary>
    public void AddModification(FurnitureBehaviour furniture, TypeModification type)
    {
        ModificationPorte modif = GetModification(type, furniture);
        if (modif == null)
        {
            modif = CreateModification();
            modif.mivatix_id = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
            modif.modification_type = (int)type;
            modif.furniture_id = furniture.m_FurnitureInfo.id;
            // The partition link is the name of the door opening's partition object, which
            // ApplyModification later uses to find it again.
            modif.linked_cloison = furniture.m_DoorOuverture != null ? furniture.m_DoorOuverture.m_CloisonParent.gameObject.name : "";
            // With exactly one linked object the location comes from it; with none or several it
            // is computed from the furniture's position and facing.
            modif.emplacement = furniture.linkedObj.Count != 1 ? GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward, false, true) : furniture.linkedObj[0].m_Emplacement;
        }

        modif.modif_price = GetModifPrice(furniture, type);
        // checkBase becomes true when the change returns the door to its starting state; such
        // changes delete the record instead of saving it.
        bool checkBase = false;
        switch (type)
        {
            case TypeModification.Move:
                    // A door with an opening stores the opening centre, matching the centre
                    // ApplyModification expects; otherwise the furniture's world position is used.
                    if (furniture.m_DoorOuverture != null)
                    {
                        modif.pos_x = furniture.m_DoorOuverture.m_Center.x;
                        modif.pos_y = furniture.m_DoorOuverture.m_Center.y;
                        modif.pos_z = furniture.m_DoorOuverture.m_Center.z;
                    }
                    else
                    {
                        modif.pos_x = furniture.transform.position.x;
                        modif.pos_y = furniture.transform.position.y;
                        modif.pos_z = furniture.transform.position.z;
                    }
                break;
            case TypeModification.Switch_choice:
                modif.base_object_id = furniture.m_BaseObjectInfo.id;
                modif.current_object_id = furniture.m_ObjectInfo.id;
                // Same base and current object ids mean the model was set back to the original.
                // For example, base id 12 and current id 12 give checkBase true and the record is
                // deleted.
                checkBase = (modif.base_object_id == modif.current_object_id);
                break;
            case TypeModification.Orientation:
                modif.opening_direction = furniture.m_DoorOuverture != null ? (int)furniture.m_DoorOuverture.m_DoorOrientation : (int)PorteOrientation.Base;
                checkBase = modif.opening_direction == (int)PorteOrientation.Base;
                break;
            case TypeModification.Switch_mivatix:
                // The checks run in a fixed order and a later match overwrites an earlier one, so
                // an object carrying both Standard and Vide ids is stored as Vide.
                if (furniture.m_ObjectInfo.m_TypeID.Contains((int)PorteType.Standard))
                    modif.door_type = (int)PorteType.Standard;
                if (furniture.m_ObjectInfo.m_TypeID.Contains((int)PorteType.Galandage))
                    modif.door_type = (int)PorteType.Galandage;
                if (furniture.m_ObjectInfo.m_TypeID.Contains((int)PorteType.Applique))
                    modif.door_type = (int)PorteType.Applique;
                if (furniture.m_ObjectInfo.m_TypeID.Contains((int)PorteType.Multiple))
                    modif.door_type = (int)PorteType.Multiple;
                if(furniture.m_ObjectInfo.m_TypeID.Contains((int)PorteType.Vide))
                    modif.door_type = (int)PorteType.Vide;
                break;
            default:
                break;
        }
        if (!checkBase)
        {
            StartCoroutine(UpdateModification(modif));
        }
        else
        {
            DeleteModification(furniture, type);
        }
        // The project state update is started after every add, whether the record was saved or
        // deleted.
        StartCoroutine(UpdateMIVATIXState(6, ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, 0));
    }

    /// <summary>
    /// Reverts the scene first and then deletes the server record if one exists, so the visual
    /// revert happens even for changes never recorded.
    /// </summary>
    public void DeleteModification(FurnitureBehaviour furniture, TypeModification type)
    {   
        ModificationPorte modif = GetModification(type, furniture);

        switch (type)
        {
            case TypeModification.Move:
                // Move and Orientation return early when the furniture has no door opening, so no
                // delete request is sent for them in that case.
                if (furniture.m_DoorOuverture == null) return;
                furniture.m_DoorOuverture.SetPartStartPosition(furniture.m_DoorOuverture.m_BeforeModifStart);
                break;
            case TypeModification.Switch_choice:
                if(furniture.m_BaseObjectInfo!=null)
                    StartCoroutine(furniture.ChangeModel(furniture.m_BaseObjectInfo));
                break;
            case TypeModification.Orientation:
                if (furniture.m_DoorOuverture == null) return;
                // Restoring the stored base scale undoes all axis flips in one step, whatever
                // orientation was applied.
                furniture.transform.localScale = furniture.m_BaseScale;
                furniture.m_DoorOuverture.m_DoorOrientation = PorteOrientation.Base;
                break;
            case TypeModification.Add:
                break;
            case TypeModification.Switch_mivatix:
                break;
        }

        if (modif == null)
            return;

        StartCoroutine(DeleteModificationRequest(modif));
    }

    /// <summary>
    /// Iterates a separate list built up front, so removals from m_ModificationList after each
    /// delete reply do not disturb the loop.
    /// </summary>
    public void DeleteAllModification(FurnitureBehaviour furniture)
    {
        List<ModificationPorte> modifs = GetAllModifications(furniture);

        for (int i = 0; i < modifs.Count; i++)
        {
            DeleteModification(furniture, (TypeModification)modifs[i].modification_type);
        }
    }

    /// <summary>
    /// Returns the first record matching both the type and the furniture id, or null when none
    /// matches.
    /// </summary>
    public ModificationPorte GetModification(TypeModification modification_type, FurnitureBehaviour furniture)
    {
        ModificationPorte ret = null;
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].modification_type == (int)modification_type && m_ModificationList[i].furniture_id == furniture.m_FurnitureInfo.id)
            {
                ret = m_ModificationList[i];
                break;
            }
        }

        return ret;
    }

    public List<ModificationPorte> GetAllModifications(FurnitureBehaviour furniture)
    {
        List<ModificationPorte> ret = new List<ModificationPorte>();
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].furniture_id == furniture.m_FurnitureInfo.id)
            {
                ret.Add(m_ModificationList[i]);
            }
        }

        return ret;
    }

    /// <summary>
    /// Finds the scene furniture a record refers to; records with furniture id 0 never match.
    /// </summary>
    public FurnitureBehaviour GetFurnitureLinked(ModificationPorte mod)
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
    /// Prices come from phase family 6 at its current step, keyed by a fixed price id per
    /// modification type. A model switch costs the object's own price, and unmatched cases return
    /// 0.
    /// </summary>
    public float GetModifPrice(FurnitureBehaviour actualFB, TypeModification type)
    {
        Phase currentPhase = LoadFile.m_ProgramInfo.FamilyPhase(6);
        int currentStep = currentPhase.GetPhaseStep();

        switch (type)
        {
            case TypeModification.Add:
                return currentPhase.GetPrice(52, currentStep).SellingPrice;
            case TypeModification.Move:
                return currentPhase.GetPrice(50, currentStep).SellingPrice;
            case TypeModification.Switch_choice:
                if(actualFB != null)
                    return actualFB.m_ObjectInfo.price;
                break;
            case TypeModification.Delete:
                return currentPhase.GetPrice(53, currentStep).SellingPrice;
            case TypeModification.Orientation:
                return currentPhase.GetPrice(51, currentStep).SellingPrice;
            case TypeModification.Switch_mivatix:
                // The first matching type wins, in the order Standard, Galandage, Applique,
                // Multiple; an object with none of these ids costs 0.
                if (actualFB.m_ObjectInfo.m_TypeID.Contains((int)PorteType.Standard))
                    return currentPhase.GetPrice(46, currentStep).SellingPrice;
                if (actualFB.m_ObjectInfo.m_TypeID.Contains((int)PorteType.Galandage))
                    return currentPhase.GetPrice(47, currentStep).SellingPrice;
                if (actualFB.m_ObjectInfo.m_TypeID.Contains((int)PorteType.Applique))
                    return currentPhase.GetPrice(48, currentStep).SellingPrice;
                if (actualFB.m_ObjectInfo.m_TypeID.Contains((int)PorteType.Multiple))
                    return currentPhase.GetPrice(49, currentStep).SellingPrice;
                break;
            default:
                break;
        }
        return 0f;
    }
    /// <summary>
    /// Price of switching to a given door type, used on the type buttons; Vide and unknown types
    /// cost 0.
    /// </summary>
    private float GetSwitchMIVATIXPrice(PorteType type)
    {
        Phase currentPhase = LoadFile.m_ProgramInfo.FamilyPhase(6);
        int currentStep = currentPhase.GetPhaseStep();

        switch (type)
        {
            case PorteType.Standard:
                return currentPhase.GetPrice(46, currentStep).SellingPrice;
            case PorteType.Galandage:
                return currentPhase.GetPrice(47, currentStep).SellingPrice;
            case PorteType.Applique:
                return currentPhase.GetPrice(48, currentStep).SellingPrice;
            case PorteType.Multiple:
                return currentPhase.GetPrice(49, currentStep).SellingPrice;
            case PorteType.Vide:
                return 0;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Sums every record's price except those with state 2, adds the global door price, then saves
    /// the total to the server and refreshes the displayed labels and list. For example, records of
    /// 120 and 80 with the 80 in state 2, plus a global 50, give 170.
    /// </summary>
    public override void UpdateModificationPriceTotal()
    {
        float totalPrice = 0f;

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            totalPrice += m_ModificationList[i].state == 2 ? 0 : m_ModificationList[i].modif_price;
        }

        totalPrice += MIVATIXManager.instance.GlobalGetPriceByType(m_MIVATIXType);

        m_TotalPrice = totalPrice;

        StartCoroutine(UpdateMIVATIXPrice(6, ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, m_TotalPrice));

        UpdateDisplayedPrice();

        CanvasManager.instance.UpdateTotalMIVATIXPrice();

        CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
    }

    /// <summary>
    /// True when any record points at this furniture; furniture with id 0 never counts.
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

    /// <summary>
    /// Returns a new list holding every door record; the _typeMivatix argument is not consulted,
    /// and the caller can change the returned list without touching the local one.
    /// </summary>
    public override List<ModificationMIVATIX> GetMivatixModifications(TypeMIVATIX _typeMivatix)
    {
        List<ModificationMIVATIX> ret = new List<ModificationMIVATIX>();

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            ret.Add(m_ModificationList[i]);
        }

        return ret;
    }

    #region Highlight
    /// <summary>
    /// A positive type toggles selection mode off and back on, then forces door selection input;
    /// otherwise it only calls the first toggle. The highlight for the stored type is turned on in
    /// both cases.
    /// </summary>
    public void SetTypeToHighlight(int type)
    {
        typeToSelect = type;
        if (typeToSelect > 0)
        {
            InputController.instance.ToggleSelectionMode(true, false);
            InputController.instance.ToggleSelectionMode(true, true);
            InputController.instance.m_InputMode = InputController.InputMode.SELECTIONDOOR;
        }
        else
        {
            InputController.instance.ToggleSelectionMode(true, false);
        }
        UpdateHighlight(true);
    }

    public void UpdateHighlight(bool enable)
    {
        int[] types = { typeToSelect };
        ObjectManager.instance.SetHighLightOnObjectOfType(enable, types);
    }
    #endregion

    /// <summary>
    /// Classifies an object by door part in the order panel, frame, handle, returning 0 when none
    /// of these type ids is present.
    /// </summary>
    public int GetPortePart(ObjectDIVE obj)
    {
        if (obj.m_TypeID.Contains((int)PortePart.Panneau))
            return (int)PortePart.Panneau;
        if (obj.m_TypeID.Contains((int)PortePart.Encadrement))
            return (int)PortePart.Encadrement;
        if (obj.m_TypeID.Contains((int)PortePart.Poignée))
            return (int)PortePart.Poignée;
        return 0;
    }
    
    public int GetPorteAspect(ObjectDIVE obj)
    {
        if (obj.m_TypeID.Contains((int)PorteAspect.Blanc))
            return (int)PorteAspect.Blanc;
        if (obj.m_TypeID.Contains((int)PorteAspect.Bois))
            return (int)PorteAspect.Bois;
        if (obj.m_TypeID.Contains((int)PorteAspect.PVC))
            return (int)PorteAspect.PVC;

        return 0;
    }

    /// <summary>
    /// Handles are checked first and return the handle part value, so handles form their own group
    /// when types are compared; type id 271 is returned as is.
    /// </summary>
    public int GetPorteType(ObjectDIVE obj)
    {
        if (obj.m_TypeID.Contains((int)PortePart.Poignée))
            return (int)PortePart.Poignée;
        if (obj.m_TypeID.Contains((int)PorteType.Standard))
            return (int)PorteType.Standard;
        if (obj.m_TypeID.Contains((int)PorteType.Galandage))
            return (int)PorteType.Galandage;
        if (obj.m_TypeID.Contains((int)PorteType.Applique))
            return (int)PorteType.Applique;
        if (obj.m_TypeID.Contains(271))
            return 271;

        return 0;
    }

    //Section pour changer les blocks entourant les portes
    public void ChangeLinkedObject(FurnitureBehaviour caller)
    {
        if (GetPortePart(caller.m_ObjectInfo) == (int)PortePart.Poignée)
        {
            m_LastPoigneeSelected = caller.m_ObjectInfo;
            isADoorLast = false;
        }
        else
        {
            isADoorLast = true;
            if (GetPortePart(caller.m_ObjectInfo) == (int)PortePart.Panneau)
                m_LastPanneauSelected = caller.m_ObjectInfo;
            if (GetPortePart(caller.m_ObjectInfo) == (int)PortePart.Encadrement)
                m_LastEncadrementSelected = caller.m_ObjectInfo;
            for (int i = 0; i < caller.m_FurnitureInfo.m_LinkedList.Count; i++)
            {
                FurnitureBehaviour obj = ObjectManager.instance.GetFurnitureByID(caller.m_FurnitureInfo.m_LinkedList[i]);
                List<ObjectDIVE> list = MIVATIXManager.instance.GetWorkingList(obj);
                for (int j = 0; j < list.Count; j++)
                {
                    Debug.Log(GetPorteAspect(list[j]) == GetPorteAspect(caller.m_ObjectInfo));
                    Debug.Log(GetPorteType(list[j]) == GetPorteType(caller.m_ObjectInfo));
                    Debug.Log(list[j].name.GetLastTextUnderscore() == caller.m_ObjectInfo.name.GetLastTextUnderscore());
                    if (GetPorteAspect(list[j]) == GetPorteAspect(caller.m_ObjectInfo) && 
                        GetPorteType(list[j]) == GetPorteType(caller.m_ObjectInfo) && 
                        list[j].name.GetLastTextUnderscore() == caller.m_ObjectInfo.name.GetLastTextUnderscore())
                    {
                        Debug.Log("log");
                        if (GetPortePart(list[j]) == (int)PortePart.Panneau)
                            m_LastPanneauSelected = list[j];
                        if (GetPortePart(list[j]) == (int)PortePart.Encadrement)
                            m_LastEncadrementSelected = list[j];
                        StartCoroutine(obj.ChangeModel(list[j]));
                        // Only the first matching entry is applied to each linked furniture.
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Estimates the propagation cost as the last chosen model's price times the number of pieces
    /// of that part. For example, 3 frames at 100 and 3 panels at 200 give 900; the total is
    /// truncated to an integer for display.
    /// </summary>
    public void TogglePropagationPanel(bool setActive)
    {
        if(setActive)
        {
            float totalPrice=0;
            if(isADoorLast)
            {
                for(int i = 0; i < m_EncadrementPorteListe.Count; i++)
                {
                    totalPrice += m_LastEncadrementSelected.price;
                }
                for (int i = 0; i < m_PanneauPorteListe.Count; i++)
                {
                    totalPrice += m_LastPanneauSelected.price;
                }
            }
            else
            {
                for (int i = 0; i < m_PoigneePorteListe.Count; i++)
                {
                    totalPrice += m_LastPoigneeSelected.price;
                }
            }
            CanvasManager.instance.m_PropagatePortePrice.text = "Prix des modifications : \n " + CanvasManager.FormatNumber((int)totalPrice) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
            CanvasManager.instance.m_PropagatePortePanel.SetActive(true);

        }
        else
        {
            // Hiding the propagation panel brings back the door summary panel.
            CanvasManager.instance.m_PropagatePortePanel.SetActive(false);
            CanvasManager.instance.m_SummaryPanelPorte.SetActive(true);
        }
    }

    /// <summary>
    /// Applies the last chosen models to every door piece of the same group and records each change
    /// once its model swap completes.
    /// </summary>
    public void PropagateDoorChangeToAll()
    {
        if(isADoorLast)
        {
            for(int i = 0; i < m_EncadrementPorteListe.Count; i++)
            {
                // Each loop pass declares its own local, so every callback adds the record for its
                // own piece rather than for the last one in the list.
                FurnitureBehaviour encadrement = m_EncadrementPorteListe[i];
                StartCoroutine(encadrement.ChangeModel(m_LastEncadrementSelected, () => AddModification(encadrement, TypeModification.Switch_choice)));
            }
            for (int i = 0; i < m_PanneauPorteListe.Count; i++)
            {
                FurnitureBehaviour panneau = m_PanneauPorteListe[i];
                StartCoroutine(panneau.ChangeModel(m_LastPanneauSelected, () => AddModification(panneau, TypeModification.Switch_choice)));
            }
        }
        else
        {
            for (int i = 0; i < m_PoigneePorteListe.Count; i++)
            {
                FurnitureBehaviour poignee = m_PoigneePorteListe[i];
                StartCoroutine(poignee.ChangeModel(m_LastPoigneeSelected, () => AddModification(poignee, TypeModification.Switch_choice)));
            }
        }
    }

    //Section sur la bouton du menu principal des portes
    public void PopulateModificationMenu(FurnitureBehaviour caller)
    {
        if (caller.m_ObjectInfo.m_TypeID.Contains(284))
        {
            PopulateBlockPorteMenu();
            return;
        }
        List<ObjectDIVE> workingList = MIVATIXManager.instance.GetWorkingList(caller);
        if(workingList == null) return;
        CanvasManager.instance.m_ModificationChoicePanelPorte.SetActive(true);
        CanvasManager.instance.m_SummaryPanelPorte.SetActive(false);
        GameObject modificationChoice = CanvasManager.instance.m_ModificationChoicePanelPorte;
        modificationChoice.DeleteChildren(2);
        GameObject title = GameObject.Instantiate(CanvasManager.instance.m_LabelTitlePrefab, modificationChoice.transform);
        GameObject list = GameObject.Instantiate(CanvasManager.instance.m_LabelListPrefab, modificationChoice.transform);
        GameObject line = GameObject.Instantiate(CanvasManager.instance.m_LabelLINEPrefab, modificationChoice.transform);
        // Tablet and desktop use different fixed list heights: 430 and 380 on tablet, 860 and 700
        // otherwise.
        if (LoadingManager.instance.m_IsTablet)
        {
            RectTransform listRect = (RectTransform)list.transform;
            RectTransform labelListRect = (RectTransform)list.transform.GetChild(0).transform;
            listRect.sizeDelta = new Vector3(listRect.sizeDelta.x, 430);
            labelListRect.sizeDelta = new Vector3(labelListRect.sizeDelta.x, 380);
        }
        else
        {
            RectTransform listRect = (RectTransform)list.transform;
            RectTransform labelListRect = (RectTransform)list.transform.GetChild(0).transform; ;
            listRect.sizeDelta = new Vector3(listRect.sizeDelta.x, 860);
            labelListRect.sizeDelta = new Vector3(labelListRect.sizeDelta.x, 700);
        }
        title.GetComponent<TypeMaterialManager>().m_TypeName.text = MIVATIXManager.instance.GetWorkingListName(caller);
        // The title toggles the list and points its arrow at 90 degrees when open and -90 when
        // closed.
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

        // The validate button records the model switch for the piece and, unless it is a handle,
        // for each linked piece, then offers propagation.
        list.transform.GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            AddModification(caller, TypeModification.Switch_choice);
            if (GetPortePart(caller.m_ObjectInfo) != (int)PortePart.Poignée)
            {
                for (int i = 0; i < caller.m_FurnitureInfo.m_LinkedList.Count; i++)
                {
                    FurnitureBehaviour obj = ObjectManager.instance.GetFurnitureByID(caller.m_FurnitureInfo.m_LinkedList[i]);
                    AddModification(obj, TypeModification.Switch_choice);
                }
            }
            TogglePropagationPanel(true);
            CanvasManager.instance.m_ModificationChoicePanelPorte.SetActive(false);
            InputController.instance.ToggleSelectionMode(true, false);
        });

        // The reset button restores base models where they exist and drops the switch records for
        // the piece and, unless it is a handle, for its linked pieces.
        list.transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
        {
            if (caller.m_BaseObjectInfo != null)
                StartCoroutine(caller.ChangeModel(caller.m_BaseObjectInfo));
            DeleteModification(caller, TypeModification.Switch_choice);
            if (GetPortePart(caller.m_ObjectInfo) != (int)PortePart.Poignée)
            {
                for (int i = 0; i < caller.m_FurnitureInfo.m_LinkedList.Count; i++)
                {
                    FurnitureBehaviour obj = ObjectManager.instance.GetFurnitureByID(caller.m_FurnitureInfo.m_LinkedList[i]);
                    if (obj.m_BaseObjectInfo != null)
                        StartCoroutine(obj.ChangeModel(obj.m_BaseObjectInfo));
                    DeleteModification(obj, TypeModification.Switch_choice);
                }
            }
            CanvasManager.instance.m_ModificationChoicePanelPorte.SetActive(false);
            CanvasManager.instance.m_SummaryPanelPorte.SetActive(true);
            InputController.instance.ToggleSelectionMode(true, false);
        });

        // The manager's iteration list is cleared and refilled, so it only ever holds entries from
        // the menu just built.
        MIVATIXManager.instance.m_ObjectListIteration.Clear();
        for (int i = 0; i < workingList.Count; i++)
        {
            Debug.Log(!(GetPorteType(caller.m_ObjectInfo) == GetPorteType(workingList[i])));
            // Only models with the same door type as the piece are listed, so a panel is never
            // offered a handle model.
            if (GetPorteType(caller.m_ObjectInfo) != GetPorteType(workingList[i])) continue;

            RectTransform listContent = list.transform.GetChild(0).GetComponent<ScrollRect>().content;
            GameObject instantiated = Instantiate(CanvasManager.instance.m_ObjectIterationPrefab, listContent);
            ObjectListIteration objIte = instantiated.GetComponent<ObjectListIteration>();
            MIVATIXManager.instance.m_ObjectListIteration.Add(objIte);

            objIte.m_LinkedGameObject = caller;
            objIte.m_LinkedObject = workingList[i];

            StartCoroutine(MaterialManager.instance.LoadImage(workingList[i].icon, (sprite) =>
            {
                objIte.m_Appercu.sprite = sprite;
            }));

            // Names holding an underscore are shown through RemoveTextUnderscore(1); other names
            // are shown unchanged.
            objIte.m_MaterialName.text = workingList[i].name.Contains("_") ? workingList[i].name.RemoveTextUnderscore(1) : workingList[i].name;
            objIte.m_MaterialMaker.text = workingList[i].maker != null ? workingList[i].maker : "";
            objIte.m_MaterialDetail.text = workingList[i].detail != null ? workingList[i].detail : "";
            objIte.m_MaterialReference.text = "Reference : " + workingList[i].reference;
            // The entry matching the piece's current object id is shown checked and all others
            // unchecked.
            if (workingList[i].id == caller.m_ObjectInfo.id)
                objIte.Check();
            else
                objIte.UnCheck();

            objIte.m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)workingList[i].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        }
    }

    /// <summary>
    /// Builds the door type menu for the selected door: gathers the types present in the catalogue,
    /// filters them by the partition's user data flags, groups the models per type and lists the
    /// groups in a fixed order.
    /// </summary>
    public void PopulateBlockPorteMenu()
    {
        m_SortedPorte.Clear();
        CanvasManager.instance.m_ListContentTypePorte.DeleteChildren();

        List<ObjectDIVE> workingList = MIVATIXManager.instance.GetWorkingList(m_SelectedDoor.furni, 284);

        //Ajout des types possibles
        List<int> possibleType = new List<int>();

        // The allowed door types are read from the UserDataBehaviour on the first child of the
        // door's partition part.
        UserDataBehaviour userData = m_SelectedDoor.top.transform.GetChild(0).GetComponent<UserDataBehaviour>();

        for(int i = 0; i < workingList.Count; i++)
        {
            for(int j = 0; j < workingList[i].m_TypeID.Count; j++)
            {
                if(workingList[i].m_TypeID[j] != 284 && !possibleType.Contains(workingList[i].m_TypeID[j]))//Si le type de la piece concernée n'est pas encore ajouté et est différent du type bloc porte
                {
                    // Any type outside the five known door types is rejected.
                    bool allowed;
                    switch (workingList[i].m_TypeID[j])
                    {
                        case (int)PorteType.Standard:
                            allowed = userData.porte_standard;
                            break;
                        case (int)PorteType.Galandage:
                            allowed = userData.porte_galandage;
                            break;
                        case (int)PorteType.Applique:
                            allowed = userData.porte_applique;
                            break;
                        case (int)PorteType.Multiple:
                            allowed = userData.porte_multiple;
                            break;
                        case (int)PorteType.Vide:
                            allowed = userData.porte_ouverture_seul;
                            break;
                        default:
                            allowed = false;
                            break;
                    }
                    if (allowed)
                        possibleType.Add(workingList[i].m_TypeID[j]);
                }
            }
        }

        //O crée une liste avec les élements du type ajouté au dessus
        for(int i = 0; i < possibleType.Count; i++)
        {
            SortedPorte s = new SortedPorte();
            List<ObjectDIVE> newList = new List<ObjectDIVE>();
            s.type = possibleType[i];
            // Ranks Standard 0, Galandage 1, Applique 2, Multiple 3, Vide 4 and any other type 5,
            // so the buttons appear in this order after sorting.
            s.order = possibleType[i] == (int)PorteType.Standard ? 0 : possibleType[i] == (int)PorteType.Galandage ? 1 : possibleType[i] == (int)PorteType.Applique ? 2 : possibleType[i] == (int)PorteType.Multiple ? 3 : possibleType[i] == (int)PorteType.Vide ? 4 : 5;
            // A model carrying several door type ids appears in each matching group.
            for(int j = 0; j < workingList.Count; j++)
            {
                if (workingList[j].m_TypeID.Contains(possibleType[i]))
                    newList.Add(workingList[j]);
            }
            s.list = newList;
            m_SortedPorte.Add(s);
        }

        //On trie les élements suivant le type
        m_SortedPorte.Sort((s1, s2)=>
        {
            return s1.order.CompareTo(s2.order);
        });

        //On les populate
        for (int i = 0; i < m_SortedPorte.Count; i++)
        {
            // Galandage and Applique types are offered only when the partition allows a
            // double-length door.
            if (m_SelectedDoor.top.AllowDoubleLengthDoor() || (m_SortedPorte[i].type != (int)PorteType.Galandage && m_SortedPorte[i].type != (int)PorteType.Applique))
            {
                GameObject instantiated = Instantiate(CanvasManager.instance.m_PorteTypePrefab, CanvasManager.instance.m_ListContentTypePorte.transform);
                PorteTypeButton PTB = instantiated.GetComponent<PorteTypeButton>();
                PTB.m_LinkedGameObject = m_SelectedDoor.furni;
                PTB.m_LinkedObject = MIVATIXManager.instance.GetObjectInWorkingList(workingList, m_SortedPorte[i].type);
                PTB.Init(m_SortedPorte[i].type, GetSwitchMIVATIXPrice((PorteType)m_SortedPorte[i].type));
                // The type is copied to a local so each button's listener keeps its own value.
                int type = m_SortedPorte[i].type;
                PTB.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // When the linked object already sits on the opening, a popup is shown instead
                    // of switching type.
                    if (PTB.m_LinkedGameObject.m_DoorOuverture.isObjectIsOnOuverture(PTB.m_LinkedObject))
                    {
                        CanvasManager.instance.m_CloisonBlockChangeTypePortePopup.SetActive(true);
                        return;
                    }
                    SwitchSelectedType(type);
                });
                // The door's current type is preselected, which also fills the model list for it.
                if (m_SelectedDoor.furni.m_ObjectInfo.m_TypeID.Contains(m_SortedPorte[i].type))
                {
                    PTB.OnSelect();
                    SwitchSelectedType(PTB.m_Type);
                }
                else
                {
                    PTB.UnCheck();
                }
            }
        }

        CanvasManager.instance.m_SummaryPanelPorte.SetActive(false);
        CanvasManager.instance.m_PopupModifierPorte.SetActive(true);
    }

    /// <summary>
    /// Fills the model list for one door type and then records it as the last selected type.
    /// </summary>
    public void SwitchSelectedType(int type)
    {
        CanvasManager.instance.m_ListContentModelPorte.DeleteChildren();

        List<ObjectDIVE> porteModelList = null;
        for (int i = 0; i < m_SortedPorte.Count; i++)
        {
            if (m_SortedPorte[i].type == type)
            {
                porteModelList = m_SortedPorte[i].list;
                break;
            }
        }

        // An unknown type leaves the model list empty, and m_LastSelectedType is left unchanged.
        if (porteModelList == null) return;

        for (int i = 0; i < porteModelList.Count; i++)
        {
            GameObject instantiated = Instantiate(CanvasManager.instance.m_PorteModelPrefab, CanvasManager.instance.m_ListContentModelPorte.transform);
            PorteModelButton PMB = instantiated.GetComponent<PorteModelButton>();
            PMB.Init(m_SelectedDoor.furni, porteModelList[i]);
            StartCoroutine(MaterialManager.instance.LoadImage(porteModelList[i].icon, (sprite) =>
            {
                PMB.m_Appercu.sprite = sprite;
            }));

            // When the door is not yet of this type, the first model is selected automatically and
            // the partition is forced to rebuild; otherwise the door's current model is checked.
            if (!m_SelectedDoor.furni.m_ObjectInfo.m_TypeID.Contains(type))
            {
                if (i == 0)
                {
                    PMB.OnSelect();
                    m_SelectedDoor.top.m_CloisonParent.m_ForceUpdate = true;
                    m_SelectedDoor.top.m_CloisonParent.CustomUpdate();
                }
            }
            else if (m_SelectedDoor.furni.m_ObjectInfo.id == porteModelList[i].id)
            {
                PMB.Check();
            }
            else
            {
                PMB.UnCheck();
            }
        }

        m_LastSelectedType = (PorteType)type;
    }

    /// <summary>
    /// Panel and handle buttons are shown only when the catalogue offers more than one option; the
    /// summary panel is hidden when both catalogue lists are empty.
    /// </summary>
    public void LockUnusedCategorie()
    {
        CanvasManager.instance.m_PanneauPorteButton.gameObject.SetActive(MIVATIXManager.instance.m_Catalogue.m_PanneauPorteListe.Count > 1);
        CanvasManager.instance.m_PoigneePorteButton.gameObject.SetActive(MIVATIXManager.instance.m_Catalogue.m_PoigneePorteListe.Count > 1);

        CanvasManager.instance.m_SummaryPanelPorte.gameObject.SetActive(!(MIVATIXManager.instance.m_Catalogue.m_PanneauPorteListe.Count == 0 && MIVATIXManager.instance.m_Catalogue.m_PoigneePorteListe.Count == 0));
    }

    #region Class
    /// <summary>
    /// Pairs a door's furniture with its partition door part so handlers can reach both;
    /// Serializable lets Unity serialise it as a field.
    /// </summary>
    [System.Serializable]
    public class DoorSelection
    {
        public FurnitureBehaviour furni = null;
        public CloisonPart top = null;
    }
    #endregion
}
