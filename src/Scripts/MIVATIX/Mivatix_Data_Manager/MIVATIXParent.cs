/*
 * Base behaviour for each modification category. It registers itself in MIVATIXManager's list at
 * the index of its TypeMIVATIX, loads its modifications through the overridable
 * GetModificationList coroutine, and opens or closes the shared right menu, popup title, icons and
 * custom labels. Subclasses override the virtual hooks for list loading, counts, prices and the
 * ready and sent events, and reuse the shared helpers. Server calls post WWWForm data to scripts
 * under LoadingManager.root and only log errors. Scene helpers raycast down onto layer 9 to turn
 * positions into floor names, and collect floor objects by name. ResetMIVATIX closes the menu,
 * clears the state and reloads the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using elronor;

public class MIVATIXParent : MonoBehaviour
{
    /// <summary>
    /// Open flag. The base class never sets it; subclasses such as MIVATIXOptions flip it in their
    /// OpenMIVATIX and CloseMIVATIX.
    /// </summary>
    public bool isActivate;
    /// <summary>
    /// Cleared by ResetMIVATIX and set by a subclass once its list has loaded; MIVATIXOptions
    /// refuses to open while it is false.
    /// </summary>
    public bool isReadyToUse;
    /// <summary>
    /// Together with isActivateInManager, this must be true for SendRequestOfModification to post
    /// anything; MIVATIXOptions sets it in OnReadyMIVATIX.
    /// </summary>
    public bool isDateValid;
    public bool isActivateInManager = true;

    public DateTime m_StartDate;
    public DateTime m_EndDate;

    /// <summary>
    /// Lowercase category key such as "sol". GetIdOfTypeMIVATIX and SendRequestOfModification map
    /// it to a numeric id, SendActivity puts it in the activity label and OpenMIVATIX shows it in
    /// capitals as the popup title.
    /// </summary>
    public string m_MIVATIXType = "";
    /// <summary>
    /// Used as the index into MIVATIXManager.m_MIVATIXList and matched against
    /// MyProjectElement.m_MIVATIX.
    /// </summary>
    public TypeMIVATIX m_TypeMIVATIX;

    /// <summary>
    /// Pushed to the matching MyProjectElement by UpdateDisplayedPrice.
    /// </summary>
    public float m_TotalPrice;

    /// <summary>
    /// Both icons must be assigned, because OpenMIVATIX and CloseMIVATIX call GetComponent on them;
    /// only their IconRecolor component may be missing.
    /// </summary>
    public GameObject m_IconMIVATIXConfigurateur;
    public GameObject m_IconMIVATIXConfigurateurMobile;

    public TextMeshProUGUI m_CalendarTextDate;
    public TextMeshProUGUI m_MyProjectTextPrice;
    public TextMeshProUGUI m_CalendarDatePortrait;
    public TextMeshProUGUI m_MyProjectPricePortrait;

    /// <summary>
    /// Its id is posted, and its state set to 1, by SendRequestOfModification.
    /// </summary>
    public MIVATIX m_MIVATIXObject;

    /// <summary>
    /// Floor objects collected by FindAllFloor each time the menu opens; cleared by ResetMIVATIX.
    /// </summary>
    public List<GameObject> allUsableFloors = new List<GameObject>();

    // APPEL DE PHP
    readonly string m_UpdatePricePhp = "library/phps/unity/MIVATIX/UpdateMIVATIXPrice.php";
    readonly string m_UpdateMIVATIXState = "library/phps/unity/MIVATIX/UpdateMIVATIXState.php";
    readonly string m_SendRequestPhp = "library/phps/unity/MIVATIX/SendRequestMIVATIX2.php";

    /// <summary>
    /// Target of SendActivity, which logs each modification change for the client.
    /// </summary>
    readonly string m_ClientActivity = "library/phps/unity/client/SendAction.php";

    /// <summary>
    /// Starts the asynchronous list load, then registers this instance in the manager slot for its
    /// type. A subclass must set m_TypeMIVATIX before this runs, or the slot picked is whatever
    /// value the field holds.
    /// </summary>
    public virtual void Start()
    {
        StartCoroutine(GetModificationList());
        MIVATIXManager.instance.m_MIVATIXList[(int)m_TypeMIVATIX] = this;
    }

    public virtual void Update() //appelé à chaque frame
    {
        
    }

    public virtual void OpenMIVATIX() //Affiche les menus et descriptions dans l'UI des MIVATIX
    {
        // Hides the renderers under the label camera while the menu is open; CloseMIVATIX shows
        // them again only in exploration mode.
        CanvasManager.instance.SetLabelChildRendererActive(CanvasManager.instance.m_LabelCamera.transform, false);

        CanvasManager.instance.ResetInterface();
        // The popup title is the category key in capitals, so "sol" becomes "SOL".
        CanvasManager.instance.m_LabelPopup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = m_MIVATIXType.ToUpper();
        // Refreshes allUsableFloors every time the menu opens, so floors added or activated since
        // the last opening are picked up.
        FindAllFloor();
        // Shows only this category's custom labels; labels of other categories keep their current
        // state.
        DisplayCustomLabel(true);

        CanvasManager.instance. SetMIVATIXLastCliked(m_TypeMIVATIX);
        CanvasManager.instance.ToggleGeneralMenu(CanvasManager.instance.m_RightMenu, true, false, true);
        if (m_IconMIVATIXConfigurateur.GetComponent<IconRecolor>() != null)
        {
            m_IconMIVATIXConfigurateur.GetComponent<IconRecolor>().SetState(true);
        }

        if (m_IconMIVATIXConfigurateurMobile.GetComponent<IconRecolor>() != null)
        {
            m_IconMIVATIXConfigurateurMobile.GetComponent<IconRecolor>().SetState(true);
        }

        // Marks this category as the active one in the manager; CloseMIVATIX does not clear it.
        MIVATIXManager.instance.mivatix_active = m_TypeMIVATIX;
    }

    public virtual void CloseMIVATIX() //Repasse l'UI sur null, aucun menu ouvert
    {
        // Labels come back only in exploration mode; in other input modes they stay hidden after
        // closing.
        if(InputController.instance.m_InputMode == InputController.InputMode.EXPLORATION)
        {
            CanvasManager.instance.SetLabelChildRendererActive(CanvasManager.instance.m_LabelCamera.transform, true);
        }

        CanvasManager.instance.ResetInterface();
        DisplayCustomLabel(false);
        CanvasManager.instance.ToggleGeneralMenu(CanvasManager.instance.m_RightMenu, true, true, true);

        if (m_IconMIVATIXConfigurateur.GetComponent<IconRecolor>() != null)
        {
            m_IconMIVATIXConfigurateur.GetComponent<IconRecolor>().SetState(false);
        }

        if (m_IconMIVATIXConfigurateurMobile.GetComponent<IconRecolor>() != null)
        {
            m_IconMIVATIXConfigurateurMobile.GetComponent<IconRecolor>().SetState(false);
        }
    }

    /// <summary>
    /// Same label re-show as CloseMIVATIX, without touching the menu or icons.
    /// </summary>
    public void ForceViewLabel()
    {
        if (InputController.instance.m_InputMode == InputController.InputMode.EXPLORATION)
        {
            CanvasManager.instance.SetLabelChildRendererActive(CanvasManager.instance.m_LabelCamera.transform, true);
        }
    }

    /// <summary>
    /// Order matters: closing first restores the UI, then readiness is cleared so that subclasses
    /// checking isReadyToUse stay closed until GetModificationList has finished again.
    /// </summary>
    public virtual void ResetMIVATIX()
    {
        CloseMIVATIX();
        allUsableFloors.Clear();
        isReadyToUse = false;
        StartCoroutine(GetModificationList());
    }

    /// <summary>
    /// Default hooks report no modifications and nothing to send; subclasses override them.
    /// </summary>
    public virtual int GetCountModification()
    {
        return 0;
    }

    public virtual bool HaveModificationToSend()
    {
        return false;
    }

    /// <summary>
    /// Enables or disables both the SphereCollider, so raycasts can or cannot hit the label, and
    /// the first child Renderer of every manager custom label whose MIVATIX_type equals this
    /// category's id.
    /// </summary>
    public void DisplayCustomLabel(bool display)
    {
        int myId = GetIdOfTypeMIVATIX();
        for (int i = 0; i < MIVATIXManager.instance.m_CustomLabel.Count; i++)
        {
            if (MIVATIXManager.instance.m_CustomLabel[i].m_Label.MIVATIX_type == myId)
            {
                MIVATIXManager.instance.m_CustomLabel[i].GetComponent<SphereCollider>().enabled = display;
                MIVATIXManager.instance.m_CustomLabel[i].GetComponentInChildren<Renderer>().enabled = display;
            }
        }
    }

    /// <summary>
    /// Maps the category key to the numeric id used by custom labels: 0 to 11 for the work
    /// categories, 999 for "global", 1000 for "option" and -1 for any other key. For example,
    /// "plomberie" gives 7.
    /// </summary>
    public int GetIdOfTypeMIVATIX()
    {
        switch (m_MIVATIXType)
        {
            case "electrique":
                return 0;
            case "sol":
                return 1;
            case "peinture":
                return 2;
            case "salledebain":
                return 3;
            case "plinthe":
                return 4;
            case "cuisine":
                return 5;
            case "porte":
                return 6;
            case "plomberie":
                return 7;
            case "cloison":
                return 8;
            case "fauxplafond":
                return 9;
            case "couleur":
                return 10;
            case "menuiserie":
                return 11;
            case "global":
                return 999;
            case "option":
                return 1000;
            default:
                return -1;
        }
    }

    /// <summary>
    /// Posts the request for this category to the SendRequestMIVATIX2 script. On success it
    /// refreshes the manager button and calls OnSendMIVATIX on the parent registered under the same
    /// key.
    /// </summary>
    public IEnumerator SendRequestOfModification() // ENVOI A MON SUIVI LA MIVATIX REQUETE COORESPONDANTE
    {
        // Nothing is sent unless both the date check and the manager activation are true.
        if (!isDateValid || !isActivateInManager) yield break;

        WWWForm newForm = new WWWForm();
        // Uses the same numbering as GetIdOfTypeMIVATIX for 0 to 11; "global", "option" and
        // unknown keys add no id_switch field at all.
        switch (m_MIVATIXType)
        {
            case "electrique":
                newForm.AddField("id_switch", 0);
                break;
            case "sol":
                newForm.AddField("id_switch", 1);
                break;
            case "peinture":
                newForm.AddField("id_switch", 2);
                break;
            case "salledebain":
                newForm.AddField("id_switch", 3);
                break;
            case "plinthe":
                newForm.AddField("id_switch", 4);
                break;
            case "cuisine":
                newForm.AddField("id_switch", 5);
                break;
            case "porte":
                newForm.AddField("id_switch", 6);
                break;
            case "plomberie":
                newForm.AddField("id_switch", 7);
                break;
            case "cloison":
                newForm.AddField("id_switch", 8);
                break;
            case "fauxplafond":
                newForm.AddField("id_switch", 9);
                break;
            case "couleur":
                newForm.AddField("id_switch", 10);
                break;
            case "menuiserie":
                newForm.AddField("id_switch", 11);
                break;
        }

        newForm.AddField("id", m_MIVATIXObject.id);
        // The state is set to 1 locally before the request goes out, so it stays 1 even when the
        // request fails.
        m_MIVATIXObject.state = 1;

        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_SendRequestPhp, newForm))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log(www.downloadHandler.text);
                MIVATIXManager.instance.RefreshButtonMIVATIX(false);
                // The parent is looked up by m_MIVATIXType in the manager rather than called on
                // this instance directly.
                MIVATIXManager.instance.GetMIVATIXParentByTag(this.m_MIVATIXType).OnSendMIVATIX();
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Default coroutines yield once and do nothing; subclasses replace them with their own server
    /// calls.
    /// </summary>
    public virtual IEnumerator GetModificationList()
    {
        yield return 0;
    }

    public virtual IEnumerator ApplyModification()
    {
        yield return 0;
    }

    public void UpdateMIVATIXIcon()
    {
    }

    /// <summary>
    /// Works only in FPS mode. It picks the nearest unoccluded child of parentOfTargets, as seen
    /// from the orbit target, and turns the camera toward it.
    /// </summary>
    public void FocusOnClosestElement(Transform parentOfTargets)
    {
        if (InputController.instance.m_InputMode == InputController.InputMode.FPS)
        {
            GameObject go = GetClosestVisibleChild(parentOfTargets, Camera.main.GetComponent<OrbitControls>().target);

            FocusCameraOnLabel(go);
        }
    }

    /// <summary>
    /// A child counts as visible only when a ray from startPoint toward its position first hits a
    /// collider on that child's own GameObject. Among visible children, the one closest to
    /// startPoint wins. Returns null when there are no children or none are visible.
    /// </summary>
    public GameObject GetClosestVisibleChild(Transform parentOfTargets, Transform startPoint)
    {
        GameObject myGameObject = null;
        RaycastHit myHit;
        for (int i = 0; i < parentOfTargets.childCount; i++)
        {
            if (Physics.Raycast(new Ray(startPoint.position, parentOfTargets.GetChild(i).transform.position - startPoint.position), out myHit, Mathf.Infinity))
            {
                if (myHit.collider.gameObject == parentOfTargets.GetChild(i).gameObject)
                {
                    if (myGameObject == null || Vector3.Distance(startPoint.position, parentOfTargets.GetChild(i).position) < Vector3.Distance(startPoint.position, myGameObject.transform.position))
                    {
                        myGameObject = parentOfTargets.GetChild(i).gameObject;
                    }
                }
            }
        }
        return myGameObject;
    }

    public void FocusCameraOnLabel(GameObject label)
    {
        // Needed because GetClosestVisibleChild returns null when nothing is visible.
        if (label == null)
        {
            return;
        }

        var orbit = Camera.main.GetComponent<OrbitControls>();
        Vector3 toTarget = orbit.target.position - label.transform.position;
        // This point lies 0.01 units past the orbit target, on the side away from the label. For
        // example, a target at (0,0,0) and a label at (1,0,0) give (-0.01,0,0). The orbit then
        // animates to it over 0.5 s with an empty completion callback.
        var target = orbit.target.position + toTarget.normalized / 100f;
        Spherical sphericalTarget = orbit.GetSpherical(target);
        Animates.OrbitCamera(orbit, sphericalTarget, new Action(() =>
        {
        }), 0.5f);
    }

    public virtual void OnReadyMIVATIX()
    {

    }

    public virtual void OnSendMIVATIX()
    {
        
    }

    /// <summary>
    /// Shared step that subclasses call on each modification change, so every change is logged as
    /// client activity.
    /// </summary>
    public void BaseUpdateModification()
    {
        SendActivity();
    }

    /// <summary>
    /// Fire-and-forget post of the platform type, a label such as "Modification sol", and the
    /// promoter, program and apartment ids; the result callback ignores the answer.
    /// </summary>
    public void SendActivity()
    {
        WWWForm newForm = new WWWForm();
        newForm.AddField("type", LoadingManager.instance.osType);
        newForm.AddField("label", "Modification " + m_MIVATIXType);
        newForm.AddField("promoteur_id", LoadFile.idPromoteur);
        newForm.AddField("program_id", LoadFile.idProgram);
        newForm.AddField("appart_id", LoadFile.idAppartement);

        StartCoroutine(Tools.SendRequest(
            LoadingManager.root + m_ClientActivity,
            newForm,
            (string result) =>
            {

            }
        ));
        return;
    }

    public virtual IEnumerator UpdateLabelModification(LabelComponent label, bool toDelete = false)
    {
        yield return 0;
    }

    public virtual int GetIdMaterialOfModification(LabelComponent label)
    {
        return 0;
    }

    public virtual void UpdateModificationPriceTotal()
    {

    }

    /// <summary>
    /// Updates only the first MyProjectElement under m_MPParent whose m_MIVATIX equals this type;
    /// nothing happens if none match.
    /// </summary>
    protected void UpdateDisplayedPrice()
    {
        MyProjectElement[] _myProject = MIVATIXManager.instance.m_MPParent.GetComponentsInChildren<MyProjectElement>();
        for (int i = 0; i < _myProject.Length; i++)
        {
            if (_myProject[i].m_MIVATIX == m_TypeMIVATIX)
            {
                _myProject[i].UpdateDisplayedPrice(m_TotalPrice);
                break;
            }
        }
    }

    /// <summary>
    /// Serialized with JsonUtility into the data field posted by UpdateMIVATIXPrice; ModifState
    /// below plays the same role for UpdateMIVATIXState.
    /// </summary>
    protected struct ModifPrice
    {
        public int wantedId;
        public int wantedTable;
        public float price;
    }

    protected struct ModifState
    {
        public int wantedId;
        public int wantedTable;
        public int state;
    }

    /// <summary>
    /// Posts one price change for the row idMIVATIX of table type. Failures are only logged, and
    /// the answer is not read on success.
    /// </summary>
    protected IEnumerator UpdateMIVATIXPrice(int type, int idMIVATIX, float price)
    {
        ModifPrice newModif = new ModifPrice();
        newModif.wantedId = idMIVATIX;
        newModif.wantedTable = type;
        newModif.price = price;

        WWWForm newForm = new WWWForm();
        newForm.AddField("data", JsonUtility.ToJson(newModif));

        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UpdatePricePhp, newForm))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Same flow as UpdateMIVATIXPrice, but carries an integer state instead of a price.
    /// </summary>
    protected IEnumerator UpdateMIVATIXState(int type, int idMIVATIX, int state)
    {
        ModifState newModif = new ModifState();
        newModif.wantedId = idMIVATIX;
        newModif.wantedTable = type;
        newModif.state = state;

        WWWForm newForm = new WWWForm();
        newForm.AddField("data", JsonUtility.ToJson(newModif));

        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UpdateMIVATIXState, newForm))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Rebuilds allUsableFloors from every scene GameObject whose name contains "Sol_" and one of
    /// the listed room tokens. FindObjectsOfType skips inactive objects, so hidden floors are left
    /// out.
    /// </summary>
    public void FindAllFloor()
    {
        if(allUsableFloors.Count != 0)
        {
            allUsableFloors.Clear();
        }
        GameObject[] gameObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
        List<GameObject> allFloor = new List<GameObject>();
        for (int i = 0; i < gameObjects.Length; i++)
        {
            if (gameObjects[i].name.Contains("Sol_"))
            {
                allFloor.Add(gameObjects[i]);
            }
        }

        for (int i = 0; i < allFloor.Count; i++)
        {
            // Any one token is enough; "_CHA" also matches every name that contains "_CHAG_" or
            // "_CHAF_".
            if (allFloor[i].name.Contains("_SEJO_") ||
                allFloor[i].name.Contains("_CUIS_") ||
                allFloor[i].name.Contains("_CHEG_") ||
                allFloor[i].name.Contains("_CHEF_") ||
                allFloor[i].name.Contains("_CHAG_") ||
                allFloor[i].name.Contains("_CHAF_") ||
                allFloor[i].name.Contains("_CHPA_") ||
                allFloor[i].name.Contains("_CHA") ||
                allFloor[i].name.Contains("_SDEB_") ||
                allFloor[i].name.Contains("_SDEE_") ||
                allFloor[i].name.Contains("_SANI_") ||
                allFloor[i].name.Contains("_ENTR_") ||
                allFloor[i].name.Contains("_DEGT_") ||
                allFloor[i].name.Contains("_BURE_") ||
                allFloor[i].name.Contains("_TERR_") ||
                allFloor[i].name.Contains("_EXTE_"))
            {
                allUsableFloors.Add(allFloor[i]);
            }
        }
    }

    /// <summary>
    /// Turns a position into a floor name by casting straight down, hitting layer 9 only, and
    /// passing the hit object's name to Tools.GetFloorName; a miss passes an empty string.
    /// </summary>
    public string GetModifEmplacement(Vector3 pos, Vector3 lookAt, bool isLabel = false, bool door = false)
    {
        string goPointed = "";
        string goPointedLeft = "";
        RaycastHit myHit;

        if (isLabel)
        {
            // Labels sample the floor directly under their own position.
            if (Physics.Raycast(new Ray(pos, -Vector3.up), out myHit, Mathf.Infinity, 1 << 9))
            {
                goPointed = myHit.collider.gameObject.name;
            }
        }
        else if (door)
        {
            // Doors sample both sides, 0.1 of lookAt ahead and behind, each nudged 0.025 right and
            // up. For example, pos (0,0,0) with lookAt (0,0,1) casts from (0.025,0.025,0.1) and
            // (0.025,0.025,-0.1).
            if (Physics.Raycast(new Ray(pos + lookAt / 10f + Vector3.right / 40f + Vector3.up / 40f, -Vector3.up), out myHit, Mathf.Infinity, 1 << 9))
            {
                goPointed = myHit.collider.gameObject.name;
            }

            if (Physics.Raycast(new Ray(pos - lookAt / 10f + Vector3.right / 40f + Vector3.up / 40f, -Vector3.up), out myHit, Mathf.Infinity, 1 << 9))
            {
                goPointedLeft = myHit.collider.gameObject.name;
            }
        }
        else
        {
            // Other elements sample the floor 1/40 of lookAt ahead of pos.
            if (Physics.Raycast(new Ray(pos + lookAt / 40f, -Vector3.up), out myHit, Mathf.Infinity, 1 << 9))
            {
                goPointed = myHit.collider.gameObject.name;
            }
        }

        if (!door)
        {
            return Tools.GetFloorName(goPointed);
        }

        // Doors return both floor names as "front / back"; an empty side stays empty here, unlike
        // GetModifEmplacementCloison.
        return Tools.GetFloorName(goPointed) + " / " + Tools.GetFloorName(goPointedLeft);
    }

    /// <summary>
    /// Finds the floor on each side of a partition and joins the two names with " / ".
    /// </summary>
    public string GetModifEmplacementCloison(CloisonParent cloison)
    {
        string goPointed = "";
        string goPointedLeft = "";
        RaycastHit myHit;

        // Raised 0.1 along the partition's up axis. Rays then fall from 0.25 along its right axis
        // on each side, so each side yields its own floor.
        Vector3 myPos = cloison.transform.position + cloison.transform.up / 10f;

        if (Physics.Raycast(new Ray(myPos + cloison.transform.right / 4f, -Vector3.up), out myHit, Mathf.Infinity, 1 << 9))
        {
            goPointed = myHit.collider.gameObject.name;
        }

        if (Physics.Raycast(new Ray(myPos - cloison.transform.right / 4f, -Vector3.up), out myHit, Mathf.Infinity, 1 << 9))
        {
            goPointedLeft = myHit.collider.gameObject.name;
        }

        string leftName = Tools.GetFloorName(goPointed);
        string rightName = Tools.GetFloorName(goPointedLeft);

        // An empty floor name becomes "Exterieur", so a partition with a floor only on its right
        // side returns "Name / Exterieur".
        return (leftName == "" ? "Exterieur" : leftName) + " / " + (rightName == "" ? "Exterieur" : rightName);
    }



    /// <summary>
    /// Default hooks return an empty list and false; subclasses override them.
    /// </summary>
    public virtual List<ModificationMIVATIX> GetMivatixModifications(TypeMIVATIX _typeMivatix) {
        return new List<ModificationMIVATIX>();
    }

    public virtual bool FurnitureExist(FurnitureBehaviour furni)
    {
        return false;
    }
}
