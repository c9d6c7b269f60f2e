using Newtonsoft.Json;
using UnityEngine;

public class ModificationMIVATIX
{
    public int id;
    public int mivatix_id;
    public float modif_price = 0;

    public int state = 0;

    public string emplacement;
    public string comment;

    public int number_plan = 0; // 0 si ca vien du configurateur,!= 0 si ca vien d'un plan

    public bool already_use = false;
}
