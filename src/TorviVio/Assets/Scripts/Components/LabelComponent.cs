/*
 * Places a label marker in the apartment scene, ties it to named surface objects, fetches its
 * candidate materials from a PHP endpoint and paints the chosen material onto all those surfaces.
 * InitLabel drives loading in order: SetType, FindSurface, then GetMaterial, which fills
 * m_AllMaterial and m_AllMaterialMap and starts ChangeMaterial for the saved or first choice, then
 * CheckTypes and UV propagation. Clicking a label builds a popup of category sections and material
 * items; SwitchMat and ChangeMaterial apply a choice and push it to the labels named in
 * linkedList. A Faience label acts as parent over m_LinkedLabels children, showing one child's
 * surfaces at a time and pricing each variant. Update keeps the summed surface area current and
 * posts the label when its surface count changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using elronor;

/// <summary>
/// Registers itself in ObjectManager.instance.m_Labels at Start and reaches every collaborator
/// through singleton instances, so those managers must exist before a label starts.
/// </summary>
public class LabelComponent : MonoBehaviour
{
    // Types d'etiquette comparés à Label.type ; le WC est l'etiquette bloquee de la salle d'eau.
    public static class TypeMaterial
    {
        public const int WC = (int)LabelType.BloqueLabel;
    }

    //data of the current label
    public Label m_Label;

    //apartment it is from, in order to acces the surface
    public GameObject m_Appartement;

    /// <summary>
    /// Filled by GetMaterial in the order of the ids in m_Label.materialList, not in server order;
    /// shares its index with m_AllMaterialMap and m_CurrentIndex, and stays null when the request
    /// fails or returns nothing.
    /// </summary>
    public DiveMaterial[] m_AllMaterial;

    /// <summary>
    /// Parallel to m_AllMaterial: slot i wraps m_AllMaterial[i]; SwitchMat, PostGetFunction and the
    /// popup items all index into it.
    /// </summary>
    public MatDive[] m_AllMaterialMap;

    //tmp count
    public int m_MatCount = 0;
    /// <summary>
    /// For an ordinary label, the index in m_AllMaterialMap of the applied material; on a faience
    /// parent ChangeOnUseChildrenLabel also stores the active child's index in m_LinkedLabels here,
    /// and pricing and the footer buttons read it that way.
    /// </summary>
    public int m_CurrentIndex = 0;

    /// <summary>
    /// Raw slash-separated id string as received, stored by GetMaterial before it is split.
    /// </summary>
    public string m_AllID;

    //surface the label is applied to
    public List<GameObject> m_AllSurfaces = new List<GameObject>();

    //mouse stuff
    public bool m_IsHovered = false;
    private bool m_IsHoveredLast = true;

    /// <summary>
    /// Set at the end of InitLabel even when the label data was null, so it marks the end of
    /// loading, not success.
    /// </summary>
    public bool m_IsLoaded = false;

    //overload style
    public List<int> m_MatMaterial = new List<int>();
    /// <summary>
    /// Single-letter code to category name, filled once in Start.
    /// </summary>
    private Dictionary<string, string> dictionnary = new Dictionary<string, string>();
    /// <summary>
    /// Category name to the list panel created for it; cleared and rebuilt by every
    /// PanelSelectMatCreateTitle call, and PanelSelectMatCreateItem finds an item's parent panel
    /// through it.
    /// </summary>
    private Dictionary<string, GameObject> dictionnaryList = new Dictionary<string, GameObject>();
    /// <summary>
    /// Item widgets of the currently open popup; SelectLabelMaterial clears it, and
    /// SwapCreatedMaterialList can move its entries from one faience child to another.
    /// </summary>
    public List<MaterialIteration> m_IterationList = new List<MaterialIteration>();
    /// <summary>
    /// Variant rows of the faience popup; only a parent's list is filled, by a child's
    /// PanelSelectMatCreateTitle, and UpdateFaiencePriceDisplay pairs row i with computed price i.
    /// </summary>
    private List<FaienceIteration> m_IterationFaienceList = new List<FaienceIteration>();
    /// <summary>
    /// Every section title created for this label; it is never cleared, so the click handler skips
    /// entries whose objects have been destroyed.
    /// </summary>
    private List<GameObject> m_TitleList = new List<GameObject>();
    //readPhp
    private readonly string m_ReadMaterialPhp = "library/phps/unity/appartement/BMReadMaterialid.php";
    //updatePhp
    private readonly string m_UpdateLabel = "library/phps/unity/appartement/UpdateLabelSurface.php";

    /// <summary>
    /// Captured in Start and restored by Update whenever the desktop or FPS scale rule does not
    /// apply.
    /// </summary>
    private Vector3 m_BaseScale = Vector3.one;
    
    /// <summary>
    /// On a faience parent, the section list panels created by its children's popups;
    /// ChangeButtonLink rewires their footer buttons.
    /// </summary>
    [HideInInspector] public List<GameObject> listOfListForFaience = new List<GameObject>();
    /// <summary>
    /// Starts at -1; GetTypeFaienceFromMesh classifies surfaces only while it is -1, and
    /// UpdateFaiencePriceDisplay deducts the WC area only when it is 0.
    /// </summary>
    public int wcActivate = -1;
    /// <summary>
    /// Surface class (0, 1 or 2, as returned by GetTypeFaienceFromMesh) that FaienceDisplayIndex
    /// looks for among the linked children.
    /// </summary>
    public int m_ActualFaienceDisplayIndex = 0;
    /// <summary>
    /// Children of a faience parent: index 0 is the base variant in pricing, and
    /// ChangeOnUseChildrenLabel and FaienceDisplayIndex only check the WC furniture from index 3
    /// onwards.
    /// </summary>
    public List<LabelComponent> m_LinkedLabels = new List<LabelComponent>();
    /// <summary>
    /// Set on each child by AdditionalEndLoadOperation and DisplayLinkedMesh; when non-null, the
    /// popup, pricing and modification calls route through the parent.
    /// </summary>
    public LabelComponent m_FaienceParent = null;

    /// <summary>
    /// Furniture whose m_ObjectInfo.m_TypeID list is checked for 272 to decide whether a blocked
    /// child's surfaces are shown.
    /// </summary>
    public FurnitureBehaviour wcObject;
    private bool firstChange = true;

    /// <summary>
    /// Last material built by ChangeMaterial and shared by all surfaces; TryToAddJonction gives it
    /// to newly added junctions.
    /// </summary>
    public Material m_CurrentMaterial;
    public bool m_Preselect = false;
    /// <summary>
    /// Starts true; Update drops it as soon as the label popup is inactive, and SelectLabelMaterial
    /// sets it again when the popup opens.
    /// </summary>
    public bool isSelected = true;

    /// <summary>
    /// Textures built with new Texture2D in ChangeMaterial stay in memory until destroyed, so each
    /// surface renderer's main texture is released with the label.
    /// </summary>
    private void OnDestroy()
    {
        // Walks the list from the end, checking each surface for a Renderer before reading its
        // material.
        for(int i = m_AllSurfaces.Count - 1; i >= 0; i--)
        {
            if (m_AllSurfaces[i].GetComponent<Renderer>() != null)
            {
                if (m_AllSurfaces[i].GetComponent<Renderer>().material != null)
                {
                    Destroy(m_AllSurfaces[i].GetComponent<Renderer>().material.mainTexture);
                }
            }
        }
    }

    /// <summary>
    /// Surface count at the previous check; float, compared against the integer count.
    /// </summary>
    private float lastSurfaceCount;
    
    /// <summary>
    /// Posts the whole label, including the area CalculateSurface wrote into m_Label.surface, as
    /// form field data; a network or HTTP error is only logged and nothing is retried.
    /// </summary>
    public IEnumerator UpdateLabelSurface()
    {
        WWWForm _List = new WWWForm();
        
        // JsonUtility serialises the serialisable fields of m_Label, so the current surface and
        // type travel together.
        _List.AddField("data", JsonUtility.ToJson(m_Label));

        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_UpdateLabel, _List))
        {
            www.downloadHandler = new DownloadHandlerBuffer();

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                yield return 0;
            }
        }
    }

    /// <summary>
    /// Start runs once per component, so the dictionary Add calls cannot hit a duplicate key; the
    /// scale is captured here before Update starts overriding it.
    /// </summary>
    private void Start()
    {
        // Keys are single-letter codes, values category names.
        dictionnary.Add("C", "Carrelage");
        dictionnary.Add("P", "Parquet");
        dictionnary.Add("T", "Peinture");
        dictionnary.Add("M", "Moquette");
        dictionnary.Add("A", "Autres");
        dictionnary.Add("X", "Choix Mateiraux");
        dictionnary.Add("E", "Parement Exterieur");
        
        // Read before any Update, so it is the scale the label was placed with.
        m_BaseScale = gameObject.transform.localScale;
        ObjectManager.instance.m_Labels.Add(this);
    }

    /// <summary>
    /// Sums m_Surface over non-null surfaces whose MeshUpdater is either a wall part that is not a
    /// plinth or a floor side; other surfaces add nothing. Example: wall parts of 4.5 and 3.0 plus
    /// a plinth of 0.6 give 7.5. The total overwrites m_Label.surface, which pricing and
    /// UpdateLabelSurface use.
    /// </summary>
    private void CalculateSurface()
    {
        float tmpSurface = 0;

        for (int i = 0; i < m_AllSurfaces.Count; i++)
        {
            if (m_AllSurfaces[i] != null)
            {
                MeshUpdater updater = m_AllSurfaces[i].GetComponent<MeshUpdater>();

                if (updater != null && 
                    ((updater.m_CloisonPart != null && updater.m_CloisonPart.m_Type != PartType.Plinthe)
                    || updater.m_Side == MeshUpdater.PartSide.Floor))
                {
                    // GetSurface is called first so m_Surface is refreshed before it is added.
                    updater.GetSurface();
                    tmpSurface += updater.m_Surface;
                }
            }

        }

        // Overwrites any surface value that came from the server, even when no surface qualifies
        // (result 0).
        m_Label.surface = (float)tmpSurface;
    }

    /// <summary>
    /// Prunes destroyed surfaces before comparing, so the count reflects live objects; only a
    /// change in count triggers a post, so an area change with the same number of surfaces is not
    /// sent from here.
    /// </summary>
    private void CheckSurfaceChange()
    {
        TrackMissingSurface();
        
        if (m_AllSurfaces.Count != lastSurfaceCount)
        {
            StartCoroutine(UpdateLabelSurface());
        }

        // Stored after the check so the next frame compares against this count; FindSurface seeds
        // it, so the first frame does not post.
        lastSurfaceCount = m_AllSurfaces.Count;
    }

    private void TrackMissingSurface()
    {
        // Runs backwards so RemoveAt does not shift an unvisited element into the current index;
        // Unity's == null is also true for destroyed objects.
        for (int i = m_AllSurfaces.Count - 1; i > -1; i--)
            if (m_AllSurfaces[i] == null) m_AllSurfaces.RemoveAt(i);
    }

    void Update()
    {
        // Area bookkeeping only runs while partitioning mode is on and the label owns at least one
        // surface.
        if (CloisonManager.instance.m_Cloisonnement && m_AllSurfaces.Count > 0)
        {
            CheckSurfaceChange();
            CalculateSurface();
        }

        // Turns the label's forward axis toward the main camera each frame so the marker faces the
        // viewer.
        if (Camera.main != null) this.transform.LookAt(Camera.main.transform);

        // On desktop or in FPS view the scale is fixed (5 for type 3, 3 otherwise); elsewhere the
        // Start scale is restored every frame.
        if (LoadingManager.instance.m_IsDesktop ||
            InputController.instance.currentView == InputController.InputMode.FPS)
        {
            if (m_Label.type == 3) this.transform.localScale = new Vector3(5, 5, 5);
            else this.transform.localScale = new Vector3(3, 3, 3);
        }
        else
            this.transform.localScale = m_BaseScale;

        // Reset each frame; OnMouseOver, where it might be set, has an empty body.
        m_IsHovered = false;
        // Closing the popup from anywhere deselects this label on its next Update.
        if (!CanvasManager.instance.m_LabelPopup.activeSelf && isSelected) isSelected = false;

        // Keypad0 on a selected faience child hands selection to the label whose id is the first
        // entry of the parent's linkedList.
        if (this.isSelected && m_FaienceParent != null && Input.GetKeyDown(KeyCode.Keypad0))
        {
            var nextTheorical = MIVATIXManager.instance.GetLinkedLabelByID(m_FaienceParent.m_Label.linkedList[0]);
            this.isSelected = false;
            nextTheorical.isSelected = true;
        }
    }

    public void OnSelect()
    {

    }

    private void OnMouseOver()
    {
        
    }

    /// <summary>
    /// The order matters: SetType reads m_Label.name, FindSurface must fill m_AllSurfaces before
    /// GetMaterial starts painting them, and CheckTypes needs m_AllMaterial, so GetMaterial is
    /// awaited first. ChangeMaterial itself is only started inside GetMaterial, so the material may
    /// finish applying after InitLabel ends. m_IsLoaded is set even for a null label.
    /// </summary>
    public IEnumerator InitLabel(Label _Label)
    {
        m_Label = _Label;

        if (m_Label != null)
        {
            SetType(m_Label.type);
            FindSurface(m_Label.surfaceList);
            yield return StartCoroutine(GetMaterial(m_Label.materialList));
            CheckTypes();
            
            // Runs after FindSurface because it writes into the MeshUpdater of each found surface.
            PropagateCustomUv();
            
            MIVATIXManager.instance.GetLabelModification(this);

            if (m_Label.type == 3)
                CanvasManager.instance.SetLabelChildRendererActive(CanvasManager.instance.m_LabelCamera.transform, true);

            // Bathroom selection labels call the bathroom parent's UpdateLabelVisibility with
            // false and are recorded in its m_LabelSDBPur list.
            if (m_Label.type == (int)LabelType.SelectionSDB)
            {
                var sdb = MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain") as MIVATIXSalleDeBain;
                sdb.UpdateLabelVisibility(false);
                sdb.m_LabelSDBPur.Add(this);
            }

            if (m_Label.type == (int)LabelType.Personalisable)
            {
                MIVATIXManager.instance.m_CustomLabel.Add(this);
            }
        }

        m_IsLoaded = true;
        yield return 0;
    }

    /// <summary>
    /// Only when the label carries a custom UV transform: each surface with a MeshUpdater receives
    /// it and is flagged with update = true; surfaces without one are left alone.
    /// </summary>
    void PropagateCustomUv()
    {
        if (m_Label.uv_transform._Set)
        {
            for (int i = 0; i < m_AllSurfaces.Count; i++)
            {
                MeshUpdater updater = m_AllSurfaces[i].GetComponent<MeshUpdater>();

                if (updater != null)
                {
                    updater.m_LabelUvTransform = m_Label.uv_transform;
                    updater.update = true;
                }
            }
        }
    }

    /// <summary>
    /// Collects each material's first category id once, appending to m_MatMaterial; a second call
    /// adds nothing new. Example: first ids 5, 5, 8 give [5, 8]. Materials with an empty
    /// m_MaterialID add nothing, and PanelSelectMatCreateItem later skips them because they have no
    /// section. Returns at once when nothing was loaded.
    /// </summary>
    public void CheckTypes()
    {
        if (this.m_AllMaterial == null || this.m_AllMaterial.Length == 0) return;

        for (int i = 0; i < this.m_AllMaterial.Length; i++)
        {
            bool hasIt = false;
            for (int o = 0; o < this.m_MatMaterial.Count; o++)
            {
                if (this.m_AllMaterial[i].m_MaterialID.Count > 0 && this.m_AllMaterial[i].m_MaterialID[0] == this.m_MatMaterial[o])
                {
                    hasIt = true;
                }
            }

            if (!hasIt &&
                this.m_AllMaterial[i].m_MaterialID.Count > 0) this.m_MatMaterial.Add(this.m_AllMaterial[i].m_MaterialID[0]);
        }
    }
    
    /// <summary>
    /// Point of changing the type of surface
    /// </summary>
    private void SetType(int type)
    {
        // The icon is picked by raw type from m_LabelTexture, so type must be a valid index there;
        // the type also registers the label in the matching manager slot or list, and the sphere
        // collider is enabled only for TutoMessage.
        var renderer = GetComponentInChildren<Renderer>();
        renderer.material.mainTexture = MaterialManager.instance.m_LabelTexture[type];

        // Disabled for every type first; the TutoMessage branch below is the only one that turns
        // it back on.
        GetComponent<SphereCollider>().enabled = false;

        if (type == (int)LabelType.made_plinthe)
        {
            renderer.enabled = false;
            GetComponent<SphereCollider>().enabled = false;
        }

        if (type == (int)LabelType.OptionVoletRoulant)
        {
            ObjectManager.instance.m_ElectriqueLabel.Add(this);
        }

        if (type == (int)LabelType.Plomberie)
        {
            ObjectManager.instance.m_PlomberieLabel = this;
        }

        if (type == (int)LabelType.SelectionSDB)
        {
            ObjectManager.instance.m_SDBSelectLabel.Add(this);

        }

        if (type == (int)LabelType.TutoMessage)
        {
            GetComponent<SphereCollider>().enabled = true;
            renderer.enabled = true;
        }

        if (type == (int)LabelType.Electricite)
        {
            MIVATIXManager.instance.m_ElecLabel = this;
        }


        // Name tests go through ToLower; the faience test runs after the frise test, so a name
        // matching both ends with the faience icon.
        if (type == (int)LabelType.Peinture)
        {
            if (m_Label.name.ToLower().Contains("frise") || m_Label.name.ToLower().Contains("listel"))
            {
                renderer.material.mainTexture = MaterialManager.instance.m_AlternateWallFrise;
            }

            if (m_Label.name.ToLower().Contains("faience") || m_Label.name.ToLower().Contains("faïence") || m_Label.name.ToLower().Contains("paillasse"))
            {
                renderer.material.mainTexture = MaterialManager.instance.m_AlternateWallFaience;
            }
        }
        
    }

    /// <summary>
    /// Splits the list on '/', e.g. "Mur_01/Sol_02" gives two names, and for each name scans every
    /// active Transform under m_Appartement, since GetComponentsInChildren skips inactive ones by
    /// default. Every object with that name is added, so duplicate names add several objects and a
    /// name repeated in the string adds the same object twice. A MeshUpdater gets a back-reference
    /// to this label and is positioned.
    /// </summary>
    private void FindSurface(string surface)
    {
        string[] tmp = surface.Split('/');
        var allTransform = m_Appartement.gameObject.GetComponentsInChildren<Transform>();

        for (int o = 0; o < tmp.Length; o++)
            for (int i = 0; i < allTransform.Length; i++)
            {
                if (allTransform[i].gameObject.name == tmp[o])
                {
                    if (allTransform[i].gameObject.GetComponent<MeshUpdater>())
                    {
                        allTransform[i].gameObject.GetComponent<MeshUpdater>().m_Label = this;
                        allTransform[i].gameObject.GetComponent<MeshUpdater>().PositionSurface();
                    }

                    m_AllSurfaces.Add(allTransform[i].gameObject);
                }
            }

        // Seeds the count so CheckSurfaceChange does not post on the first frame.
        lastSurfaceCount = m_AllSurfaces.Count;
    }

    /// <summary>
    /// Only faience parents act: each child gets this parent, the last child with a stored
    /// modification becomes active (child 0 when none has one), and ChangeOnUseChildrenLabel shows
    /// it.
    /// </summary>
    public void AdditionalEndLoadOperation(bool needswap = true)
    {
        if (m_Label.type == (int)LabelType.Faience)
        {
            int usingIndex = 0;
            for (int i = 0; i < m_LinkedLabels.Count; i++)
            {
                m_LinkedLabels[i].m_FaienceParent = this;
                if (MIVATIXManager.instance.GetLabelModificationExist(m_LinkedLabels[i]))
                {
                    usingIndex = i;
                }
            }

            ChangeOnUseChildrenLabel(usingIndex, needswap);
        }
    }

    /// <summary>
    /// Hides every Peinture child, then shows wantedChild whatever its type, so wantedChild must be
    /// below m_LinkedLabels.Count. Blocked children from index 3 on are shown only when their WC
    /// furniture has type id 272. The bathroom parent then rechecks its receivers and the index is
    /// stored, so pricing and footer buttons follow the new child.
    /// </summary>
    public void ChangeOnUseChildrenLabel(int wantedChild, bool needswap = true)
    {
        if (m_LinkedLabels.Count == 0)
            return;

        for (int i = 0; i < m_LinkedLabels.Count; i++)
        {
            if (m_LinkedLabels[i].m_Label.type == (int)LabelType.Peinture)
                m_LinkedLabels[i].ToggleLinkedMesh(false, "");
        }

        m_LinkedLabels[wantedChild].ToggleLinkedMesh(true, "");

        // Starts at 3, so the first three children are never treated as WC children here.
        for (int i = 3; i < m_LinkedLabels.Count; i++)
        {
            if (m_LinkedLabels[i].m_Label.type == (int)LabelType.BloqueLabel)
            {
                m_LinkedLabels[i].ToggleLinkedMesh(
                    (m_LinkedLabels[i].wcObject != null &&
                    m_LinkedLabels[i].wcObject.m_ObjectInfo.m_TypeID.Contains(272)),
                    "");
            }
        }
        
        // With needswap, the popup's item widgets move to the newly shown child so item clicks
        // reach it.
        if (needswap)
            SwapCreatedMaterialList(wantedChild);
        (MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain") as MIVATIXSalleDeBain).CheckAllReceiverState();
        this.m_CurrentIndex = wantedChild;
    }

    /// <summary>
    /// Takes the first child whose item list is not empty, copies its widgets into wantedChild's
    /// list, clears its own, and stops at that child; every widget in the target list is then
    /// repointed to wantedChild so a click switches that child's material.
    /// </summary>
    public void SwapCreatedMaterialList(int wantedChild)
    {
        for (int i = 0; i < m_LinkedLabels.Count; i++)
        {
            if (m_LinkedLabels[i].m_IterationList.Count != 0)
            {
                m_LinkedLabels[wantedChild].m_IterationList.Clear();

                for (int a = 0; a < m_LinkedLabels[i].m_IterationList.Count; a++)
                    m_LinkedLabels[wantedChild].m_IterationList.Add(m_LinkedLabels[i].m_IterationList[a]);

                m_LinkedLabels[i].m_IterationList.Clear();
                break;
            }
        }

        for (int i = 0; i < m_LinkedLabels[wantedChild].m_IterationList.Count; i++)
        {
            m_LinkedLabels[wantedChild].m_IterationList[i].m_LinkedLabel = m_LinkedLabels[wantedChild];
        }
    }
    
    /// <summary>
    /// Rewires the two footer buttons of each section panel (child 1, buttons 0 and 1) to act on
    /// the child active at click time; RemoveAllListeners first keeps repeated calls from stacking
    /// handlers.
    /// </summary>
    public void ChangeButtonLink()
    {
        for (int i = 0; i < listOfListForFaience.Count; i++)
        {
            listOfListForFaience[i].transform.GetChild(1).GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
            listOfListForFaience[i].transform.GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
            {
                ClearChildModification();
                // m_CurrentIndex is read when the button is clicked, not when the handler is
                // added, so it targets whichever child is active then.
                MIVATIXManager.instance.UpdateLabelModification(m_LinkedLabels[m_CurrentIndex], false);
                CanvasManager.instance.m_LabelPopup.SetActive(false);
                isSelected = false;
            });

            listOfListForFaience[i].transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
            listOfListForFaience[i].transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
            {
                ClearChildModification();
                // Resets the currently active child to its first material, then switches back to
                // child 0; because ChangeOnUseChildrenLabel sets m_CurrentIndex to 0, the
                // following UpdateLabelModification refers to child 0.
                m_LinkedLabels[m_CurrentIndex].SwitchMat(0);
                ChangeOnUseChildrenLabel(0);
                MIVATIXManager.instance.UpdateLabelModification(m_LinkedLabels[m_CurrentIndex], true);
                CanvasManager.instance.m_LabelPopup.SetActive(false);
                isSelected = false;
            });
        }
    }

    /// <summary>
    /// Calls UpdateLabelModification with true, the flag DeleteLabelModification also passes, for
    /// every child that has an existing modification; children without one are skipped.
    /// </summary>
    public void ClearChildModification()
    {
        for (int i = 0; i < m_LinkedLabels.Count; i++)
        {
            if (MIVATIXManager.instance.GetLabelModificationExist(m_LinkedLabels[i]))
                MIVATIXManager.instance.UpdateLabelModification(m_LinkedLabels[i], true);
        }
    }
    
    /// <summary>
    /// Resolves the parent (itself when Faience, else m_FaienceParent; none means return) and
    /// prices each Peinture variant against base child 0. With price_type 1: (child area − base
    /// area) × added_price + price × child area; base 10 m² at price 30 gives 300, a child of 14 m²
    /// with added_price 5 and price 30 gives 4×5 + 30×14 = 440. Price_type 2 uses wall length
    /// instead; other types update no rows.
    /// </summary>
    public void UpdateFaiencePriceDisplay()
    {
        LabelComponent parent = null;
        if (m_FaienceParent != null)
        {
            parent = m_FaienceParent;
        }

        if (m_Label.type == (int)LabelType.Faience)
        {
            parent = this;
        }

        if (parent == null)
            return;

        // Needs at least one child, and the base child's m_AllMaterial must be loaded at its
        // current index.
        var mainChild = parent.m_LinkedLabels[0];
        LabelComponent wcChild = null;
        List<float> finalPrice = new List<float>();
        if (mainChild.m_AllMaterial[mainChild.m_CurrentIndex].price_type == 1)
        {
            // finalPrice[0] is always the base; Peinture children are appended after it in child
            // order.
            finalPrice.Add((mainChild.m_Label.surface) * mainChild.m_AllMaterial[mainChild.m_CurrentIndex].price);

            for (int i = 1; i < parent.m_LinkedLabels.Count; i++)
            {
                if (parent.m_LinkedLabels[i].m_Label.type == (int)LabelType.Peinture)
                {
                    float coloredPrice = ((parent.m_LinkedLabels[i].m_Label.surface) -
                                          (mainChild.m_Label.surface)) *
                                         parent.m_LinkedLabels[i].m_AllMaterial[parent.m_LinkedLabels[i].m_CurrentIndex]
                                             .added_price +
                                         (parent.m_LinkedLabels[i].m_AllMaterial[parent.m_LinkedLabels[i].m_CurrentIndex].price) *
                                         (parent.m_LinkedLabels[i].m_Label.surface);
                    finalPrice.Add(coloredPrice);
                }
                else if (parent.m_LinkedLabels[i].m_Label.type == (int)LabelType.BloqueLabel)
                {
                    wcChild = parent.m_LinkedLabels[i];
                }
            }

            for (int i = 0; i < parent.m_IterationFaienceList.Count; i++)
            {
                // Row 0 is never reduced; other rows lose added_price × WC area only when the WC
                // child reports wcActivate 0 and the child's name, lowercased, contains "!wc".
                if (wcChild != null && wcChild.wcActivate == 0 && i != 0 && parent.m_LinkedLabels[i].m_Label.name.ToLower().Contains("!wc"))
                {
                    finalPrice[i] -= parent.m_LinkedLabels[i].m_AllMaterial[parent.m_LinkedLabels[i].m_CurrentIndex].added_price * wcChild.m_Label.surface;
                }

                parent.m_IterationFaienceList[i].ChangePrice(finalPrice[i]);
            }
        }
        
        if (mainChild.m_AllMaterial[mainChild.m_CurrentIndex].price_type == 2)
        {
            // Length is the summed m_CurrentLength of the distinct walls under the base child's
            // surfaces; walls 3.2 and 2.5 long at price 40 give 228.
            float baseCloisonSize = GetCloisonsLength(GetAffectedCloison(mainChild.m_AllSurfaces));
            finalPrice.Add(baseCloisonSize * mainChild.m_AllMaterial[mainChild.m_CurrentIndex].price);

            for (int i = 1; i < parent.m_LinkedLabels.Count; i++)
            {
                if (parent.m_LinkedLabels[i].m_Label.type == (int)LabelType.Peinture)
                {
                    float CurrentCloisonSize = GetCloisonsLength(GetAffectedCloison(parent.m_LinkedLabels[i].m_AllSurfaces));
                    float coloredPrice = ((CurrentCloisonSize) -
                                          baseCloisonSize) *
                                         parent.m_LinkedLabels[i].m_AllMaterial[parent.m_LinkedLabels[i].m_CurrentIndex]
                                             .added_price +
                                         (parent.m_LinkedLabels[i].m_AllMaterial[parent.m_LinkedLabels[i].m_CurrentIndex].price) *
                                         CurrentCloisonSize;
                    finalPrice.Add(coloredPrice);
                }
                else if (parent.m_LinkedLabels[i].m_Label.type == (int)LabelType.BloqueLabel)
                {
                    wcChild = parent.m_LinkedLabels[i];
                }
            }
            
            
            for (int i = 0; i < parent.m_IterationFaienceList.Count; i++)
            {
                if (wcChild != null && wcChild.wcActivate == 0 && i != 0 && parent.m_LinkedLabels[i].m_Label.name.ToLower().Contains("!wc"))
                {
                    // The deduction uses the WC child's wall length, matching the length pricing
                    // above.
                    float wcCloisonSize = GetCloisonsLength(GetAffectedCloison(wcChild.m_AllSurfaces));
                    finalPrice[i] -= parent.m_LinkedLabels[i].m_AllMaterial[parent.m_LinkedLabels[i].m_CurrentIndex].added_price * wcCloisonSize;
                }

                parent.m_IterationFaienceList[i].ChangePrice(finalPrice[i]);
            }
        }

        
    }
    
    /// <summary>
    /// Turns "12/40/7" into the JSON text ["12","40","7"], posts it as wantedId, wraps the returned
    /// array under dive_materials because JsonUtility cannot parse a top-level array, and reorders
    /// the result to the requested order. The saved or first material is then applied, except on
    /// plinths. An empty response leaves m_AllMaterial as it was.
    /// </summary>
    IEnumerator GetMaterial(string allId)
    {
        //Store all the id in a string list
        string[] splited = allId.Split('/');

        //store id
        m_AllID = allId;

        //resize array to the new correct size
        System.Array.Resize(ref splited, splited.Length);

        //tmp string
        string final = "[";

        // The last id gets no trailing comma, so the text stays a valid JSON array; an empty input
        // still yields one empty string element.
        for (int i = 0; i < splited.Length; i++)
        {
            if (i + 1 == splited.Length)
                final += "\"" + splited[i] + "\"";
            else
                final += "\"" + splited[i] + "\",";
        }

        final += "]";

        //head to php
        WWWForm List = new WWWForm();
        List.AddField("wantedId", final);

        using (UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMaterialPhp, List))
        {
            www.downloadHandler = new DownloadHandlerBuffer();

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                //create the DiveMaterial from the Json
                var materialsList = JsonUtility.FromJson<ListDiveMaterial>("{\"dive_materials\":" + www.downloadHandler.text + "}");

                for (int o = 0; o < materialsList.dive_materials.Length; o++)
                {
                    // GenerateArray runs on every entry before any of them is read.
                    materialsList.dive_materials[o].GenerateArray();
                }

                if (materialsList.dive_materials.Length != 0)
                {
                    
                    //define number of diveMaterial
                    m_AllMaterial = new DiveMaterial[materialsList.dive_materials.Length];
                    int filled = 0;
                    // Request order wins: requesting 12/40/7 and receiving 7, 12, 40 gives
                    // m_AllMaterial 12, 40, 7. The filled check stops writes past the array when
                    // the string repeats an id; requested ids missing from the reply leave
                    // trailing null slots.
                    for (int i = 0; i < splited.Length; i++)
                    {
                        for (int o = 0; o < materialsList.dive_materials.Length; o++)
                        {
                            if (splited[i] == materialsList.dive_materials[o].id + "" && filled < m_AllMaterial.Length)
                            {
                                m_AllMaterial[filled++] = materialsList.dive_materials[o];
                            }
                        }
                    }

                    m_AllMaterialMap = new MatDive[m_AllMaterial.Length];

                    // Used directly as an index into m_AllMaterial, so it must be below its
                    // length; 0 takes the else branch.
                    int firstToLoad = MIVATIXManager.instance.GetLabelModificationID(this);

                    // Plinth labels fill every slot but start no ChangeMaterial, so nothing is
                    // painted during loading.
                    if (m_Label.type != (int)LabelType.Plinthe)
                    {
                        if (firstToLoad != 0)
                        {
                            // LoadMaterial fills the slot before invoking its callback, so
                            // PostGetFunction reads a filled entry even though later slots are
                            // still empty.
                            LoadMaterial(m_AllMaterial[firstToLoad], firstToLoad, () =>
                            {
                                PostGetFunction(firstToLoad);
                            });

                            for (int i = 0; i < m_AllMaterialMap.Length; i++)
                            {
                                if (i != firstToLoad)
                                {
                                    LoadMaterial(m_AllMaterial[i], i, () =>
                                    {
                                    });
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < m_AllMaterialMap.Length; i++)
                            {
                                if (i == 0)
                                {
                                    LoadMaterial(m_AllMaterial[i], i, () =>
                                    {
                                        PostGetFunction(0);
                                    });
                                }
                                else
                                {
                                    LoadMaterial(m_AllMaterial[i], i, () =>
                                    {
                                    });
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < m_AllMaterialMap.Length; i++)
                        {
                            LoadMaterial(m_AllMaterial[i], i, () =>
                            {
                            });
                        }
                    }

                    // Registered with MaterialManager only when at least one material came back.
                    MaterialManager.instance.matDives.Add(this);

                    yield return 0;
                }
            }
            yield return 0;
        }
    }

    /// <summary>
    /// Starts ChangeMaterial with propagation on, so linked labels follow the loaded choice.
    /// </summary>
    void PostGetFunction(int index)
    {
        StartCoroutine(ChangeMaterial(m_AllMaterialMap[index], true));
    }

    /// <summary>
    /// Only wraps the material info into its map slot; nothing is downloaded here, fullDl and the
    /// sprite keep their defaults, and m_MatCount keeps growing across loads. The callback runs
    /// synchronously.
    /// </summary>
    void LoadMaterial(DiveMaterial mat, int index, System.Action callback)
    {
        MatDive loading = new MatDive();
        loading.matInfo = mat;
        m_AllMaterialMap[index] = loading;
        m_MatCount++;

        if (callback != null) //did we give a callback?
        {
            callback();
        }
    }

    /// <summary>
    /// For each id in linkedList, every registered label with that id switches to the same material
    /// id, else to the material whose id equals the wanted harmony, else to its first material.
    /// Example: wanted 40 with harmony 41 on a linked label holding [38, 41] selects index 1. A
    /// linked label with no materials is left unchanged.
    /// </summary>
    private void PropagateChangeMaterialToLinked(MatDive wanted)
    {
        for (int i = 0 ; i < m_Label.linkedList.Count ; i++)
        {
            for (int j = 0 ; j < MIVATIXManager.instance.m_LabelMaterialList.Count ; j++)
            {
                if (m_Label.linkedList[i] == MIVATIXManager.instance.m_LabelMaterialList[j].m_Label.id)
                {
                    bool changeApplied = false;
                    
                    for (int x = 0; x < MIVATIXManager.instance.m_LabelMaterialList[j].m_AllMaterialMap.Length; x++)
                    {
                        if (MIVATIXManager.instance.m_LabelMaterialList[j].m_AllMaterialMap[x].matInfo.id ==
                            wanted.matInfo.id)
                        {
                            // Propagation is off for the linked label, so two labels listing each
                            // other cannot keep re-triggering one another.
                            MIVATIXManager.instance.m_LabelMaterialList[j].SwitchMat(x, false);
                            changeApplied = true;
                            break;
                        }
                    }

                    if (!changeApplied)
                    {
                        for (int x = 0; x < MIVATIXManager.instance.m_LabelMaterialList[j].m_AllMaterialMap.Length; x++)
                        {
                            if (MIVATIXManager.instance.m_LabelMaterialList[j].m_AllMaterialMap[x].matInfo.id ==
                                wanted.matInfo.harmony)
                            {
                                MIVATIXManager.instance.m_LabelMaterialList[j].SwitchMat(x, false);
                                changeApplied = true;
                                break;
                            }
                        }
                    }

                    if (!changeApplied && MIVATIXManager.instance.m_LabelMaterialList[j].m_AllMaterialMap.Length != 0)
                    {
                        MIVATIXManager.instance.m_LabelMaterialList[j].SwitchMat(0, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Propagates first, synchronously when the coroutine starts, then waits for the frame end,
    /// reads persistentDataPath/gestion/label/&lt;id&gt;.mat, downloading it when absent, builds
    /// one Material from its colour, opacity and base64 image, and assigns that same Material to
    /// every surface. If the file is still missing after the download it stops without touching the
    /// surfaces.
    /// </summary>
    IEnumerator ChangeMaterial(MatDive wanted, bool propagate = true)
    {
        Texture2D map = null;

        if (propagate)
            PropagateChangeMaterialToLinked(wanted);

        yield return new WaitForEndOfFrame();
        MatMapDive tmpMat = new MatMapDive();

        var path = System.IO.Path.Combine(
            Application.persistentDataPath,
            System.IO.Path.Combine(System.IO.Path.Combine("gestion", "label"), wanted.matInfo.id.ToString() + ".mat"));
        if (!File.Exists(path))
        {
            yield return StartCoroutine(DownloadMaterial(LoadingManager.root + "library/materials", wanted.matInfo.id.ToString() + ".mat", System.IO.Path.Combine("gestion", "label")));
            if (!File.Exists(path))
                yield break;
            // A freshly downloaded file gets the current time as its write time.
            File.SetLastWriteTime(path, System.DateTime.Now);
        }
        byte[] fileData = File.ReadAllBytes(
            System.IO.Path.Combine(
                Application.persistentDataPath,
                System.IO.Path.Combine(System.IO.Path.Combine("gestion", "label"), wanted.matInfo.id.ToString() + ".mat")));
        // The cached file is decoded as ASCII text before JsonUtility reads it.
        tmpMat = JsonUtility.FromJson<MatMapDive>(System.Text.Encoding.ASCII.GetString(fileData));

        // Desktop uses the full map, other platforms the mobile image.
        string base64String = LoadingManager.instance.m_IsDesktop ? tmpMat.map : tmpMat.mobile;

        ///!!!!!
        ///The material given by the php file has 2 parts and the second one is the important one.
        ///!!!!!
        ///

        if (!string.IsNullOrWhiteSpace(base64String))
        {
            // Keeps the text after the first comma, e.g. "data:image/png;base64,AAAA" becomes
            // "AAAA"; with no comma IndexOf returns -1, so the whole string is decoded.
            base64String = base64String.Substring(base64String.IndexOf(',') + 1);

            //convert base64String to byte[]
            map = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            // LoadImage resizes the 1×1 texture to the image's own dimensions.
            map.LoadImage(System.Convert.FromBase64String(base64String));

            //generate texture
            float width = map.width, height = map.height;

            // The test passes when either side is at most 1024, so 2048×512 is applied; only
            // textures above 1024 on both sides log a warning, and they are still used.
            if (map.width <= 1024 || map.height <= 1024)
            {
                map.Apply();
            }
            else
            {
                width = map.width;
                height = map.height;
                Debug.LogWarning("Texture too heavy : " + width + "/" + height);
            }
        }


        Color testedMat = new Color();

        // Convert.ToString drops leading zeros, so 0x00FF00 becomes "ff00" and is padded to
        // "00ff00" before parsing.
        string color = System.Convert.ToString(tmpMat.color, 16);
        if (color.Length != 6)
        {
            int toComplete = 6 - color.Length;

            for (int o = 0; o < toComplete; o++)
                color = "0" + color;
        }
        ColorUtility.TryParseHtmlString("#" + color, out testedMat);

        // Opacity from the file replaces the parsed alpha.
        testedMat.a = tmpMat.opacity;

        m_CurrentMaterial = CreateNewMaterial(wanted, map, testedMat, tmpMat);
        
        // Every surface gets the same Material instance, so later changes to m_CurrentMaterial
        // show on all of them.
        for (int i = 0; i < m_AllSurfaces.Count; i++)
        {

            m_AllSurfaces[i].GetComponent<MeshRenderer>().material = m_CurrentMaterial;
            // AppartementBehaviour surfaces save the new material as their base one.
            if (m_AllSurfaces[i].GetComponent<AppartementBehaviour>())
                m_AllSurfaces[i].GetComponent<AppartementBehaviour>().SaveBaseMaterial();

            // On iOS the assignment is spread out, one surface every 0.1 s.
            if (LoadingManager.instance.isIOS)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Builds a Standard-shader material named &lt;id&gt;-label; the colour tint is set only on
    /// desktop, tiling comes from the repeat values, and glossiness is 1 − roughness, so roughness
    /// 0.3 gives 0.7. A non-zero alphaTest switches to Cutout blending with that value as the
    /// cutoff; zero keeps Opaque.
    /// </summary>
    public Material CreateNewMaterial(MatDive wanted, Texture2D map, Color col, MatMapDive mapMat)
    {
        Material loadedMat = new Material(Shader.Find("Standard"));
        loadedMat.name = wanted.matInfo.id.ToString() + "-label";
        loadedMat.mainTexture = map;
    
        if (LoadingManager.instance.m_IsDesktop)
            loadedMat.SetColor("_Color", new Color(col.r, col.g, col.b, col.a));
        
        loadedMat.mainTextureScale = new Vector2(mapMat.mapRepeatX, mapMat.mapRepeatY);
        loadedMat.SetFloat("_Rotation", m_Label.textureRotation);
        loadedMat.SetFloat("_Glossiness", 1.0f - mapMat.roughness);
        loadedMat.SetFloat("_Metallic", mapMat.metalness);
        
        if (mapMat.alphaTest != 0)
            loadedMat = LoadFile.SetupMaterialWithBlendMode(loadedMat, "Cutout");
        else
            loadedMat = LoadFile.SetupMaterialWithBlendMode(loadedMat, "Opaque");
        
        loadedMat.SetFloat("_Cutoff", mapMat.alphaTest);

        return loadedMat;
    }

    /// <summary>
    /// One entry of m_AllMaterialMap; LoadMaterial sets only matInfo.
    /// </summary>
    [System.Serializable]
    public struct MatDive
    {
        public DiveMaterial matInfo;
        public bool fullDl;
        public Sprite m_LoadedSprite;
    }

    /// <summary>
    /// Field names must match the keys of the .mat JSON, since JsonUtility maps by name; color is
    /// an integer RGB value, map and mobile are base64 image strings.
    /// </summary>
    public struct MatMapDive
    {
        public float opacity;
        public float mapRepeatX;
        public float mapRepeatY;
        public int color;
        public float roughness;
        public float metalness;
        public string map;
        public string mobile;
        public float alphaTest;
    }

    /// <summary>
    /// These seven types bypass the material popup in SelectLabelMaterial and go to
    /// SpecialLabelOnClick.
    /// </summary>
    public bool isSpecialType(int type)
    {
        return ((type == (int)LabelType.Camera) ||
                (type == (int)LabelType.OptionVoletRoulant) ||
                (type == (int)LabelType.SelectionSDB) ||
                (type == (int)LabelType.PermutableTerrasse) ||
                (type == (int)LabelType.TutoMessage) ||
                (type == (int)LabelType.Faience) ||
                (type == (int)LabelType.Personalisable));
    }

    /// <summary>
    /// Each type runs its own branch; Faience passes isSpecialType but matches no branch here, so
    /// clicking it opens nothing.
    /// </summary>
    public void SpecialLabelOnClick()
    {
        if (m_Label.type == (int)LabelType.Camera)
        {
            InputController.instance.CameraOnPoint(this.transform, 0.3f, 0.7f, true);
        }

        if (m_Label.type == (int)LabelType.OptionVoletRoulant)
        {
            CanvasManager.instance.SetValueVoletUnique(this);
        }

        if (m_Label.type == (int)LabelType.SelectionSDB)
        {
            // The bathroom branch resets the camera distance, focuses the label, locks orbiting to
            // the first surface, so it needs at least one, and opens the overview panel.
            var sdb = MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain") as MIVATIXSalleDeBain;
            sdb.UpdateLabelVisibility(false);

            var loader = CanvasManager.instance.m_FileLoader;
            loader.m_MainCam.ForceBaseDistFromFloor(loader.m_CurrentAppart.GetViewInTar(), false);

            InputController.instance.SetCameraOnPoint(this.transform, 0.3f, 0.7f, true);
            
            Camera.main.GetComponent<elronor.OrbitControls>().m_LockedFloor = m_AllSurfaces[0];

            sdb.HighLightLabelSurface(false);
            sdb.LockCategoriesFromFloor(m_AllSurfaces[0]);
            sdb.CheckAllReceiverState();
            sdb.m_OverviewPanel.SetActive(true);
        }

        if (m_Label.type == (int) LabelType.TutoMessage)
        {
            CanvasManager.SetTextLabel(CanvasManager.instance.m_TutoText, m_Label.additionalText);
            CanvasManager.instance.m_TutoPopup.SetActive(true);
        }

        // The personalisable popup shows name, text and integer-formatted price, hides both
        // images, then loads <id>-off.jpg and <id>-on.jpg from the apartment folder and shows each
        // image only if it loaded.
        if (m_Label.type == (int)LabelType.Personalisable)
        {
            CanvasManager.SetTextLabel(CanvasManager.instance.m_GlobalModifTitle, m_Label.name);
            CanvasManager.SetTextLabel(CanvasManager.instance.m_GlobalModifDescription, m_Label.additionalText);
            CanvasManager.SetTextLabel(CanvasManager.instance.m_GlobalModifPrice, CanvasManager.FormatNumber((int)m_Label.price) + " " + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise);
            CanvasManager.instance.m_GlobalModifImageOff.gameObject.SetActive(false);
            CanvasManager.instance.m_GlobalModifImageOn.gameObject.SetActive(false);
            CanvasManager.instance.m_GlobalModifPopup.SetActive(true);

            //Attributing sprite
            StartCoroutine(elronor.Tools.LoadSprite(
                CanvasManager.instance.m_FileLoader.m_AppartPath +
                "label_popup_img/" + m_Label.id + "-off.jpg", (spriteOff) =>
                {
                    if (spriteOff != null)
                    {
                        CanvasManager.instance.m_GlobalModifImageOff.gameObject.SetActive(true);
                        CanvasManager.instance.m_GlobalModifImageOff.sprite = spriteOff;
                    }
                }));

            StartCoroutine(elronor.Tools.LoadSprite(
                CanvasManager.instance.m_FileLoader.m_AppartPath +
                "label_popup_img/" + m_Label.id + "-on.jpg", (spriteOn) =>
                {
                    if (spriteOn != null)
                    {
                        CanvasManager.instance.m_GlobalModifImageOn.gameObject.SetActive(true);
                        CanvasManager.instance.m_GlobalModifImageOn.sprite = spriteOn;
                    }
                }));
            
            // Old listeners are removed before isOn is set and the new one is added after, so
            // restoring the switch state sends no request.
            CanvasManager.instance.m_GlobalModifSwitch.onValueChanged.RemoveAllListeners();

            // The switch starts on when a global modification already exists for this label id.
            bool alreadyExist = false;
            for (int i = 0; i < MIVATIXManager.instance.m_GlobalModifications.Count; i++)
            {
                if (MIVATIXManager.instance.m_GlobalModifications[i].label_id == m_Label.id)
                {
                    alreadyExist = true;
                    break;
                }
            }

            CanvasManager.instance.m_GlobalModifSwitch.isOn = alreadyExist;

            MIVATIXManager tmamng = (MIVATIXManager.instance);

            CanvasManager.instance.m_GlobalModifSwitch.onValueChanged.AddListener((value) =>
            {
                if (value)
                {
                    // Turning the switch on sends a new modification with id 0, this label's price
                    // and an emplacement computed from the label position against the floor
                    // parent.
                    GlobalModification tmodif = new GlobalModification();
                    tmodif.id = 0;
                    tmodif.MIVATIX_type = (int)m_Label.MIVATIX_type;
                    tmodif.mivatix_id = tmamng.m_ListMIVATIX.sol.id;
                    tmodif.label_id = m_Label.id;
                    tmodif.modif_price = m_Label.price;
                    tmodif.comment = "";
                    tmodif.emplacement =
                        tmamng.GetMIVATIXParentByTag("sol").GetModifEmplacement(transform.position, Vector3.up, true);

                    StartCoroutine(
                        tmamng.UpdateGlobalModification(tmodif, (TypeMIVATIX)m_Label.MIVATIX_type));
                }
                else
                {
                    // Turning it off deletes only the first modification carrying this label id.
                    for (int i = 0; i < tmamng.m_GlobalModifications.Count; i++)
                    {
                        if (tmamng.m_GlobalModifications[i].label_id == m_Label.id)
                        {
                            StartCoroutine(
                                tmamng.DeleteGlobalModificationRequest(tmamng.m_GlobalModifications[i], (TypeMIVATIX)m_Label.MIVATIX_type));
                            break;
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Special types are handled elsewhere; otherwise the popup opens, its title follows the type,
    /// category sections and items are rebuilt, and faience prices are refreshed last, once the
    /// rows exist.
    /// </summary>
    public void SelectLabelMaterial()
    {
        if (isSpecialType(m_Label.type))
        {
            SpecialLabelOnClick();
            return;
        }

        CanvasManager.instance.m_LabelPopup.SetActive(true);
        isSelected = true;

        switch (m_Label.type)
        {
            case (int)LabelType.Revetement:
                CanvasManager.instance.m_LabelPopupTitle.text = "sols";
                break;
            case (int)LabelType.Peinture:
                CanvasManager.instance.m_LabelPopupTitle.text = "Peintures";
                // A wall counts as faience by name or by having a faience parent.
                if (m_Label.name.ToLower().Contains("faience") ||
                    m_Label.name.ToLower().Contains("faïence") ||
                    m_Label.name.ToLower().Contains("paillasse")
                    || m_FaienceParent != null)
                {
                    //it's a wall
                    CanvasManager.instance.m_LabelPopupTitle.text = "faïences";
                }
                break;
            case (int)LabelType.Plinthe:
                CanvasManager.instance.m_LabelPopupTitle.text = "plinthes";
                break;
            default:
                break;
        }

        PanelSelectMatCreateTitle();
        // Cleared because PanelSelectMatCreateTitle has just destroyed the old widgets.
        m_IterationList.Clear();

        for (int i = 0; i < m_AllMaterialMap.Length; i++)
            PanelSelectMatCreateItem(m_AllMaterialMap[i], i);

        UpdateFaiencePriceDisplay();
    }

    /// <summary>
    /// Resolves each linked id in order; unresolved ids are added as whatever GetLinkedLabelByID
    /// returns, without filtering.
    /// </summary>
    public List<LabelComponent> GetLinkedLabels()
    {
        List<LabelComponent> list = new List<LabelComponent>();
        
        for (int i = 0; i < m_Label.linkedList.Count; i++)
        {
            var linkedLabel = MIVATIXManager.instance.GetLinkedLabelByID(m_Label.linkedList[i]);
            list.Add(linkedLabel);
        }

        return list;
    }

    public void UncheckFaienceChild()
    {
        for (int i = 0; i < m_IterationFaienceList.Count; i++)
        {
            m_IterationFaienceList[i].UnCheck();
        }
    }

    /// <summary>
    /// Empties the popup's fourth child, then, for a faience child with more than one sibling,
    /// builds a variant section with one row per Peinture sibling. After that it adds a title, list
    /// and separator per category in m_MatMaterial, registers each list in dictionnaryList and
    /// wires the title toggle and the two footer buttons. Panel heights depend on tablet or not.
    /// </summary>
    public void PanelSelectMatCreateTitle()
    {
        GameObject tmpPanel = CanvasManager.instance.m_LabelPopup;
        elronor.Tools.DeleteChildren(tmpPanel.transform.GetChild(3).gameObject);
        dictionnaryList.Clear();


        if (m_FaienceParent != null && m_FaienceParent.m_LinkedLabels.Count > 1)
        {
            // The parent's panel and row lists are reset because this popup rebuilds them.
            m_FaienceParent.listOfListForFaience.Clear();
            m_FaienceParent.m_IterationFaienceList.Clear();
            GameObject titleHeigth = Instantiate(CanvasManager.instance.m_LabelTitlePrefab, tmpPanel.transform.GetChild(3));
            GameObject listHeigth = Instantiate(CanvasManager.instance.m_LabelListPrefab, tmpPanel.transform.GetChild(3));
            GameObject lineHeigth = Instantiate(CanvasManager.instance.m_LabelLINEPrefab, tmpPanel.transform.GetChild(3));

            titleHeigth.GetComponent<TypeMaterialManager>().m_TypeName.text = "Declinaison faïence";
            if (LoadingManager.instance.m_IsTablet)
            {
                RectTransform listRT = listHeigth.transform as RectTransform;
                listRT.sizeDelta = new Vector3(listRT.sizeDelta.x, 165f);
            }
            else
            {
                RectTransform listRT = listHeigth.transform as RectTransform;
                RectTransform subListRT = listHeigth.transform.GetChild(0).transform as RectTransform;
                listRT.sizeDelta = new Vector3(listRT.sizeDelta.x, 400f);
                subListRT.sizeDelta = new Vector3(subListRT.sizeDelta.x, 400);
            }

            // The variant section hides its footer buttons and starts expanded.
            listHeigth.transform.GetChild(1).gameObject.SetActive(false);
            listHeigth.SetActive(true);

            titleHeigth.GetComponent<Button>().onClick.AddListener(() =>
            {
                listHeigth.SetActive(!listHeigth.activeSelf);
                if (listHeigth.activeSelf)
                {
                    titleHeigth.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 90);
                }
                else
                {
                    titleHeigth.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
                }
            });

            for (int i = 0; i < m_FaienceParent.m_LinkedLabels.Count; i++)
            {
                LabelComponent wantedLabel = m_FaienceParent.m_LinkedLabels[i];
                if (wantedLabel.m_Label.type == (int)LabelType.Peinture)
                {
                    RectTransform content = listHeigth.transform.GetChild(0).GetComponent<ScrollRect>().content;
                    content.GetComponent<VerticalLayoutGroup>().childControlHeight = false;
                    FaienceIteration tmp = Instantiate(CanvasManager.instance.m_FaienceIterationPrefab, content).GetComponent<FaienceIteration>();
                    m_FaienceParent.m_IterationFaienceList.Add(tmp);
                    tmp.m_LinkedLabel = m_FaienceParent.m_LinkedLabels[i];
                    tmp.m_Iteration = i;
                    // The row shows the name up to the first '!', e.g. "Faience 2m!wc" shows
                    // "Faience 2m".
                    var tmpNameC = new [] {'!'};
                    string[] tmpName = wantedLabel.m_Label.name.Split(tmpNameC);
                    tmp.m_MaterialName.text = tmpName[0];
                    if (i == m_FaienceParent.m_CurrentIndex)
                    {
                        tmp.Check();
                    }
                    else
                    {
                        tmp.UnCheck();
                    }

                    // Initial text only; SelectLabelMaterial then calls UpdateFaiencePriceDisplay,
                    // which hands each row its computed price.
                    tmp.m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)wantedLabel.m_Label.surface) +
                                               CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise ;
                }
            }
        }


        for (int i = 0; i < m_MatMaterial.Count; i++)
        {
            GameObject title = Instantiate(CanvasManager.instance.m_LabelTitlePrefab, tmpPanel.transform.GetChild(3));
            GameObject list = Instantiate(CanvasManager.instance.m_LabelListPrefab, tmpPanel.transform.GetChild(3));
            GameObject line = Instantiate(CanvasManager.instance.m_LabelLINEPrefab, tmpPanel.transform.GetChild(3));

            if (m_FaienceParent != null)
            {
                m_FaienceParent.listOfListForFaience.Add(list);
            }
            if (LoadingManager.instance.m_IsTablet)
            {
                RectTransform listRT = list.transform as RectTransform;
                RectTransform subListRT = list.transform.GetChild(0).transform as RectTransform;
                
                if (m_FaienceParent != null && m_FaienceParent.m_LinkedLabels.Count > 1)
                {
                    listRT.sizeDelta = new Vector3(listRT.sizeDelta.x, 306);
                    subListRT.sizeDelta = new Vector3(subListRT.sizeDelta.x, 256);
                }
                else
                {
                    listRT.sizeDelta = new Vector3(listRT.sizeDelta.x, 430);
                    subListRT.sizeDelta = new Vector3(subListRT.sizeDelta.x, 380);
                }
            }
            else
            {
                RectTransform listRT = list.transform as RectTransform;
                RectTransform subListRT = list.transform.GetChild(0).transform as RectTransform;
                listRT.sizeDelta = new Vector3(listRT.sizeDelta.x, 860);
                subListRT.sizeDelta = new Vector3(subListRT.sizeDelta.x, 700);
            }

            m_TitleList.Add(title);

            //Change le nom dans le titre des options
            for (int o = 0; o < MaterialManager.instance.m_MaterialMaterialList.Count; o++)
            {
                if (MaterialManager.instance.m_MaterialMaterialList[o].id == m_MatMaterial[i])
                {
                    title.GetComponent<TypeMaterialManager>().m_TypeName.text = MaterialManager.instance.m_MaterialMaterialList[o].name;
                }
            }

            title.GetComponent<Button>().onClick.AddListener(() =>
            {
                list.SetActive(!list.activeSelf);
                if (list.activeSelf)
                {
                    title.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 90);
                }
                else
                {
                    title.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
                }                

                // Opening one section collapses every other registered list and resets every title
                // arrow to -90.
                for (int j = 0; j < dictionnaryList.Count; j++)
                {
                    if (list != dictionnaryList.ElementAt(j).Value)
                    {
                        dictionnaryList.ElementAt(j).Value.SetActive(false);
                    }
                }
                for (int k = 0; k < m_TitleList.Count; k++)
                {
                    if (m_TitleList[k] != null)
                    {
                        m_TitleList[k].GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
                    }
                }
            });

            for (int o = 0; o < MaterialManager.instance.m_MaterialMaterialList.Count; o++)
            {
                if (MaterialManager.instance.m_MaterialMaterialList[o].id == m_MatMaterial[i])
                {
                    // Category names are the keys, so each name maps to one list panel.
                    dictionnaryList.Add(MaterialManager.instance.m_MaterialMaterialList[o].name, list);
                }
            }

            // The first footer button keeps the current choice: parent children are cleared, then
            // UpdateLabelModification is called with false and the popup closes.
            list.transform.GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
            {
                if (m_FaienceParent != null)
                {
                    m_FaienceParent.ClearChildModification();
                }
                MIVATIXManager.instance.UpdateLabelModification(this, false);
                CanvasManager.instance.m_LabelPopup.SetActive(false);
                isSelected = false;
            });
            
            // The second footer button returns to the first material; a faience child also hands
            // the parent back to child 0 instead of calling UpdateLabelModification directly.
            list.transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
            {
                if (m_FaienceParent != null)
                {
                    m_FaienceParent.ClearChildModification();
                    m_FaienceParent.ChangeOnUseChildrenLabel(0);
                }
                else
                    MIVATIXManager.instance.UpdateLabelModification(this, true);
                
                SwitchMat(0);
                CanvasManager.instance.m_LabelPopup.SetActive(false);
                isSelected = false;
            });
        }
    }

    /// <summary>
    /// Finds the section by the material's first category id (the last match wins) and skips
    /// materials with no matching section; the item shows an icon loaded asynchronously, name,
    /// maker, detail, a check when it is the current index, and a price per m² for price_type 2,
    /// else per ml.
    /// </summary>
    public void PanelSelectMatCreateItem(MatDive wantedMat, int ite)
    {
        GameObject parent = null;
        //look if the dictionnaryList contain a card for this wantedMat
        for (int i = 0; i < MaterialManager.instance.m_MaterialMaterialList.Count; i++)
        {
            if (wantedMat.matInfo.m_MaterialID.Count > 0 && MaterialManager.instance.m_MaterialMaterialList[i].id == wantedMat.matInfo.m_MaterialID[0])
            {
                parent = dictionnaryList[MaterialManager.instance.m_MaterialMaterialList[i].name];
            }
        }

        //if not, it's not valid, don't add to the list
        if (parent == null)
        {
            return;
        }

        /// material iteration prefab setup
        MaterialIteration matIte = Instantiate(CanvasManager.instance.m_LabelIterationPrefab, parent.transform.GetChild(0).GetComponent<ScrollRect>().content).GetComponent<MaterialIteration>();
        m_IterationList.Add(matIte);

        matIte.m_LinkedLabel = this;
        matIte.m_Iteration = ite;

        StartCoroutine(MaterialManager.instance.LoadImageIcon(wantedMat.matInfo.icon, (sprite) =>
        {
            matIte.m_Appercu.sprite = sprite;
        }));

        matIte.m_MaterialName.text = wantedMat.matInfo.name;
        matIte.m_MaterialMaker.text = wantedMat.matInfo.maker ?? "";
        matIte.m_MaterialDetail.text = wantedMat.matInfo.detail ?? "";

        if (ite == m_CurrentIndex)
        {
            matIte.Check();
        }
        else
        {
            matIte.UnCheck();
        }
        
        // The price is truncated to an integer before formatting.
        matIte.m_MaterialPrice.text = "+ " + CanvasManager.FormatNumber((int)wantedMat.matInfo.price) +
                                             CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise + "/" +
                                             ((wantedMat.matInfo.price_type == 2) ? "m²" : "ml");
    }

    /// <summary>
    /// Unchecks every item but checks none; index must be valid in m_AllMaterialMap, and propagate
    /// false stops the change from spreading to linked labels.
    /// </summary>
    public void SwitchMat(int index, bool propagate = true)
    {
        //clear the current check
        for (int o = 0; o < m_IterationList.Count; o++)
        {
            m_IterationList[o].UnCheck();
        }

        //set material
        m_CurrentIndex = index;
        StartCoroutine(ChangeMaterial(m_AllMaterialMap[m_CurrentIndex], propagate));
    }

    /// <summary>
    /// Downloads into persistentDataPath/directory only when the file is absent, polling until the
    /// request finishes; on error nothing is written, so ChangeMaterial finds no file and stops.
    /// </summary>
    private IEnumerator DownloadMaterial(string webPath, string file, string directory)
    {
        string dirPath = System.IO.Path.Combine(Application.persistentDataPath, directory);
        string filePath = System.IO.Path.Combine(dirPath, file);
        if (!System.IO.File.Exists(filePath))
        {
            var url = System.IO.Path.Combine(webPath, file);
            using (UnityWebRequest www = new UnityWebRequest(url))
            {
                www.downloadHandler = new DownloadHandlerBuffer();
                www.SendWebRequest();

                while (!www.isDone)
                {
                    yield return new WaitForSeconds(Time.deltaTime);
                }

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    var data = www.downloadHandler.data;
                    // Checked again after the wait, since another label loading the same material
                    // may have written the file meanwhile.
                    if (!System.IO.File.Exists(filePath))
                    {
                        System.IO.File.WriteAllBytes(filePath, data);
                    }

                    yield return 0;
                }

                yield return 0;
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Maps the three material types to sol, peinture and plinthe; every other type gives other.
    /// </summary>
    public string GetLabelStringByType(int type)
    {
        switch (type)
        {
            case (int)LabelType.Revetement:
                return "sol";
            case (int)LabelType.Peinture:
                return "peinture";
            case (int)LabelType.Plinthe:
                return "plinthe";
            default:
                return "other";
        }
    }

    /// <summary>
    /// Classifies the linked child at childIndex by its surface names: _mfaience_220 or _200 gives
    /// 0, _250 gives 1, _1000 gives 2, and a later surface can only raise the value. Surfaces
    /// "a_mfaience_220" then "b_mfaience_1000" give 2. An unresolved child, or one whose wcActivate
    /// is not -1, gives -1.
    /// </summary>
    public int GetTypeFaienceFromMesh(int childIndex)
    {
        int surfaceType = -1;
        LabelComponent light = MIVATIXManager.instance.GetLinkedLabelByID(this.m_Label.linkedList[childIndex]);
        if (light == null)
        {
            return surfaceType;
        }

        for (int i = 0; i < light.m_AllSurfaces.Count; i++)
        {
            if (light.wcActivate == -1)
            {
                if (light.m_AllSurfaces[i].name.ToLower().Contains("_mfaience_220") || light.m_AllSurfaces[i].name.ToLower().Contains("_mfaience_200"))
                {
                    if (surfaceType < 0)
                    {
                        surfaceType = 0;
                        // The first 220/200 surface sets 0 and skips the other tests for that
                        // surface.
                        continue;
                    }    
                }
                
                if (light.m_AllSurfaces[i].name.ToLower().Contains("_mfaience_250") && surfaceType < 1)
                {
                    surfaceType = 1;
                }
                else if (light.m_AllSurfaces[i].name.ToLower().Contains("_mfaience_1000") && surfaceType < 2)
                {
                    surfaceType = 2;
                }

            }
        }
        return surfaceType;
    }

    public LabelComponent GetChildFaience(int index)
    {
        return MIVATIXManager.instance.GetLinkedLabelByID(this.m_Label.linkedList[index]);
    }

    /// <summary>
    /// Shows the last linked child whose class equals m_ActualFaienceDisplayIndex and hides the
    /// others; then every child from index 3 is shown only if its WC furniture has type 272, and
    /// unless the target is index 2 their _mfaience_1000 surfaces stay hidden. With no match
    /// nothing is shown.
    /// </summary>
    public void FaienceDisplayIndex()
    {
        int target = -1;
        for (int i = 0; i < m_Label.linkedList.Count; i++)
        {
            if (GetTypeFaienceFromMesh(i) == m_ActualFaienceDisplayIndex)
            {
                target = i;
            }
            else
            {
                GetChildFaience(i).DisplayLinkedMesh(false, this);
            }
        }

        if (target != -1)
        {
            LabelComponent wanted = GetChildFaience(target);
            wanted.DisplayLinkedMesh(true, this);
            wanted.gameObject.SetActive(true);
            for (int i = 3; i < m_Label.linkedList.Count; i++)
            {
                LabelComponent wanted2 = GetChildFaience(i);
                if (target == 2)
                {
                    wanted2.ToggleLinkedMesh((wanted2.wcObject != null && wanted2.wcObject.m_ObjectInfo.m_TypeID.Contains(272)));
                }
                else
                {
                    wanted2.ToggleLinkedMesh(
                        (wanted2.wcObject != null && wanted2.wcObject.m_ObjectInfo.m_TypeID.Contains(272)), "_mfaience_1000");
                }
            }
        }
    }

    /// <summary>
    /// Hiding moves the label and its first child to layer 14, remembering the original layer once
    /// in RefBaseLayer; showing restores both from it. Surfaces with a MeshUpdater toggle their
    /// wall part object rather than themselves, and m_FaienceParent is overwritten on every call.
    /// </summary>
    public void DisplayLinkedMesh(bool display, LabelComponent faienceParent)
    {
        m_FaienceParent = faienceParent;
        if (display == false && this.gameObject.layer != 14)
        {
            if (this.gameObject.GetComponent<RefBaseLayer>() == null)
            {
                this.gameObject.AddComponent<RefBaseLayer>();
                this.gameObject.GetComponent<RefBaseLayer>().m_BaseLayer = this.gameObject.layer;
            }
            
            this.gameObject.layer = 14;
            this.gameObject.transform.GetChild(0).gameObject.layer = 14;
        }
        else if (display && this.gameObject.layer == 14)
        {
            this.gameObject.layer = this.gameObject.GetComponent<RefBaseLayer>().m_BaseLayer;
            this.gameObject.transform.GetChild(0).gameObject.layer = this.gameObject.GetComponent<RefBaseLayer>().m_BaseLayer;
        }
        for (int i = 0; i < m_AllSurfaces.Count; i++)
        {
            if (m_AllSurfaces[i].GetComponent<MeshUpdater>() != null)
                m_AllSurfaces[i].GetComponent<MeshUpdater>().m_CloisonPart.gameObject.SetActive(display);
            else
                m_AllSurfaces[i].SetActive(display);
        }
    }

    /// <summary>
    /// Same layer switching as DisplayLinkedMesh unless letBaseActive, except that on show the
    /// first child goes to layer 0. Surfaces before startIndex are untouched, and any surface whose
    /// name contains toHideAnyway, ignoring case, is hidden even when display is true: with
    /// "_mfaience_1000", "Mur_MFaience_1000" stays hidden.
    /// </summary>
    public void ToggleLinkedMesh(bool display, string toHideAnyway = "", int startIndex = 0, bool letBaseActive = false)
    {
        if (letBaseActive == false)
        {
            if (display == false && this.gameObject.layer != 14)
            {
                if (this.gameObject.GetComponent<RefBaseLayer>() == null)
                {
                    this.gameObject.AddComponent<RefBaseLayer>();
                    this.gameObject.GetComponent<RefBaseLayer>().m_BaseLayer = this.gameObject.layer;
                }
            
                this.gameObject.layer = 14;
                this.gameObject.transform.GetChild(0).gameObject.layer = 14;
            }
            else if (display && this.gameObject.layer == 14)
            {
                this.gameObject.layer = this.gameObject.GetComponent<RefBaseLayer>().m_BaseLayer;
                this.gameObject.transform.GetChild(0).gameObject.layer = 0;
            }
        }
        
        for (int i = startIndex; i < m_AllSurfaces.Count; i++)
        {
            var targetedObject = m_AllSurfaces[i];
            if (m_AllSurfaces[i].GetComponent<MeshUpdater>() != null)
                targetedObject = m_AllSurfaces[i].GetComponent<MeshUpdater>().m_CloisonPart.gameObject;
            if (toHideAnyway != "")
            {
                if (m_AllSurfaces[i].name.ToLower().Contains(toHideAnyway.ToLower()))
                {
                    targetedObject.SetActive(false);
                }
                else
                {
                    targetedObject.SetActive(display);
                }
            }
            else
            {
                targetedObject.SetActive(display);
            }
        }
    }

    /// <summary>
    /// Only wall, plinth and floor labels accept junctions; if toFind is one of this label's
    /// surfaces, jonction is added once and painted with the current material. It returns true
    /// whenever toFind is found, even if the junction was already present.
    /// </summary>
    public bool TryToAddJonction(GameObject toFind, GameObject jonction)
    {
        if (m_Label.type == (int)LabelType.Peinture || m_Label.type == (int)LabelType.Plinthe ||
            m_Label.type == (int)LabelType.Revetement)
        {
            for (int i = 0; i < m_AllSurfaces.Count; i++)
            {
                if (toFind == m_AllSurfaces[i])
                {
                    if (!m_AllSurfaces.Contains(jonction))
                    {
                        m_AllSurfaces.Add(jonction);
                        if (m_CurrentMaterial != null) jonction.GetComponent<MeshRenderer>().material = m_CurrentMaterial;
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Looks up a modification for labelId in the floor, wall or plinth parent and, only when one
    /// exists, calls MIVATIXManager.UpdateLabelModification with false; a faience wall clears its
    /// siblings' modifications first. Other types do nothing beyond the area update.
    /// </summary>
    public void UpdateLabelModification(int labelId)
    {
        // Recomputed first so the area sent along is current.
        CalculateSurface();
        
        switch (m_Label.type)
        {
            case (int)LabelType.Revetement:
            {
                var getSol = (MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Sol)) as MIVATIXSol;
                if (getSol.GetModification(labelId) != null)
                    MIVATIXManager.instance.UpdateLabelModification(this, false);
                break;
            }
            case (int)LabelType.Peinture:
            {
                var getMur = (MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Mur)) as MIVATIXPeinture;
                if (getMur.GetModification(labelId) != null)
                {
                    if (m_FaienceParent != null)
                    {
                        m_FaienceParent.ClearChildModification();
                    }

                    MIVATIXManager.instance.UpdateLabelModification(this, false);
                }

                break;
            }
            case (int)LabelType.Plinthe:
            {
                var getPlin = (MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Plin)) as MIVATIXPlinthe;
                if (getPlin.GetModification(labelId) != null)
                    MIVATIXManager.instance.UpdateLabelModification(this, false);
                break;
            }
        }
    }

    /// <summary>
    /// Mirrors UpdateLabelModification but passes true to MIVATIXManager.UpdateLabelModification.
    /// </summary>
    public void DeleteLabelModification(int labelId)
    {
        CalculateSurface();
        
        switch (m_Label.type)
        {
            case (int)LabelType.Revetement:
            {
                var getSol = (MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Sol)) as MIVATIXSol;
                if (getSol.GetModification(labelId) != null)
                    MIVATIXManager.instance.UpdateLabelModification(this, true);
                break;
            }
            case (int)LabelType.Peinture:
            {
                var getMur = (MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Mur)) as MIVATIXPeinture;
                if (getMur.GetModification(labelId) != null)
                {
                    if (m_FaienceParent != null)
                    {
                        m_FaienceParent.ClearChildModification();
                    }

                    MIVATIXManager.instance.UpdateLabelModification(this, true);
                }

                break;
            }
            case (int)LabelType.Plinthe:
            {
                var getPlin = (MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Plin)) as MIVATIXPlinthe;
                if (getPlin.GetModification(labelId) != null)
                    MIVATIXManager.instance.UpdateLabelModification(this, true);
                break;
            }
        }
    }

    /// <summary>
    /// Removes the first occurrence only and reports whether the surface was present.
    /// </summary>
    public bool DeleteJonction(GameObject surface)
    {
        if (m_AllSurfaces.Contains(surface))
        {
            m_AllSurfaces.Remove(surface);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Collects each distinct CloisonParent found on a surface or its ancestors, so several
    /// surfaces on one wall yield one entry; surfaces without one are skipped.
    /// </summary>
    public List<CloisonParent> GetAffectedCloison(List<GameObject> labelSurface)
    {
        List<CloisonParent> ret = new List<CloisonParent>();

        for (int i = 0; i < labelSurface.Count; i++)
        {
            CloisonParent parent = labelSurface[i].GetComponentInParent<CloisonParent>();
            if (parent != null && !ret.Contains(parent))
                ret.Add(parent);
        }
        
        return ret;
    }

    /// <summary>
    /// Sums m_CurrentLength; walls of 3.2 and 2.5 give 5.7, and an empty list gives 0.
    /// </summary>
    public float GetCloisonsLength(List<CloisonParent> cloisons)
    {
        float length = 0;

        for (int i = 0; i < cloisons.Count; i++)
        {
            length += cloisons[i].m_CurrentLength;
        }

        return length;
    }
}
