/// <summary>
/// JSON shapes for bathroom modifications, read from the server's sdb_modifs array. Each entry
/// records object ids and a position and rotation as base and current values.
/// </summary>
[System.Serializable]
public class ListModificationSalleDeBain
{
    public ModificationSalleDeBain[] sdb_modifs;
}

[System.Serializable]
public class ModificationSalleDeBain : ModificationMIVATIX
{
    public int idMIVATIXSalledeau;
    public int modificationType;

    public int baseObjectID;
    public int currentObjectID;

    public int furnitureID;
    public int addedModificationID;
    public int label_id;
    public int type_faience;

    /// <summary>
    /// Each vector is stored as three separate floats, one per axis.
    /// </summary>
    public float basePositionX;
    public float basePositionY;
    public float basePositionZ;

    public float currentPositionX;
    public float currentPositionY;
    public float currentPositionZ;

    public float baseRotationX;
    public float baseRotationY;
    public float baseRotationZ;

    public float currentRotationX;
    public float currentRotationY;
    public float currentRotationZ;
}
