/// <summary>
/// JSON shapes for floor modifications: sol_modifs receives the server's array.
/// </summary>
[System.Serializable]
public class ListModificationSol
{
    public ModificationSol[] sol_modifs;
}

[System.Serializable]
public class ModificationSol : ModificationMIVATIX
{
    public int idMIVATIXSol;
    public int label_id;
    public int idMaterial;
    public float price;
    public string labelName;
    public float surface;
}
