/// <summary>
/// Integer enable flags for hiding, measuring, view change, render and lighting, stored per program
/// and appartement.
/// </summary>
public class InterfaceAuthorisation
{
    public int id;
    public int program_id;
    public int appartement_id;

    public int hide_enable;
    public int mesure_enable;
    public int changeView_enable;
    public int render_enable;
    public int lighting_enable;
}
