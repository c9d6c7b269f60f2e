/*
 * Handles the options category. The apartment's saved choices are fetched from the server into
 * m_ModificationList, and PopulatePopupOption builds one toggle per option in
 * MIVATIXManager.m_Options, ticked when a saved choice has the same custom_id. Ticking a toggle
 * posts a new choice and stores the returned id; unticking posts a delete for the choice linked to
 * that element. This keeps the list and each element's m_ActualModif in step. The popup opens only
 * once the list has loaded, and SendMail asks the server to mail the selection when it is not
 * empty.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using elronor;

public class MIVATIXOptions : MIVATIXParent
{
    /// <summary>
    /// Saved choices for this apartment. Filled by GetModificationList, appended to by
    /// UpdateModification, trimmed by DeleteModificationRequest and cleared by ResetMIVATIX.
    /// </summary>
    public List<ModificationOption> m_ModificationList = new List<ModificationOption>();

    // MODIF
    readonly string m_GetCustomPhp = "library/phps/unity/MIVATIX/GetCustomModifications.php";
    readonly string m_UpdateCustomPhp = "library/phps/unity/MIVATIX/UpdateCustomModification.php";
    readonly string m_DeleteCustomPhp = "library/phps/unity/MIVATIX/DeleteCustomModification.php";

    // MAIL
    readonly string m_SendMailRequest = "library/phps/unity/MIVATIX/SendCustomMail.php";

    public int typeToSelect = -1;

    private int lastCount = 0;
    private bool firstLoad = true;

    /// <summary>
    /// Sets the type and key itself and registers in the Options slot without calling the base
    /// Start, so no list load begins here; ResetMIVATIX starts one through the base class.
    /// </summary>
    public override void Start()
    {
        m_TypeMIVATIX = TypeMIVATIX.Options; 
        m_MIVATIXType = "option";
        MIVATIXManager.instance.m_MIVATIXList[(int)TypeMIVATIX.Options] = this;
    }

    public override void Update() //appelé à chaque frame
    {
    }

    /// <summary>
    /// Marks the date valid, which lets SendRequestOfModification pass its first check, and
    /// switches the option button to its active, dated and enabled state.
    /// </summary>
    public override void OnReadyMIVATIX()
    {
        base.OnReadyMIVATIX();
        isDateValid = true;
        CanvasManager.instance.m_OptionButton.GetComponent<ButtonInteractive>().SetMivatixActive(true);
        CanvasManager.instance.m_OptionButton.GetComponent<ButtonInteractive>().SetMivatixDate(true);
        CanvasManager.instance.m_OptionButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    public override void OnSendMIVATIX()
    {
        base.OnSendMIVATIX();
        CanvasManager.instance.m_OptionButton.GetComponent<ButtonInteractive>().SetMivatixActive(true);
        CanvasManager.instance.m_OptionButton.GetComponent<ButtonInteractive>().SetMivatixDate(true);
        CanvasManager.instance.m_OptionButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    /// <summary>
    /// Acts as a toggle: it does nothing until the list has loaded, opens when closed and closes
    /// when open.
    /// </summary>
    public override void OpenMIVATIX() //Affiche les menus et descriptions dans l'UI des MIVATIX
    {
        if(!isReadyToUse)
        {
            return;
        }
        if (!isActivate)
        {
            base.OpenMIVATIX();

            isActivate = true;

            UpdateMIVATIXIcon();
            CanvasManager.instance.m_OptionPopup.SetActive(true);
        }
        else
        {
            CloseMIVATIX();
        }
    }
    public override void CloseMIVATIX() //Repasse l'UI sur null, aucun menu ouvert
    {
        // Closing is refused while the open flag is off or while any snap-to-wall is active in
        // ObjectManager, so the popup can stay open after a close request.
        if (isActivate && !ObjectManager.instance.IsASnapToWallActivate())
        {
            base.CloseMIVATIX();

            isActivate = false;

            UpdateMIVATIXIcon();
            CanvasManager.instance.m_OptionPopup.SetActive(false);
        }
    }

    /// <summary>
    /// The list is cleared before the base reload because GetModificationList appends to it.
    /// </summary>
    public override void ResetMIVATIX()
    {
        m_ModificationList.Clear();
        base.ResetMIVATIX();
    }

    /// <summary>
    /// Equivalent to returning the list count, since the base fallback is 0.
    /// </summary>
    public override int GetCountModification()
    {
        if (m_ModificationList.Count > 0)
        {
            return m_ModificationList.Count;
        }
        return base.GetCountModification();
    }

    public override IEnumerator GetModificationList()
    {
        base.GetModificationList();

        WWWForm newForm = new WWWForm();
        newForm.AddField("program_id", LoadFile.idProgram);
        newForm.AddField("appart_id", LoadFile.idAppartement);
        // Posts the program and apartment ids; the answer is expected to be a JSON array of
        // ModificationOption records.
        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_GetCustomPhp, newForm))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                // JsonUtility cannot read a top-level array, so the array is wrapped as the value
                // of option_modifs, matching the field name in ListModificationOption.
                var fixJson = "{\"option_modifs\":" + www.downloadHandler.text + "}";
                ListModificationOption list = JsonUtility.FromJson<ListModificationOption>(fixJson);
                for (int i = 0; i < list.option_modifs.Length; i++)
                {
                    m_ModificationList.Add(list.option_modifs[i]);
                }
                // afficher rapidement les options
                PopulatePopupOption();
                // Readiness is set only after the popup is built. On a request error neither
                // happens, and OpenMIVATIX stays a no-op.
                isReadyToUse = true;
            }
        }
        yield return 0;
    }

    public void PopulatePopupOption()
    {
        elronor.Tools.ClearChildrens(CanvasManager.instance.m_OptionContent.transform);

        // Creates one prefab instance per manager option, in m_Options order, after the old
        // instances are cleared.
        for(int i = 0; i < MIVATIXManager.instance.m_Options.Length; i++)
        {
            var newOpt = Instantiate(CanvasManager.instance.m_OptionPrefab, CanvasManager.instance.m_OptionContent.transform);

            OptionElement opt = newOpt.GetComponent<OptionElement>();
            opt.m_CurrentOption = MIVATIXManager.instance.m_Options[i];
            opt.m_Context.text = MIVATIXManager.instance.m_Options[i].context;
            // The initial state is set before the listener is attached, so ticking saved choices
            // here sends no requests.
            opt.m_Toggle.isOn = false;

            // The first saved choice with a matching custom_id is linked to the element, which
            // later lets unticking delete it.
            for(int j = 0; j < m_ModificationList.Count; j++)
            {
                if(m_ModificationList[j].custom_id == MIVATIXManager.instance.m_Options[i].id)
                {
                    opt.m_Toggle.isOn = true;
                    opt.m_ActualModif = m_ModificationList[j];
                    break;
                }
            }

            opt.m_Toggle.onValueChanged.RemoveAllListeners();
            opt.m_Toggle.onValueChanged.AddListener(delegate (bool isOn)
            {
                if (isOn)
                {
                    // New choices carry id 0; UpdateModification replaces it with the id the
                    // server returns.
                    ModificationOption newModif = new ModificationOption();
                    newModif.id = 0;
                    newModif.custom_id = opt.m_CurrentOption.id;
                    newModif.user_id = ClientManager.instance.m_Client.id;
                    newModif.promoteur_id = LoadFile.idPromoteur;
                    newModif.program_id = LoadFile.idProgram;
                    newModif.appart_id = LoadFile.idAppartement;

                    StartCoroutine(UpdateModification(newModif, opt));
                }
                else if (opt.m_ActualModif != null)
                {
                    StartCoroutine(DeleteModificationRequest(opt.m_ActualModif, opt));
                }
            });
        }
    }

    public override IEnumerator ApplyModification()
    {
        yield return 0;
    }

    /// <summary>
    /// Logs the client activity, then posts the choice as JSON. On success, the choice is linked to
    /// the element and appended to the list.
    /// </summary>
    public IEnumerator UpdateModification(ModificationOption toUpdate, OptionElement elm)
    {
        BaseUpdateModification();
        WWWForm newForm = new WWWForm();
        newForm.AddField("data", JsonUtility.ToJson(toUpdate));
        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UpdateCustomPhp, newForm))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                // The answer must parse as an integer: a non-zero value becomes the id and 0 keeps
                // the current one. A non-numeric answer makes int.Parse throw, which ends the
                // coroutine before the list or element is updated.
                if(int.Parse(www.downloadHandler.text) != 0)
                {
                    toUpdate.id = int.Parse(www.downloadHandler.text);
                }
                elm.m_ActualModif = toUpdate;
                m_ModificationList.Add(toUpdate);
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Posts only the choice's id. On success it removes that same instance from the list and
    /// unlinks it from the element; on error both keep it.
    /// </summary>
    public IEnumerator DeleteModificationRequest(ModificationOption toDelete, OptionElement elm)
    {
        WWWForm newForm = new WWWForm();
        newForm.AddField("toDelete", toDelete.id);
        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_DeleteCustomPhp, newForm))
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
                elm.m_ActualModif = null;
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Requests the mail only when at least one choice is saved, but closes the popup in every
    /// case.
    /// </summary>
    public void SendMail()
    {
        if(m_ModificationList.Count > 0)
        {
            StartCoroutine(SendMailRequest());
        }
        CloseMIVATIX();
    }

    /// <summary>
    /// Posts the apartment id and the client's user id; the server answer is only logged.
    /// </summary>
    public IEnumerator SendMailRequest()
    {
        WWWForm newForm = new WWWForm();
        newForm.AddField("id", LoadFile.idAppartement);
        newForm.AddField("user_id", ClientManager.instance.m_Client.id);
        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_SendMailRequest, newForm))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("mail send" + www.downloadHandler.text);
            }
        }
        yield return 0;
    }
    public void AddModification(FurnitureBehaviour furniture, int type)
    {
        
    }

    public void DeleteModification(FurnitureBehaviour furniture, int type)
    {
       
    }

    public ModificationMIVATIX GetExistingModificationByType(int type, FurnitureBehaviour furniture)
    {
      return null;
    }

    public FurnitureBehaviour GetFurnitureLinked(ModificationMIVATIX mod)
    {
        return null;
    }

    public float GetModifPrice(FurnitureBehaviour actualFB, int type)
    {
        return 0f;
    }

    public override void UpdateModificationPriceTotal()
    {
    }

    public void PopulateModificationMenu(FurnitureBehaviour caller)
    {

    }

    public void LockUnusedCategorie()
    {
        
    }

    public override List<ModificationMIVATIX> GetMivatixModifications(TypeMIVATIX _typeMivatix)
    {
        return new List<ModificationMIVATIX>();
    }
}
