// Surface sur laquelle un objet se deplace.
public enum MovableType
{
    Floor,
    Vertical,
    Ceiling
}
