using System;
using System.Collections.Generic;

public class RenderRequest
{
    public int user;                // int user id          
    public string mail;             // Sending mail         
    public string Ip;               // Client IP
    public string appartement;      // Appartment name        
    public int state;
    public string model;            // 3d model name        
    public int width;               // Render ImageX        
    public int height;              // Render ImageY        
    public float posX;              // Render Position X        
    public float posY;              // Render Position Y        
    public float posZ;              // Render Position Z        
    public float targetX;           // Render Target X          
    public float targetY;           // Render Target Y          
    public float targetZ;           // Render Target Z          
    public int renderType;          // Render as "Still" or "Pano"          
    public string destinationPath;  // Render path to upload        
    public float enviroOrientation; // Object orientation
}

/// <summary>
/// /////////////////////////////PROGRAM////////////////////////////////
/// </summary>

[Serializable]
public class ProgramInfo
{
    public int id;                  // Program id
    public string name;             // Program name
    public int idPromoteur;         // Promoteur id
    public string Ville;            // Promoteur ville
    public string CodePostal;       // Code postal

    public string dealer_name;
    public string dealer_adress;
    public string dealer_cp;
    public string dealer_city;

    public int crm_id;
    public string crm_url;
    public Phase[] phases;          // Program phase list

    /// <summary>
    /// Returns the first phase whose family_id matches, or null when none does. phases must be
    /// assigned, since a null array throws on Length.
    /// </summary>
    public Phase FamilyPhase(int family_id)
    {
        for (int i = 0; i < phases.Length; i++)
        {
            if (phases[i].family_id == family_id)
            {
                return phases[i];
            }
        }
        return null;
    }
}
/// <summary>
/// Enumerates familylist through a non-generic enumerator, so foreach yields object items that need
/// a cast to Family.
/// </summary>
[Serializable]
public class Families : System.Collections.IEnumerable // List of different families of an object
{
    public Family[] familylist;    // Families list

    /// <summary>
    /// Each call builds a new enumerator positioned before the first item, so separate loops never
    /// share a position.
    /// </summary>
    public System.Collections.IEnumerator GetEnumerator()
    {
        return new FamilyEnumerator(familylist);
    }

    public Family Get(int _index)
    {
        return familylist[_index];
    }

    /// <summary>
    /// First family whose code equals "elec" exactly (case-sensitive), or null if absent. The whole
    /// list is scanned on every read.
    /// </summary>
    public Family Elec
    {
        get
        {
            for (int i = 0; i < familylist.Length; i++)
            {
                if (familylist[i].code == "elec")
                {
                    return familylist[i];
                }
            }
            return null;
        }
    }

    private class FamilyEnumerator : System.Collections.IEnumerator
    {
        public Family[] familylist;

        // Enumerators are positioned before the first element
        // until the first MoveNext() call.
        int position = -1;

        public FamilyEnumerator(Family[] list)
        {
            familylist = list;
        }

        System.Collections.IEnumerator getEnumerator()
        {
            return (System.Collections.IEnumerator)this;
        }

        public bool MoveNext()
        {
            position++;
            return (position < familylist.Length);
        }

        public void Reset()
        {
            position = -1;
        }

        public object Current
        {
            get
            {
                // Reading before the first MoveNext, or after MoveNext has returned false, indexes
                // outside the array. That is reported as InvalidOperationException, as the
                // IEnumerator contract expects.
                try
                {
                    return familylist[position];
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}

[Serializable]
public class Family // One object family
{
    public int id = -1;                     // Family id
    public string code = "";                // Family code
    public string label = "";              // Family labe

    public Modification[] modifications;  // Modifications list
}

[Serializable]
public class Modification   // One family modified object
{
    public int id;               // Modification id
    public int family_id;        // Modification family id
    public string code = "";    // Modification code
    public string label = "";   // Modification label
}

[Serializable]
public class Phase  // One program Phase
{
    public int id;              // Phase id
    public int program_id;      // Related program id
    public int family_id;       // Related family id

    public string date1 = "";
    public string date2 = "";
    public string date3 = "";
    public string date4 = "";

    public Price[] prices;      // Arrays of prices

    /// <summary>
    /// Dates are parsed with the current culture on every call, and an empty or malformed date
    /// throws FormatException. The checks read date1, date2 and date3 as ascending. The result is
    /// always 0, 1 or 2.
    /// </summary>
    public int GetPhaseStep()   // Used to know which price we need depending of the date
    {
        DateTime now = DateTime.Now;

        DateTime date1_ = DateTime.Parse(date1);
        DateTime date2_ = DateTime.Parse(date2);
        DateTime date3_ = DateTime.Parse(date3);
        DateTime date4_ = DateTime.Parse(date4);

        //Vérifier les date de chaque phases
        List<DateTime> dateList = new List<DateTime>();

        //On ajoute les dates dans une liste
        dateList.Add(date1_);
        dateList.Add(date2_);
        dateList.Add(date3_);
        dateList.Add(date4_);
        
        // A time before date1 also gives step 0, the same as the first window.
        if (now.Ticks < dateList[0].Ticks)
        {
            return 0;
        }

        // Only the windows strictly between date1 and date2 (step 0) and strictly between date2
        // and date3 (step 1) are tested. Any other time, an exact boundary included, ends at step
        // 2.
        for (int i = 0; i < 2; i++)
        {
            if (now.Ticks > dateList[i].Ticks) 
            {
                if (now.Ticks < dateList[i + 1].Ticks)
                {
                    return i;
                }
            }
        }
        return 2;
    }

    /// <summary>
    /// First price matching both the modification and the step, or null. prices must be non-null.
    /// </summary>
    public Price GetPrice(int modification_id, int phase_step)  // Get object price from modification id and phase step
    {
        for (int i = 0; i < prices.Length; i++)
        {
            if (prices[i].family_phase_step == phase_step && prices[i].modification_id == modification_id)
            {
                return prices[i];
            }
        }
        return null;
    }
}

[Serializable]
public class Price // One price (attached to a modification in one program phase)
{
    public int id;                      // Price id
    public int family_phase_id;         // Related phase id
    public int family_phase_step;       // Phase step (0 = increase price / 1 = flat price / 2 = final price)
    public int modification_id;          // Related modification id

    public int type_created;            // 0 = Parts, 1 = Complet 

    public float price;                 // Object price
    public float install;               // Installation fee
    public float resale_margin;         // Resale promoter margin
    public float tva;                   // Tva on (object price + install fee)

    /// <summary>
    /// Rates are whole percentages. Type 0: price 100, install 20, margin 10 and tva 20 give 120 ×
    /// 1.1 × 1.2 = 158.4. Any other type ignores install and margin, so 100 × 1.2 = 120.
    /// </summary>
    public float SellingPrice           // Price + install fee + resale margin, with tva
    {
        get
        {
            if (type_created == 0)
            {
                return ((price + install) * (1 + (resale_margin / 100)) * (1 + (tva / 100)));
            }
            return (price * (1 + (tva / 100)));
        }
    }

}


/// <summary>
/// BUILDING CLASS
/// /// </summary>
/// 
[Serializable]
public class BuildingInfo
{
    public int id;          // Promoteur id
    public string name;     // Promoteur name
    public string Adresse;  // Promoteur addresse        
}
