// Codes des modifications MIVATIX tels que la base les stocke (modification_type, state, type_created, family_id).

// Type d'une modification : 1 ajout, 2 deplacement, 3 changement de modele, 4 lien, 5 volet roulant, 6 couleur.
// Modify, LinkLampe et AddLabelVolet sont les noms que l'electricite donne aux memes codes.
public enum TypeModification
{
    Add = 1,
    Move = 2,
    Switch_choice = 3,
    Link = 4,
    Shutter = 5,
    Color = 6,
    Delete = 7,
    Orientation = 8,
    Switch_mivatix = 9,
    Modify = Switch_choice,
    LinkLampe = Link,
    AddLabelVolet = Shutter
}

// Groupe d'envoi d'une demande : modification (TMA), numerotee sur les plans, ou choix de finitions.
public enum TypeRequest
{
    Mivatix,
    Choice
}

// Unite d'un prix (Price.type_created) : au metre lineaire, au metre carre, au forfait, une fois pour tout le lot.
public enum PricesType
{
    Linear,
    Carre,
    Forfait,
    Global
}

// Famille de phase de prix (Phase.family_id) : les cloisons sont la famille "autres".
public enum PhaseType
{
    AUTRES = 8
}

// Etat d'une modification : 0 en cours a envoyer, 2 appliquee (hors total).
public enum ModificationState
{
    PENDING = 0,
    INVALID = 2
}

public static class MIVATIXObjectState
{
    public const int NEW_TO_DATABASE = 0;
    public const int DATABASE_VALIDATED = 2;
}
