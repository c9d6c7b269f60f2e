// Types, parties et etats des cloisons.

// Standard, Phonique et Renforcer sont les noms de CloisonManager pour Base, IsolationPhonique et Renforcee.
// Les types de mur modifiables precedent Delete.
public enum CloisonType
{
    Base,
    IsolationPhonique,
    Renforcee,
    MiVerriere,
    ToutVerriere,
    Demi,
    Delete,
    Ext,
    Gaine,
    Peinture,
    Standard = Base,
    Phonique = IsolationPhonique,
    Renforcer = Renforcee
}

// Plein est l'ancien nom de Pleine.
public enum PartType
{
    Pleine,
    Porte,
    Fenetre,
    Plinthe,
    Faience,
    Plein = Pleine
}

public enum PositionType
{
    Principale,
    Secondaire,
    Adjacente
}

public enum MovementDirection
{
    Static,
    Left,
    Right
}

public enum ColorState
{
    None,
    BeforeSelect,
    Selected,
    Subimpact,
    Deleted
}

public enum HandlersMode
{
    None,
    CloisonDeplacement,
    PorteDeplacement,
    PorteSens
}
