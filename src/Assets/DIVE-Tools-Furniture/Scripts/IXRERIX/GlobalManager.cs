/*
 * Holds serializable records for one program: global modifications, custom options, placement
 * limits, prices, interface texts, an item catalogue and per-category entries. Two classes turn
 * slash-separated strings into lists after their fields are filled. MIVATIXLimitation.Parse
 * appends float values to priseInterHeight and verrierePanelWidth. MIVATIXCatalogue.ParseList
 * replaces each integer list and then notifies CanvasManager. GetLimitations reads only the scalar
 * limit fields, so it does not depend on Parse having run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[Serializable]
public class ListGlobalModification
{
    /// <summary>
    /// Keeps the modification records under the field name global_mods, which is the key a
    /// serialized form of this wrapper uses.
    /// </summary>
    public GlobalModification[] global_mods;
}

[Serializable]
public class GlobalModification
{
    public int id;
    public int MIVATIX_type;
    public int MIVATIX_id;
    public int mivatix_id;
    public int label_id;
    public float modif_price;
    public int state;
    public string comment;
    public string emplacement;
}

[Serializable]
public class ListCustomOption
{
    /// <summary>
    /// Keeps the option records under the field name custom_options, the key a serialized form of
    /// this wrapper uses.
    /// </summary>
    public CustomOption[] custom_options;
}

[Serializable]
public class CustomOption
{
    public int id;
    public int promoteur_id;
    public int program_id;
    public int appart_id;
    public string context;
}

[Serializable]
public class MIVATIXLimitation
{
    public int id;
    public int idProgram;
    public float distElectriqueEau;
    public float priseMinSol;
    public float priseMaxSol;
    public float priseSpeMinSol;
    public float priseSpeMaxSol;
    public float priseBord;
    public float interrupteurMinSol;
    public float interrupteurMaxSol;
    public float interrupteurBord;
    public float appliqueMaxSol;
    public float appliqueMinSol;
    public float appliqueBord;
    public float plafonnierBord;
    public float eauBord;

    /// <summary>
    /// Slash-separated list of intermediate heights, read by Parse into priseInterHeight between
    /// the floor minimum and maximum.
    /// </summary>
    public string elec_inter_height;
    /// <summary>
    /// Slash-separated list of widths, read by Parse into verrierePanelWidth; an empty string falls
    /// back to a single width of 30.
    /// </summary>
    public string verriere_panel_width;
    public float verriere_top_height;
    public float verriere_bottom_height;
    public float half_cloison_height;
    public float base_cloison_thick;
    public float phonique_cloison_thick;
    public float renforcee_cloison_thick;

    /// <summary>
    /// Turns the two slash-separated string fields into float lists. The lists are appended to and
    /// never cleared, so each further call adds another full set of entries. Only an empty string
    /// skips a branch, so neither string may be null when this runs.
    /// </summary>
    public void Parse()
    {
        string[] str = new string[] { "/" };
        if (elec_inter_height != "")
        {
            string[] strRes = elec_inter_height.Split(str, StringSplitOptions.RemoveEmptyEntries);
            priseInterHeight.Add(priseMinSol);
            for (int i = 0; i < strRes.Length; i++)
            {
                // Invariant culture makes "." the decimal separator whatever the device locale is.
                // A token that is not a number throws FormatException and leaves the list partly
                // filled.
                priseInterHeight.Add(float.Parse(strRes[i], NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            // Example: priseMinSol 0.2, elec_inter_height "0.9/1.1" and priseMaxSol 1.3 give [0.2,
            // 0.9, 1.1, 1.3], so the list always starts with the floor minimum and ends with the
            // floor maximum.
            priseInterHeight.Add(priseMaxSol);
        }
        if (verriere_panel_width != "")
        {
            // The added separator only produces an empty trailing entry, which RemoveEmptyEntries
            // drops, so "60/90" still parses to [60, 90]. The field itself keeps the extra slash
            // after each call.
            verriere_panel_width += "/";
            string[] strRes = verriere_panel_width.Split(str, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < strRes.Length; i++)
            {
                verrierePanelWidth.Add(float.Parse(strRes[i], NumberStyles.Float, CultureInfo.InvariantCulture));
            }
        }
        else
        {
            verrierePanelWidth.Add(30);
        }
    }

    /// <summary>
    /// Builds a flat list of limits for the type IDs the furniture carries. Each matched category
    /// adds four values: the floor minimum, the floor maximum, then the edge value twice. An item
    /// that matches several categories gets their groups joined in the order of the checks below,
    /// for example eight values for two matches. Null furniture or no matching ID gives an empty
    /// list.
    /// </summary>
    public List<float> GetLimitations(FurnitureBehaviour furniture)
    {
        List<float> list = new List<float>();
        if (furniture == null) return list;
        if (furniture.m_ObjectInfo.m_TypeID.Contains(235)) //applique
        {
            list.Add(appliqueMinSol);
            list.Add(appliqueMaxSol);
            list.Add(appliqueBord);
            list.Add(appliqueBord);
        }

        if (furniture.m_ObjectInfo.m_TypeID.Contains(236)) //plafonnier
        {
            // For this category the same edge value fills all four slots, including the two height
            // positions.
            list.Add(plafonnierBord);
            list.Add(plafonnierBord);
            list.Add(plafonnierBord);
            list.Add(plafonnierBord);
        }

        if (furniture.m_ObjectInfo.m_TypeID.Contains(237)) //prise
        {
            // ID 278 alongside 237 picks the special floor range. The edge values are the same in
            // both cases.
            if (furniture.m_ObjectInfo.m_TypeID.Contains(278)) //special
            {
                list.Add(priseSpeMinSol);
                list.Add(priseSpeMaxSol);
            }
            else
            {
                list.Add(priseMinSol);
                list.Add(priseMaxSol);
            }

            list.Add(priseBord);
            list.Add(priseBord);
        }

        if (furniture.m_ObjectInfo.m_TypeID.Contains(238)) //interrupteur
        {
            list.Add(interrupteurMinSol);
            list.Add(interrupteurMaxSol);
            list.Add(interrupteurBord);
            list.Add(interrupteurBord);
        }

        if (furniture.m_ObjectInfo.m_TypeID.Contains(230)) //eau
        {
            // This category has no height fields, so both height slots take the fixed value 0.01.
            list.Add(0.01f);
            list.Add(0.01f);
            list.Add(eauBord);
            list.Add(eauBord);
        }

        return list;
    }

    /// <summary>
    /// Filled only by Parse. It stays empty until Parse runs with a non-empty elec_inter_height.
    /// </summary>
    public List<float> priseInterHeight = new List<float>();
    /// <summary>
    /// Filled only by Parse. After one call it holds at least one width, because an empty source
    /// string gives the default 30.
    /// </summary>
    public List<float> verrierePanelWidth = new List<float>();
}

[Serializable]
public class MIVATIXPrice
{
    public int id;
    public int idProgram;
    public float ajoutVolet;
    public float ajoutPrise;
    public float deplacementPrise;
    public float ajoutPriseTV;
    public float deplacementPriseTV;
    public float ajoutPriseRJ;
    public float deplacementPriseRJ;
    public float ajoutPriseUSB;
    public float deplacementPriseUSB;
    public float ajoutPriseExterieur;
    public float deplacementPriseExterieur;
    public float ajoutPriseSpeciale;
    public float deplacementPriseSpeciale;
    public float ajoutInterrupteur;
    public float deplacementInterrupteur;
    public float ajoutApplique;
    public float deplacementApplique;
    public float ajoutPlafonnier;
    public float deplacementPlafonnier;
    public float ajoutEau;
    public float deplacementEau;
}

[Serializable]
public class MIVATIXPriceCloisonnement
{
    public int id;
    public int id_program;
    /// <summary>
    /// Each type_ integer here is paired with the float that follows it. This class does not read
    /// either value, so what the integer selects is left to the code that uses it.
    /// </summary>
    public int type_creation_cloison;
    public float creation_cloison;
    public int type_deplacement_cloison;
    public float deplacement_cloison;
    public int type_suppression_cloison;
    public float suppression_cloison;
    public int type_modification_cloison_demi_verriere;
    public float modification_cloison_demi_verriere;
    public int type_modification_cloison_full_verriere;
    public float modification_cloison_full_verriere;
    public int type_modification_cloison_base;
    public float modification_cloison_base;
    public int type_modification_cloison_phonique;
    public float modification_cloison_phonique;
    public int type_modification_cloison_renforcer;
    public float modification_cloison_renforcer;
    public int type_modification_cloison_demi;
    public float modification_cloison_demi;
    public float ajout_porte;
    public float deplacement_porte;
    public float suppression_porte;
    public float modification_porte_standard;
    public float modification_porte_galandage;
    public float modification_porte_coulissante;
    public float modification_porte_multiple;
    public float sens_porte;
}

[Serializable]
public class MIVATIXText
{
    public int id;
    public int idProgram;
    public string hideObject;
    public string mesure;
    public string view360;
    public string changeView;
    public string lighting;
    public string sols;
    public string plinthe;
    public string peinture;
    public string salledeau;
    public string electricite;
    public string cuisine;
    public string menuiserie;
    public string plomberie;
    public string cloison;
    public string voletUnique;
    public string voletAll;
    public string contact;
    /// <summary>
    /// The render texts default to an empty string, unlike the other text fields, which have no
    /// initializer.
    /// </summary>
    public string renderValidate = "";
    public string renderExport = "";
    public string renderSendRequest = "";
    public string renderSuccess = "";
    public string renderNoView = "";
}

[Serializable]
public class MIVATIXCatalogue
{
    public int id;
    public int idProgram;
    public string listPrise;
    /// <summary>
    /// Each category pairs a raw string (listX) with an integer list filled by ParseList and an
    /// ObjectDIVE list that ParseList does not touch.
    /// </summary>
    public List<int> m_PriseListe = new List<int>();
    public List<ObjectDIVE> m_ObjListPriseCourant = new List<ObjectDIVE>();
    public string listPriseTV;
    public List<int> m_PriseTVListe = new List<int>();
    public List<ObjectDIVE> m_ObjListPriseTV = new List<ObjectDIVE>();
    public string listPriseRJ;
    public List<int> m_PriseRJListe = new List<int>();
    public List<ObjectDIVE> m_ObjListPriseRJ = new List<ObjectDIVE>();
    public string listPriseUSB;
    public List<int> m_PriseUSBListe = new List<int>();
    public List<ObjectDIVE> m_ObjListPriseUSB = new List<ObjectDIVE>();
    public string listInterrupteur;
    public List<int> m_InterrupteurListe = new List<int>();
    public List<ObjectDIVE> m_ObjListInterrupteur = new List<ObjectDIVE>();
    public string listApplique;
    public List<int> m_AppliqueListe = new List<int>();
    public List<ObjectDIVE> m_ObjListApplique = new List<ObjectDIVE>();
    public string listPlafonnier;
    public List<int> m_PlafonnierListe = new List<int>();
    public List<ObjectDIVE> m_ObjListPlafonnier = new List<ObjectDIVE>();
    public string listRobinet;
    public List<int> m_RobinetListe = new List<int>();
    public List<ObjectDIVE> m_ObjListRobinet = new List<ObjectDIVE>();
    public string listPommeauDouche;
    public List<int> m_PommeauDoucheListe = new List<int>();
    public List<ObjectDIVE> m_ObjListPommeauDouche = new List<ObjectDIVE>();
    public string listVasque;
    public List<int> m_VasqueListe = new List<int>();
    public List<ObjectDIVE> m_ObjListVasque = new List<ObjectDIVE>();
    public string listParreDouche;
    public List<int> m_PareDoucheListe = new List<int>();
    public List<ObjectDIVE> m_ObjListPareDouche = new List<ObjectDIVE>();
    public string listBaignoire;
    public List<int> m_BaignoireListe = new List<int>();
    public List<ObjectDIVE> m_ObjListBaignoire = new List<ObjectDIVE>();
    public string listDouche;
    public List<int> m_DoucheListe = new List<int>();
    public List<ObjectDIVE> m_ObjListDouche = new List<ObjectDIVE>();
    public string listSecheServiette;
    public List<int> m_SecheServietteListe = new List<int>();
    public List<ObjectDIVE> m_ObjListSecheServiette = new List<ObjectDIVE>();
    public string listLaveMain;
    public List<int> m_LaveMainListe = new List<int>();
    public List<ObjectDIVE> m_ObjListLaveMain = new List<ObjectDIVE>();
    public string listWC;
    public List<int> m_WCListe = new List<int>();
    public List<ObjectDIVE> m_ObjListWC = new List<ObjectDIVE>();
    public string listPanneauPorte;
    public List<int> m_PanneauPorteListe = new List<int>();
    public List<ObjectDIVE> m_ObjListPanneauPorte = new List<ObjectDIVE>();
    public string listEncadrementPorte;
    public List<int> m_EncadrementPorteListe = new List<int>();
    public List<ObjectDIVE> m_ObjListEncadrementPorte = new List<ObjectDIVE>();
    public string listPoigneePorte;
    public List<int> m_PoigneePorteListe = new List<int>();
    public List<ObjectDIVE> m_ObjListPoigneePorte = new List<ObjectDIVE>();
    public string listManivelleManoeuvre;
    public List<int> m_ManivelleManoeuvreListe = new List<int>();
    public List<ObjectDIVE> m_ObjListManivelleManoeuvre = new List<ObjectDIVE>();
    public string listInterrupteurManoeuvre;
    public List<int> m_InterrupteurManoeuvreListe = new List<int>();
    public List<ObjectDIVE> m_ObjListInterrupteurManoeuvre = new List<ObjectDIVE>();
    public string listPriseSpecial;
    public List<int> m_PriseSpecialListe = new List<int>();
    public List<ObjectDIVE> m_ObjListPriseSpecial = new List<ObjectDIVE>();
    public string listPriseExt;
    public List<int> m_PriseExtListe = new List<int>();
    public List<ObjectDIVE> m_ObjListPriseExt = new List<ObjectDIVE>();
    public string listBlocPorte;
    public List<int> m_BlocPorteListe = new List<int>();
    public List<ObjectDIVE> m_ObjListBlocPorte = new List<ObjectDIVE>();

    /// <summary>
    /// Splits on "/" and drops empty pieces, so "12//34/" gives [12, 34] and an empty string gives
    /// an empty list. int.Parse uses the current culture and throws FormatException on a
    /// non-numeric piece. A null argument fails at Split.
    /// </summary>
    public List<int> GetCatalogueIntList(string dbStringList)
    {
        string[] str = new string[] { "/" };
        string[] strRes = dbStringList.Split(str, System.StringSplitOptions.RemoveEmptyEntries);
        List<int> list = new List<int>();
        for (int i = 0; i < strRes.Length; i++)
        {
            list.Add(int.Parse(strRes[i]));
        }
        return list;
    }

    /// <summary>
    /// Replaces every integer list with a newly parsed one, so repeated calls do not pile up
    /// entries as MIVATIXLimitation.Parse does. Every list string must be non-null, or the parsing
    /// stops partway through.
    /// </summary>
    public void ParseList()
    {
        m_PriseListe = GetCatalogueIntList(listPrise);
        m_PriseTVListe = GetCatalogueIntList(listPriseTV);
        m_PriseRJListe = GetCatalogueIntList(listPriseRJ);
        m_PriseUSBListe = GetCatalogueIntList(listPriseUSB);
        m_InterrupteurListe = GetCatalogueIntList(listInterrupteur);
        m_AppliqueListe = GetCatalogueIntList(listApplique);
        m_PlafonnierListe = GetCatalogueIntList(listPlafonnier);
        m_RobinetListe = GetCatalogueIntList(listRobinet);
        m_PommeauDoucheListe = GetCatalogueIntList(listPommeauDouche);
        m_VasqueListe = GetCatalogueIntList(listVasque);
        m_PareDoucheListe = GetCatalogueIntList(listParreDouche);
        m_BaignoireListe = GetCatalogueIntList(listBaignoire);
        m_DoucheListe = GetCatalogueIntList(listDouche);
        m_SecheServietteListe = GetCatalogueIntList(listSecheServiette);
        m_LaveMainListe = GetCatalogueIntList(listLaveMain);
        m_WCListe = GetCatalogueIntList(listWC);
        m_PanneauPorteListe = GetCatalogueIntList(listPanneauPorte);
        m_EncadrementPorteListe = GetCatalogueIntList(listEncadrementPorte);
        m_PoigneePorteListe = GetCatalogueIntList(listPoigneePorte);
        m_ManivelleManoeuvreListe = GetCatalogueIntList(listManivelleManoeuvre);
        m_InterrupteurManoeuvreListe = GetCatalogueIntList(listInterrupteurManoeuvre);
        m_PriseSpecialListe = GetCatalogueIntList(listPriseSpecial);
        m_PriseExtListe = GetCatalogueIntList(listPriseExt);
        m_BlocPorteListe = GetCatalogueIntList(listBlocPorte);
        // Runs only after all lists are assigned, so the canvas sees a complete catalogue. It
        // requires CanvasManager.instance to be set already.
        CanvasManager.instance.SetAddElectricObjectVisibility(this);
    }
}

[Serializable]
public class MIVATIX
{
    public int id;
    public float price;
    /// <summary>
    /// Both dates are stored as raw strings and are not parsed or compared in this class.
    /// </summary>
    public string dateStart;
    public string dateLimit;
    public int state;
}

[Serializable]
public class MIVATIXList
{
    /// <summary>
    /// Holds one MIVATIX record per named category. These twelve fields are the only categories
    /// this class carries.
    /// </summary>
    public MIVATIX elec;
    public MIVATIX sol;
    public MIVATIX mur;
    public MIVATIX sdb;
    public MIVATIX plinthe;
    public MIVATIX cuisine;
    public MIVATIX porte;
    public MIVATIX plomberie;
    public MIVATIX cloison;
    public MIVATIX plafond;
    public MIVATIX couleur;
    public MIVATIX menuiserie;
}
