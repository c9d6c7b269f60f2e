/*
 * Holds label records deserialised from the server and turns their delimited text fields into
 * vectors and id lists, parsing numbers with the invariant culture so "." is the decimal mark
 * whatever the locale.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System;

/// <summary>
/// Parsed texture placement; a default value has _Set false, which marks it as unparsed.
/// </summary>
[Serializable]
public struct UvTransform
{
    public Vector3 _Pos;
    public Vector3 _Rot; 
    public Vector3 _Scl;
    public bool _Set;

    public UvTransform(Vector3 pos, Vector3 rot, Vector3 scl, bool set)
    {
        _Pos = pos;
        _Rot = rot;
        _Scl = scl;
        _Set = set;
    }
}

[Serializable] 
public class Label
{
    public int id;
    public string name;
    public int idConfiguration;
    public int type; //--> 1:wall, 2:Ceil, 3:Ground, 4:objet
    public string surfaceList;
    public string materialList;
    public string position;
    public int idPreset;
    public float textureRotation;
    public float surface;
    public string additionalText;
    public string UV_offset;
    public string linkedLabel;
    public float price;
    public int MIVATIX_type; // 0 --> Revetement; 1 --> Linéaire; 2 --> Surface/volume

    public string uv_saved;
    public UvTransform uv_transform;

    /// <summary>
    /// Filled by ParseOffset and never cleared, so calling it twice appends duplicates.
    /// </summary>
    public List<Vector2> offsetList = new List<Vector2>();
    public List<int> linkedList = new List<int>();

    public void ParseUv()
	{
        // Null or empty leaves uv_transform at its default, with _Set false.
        if (uv_saved == "" || uv_saved == null)
            return;

        // The format is three "~" groups of three "/" values; "1/2/3~0/90/0~1/1/1" gives position
        // (1,2,3), rotation (0,90,0) and scale (1,1,1).
        var v = uv_saved.Split('~');

        var p = v[0].Split('/');
        var r = v[1].Split('/');
        var s = v[2].Split('/');
        var pos = new Vector3(
            float.Parse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture),
            float.Parse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture),
            float.Parse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture)
            );
        var rot = new Vector3(
            float.Parse(r[0], NumberStyles.Float, CultureInfo.InvariantCulture),
            float.Parse(r[1], NumberStyles.Float, CultureInfo.InvariantCulture),
            float.Parse(r[2], NumberStyles.Float, CultureInfo.InvariantCulture)
            );
        var scl = new Vector3(
            float.Parse(s[0], NumberStyles.Float, CultureInfo.InvariantCulture),
            float.Parse(s[1], NumberStyles.Float, CultureInfo.InvariantCulture),
            float.Parse(s[2], NumberStyles.Float, CultureInfo.InvariantCulture)
            );

        uv_transform = new UvTransform(pos, rot, scl, true);
    }

    public void ParseOffset()
    {
        // Links are parsed first, so they are read even when there are no offsets.
        ParseLink();

        if (UV_offset == "")
        {
            return;
        }

        // Empty segments are skipped, so "0.5/1~~2/3" yields (0.5,1) and (2,3).
        string[] offsets = UV_offset.Split('~');

        for(int i=0; i<offsets.Length; i++)
        {
            if(offsets[i] != "")
            {
                var pos = offsets[i].Split('/');
                offsetList.Add(new Vector2(
                    float.Parse(pos[0], NumberStyles.Float, CultureInfo.InvariantCulture),
                    float.Parse(pos[1], NumberStyles.Float, CultureInfo.InvariantCulture)
                    ));
            }
        }
    }

    void ParseLink()
    {
        if (linkedLabel == "")
        {
            return;
        }

        // Non-numeric entries are dropped silently, so "12/ab/7" gives 12 and 7.
        string[] links = linkedLabel.Split('/'); //idObject LabelFurnitureLinked
        for(int i=0; i< links.Length; i++)
        {
            if (links[i] != "")
            {
                int try_link = -1;
                if (int.TryParse(links[i], out try_link))
                {
                    linkedList.Add(try_link);
                }
            }
        }
    }

    /// <summary>
    /// Values that fail to parse stay 0, and X is negated, so "1.5/2/3" returns (-1.5, 2, 3).
    /// </summary>
    public Vector3 GetPosition()
    {
        string[] splitPos = position.Split('/');

        float posX = 0, posY = 0, posZ = 0;
        float.TryParse(splitPos[0], NumberStyles.Float, CultureInfo.InvariantCulture, out posX);
        float.TryParse(splitPos[1], NumberStyles.Float, CultureInfo.InvariantCulture, out posY);
        float.TryParse(splitPos[2], NumberStyles.Float, CultureInfo.InvariantCulture, out posZ);

        return new Vector3(-posX, posY, posZ);
    }
}
