/*
 * Keeps a scene-wide registry of placed furniture, groups, movement components and labels, and
 * runs bulk operations over them: showing and hiding, material highlighting by type codes,
 * collision and rigidbody changes, and nearest or matching lookups. Showing and hiding are
 * deferred: ToggleObject only sets flags, and Update applies them on a later frame when a flag is
 * set or the furniture count has changed. New furniture comes from the three Instantiate
 * coroutines. Each posts an id to a server script, parses the first returned record, creates the
 * prefab and registers it in m_ObjectsInfo. It then fetches the .glb into persistent storage if
 * absent and hands the object to an async loader that saves base materials and sets layers. Many
 * methods read the MIVATIXManager, LoadingManager, CanvasManager and MaterialManager singletons,
 * so those must exist first.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using UnityGLTF;
using elronor;

/// <summary>
/// Type matching appears in two forms here: a substring search for a quoted number inside
/// m_ObjectInfo.type, or membership of an int in m_ObjectInfo.m_TypeID.
/// </summary>
public class ObjectManager : MonoBehaviour
{
    /// <summary>
    /// Assigned by the first instance to run Awake; later instances leave it unchanged and are not
    /// destroyed.
    /// </summary>
    public static ObjectManager instance;

    /// <summary>
    /// Iterated by UpdateAllBehindMovement, MoveObjetWithCloison and
    /// CheckIfCloisonHaveTechnicalObjects.
    /// </summary>
    public List<MovementBehaviour> m_MovementBehaviours = new List<MovementBehaviour>();
    //List for touchables items
    public List<FurnitureBehaviour> m_ObjectsInfo = new List<FurnitureBehaviour>();
    /// <summary>
    /// Looked up by GetGroupByID and swept by the collision, rigidbody and move-listener methods
    /// alongside m_ObjectsInfo.
    /// </summary>
    public List<GroupBehaviour> m_GroupInfo = new List<GroupBehaviour>();

    //List for labels
    public LabelComponent m_PlomberieLabel;

    /// <summary>
    /// Swept by ResetPreselectLabels, SearchLabelEligible and DeleteSurfaceInLabels.
    /// </summary>
    public List<LabelComponent> m_Labels = new List<LabelComponent>();
    public List<LabelComponent> m_ElectriqueLabel = new List<LabelComponent>();
    public List<LabelComponent> m_SDBSelectLabel = new List<LabelComponent>();

    // Apparts parent
    public GameObject m_AppartParent;

    //Include the furniture prefab and furniture php for DIVE
    public GameObject m_FurniturePrefab = null;
    /// <summary>
    /// Relative path appended to LoadingManager.root; each Instantiate coroutine posts a "wantedId"
    /// field to it.
    /// </summary>
    private readonly string m_ReadObjectPhp = "library/phps/unity/appartement/GetObjectID.php";

    //To keep the .glb of furnitures
    public string m_ModelPath;

    //Boolean to desactivate objects
    private bool objActive = true;
    /// <summary>
    /// When true, Update also changes the visibility of technical objects, not only ordinary ones.
    /// </summary>
    private bool allObjHide = false;
    /// <summary>
    /// Furniture count seen at the last visibility pass; a different count on a later frame
    /// triggers a new pass so newly added objects pick up the current state.
    /// </summary>
    int lastCounted = 0;
    /// <summary>
    /// Set by ToggleObject so the next Update runs a pass even though the count is unchanged.
    /// </summary>
    bool needUpdate = false;
    bool techniqueHL = false;

    private void Awake()
    {
        // Only the first instance registers itself, so instance stays pointing at it for the rest
        // of its life.
        if (instance == null)
        {
            instance = this;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        ////Do this only if the number of objects changed / or call by a system
        if (m_ObjectsInfo.Count - lastCounted != 0 || needUpdate)
        {
            // Each object whose activeSelf differs from objActive is considered. Technical objects
            // are skipped unless allObjHide is set, and the object with info id 421 is never
            // switched. Example: objActive false and allObjHide false hides ordinary objects and
            // leaves technical ones visible; with allObjHide true every object except id 421 is
            // hidden.
            for (int i = 0; i < m_ObjectsInfo.Count; i++)
            {
                if (m_ObjectsInfo[i].gameObject.activeSelf != objActive)
                {
                    //!allOBjHide because when it true, we only want technicalObjects to be visible
                    if (!m_ObjectsInfo[i].m_ObjectInfo.technical || allObjHide)
                    {

                        //!livingVSbackground because you don't want fridge to appear on living !
                        if (m_ObjectsInfo[i].m_ObjectInfo.id != 421)
                        {
                            m_ObjectsInfo[i].gameObject.SetActive(objActive);
                        }
                    }
                }
            }

            // Records the count and clears the request so later frames skip the loop until the
            // list size changes or ToggleObject is called again.
            lastCounted = m_ObjectsInfo.Count;
            needUpdate = false;
        }
    }

    /// <summary>
    /// Reset all preselect labels
    /// </summary>
    public void ResetPreselectLabels()
    {
        // Clears m_Preselect on every registered label.
        for (int i = 0; i < m_Labels.Count; i++)
        {
            m_Labels[i].m_Preselect = false;
        }
    }


    /// <summary>
    /// Update the MovementBehaviour
    /// </summary>
    public void UpdateAllBehindMovement()
    {
        for (int i = 0; i < m_MovementBehaviours.Count; i++)
        {
            // Each behaviour is passed to UpdateBehindMovement, which calls
            // DefineMovableType(false) on it.
            UpdateBehindMovement(m_MovementBehaviours[i]);
        }
    }

    public void UpdateBehindMovement(MovementBehaviour movement)
    {
        movement.DefineMovableType(false);
    }

    /// <summary>
    /// Allow us to get an object by its ID
    /// </summary>
    /// <param name="wantedID"></param>
    /// <returns></returns>
    public GameObject GetGOByFurnitureID(int wantedID)
    {
        // Linear scan on m_FurnitureInfo.id, the placed-furniture id, not m_ObjectInfo.id; the
        // first match wins and null is returned when nothing matches.
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            if (m_ObjectsInfo[i].m_FurnitureInfo.id == wantedID)
            {
                return m_ObjectsInfo[i].gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Allow us to get an object by its ID
    /// </summary>
    /// <param name="wantedID"></param>
    /// <returns></returns>
    public FurnitureBehaviour GetFurnitureByID(int wantedID)
    {
        // Same scan as GetGOByFurnitureID but returns the component itself.
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            if (m_ObjectsInfo[i].m_FurnitureInfo.id == wantedID)
            {
                return m_ObjectsInfo[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Get A group by id
    /// </summary>
    /// <param name="wantedID"></param>
    /// <returns></returns>
    public GroupBehaviour GetGroupByID(int wantedID)
    {
        // Linear scan of m_GroupInfo on the group's own id; null when absent.
        for (int i = 0; i < m_GroupInfo.Count; i++)
        {
            if (m_GroupInfo[i].m_GroupInfo.id == wantedID)
            {
                return m_GroupInfo[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Delete an object from the objectList
    /// </summary>
    /// <param name="go"></param>
    public void DeleteObjectFromList(GameObject go)
    {
        // Only the registry entry is removed; the GameObject itself is left in the scene.
        m_ObjectsInfo.Remove(go.GetComponent<FurnitureBehaviour>());
    }

    /// <summary>
    /// With force the state becomes enable; without it the state flips. all is stored on every
    /// call, so a later call without it clears allObjHide. Example: ToggleObject() twice returns to
    /// visible; ToggleObject(true, false, true) hides everything including technical objects.
    /// </summary>
    public void ToggleObject(bool force = false, bool enable = false, bool all = false)
    {
        // In Cloi mode the arguments are ignored and objects are forced visible.
        if (MIVATIXManager.instance.mivatix_active == TypeMIVATIX.Cloi)
        {
            objActive = true;
            needUpdate = true;
            return;
        }
        if (force)
            objActive = enable;
        else
            objActive = !objActive;

        allObjHide = all;
        needUpdate = true;
    }


    //Hide all electric object of an appart, if MIVATIX is not select
    public void SetHighLightElectricTechnicalObject(bool hl)
    {
        // Every object is visited, so anything not matched below is reset to its true material,
        // which also clears highlights left by other methods.
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            //Conditionnal HightLight
            if (m_ObjectsInfo[i].m_ObjectInfo.technical && !m_ObjectsInfo[i].m_FurnitureInfo.locked)
            {
                // Only unlocked technical objects whose type string holds one of these four quoted
                // codes are highlighted when hl is true.
                if (m_ObjectsInfo[i].m_ObjectInfo.type.Contains("\"235\"") || m_ObjectsInfo[i].m_ObjectInfo.type.Contains("\"236\"") || m_ObjectsInfo[i].m_ObjectInfo.type.Contains("\"237\"") || m_ObjectsInfo[i].m_ObjectInfo.type.Contains("\"238\""))
                {
                    if (hl)
                        m_ObjectsInfo[i].ApplyOkayMaterial();
                    else
                        m_ObjectsInfo[i].ResetTrueMaterial();
                }
                else
                {
                    m_ObjectsInfo[i].ResetTrueMaterial();
                }
            }
            else
            {
                m_ObjectsInfo[i].ResetTrueMaterial();
            }
        }
    }

    /// <summary>
    /// Set HighLight On Object pass if arguments match configurate type
    /// </summary>
    /// <param name="hl"></param>
    /// <param name="typeList"></param>
    public void SetHighLightOnObjectOfType(bool hl, int[] typeList)
    {
        // Like the electric variant but with a caller-supplied type list; unmatched objects are
        // reset, so one call replaces any earlier highlight.
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            //Conditionnal HightLight
            bool mainCond = m_ObjectsInfo[i].m_ObjectInfo.technical && !m_ObjectsInfo[i].m_FurnitureInfo.locked;
            // True when any listed type matches; several matches just set it again.
            bool sndCond = false;
            for (int j = 0; j < typeList.Length; j++)
            {
                // Searching for the number wrapped in quotes keeps partial numbers from matching.
                // Example: searching for 23 looks for "\"23\"", which does not occur inside
                // "\"235\"".
                if (m_ObjectsInfo[i].m_ObjectInfo.type.Contains("\"" + typeList[j].ToString() + "\""))
                {
                    // An object carrying type 284 only qualifies if it has at least one other type
                    // id too. Example: m_TypeID [284] is excluded; [284, 236] is included when 236
                    // is in typeList.
                    if (!m_ObjectsInfo[i].m_ObjectInfo.m_TypeID.Contains(284) || m_ObjectsInfo[i].m_ObjectInfo.m_TypeID.Count >= 2)
                        sndCond = true;
                }
            }
            if (mainCond && sndCond)
            {
                if (hl)
                {
                    m_ObjectsInfo[i].ApplyOkayMaterial();
                    // A door opening attached to the object gets emissive on too, unless it is
                    // flagged deleted.
                    if (m_ObjectsInfo[i].m_DoorOuverture != null && !m_ObjectsInfo[i].m_DoorOuverture.m_IsDeleted)
                        m_ObjectsInfo[i].m_DoorOuverture.ApplyEmissive();
                }
                else
                {
                    m_ObjectsInfo[i].ResetTrueMaterial();
                    if (m_ObjectsInfo[i].m_DoorOuverture != null && !m_ObjectsInfo[i].m_DoorOuverture.m_IsDeleted)
                        m_ObjectsInfo[i].m_DoorOuverture.DisableLightEmissive();
                }
            }
            else
            {
                m_ObjectsInfo[i].ResetTrueMaterial();

            }
        }
    }
    /// <summary>
    /// Strips MovementBehaviour and Rigidbody from every registered object whose type string holds
    /// one of the quoted codes. Destroy takes effect at the end of the frame, and the objects stay
    /// in m_ObjectsInfo.
    /// </summary>
    public void DeleteRigidbody(int[] typeList)
    {
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            //Conditionnal HightLight

            bool sndCond = false;
            for (int j = 0; j < typeList.Length; j++)
            {
                if (m_ObjectsInfo[i].m_ObjectInfo.type.Contains("\"" + typeList[j].ToString() + "\""))
                {
                    sndCond = true;
                }
            }
            if (sndCond)
            {
                Destroy(m_ObjectsInfo[i].gameObject.GetComponent<MovementBehaviour>());
                Destroy(m_ObjectsInfo[i].gameObject.GetComponent<Rigidbody>());
            }
        }
    }
    /// <summary>
    /// Set Highlight on Object pass in parameters
    /// </summary>
    /// <param name="hl"></param>
    /// <param name="goList"></param>
    public void SetHighLightOnObject(bool hl, GameObject[] goList)
    {
        // Highlight targets are chosen by reference equality with goList, but they must still be
        // unlocked and technical. Every other object is reset.
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            //Conditionnal HighLight
            bool mainCond = m_ObjectsInfo[i].m_ObjectInfo.technical && !m_ObjectsInfo[i].m_FurnitureInfo.locked;
            bool sndCond = false;
            for (int j = 0; j < goList.Length; j++)
            {
                if (m_ObjectsInfo[i].gameObject == goList[j])
                {
                    sndCond = true;
                }
            }
            if (mainCond && sndCond)
            {
                if (hl)
                    m_ObjectsInfo[i].ApplyOkayMaterial();
                else
                    m_ObjectsInfo[i].ResetTrueMaterial();
            }
            else
            {
                m_ObjectsInfo[i].ResetTrueMaterial();
            }
        }
    }

    /// <summary>
    /// With lookForMobilier true, editable objects that are not joinery are collected; with it
    /// false, only editable joinery objects are. Non-editable objects are left untouched, unlike
    /// the other highlight methods, which reset them.
    /// </summary>
    public void SetHightlightOnEditableObject(bool hl, bool lookForMobilier = true)
    {
        // The "menuiserie" parent must exist and be a MIVATIXMenuiserie, since its m_TypeSupported
        // is read for every editable object.
        MIVATIXMenuiserie menui = MIVATIXManager.instance.GetMIVATIXParentByTag("menuiserie") as MIVATIXMenuiserie;

        List<FurnitureBehaviour> listMenuiserieFound = new List<FurnitureBehaviour>();
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            if (m_ObjectsInfo[i].m_ObjectInfo.editable)
            {
                if (lookForMobilier)
                {

                    // An object counts as joinery if any of its type ids is in the supported list.
                    bool isMenuiserie = false;
                    for (int o = 0; o < m_ObjectsInfo[i].m_ObjectInfo.m_TypeID.Count; o++)
                    {
                        if (menui.m_TypeSupported.Contains(m_ObjectsInfo[i].m_ObjectInfo.m_TypeID[o]))
                            isMenuiserie = true;
                    }
                    // isMenuiserie is written on every editable object in both branches, so it
                    // reflects the last call.
                    m_ObjectsInfo[i].isMenuiserie = isMenuiserie;
                    if (!isMenuiserie)
                        listMenuiserieFound.Add(m_ObjectsInfo[i]);
                }
                else
                {

                    bool isMenuiserie = false;
                    for (int o = 0; o < m_ObjectsInfo[i].m_ObjectInfo.m_TypeID.Count; o++)
                    {
                        if (menui.m_TypeSupported.Contains(m_ObjectsInfo[i].m_ObjectInfo.m_TypeID[o]))
                            isMenuiserie = true;
                    }
                    m_ObjectsInfo[i].isMenuiserie = isMenuiserie;
                    if (isMenuiserie)
                        listMenuiserieFound.Add(m_ObjectsInfo[i]);
                }
            }
        }
        // On iOS highlighting swaps materials; elsewhere it toggles light emissive and the
        // allowHighLight flag together.
        if (LoadingManager.instance.isIOS)
        {
            for (int i = 0; i < listMenuiserieFound.Count; i++)
            {
                if (hl)
                {
                    listMenuiserieFound[i].ApplyOkayMaterial();
                }
                else
                {
                    listMenuiserieFound[i].ResetTrueMaterial();
                }
            }
        }
        else
        {
            for (int i = 0; i < listMenuiserieFound.Count; i++)
            {
                if (hl)
                {
                    listMenuiserieFound[i].ApplyLightEmissive();
                    listMenuiserieFound[i].allowHighLight = true;
                }
                else
                {
                    listMenuiserieFound[i].DisableLightEmissive();
                    listMenuiserieFound[i].allowHighLight = false;
                }
            }
        }
    }

    /// <summary>
    /// Colours candidate link targets for startLinkObject: technical objects other than itself that
    /// carry one of four quoted type codes. Non-candidates are left unchanged.
    /// </summary>
    public void HighlightTechnicalForLink(FurnitureBehaviour startLinkObject)
    {
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            if (m_ObjectsInfo[i].m_ObjectInfo.technical && m_ObjectsInfo[i] != startLinkObject)
            {
                if (m_ObjectsInfo[i].m_ObjectInfo.type.Contains("\"235\"") || m_ObjectsInfo[i].m_ObjectInfo.type.Contains("\"236\"") || m_ObjectsInfo[i].m_ObjectInfo.type.Contains("\"237\"") || m_ObjectsInfo[i].m_ObjectInfo.type.Contains("\"238\""))
                {
                    // Materials are applied in order, so later ones win: not-okay by default, then
                    // okay when temporarily linked, then locked when already in the saved link
                    // list or of type 238.
                    m_ObjectsInfo[i].ApplyNotOkayMaterial();
                    for (int j = 0; j < startLinkObject.m_TempLinked.Count; j++)
                    {
                        if (startLinkObject.m_TempLinked[j] == m_ObjectsInfo[i])
                        {
                            m_ObjectsInfo[i].ApplyOkayMaterial();

                        }
                    }
                    for (int j = 0; j < startLinkObject.m_FurnitureInfo.m_LinkedList.Count; j++)
                    {
                        // The saved link list holds furniture ids, so it is compared with
                        // m_FurnitureInfo.id rather than with component references.
                        if (startLinkObject.m_FurnitureInfo.m_LinkedList[j] == m_ObjectsInfo[i].m_FurnitureInfo.id)
                        {
                            m_ObjectsInfo[i].ApplyLockedMaterial();
                        }
                    }
                    if (m_ObjectsInfo[i].m_ObjectInfo.type.Contains("\"238\""))
                    {
                        m_ObjectsInfo[i].ApplyLockedMaterial();
                    }
                }
            }
        }
    }


    /// <summary>
    /// Instantiate GO with the object ID
    /// </summary>
    /// <param name="idObject"></param>
    /// <returns></returns>
    public IEnumerator InstantiateObjectToSnap(int idObject)
    {
        // Requests the object record for idObject, creates a furniture prefab for it, registers
        // it, ensures the model file is cached, then loads and positions it.
        WWWForm form = new WWWForm();
        form.AddField("wantedId", idObject);
        Debug.Log("START REQUEST");

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadObjectPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        // On failure only the error is logged; nothing is created or registered.
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The response body is a JSON array, so it is wrapped in an object with a listObject
            // field, since JsonUtility cannot parse a top-level array. An empty array fails at
            // index 0.
            ListObjectDIVE toRead = JsonUtility.FromJson<ListObjectDIVE>("{\"listObject\":" + www.downloadHandler.text + "}");
            //Always the first array in list
            ObjectDIVE currentObj = toRead.listObject[0];
            currentObj.GenerateArray();
            if (m_FurniturePrefab != null)
            {
                // Instantiate new Furniture
                GameObject furniGO = Instantiate(m_FurniturePrefab, CanvasManager.instance.m_ObjNull.transform);
                // The prefab is parented under CanvasManager.instance.m_ObjNull and set to world
                // origin before the loader positions it.
                furniGO.transform.position = new Vector3(0, 0, 0);
                //Display
                if (furniGO != null)
                {
                    //Put all info in the furniture behaviour
                    furniGO.GetComponent<FurnitureBehaviour>().m_FurnitureInfo = new Furniture();
                    // Newly added furniture starts unlocked, so it passes the locked checks in the
                    // highlight methods.
                    furniGO.GetComponent<FurnitureBehaviour>().m_FurnitureInfo.locked = false;
                    furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo = currentObj;
                    // A base info with id 0 counts as unset and takes the fetched record; an
                    // existing base is kept.
                    if (furniGO.GetComponent<FurnitureBehaviour>().m_BaseObjectInfo.id == 0)
                        furniGO.GetComponent<FurnitureBehaviour>().m_BaseObjectInfo = currentObj;

                    //Add it to the existing furnitures
                    m_ObjectsInfo.Add(furniGO.GetComponent<FurnitureBehaviour>());
                }
                // Unit scale so the loaded model keeps its own size.
                furniGO.transform.localScale = new Vector3(1, 1, 1);
                furniGO.name = currentObj.name;
                //Checking if the file are already in the persistent path
                if (!File.Exists(Path.Combine(Path.Combine(Application.persistentDataPath, Path.Combine("gestion", "furniture")), currentObj.id + ".glb")))
                {
                    yield return DownloadFurniture(m_ModelPath, currentObj.id + ".glb", Path.Combine("gestion", "furniture"));
                }
                // Models are cached as persistentDataPath/gestion/furniture/{id}.glb. The download
                // above runs only when that file is absent, and the URI always points at the local
                // copy.
                furniGO.GetComponent<UnityGLTF.GLTFComponent>().GLTFUri = Path.Combine(Application.persistentDataPath, Path.Combine(Path.Combine("gestion", "furniture"), currentObj.id + ".glb"));

                //Set up the asynchronous loading of the object
                LoadObjectAsync(furniGO);
                // The loader's task is not awaited, so the coroutine waits one frame's duration
                // and tags the object Movable, possibly before the model has finished loading.
                yield return new WaitForSeconds(Time.deltaTime);
                furniGO.tag = "Movable";
            }
        }
    }

    /// <summary>
    /// LoadObject async and after create a onfloor option in snaptowall
    /// </summary>
    /// <param name="furniGO"></param>
    /// <returns></returns>
    private async Task LoadObjectAsync(GameObject furniGO)
    {
        // Materials are saved only after the glTF load, so ResetTrueMaterial later restores the
        // loaded model's own look. Non-technical objects go to layer 11 and technical ones to
        // layer 12, and the new object is then placed by PositionNewObject.
        await furniGO.GetComponent<UnityGLTF.GLTFComponent>().Load();
        furniGO.GetComponent<FurnitureBehaviour>().SaveBaseMaterial();

        if (!furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo.technical)
        {
            InputController.SetLayerOnAll(furniGO, 11);
        }
        else
        {
            InputController.SetLayerOnAll(furniGO, 12);
        }
        MIVATIXManager.instance.PositionNewObject(furniGO);
        StartCoroutine(furniGO.GetComponent<FurnitureBehaviour>().GetZoneMaterial());
    }

    /// <summary>
    /// Same flow as InstantiateObjectToSnap, but stores the electrical modification on the
    /// furniture and uses a loader that does not reposition it.
    /// </summary>
    public IEnumerator InstantiateObjectSavedElectric(int idObject, ModificationElectrique toLink)
    {
        WWWForm form = new WWWForm();
        form.AddField("wantedId", idObject);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadObjectPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            ListObjectDIVE toRead = JsonUtility.FromJson<ListObjectDIVE>("{\"listObject\":" + www.downloadHandler.text + "}");
            //Always the first array in list
            ObjectDIVE currentObj = toRead.listObject[0];
            currentObj.GenerateArray();
            if (m_FurniturePrefab != null)
            {
                // Instantiate new Furniture
                GameObject furniGO = Instantiate(m_FurniturePrefab, CanvasManager.instance.m_ObjNull.transform);
                furniGO.transform.position = new Vector3(0, 0, 0);
                //Display
                if (furniGO != null)
                {
                    //Put all info in the furniture behaviour
                    furniGO.GetComponent<FurnitureBehaviour>().m_FurnitureInfo = new Furniture();
                    furniGO.GetComponent<FurnitureBehaviour>().m_FurnitureInfo.locked = false;

                    furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo = currentObj;
                    if (furniGO.GetComponent<FurnitureBehaviour>().m_BaseObjectInfo.id == 0)
                        furniGO.GetComponent<FurnitureBehaviour>().m_BaseObjectInfo = currentObj;
                    // Ties the new furniture to the saved electrical modification it restores.
                    furniGO.GetComponent<FurnitureBehaviour>().m_AddedObjectModificationElectrique = toLink;

                    //Add it to the existing furnitures
                    m_ObjectsInfo.Add(furniGO.GetComponent<FurnitureBehaviour>());
                }

                furniGO.transform.localScale = new Vector3(1, 1, 1);
                furniGO.name = currentObj.name;
                //Checking if the file are already in the persistent path
                if (!File.Exists(Path.Combine(Path.Combine(Application.persistentDataPath, Path.Combine("gestion", "furniture")), currentObj.id + ".glb")))
                {
                    yield return DownloadFurniture(m_ModelPath, currentObj.id + ".glb", Path.Combine("gestion", "furniture"));
                }
                furniGO.GetComponent<UnityGLTF.GLTFComponent>().GLTFUri = Path.Combine(Application.persistentDataPath, Path.Combine(Path.Combine("gestion", "furniture"), currentObj.id + ".glb"));

                //Set up the asynchronous loading of the object
                LoadObjectAsyncElec(furniGO);
                yield return new WaitForSeconds(Time.deltaTime);
                furniGO.tag = "Movable";
            }
        }
    }

    /// <summary>
    /// Same as LoadObjectAsync minus PositionNewObject, so the object keeps whatever position
    /// callers give it.
    /// </summary>
    private async Task LoadObjectAsyncElec(GameObject furniGO)
    {
        FurnitureBehaviour fb = furniGO.GetComponent<FurnitureBehaviour>();

        await furniGO.GetComponent<UnityGLTF.GLTFComponent>().Load();
        furniGO.GetComponent<FurnitureBehaviour>().SaveBaseMaterial();

        if (!furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo.technical)
        {
            InputController.SetLayerOnAll(furniGO, 11);
        }
        else
        {
            InputController.SetLayerOnAll(furniGO, 12);
        }

        StartCoroutine(fb.GetZoneMaterial());
    }

    //Change color and instantiate them in the good tag case in GenerateAppart Scene
    public IEnumerator InstantiateObjectSavedPlomberie(int idObject, ModificationPlomberie toLink)
    {
        // Same flow as the electrical variant, storing the plumbing modification and using the
        // plumbing loader.
        WWWForm form = new WWWForm();
        form.AddField("wantedId", idObject);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadObjectPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            ListObjectDIVE toRead = JsonUtility.FromJson<ListObjectDIVE>("{\"listObject\":" + www.downloadHandler.text + "}");
            //Always the first array in list
            ObjectDIVE currentObj = toRead.listObject[0];
            currentObj.GenerateArray();
            if (m_FurniturePrefab != null)
            {
                // Instantiate new Furniture
                GameObject furniGO = Instantiate(m_FurniturePrefab, CanvasManager.instance.m_ObjNull.transform);
                furniGO.transform.position = new Vector3(0, 0, 0);
                //Display
                if (furniGO != null)
                {
                    //Put all info in the furniture behaviour
                    furniGO.GetComponent<FurnitureBehaviour>().m_FurnitureInfo = new Furniture();
                    furniGO.GetComponent<FurnitureBehaviour>().m_FurnitureInfo.locked = false;

                    furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo = currentObj;
                    if (furniGO.GetComponent<FurnitureBehaviour>().m_BaseObjectInfo.id == 0)
                        furniGO.GetComponent<FurnitureBehaviour>().m_BaseObjectInfo = currentObj;
                    // Ties the new furniture to the saved plumbing modification it restores.
                    furniGO.GetComponent<FurnitureBehaviour>().m_AddedObjectModificationPlomberie = toLink;

                    //Add it to the existing furnitures
                    m_ObjectsInfo.Add(furniGO.GetComponent<FurnitureBehaviour>());
                }

                furniGO.transform.localScale = new Vector3(1, 1, 1);
                furniGO.name = currentObj.name;
                //Checking if the file are already in the persistent path
                if (!File.Exists(Path.Combine(Path.Combine(Application.persistentDataPath, Path.Combine("gestion", "furniture")), currentObj.id + ".glb")))
                {
                    yield return DownloadFurniture(m_ModelPath, currentObj.id + ".glb", Path.Combine("gestion", "furniture"));
                }
                furniGO.GetComponent<UnityGLTF.GLTFComponent>().GLTFUri = Path.Combine(Application.persistentDataPath, Path.Combine(Path.Combine("gestion", "furniture"), currentObj.id + ".glb"));

                //Set up the asynchronous loading of the object
                LoadObjectAsyncPlomberie(furniGO);
                yield return new WaitForSeconds(Time.deltaTime);
                furniGO.tag = "Movable";
            }
        }
    }

    /// <summary>
    /// Same load steps as the electrical loader, plus convex mesh colliders for type 230.
    /// </summary>
    private async Task LoadObjectAsyncPlomberie(GameObject furniGO)
    {
        await furniGO.GetComponent<UnityGLTF.GLTFComponent>().Load();
        furniGO.GetComponent<FurnitureBehaviour>().SaveBaseMaterial();

        if (!furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo.technical)
        {
            InputController.SetLayerOnAll(furniGO, 11);
        }
        else
        {
            InputController.SetLayerOnAll(furniGO, 12);
        }

        // Objects with type 230 get every child MeshCollider switched to convex.
        if (furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo.m_TypeID.Contains(230))
        {
            foreach (MeshCollider item in furniGO.GetComponentsInChildren<MeshCollider>())
            {
                item.convex = true;
            }
        }

        StartCoroutine(furniGO.GetComponent<FurnitureBehaviour>().GetZoneMaterial());
    }

    /// <summary>
    /// Fetches webPath/file into persistentDataPath/directory/file; the target folder must already
    /// exist, since File.WriteAllBytes does not create directories.
    /// </summary>
    public IEnumerator DownloadFurniture(string webPath, string file, string directory)
    {
        string dictory = Path.Combine(Application.persistentDataPath, directory);
        string filePath = Path.Combine(dictory, file);
        string path = Path.Combine(webPath, file);
        UnityWebRequest www = new UnityWebRequest(path);
        www.downloadHandler = new DownloadHandlerBuffer();
        // The request is sent without being yielded and is polled below, one frame's duration per
        // check.
        www.SendWebRequest();

        while (!www.isDone)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }
        // On a network or HTTP error nothing is written, and callers still point GLTFUri at the
        // missing file.
        if (!www.isNetworkError && !www.isHttpError)
        {
            // The existence check is repeated so a copy written by another download in the
            // meantime is not overwritten.
            var dataBytes = www.downloadHandler.data;
            if (!File.Exists(filePath))
                File.WriteAllBytes(filePath, dataBytes);
            yield return null;

        }
    }

    ///// <summary>
    ///// Disable every active snap to wall
    ///// </summary>
    ///// <returns>Always false</returns>
    public bool IsASnapToWallActivate()
    {
        // Disables every enabled SnapToWall on registered furniture, then returns false whatever
        // was found.
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            if (m_ObjectsInfo[i].gameObject.GetComponent<SnapToWall>() && m_ObjectsInfo[i].gameObject.GetComponent<SnapToWall>().enabled)
            {
                m_ObjectsInfo[i].gameObject.GetComponent<SnapToWall>().enabled = false;
            }
        }
        return false;
    }



    /*  SURFACES PARTS  ------------------------
     *  
     *  Functions for the materials on the surfaces
     *  
     */

    public void HighlightAppartementSurfaces(List<GameObject> surfaces, bool enable)
    {
        // Highlights or restores each surface through an AppartementBehaviour added on first use.
        for (int i = 0; i < surfaces.Count; i++)
        {
            // The base material is saved only when the component is first added, so it records the
            // pre-highlight material and later calls do not overwrite it.
            if (!surfaces[i].GetComponent<AppartementBehaviour>())
            {
                surfaces[i].AddComponent<AppartementBehaviour>();
                surfaces[i].GetComponent<AppartementBehaviour>().SaveBaseMaterial();
            }
            // The okay material is refreshed from MaterialManager on every call before it is
            // applied.
            surfaces[i].GetComponent<AppartementBehaviour>().m_OkayMaterial = MaterialManager.instance.m_OkayMaterial;
            if (enable)
            {
                surfaces[i].GetComponent<AppartementBehaviour>().ApplyOkayMaterial();
            }
            else
            {
                surfaces[i].GetComponent<AppartementBehaviour>().ResetTrueMaterial();
            }
        }
    }

    /// <summary>
    /// Returns the nearest registered furniture having any of the given type ids and lying strictly
    /// closer than maxDist, or null.
    /// </summary>
    public FurnitureBehaviour GetClosestFurnitureOfTypes(GameObject myObject, int[] type, float maxDist = 10000)
    {
        // The starting distance also caps the search, so a maxDist above 100000 behaves as 100000.
        // Example: matches at 5 and 3 with maxDist 4 return the one at 3; with maxDist 2 the
        // result is null.
        float distance = 100000f;
        int curClosestIndex = -1;
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            for (int j = 0; j < type.Length; j++)
            {
                // myObject itself qualifies at distance 0 if it is registered and matches.
                if (m_ObjectsInfo[i].m_ObjectInfo.m_TypeID.Contains(type[j]) && (Vector3.Distance(myObject.transform.position, m_ObjectsInfo[i].transform.position) < distance && Vector3.Distance(myObject.transform.position, m_ObjectsInfo[i].transform.position) < maxDist))
                {
                    distance = Vector3.Distance(myObject.transform.position, m_ObjectsInfo[i].transform.position);
                    curClosestIndex = i;
                }
            }
        }
        if (curClosestIndex != -1)
            return m_ObjectsInfo[curClosestIndex];

        return null;
    }


    /// <summary>
    /// Same nearest search over MIVATIXManager's label list, matching the single m_Label.type; logs
    /// a warning when nothing qualifies.
    /// </summary>
    public LabelComponent GetClosestLabelOfTypes(GameObject myObject, int[] type, float maxDist = 10000)
    {
        float distance = 100000f;
        int curClosestIndex = -1;
        for (int i = 0; i < MIVATIXManager.instance.m_LabelMaterialList.Count; i++)
        {
            for (int j = 0; j < type.Length; j++)
            {
                if (MIVATIXManager.instance.m_LabelMaterialList[i].m_Label.type == type[j] && (Vector3.Distance(myObject.transform.position, MIVATIXManager.instance.m_LabelMaterialList[i].transform.position) < distance && Vector3.Distance(myObject.transform.position, MIVATIXManager.instance.m_LabelMaterialList[i].transform.position) < maxDist))
                {
                    distance = Vector3.Distance(myObject.transform.position, MIVATIXManager.instance.m_LabelMaterialList[i].transform.position);
                    curClosestIndex = i;
                }
            }
        }
        if (curClosestIndex != -1)
            return MIVATIXManager.instance.m_LabelMaterialList[curClosestIndex];
        Debug.LogWarning("No close label matching values !");
        return null;
    }


    /// <summary>
    /// Collects registered furniture having any of the given type ids.
    /// </summary>
    public List<FurnitureBehaviour> GetFurnituresOfTypes(int[] type)
    {
        List<FurnitureBehaviour> matching = new List<FurnitureBehaviour>();
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            for (int j = 0; j < type.Length; j++)
            {
                if (m_ObjectsInfo[i].m_ObjectInfo.m_TypeID.Contains(type[j]))
                {
                    // An object is added once per matching type, so it can appear more than once.
                    // Example: type {1, 2} and an object with both ids gives two entries for it.
                    matching.Add(m_ObjectsInfo[i]);
                }
            }
        }
        return matching;
    }

    /// <summary>
    /// Cross-links every type-280 object with every other one sharing its idGroup through
    /// m_FakeLinkedObj, and moves each to layer 12. Entries are appended without checking, so
    /// repeated calls add duplicates.
    /// </summary>
    public void GetCuisineFakeLinked()
    {
        int[] cuisneType = { 280 };
        List<FurnitureBehaviour> ilot = GetFurnituresOfTypes(cuisneType);
        for (int i = 0; i < ilot.Count; i++)
        {
            for (int j = 0; j < ilot.Count; j++)
            {
                if (i != j && ilot[i].m_FurnitureInfo.idGroup == ilot[j].m_FurnitureInfo.idGroup)
                {
                    ilot[i].m_FakeLinkedObj.Add(ilot[j]);
                }
            }
            InputController.SetLayerOnAll(ilot[i].gameObject, 12);
        }
    }

    public void SimplifyCollision()
    {
    }

    /// <summary>
    /// Rebuilds a box collider for each type-284 object from its renderer bounds and door space,
    /// enabling it only when activate is true. m_DoorOuverture must be set on each such object.
    /// </summary>
    public void CustomCollisionForCloisonDoor(bool activate)
    {
        for (int Idx = 0; Idx < m_ObjectsInfo.Count; Idx++)
        {
            FurnitureBehaviour Fb = m_ObjectsInfo[Idx];

            if (Fb.m_ObjectInfo.m_TypeID.Contains(284))
            {
                Fb.gameObject.GetComponentsInChildren<MeshRenderer>();

                BoxCollider fbCol = Fb.gameObject.GetComponent<BoxCollider>();
                if (fbCol != null)
                {
                    // DestroyImmediate removes the old collider now, not at frame end, before a
                    // new one is added below.
                    DestroyImmediate(fbCol);
                }

                // Renderer bounds are world axis-aligned, so the rotation is cleared while they
                // are measured to line them up with the object's own axes, then restored.
                Quaternion ct = Fb.transform.rotation;
                Fb.transform.rotation = Quaternion.Euler(0,0,0);
                Bounds gb = GetParentBounds(Fb.gameObject);
                fbCol = Fb.gameObject.AddComponent<BoxCollider>();
                // Width and height shrink by 0.3 and 0.4 and depth is the door space. Example:
                // bounds 1.2 by 2.4 with door space 0.8 give size (0.9, 2.0, 0.8).
                fbCol.size = new Vector3( gb.size.x - 0.3f, gb.size.y - 0.4f, Fb.m_DoorOuverture.m_DoorSpace);
                fbCol.center = gb.center - Fb.transform.position;
                // The bounds offset from the pivot is multiplied by local scale on x and y. Z is
                // set to half the door space on the side where the bounds centre lies, so with
                // door space 0.8 and unit scale z is 0.4 or -0.4.
                fbCol.center = new Vector3(fbCol.center.x * Fb.transform.localScale.x, fbCol.center.y * Fb.transform.localScale.y, Mathf.Sign(fbCol.center.z) * (Fb.m_DoorOuverture.m_DoorSpace / 2) * Fb.transform.localScale.z);
                Fb.transform.rotation = ct;
                fbCol.enabled = activate;
            }
        }
    }

    /// <summary>
    /// This and the methods below pass the request to each registered furniture or group, leaving
    /// the per-object rules to those components.
    /// </summary>
    public void ChangeObjectCollision(bool enable, int[] ignoreType)
    {
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            m_ObjectsInfo[i].ChangeCollision(enable, ignoreType);
        }
    }

    public void ChangeGroupCollision(bool enable, int[] ignoreType)
    {
        for (int i = 0; i < m_GroupInfo.Count; i++)
        {
            m_GroupInfo[i].ChangeCollision(enable, ignoreType);
        }
    }

    public void ChangeObjectConvexMode(bool enable, int[] ignoreType)
    {
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            m_ObjectsInfo[i].ChangeConvexMode(enable, ignoreType);
        }
    }

    public void ChangeTechnicalConvexMode(bool enable, int[] ignoreType)
    {
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            m_ObjectsInfo[i].ChangeTechnicalConvexMode(enable, ignoreType);
        }
    }

    /// <summary>
    /// Applies to furniture and to groups.
    /// </summary>
    public void ChangeRigidbodyValues(bool kinematic, RigidbodyConstraints constrain)
    {
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            m_ObjectsInfo[i].ChangeObjectRigidbodyValues(kinematic, constrain);
        }
        for (int i = 0; i < m_GroupInfo.Count; i++)
        {
            m_GroupInfo[i].ChangeGroupRigidbodyValues(kinematic, constrain);
        }
    }

    public void SetLayerOnObject(bool returnToBase, int layer)
    {
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {
            m_ObjectsInfo[i].SetLayer(returnToBase, layer);
        }
    }

    /// <summary>
    /// The bounds start as a zero-size box at the parent's position, so the result always contains
    /// the pivot. Example: pivot at the origin and one mesh spanning (2,0,0) to (3,1,1) gives
    /// (0,0,0) to (3,1,1).
    /// </summary>
    public Bounds GetParentBounds(GameObject parent)
    {
        Bounds bounds = new Bounds(parent.transform.position, Vector3.zero);
        var rList = parent.GetComponentsInChildren<MeshRenderer>();

        for (int i = 0; i < rList.Length; i++)
        {
            bounds.Encapsulate(rList[i].bounds);
        }

        return bounds;
    }

    /// <summary>
    /// Calls MoveByCloison on each movement behaviour whose direct partition is this exact
    /// instance.
    /// </summary>
    public void MoveObjetWithCloison(CloisonParent cloison)
    {
        for (int i = 0; i < m_MovementBehaviours.Count; i++)
        {
            if (m_MovementBehaviours[i].m_DirectCloison == cloison)
            {
                m_MovementBehaviours[i].MoveByCloison();
            }
        }
    }

    public void SetMoveListeners()
    {
    }

    /// <summary>
    /// Turns pending updatePosition flags into recorded move modifications and clears each flag, so
    /// each move is reported once.
    /// </summary>
    public void CheckMoveListeners(bool canCreatenew = false)
    {

        // The Color parent records group moves and moves of non-technical furniture.
        MIVATIXCouleur mivatixColor = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Color) as MIVATIXCouleur;
        for (int i = 0; i < m_GroupInfo.Count; i++)
        {
            // Every group is expected to have a MovementBehaviour, as it is used without a null
            // check.
            MovementBehaviour mb = m_GroupInfo[i].GetComponent<MovementBehaviour>();
            if (mb.updatePosition)
            {
                mivatixColor.AddModification(null, m_GroupInfo[i], TypeModification.Move, "", null);
                mb.updatePosition = false;
            }
        }
        for (int i = 0; i < m_ObjectsInfo.Count; i++)
        {

            MovementBehaviour mb = m_ObjectsInfo[i].GetComponent<MovementBehaviour>();
            if (mb != null && mb.updatePosition)
            {
                // Base info decides the branch, not the current object info.
                if (!m_ObjectsInfo[i].m_BaseObjectInfo.technical)
                {
                    mivatixColor.AddModification(m_ObjectsInfo[i], null, TypeModification.Move, "", null);
                }
                else
                {
                    switch (MIVATIXManager.instance.GetTypeMIVATIXByObjType(m_ObjectsInfo[i]))
                    {
                        case (TypeMIVATIX.Elec):
                            MIVATIXElectrique mivatixElec = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Elec) as MIVATIXElectrique;
                            // A move is recorded when an Add or Move modification already exists
                            // for the object, or when canCreatenew is set; otherwise nothing is
                            // recorded.
                            if (mivatixElec.GetExistingModificationByType(TypeModification.Add, m_ObjectsInfo[i]) != null)
                                mivatixElec.AddElectricityModification(m_ObjectsInfo[i], 2);
                            else if (mivatixElec.GetExistingModificationByType(TypeModification.Move, m_ObjectsInfo[i]) != null || canCreatenew)
                                mivatixElec.AddElectricityModification(m_ObjectsInfo[i], 2);
                            break;
                        case (TypeMIVATIX.Plom):
                            MIVATIXPlomberie mivatixPlom = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Plom) as MIVATIXPlomberie;
                            // The plumbing lookups take numeric kinds 1 and 2 but follow the same
                            // rule as the electrical branch.
                            if (mivatixPlom.GetExistingModificationByType(1, m_ObjectsInfo[i]) != null)
                                mivatixPlom.AddPlomberieModification(m_ObjectsInfo[i], 2);
                            else if (mivatixPlom.GetExistingModificationByType(2, m_ObjectsInfo[i]) != null || canCreatenew)
                                mivatixPlom.AddPlomberieModification(m_ObjectsInfo[i], 2);
                            break;
                        default:
                            break;
                    }
                }
                // Cleared for every flagged object, including technical ones of other kinds that
                // were not recorded.
                mb.updatePosition = false;
            }
        }

    }

    /// <summary>
    /// Offers the junction to every label; each label that accepts it refreshes its modification by
    /// its own id.
    /// </summary>
    public void SearchLabelEligible(GameObject toFind, GameObject jonction)
    {
        for (int j = 0; j < m_Labels.Count; j++)
        {
            if (m_Labels[j].TryToAddJonction(toFind, jonction))
            {
                m_Labels[j].UpdateLabelModification(m_Labels[j].m_Label.id);
            }
        }
    }

    /// <summary>
    /// Removes the surface from every label holding it and refreshes those labels.
    /// </summary>
    public void DeleteSurfaceInLabels(GameObject surface)
    {
        for (int j = 0; j < m_Labels.Count; j++)
        {
            if (m_Labels[j].DeleteJonction(surface))
            {
                m_Labels[j].UpdateLabelModification(m_Labels[j].m_Label.id);
            }
        }
    }

    /// <summary>
    /// Returns true at the first movement behaviour linked to a furniture that is technical and
    /// sits on a vertical surface of this exact partition; false otherwise.
    /// </summary>
    public bool CheckIfCloisonHaveTechnicalObjects(CloisonParent cloisonParent)
    {
        for (int i = 0; i < m_MovementBehaviours.Count; i++)
        {
            if (m_MovementBehaviours[i].furni != null && m_MovementBehaviours[i].m_DirectCloison != null && m_MovementBehaviours[i].m_SurfaceType == MovableType.Vertical && m_MovementBehaviours[i].furni.m_ObjectInfo.technical && m_MovementBehaviours[i].m_DirectCloison == cloisonParent)
            {
                return true;
            }
        }
        return false;
    }
}
