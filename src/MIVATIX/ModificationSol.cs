[System.Serializable]
public class ModificationSol : ModificationMIVATIX
{
    public int label_id;
    public string labelName;
}
