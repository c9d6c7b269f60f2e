/*
 * Holds one serializable apartment record and turns its packed text fields into Unity vectors.
 * ParseUv decodes uv_saved, a '~'-separated string of tiling, rotation and offset triples, into
 * uv_transform, which nothing else here sets. The four view getters split viewExt or viewIn on
 * '~', take the camera triple from part 0 or the target triple from part 1, and negate X. All
 * numbers are read with the invariant culture, so '.' is the decimal separator whatever the system
 * locale.
 */
using UnityEngine;
using System.Globalization;

[System.Serializable]
public class Appartement {
    public int id;
    public string name;
    public int idBuilding;
    public int idIlot;
    public int idProgram;
    public int idPromoteur;
    public string FBXpathName;
    public string filePath;
    public string floor;
    public string floorList;
    public float surface;
    public int nb_piece;
    public float price;
    public string viewExt;
    public string viewIn;
    public float lightOrientation;
    public float enviroOrientation;
    public int appart_state;
    public string uv_saved;
    public string devise;
    public UvTransform uv_transform;

    /// <summary>
    /// A null or empty uv_saved returns early and leaves uv_transform as it was. Otherwise the
    /// string needs three '~' parts, each with three '/'-separated numbers, and a malformed number
    /// makes float.Parse throw.
    /// </summary>
    public void ParseUv() {
        if(this.uv_saved == "" || this.uv_saved == null){
            return;
        }
        string[] data = this.uv_saved.Split(new char[]{'~'});
        string[] tiling = data[0].Split(new char[]{'/'});
        string[] rotation = data[1].Split(new char[]{'/'});
        string[] offset = data[2].Split(new char[]{'/'});

        Vector3 tiling_ = new Vector3(float.Parse(tiling[0], NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(tiling[1], NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(tiling[2], NumberStyles.Float, CultureInfo.InvariantCulture));
        // Rotation is stored in radians, and multiplying by 57.29578 (180/π) gives degrees, so
        // 1.5708 becomes about 90.
        Vector3 rotation_ = new Vector3(float.Parse(rotation[0], NumberStyles.Float, CultureInfo.InvariantCulture)*57.29578F, float.Parse(rotation[1], NumberStyles.Float, CultureInfo.InvariantCulture)*57.29578F, float.Parse(rotation[2], NumberStyles.Float, CultureInfo.InvariantCulture)*57.29578F);
        Vector3 offset_ = new Vector3(float.Parse(offset[0], NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(offset[1], NumberStyles.Float, CultureInfo.InvariantCulture), float.Parse(offset[2], NumberStyles.Float, CultureInfo.InvariantCulture));

        // For "2/2/1~0/1.5708/0~0.5/0/0" this builds tiling (2,2,1), rotation about (0,90,0) and
        // offset (0.5,0,0).
        this.uv_transform = new UvTransform(tiling_, rotation_, offset_, true);
    }

    /// <summary>
    /// Reads the camera triple before the first '~' of viewExt. TryParse leaves a component at 0
    /// when its text is not a number, and X is negated, so "2/1.6/-3~0/1.5/0" gives (-2, 1.6, -3).
    /// </summary>
    public Vector3 GetViewExtCam(){
        string[] data = this.viewExt.Split(new char[]{'~'});
        string[] tiling = data[0].Split(new char[]{'/'});

        float x = 0;
        float y = 0;
        float z = 0;

        float.TryParse(tiling[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
        float.TryParse(tiling[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
        float.TryParse(tiling[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z);

        Vector3 cam = new Vector3(-x,y,z);
        return cam;
    }
    
    /// <summary>
    /// Reads the target triple after the first '~' of viewExt, parsed like GetViewExtCam; the
    /// example there gives (0, 1.5, 0).
    /// </summary>
    public Vector3 GetViewExtTar(){
        string[] data = this.viewExt.Split(new char[]{'~'});
        string[] tiling = data[1].Split(new char[]{'/'});


        float x = 0;
        float y = 0;
        float z = 0;

        float.TryParse(tiling[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
        float.TryParse(tiling[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
        float.TryParse(tiling[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z);

        Vector3 tar = new Vector3(-x,y,z);
        return tar;
    }

    /// <summary>
    /// Interior counterpart of GetViewExtCam, reading the camera triple from viewIn.
    /// </summary>
    public Vector3 GetViewInCam(){
        string[] data = this.viewIn.Split(new char[]{'~'});
        string[] tiling = data[0].Split(new char[]{'/'});

        float x = 0;
        float y = 0;
        float z = 0;

        float.TryParse(tiling[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
        float.TryParse(tiling[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
        float.TryParse(tiling[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z);

        Vector3 cam = new Vector3(-x,y,z);
        return cam;
    }

    /// <summary>
    /// Target triple from viewIn, parsed and X-negated like the other getters.
    /// </summary>
    public Vector3 GetViewInTar(){
        string[] data = this.viewIn.Split(new char[]{'~'});
        string[] tiling = data[1].Split(new char[]{'/'});

        float x = 0;
        float y = 0;
        float z = 0;

        float.TryParse(tiling[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
        float.TryParse(tiling[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
        float.TryParse(tiling[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z);

        Vector3 tar = new Vector3(-x,y,z);
        return tar;
    }
}
