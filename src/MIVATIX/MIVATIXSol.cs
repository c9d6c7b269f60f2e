/*
 * Handles floor-covering choices for the displayed apartment's MIVATIX record. Everything works on
 * m_ModificationList, the local copy of the floor modifications. GetModificationList fills it from
 * the server, UpdateLabelModification and DeleteSolModificationRequest change it once the server
 * answers, and UpdateModificationPriceTotal sums it for the price display. ResetMIVATIX clears it
 * first, because the fetch appends to the list rather than replacing it. Floor labels are shown
 * only while the category is open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using elronor;

public class MIVATIXSol : MIVATIXParent
{
    public List<ModificationSol> m_ModificationList = new List<ModificationSol>();
    readonly string m_ReadMIVATIXSolPhp = "library/phps/unity/MIVATIX/GetSolModifications.php";
    readonly string m_UpdateMIVATIXSolPhp = "library/phps/unity/MIVATIX/UpdateSolModification.php";
    readonly string m_DeleteMIVATIXSolPhp = "library/phps/unity/MIVATIX/DeleteSolModification.php";
    /// <summary>
    /// Child count of the floor label parent as of the last check. Because it starts at 0, the
    /// first frame that has labels also refreshes their visibility.
    /// </summary>
    int lastCount = 0;

    public override void Start()
    {
        m_TypeMIVATIX = TypeMIVATIX.Sol;
        m_MIVATIXType = "sol";
        base.Start();
    }

    public override void Update()
    {
        // Checks every frame whether floor labels have been added or removed, so that new labels
        // follow the open or closed state too.
        int t_Count = CanvasManager.instance.m_LabelSol.transform.childCount;

        if (lastCount != t_Count)
        {
            UpdateLabelVisibility();
            lastCount = t_Count;
        }
    }

    public override void OnReadyMIVATIX()
    {
        base.OnReadyMIVATIX();
        CanvasManager.instance.m_SolButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    public override void OnSendMIVATIX()
    {
        base.OnSendMIVATIX();
        CanvasManager.instance.m_SolButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    /// <summary>
    /// Acts as a toggle: a second call closes the category. The isActivate flag keeps the base open
    /// and close calls from running twice.
    /// </summary>
    public override void OpenMIVATIX()
    {
        if (!isActivate)
        {
            base.OpenMIVATIX();
            isActivate = true;
            UpdateMIVATIXIcon();
            UpdateLabelVisibility();
            FocusOnClosestElement(CanvasManager.instance.m_LabelSol.transform);
        }
        else
        {
            CloseMIVATIX();
        }
    }

    public override void CloseMIVATIX()
    {
        if (isActivate)
        {
            base.CloseMIVATIX();
            isActivate = false;
            UpdateMIVATIXIcon();
            UpdateLabelVisibility();
        }
    }

    /// <summary>
    /// Any local modification still in state 0 (pending) means there is something to send.
    /// Otherwise the manager's global floor state decides.
    /// </summary>
    public override bool HaveModificationToSend()
    {
        for (int t_Index = 0; t_Index < m_ModificationList.Count; ++t_Index)
        {
            if (m_ModificationList[t_Index].state == 0)
                return true;
        }
        return MIVATIXManager.instance.CheckGlobalModState(m_MIVATIXType);
    }

    public override void ResetMIVATIX()
    {
        m_ModificationList.Clear();
        isReadyToUse = false;
        base.ResetMIVATIX();
    }

    public override int GetCountModification()
    {
        // Local entries are counted when there are any. The base count is used only while the list
        // is empty.
        if (m_ModificationList.Count > 0)
            return m_ModificationList.Count;
        return base.GetCountModification();
    }

    public override IEnumerator GetModificationList()
    {
        base.GetModificationList();

        // The shown price is reset to +0 before the fetch, so a failed request or an empty answer
        // leaves +0 on screen.
        m_MyProjectTextPrice.text = "+" + 0 + " ";
        m_MyProjectPricePortrait.text = "+" + 0 + " ";

        WWWForm t_WWWForm = new WWWForm();
        t_WWWForm.AddField("wantedId", ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id);
        UnityWebRequest t_WWW = UnityWebRequest.Post(LoadingManager.root + m_ReadMIVATIXSolPhp, t_WWWForm);
        t_WWW.downloadHandler = new DownloadHandlerBuffer();
        yield return t_WWW.SendWebRequest();

        if (t_WWW.isNetworkError || t_WWW.isHttpError)
        {
            Debug.Log(t_WWW.error);
        }
        else
        {
            // The server returns a bare JSON array, which JsonUtility cannot parse at top level,
            // so it is wrapped in an object whose sol_modifs field matches the wrapper class.
            ListModificationSol t_List = JsonUtility.FromJson<ListModificationSol>("{\"sol_modifs\":" + t_WWW.downloadHandler.text + "}");
            m_ModificationList.AddRange(t_List.sol_modifs);

            // With an empty answer the total is not recalculated or posted.
            if (t_List.sol_modifs.Length != 0)
                UpdateModificationPriceTotal();
        }
    }

    /// <summary>
    /// Enregistre le revetement choisi pour l'etiquette de sol : prix au m2 par la surface, piece sous l'etiquette
    /// </summary>
    public override IEnumerator UpdateLabelModification(LabelComponent label, bool toDelete = false)
    {
        // Deleting only sends a request when a local entry exists for this label. The request runs
        // as its own coroutine, and yield break skips the base call at the end.
        if (toDelete)
        {
            ModificationSol t_Existing = GetModification(label.m_Label.id);
            if (t_Existing != null)
                StartCoroutine(DeleteSolModificationRequest(t_Existing));
            yield break;
        }

        int t_Mivatix_id = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
        DiveMaterial t_Material = label.m_AllMaterialMap[label.m_CurrentIndex].matInfo;
        // The cost is the price per unit of surface times the label's surface. For example, 30 per
        // m2 on 12.5 m2 gives 375.
        float t_ModifPrice = t_Material.price * label.m_Label.surface;
        string t_Emplacement = GetModifEmplacement(label.gameObject.transform.position, label.gameObject.transform.forward, true, false);

        BaseUpdateModification();

        WWWForm t_WWWForm = new WWWForm();
        t_WWWForm.AddField("idMIVATIXSol", t_Mivatix_id);
        t_WWWForm.AddField("idLabelSol", label.m_Label.id);
        t_WWWForm.AddField("idMaterial", t_Material.id);
        // ToString follows the current culture, which may write 375,5. Replacing the comma sends
        // 375.5.
        t_WWWForm.AddField("modif_price", t_ModifPrice.ToString().Replace(",", "."));
        t_WWWForm.AddField("emplacement", t_Emplacement);

        UnityWebRequest t_WWW = UnityWebRequest.Post(LoadingManager.root + m_UpdateMIVATIXSolPhp, t_WWWForm);
        t_WWW.downloadHandler = new DownloadHandlerBuffer();
        yield return t_WWW.SendWebRequest();

        if (t_WWW.isNetworkError || t_WWW.isHttpError)
        {
            Debug.Log(t_WWW.error);
        }
        else
        {
            //"0" : la modification existait, on la met a jour localement ; sinon on la cree avec l'id recu
            ModificationSol t_Modification = GetModification(label.m_Label.id);
            // If the answer is "0" but no local entry matches the label, nothing is updated
            // locally, yet the list, total and state calls below still run.
            if (t_WWW.downloadHandler.text != "0")
            {
                t_Modification = new ModificationSol();
                t_Modification.id = int.Parse(t_WWW.downloadHandler.text);
                t_Modification.mivatix_id = t_Mivatix_id;
                t_Modification.label_id = label.m_Label.id;
                t_Modification.labelName = label.m_Label.name;
                t_Modification.surface = label.m_Label.surface;
                t_Modification.emplacement = t_Emplacement;
                m_ModificationList.Add(t_Modification);
            }
            if (t_Modification != null)
            {
                t_Modification.idMaterial = t_Material.id;
                t_Modification.price = t_Material.price;
                t_Modification.modif_price = t_ModifPrice;
                // State 0 marks the entry as pending, so HaveModificationToSend reports it and the
                // total includes it.
                t_Modification.state = 0;
            }

            CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
            UpdateModificationPriceTotal();
            StartCoroutine(UpdateMIVATIXState((int)TypeMIVATIX.Sol, t_Mivatix_id, 0));
        }

        yield return base.UpdateLabelModification(label);
    }

    public IEnumerator DeleteSolModificationRequest(ModificationSol toDelete)
    {
        WWWForm t_WWWForm = new WWWForm();
        t_WWWForm.AddField("toDelete", toDelete.id);
        UnityWebRequest t_WWW = UnityWebRequest.Post(LoadingManager.root + m_DeleteMIVATIXSolPhp, t_WWWForm);
        t_WWW.downloadHandler = new DownloadHandlerBuffer();
        yield return t_WWW.SendWebRequest();

        if (t_WWW.isNetworkError || t_WWW.isHttpError)
        {
            Debug.Log(t_WWW.error);
        }
        else
        {
            // The entry leaves the local list only after the server confirms the delete, so a
            // failed request keeps it in the total.
            m_ModificationList.Remove(toDelete);
            UpdateModificationPriceTotal();

            // The modification list panel is rebuilt only when this category's project panel is
            // the one open.
            if (CanvasManager.instance.lastProjectOpen == m_TypeMIVATIX)
                CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);

            StartCoroutine(UpdateMIVATIXState((int)TypeMIVATIX.Sol, (ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement]).mivatix_id, 0));
        }
    }

    public override int GetIdMaterialOfModification(LabelComponent label)
    {
        ModificationSol t_Modification = GetModification(label.m_Label.id);
        return t_Modification != null ? t_Modification.idMaterial : base.GetIdMaterialOfModification(label);
    }

    public override void UpdateModificationPriceTotal()
    {
        float t_Price = 0.0f;

        for (int t_Index = 0; t_Index < m_ModificationList.Count; ++t_Index)
        {
            // Entries in state 2 are left out. For example, 100, 200 (state 2) and 50 give 150,
            // before the global floor price is added.
            t_Price += (m_ModificationList[t_Index].state != 2 ? m_ModificationList[t_Index].modif_price : 0.0f);
        }

        t_Price += MIVATIXManager.instance.GlobalGetPriceByType(m_MIVATIXType);
        m_TotalPrice = t_Price;

        // Every recalculation also posts the new total to the server.
        StartCoroutine(UpdateMIVATIXPrice((int)TypeMIVATIX.Sol, (ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement]).mivatix_id, m_TotalPrice));
        UpdateDisplayedPrice();
        CanvasManager.instance.UpdateTotalMIVATIXPrice();
        CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
    }

    public void UpdateLabelVisibility()
    {
        CanvasManager.instance.SetLabelChildRendererActive(CanvasManager.instance.m_LabelSol.transform, isActivate);
    }

    public override bool FurnitureExist(FurnitureBehaviour furni)
    {
        // Floor modifications never involve furniture.
        return false;
    }

    public ModificationSol GetModification(int labelId)
    {
        // Returns the first entry for the label, or null when there is none.
        return m_ModificationList.Find(mod => mod.label_id == labelId);
    }

    public override List<ModificationMIVATIX> GetMivatixModifications(TypeMIVATIX _typeMivatix)
    {
        // Returns a new list typed as the base class, so callers can change it without touching
        // m_ModificationList. The type argument is ignored.
        return new List<ModificationMIVATIX>(m_ModificationList);
    }
}
