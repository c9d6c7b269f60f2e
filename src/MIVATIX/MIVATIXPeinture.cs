/*
 * Manages wall paint modifications for the displayed apartment. It loads the saved rows from a
 * server script and posts each label's chosen material, then mirrors the reply in
 * m_ModificationList. It can also delete a row. Every change ends in UpdateModificationPriceTotal,
 * which rebuilds m_TotalPrice from the list plus the manager's global price for "peinture", posts
 * it and refreshes the canvas. Opening and closing toggle isActivate, the icon and the renderers
 * under the paint label container, and Update reapplies that visibility whenever labels appear or
 * vanish. ListModificationPeinture and ModificationPeinture are the JsonUtility shapes of the
 * server data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using TMPro;
using elronor;

public class MIVATIXPeinture : MIVATIXParent
{
    /// <summary>
    /// Local mirror of the server rows, keyed by label_id. State 0 marks an entry not yet sent, and
    /// state 2 is left out of the price total.
    /// </summary>
    public List<ModificationPeinture> m_ModificationList = new List<ModificationPeinture>();
    /// <summary>
    /// These script paths are appended to LoadingManager.root when posting.
    /// </summary>
    readonly string m_ReadMIVATIXPeinturePhp = "library/phps/unity/MIVATIX/GetPeintureModifications.php";
    readonly string m_UpdateMIVATIXPeinturePhp = "library/phps/unity/MIVATIX/UpdatePeintureModification3.php";
    readonly string m_DeleteMIVATIXPeinturePhp = "library/phps/unity/MIVATIX/DeletePeintureModification.php";
    /// <summary>
    /// Child count of the paint label container seen on the previous frame, so visibility is
    /// reapplied only when it changes.
    /// </summary>
    int lastCount = 0;

    public override void Start()
    {
        m_TypeMIVATIX = TypeMIVATIX.Mur;
        // This string is the key passed to the manager's global price and pending-state lookups.
        m_MIVATIXType = "peinture";
        base.Start();
    }

    public override void Update()
    {
        // Polled every frame so labels created under the container later still get the current
        // isActivate visibility.
        int t_Count = CanvasManager.instance.m_LabelPeinture.transform.childCount;

        if (lastCount != t_Count)
        {
            UpdateLabelVisibility();
            lastCount = t_Count;
        }
    }

    public override void OnReadyMIVATIX()
    {
        base.OnReadyMIVATIX();

        CanvasManager.instance.m_PeintureButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    public override void OnSendMIVATIX()
    {
        base.OnSendMIVATIX();

        CanvasManager.instance.m_PeintureButton.GetComponent<ButtonInteractive>().ActivateButton(true);
    }

    public override void OpenMIVATIX()
    {
        // Acts as a toggle: a call while already active closes instead of reopening.
        if (!isActivate)
        {

            base.OpenMIVATIX();
            isActivate = true;
            UpdateMIVATIXIcon();

            UpdateLabelVisibility();
            FocusOnClosestElement(CanvasManager.instance.m_LabelPeinture.transform);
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
        // Pending when any entry is still in state 0, or when the manager reports a pending global
        // change for "peinture".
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
        // isReadyToUse is cleared here and nothing in this class sets it back.
        isReadyToUse = false;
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

        // The displayed price is reset to +0 first. It is recomputed only if the server returns at
        // least one row.
        m_MyProjectTextPrice.text =  "+" + 0 + " ";
        m_MyProjectPricePortrait.text = "+" + 0 + " ";

        WWWForm t_WWWForm = new WWWForm();
        // Rows are requested for the mivatix_id of the apartment currently displayed.
        t_WWWForm.AddField("wantedId", ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id);
        UnityWebRequest t_WWW = UnityWebRequest.Post(LoadingManager.root + m_ReadMIVATIXPeinturePhp, t_WWWForm);
        t_WWW.downloadHandler = new DownloadHandlerBuffer();
        yield return t_WWW.SendWebRequest();

        if (t_WWW.isNetworkError || t_WWW.isHttpError)
        {
            Debug.Log(t_WWW.error);
        }
        else
        {
            // JsonUtility cannot parse a top-level JSON array, so the reply is wrapped in an
            // object whose key matches the peinture_modifs field. Rows are appended to any entries
            // already in the list.
            ListModificationPeinture t_ListModificationPeinture = JsonUtility.FromJson<ListModificationPeinture>("{\"peinture_modifs\":" + t_WWW.downloadHandler.text + "}");

            for (int t_Index = 0; t_Index < t_ListModificationPeinture.peinture_modifs.Length; ++t_Index)
            {
                m_ModificationList.Add(t_ListModificationPeinture.peinture_modifs[t_Index]);
            }

            if (t_ListModificationPeinture.peinture_modifs.Length != 0)
            {
                UpdateModificationPriceTotal();
            }
        }
    }

    /// <summary>
    /// Posts the material currently chosen on a label and mirrors the result locally. With toDelete
    /// it instead starts the delete request for the first entry with that label and returns, doing
    /// nothing if no such entry exists.
    /// </summary>
    public override IEnumerator UpdateLabelModification(LabelComponent label, bool toDelete = false)
    {
        if (toDelete)
        {
            for (int t_Index = 0; t_Index < m_ModificationList.Count; ++t_Index)
            {
                if (m_ModificationList[t_Index].label_id == label.m_Label.id)
                {
                    StartCoroutine(DeletePeintureModificationRequest(m_ModificationList[t_Index]));
                    yield break;
                }
            }

            yield break;
        }

        int t_Mivatix_id = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].mivatix_id;
        int t_Label_id = label.m_Label.id;
        int t_idMaterial = label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.id;

        // Plain label: price times surface, so 12 per unit over 10 units gives 120, and
        // base_surface stays 0.
        float t_ModifPrice = label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.price * label.m_Label.surface;
        float t_Base_surface = 0.0f;

        // Tiled labels, those with an m_FaienceParent, are priced against the main linked label,
        // which is the first entry in the parent's m_LinkedLabels.
        if (label.m_FaienceParent != null)
        {
            LabelComponent t_parentLabel = label.m_FaienceParent;
            LabelComponent t_wcLabelComponent = null;
            LabelComponent t_mainLabelComponent = label.m_FaienceParent.m_LinkedLabels[0];

            //Get pour le label wc
            for (int t_LabelChildIndex = 1; t_LabelChildIndex < t_parentLabel.m_LinkedLabels.Count; ++t_LabelChildIndex)
            {
                // The search starts at 1 to skip the main label. If several WC labels exist, the
                // last one wins.
                if (t_parentLabel.m_LinkedLabels[t_LabelChildIndex].m_Label.type == LabelComponent.TypeMaterial.WC)
                {
                    t_wcLabelComponent = t_parentLabel.m_LinkedLabels[t_LabelChildIndex];
                }
            }

            t_Base_surface = t_mainLabelComponent.m_Label.surface;

            // Surface beyond the main label is charged at added_price on top of the full price.
            // Surface 15, main 10, added_price 5 and price 12 give 5*5 + 12*15 = 205.
            t_ModifPrice = (label.m_Label.surface - t_mainLabelComponent.m_Label.surface) *
           label.m_AllMaterial[label.m_CurrentIndex].added_price +
           label.m_AllMaterial[label.m_CurrentIndex].price * label.m_Label.surface;

            if (t_wcLabelComponent != null)
            {
                // When the WC label is not activated and this label's name contains "!wc", the WC
                // surface at added_price is taken back. A WC surface of 2 with added_price 5
                // lowers 205 to 195.
                if (t_wcLabelComponent.wcActivate == 0 && label.m_Label.name.ToLower().Contains("!wc"))
                {
                    t_ModifPrice -= label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.added_price * t_wcLabelComponent.m_Label.surface;
                }
            }
        }

        BaseUpdateModification();

        WWWForm t_WWWForm = new WWWForm();
        t_WWWForm.AddField("idMIVATIXMur", t_Mivatix_id);
        t_WWWForm.AddField("idLabelMur", t_Label_id);
        t_WWWForm.AddField("idMaterial", t_idMaterial);

        // Decimal commas from the current culture become dots, so 12,5 is sent as 12.5.
        t_WWWForm.AddField("base_surface", t_Base_surface.ToString().Replace(",", "."));

        t_WWWForm.AddField("modif_price", t_ModifPrice.ToString().Replace(",", "."));

        t_WWWForm.AddField("emplacement", GetModifEmplacement(label.gameObject.transform.position, label.gameObject.transform.forward, true, false));

        UnityWebRequest t_WWW = UnityWebRequest.Post(LoadingManager.root + m_UpdateMIVATIXPeinturePhp, t_WWWForm);

        t_WWW.downloadHandler = new DownloadHandlerBuffer();
        yield return t_WWW.SendWebRequest();

        if (t_WWW.isNetworkError || t_WWW.isHttpError)
        {
            Debug.Log(t_WWW.error);
        }
        else
        {
            // The script answers "0" when the row already existed. Any other text is the id of a
            // new row and goes through int.Parse.
            if (t_WWW.downloadHandler.text == "0")
            {
                //S'il existe déjà on update la modification en local
                for (int t_Index = 0; t_Index < m_ModificationList.Count; ++t_Index)
                {
                    // Every entry matching both label and apartment is updated and set back to
                    // state 0, so it counts as pending again.
                    if (m_ModificationList[t_Index].label_id == t_Label_id && m_ModificationList[t_Index].mivatix_id == t_Mivatix_id)
                    {
                        m_ModificationList[t_Index].idMaterial = t_idMaterial;
                        m_ModificationList[t_Index].price = label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.price;
                        m_ModificationList[t_Index].modif_price = t_ModifPrice;
                        m_ModificationList[t_Index].base_surface = t_Base_surface;
                        m_ModificationList[t_Index].state = 0;

                        if (toDelete)
                        {
                            StartCoroutine(DeletePeintureModificationRequest(m_ModificationList[t_Index]));
                        }
                    }
                }
            }
            else
            {
                //Si la modification n'existe pas encore on la crée localement    
                ModificationPeinture t_ModificationPeinture = new ModificationPeinture();

                // A new entry also stores label name, surface and emplacement, which the update
                // branch leaves unchanged.
                t_ModificationPeinture.id = int.Parse(t_WWW.downloadHandler.text);
                t_ModificationPeinture.mivatix_id = t_Mivatix_id;
                t_ModificationPeinture.label_id = label.m_Label.id;
                t_ModificationPeinture.idMaterial = t_idMaterial;
                t_ModificationPeinture.base_surface = t_Base_surface;
                t_ModificationPeinture.price = label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.price;
                t_ModificationPeinture.labelName = label.m_Label.name;
                t_ModificationPeinture.surface = label.m_Label.surface;
                t_ModificationPeinture.modif_price = t_ModifPrice;
                t_ModificationPeinture.state = 0;
                t_ModificationPeinture.emplacement = GetModifEmplacement(label.gameObject.transform.position, label.gameObject.transform.forward, true, false);
                m_ModificationList.Add(t_ModificationPeinture);
            }

            // Only a successful reply refreshes the list, the totals and the apartment's server
            // state for the wall type.
            CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
            UpdateModificationPriceTotal();

            StartCoroutine(UpdateMIVATIXState((int)TypeMIVATIX.Mur, (ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement]).mivatix_id, 0));
        }

        // The base step runs as a nested coroutine whether or not the request succeeded, with
        // toDelete left at its default.
        yield return base.UpdateLabelModification(label);
    }

    /// <summary>
    /// Posts the row id to the delete script. Only on success is the entry dropped locally, the
    /// total recomputed and the apartment's wall state posted as 0.
    /// </summary>
    public IEnumerator DeletePeintureModificationRequest(ModificationPeinture toDelete)
    {
        WWWForm t_WWWForm = new WWWForm();
        t_WWWForm.AddField("toDelete", toDelete.id);
        UnityWebRequest t_WWW = UnityWebRequest.Post(LoadingManager.root + m_DeleteMIVATIXPeinturePhp, t_WWWForm);
        t_WWW.downloadHandler = new DownloadHandlerBuffer();
        yield return t_WWW.SendWebRequest();

        if (t_WWW.isNetworkError || t_WWW.isHttpError)
        {
            Debug.Log(t_WWW.error);
        }
        else
        {
            m_ModificationList.Remove(toDelete);

            UpdateModificationPriceTotal();

            if (CanvasManager.instance.lastProjectOpen == m_TypeMIVATIX)
            {
                CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
            }

            StartCoroutine(UpdateMIVATIXState((int)TypeMIVATIX.Mur, (ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement]).mivatix_id, 0));
        }
    }

    /// <summary>
    /// The first entry with the label's id wins. When there is none, the base lookup answers.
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
    /// Sums modif_price of entries not in state 2, plus the manager's global price for "peinture".
    /// Entries of 120 and 80, with the second in state 2, and a global price of 30 give 150. The
    /// total is posted and every display is refreshed here, so callers need not redraw.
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

        StartCoroutine(UpdateMIVATIXPrice((int)TypeMIVATIX.Mur, (ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement]).mivatix_id, m_TotalPrice));
        UpdateDisplayedPrice();
        CanvasManager.instance.UpdateTotalMIVATIXPrice();
        CanvasManager.instance.PopulateModificationList(m_TypeMIVATIX);
    }

    /// <summary>
    /// Shows or hides every renderer under the paint label container according to isActivate.
    /// </summary>
    public void UpdateLabelVisibility()
    {
        CanvasManager.instance.SetLabelChildRendererActive(CanvasManager.instance.m_LabelPeinture.transform, isActivate);
    }

    /// <summary>
    /// Re-sends only tiled labels through the manager, since their price depends on the main
    /// label's surface and the WC state. Other labels are skipped.
    /// </summary>
    public void RefreshAllModif()
    {
        for (int t_Index = 0; t_Index < m_ModificationList.Count; t_Index++)
        {
            LabelComponent t_LabelComponent = MIVATIXManager.instance.GetLinkedLabelByID(m_ModificationList[t_Index].label_id);

            if (t_LabelComponent.m_FaienceParent != null)
                MIVATIXManager.instance.UpdateLabelModification(t_LabelComponent);
        }
    }

    public override bool FurnitureExist(FurnitureBehaviour furni)
    {
        return false;
    }

    public ModificationPeinture GetModification(int labelId)
    {
        ModificationPeinture t_Mod = null;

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
    /// Builds a new base-typed list holding every entry, regardless of _typeMivatix. The entries
    /// themselves are the same objects as in m_ModificationList.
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
/// Wrapper for JsonUtility. Its field name must equal the key inserted in GetModificationList.
/// </summary>
[System.Serializable]
public class ListModificationPeinture
{
    public ModificationPeinture[] peinture_modifs;
}

/// <summary>
/// Row as returned by the read script. JsonUtility fills public fields by matching names, so these
/// must keep the server's keys.
/// </summary>
[System.Serializable]
public class ModificationPeinture : ModificationMIVATIX
{
    public int idMIVATIXMur;
    public int label_id;
    public int idMaterial;
    public float base_surface;
    public float price;
    public string labelName;
    public float surface;
}
