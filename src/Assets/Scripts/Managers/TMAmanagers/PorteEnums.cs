// Types, parties et aspects de porte : identifiants des types d'objet du catalogue (ObjectDIVE.m_TypeID).

public enum PorteType
{
    Standard = 268,
    Galandage = 269,
    Applique = 270,
    Vide = 274,
    Multiple = 286
}

public enum PortePart
{
    Panneau = 254,
    Encadrement = 255,
    Poignée = 256
}

public enum PorteAspect
{
    Blanc = 265,
    Bois = 266,
    PVC = 267
}

// Sens d'ouverture (ModificationPorte.opening_direction).
public enum PorteOrientation
{
    Base,
    SensInverse,
    TirantInverse,
    ToutInverse
}
