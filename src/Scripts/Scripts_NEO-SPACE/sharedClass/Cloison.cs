/// <summary>
/// Serializable record of a Cloison: config id, start and end point ids, door points as a string,
/// size, type, glass and amplitude limits and integer flags. Init is empty.
/// </summary>
[System.Serializable]
public class Cloison {
    public int id;
    public string name;
    public int config_id;
    public int point_start;
    public int point_end;
    public string point_door;

    public float height;
    public float thick;
    public int type;

    public float glass_width;
    public float glass_ratio;
    public int limited_move;
    public float min_ampli;
    public float max_ampli;
    public int create_door;
    public int can_verriere;
    public int can_delete;

    public void Init() {

    }
}
