/*
 * Ceiling member of the same family. Start registers the instance in the manager's m_MIVATIXList
 * at the index of TypeMIVATIX.Plaf without calling base.Start. Opening is a toggle that only acts
 * once isReadyToUse is set. The data and pricing methods return at once with zero, null or no
 * effect. ModificationPlafond describes a row tied to a furniture item and its base and current
 * objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using elronor;

public class MIVATIXPlafond : MIVATIXParent
{
    public List<ModificationPlafond> m_ModificationList = new List<ModificationPlafond>();

    public override void Start()
    {
        m_TypeMIVATIX = TypeMIVATIX.Plaf;
        m_MIVATIXType = "fauxplafond";
        // Registration happens here directly, so the manager finds this instance by its type
        // index.
        MIVATIXManager.instance.m_MIVATIXList[(int)m_TypeMIVATIX] = this;
    }

    public override void Update()
    {

    }

    public override void OpenMIVATIX()
    {
        // Before the data is ready, a call is ignored entirely, including the close branch.
        if (isReadyToUse)
        {
            if (!isActivate)
            {

                base.OpenMIVATIX();
            }
            else
            {
                CloseMIVATIX();
            }
        }

      
    }

    public override void CloseMIVATIX()
    {
        if (isActivate)
        {
            base.CloseMIVATIX();
        }
    }

    public override void ResetMIVATIX()
    {
        base.ResetMIVATIX();
    }

    /// <summary>
    /// An empty list defers to the base count, and nothing in this class adds entries.
    /// </summary>
    public override int GetCountModification()
    {
        if (m_ModificationList.Count > 0)
        {
            return m_ModificationList.Count;
        }

        return base.GetCountModification();
    }

    public override IEnumerator GetModificationList()
    {
        base.GetModificationList();

        // Yields once, so a caller waiting on this coroutine resumes on the next frame.
        yield return 0;
    }

    public override IEnumerator ApplyModification()
    {
        yield return 0;
    }

    public IEnumerator UpdateModification(ModificationPlafond toUpdate)
    {
        yield return 0;
    }

    public IEnumerator DeleteModificationRequest(ModificationPlafond toDelete)
    {
        yield return 0;
    }

    public void AddModification(FurnitureBehaviour furniture, int type)
    {
    }

    public void DeleteModification(FurnitureBehaviour furniture, int type)
    {
    }

    public ModificationMIVATIX GetExistingModificationByType(int type, FurnitureBehaviour furniture)
    {
        return null;
    }

    public FurnitureBehaviour GetFurnitureLinked(ModificationMIVATIX mod)
    {
        return null;
    }

    public float GetModifPrice(FurnitureBehaviour actualFB, int type)
    {
        return 0f;
    }

    public override void UpdateModificationPriceTotal()
    {
    }

    public void PopulateModificationMenu(FurnitureBehaviour caller)
    {
    }

    public void LockUnusedCategorie()
    {
    }
}

[System.Serializable]
public class ModificationPlafond : ModificationMIVATIX
{
    public int modification_type;
    public int base_object_id;
    public int current_object_id;
    public int furniture_id;
}
