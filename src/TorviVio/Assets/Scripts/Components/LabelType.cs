// Type d'etiquette (Label.type), tel que CanvasManager.GetLabelParentByType range les etiquettes.
public enum LabelType
{
    Revetement = 1,
    Peinture = 2,
    Camera = 3,
    Plinthe = 4,
    Personalisable = 5,
    PermutableTerrasse = 6,
    OptionVoletRoulant = 7,
    BloqueLabel = 8,
    SelectionSDB = 9,
    Plomberie = 10,
    TutoMessage = 11,
    Faience = 12,
    made_plinthe = 13,
    Electricite = 14
}
