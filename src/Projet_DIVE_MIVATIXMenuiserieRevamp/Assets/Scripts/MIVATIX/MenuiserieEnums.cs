namespace melderex
{
    // Zones d'une cuisine, par leur nom de zone materiau.
    public enum CuisineType
    {
        facade,
        serrurerie,
        plan,
        caisson,
        joue,
        plinthe,
        mur
    }

    // Type d'une modification de menuiserie (memes codes que TypeModification).
    public enum ModificationMIVATIXType
    {
        SnapToWall = 1,
        Translation = 2,
        ChangeModel = 3,
        ModifyMaterial = 6
    }

    // Etat d'un MIVATIX : 0 ouvert.
    public enum TypeStateMIVATIX
    {
        MIVATIXIsActive = 0
    }
}
