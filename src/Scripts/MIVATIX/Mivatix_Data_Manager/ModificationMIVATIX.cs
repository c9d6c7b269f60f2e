using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Common base of the per-type modifications, such as ModificationMenuiserie. Subclasses add their
/// own fields.
/// </summary>
public class ModificationMIVATIX
{
    public int id;
    public int mivatix_id;
    public float modif_price = 0;

    /// <summary>
    /// In ModifState, Deleted is an alias of REMOVED, so both equal 2.
    /// </summary>
    public int state = 0;

    public string emplacement;
    public string comment;

    public int number_plan = 0; // 0 si ca vien du configurateur,!= 0 si ca vien d'un plan

    public bool already_use = false;

    // Etat d'une modification : 0 en cours a envoyer, 2 appliquee (hors total).
    public enum ModifState { NEW = 0, REMOVED = 2, Deleted = REMOVED }

    // Type d'une modification de salle d'eau.
    public enum ModifType { PommeauDouche = 1, ParedDouche = 2, ModelChange = 3, FaienceModification = 4, SwitchedDouBai = 5 }
}
