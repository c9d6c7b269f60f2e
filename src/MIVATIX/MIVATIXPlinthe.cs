/*
 * Manages skirting-board modifications for the displayed apartment, following the same flow as the
 * paint type but with a flat price per label. Rows are loaded from a server script into
 * m_ModificationList. Each material change is posted and mirrored locally, and deletions also
 * reset the affected labels' material. Every change ends in UpdateModificationPriceTotal, which
 * totals the list plus the manager's global price for "plinthe", posts it and refreshes the
 * canvas. Open and close toggle isActivate and the renderers under the skirting label container,
 * which Update keeps in step as labels come and go.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using elronor;

public class MIVATIXPlinthe : MIVATIXParent
{
    /// <summary>
    /// Local mirror of the server rows, keyed by label_id. State 0 marks an entry still to send,
    /// and state 2 is excluded from the total.
    /// </summary>
    public List<ModificationPlinthe> m_ModificationList = new List<ModificationPlinthe>();
    /// <summary>
    /// These script paths are appended to LoadingManager.root when posting.
    /// </summary>
    readonly string m_ReadMIVATIXPlinthePhp = "library/phps/unity/MIVATIX/GetPlintheModifications.php";
    readonly string m_UpdateMIVATIXPlinthePhp = "library/phps/unity/MIVATIX/UpdatePlintheModification2.php";
    readonly string m_DeleteMIVATIXPlinthePhp = "library/phps/unity/MIVATIX/DeletePlintheModification.php";
    /// <summary>
    /// Child count of the skirting label container on the previous frame, used to reapply
    /// visibility only on change.
    /// </summary>
    int lastCount = 0;

    public override void Start()
    {
        m_TypeMIVATIX = TypeMIVATIX.Plin;
        // This string is the key for the manager's global price and pending-state lookups.
        m_MIVATIXType = "plinthe";
        base.Start();
    }

    public override void Update()
    {
        // Polled every frame so labels added later receive the current isActivate visibility.
        int t_Count = CanvasManager.instance.m_LabelPlinthe.transform.childCount;

        if (lastCount != t_Count)
        {
            UpdateLabelVisibility();
            lastCount = t_Count;
        }
    }

    public override void OnReadyMIVATIX()
    {
        base.OnReadyMIVATIX();

        CanvasManager.instance.m_PlintheButton.GetComponent<ButtonInteractive>().ActivateButton(true);

    }

    public override void OnSendMIVATIX()
    {
        base.OnSendMIVATIX();

        CanvasManager.instance.m_PlintheButton.GetComponent<ButtonInteractive>().ActivateButton(true);

    }

    public override void OpenMIVATIX()
    {
        // Toggle: a call while active closes instead.
        if (!isActivate)
        {

            base.OpenMIVATIX();
            isActivate = true;
            UpdateMIVATIXIcon();

            UpdateLabelVisibility();
            FocusOnClosestElement(CanvasManager.instance.m_LabelPlinthe.transform);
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

    public override bool HaveModificationToSend()
    {
        // Pending when any entry is in state 0, or when the manager reports a pending global
        // change for "plinthe".
        for (int t_Index = 0; t_Index < m_ModificationList.Count; ++t_Index)
        {
            if (m_ModificationList[t_Index].state == 0)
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

    public override int GetCountModification()
    {
        // An empty list defers to the base count.
        if (m_ModificationList.Count > 0)
        {
            return m_ModificationList.Count;
        }

        return base.GetCountModification(); 
    }

    public override IEnumerator GetModificationList()
    {     
        
        base.GetModificationList();
       

        // The displayed price shows +0 until rows arrive. It is recomputed only when at least one
        // row is returned.
        m_MyProjectTextPrice.text =  "+" + 0 + " ";
        m_MyProjectPricePortrait.text = "+" + 0 +" ";

        WWWForm t_WWWForm = new WWWForm();
        t_WWWForm.AddField("wantedId", ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id);
        UnityWebRequest t_WWW = UnityWebRequest.Post(LoadingManager.root + m_ReadMIVATIXPlinthePhp, t_WWWForm);
        t_WWW.downloadHandler = new DownloadHandlerBuffer();
        yield return t_WWW.SendWebRequest();

        if (t_WWW.isNetworkError || t_WWW.isHttpError)
        {
            Debug.Log(t_WWW.error);
        }
        else
        {
            // JsonUtility cannot read a top-level array, so the reply is wrapped under the
            // plinthe_modifs key that matches the wrapper field.
            ListModificationPlinthe t_ListModificationPlinthe = JsonUtility.FromJson<ListModificationPlinthe>("{\"plinthe_modifs\":" + t_WWW.downloadHandler.text + "}");

            // A null result or a null array ends the load without adding rows or touching prices.
            if (t_ListModificationPlinthe == null)
                yield break;

            if (t_ListModificationPlinthe.plinthe_modifs == null)
                yield break;

            for (int t_Index = 0; t_Index < t_ListModificationPlinthe.plinthe_modifs.Length; ++t_Index)
            {
                m_ModificationList.Add(t_ListModificationPlinthe.plinthe_modifs[t_Index]);
            }

            if (t_ListModificationPlinthe.plinthe_modifs.Length != 0)
            {
                UpdateModificationPriceTotal();
            }
        }
    }

    /// <summary>
    /// Posts the label's current material and mirrors the reply. With toDelete the row is still
    /// written first, and the matching local entry is then sent for deletion.
    /// </summary>
    public override IEnumerator UpdateLabelModification(LabelComponent label, bool toDelete = false)
    {
        int t_Mivatix_id = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
        int t_Label_id = label.m_Label.id;
        int t_idMaterial = label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.id;

        // Flat price: 8 per unit over a surface of 25 gives 200. Skirting has no base surface or
        // tiling adjustment.
        float t_ModifPrice = label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.price * label.m_Label.surface;


        BaseUpdateModification();

        WWWForm t_WWWForm = new WWWForm();
        t_WWWForm.AddField("idMIVATIXPlinthe", t_Mivatix_id);
        t_WWWForm.AddField("idLabelPlinthe", t_Label_id);
        t_WWWForm.AddField("idMaterial", t_idMaterial);
        // Decimal commas from the current culture become dots before sending.
        t_WWWForm.AddField("modif_price", t_ModifPrice.ToString().Replace(",", "."));
        t_WWWForm.AddField("emplacement", GetModifEmplacement(label.gameObject.transform.position, label.gameObject.transform.forward, true, false));

        UnityWebRequest t_WWW = UnityWebRequest.Post(LoadingManager.root + m_UpdateMIVATIXPlinthePhp, t_WWWForm);
        t_WWW.downloadHandler = new DownloadHandlerBuffer();
        yield return t_WWW.SendWebRequest();

        if (t_WWW.isNetworkError || t_WWW.isHttpError)
        {
            Debug.Log(t_WWW.error);
        }
        else
        {
            // "0" means the row already existed. Any other reply is the new row's id and is parsed
            // with int.Parse.
            if (t_WWW.downloadHandler.text == "0")
            {
                //S'il existe déjà on update la modification en local
                for (int t_Index = 0; t_Index < m_ModificationList.Count; ++t_Index)
                {
                    // Each entry matching both label and apartment is updated and returned to
                    // state 0, so it counts as pending again.
                    if (m_ModificationList[t_Index].label_id == t_Label_id && m_ModificationList[t_Index].mivatix_id == t_Mivatix_id)
                    {
                        m_ModificationList[t_Index].idMaterial = t_idMaterial;
                        m_ModificationList[t_Index].price= label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.price;
                        m_ModificationList[t_Index].modif_price = t_ModifPrice;
                        m_ModificationList[t_Index].state = 0;

                        if (toDelete)
                        {
                            StartCoroutine(DeletePlintheModificationRequest(m_ModificationList[t_Index]));
                        }
                    }

                }
               
            }
            else
            {
                //Si la modification n'existe pas encore on la crée localement    
                ModificationPlinthe t_ModificationPlinthe = new ModificationPlinthe();

                // A new entry also stores label name, surface and emplacement, which the update
                // branch does not change.
                t_ModificationPlinthe.id = int.Parse(t_WWW.downloadHandler.text);
                t_ModificationPlinthe.mivatix_id = t_Mivatix_id;
                t_ModificationPlinthe.label_id = label.m_Label.id;
                t_ModificationPlinthe.idMaterial = t_idMaterial;
                t_ModificationPlinthe.price = label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.price;
                t_ModificationPlinthe.labelName = label.m_Label.name;
                t_ModificationPlinthe.surface = label.m_Label.surface;
                t_ModificationPlinthe.modif_price = t_ModifPrice;
                t_ModificationPlinthe.state = 0;
                t_ModificationPlinthe.emplacement = GetModifEmplacement(label.gameObject.transform.position, label.gameObject.transform.forward,true, false);

                m_ModificationList.Add(t_ModificationPlinthe);
            }

            // Only a successful reply refreshes the list, the totals and the apartment's skirting
            // state.
            CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
            UpdateModificationPriceTotal();

            StartCoroutine(UpdateMIVATIXState((int)TypeMIVATIX.Plin, (ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement]).mivatix_id, 0));
        }

        // The base step runs as a nested coroutine after the request in every case.
        yield return base.UpdateLabelModification(label);
    }

    /// <summary>
    /// Posts the row id to the delete script and changes local state only on success.
    /// </summary>
    public IEnumerator DeletePlintheModificationRequest(ModificationPlinthe toDelete)
    {
        WWWForm t_WWWForm = new WWWForm();
        t_WWWForm.AddField("toDelete", toDelete.id);
        UnityWebRequest t_WWW = UnityWebRequest.Post(LoadingManager.root + m_DeleteMIVATIXPlinthePhp, t_WWWForm);
        t_WWW.downloadHandler = new DownloadHandlerBuffer();
        yield return t_WWW.SendWebRequest();

        if (t_WWW.isNetworkError || t_WWW.isHttpError)
        {
            Debug.Log(t_WWW.error);
        }
        else
        {
            // Every loaded label with the deleted row's label id is switched back to material
            // index 0 before the entry is removed.
            for (int t_Index = 0; t_Index < MIVATIXManager.instance.m_LabelMaterialList.Count; ++t_Index)
            {
                if (MIVATIXManager.instance.m_LabelMaterialList[t_Index].m_Label.id == toDelete.label_id)
                {
                    MIVATIXManager.instance.m_LabelMaterialList[t_Index].SwitchMat(0, true);
                }
            }

            m_ModificationList.Remove(toDelete);
         
            UpdateModificationPriceTotal();

            if (CanvasManager.instance.lastProjectOpen == m_TypeMIVATIX)
            {
                CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
            }

            // The apartment's skirting state is posted as 0 after a successful delete.
            StartCoroutine(UpdateMIVATIXState((int)TypeMIVATIX.Plin, (ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement]).mivatix_id, 0));
        }
    }

    /// <summary>
    /// The first entry with the label's id wins. Otherwise the base lookup answers.
    /// </summary>
    public override int GetIdMaterialOfModification(LabelComponent label)
    {
        for (int t_Index = 0; t_Index < m_ModificationList.Count; ++t_Index)
        {
            if (m_ModificationList[t_Index].label_id == label.m_Label.id)
            {
                return m_ModificationList[t_Index].idMaterial;
            }
        }

        return base.GetIdMaterialOfModification(label);
    }

    /// <summary>
    /// Sums modif_price of entries not in state 2, plus the global price for "plinthe". Entries 200
    /// and 50, the second in state 2, plus 20 give 220. The total is posted to the server and every
    /// price display and the list are refreshed.
    /// </summary>
    public override void UpdateModificationPriceTotal()
    {
        float t_Price = 0.0f;

        for (int t_Index = 0; t_Index < m_ModificationList.Count; ++t_Index)
        {
            t_Price += (m_ModificationList[t_Index].state != 2 ? m_ModificationList[t_Index].modif_price : 0.0f);
        }

        t_Price += MIVATIXManager.instance.GlobalGetPriceByType(m_MIVATIXType);

        m_TotalPrice = t_Price;

        StartCoroutine(UpdateMIVATIXPrice((int)TypeMIVATIX.Plin, (ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement]).mivatix_id, m_TotalPrice));
        UpdateDisplayedPrice();
        CanvasManager.instance.UpdateTotalMIVATIXPrice();

        CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);  
        
        
    }

    /// <summary>
    /// Shows or hides every renderer under the skirting label container according to isActivate.
    /// </summary>
    public void UpdateLabelVisibility()
    {
        CanvasManager.instance.SetLabelChildRendererActive(CanvasManager.instance.m_LabelPlinthe.transform, isActivate);
    }

    public override bool FurnitureExist(FurnitureBehaviour furni)
    {
        return false;
    }

    /// <summary>
    /// Returns the first entry for labelId, or null if none matches.
    /// </summary>
    public ModificationPlinthe GetModification(int labelId)
    {
        ModificationPlinthe t_Mod = null;

        for (int i = 0; i < m_ModificationList.Count; ++i)
        {
            if (m_ModificationList[i].label_id == labelId)
            {
                t_Mod = m_ModificationList[i];
                break;
            }
        }

        return t_Mod;
    }

    /// <summary>
    /// Builds a new base-typed list of every entry, ignoring _typeMivatix. The entries are shared
    /// with m_ModificationList.
    /// </summary>
    public override List<ModificationMIVATIX> GetMivatixModifications(TypeMIVATIX _typeMivatix)
    {
        List<ModificationMIVATIX> t_Mods = new List<ModificationMIVATIX>();

        for (int i = 0; i < m_ModificationList.Count; ++i)
        {
            t_Mods.Add(m_ModificationList[i]);
        }

        return t_Mods;
    }
}

/// <summary>
/// JsonUtility wrapper. The field name must match the key inserted in GetModificationList.
/// </summary>
[System.Serializable]
public class ListModificationPlinthe
{
    public ModificationPlinthe[] plinthe_modifs;
}

/// <summary>
/// Row as returned by the read script. JsonUtility maps public fields by name, so they must match
/// the server's keys.
/// </summary>
[System.Serializable]
public class ModificationPlinthe : ModificationMIVATIX
{
    public int idMIVATIXPlinthe;
    public int label_id;
    public int idMaterial;
    public float price;
    public string labelName;
    public float surface;
}
