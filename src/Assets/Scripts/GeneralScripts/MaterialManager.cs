/*
 * Runs a single MaterialManager that survives scene loads and, when it starts, posts to four
 * server scripts and fills four public lookup lists (families, finishes, materials, types) from
 * the replies. The four requests run as separate coroutines with no fixed order between them, so
 * code that reads the lists must not assume any of them is filled yet. The same class turns base64
 * data-URI strings into sprites, which it hands back through a callback, and offers two static
 * base64 helpers. The file ends with the plain record classes those lists hold and a catalogue
 * object whose GenerateArray turns its JSON-like text fields into typed lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class MaterialManager : MonoBehaviour
{
    /// <summary>
    /// Holds the first MaterialManager to wake; any later one destroys its own GameObject in Awake.
    /// </summary>
    public static MaterialManager instance;

    public List<LabelComponent> matDives = new List<LabelComponent>();

    public Texture[] m_LabelTexture;

    public Sprite[] m_MIVATIXIcon;
    public Texture m_AlternateWallFrise;
    public Texture m_AlternateWallFaience;

    public Material m_Verre;
    public Material m_Mirroir;
    public Material m_Sol;
    public Material m_Mur;
    public Material m_Cloison;
    public Material m_Invisible;
    public Material m_None;

    public Texture m_SecTexture;
    public Texture m_HumideTexture;

    public Material m_OkayMaterial;

    public GameObject m_EnvSphere;

    public Shader m_MirrorShader;

    public int totalMat;

    void Awake()
    {
        // The first instance keeps itself and is marked DontDestroyOnLoad, so the loaded lists
        // persist across scenes; a duplicate from a reloaded scene removes its whole GameObject,
        // not just this component.
        if (instance)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    void Start()
    {
        // All four requests start together and finish independently. A failed request only logs
        // its error, so that list stays empty while the others may still fill.
        StartCoroutine(GetMaterialFamily());
        StartCoroutine(GetMaterialFinish());
        StartCoroutine(GetMaterialMaterial());
        StartCoroutine(GetMaterialType());
    }

    void Update()
    {

    }

    /// <summary>
    /// //////////// SELECT MATERIAL SHOP/////////////
    /// </summary>

    #region Material URL

    private readonly string m_ReadMaterialFamily = "library/phps/unity/appartement/ReadMaterialFamily.php";
    /// <summary>
    /// These are relative paths; each request prefixes them with LoadingManager.root.
    /// </summary>
    private readonly string m_ReadMaterialFinish = "library/phps/unity/appartement/ReadMaterialFinish.php";
    private readonly string m_ReadMaterialMaterial = "library/phps/unity/appartement/ReadMaterialMaterial.php";
    private readonly string m_ReadMaterialType = "library/phps/unity/appartement/ReadMaterialType.php";

    #endregion

    #region Material Lists

    /// <summary>
    /// These lists are only ever appended to. Running a request coroutine again adds a second copy
    /// of every record.
    /// </summary>
    public List<MaterialFamily> m_MaterialFamilyList = new List<MaterialFamily>();
    public List<MaterialFinish> m_MaterialFinishList = new List<MaterialFinish>();
    public List<MaterialMaterial> m_MaterialMaterialList = new List<MaterialMaterial>();
    public List<MaterialType> m_MaterialTypeList = new List<MaterialType>();

    #endregion

    #region GageList

    /// <summary>
    /// Posts wantedId=1 and turns each piece returned by LoadFile.ClearArrayForDeserializeLabel
    /// into one MaterialFamily. Pieces in the middle get wrapped in braces, the last piece only
    /// gets a leading "{", and a lone piece is left as it is. The text between the first "{" and
    /// the next "}" is then wrapped again and deserialized.
    /// </summary>
    IEnumerator GetMaterialFamily()
    {
        WWWForm form = new WWWForm();
        form.AddField("wantedId", 1);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMaterialFamily, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        // Receive the answer and process it
        yield return www.SendWebRequest();

        //Return des messages
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string dataText = www.downloadHandler.text;
            string[] dataArray = LoadFile.ClearArrayForDeserializeLabel(dataText);

            // Worked example for a middle piece: "id":3,"name":"Oak" becomes
            // {"id":3,"name":"Oak"}. Splitting on "{" gives ["", "id":3,"name":"Oak"}], and
            // splitting the second part on "}" gives "id":3,"name":"Oak". That is rewrapped as the
            // JSON object. Records therefore need to be flat, with no "}" inside a value, or they
            // are cut short.
            for (var i = 0; i < dataArray.Length; i++)
            {
                //On vérifie que la longueur de l'array n'est pas de 1, afin de choisir le [] à la fin de la data
                if (dataArray.Length == 1)
                {
                    // A lone piece is kept unchanged, so it must already carry its own "{" or fall
                    // back to the branch below.
                    dataArray[i] = dataArray[i];
                }
                else if (i == 0)
                {
                    //String au début du Array
                    dataArray[i] = "{" + dataArray[i] + "}";
                }
                else if (i == dataArray.Length - 1)
                {
                    //String à la fin du Array
                    dataArray[i] = "{" + dataArray[i];
                }
                else
                {
                    //Milieux du String
                    dataArray[i] = "{" + dataArray[i] + "}";
                }
                //[{
                string[] stringSeparatorsstart = new string[] { "{" };
                string[] deserializeThisSplitstart = dataArray[i].Split(stringSeparatorsstart, StringSplitOptions.None);

                //}]
                string[] stringSeparators = new string[] { "}" };
                // This fallback is only used when the piece contains no "{", which can only be a
                // lone piece. Index 0 of dataArray is then that same piece.
                string[] deserializeThis = dataArray;
                if (deserializeThisSplitstart.Length > 1)
                {
                    deserializeThis = deserializeThisSplitstart[1].Split(stringSeparators, StringSplitOptions.None);
                }

                // JsonUtility fills the public fields whose names match the JSON keys. Keys that
                // are missing leave the defaults.
                m_MaterialFamilyList.Add(JsonUtility.FromJson<MaterialFamily>("{" + deserializeThis[0] + "}"));



            }
            yield return 0;
        }
        yield return 0;
    }

    /// <summary>
    /// Uses the same request and parsing steps as GetMaterialFamily against the finish script,
    /// filling m_MaterialFinishList.
    /// </summary>
    IEnumerator GetMaterialFinish()
    {
        WWWForm form = new WWWForm();
        form.AddField("wantedId", 1);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMaterialFinish, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        // Receive the answer and process it
        yield return www.SendWebRequest();

        //Return des messages
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string dataText = www.downloadHandler.text;
            string[] dataArray = LoadFile.ClearArrayForDeserializeLabel(dataText);

            for (var i = 0; i < dataArray.Length; i++)
            {
                //On vérifie que la longueur de l'array n'est pas de 1, afin de choisir le [] à la fin de la data
                if (dataArray.Length == 1)
                {
                    dataArray[i] = dataArray[i];
                }
                else if (i == 0)
                {
                    //String au début du Array
                    dataArray[i] = "{" + dataArray[i] + "}";
                }
                else if (i == dataArray.Length - 1)
                {
                    //String à la fin du Array
                    dataArray[i] = "{" + dataArray[i];
                }
                else
                {
                    //Milieux du String
                    dataArray[i] = "{" + dataArray[i] + "}";
                }
                //[{
                string[] stringSeparatorsstart = new string[] { "{" };
                string[] deserializeThisSplitstart = dataArray[i].Split(stringSeparatorsstart, StringSplitOptions.None);

                //}]
                string[] stringSeparators = new string[] { "}" };
                string[] deserializeThis = dataArray;
                if (deserializeThisSplitstart.Length > 1)
                {
                    deserializeThis = deserializeThisSplitstart[1].Split(stringSeparators, StringSplitOptions.None);
                }

                m_MaterialFinishList.Add(JsonUtility.FromJson<MaterialFinish>("{" + deserializeThis[0] + "}"));



            }
            yield return 0;
        }
        yield return 0;
    }
    /// <summary>
    /// Uses the same request and parsing steps as GetMaterialFamily against the material script,
    /// filling m_MaterialMaterialList.
    /// </summary>
    IEnumerator GetMaterialMaterial()
    {
        WWWForm form = new WWWForm();
        form.AddField("wantedId", 1);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMaterialMaterial, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        // Receive the answer and process it
        yield return www.SendWebRequest();

        //Return des messages
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string dataText = www.downloadHandler.text;
            string[] dataArray = LoadFile.ClearArrayForDeserializeLabel(dataText);

            for (var i = 0; i < dataArray.Length; i++)
            {
                //On vérifie que la longueur de l'array n'est pas de 1, afin de choisir le [] à la fin de la data
                if (dataArray.Length == 1)
                {
                    dataArray[i] = dataArray[i];
                }
                else if (i == 0)
                {
                    //String au début du Array
                    dataArray[i] = "{" + dataArray[i] + "}";
                }
                else if (i == dataArray.Length - 1)
                {
                    //String à la fin du Array
                    dataArray[i] = "{" + dataArray[i];
                }
                else
                {
                    //Milieux du String
                    dataArray[i] = "{" + dataArray[i] + "}";
                }
                //[{
                string[] stringSeparatorsstart = new string[] { "{" };
                string[] deserializeThisSplitstart = dataArray[i].Split(stringSeparatorsstart, StringSplitOptions.None);

                //}]
                string[] stringSeparators = new string[] { "}" };
                string[] deserializeThis = dataArray;
                if (deserializeThisSplitstart.Length > 1)
                {
                    deserializeThis = deserializeThisSplitstart[1].Split(stringSeparators, StringSplitOptions.None);
                }

                m_MaterialMaterialList.Add(JsonUtility.FromJson<MaterialMaterial>("{" + deserializeThis[0] + "}"));



            }
            yield return 0;
        }
        yield return 0;
    }
    /// <summary>
    /// Uses the same request and parsing steps as GetMaterialFamily against the type script.
    /// MaterialType also reads a family_id key, which links each type to a family.
    /// </summary>
    IEnumerator GetMaterialType()
    {
        WWWForm form = new WWWForm();
        form.AddField("wantedId", 1);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMaterialType, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        // Receive the answer and process it
        yield return www.SendWebRequest();

        //Return des messages
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string dataText = www.downloadHandler.text;
            string[] dataArray = LoadFile.ClearArrayForDeserializeLabel(dataText);

            for (var i = 0; i < dataArray.Length; i++)
            {
                //On vérifie que la longueur de l'array n'est pas de 1, afin de choisir le [] à la fin de la data
                if (dataArray.Length == 1)
                {
                    dataArray[i] = dataArray[i];
                }
                else if (i == 0)
                {
                    //String au début du Array
                    dataArray[i] = "{" + dataArray[i] + "}";
                }
                else if (i == dataArray.Length - 1)
                {
                    //String à la fin du Array
                    dataArray[i] = "{" + dataArray[i];
                }
                else
                {
                    //Milieux du String
                    dataArray[i] = "{" + dataArray[i] + "}";
                }
                //[{
                string[] stringSeparatorsstart = new string[] { "{" };
                string[] deserializeThisSplitstart = dataArray[i].Split(stringSeparatorsstart, StringSplitOptions.None);

                //}]
                string[] stringSeparators = new string[] { "}" };
                string[] deserializeThis = dataArray;
                if (deserializeThisSplitstart.Length > 1)
                {
                    deserializeThis = deserializeThisSplitstart[1].Split(stringSeparators, StringSplitOptions.None);
                }

                m_MaterialTypeList.Add(JsonUtility.FromJson<MaterialType>("{" + deserializeThis[0] + "}"));



            }
            yield return 0;
        }
        yield return 0;
    }
    #endregion

    #region FirstImage

    /// <summary>
    /// Expects a data-URI style string such as "prefix,base64data" and decodes only the text after
    /// the first comma. A null string or one shorter than 4 characters ends the coroutine without
    /// calling the callback, so the caller gets no sprite at all.
    /// </summary>
    public IEnumerator LoadImage(string imgSrc, Action<Sprite> callback)
    {
        if (imgSrc == null || imgSrc.Length < 4)
        {
            yield break;
        }
        byte[] bytes = Convert.FromBase64String(imgSrc.Split(',')[1]);

        // The 4x4 size is only a starting size, because Texture2D.LoadImage resizes the texture to
        // the decoded PNG or JPG.
        Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
        tex.filterMode = FilterMode.Bilinear;
        tex.LoadImage(bytes);
        // The sprite covers the whole texture, and its pivot is centred at (0.5, 0.5).
        Sprite thisSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

        callback(thisSprite);
        yield return 0;
    }

    /// <summary>
    /// Works the same way as LoadImage; starting the texture at 1x1 instead of 4x4 makes no
    /// difference once LoadImage has resized it.
    /// </summary>
    public IEnumerator LoadImageIcon(string imgSrc, Action<Sprite> callback)
    {
        if (imgSrc == null || imgSrc.Length < 4)
        {
            yield break;
        }
        byte[] bytes = Convert.FromBase64String(imgSrc.Split(',')[1]);

        Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        tex.filterMode = FilterMode.Bilinear;
        tex.LoadImage(bytes);
        Sprite thisSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

        callback(thisSprite);
        yield return 0;
    }

    /// <summary>
    /// Converts URL-safe base64 to the standard alphabet by mapping '-' to '+' and '_' to '/', then
    /// pads with '=' up to the next multiple of 4. Example: "ab-" (length 3) becomes "ab+=", and a
    /// length of 6 pads to 8. Convert.FromBase64String throws FormatException if the padded text is
    /// still not valid, for example a length-5 input padded with three '='.
    /// </summary>
    public static byte[] DecodeUrlBase64(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/').PadRight(4 * ((s.Length + 3) / 4), '=');
        return Convert.FromBase64String(s);
    }

    /// <summary>
    /// After trimming, the string passes only if its length is a multiple of 4 and it uses the
    /// standard alphabet followed by at most three '='. "QUJD" passes, "QUJ" fails on length,
    /// URL-safe '-' or '_' fails, and an empty string passes.
    /// </summary>
    public static bool IsBase64String(string s)
    {
        s = s.Trim();
        return (s.Length % 4 == 0) && System.Text.RegularExpressions.Regex.IsMatch(s, @"^[a-zA-Z0-9\+/]*={0,3}$", System.Text.RegularExpressions.RegexOptions.None);

    }
    #endregion
}



/// <summary>
/// ////////////// CLASS MATERIAL ////////////////////
/// /// </summary>

#region CLASS MATERIAL

public class MaterialFamily
{
    public int id;
    public int user_id;
    public string created_at;
    public string name;
}
public class MaterialFinish
{
    public int id;
    public int user_id;
    public string created_at;
    public string name;
}
public class MaterialMaterial
{
    public int id;
    public int user_id;
    public string created_at;
    public string name;
}
public class MaterialType
{
    public int id;
    public int family_id;
    public int user_id;
    public string created_at;
    public string name;
}
#endregion

/// //////////////////// MATERIAL EDITOR CLASS /// 
/// 
[Serializable]
public class ZoneMat
{
    /// <summary>
    /// Names one zone and lists the material ids used in it.
    /// </summary>
    public string zone;
    public int[] mat;
}

[Serializable]
public class ZoneMatList
{
    /// <summary>
    /// This is the shape zone_mat must have for GenerateArray, meaning an object with a "zoneMats"
    /// array.
    /// </summary>
    public ZoneMat[] zoneMats;
}

[Serializable]
public class ListObjectDIVE
{
    public ObjectDIVE[] listObject;
}

[Serializable]
public class ObjectDIVE
{
    public int id;
    public int user_id;
    public DateTime created_at;

    public float price;
    public string name;
    /// <summary>
    /// This is raw JSON text. GenerateArray parses it into matList unless it is exactly "[]".
    /// </summary>
    public string zone_mat;
    // Library
    public string library;

    //Objet
    public string promoteur;
    public string collection;
    public string category;
    /// <summary>
    /// This holds a bracketed list of ids as text; GenerateArray parses it into m_LocationID.
    /// </summary>
    public string location;
    /// <summary>
    /// Uses the same bracketed-id text format as location, parsed into m_TypeID.
    /// </summary>
    public string type;
    public string maker;
    public string reference;
    public string detail;
    public string link;

    //Image And PDF
    public string img_name;
    public int img_file;
    public string pdf_name;
    public int pdf_file;

    //MIVATIX Icon
    public string icon;

    //Toggle
    public bool technical;
    public bool editable;

    public int modified_by;
    public DateTime modified_at;

    public ZoneMatList matList;
    /// <summary>
    /// These lists are filled only by GenerateArray, which appends without clearing. Calling it
    /// twice duplicates every id.
    /// </summary>
    public List<int> m_LocationID = new List<int>();
    public List<int> m_TypeID = new List<int>();

    /// <summary>
    /// Parses zone_mat, location and type. It must be called after the object's fields are filled
    /// and before matList or the id lists are read.
    /// </summary>
    public void GenerateArray()
    {
        // When zone_mat is "[]", matList is left as it was, so it stays unset unless something
        // else assigned it.
        if (zone_mat != "[]")
        {
            matList = JsonUtility.FromJson<ZoneMatList>(zone_mat);
        }
        // Brackets, quotes and commas all act as separators, and RemoveEmptyEntries drops the gaps
        // between them. Example: ["3","7"] yields "3" and "7", and the plain form [3,7] yields the
        // same two pieces.
        string[] newString = new string[] { "[", "\"",",", "]" };
        string[] newList;
        newList = location.Split(newString, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < newList.Length; i++)
        {
            if (newList[i] != "")
            {
                // Int32.Parse accepts surrounding spaces, so "[3, 7]" still gives 3 and 7. Any
                // other non-digit piece throws FormatException.
                m_LocationID.Add(Int32.Parse(newList[i]));
            }
        }

        // Uses the same splitting and parsing as location, applied to type and filling m_TypeID.
        newList = type .Split(newString, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < newList.Length; i++)
        {
            if (newList[i] != "")
            {
                m_TypeID.Add(Int32.Parse(newList[i]));
            }
        }
    }
    
}
