/*
 * Keeps the electrical modification records for the displayed apartment, loads them from the
 * server, replays them onto the 3D scene and writes each user edit back. Edits go through
 * AddElectricityModification and DeleteElectricityModification. Each one finds any existing record
 * with GetExistingModificationByType, then creates, updates or removes it and starts the matching
 * web request coroutine. Every successful reply recomputes the running price through
 * UpdateModificationPriceTotal. Update starts ApplyModification once the partitions are loaded and
 * this instance is ready, and canLoadModif stops a second replay until OnReadyMIVATIX re-arms it.
 * A record points at a scene object either by furnitureID or by the id of the record that added
 * the object, so every lookup checks both keys.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using elronor;

/// <summary>
/// The lifecycle overrides (Start, Update, the ready and send hooks, open and close) drive the
/// electrical edit mode. The rest of the class keeps m_ModificationList, the scene objects and the
/// server in step. An original piece is identified by m_FurnitureInfo.id. A piece created by an
/// edit is identified by the id of its own add record, held in m_AddedObjectModificationElectrique.
/// </summary>
public class MIVATIXElectrique : MIVATIXParent
{
    /// <summary>
    /// In-memory copy of the records for this apartment. GetModificationList fills it and
    /// AddElectricityModification appends to it before the server replies. An entry is removed only
    /// when its delete request succeeds. New records carry id 0 until UpdateElectricityModification
    /// writes the server id back into the same instance.
    /// </summary>
    public List<ModificationElectrique> m_ModificationList = new List<ModificationElectrique>();
    /// <summary>
    /// Filled by GetElecListes with the scene pieces of type 238. The propagation methods scan it
    /// for pieces whose current model id equals the old model of the selected switch.
    /// </summary>
    public List<FurnitureBehaviour> m_InterrupteurListe = new List<FurnitureBehaviour>();
    /// <summary>
    /// Filled by GetElecListes with the scene pieces of type 237. The propagation methods scan it
    /// for pieces whose current model id equals the old model of the selected socket.
    /// </summary>
    public List<FurnitureBehaviour> m_PriseListe = new List<FurnitureBehaviour>();

    /// <summary>
    /// Set by ChangeLinkedObject to the new model of a selected type 237 piece, and set to null
    /// when a type 238 piece is selected. The propagation methods act only when exactly one of this
    /// field and m_LastInterrupteurSelected is non-null.
    /// </summary>
    public ObjectDIVE m_LastPriseSelected;
    public ObjectDIVE m_LastInterrupteurSelected;
    /// <summary>
    /// Base model of the piece selected through ChangeLinkedObject. Propagation matches other
    /// pieces against this model's id, so it must be non-null whenever the matching new-model field
    /// is set.
    /// </summary>
    public ObjectDIVE m_LastPriseOldSelected;
    public ObjectDIVE m_LastInterrupteurOldSelected;

    /// <summary>
    /// Each path is appended to LoadingManager.root and called with a POST form. The reply is read
    /// as text from a DownloadHandlerBuffer.
    /// </summary>
    private readonly string m_ReadMIVATIXElectriquePhp = "library/phps/unity/MIVATIX/GetElectriqueModifications.php";
    private readonly string m_UpdateMIVATIXElectriquePhp = "library/phps/unity/MIVATIX/UpdateElectriqueModification3.php";
    private readonly string m_DeleteMIVATIXElectriquePhp = "library/phps/unity/MIVATIX/DeleteElectriqueModification.php";
    private readonly string m_ReadObjectPhp = "library/phps/unity/appartement/GetObjectID.php";

    private bool firstLoad = true;
    /// <summary>
    /// Gate for Update. It is cleared as soon as the replay starts, so the replay runs once per
    /// ready cycle, and OnReadyMIVATIX sets it back.
    /// </summary>
    private bool canLoadModif = true;
    private int lastCount = 0;
    public override void Start()
    {
        // m_MIVATIXType is the key passed to CheckGlobalModState and GlobalGetPriceByType.
        // "electrique" is also the tag the menu buttons use to fetch this instance through
        // GetMIVATIXParentByTag.
        m_TypeMIVATIX = TypeMIVATIX.Elec;
        m_MIVATIXType = "electrique";
        base.Start();
    }

    public override void Update()
    {
        // Polled every frame. The replay waits for the partitions because pass two sticks objects
        // onto surfaces and computes positions relative to the partitions. The electricity button
        // is enabled in the frame the replay starts, not when it finishes.
        if (MIVATIXManager.instance.m_CloisonIsLoaded && isReadyToUse && canLoadModif)
        {
            // The flag is cleared before the coroutine starts, so the next frames don't start a
            // second replay while the first is still yielding on requests.
            canLoadModif = false;
            StartCoroutine(ApplyModification());
            CanvasManager.instance.m_ElectriciteButton.GetComponent<ButtonInteractive>().ActivateButton(true);
        }
    }
    public override void OnReadyMIVATIX()
    {
        base.OnReadyMIVATIX();
        // Re-arms Update, so the next frame that finds the partitions loaded and the instance
        // ready replays the records again.
        canLoadModif = true;
    }
    public override void OnSendMIVATIX()
    {
        base.OnSendMIVATIX();
        // Re-enables the electricity button after a send, the same way Update does when the replay
        // starts.
        CanvasManager.instance.m_ElectriciteButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    /// <summary>
    /// Open the electric mivatix
    /// </summary>
    public override void OpenMIVATIX()
    {
        // Nothing opens until the instance is ready. The same call also toggles: when the mode is
        // already active it closes instead.
        if (isReadyToUse == false)
            return;

        if (isActivate == false)
        {
            base.OpenMIVATIX();

            // Set before UpdateLabelVisibility, which reads isActivate to decide whether the
            // electrical labels are shown.
            isActivate = true;

            UpdateLabelVisibility();
            UpdateMIVATIXIcon();

            ObjectManager.instance.ToggleObject(true, false, false);
            ObjectManager.instance.SetHighLightElectricTechnicalObject(true);

            InputController.instance.ToggleSelectionMode(true, true);

            // The socket and switch lists are rebuilt on every open, so propagation sees pieces
            // added or removed since the last time.
            GetElecListes();

            CanvasManager.instance.ToggleAddElectriquePopup(true);
        }
        else
            CloseMIVATIX();
    }

    public override void CloseMIVATIX()
    {
        // Nothing happens while a snap-to-wall placement is active. In that case isActivate stays
        // true and every menu, popup and selection mode stays as it was.
        if (isActivate == true && ObjectManager.instance.IsASnapToWallActivate() == false)
        {
            CanvasManager.instance.ToggleChangePieceElectricPopup(false);
            ObjectManager.instance.ToggleObject(true, true, true);

            CanvasManager.instance.ToggleLinkMenuElectric(false);
            CanvasManager.instance.m_ElectriqueModifierPopup.SetActive(false);
            CanvasManager.instance.ToggleGeneralMenuElectric(true,false);
            CanvasManager.instance.ToggleMovingMenuElectric(true, false);
            CanvasManager.instance.m_ElectriqueSupprimerPopup.SetActive(false);

            InputController.instance.ToggleSelectionLinkMode(true, false);
            InputController.instance.ToggleSelectionMode(true, false);

            CanvasManager.instance.ToggleAddElectriquePopup(false);

            ObjectManager.instance.SetHighLightElectricTechnicalObject(false);

            // Cleared before UpdateLabelVisibility and UpdateMIVATIXIcon, so both see the mode as
            // closed and hide the electrical labels.
            isActivate = false;

            UpdateLabelVisibility();
            UpdateMIVATIXIcon();

            base.CloseMIVATIX();
        }
    }

    /// <summary>
    /// Returns true as soon as any record has state 0, the value UpdateElectricityModification
    /// gives every record it sends. It also returns true when the manager reports a global
    /// modification for the "electrique" type. An empty list with no global modification gives
    /// false.
    /// </summary>
    public override bool HaveModificationToSend()
    {
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].state == 0)
                return true;
        }
        if (MIVATIXManager.instance.CheckGlobalModState(m_MIVATIXType))
            return true;

        return false;
    }

    public override void ResetMIVATIX()
    {
        // Only the local list is emptied here; records stored on the server are not touched.
        m_ModificationList.Clear();
        base.ResetMIVATIX();
    }

    public void GetElecListes()
    {
        // GetFurnituresOfTypes takes an array of type ids, so one-element arrays are passed. Each
        // call replaces the list reference instead of merging into it.
        int[] MIVATIXConf = { 238 }; // id du type selon le fichier origineXML.xml
        m_InterrupteurListe = ObjectManager.instance.GetFurnituresOfTypes(MIVATIXConf);
        int[] MIVATIXConf2 = { 237 }; // id du type selon le fichier origineXML.xml
        m_PriseListe = ObjectManager.instance.GetFurnituresOfTypes(MIVATIXConf2);
    }

    /// <summary>
    /// The local record count is used whenever there is at least one record. The base count is used
    /// only when the list is empty.
    /// </summary>
    public override int GetCountModification()
    {
        if (m_ModificationList.Count > 0)
            return m_ModificationList.Count;
        else
            return base.GetCountModification();
    }

    #region modification

    /// <summary>
    /// Load every modification saved in DB
    /// </summary>
    public override IEnumerator GetModificationList()
    {
        base.GetModificationList();
        WWWForm form = new WWWForm();
        // wantedId carries the mivatix_id of the apartment currently displayed, read from the
        // client's overview list at index m_DisplayedAppartement.
        form.AddField("wantedId", ClientManager.instance.m_Client
            .m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id); //mivatix_id

        // The buffer download handler is assigned so that downloadHandler.text holds the reply
        // once SendWebRequest completes.
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMIVATIXElectriquePhp , form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        // On a network or HTTP error only the message is logged. The list keeps whatever it held
        // and the coroutine still runs to the end.
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The server answers with a bare JSON array, which JsonUtility cannot parse at the top
            // level. The text is wrapped as {"elec_modifs": [...]} to fit the
            // ListModificationElectrique shape.
            ListModificationElectrique list = JsonUtility.FromJson<ListModificationElectrique>("{\"elec_modifs\":" + www.downloadHandler.text + "}");
            for (int i = 0; i < list.elec_modifs.Length; i++)
            {
                // Records are appended to whatever the list already holds, so they keep the order
                // the server sent them in.
                m_ModificationList.Add(list.elec_modifs[i]);
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Apply every modification into the scene
    /// </summary>
    public override IEnumerator ApplyModification()
    {
        // add
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            // First of five replay passes. Each pass walks the whole list for one record type (1
            // to 5) and skips state 2. The order matters: type 1 records create the added objects
            // that passes two to four then look up by record id. Pass four resolves link ids
            // against every scene object, including the ones just created. Passes that await
            // instantiation, a web request or a model swap yield, so the whole replay spans
            // several frames.
            if (m_ModificationList[i].state != 2)
            {
                if (m_ModificationList[i].modificationType == 1)
                {
                    // Waits until the saved object is instantiated; the record itself is passed to
                    // the instantiation call. The scan below then finds the new object by
                    // comparing its m_AddedObjectModificationElectrique.id with this record's id.
                    yield return StartCoroutine(ObjectManager.instance.InstantiateObjectSavedElectric(m_ModificationList[i].baseObjectID, m_ModificationList[i]));
                    for (int j = 0; j < ObjectManager.instance.m_ObjectsInfo.Count; j++)
                    {
                        FurnitureBehaviour fb = ObjectManager.instance.m_ObjectsInfo[j];
                        if (fb.m_AddedObjectModificationElectrique.id == m_ModificationList[i].id)
                        {
                            // The added object is placed at its base pose first. The current pose
                            // is applied by pass two, which also handles type 1 records.
                            fb.gameObject.transform.localPosition = new Vector3(
                                m_ModificationList[i].basePositionX,
                                m_ModificationList[i].basePositionY,
                                m_ModificationList[i].basePositionZ);
                            fb.gameObject.transform.localEulerAngles = new Vector3(
                                m_ModificationList[i].rotationX,
                                m_ModificationList[i].rotationY,
                                m_ModificationList[i].rotationZ);

                            // The base and true base fields take the world position but the local
                            // rotation and scale of the object just placed. For an original piece,
                            // the move branch of AddElectricityModification reads the true base
                            // values as a move's origin.
                            fb.m_BasePosition = fb.transform.position;
                            fb.m_BaseRotation = fb.transform.localEulerAngles;
                            fb.m_BaseScale = fb.transform.localScale;

                            fb.m_TrueBasePosition = fb.transform.position;
                            fb.m_TrueBaseRotation = fb.transform.localEulerAngles;
                            fb.m_TrueBaseScale = fb.transform.localScale;

                            // Only the first object carrying this record id is placed.
                            break;
                        }
                    }
                }
            }
        }
        // change position
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            // Second pass: original furniture moved by type 2 records and added objects from type
            // 1 records are taken from their base pose to the stored current position and
            // rotation.
            if (m_ModificationList[i].state != 2)
            {
                if (m_ModificationList[i].modificationType == 2 || m_ModificationList[i].modificationType == 1)
                {
                    for (int j = 0; j < ObjectManager.instance.m_ObjectsInfo.Count; j++)
                    {
                        FurnitureBehaviour fb = ObjectManager.instance.m_ObjectsInfo[j];
                        // Matches an added object by the record's own id, or an original piece by
                        // furnitureID. The furnitureID != 0 test stops a record without a
                        // furniture from matching every piece whose id is 0. There is no break, so
                        // every matching object is repositioned.
                        if (fb.m_AddedObjectModificationElectrique.id == m_ModificationList[i].id
                            || (fb.m_FurnitureInfo.id == m_ModificationList[i].furnitureID && m_ModificationList[i].furnitureID != 0 ))
                        {
                            fb.transform.localPosition = new Vector3(
                                m_ModificationList[i].currentPositionX,
                                m_ModificationList[i].currentPositionY,
                                m_ModificationList[i].currentPositionZ);
                            fb.transform.localEulerAngles = new Vector3(
                                m_ModificationList[i].rotationX,
                                m_ModificationList[i].rotationY,
                                m_ModificationList[i].rotationZ);
                            
                            // The base fields are overwritten with the current pose, while the
                            // true base values set in pass one are kept.
                            fb.m_BasePosition = fb.transform.position;
                            fb.m_BaseRotation = fb.transform.localEulerAngles;
                            fb.m_BaseScale = fb.transform.localScale;

                            // StickOnSurface receives the position pushed out by a fiftieth of the
                            // forward vector and the reverse forward as the direction. For
                            // example, a forward of (0,0,1) gives a 0.02 offset along z. The
                            // object's movable type and its position relative to the partitions
                            // are then recomputed.
                            fb.GetComponent<MovementBehaviour>().StickOnSurface(fb.transform.localPosition + (fb.transform.forward / 50), -(fb.transform.forward));
                            fb.GetComponent<MovementBehaviour>().DefineMovableType(false);
                            fb.GetComponent<MovementBehaviour>().CalculateLocalByCloison();
                            
                        }
                    }
                }
            }
        }
        // change object
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            // Third pass: every type 3 record triggers one server lookup of currentObjectID for
            // each matching scene object. The model swap is awaited before the loop continues.
            if (m_ModificationList[i].state != 2)
            {
                if (m_ModificationList[i].modificationType == 3)
                {
                    for (int k = 0; k < ObjectManager.instance.m_ObjectsInfo.Count; k++)
                    {
                        // An added object is matched through addedModificationID, which holds its
                        // add record's id. An original piece is matched through furnitureID. Zero
                        // ids never match.
                        if ((ObjectManager.instance.m_ObjectsInfo[k].m_AddedObjectModificationElectrique.id == m_ModificationList[i].addedModificationID && m_ModificationList[i].addedModificationID != 0)
                            || (ObjectManager.instance.m_ObjectsInfo[k].m_FurnitureInfo.id == m_ModificationList[i].furnitureID && m_ModificationList[i].furnitureID != 0))
                        {
                            WWWForm form = new WWWForm();
                            // The new model's id is sent as a string under the same wantedId key
                            // used for the record list.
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
                                // Wrapped the same way as the record list, because the object
                                // endpoint also answers with a bare array.
                                ListObjectDIVE listObjectChange = JsonUtility.FromJson<ListObjectDIVE>("{\"listObject\":" + www.downloadHandler.text + "}");

                                // Only the first object of the reply is loaded, so the reply is
                                // expected to hold at least one entry.
                                ObjectDIVE objToLoad = listObjectChange.listObject[0];
                                objToLoad.GenerateArray();

                                // The swap is awaited so that a later record for the same piece
                                // applies on top of this model. The price is recomputed after
                                // every swap.
                                yield return StartCoroutine(ObjectManager.instance.m_ObjectsInfo[k].ChangeModel(objToLoad));
                                UpdateModificationPriceTotal();
                            }
                        }
                    }
                }
            }
        }

        // add link 
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].state != 2)
            {
                // Fourth pass: link records store their targets as slash-separated id lists.
                // linkedObject holds furniture ids and linkedAdded holds add record ids. For
                // example, "12/40/" splits into "12" and "40", and RemoveEmptyEntries drops the
                // empty part after the trailing slash.
                if (m_ModificationList[i].modificationType == 4) // on cree le lien de pile et on l'applique au debut
                {
                    char[] separateur = { '/' };
                    string[] furnitureObjectId = m_ModificationList[i].linkedObject.Split(separateur,StringSplitOptions.RemoveEmptyEntries);
                    string[] modObjectId = m_ModificationList[i].linkedAdded.Split(separateur, StringSplitOptions.RemoveEmptyEntries);
                    // The loop has no break, so when several objects match, the last one becomes
                    // the owner of the links.
                    FurnitureBehaviour actualFB = null;
                    for (int j = 0; j < ObjectManager.instance.m_ObjectsInfo.Count; j++)
                    {
                        if ((ObjectManager.instance.m_ObjectsInfo[j].m_AddedObjectModificationElectrique.id == m_ModificationList[i].addedModificationID && m_ModificationList[i].addedModificationID != 0)
                            || (ObjectManager.instance.m_ObjectsInfo[j].m_FurnitureInfo.id == m_ModificationList[i].furnitureID && m_ModificationList[i].furnitureID != 0))
                        {
                            actualFB = ObjectManager.instance.m_ObjectsInfo[j];
                        }
                    }
                    // Targets are appended to the owner's m_TempLinked without clearing it first.
                    // Each id is parsed with int.Parse inside the object loop, so a non-numeric
                    // entry throws there.
                    if (actualFB != null)
                    {
                        for (int j = 0; j < ObjectManager.instance.m_ObjectsInfo.Count; j++)
                        {
                            for (int k = 0; k < furnitureObjectId.Length; k++)
                            {
                                if (ObjectManager.instance.m_ObjectsInfo[j].m_FurnitureInfo.id == int.Parse(furnitureObjectId[k]))
                                {
                                    actualFB.m_TempLinked.Add(ObjectManager.instance.m_ObjectsInfo[j]);
                                }
                            }
                            for (int k = 0; k < modObjectId.Length; k++)
                            {
                                if (ObjectManager.instance.m_ObjectsInfo[j].m_AddedObjectModificationElectrique.id == int.Parse(modObjectId[k]))
                                {
                                    actualFB.m_TempLinked.Add(ObjectManager.instance.m_ObjectsInfo[j]);
                                }
                            }
                        }
                    }
                }
            }
        }

        // ajout label
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].state != 2)
            {
                if (m_ModificationList[i].modificationType == 5)
                {
                    // Fifth pass: finds the label whose id equals idLabelVolet, then the closest
                    // furniture of types 262 or 263 within the 10000 limit. That furniture's
                    // children are replaced by a catalogue model.
                    LabelComponent actualLC = null;
                    for (int j = 0; j < ObjectManager.instance.m_ElectriqueLabel.Count; j++)
                    {
                        if (ObjectManager.instance.m_ElectriqueLabel[j].m_Label.id == m_ModificationList[i].idLabelVolet)
                        {
                            actualLC = ObjectManager.instance.m_ElectriqueLabel[j];
                            break;
                        }
                    }
                    if (actualLC != null)
                    {
                        int[] MIVATIXConf = { 262, 263 }; // id du type selon le fichier origineXML.xml
                        FurnitureBehaviour actualFB = ObjectManager.instance.GetClosestFurnitureOfTypes(actualLC.gameObject, MIVATIXConf, 10000);
                        if (actualFB != null)
                        {
                            elronor.Tools.DeleteChildren(actualFB.gameObject);
                            // For a label whose surfaceList contains "_SEJO_", both catalogue
                            // lists are used; otherwise only the interrupteur list is used. Each
                            // list is checked for at least one entry before element 0 is taken.
                            // The ChangeModel coroutines are started without waiting, so they run
                            // concurrently with the rest of the replay.
                            if (actualLC.m_Label.surfaceList.Contains("_SEJO_"))
                            {
                                if (MIVATIXManager.instance.m_Catalogue.m_ObjListManivelleManoeuvre.Count > 0)
                                    StartCoroutine(actualFB.ChangeModel(MIVATIXManager.instance.m_Catalogue.m_ObjListManivelleManoeuvre[0], null, false));
                                if (MIVATIXManager.instance.m_Catalogue.m_ObjListInterrupteurManoeuvre.Count > 0)
                                    StartCoroutine(actualFB.ChangeModel(MIVATIXManager.instance.m_Catalogue.m_ObjListInterrupteurManoeuvre[0], null, false));
                            }
                            else
                            {
                                if (MIVATIXManager.instance.m_Catalogue.m_ObjListInterrupteurManoeuvre.Count > 0)
                                    StartCoroutine(actualFB.ChangeModel(MIVATIXManager.instance.m_Catalogue.m_ObjListInterrupteurManoeuvre[0], null, false));
                            }
                        }

                    }
                }
            }
        }

        // The lists are rebuilt after the replay, so they include the objects created by type 1
        // records.
        GetElecListes();

        // Both price texts are reset to +0 in the apartment currency. UpdateModificationPriceTotal
        // then recomputes the total, sends it and refreshes the display.
        m_MyProjectTextPrice.text = "+0 " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        m_MyProjectPricePortrait.text = "+0 " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        UpdateModificationPriceTotal();
        yield return 0;
    }

    /// <summary>
    /// Update DB with current modification
    /// </summary>
    /// <param name="toUpdate">Modification to update</param>
    /// <param name="callback">Event to trigger the end of the method</param>
    public IEnumerator UpdateElectricityModification(ModificationElectrique toUpdate, Action callback = null)
    {
        // BaseUpdateModification runs first. The record is then set to state 0 before serialising,
        // so every write marks it as pending again and HaveModificationToSend returns true.
        base.BaseUpdateModification();
        WWWForm form = new WWWForm();

        toUpdate.state = 0; // 0 en cours a envoyer // 1 envoyer // 2 appliquer

        // The whole record goes as a single JSON string under the key "data". JsonUtility
        // serialises the public fields of the same instance the caller holds.
        form.AddField("data", JsonUtility.ToJson(toUpdate));
        Debug.Log("ADD MODIFICATION ELECTRIQUE");
        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UpdateMIVATIXElectriquePhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The reply is a number. A non-zero value is the id of a newly inserted record and is
            // written into this instance, so any furniture holding the same reference in
            // m_AddedObjectModificationElectrique sees it too. A reply of 0 leaves the id as it
            // was. A non-numeric reply makes int.Parse throw, which ends the coroutine before the
            // price update and the callback.
            if (int.Parse(www.downloadHandler.text) != 0) // si le retour est different de 0, c'était un ajout
            {
                toUpdate.id = int.Parse(www.downloadHandler.text);
            }
            UpdateModificationPriceTotal();
            // The callback runs only on success and only after the id is set. The add branch of
            // AddElectricityModification relies on this to give its follow-up record the server
            // id.
            callback?.Invoke();
        }
    }

    /// <summary>
    /// Request for DB deletion
    /// </summary>
    /// <param name="toDelete">Modification to delete</param>
    public IEnumerator DeleteElectricityModificationRequest(ModificationElectrique toDelete)
    {
        WWWForm form = new WWWForm();
        // Both the record id and its modification type are posted.
        form.AddField("toDelete", toDelete.id);
        form.AddField("type", toDelete.modificationType);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_DeleteMIVATIXElectriquePhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The record leaves the local list only after the server confirms. On error it stays,
            // and its price keeps counting in the total.
            m_ModificationList.Remove(toDelete);
            UpdateModificationPriceTotal();
            // The on-screen list is rebuilt only when the electrical project panel is the one last
            // opened.
            if (CanvasManager.instance.lastProjectOpen == m_TypeMIVATIX)
                CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
        }
    }
    #endregion

    /// <summary>
    /// Add modification
    /// </summary>
    /// <param name="furniture">linked object</param>
    /// <param name="type">type of modification</param>
    /// <param name="label">linked label</param>
    public void AddElectricityModification(FurnitureBehaviour furniture, int type, LabelComponent label = null)
    {
        // The lists are rebuilt first, so they match the current scene. The branches below are
        // separate if statements, each chosen by comparing type with a TypeModification value.
        GetElecListes();
        ModificationElectrique electricity = null;
        // Add: the record's base and current values are both the object's present world position
        // and local rotation. It is linked to the furniture through
        // m_AddedObjectModificationElectrique and sent with id 0, so the server inserts it.
        if (type == (int)TypeModification.Add) // ajouter une prise
        {
            electricity = new ModificationElectrique();
            electricity.id = 0;
            electricity.idMIVATIXElectrique = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
            electricity.modificationType = type;
            electricity.baseObjectID = furniture.m_ObjectInfo.id;
            electricity.currentObjectID = furniture.m_ObjectInfo.id;
            electricity.furnitureID = 0;
            electricity.addedModificationID = 0;
            electricity.basePositionX = furniture.gameObject.transform.position.x;
            electricity.basePositionY = furniture.gameObject.transform.position.y;
            electricity.basePositionZ = furniture.gameObject.transform.position.z;
            electricity.currentPositionX = furniture.gameObject.transform.position.x;
            electricity.currentPositionY = furniture.gameObject.transform.position.y;
            electricity.currentPositionZ = furniture.gameObject.transform.position.z;
            electricity.base_rotation_x = furniture.gameObject.transform.localEulerAngles.x;
            electricity.base_rotation_y = furniture.gameObject.transform.localEulerAngles.y;
            electricity.base_rotation_z = furniture.gameObject.transform.localEulerAngles.z;
            electricity.rotationX = furniture.gameObject.transform.localEulerAngles.x;
            electricity.rotationY = furniture.gameObject.transform.localEulerAngles.y;
            electricity.rotationZ = furniture.gameObject.transform.localEulerAngles.z;
            electricity.linkedObject = "";
            electricity.linkedAdded = "";
            electricity.idLabelVolet = 0;
            electricity.voletEnable = 0;
            electricity.state = 0;

            // The price and placement are computed from the object as it stands now. GetModifPrice
            // looks up the add price by the object's working list name.
            electricity.modif_price = GetModifPrice(furniture, null, type);
            electricity.emplacement = GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward, false, false);
            m_ModificationList.Add(electricity);
            // The furniture keeps the same instance that was just added to the list, so when the
            // reply sets the id, the furniture's link carries it too.
            furniture.m_AddedObjectModificationElectrique = m_ModificationList[m_ModificationList.Count - 1];
            // The follow-up Modify record is built only in the callback, after the add request
            // succeeds, because it needs the added record's server id as addedModificationID. If
            // the request fails, no Modify record is made.
            StartCoroutine(UpdateElectricityModification(electricity, callback : () =>
            {
                ModificationElectrique modification = null;
                modification = new ModificationElectrique();
                modification.id = 0;
                modification.idMIVATIXElectrique = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
                modification.modificationType = (int)TypeModification.Modify;
                modification.baseObjectID = furniture.m_BaseObjectInfo.id; // base
                modification.currentObjectID = furniture.m_ObjectInfo.id; // new
                // By now the reply has normally set the id, so addedModificationID is used. If the
                // server answered 0, the id is still 0 and furnitureID is used instead.
                if (furniture.m_AddedObjectModificationElectrique.id != 0)
                {
                    modification.furnitureID = 0;
                    modification.addedModificationID = furniture.m_AddedObjectModificationElectrique.id;
                }
                else
                {
                    modification.furnitureID = furniture.m_FurnitureInfo.id; // visible
                    modification.addedModificationID = 0;
                }
                modification.basePositionX = 0;
                modification.basePositionY = 0;
                modification.basePositionZ = 0;
                modification.currentPositionX = 0;
                modification.currentPositionY = 0;
                modification.currentPositionZ = 0;
                modification.linkedObject = "";
                modification.linkedAdded = "";
                modification.idLabelVolet = 0;
                modification.voletEnable = 0;
                modification.state = 0;

                modification.modif_price = GetModifPrice(furniture, null, (int)TypeModification.Modify);
                modification.emplacement = GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward, false, false);

                m_ModificationList.Add(modification);
                StartCoroutine(UpdateElectricityModification(modification));
            }));
        }
        if (type == (int)TypeModification.Move) // move
        {
            // Move has three cases. An original piece with no move record gets a new one. An added
            // object updates its own add record instead of getting a move record. An existing move
            // record is updated, or deleted when the piece is back at its base.
            electricity = GetExistingModificationByType((TypeModification)type, furniture, null);
            ModificationElectrique addedMod = null;

            if (electricity == null && furniture.m_AddedObjectModificationElectrique.id == 0)
            {
                electricity = new ModificationElectrique();
                electricity.id = 0;
                electricity.idMIVATIXElectrique = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
                electricity.modificationType = type;
                electricity.baseObjectID = 0;
                electricity.currentObjectID = 0;
                if (furniture.m_AddedObjectModificationElectrique.id != 0)
                {
                    electricity.furnitureID = 0;
                    electricity.addedModificationID = furniture.m_AddedObjectModificationElectrique.id;
                }
                else
                {
                    electricity.furnitureID = furniture.m_FurnitureInfo.id;
                    electricity.addedModificationID = 0;
                }
                // The base values come from the true base pose, so the record keeps the piece's
                // first location across any number of moves.
                electricity.basePositionX = furniture.m_TrueBasePosition.x;
                electricity.basePositionY = furniture.m_TrueBasePosition.y;
                electricity.basePositionZ = furniture.m_TrueBasePosition.z;
                electricity.currentPositionX = furniture.gameObject.transform.position.x;
                electricity.currentPositionY = furniture.gameObject.transform.position.y;
                electricity.currentPositionZ = furniture.gameObject.transform.position.z;
                electricity.base_rotation_x = furniture.m_TrueBaseRotation.x;
                electricity.base_rotation_y = furniture.m_TrueBaseRotation.y;
                electricity.base_rotation_z = furniture.m_TrueBaseRotation.z;
                electricity.rotationX = furniture.gameObject.transform.localEulerAngles.x;
                electricity.rotationY = furniture.gameObject.transform.localEulerAngles.y;
                electricity.rotationZ = furniture.gameObject.transform.localEulerAngles.z;
                electricity.linkedObject = "";
                electricity.linkedAdded = "";
                electricity.idLabelVolet = 0;
                electricity.voletEnable = 0;
                electricity.state = 0;

                // The move price is looked up by working list name and stored on the record, and
                // it is counted in the total from then on.
                electricity.modif_price = GetModifPrice(furniture, null, type);
                electricity.emplacement = GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward, false, false);

                m_ModificationList.Add(electricity);
                StartCoroutine(UpdateElectricityModification(electricity));
            }
            else if (furniture.m_AddedObjectModificationElectrique.id != 0)
            {
                // For an added object only the current position is copied into its add record; the
                // stored rotation stays as it was. The record is then re-sent.
                addedMod = furniture.m_AddedObjectModificationElectrique;
                addedMod.currentPositionX = furniture.gameObject.transform.position.x;
                addedMod.currentPositionY = furniture.gameObject.transform.position.y;
                addedMod.currentPositionZ = furniture.gameObject.transform.position.z;
                StartCoroutine(UpdateElectricityModification(addedMod));
            }
            else if (electricity != null)
            {
                electricity.currentPositionX = furniture.gameObject.transform.position.x;
                electricity.currentPositionY = furniture.gameObject.transform.position.y;
                electricity.currentPositionZ = furniture.gameObject.transform.position.z;
                electricity.rotationX = furniture.gameObject.transform.localEulerAngles.x;
                electricity.rotationY = furniture.gameObject.transform.localEulerAngles.y;
                electricity.rotationZ = furniture.gameObject.transform.localEulerAngles.z;
                electricity.modif_price = GetModifPrice(furniture, null, type);
                // A piece moved back to exactly its base coordinates loses its move record. The
                // test is exact float equality, so, for example, an x of 1.0001 against a base of
                // 1.0 keeps the record.
                if (electricity.currentPositionX == electricity.basePositionX &&
                    electricity.currentPositionY == electricity.basePositionY &&
                    electricity.currentPositionZ == electricity.basePositionZ)
                {
                    DeleteElectricityModification(furniture, type);
                }
                else
                {
                    StartCoroutine(UpdateElectricityModification(electricity));
                }
            }
            // The position relative to the partitions is recomputed in every move case, including
            // the one that deletes the record.
            furniture.GetComponent<MovementBehaviour>().CalculateLocalByCloison();
        }
        if (type == (int)TypeModification.Modify) // change model
        {
            // Modify: a new record holds the base model id and the chosen model id with zeroed
            // positions. For an existing record both ids are refreshed. When they match again (for
            // example base 15 and current 15), the record is deleted instead of re-sent.
            electricity = GetExistingModificationByType((TypeModification)type, furniture, null);
            if (electricity == null)
            {
                electricity = new ModificationElectrique();
                electricity.id = 0;
                electricity.idMIVATIXElectrique = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
                electricity.modificationType = type;
                electricity.baseObjectID = furniture.m_BaseObjectInfo.id; // base
                electricity.currentObjectID = furniture.m_ObjectInfo.id; // new
                if (furniture.m_AddedObjectModificationElectrique.id != 0)
                {
                    electricity.furnitureID = 0;
                    electricity.addedModificationID = furniture.m_AddedObjectModificationElectrique.id;
                }
                else
                {
                    electricity.furnitureID = furniture.m_FurnitureInfo.id; // visible
                    electricity.addedModificationID = 0;
                }
                electricity.basePositionX = 0;
                electricity.basePositionY = 0;
                electricity.basePositionZ = 0;
                electricity.currentPositionX = 0;
                electricity.currentPositionY = 0;
                electricity.currentPositionZ = 0;
                electricity.linkedObject = "";
                electricity.linkedAdded = "";
                electricity.idLabelVolet = 0;
                electricity.voletEnable = 0;
                electricity.state = 0;

                electricity.modif_price = GetModifPrice(furniture, null, type);
                electricity.emplacement = GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward, false, false);

                m_ModificationList.Add(electricity);
                StartCoroutine(UpdateElectricityModification(electricity));
            }
            else if (electricity != null)
            {
                electricity.baseObjectID = furniture.m_BaseObjectInfo.id; // base
                electricity.currentObjectID = furniture.m_ObjectInfo.id; // new
                electricity.modif_price = GetModifPrice(furniture, null, type);
                if (electricity.baseObjectID != electricity.currentObjectID)
                {
                    StartCoroutine(UpdateElectricityModification(electricity));
                }
                else
                {
                    DeleteElectricityModification(furniture, type);
                }
            }
        }
        // LinkLampe: both id strings are rebuilt from m_TempLinked on every call, so the stored
        // lists mirror the current links. An added object is written by its add record id into
        // linkedAdded, and an original piece by its furnitureID into linkedObject. For example,
        // links to furniture 7 and added record 31 give furni "7/" and added "31/". An entry with
        // both ids at 0 is skipped.
        if (type == (int)TypeModification.LinkLampe) // link lampe to interrupt or prise
        {
            electricity = GetExistingModificationByType((TypeModification)type, furniture, null);
            string added = "";
            string furni = "";
            for (int i = 0; i < furniture.m_TempLinked.Count; i++)
            {
                if (furniture.m_TempLinked[i].m_AddedObjectModificationElectrique.id != 0)
                {
                    added += furniture.m_TempLinked[i].m_AddedObjectModificationElectrique.id.ToString() + "/";
                }
                else if (furniture.m_TempLinked[i].m_FurnitureInfo.id != 0)
                {
                    furni += furniture.m_TempLinked[i].m_FurnitureInfo.id.ToString() + "/";
                }
            }
            if (electricity == null)
            {
                electricity = new ModificationElectrique();
                electricity.id = 0;
                electricity.idMIVATIXElectrique = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
                electricity.modificationType = type;
                electricity.baseObjectID = 0;
                electricity.currentObjectID = 0;
                if (furniture.m_AddedObjectModificationElectrique.id != 0)
                {
                    electricity.furnitureID = 0;
                    electricity.addedModificationID = furniture.m_AddedObjectModificationElectrique.id;
                }
                else
                {
                    electricity.furnitureID = furniture.m_FurnitureInfo.id;
                    electricity.addedModificationID = 0;
                }
                electricity.basePositionX = 0;
                electricity.basePositionY = 0;
                electricity.basePositionZ = 0;
                electricity.currentPositionX = 0;
                electricity.currentPositionY = 0;
                electricity.currentPositionZ = 0;
                electricity.rotationX = 0;
                electricity.rotationY = 0;
                electricity.rotationZ = 0;
                electricity.linkedObject = furni;
                electricity.linkedAdded = added;
                electricity.idLabelVolet = 0;
                electricity.voletEnable = 0;
                electricity.state = 0;
                // A link always has price 0 through GetModifPrice, so a link record adds nothing
                // to the total.
                electricity.modif_price = GetModifPrice(furniture, null, (int)TypeModification.LinkLampe);
                electricity.emplacement = GetModifEmplacement(furniture.gameObject.transform.position, furniture.gameObject.transform.forward, false, false);

                m_ModificationList.Add(electricity);
                StartCoroutine(UpdateElectricityModification(electricity));
            }
            else if (electricity != null)
            {
                electricity.linkedObject = furni;
                electricity.linkedAdded = added;
                electricity.modif_price = GetModifPrice(furniture, null, type);
                
                StartCoroutine(UpdateElectricityModification(electricity));
            }
        }
        // Runs only when a label is given. The record is keyed by idLabelVolet with voletEnable
        // set to 1, and it carries no furniture, added object or position.
        if (type == (int)TypeModification.AddLabelVolet && label != null) // AddLabelVolet
        {
            electricity = GetExistingModificationByType((TypeModification)type, null, label);
            if (electricity == null)
            {
                electricity = new ModificationElectrique();
                electricity.id = 0;
                electricity.idMIVATIXElectrique = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
                electricity.modificationType = type;
                electricity.baseObjectID = 0;
                electricity.currentObjectID = 0;
                electricity.furnitureID = 0;
                electricity.addedModificationID = 0;
                electricity.basePositionX = 0;
                electricity.basePositionY = 0;
                electricity.basePositionZ = 0;
                electricity.currentPositionX = 0;
                electricity.currentPositionY = 0;
                electricity.currentPositionZ = 0;
                electricity.rotationX = 0;
                electricity.rotationY = 0;
                electricity.rotationZ = 0;
                electricity.linkedObject = "";
                electricity.linkedAdded = "";
                electricity.idLabelVolet = label.m_Label.id;
                electricity.voletEnable = 1;
                electricity.state = 0;

                electricity.modif_price = GetModifPrice(null, label, type);
                // The label's own position and forward are used, with the first flag set to true,
                // unlike every furniture branch.
                electricity.emplacement = GetModifEmplacement(label.gameObject.transform.position, label.gameObject.transform.forward, true, false);

                m_ModificationList.Add(electricity);
                StartCoroutine(UpdateElectricityModification(electricity));

                // Only a new label record changes the scene: the nearest furniture of type 262 or
                // 263 within 10000 has its children removed and receives a catalogue model, by the
                // same rule as the fifth replay pass. An existing record only refreshes its fields
                // and its price.
                int[] MIVATIXConf = { 262, 263 }; // id du type selon le fichier origineXML.xml
                FurnitureBehaviour actualFB = ObjectManager.instance.GetClosestFurnitureOfTypes(label.gameObject, MIVATIXConf, 10000);
                if (actualFB != null)
                {
                    elronor.Tools.DeleteChildren(actualFB.gameObject);

                    if(label.m_Label.surfaceList.Contains("_SEJO_"))
                    {
                        
                        if (MIVATIXManager.instance.m_Catalogue.m_ObjListManivelleManoeuvre.Count > 0)
                            StartCoroutine(actualFB.ChangeModel(MIVATIXManager.instance.m_Catalogue.m_ObjListManivelleManoeuvre[0], null, false));
                        if (MIVATIXManager.instance.m_Catalogue.m_ObjListInterrupteurManoeuvre.Count > 0)
                            StartCoroutine(actualFB.ChangeModel(MIVATIXManager.instance.m_Catalogue.m_ObjListInterrupteurManoeuvre[0], null, false));
                    }
                    else
                    {
                        if (MIVATIXManager.instance.m_Catalogue.m_ObjListInterrupteurManoeuvre.Count > 0)
                            StartCoroutine(actualFB.ChangeModel(MIVATIXManager.instance.m_Catalogue.m_ObjListInterrupteurManoeuvre[0], null, false));
                    }
                }
            }
            else
            {
                electricity.idLabelVolet = label.m_Label.id;
                electricity.voletEnable = 1;
                electricity.modif_price = GetModifPrice(null, label, type);
                StartCoroutine(UpdateElectricityModification(electricity));
            }
        }
    }

    /// <summary>
    /// Delete modification
    /// </summary>
    /// <param name="furniture">linked object</param>
    /// <param name="type">type of modification</param>
    /// <param name="label">linked label</param>
    public void DeleteElectricityModification(FurnitureBehaviour furniture, int type, LabelComponent label = null)
    {
        ModificationElectrique electricity = null;
        // Deleting an added object removes every record tied to it, not just the add record.
        // GetExistingModification collects the add record itself and every record that names it
        // through addedModificationID, and a delete request is sent for each.
        if (type == (int)TypeModification.Add) // supprimer une prise
        {
            electricity = GetExistingModificationByType((TypeModification)type, furniture, null);
            if (electricity != null)
            {
                var e = GetExistingModification(furniture);
                for (int i = 0; i < e.Count; i++)
                {
                    // Before a link record is deleted, any other piece whose m_TempLinked holds
                    // this furniture drops it. That piece's own link record is then rewritten, or
                    // deleted if nothing is left, through the LinkLampe branch of this method.
                    if (e[i].modificationType == (int)TypeModification.LinkLampe)
                    {
                        // trouver les objets a qui on a un lien d'existence
                        for (int j = 0; j < ObjectManager.instance.m_ObjectsInfo.Count; j++)
                        {
                            FurnitureBehaviour objInfo = ObjectManager.instance.m_ObjectsInfo[j];
                            for (int k = 0; k < m_ModificationList.Count; k++)
                            {
                                if (objInfo.m_TempLinked.Count != 0)
                                {
                                    if (m_ModificationList[k].addedModificationID == objInfo.m_AddedObjectModificationElectrique.id || m_ModificationList[k].furnitureID == objInfo.m_FurnitureInfo.id)
                                    {
                                        // The piece is removed from the list before the recursive
                                        // call, so the recursion rebuilds the id strings without
                                        // it.
                                        if (objInfo.m_TempLinked.Contains(furniture) == true)
                                        {
                                            objInfo.m_TempLinked.Remove(furniture);
                                            DeleteElectricityModification(objInfo, (int)TypeModification.LinkLampe);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Each request removes its record from m_ModificationList only after its
                    // reply. The collected list e is separate, so those removals don't disturb
                    // this loop.
                    StartCoroutine(DeleteElectricityModificationRequest(e[i]));
                }
            }
        }
        if (type == (int)TypeModification.Move) // supprimer la position
        {
            electricity = GetExistingModificationByType((TypeModification)type, furniture, null);
            if (electricity != null)
            {
                StartCoroutine(DeleteElectricityModificationRequest(electricity));
            }
            else if (furniture.m_AddedObjectModificationElectrique.id != 0)
            {
                ModificationElectrique addedMod = furniture.m_AddedObjectModificationElectrique;
                addedMod.currentPositionX = addedMod.basePositionX;
                addedMod.currentPositionY = addedMod.basePositionY;
                addedMod.currentPositionZ = addedMod.basePositionZ;
                addedMod.rotationX = addedMod.base_rotation_x;
                addedMod.rotationY = addedMod.base_rotation_y;
                addedMod.rotationZ = addedMod.base_rotation_z;

                StartCoroutine(UpdateElectricityModification(addedMod));
            }
        }
        if (type == (int)TypeModification.Modify) // supprimer le changement de modele
        {
            electricity = GetExistingModificationByType((TypeModification)type, furniture, null);
            if (electricity != null)
            {
                StartCoroutine(DeleteElectricityModificationRequest(electricity));
            }
        }
        if (type == (int)TypeModification.LinkLampe) // supprimer le lien entre prise et lampe
        {
            // The caller is expected to have already removed the link from m_TempLinked. The id
            // strings are rebuilt from what remains. An empty result with an existing record
            // deletes that record and returns early, skipping the state update at the end.
            electricity = GetExistingModificationByType((TypeModification)type, furniture, null);

            string added = "";
            string furni = "";
            for (int i = 0; i < furniture.m_TempLinked.Count; i++)
            {
                if (furniture.m_TempLinked[i].m_AddedObjectModificationElectrique.id != 0)
                {
                    added += furniture.m_TempLinked[i].m_AddedObjectModificationElectrique.id.ToString() + "/";
                }
                else if (furniture.m_TempLinked[i].m_FurnitureInfo.id != 0)
                {
                    furni += furniture.m_TempLinked[i].m_FurnitureInfo.id.ToString() + "/";
                }
            }
            if (added == "" && furni == "" && electricity != null)
            {
                StartCoroutine(DeleteElectricityModificationRequest(electricity));
                return;
            }
            else
            {
                // When no link record exists, nothing is sent.
                if(electricity != null)
                {
                    electricity.linkedObject = furni;
                    electricity.linkedAdded = added;
                    StartCoroutine(UpdateElectricityModification(electricity));
                }
            }
        }
        // Deleting a label record reverts the nearest furniture of type 262 or 263 within 10000 to
        // the first manivelle model, whatever the label's surface. The interrupteur model is not
        // used here.
        if (type == (int)TypeModification.AddLabelVolet) // supprimer ajout label
        {
            electricity = GetExistingModificationByType((TypeModification)type, null, label);
            if (electricity != null)
            {
                StartCoroutine(DeleteElectricityModificationRequest(electricity));
                int[] MIVATIXConf = { 262, 263 }; // id du type selon le fichier origineXML.xml
                FurnitureBehaviour actualFB = ObjectManager.instance.GetClosestFurnitureOfTypes(label.gameObject, MIVATIXConf, 10000);
                if (actualFB != null)
                {
                    elronor.Tools.DeleteChildren(actualFB.gameObject);
                    if (MIVATIXManager.instance.m_Catalogue.m_ObjListManivelleManoeuvre.Count > 0)
                        StartCoroutine(actualFB.ChangeModel(MIVATIXManager.instance.m_Catalogue.m_ObjListManivelleManoeuvre[0], null, false));
                }
            }
        }
        // Every path except the emptied link case ends here. The path calls UpdateMIVATIXState for
        // the displayed apartment's mivatix_id, with 0 as its first and third arguments.
        StartCoroutine(UpdateMIVATIXState(0, ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, 0));
        return;
    }

    /// <summary>
    /// Get existing modifications by type
    /// </summary>
    /// <param name="furniture">linked furniture</param>
    /// <param name="label">linked label</param>
    public List<ModificationElectrique> GetExistingModification(FurnitureBehaviour furniture = null, LabelComponent label = null)
    {
        // No type filter is applied. Matching on the furniture's add record id collects both that
        // record itself (by id) and the records pointing at it (by addedModificationID). A record
        // that passes more than one test is added once per test it passes, so the result can hold
        // duplicates.
        List<ModificationElectrique> returnByType = new List<ModificationElectrique>();
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (furniture != null && furniture.m_AddedObjectModificationElectrique.id != 0)
            {
                if (m_ModificationList[i].addedModificationID == furniture.m_AddedObjectModificationElectrique.id ||
                    m_ModificationList[i].id == furniture.m_AddedObjectModificationElectrique.id)
                {
                    returnByType.Add(m_ModificationList[i]);
                }
            }
            if (furniture != null && m_ModificationList[i].furnitureID != 0 && m_ModificationList[i].furnitureID == furniture.m_FurnitureInfo.id)
            {
                returnByType.Add(m_ModificationList[i]);
            }
            if (label != null && label.m_Label.id == m_ModificationList[i].idLabelVolet)
            {
                returnByType.Add(m_ModificationList[i]);
            }
        }
        return returnByType;
    }

    /// <summary>
    /// Get modification by type
    /// </summary>
    /// <param name="type">Modification type</param>
    /// <param name="furniture">linked furniture</param>
    /// <param name="label">linked label</param>
    public ModificationElectrique GetExistingModificationByType(TypeModification type, FurnitureBehaviour furniture = null, LabelComponent label = null)
    {
        // Returns the first record of the given type whose furniture add record id, furnitureID or
        // label id matches, tested in that order. Filtering by type first means the Add record
        // (whose own id is the add record id) is found for Add, while a Modify record pointing at
        // the same object through addedModificationID is found for Modify. Returns null when
        // nothing matches.
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (m_ModificationList[i].modificationType == (int)type)
            {
                if (furniture != null && furniture.m_AddedObjectModificationElectrique.id != 0 && (m_ModificationList[i].id == furniture.m_AddedObjectModificationElectrique.id
                    || m_ModificationList[i].addedModificationID == furniture.m_AddedObjectModificationElectrique.id))
                    return m_ModificationList[i];
                if (furniture != null && m_ModificationList[i].furnitureID != 0 && m_ModificationList[i].furnitureID == furniture.m_FurnitureInfo.id)
                    return m_ModificationList[i];
                if (label != null && label.m_Label.id == m_ModificationList[i].idLabelVolet)
                    return m_ModificationList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Get furniture or added element linked by modification
    /// </summary>
    /// <param name="mod">Modification referencing the furniture</param>
    public FurnitureBehaviour GetFurnitureLinked(ModificationElectrique mod)
    {
        // Tries furnitureID, then addedModificationID. A record with neither is matched by its own
        // id against each object's add record id, which is how an add record resolves to the
        // object it created. The first object in m_ObjectsInfo order wins.
        for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
        {
            if (mod.furnitureID != 0 && mod.furnitureID == ObjectManager.instance.m_ObjectsInfo[i].m_FurnitureInfo.id)
            {
                return ObjectManager.instance.m_ObjectsInfo[i];
            }
            else if (mod.addedModificationID != 0 && mod.addedModificationID == ObjectManager.instance.m_ObjectsInfo[i].m_AddedObjectModificationElectrique.id)
            {
                return ObjectManager.instance.m_ObjectsInfo[i];
            }
            else if (mod.addedModificationID == 0 && mod.furnitureID == 0 && mod.id == ObjectManager.instance.m_ObjectsInfo[i].m_AddedObjectModificationElectrique.id)
            {
                return ObjectManager.instance.m_ObjectsInfo[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Get label linked by modification
    /// </summary>
    /// <param name="mod">Modification referencing the label</param>
    public LabelComponent GetLabelLinked(ModificationElectrique mod)
    {
        // Returns the first label whose id equals idLabelVolet, or null.
        for (int i = 0; i < ObjectManager.instance.m_ElectriqueLabel.Count; i++)
        {
            if (ObjectManager.instance.m_ElectriqueLabel[i].m_Label.id == mod.idLabelVolet)
            {
                return ObjectManager.instance.m_ElectriqueLabel[i];
            }
        }
        return null;
    }

    #region Modification Menu
    /// <summary>
    /// Update the menu with every item avalaible
    /// </summary>
    /// <param name="caller">Object selected</param>
    public void PopulateModificationElectricMenu(FurnitureBehaviour caller)
    {
        // With no working list for the caller, the method returns before the popup is shown or
        // cleared.
        List<ObjectDIVE> List = MIVATIXManager.instance.GetWorkingList(caller);
        if (List == null)
            return;
        CanvasManager.instance.m_ElectriqueModifierPopup.SetActive(true);
        CanvasManager.instance.ToggleGeneralMenuElectric(true, false);

        GameObject parent = CanvasManager.instance.m_ElectriqueModifierPopup;
        // The old menu content is removed before the title, list and separator prefabs are
        // instantiated under the popup, in that order.
        elronor.Tools.DeleteChildren(parent, 2);

        GameObject title = GameObject.Instantiate(CanvasManager.instance.m_LabelTitlePrefab, parent.transform);
        GameObject list = GameObject.Instantiate(CanvasManager.instance.m_LabelListPrefab, parent.transform);
        GameObject line = GameObject.Instantiate(CanvasManager.instance.m_LabelLINEPrefab, parent.transform);
        // The tablet layout gives the list 430 and its first child 380 in height; other layouts
        // use 860 and 700. The widths are kept as they were.
        if (LoadingManager.instance.m_IsTablet)
        {
            RectTransform rectListeOuvrante = list.transform as RectTransform;
            RectTransform childRect = list.transform.GetChild(0).transform as RectTransform;
            rectListeOuvrante.sizeDelta = new Vector3(rectListeOuvrante.sizeDelta.x, 430);
            childRect.sizeDelta = new Vector3(childRect.sizeDelta.x,380);
        }
        else
        {
            RectTransform rectListeOuvrante = list.transform as RectTransform;
            RectTransform childRect = list.transform.GetChild(0).transform as RectTransform;
            rectListeOuvrante.sizeDelta = new Vector3(rectListeOuvrante.sizeDelta.x, 860);
            childRect.sizeDelta = new Vector3(childRect.sizeDelta.x, 700);
        }

        TypeMaterialManager tmm = title.GetComponent<TypeMaterialManager>();
        tmm.m_TypeName.text = MIVATIXManager.instance.GetWorkingListName(caller);
        // A click on the title toggles the list. The arrow turns to 90 degrees when the list is
        // open and to -90 when it is closed.
        title.GetComponent<Button>().onClick.AddListener(() =>
        {
            list.SetActive(!list.activeSelf);
            if (list.activeSelf)
                ((RectTransform)tmm.m_Arrow.rectTransform).localEulerAngles = new Vector3(0f, 0f, 90f);
            else
                ((RectTransform)tmm.m_Arrow.rectTransform).localEulerAngles = new Vector3(0f, 0f, -90f);
        });

        // The second child of the list holds the action buttons. Its first child confirms: it
        // records a Modify for the caller and opens the propagation panel, which reads the
        // selection set by ChangeLinkedObject.
        list.transform.GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            // The instance is fetched by the "electrique" tag, so the button acts on whichever
            // instance is registered under that tag.
            MIVATIXElectrique elec = MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique;
            elec.AddElectricityModification(caller, (int)TypeModification.Modify);
            elec.TogglePropagationPanel(true);
            CanvasManager.instance.m_ElectriqueModifierPopup.SetActive(false);
        });

        list.transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
        {
            // The model is swapped back only when a base model exists, but the Modify record is
            // deleted in either case.
            if (caller.m_BaseObjectInfo != null) // si on reset juste le fb
                StartCoroutine(caller.ChangeModel(caller.m_BaseObjectInfo));
            MIVATIXElectrique elec = (MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique);
            elec.DeleteElectricityModification(caller, (int)TypeModification.Modify);
            CanvasManager.instance.m_ElectriqueModifierPopup.SetActive(false);
            CanvasManager.instance.ToggleGeneralMenuElectric(true, true);
        });

        // The shared entry list is cleared, so it holds only the entries built below for this
        // caller.
        MIVATIXManager.instance.m_ObjectListIteration.Clear();

        for (int i = 0; i < List.Count; i++)
        {
            RectTransform contentList = list.transform.GetChild(0).GetComponent<ScrollRect>().content;

            GameObject newItem = Instantiate(CanvasManager.instance.m_ObjectIterationPrefab, contentList);
            ObjectListIteration objIte = newItem.GetComponent<ObjectListIteration>();
            MIVATIXManager.instance.m_ObjectListIteration.Add(objIte);
            objIte.m_LinkedGameObject = caller;
            objIte.m_LinkedObject = List[i];
            // The icon loads asynchronously and its sprite is set in the callback. objIte is a new
            // local on each pass, so each callback fills its own entry.
            StartCoroutine(MaterialManager.instance.LoadImage(List[i].icon, (sprite) => { objIte.m_Appercu.sprite = sprite; }));
            objIte.m_MaterialName.text = List[i].name;
            // A null maker or detail is shown as an empty string.
            objIte.m_MaterialMaker.text = List[i].maker == null ? "" : List[i].maker;
            objIte.m_MaterialDetail.text = List[i].detail == null ? "" : List[i].detail;
            objIte.m_MaterialReference.text = "Reference : " + List[i].reference;
            // The entry whose id equals the caller's current model is checked; every other entry
            // is unchecked.
            if (List[i].id == caller.m_ObjectInfo.id)
                objIte.Check();
            else
            {
                objIte.UnCheck();
            }

            // The price is cast to int before formatting, which truncates it: 49.9 is shown as 49.
            objIte.m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)List[i].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
        }
    }
    #endregion

    /// <summary>
    /// Get modification price by type
    /// </summary>
    /// <param name="actualFB">Linked furniture</param>
    /// <param name="actualLC">Linked label</param>
    /// <param name="type">modification type</param>
    public float GetModifPrice(FurnitureBehaviour actualFB, LabelComponent actualLC, int type)
    {
        // Only Add and Move read the phase price table, keyed by the working list name. A name not
        // listed falls through to break and gives 0. Modify charges the current model's own price,
        // links cost 0, and a label with type AddLabelVolet costs the manager's ajoutVolet price.
        // Any other case returns 0.
        if (actualFB != null)
        {
            // Prices come from family phase 0 at its current step. Each GetPrice result's
            // SellingPrice is returned as it is.
            Phase phase = LoadFile.m_ProgramInfo.FamilyPhase(0);
            int currentStep = phase.GetPhaseStep();
            switch (type)
            {
                case (int)TypeModification.Add:
                    // Each name maps to a fixed price index, and the match is exact string
                    // equality, so a name differing in case or accents gets no price.
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise de courant")
                        return phase.GetPrice(21, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise TV")
                        return phase.GetPrice(24, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise RJ45")
                        return phase.GetPrice(23, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise USB")
                        return phase.GetPrice(25, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise exterieur")
                        return phase.GetPrice(40, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise speciale")
                        return phase.GetPrice(32, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Interrupteur")
                        return phase.GetPrice(22, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Plafonnier")
                        return phase.GetPrice(27, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Applique Murale")
                        return phase.GetPrice(26, currentStep).SellingPrice;
                    break;
                case (int)TypeModification.Move:
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise de courant")
                    {
                        Debug.Log(phase);
                        Debug.Log(phase.GetPrice(1, currentStep));
                        Debug.Log(phase.GetPrice(1, currentStep).SellingPrice);
                        return phase.GetPrice(1, currentStep).SellingPrice;
                    }
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise TV")
                        return phase.GetPrice(4, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise RJ45")
                        return phase.GetPrice(3, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise USB")
                        return phase.GetPrice(5, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise exterieur")
                        return phase.GetPrice(20, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Prise speciale")
                        return phase.GetPrice(12, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Interrupteur")
                        return phase.GetPrice(2, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Plafonnier")
                        return phase.GetPrice(42, currentStep).SellingPrice;
                    if (MIVATIXManager.instance.GetWorkingListName(actualFB) == "Applique Murale")
                        return phase.GetPrice(6, currentStep).SellingPrice;
                    break;
                case (int)TypeModification.Modify:
                    // The current model's price is charged in full; the base model's price is not
                    // subtracted.
                    return actualFB.m_ObjectInfo.price;
                case (int)TypeModification.LinkLampe:
                    return 0;
            }
        }
        if (actualLC != null && type == (int)TypeModification.AddLabelVolet)
            return MIVATIXManager.instance.m_Prices.ajoutVolet;
        return 0;
    }
    public override void UpdateModificationPriceTotal()
    {
        // Records with state 2 add nothing; all the others add their stored modif_price, and then
        // the manager's global price for this type is added. For example, records at 120 (state
        // 0), 80 (state 1) and 50 (state 2) plus a global 30 give 230.
        float updatedPrice = 0;
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            updatedPrice += m_ModificationList[i].state != 2 ? m_ModificationList[i].modif_price : 0;
        }
        updatedPrice += MIVATIXManager.instance.GlobalGetPriceByType(m_MIVATIXType);
        m_TotalPrice = updatedPrice;
        // The total is sent to the server, then the displayed price, the overall project total and
        // the modification list are refreshed. This runs after every successful update, delete or
        // replayed model swap.
        StartCoroutine(base.UpdateMIVATIXPrice(0,
               ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id, m_TotalPrice));
        UpdateDisplayedPrice();
        CanvasManager.instance.UpdateTotalMIVATIXPrice();
        CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
    }

    /// <summary>
    /// Change the visibility of the labels depending on the state of the MIVATIX
    /// </summary>
    public void UpdateLabelVisibility()
    {
        // The electrical labels are shown exactly while the mode is active.
        CanvasManager.instance.SetLabelChildRendererActive(CanvasManager.instance.m_LabelElectrique.transform, isActivate);
    }

    /// <summary>
    /// Get carateristique of furniture selected
    /// </summary>
    /// <param name="caller">The furniture calling the method</param>
    public void ChangeLinkedObject(FurnitureBehaviour caller)
    {
        // Stores the new and base models of the selected piece for propagation and clears the
        // other kind's selection. A piece of neither type leaves all four fields unchanged.
        if(GetElecPart(caller.m_ObjectInfo) == 237)
        {
            m_LastPriseSelected = caller.m_ObjectInfo;
            m_LastPriseOldSelected = caller.m_BaseObjectInfo;
            m_LastInterrupteurSelected = null;
        }
        else if(GetElecPart(caller.m_ObjectInfo) == 238)
        {
            m_LastInterrupteurSelected = caller.m_ObjectInfo;
            m_LastInterrupteurOldSelected = caller.m_BaseObjectInfo;
            m_LastPriseSelected = null;
        }
    }

    /// <summary>
    /// Get elec information
    /// </summary>
    /// <param name="obj">object to compare</param>
    public int GetElecPart(ObjectDIVE obj)
    {
        // Type 237 is tested first, so an object listing both 237 and 238 returns 237. An object
        // with neither returns 0.
        if (obj.m_TypeID.Contains(237))
            return 237; // prise de courant
        else if (obj.m_TypeID.Contains(238))
            return 238; // interrupteur
        return 0;

    }

    /// <summary>
    /// Toogle the panel to propagate modifications
    /// </summary>
    /// <param name="setActive">If is activate</param>
    public void TogglePropagationPanel(bool setActive)
    {
        // The shown price is the new model's price times the number of pieces whose current model
        // is still the old one. For example, three matching sockets with a new model at 25 give
        // 75. If neither selection is set, or both are, the message is left as it was and the
        // price shows 0.
        if (setActive)
        {
            float totalPrice = 0;
            if (m_LastInterrupteurSelected == null && m_LastPriseSelected != null)
            {
                for (int i = 0; i < m_PriseListe.Count; i++)
                {
                    if (m_PriseListe[i].m_ObjectInfo.id == m_LastPriseOldSelected.id)
                        totalPrice += m_LastPriseSelected.price;
                }
                CanvasManager.instance.m_PropagateElecText.text = "Voulez-vous appliquer votre modification a toutes les prises identiques ?";
            }
            else if (m_LastInterrupteurSelected != null && m_LastPriseSelected == null)
            {
                for (int i = 0; i < m_InterrupteurListe.Count; i++)
                {
                    if (m_InterrupteurListe[i].m_ObjectInfo.id == m_LastInterrupteurOldSelected.id)
                        totalPrice += m_LastInterrupteurSelected.price;
                }
                CanvasManager.instance.m_PropagateElecText.text = "Voulez-vous appliquer votre modification a tous les interrupteurs identiques ?";
            }
            // The total is truncated to an int before formatting and is followed by the apartment
            // currency.
            CanvasManager.instance.m_PropagateElecPrice.text = "Prix des modifications : \n " + CanvasManager.FormatNumber((int)totalPrice) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;

            CanvasManager.instance.m_PropagateElecPanel.SetActive(true);
        }
        else
        {
            CanvasManager.instance.m_PropagateElecPanel.SetActive(false);
            CanvasManager.instance.ToggleGeneralMenuElectric(true,true);
        }
    }

    /// <summary>
    /// Gives the new model to every listed piece that still carries the old model. The Modify
    /// record is created only in ChangeModel's completion callback, so it reads the piece's updated
    /// model id.
    /// </summary>
    public void PropagateElecChangeToAll()
    {
        int propagateCount = 0;
        if (m_LastInterrupteurSelected == null && m_LastPriseSelected != null)
        {
            for (int i = 0; i < m_PriseListe.Count; i++)
            {
                if (m_PriseListe[i].m_ObjectInfo.id == m_LastPriseOldSelected.id)
                {
                    // prise is declared inside the loop, so each callback captures its own piece
                    // rather than the last one.
                    FurnitureBehaviour prise = m_PriseListe[i];
                    StartCoroutine(prise.ChangeModel(m_LastPriseSelected, () =>
                    {
                        AddElectricityModification(prise, (int)TypeModification.Modify);
                        prise.ApplyOkayMaterial();
                    }));
                    propagateCount++;
                }
            }
            return;
        }
        else if (m_LastInterrupteurSelected != null && m_LastPriseSelected == null)
        {
            for (int i = 0; i < m_InterrupteurListe.Count; i++)
            {
                if (m_InterrupteurListe[i].m_ObjectInfo.id == m_LastInterrupteurOldSelected.id)
                {
                    FurnitureBehaviour interrupteur = m_InterrupteurListe[i];
                    StartCoroutine(interrupteur.ChangeModel(m_LastInterrupteurSelected, () =>
                    {
                        AddElectricityModification(interrupteur, (int)TypeModification.Modify);
                        interrupteur.ApplyOkayMaterial();
                    }));
                    propagateCount++;
                }
            }
        }
    }

    /// <summary>
    /// Returns true if any record names the piece by furnitureID or addedModificationID. A piece's
    /// add record alone, which only its own id ties to the piece, does not count.
    /// </summary>
    public override bool FurnitureExist(FurnitureBehaviour furni)
    {
        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            if (furni.m_FurnitureInfo.id != 0)
            {
                if (m_ModificationList[i].furnitureID == furni.m_FurnitureInfo.id)
                    return true;
            }
            if (furni.m_AddedObjectModificationElectrique.id != 0)
            {
                if (m_ModificationList[i].addedModificationID == furni.m_AddedObjectModificationElectrique.id)
                    return true;
            }

        }
        return false;
    }

    /// <summary>
    /// Copies every record into a new list, whatever its state and whatever type is passed in. Each
    /// ModificationElectrique is added as a ModificationMIVATIX.
    /// </summary>
    public override List<ModificationMIVATIX> GetMivatixModifications(TypeMIVATIX _typeMivatix)
    {
        var returnValue = new List<ModificationMIVATIX>();

        for (int i = 0; i < m_ModificationList.Count; i++)
        {
            returnValue.Add(m_ModificationList[i]);
        }
        return returnValue;
    }
}
