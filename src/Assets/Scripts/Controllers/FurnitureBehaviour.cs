/*
 * Drives one placed furniture object: it loads the object's glTF model, sets up its rigidbody,
 * colliders and layer, and tints it for highlights. It also downloads the per-zone material
 * catalog, applies chosen materials to renderers, and records choices with the MIVATIX colour and
 * menuiserie managers. After ChangeModel swaps the model, LoadObjectAsync runs Init, snapshots the
 * renderer materials into m_ChildrenMat and m_TrueMat, then starts GetZoneMaterial, which fills
 * m_AllZoneMat and replays saved modifications. The zone menu, material application, propagation
 * to linkedObj or m_FakeLinkedObj, and placement of linked objects on anchor transforms all read
 * that shared state. PopulateZoneModificationMenu builds nothing until m_AllZoneMat is filled.
 */
using DG.Tweening;
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityGLTF;
using elronor;

/// <summary>
/// ExecuteInEditMode makes Update and FixedUpdate run in the editor as well as in play mode, so the
/// door and linked-object logic below also moves objects while editing a scene.
/// </summary>
[ExecuteInEditMode]
public class FurnitureBehaviour : MonoBehaviour
{
    /// <summary>
    /// Model the object started with; an id of 0 means not yet recorded, and ChangeModel fills it
    /// on the first swap so linked objects can later be reset to it.
    /// </summary>
    public ObjectDIVE m_BaseObjectInfo;
    /// <summary>
    /// Current model description; its m_TypeID list drives most branches (door handling, convex
    /// locking, linked-object placement) and its matList defines the colour zones.
    /// </summary>
    public ObjectDIVE m_ObjectInfo;
    public string m_Emplacement = "";
    public float m_BaseScaleZ = 1;
    public Furniture m_FurnitureInfo;
    /// <summary>
    /// When either added-object modification has a non-zero id, that id replaces m_FurnitureInfo.id
    /// as the object's identity in GetAddedFurnitureID and in colour lookups.
    /// </summary>
    public ModificationElectrique m_AddedObjectModificationElectrique;
    public ModificationPlomberie m_AddedObjectModificationPlomberie;
    public bool m_CanChangeConstrain = true;
    public bool m_CanChangeConvex = true;

    public Material m_OkayMaterial;
    public Material m_NotOkayMaterial;
    public Material m_LockedMaterial;
    public bool isEmisive = false;
    public bool lightEmisive = false;

    /// <summary>
    /// Per-renderer materials captured right after loading, indexed like
    /// GetComponentsInChildren&lt;Renderer&gt;(); ResetZoneMaterial restores from it and
    /// ApplyMaterialOnZone avoids destroying textures still referenced here.
    /// </summary>
    [HideInInspector] public List<Material> m_ChildrenMat = new List<Material>();
    /// <summary>
    /// Materials removed by the Apply*Material swaps on non-desktop builds, appended in renderer
    /// order; ResetTrueMaterial puts them back and clears the list.
    /// </summary>
    [HideInInspector] public List<Material> m_ModifiedMat = new List<Material>();
    [HideInInspector] public List<Material> m_TrueMat = new List<Material>();
    [HideInInspector] public List<FurnitureBehaviour> m_TempLinked = new List<FurnitureBehaviour>();
    [HideInInspector] public List<FurnitureBehaviour> linkedObj = new List<FurnitureBehaviour>();
    /// <summary>
    /// When non-empty, this list replaces linkedObj as the target of every Propagate* method.
    /// </summary>
    [HideInInspector] public List<FurnitureBehaviour> m_FakeLinkedObj = new List<FurnitureBehaviour>();
    [HideInInspector] public Vector3 m_BasePosition = Vector3.zero; //Pour le deplacement de groupe
    [HideInInspector] public Vector3 m_BaseRotation = Vector3.zero; //Pour le deplacement de groupe
    [HideInInspector] public Vector3 m_BaseScale = Vector3.zero; //Pour le deplacement de groupe
    [HideInInspector] public Vector3 m_TrueBasePosition = Vector3.zero; //Pour le deplacement de groupe
    [HideInInspector] public Vector3 m_TrueBaseRotation = Vector3.zero; //Pour le deplacement de groupe
    [HideInInspector] public Vector3 m_TrueBaseScale = Vector3.zero; //Pour le deplacement de groupe

    /// <summary>
    /// Cached MeshRenderers for the emission loops in FixedUpdate; SaveBaseMaterial and
    /// SaveTrueMaterial set it to null so the next fixed step re-reads the hierarchy.
    /// </summary>
    MeshRenderer[] childMat;
    public bool modifChecked = false;
    /// <summary>
    /// Setting this flag from outside makes the next Update start GetZoneMaterial once and clear
    /// the flag.
    /// </summary>
    public bool update = false;
    public bool isMenuiserie = false;
    [HideInInspector] public List<GameObject> m_TitleElement = new List<GameObject>();
    [HideInInspector] public List<GameObject> m_ListElement = new List<GameObject>();
    [HideInInspector] public List<MaterialIteration> m_MaterialListElement = new List<MaterialIteration>();

    /// <summary>
    /// Selection state of the zone menu; the validate and delete buttons read the zone name and
    /// material from here, so they act on whatever SetLastZoneSelected or a title click stored
    /// last.
    /// </summary>
    [HideInInspector] public int m_LastZoneSelected = 0;
    [HideInInspector] public int m_LastMaterialSelected = 0;
    [HideInInspector] public string m_LastZoneNameSelected = "";
    [HideInInspector] public DiveMaterial m_LastDiveMaterialSelected;

    const string m_ReadMaterialPhp = "library/phps/unity/appartement/BMReadMaterialid.php";
    public bool allowHighLight = false;
    [HideInInspector] public List<Transform> m_Accroches = new List<Transform>();
    /// <summary>
    /// Catalog of materials fetched from the server, accumulated across calls; menu items and
    /// ApplyMaterialOnZone address materials by their index in this list.
    /// </summary>
    [HideInInspector] public List<DiveMaterial> m_AllZoneMat = new List<DiveMaterial>();

    //Porte function
    public PorteType m_PorteType;
    public CloisonPart m_DoorOuverture;

    public Rigidbody m_Rigidbody;

    /// <summary>
    /// Layer saved by SetLayer before a temporary layer change, so the same method can restore it.
    /// </summary>
    public int baseLayer;
    public MovementBehaviour m_MovementBehaviour;
    /// <summary>
    /// Releases the main texture of each child renderer's material when the object is destroyed,
    /// since textures created at runtime are not freed with the GameObject.
    /// </summary>
    private void OnDestroy()
    {
        Renderer[] allRenderers = GetComponentsInChildren<Renderer>();
        for(int i = allRenderers.Length - 1; i >= 0; i--)
        {
            if(allRenderers[i].material != null)
            {
                Destroy(allRenderers[i].material.mainTexture);
            }
        }
    }

    //Set different value for a furniture at the start of instantiation
    public void Init()
    {
        // Cached before the group check so the rigidbody can still be read here even if it is
        // removed below.
        m_Rigidbody = GetComponent<Rigidbody>();

        // Inside a group the group owns the physics, so this object's own Rigidbody is removed at
        // once and the parent GroupBehaviour is reinitialised. DestroyImmediate makes the cached
        // m_Rigidbody compare equal to null, so the later ChangeObjectRigidbodyValues call returns
        // early.
        if (transform.parent.GetComponent<MovementBehaviour>() && transform.parent.GetComponent<MovementBehaviour>().m_IsGroup)
        {
            if (GetComponent<Rigidbody>())
            {
                DestroyImmediate(GetComponent<Rigidbody>());
            }

            transform.parent.GetComponent<GroupBehaviour>().Init();
        }

        m_MovementBehaviour = GetComponent<MovementBehaviour>();

        // Objects with type ID 244 or 255 keep their collider convexity fixed, which makes
        // ChangeConvexMode and ChangeObjectRigidbodyValues skip their convex step.
        if(m_ObjectInfo.m_TypeID.Contains(244) || m_ObjectInfo.m_TypeID.Contains(255))
        {
            m_CanChangeConvex = false;
        }

        // Type ID 324 locks constraint changes for this object and, when it belongs to a group
        // (idGroup > 0), for the parent group too.
        if (m_ObjectInfo.m_TypeID.Contains(324))
        {
            if (m_FurnitureInfo.idGroup > 0 && GetComponentInParent<GroupBehaviour>() != null)
            {
                GetComponentInParent<GroupBehaviour>().m_CanChangeConstrain = false;
            }
            m_CanChangeConstrain = false;

        }

        // Starts non-kinematic with every position and rotation axis frozen, so physics is active
        // but the object cannot move until the constraints are changed again.
        ChangeObjectRigidbodyValues(false, RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ);

        m_BaseScaleZ = transform.localScale.z;
    }

    /// <summary>
    /// Only grouped furniture (idGroup &gt; 0) changes layer. Passing returnToBase = false first
    /// stores the current layer; passing true restores it, so calls must pair in that order or the
    /// stored layer is stale.
    /// </summary>
    public void SetLayer(bool returnToBase, int layer)
    {
        if (m_FurnitureInfo.idGroup > 0)
        {
            if (!returnToBase)
            {
                baseLayer = gameObject.layer;
            }
            InputController.SetLayerOnAll(gameObject, returnToBase ? baseLayer : layer);
        }
    }

    /// <summary>
    /// Does nothing without a rigidbody or when constraints are locked. Colliders are made convex
    /// for a non-kinematic body, because Unity only allows convex MeshColliders on non-kinematic
    /// rigidbodies; for a kinematic body they are made non-convex.
    /// </summary>
    public void ChangeObjectRigidbodyValues(bool kinematic, RigidbodyConstraints constrain)
    {
        if(m_Rigidbody == null || !m_CanChangeConstrain)
        {
            return;
        }
        ChangeConvexMode(kinematic ? false : true);
        m_Rigidbody.isKinematic = kinematic;
        m_Rigidbody.constraints = constrain;
    }

    /// <summary>
    /// Per collider: if the object's type IDs include any ignored type, convexity is forced off;
    /// otherwise a technical or editable object gets the requested value. Other objects keep their
    /// current setting.
    /// </summary>
    public void ChangeTechnicalConvexMode(bool enable, int[] ignoreType)
    {
        MeshCollider[] colliders = gameObject.GetComponentsInChildren<MeshCollider>();
        for(int i = 0; i < colliders.Length; i++)
        {
            if (m_ObjectInfo.technical || m_ObjectInfo.editable)
            {
                if(!ListValueInList(m_ObjectInfo.m_TypeID, ignoreType))
                {
                    colliders[i].convex = enable;
                }
            }

            if(ListValueInList(m_ObjectInfo.m_TypeID, ignoreType))
            {
                colliders[i].convex = false;
            }
        }
    }

    /// <summary>
    /// Sets every child MeshCollider's convex flag, unless Init locked convexity for this object.
    /// </summary>
    public void ChangeConvexMode(bool enable, params int[] ignoreType)
    {
        if(!m_CanChangeConvex)
        {
            return;
        }

        MeshCollider[] colliders = gameObject.GetComponentsInChildren<MeshCollider>();
        for(int i = 0; i < colliders.Length; i++)
        {
            colliders[i].convex = enable;
        }        
    }

    /// <summary>
    /// Enables or disables every child MeshCollider; the object keeps its colliders and only stops
    /// colliding.
    /// </summary>
    public void ChangeCollision(bool enable, params int[] ignoreType)
    {
        MeshCollider[] colliders = gameObject.GetComponentsInChildren<MeshCollider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = enable;
        }
    }

    /// <summary>
    /// True as soon as any value of the array appears in the list; an empty array gives false.
    /// </summary>
    bool ListValueInList(List<int> first, int[] second)
    {
        for(int i = 0; i < second.Length; i++)
        {
            if (first.Contains(second[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs every frame. The deferred zone-material fetch comes first; door objects (type ID 284)
    /// then keep their linked type-256 object attached to the first anchor.
    /// </summary>
    void Update()
    {
        if (update)
        {
            update = false;
            StartCoroutine(GetZoneMaterial());
        }

        // Each frame every linked type-256 object is hidden, then only the first is shown again at
        // the first anchor, so at most one stays visible.
        if(m_ObjectInfo.m_TypeID.Contains(284))
        {
            CheckDoorType();

            List<FurnitureBehaviour> linkedPoignee = GetLinkedPoignee();

            if(linkedPoignee.Count > 0)
            {
                for(int i = 0; i < linkedPoignee.Count; i++)
                {
                    linkedPoignee[i].gameObject.SetActive(false);
                }

                // Anchor search is cached; it is redone when the list is empty or its first
                // transform was destroyed, for example after ChangeModel replaced the children.
                if(m_Accroches.Count == 0 || m_Accroches[0] == null)
                {
                    m_Accroches = GetChildrenByName(transform, "accroche");
                }

                if(m_Accroches.Count > 0)
                {
                    linkedPoignee[0].gameObject.SetActive(true);
                    // The linked object's local right axis is aimed along the anchor's up axis
                    // before it is moved onto the anchor position.
                    linkedPoignee[0].transform.right = m_Accroches[0].transform.up + Vector3.zero;

                    linkedPoignee[0].transform.position = m_Accroches[0].transform.position;
                }
            }
        }
    }

    /// <summary>
    /// Keeps m_PorteType as long as its integer value is one of the type IDs. Otherwise it is
    /// re-derived, and later checks win when several IDs are present: IDs 268 and 274 together give
    /// Vide.
    /// </summary>
    void CheckDoorType()
    {
        if(!m_ObjectInfo.m_TypeID.Contains((int)m_PorteType))
        {
            if (m_ObjectInfo.m_TypeID.Contains(268))
                m_PorteType = PorteType.Standard;
            if (m_ObjectInfo.m_TypeID.Contains(269))
                m_PorteType = PorteType.Galandage;
            if (m_ObjectInfo.m_TypeID.Contains(270))
                m_PorteType = PorteType.Applique;
            if (m_ObjectInfo.m_TypeID.Contains(286))
                m_PorteType = PorteType.Multiple;
            if (m_ObjectInfo.m_TypeID.Contains(274))
                m_PorteType = PorteType.Vide;
        }
    }

    /// <summary>
    /// Emission is driven from FixedUpdate only when highlighting is allowed and the build is not
    /// iOS. The strong glow from ApplyEmissive is removed on the next such step, while the light
    /// glow is reapplied on every step until DisableLightEmissive.
    /// </summary>
    void FixedUpdate()
    {
        if (childMat == null)
        {
            childMat = gameObject.GetComponentsInChildren<MeshRenderer>();
        }
        if (allowHighLight && !LoadingManager.instance.isIOS)
        {
            if (isEmisive)
            {
                isEmisive = false;
                for (int i = 0; i < childMat.Length; i++)
                {
                    // Clears the flag set by ApplyEmissive, so that glow lasts at most until this
                    // step.
                    childMat[i].material.DisableKeyword("_EMISSION"); //changer la target de sortie effet emissif
                }
            }

            if (lightEmisive)
            {
                for (int i = 0; i < childMat.Length; i++)
                {
                    childMat[i].material.EnableKeyword("_EMISSION");
                    float intensity = 6.5831f; //Ramene la target emissive a plus un peu moins jaune 
                    Color color = Color.green;
                    // Worked value: 1.5^6.5831 is about 14.4, so each channel of pure green is
                    // scaled to roughly (0, 14.4, 0), an HDR colour above 1.
                    color *= Mathf.Pow(1.5f, intensity);//Puissance de l'emissive
                    childMat[i].material.SetColor("_EmissionColor", color); //effet emissif
                }
            }
        }
    }

    /// <summary>
    /// Immediate strong highlight: 2^9.5831 is about 767, so the emission is roughly (0, 767, 0).
    /// FixedUpdate removes it on the next step when highlighting is allowed.
    /// </summary>
    public void ApplyEmissive()
    {
        isEmisive = true;
        MeshRenderer[] childrenRenderer = gameObject.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < childrenRenderer.Length; i++)
        {
            childrenRenderer[i].material.EnableKeyword("_EMISSION");
            float intensity = 9.5831f;
            Color color = Color.green;
            color *= Mathf.Pow(2f, intensity);
            childrenRenderer[i].material.SetColor("_EmissionColor", color); //Puissance de luminosité // effet emissif
        }
    }

    public void ApplyLightEmissive()
    {
        // Only raises the flag; the emission itself is applied by FixedUpdate.
        lightEmisive = true;
    }

    public void DisableLightEmissive()
    {
        lightEmisive = false;
        // Relies on childMat already cached by FixedUpdate, and resets the emission colour to
        // black as well as turning the keyword off.
        for (int i = 0; i < childMat.Length; i++)
        {
            childMat[i].material.DisableKeyword("_EMISSION");
            Color color = Color.black;
            childMat[i].material.SetColor("_EmissionColor", color); //effet emissif
        }
    }

    /// <summary>
    /// Snapshots the current material of each child Renderer, in hierarchy order. ResetZoneMaterial
    /// later uses the same index as the renderer, so the hierarchy must not change between snapshot
    /// and reset.
    /// </summary>
    public void SaveBaseMaterial()
    {
        m_ChildrenMat.Clear();

        childMat = null;
        
        Renderer[] childrenRenderer = gameObject.GetComponentsInChildren<Renderer>();

        for (int i = 0; i < childrenRenderer.Length; i++)
        {
            m_ChildrenMat.Add(childrenRenderer[i].material);
        }
    }
    /// <summary>
    /// Same snapshot as SaveBaseMaterial, stored in m_TrueMat; LoadObjectAsync calls both after the
    /// model's materials are applied.
    /// </summary>
    public void SaveTrueMaterial()
    {
        m_TrueMat.Clear();

        childMat = null;
        
        Renderer[] childrenRenderer = gameObject.GetComponentsInChildren<Renderer>();

        for (int i = 0; i < childrenRenderer.Length; i++)
        {
            m_TrueMat.Add(childrenRenderer[i].material);
        }
    }

    /// <summary>
    /// Off desktop each material is swapped for m_OkayMaterial after the old one is pushed onto
    /// m_ModifiedMat. On desktop the material stays and gets a green emission of (0, 0.7, 0) ×
    /// 2^0.5831, about (0, 1.05, 0). The method returns early when no okay material is assigned,
    /// even on desktop.
    /// </summary>
    public void ApplyOkayMaterial()
    {
        if (m_OkayMaterial == null)
            return;

        if (!LoadingManager.instance.m_IsDesktop)
        {
            Renderer[] childrenRenderer = gameObject.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < childrenRenderer.Length; i++)
            {
                m_ModifiedMat.Add(childrenRenderer[i].material);
                childrenRenderer[i].material = m_OkayMaterial;
            }
        }
        else
        {
            MeshRenderer[] childrenRenderer = gameObject.GetComponentsInChildren<MeshRenderer>();

            for (int i = 0; i < childrenRenderer.Length; i++)
            {
                childrenRenderer[i].material.EnableKeyword("_EMISSION"); //Material de base (le slider intensity)
                float intensity = 0.58309996f;
                Color color = new Color(0, 0.7f, 0);
                color *= Mathf.Pow(2f, intensity);
                childrenRenderer[i].material.SetColor("_EmissionColor", color); //effet emissif
            }
        }
    }
    /// <summary>
    /// Same two paths as ApplyOkayMaterial, with m_NotOkayMaterial off desktop or plain red
    /// emission on desktop.
    /// </summary>
    public void ApplyNotOkayMaterial()
    {
        if (m_NotOkayMaterial == null)
            return;

        if (!LoadingManager.instance.m_IsDesktop)
        {
            Renderer[] childrenRenderer = gameObject.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < childrenRenderer.Length; i++)
            {
                m_ModifiedMat.Add(childrenRenderer[i].material);
                childrenRenderer[i].material = m_NotOkayMaterial;
            }
        }
        else
        {
            MeshRenderer[] childrenRenderer = gameObject.GetComponentsInChildren<MeshRenderer>();

            for (int i = 0; i < childrenRenderer.Length; i++)
            {
                childrenRenderer[i].material.EnableKeyword("_EMISSION"); //Material de base (le slider intensity)
                childrenRenderer[i].material.SetColor("_EmissionColor", Color.red);
            }
        }
    }
    /// <summary>
    /// Same two paths with m_LockedMaterial, or grey emission on desktop.
    /// </summary>
    public void ApplyLockedMaterial()
    {
        if (m_LockedMaterial == null)
            return;

        if (!LoadingManager.instance.m_IsDesktop)
        {
            Renderer[] childrenRenderer = gameObject.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < childrenRenderer.Length; i++)
            {
                m_ModifiedMat.Add(childrenRenderer[i].material);
                childrenRenderer[i].material = m_LockedMaterial;
            }
        }
        else
        {
            MeshRenderer[] childrenRenderer = gameObject.GetComponentsInChildren<MeshRenderer>();

            for (int i = 0; i < childrenRenderer.Length; i++)
            {
                childrenRenderer[i].material.EnableKeyword("_EMISSION"); //Material de base (le slider intensity)

                childrenRenderer[i].material.SetColor("_EmissionColor", Color.gray);
            }
        }
    }

    /// <summary>
    /// Undoes the Apply*Material calls. Off desktop, materials come back only when m_ModifiedMat
    /// holds at least one entry per renderer; index i restores entry i, which is the entry pushed
    /// by the earliest swap since the list was last cleared. With fewer entries nothing is restored
    /// and the list is kept. On desktop the emission is switched off and set to black.
    /// </summary>
    public void ResetTrueMaterial()
    {
        if (!LoadingManager.instance.m_IsDesktop)
        {
            Renderer[] childrenRenderer = gameObject.GetComponentsInChildren<Renderer>();

            if(m_ModifiedMat.Count > 0)
            {
                if(m_ModifiedMat.Count >= childrenRenderer.Length)
                {
                    for (int i = 0; i < childrenRenderer.Length; i++)
                    {
                        childrenRenderer[i].material = m_ModifiedMat[i];
                    }
                    m_ModifiedMat.Clear();
                }
            }
        }
        else
        {
            MeshRenderer[] childrenRenderer = gameObject.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < childrenRenderer.Length; i++)
            {
                childrenRenderer[i].material.DisableKeyword("_EMISSION");
                Color color = Color.black;
                childrenRenderer[i].material.SetColor("_EmissionColor", color); //effet emissif
            }
        }
    }
    #region Modifications
    /// <summary>
    /// Swaps the displayed model for target. The model file is downloaded when missing, then the
    /// load starts without being awaited, so the coroutine ends before the model is ready. The
    /// callback runs before any download or load.
    /// </summary>
    public IEnumerator ChangeModel(ObjectDIVE target, Action callback = null, bool clear = true, bool fromVasque = false)
    {
        if (m_BaseObjectInfo.id == 0)
        {
            m_BaseObjectInfo = m_ObjectInfo;
        }

        // clear = false keeps the current children, so the new model loads next to them.
        if (clear)
            Tools.DeleteChildren(gameObject);

        bool hasTitle = target.m_TypeID.Contains(258) || target.m_TypeID.Contains(259) || target.m_TypeID.Contains(260) || target.m_TypeID.Contains(261);

        // Existence is checked under the apartment-specific furniture folder, while the download
        // and the loader below use gestion/furniture under persistentDataPath.
        string path = Path.Combine(Path.Combine(Application.persistentDataPath, Path.Combine("gestion/appartement/a" + LoadFile.idAppartement, "furniture")), target.id + ".glb");
        m_ObjectInfo = target;

        // Keeps the electrical price total current when the "electrique" manager is active, since
        // the model has changed.
        if (MIVATIXManager.instance.GetMIVATIXParentByTag("electrique").isActivate)
        {
            MIVATIXManager.instance.GetMIVATIXParentByTag("electrique").UpdateModificationPriceTotal();
        }

        callback?.Invoke();

        if(!File.Exists(path))
        {
            yield return DownloadFurniture(LoadingManager.root + "library/models", target.id + ".glb", Path.Combine("gestion", "furniture"));
        }

        GetComponent<GLTFComponent>().GLTFUri = Path.Combine(Application.persistentDataPath, Path.Combine(Path.Combine("gestion", "furniture"), target.id + ".glb"));
        LoadObjectAsync(gameObject, fromVasque);
    }

    /// <summary>
    /// Names the floor under a point by casting straight down against layer mask 512, which holds
    /// only layer 9. A door casts two rays 0.1 × lookAt in front of and behind the point, each
    /// nudged 0.025 right and up, and returns "A / B". Other objects cast once at pos + lookAt/40,
    /// and a label casts at pos itself. When a ray misses, its name stays "" before
    /// Tools.GetFloorName.
    /// </summary>
    public string GetEmplacement(Vector3 pos, Vector3 lookAt, bool isLabel = false, bool door = false)
    {
        string floor = "", floor2 = "";
        RaycastHit hit;
        if (isLabel)
        {
            if (Physics.Raycast(new Ray(pos, -Vector3.up), out hit, Mathf.Infinity, 512))
            {
                floor = hit.collider.gameObject.name;
            }
        }
        else
        {
            if (door)
            {
                if (Physics.Raycast(new Ray(pos + lookAt / 10 + Vector3.right / 40 + Vector3.up / 40, -Vector3.up), out hit, Mathf.Infinity, 512))
                {
                    floor = hit.collider.gameObject.name;
                }

                if (Physics.Raycast(new Ray(pos - lookAt / 10 + Vector3.right / 40 + Vector3.up / 40, -Vector3.up), out hit, Mathf.Infinity, 512))
                {
                    floor2 = hit.collider.gameObject.name;
                }
            }
            else
            {
                if (Physics.Raycast(new Ray(pos + lookAt / 40, -Vector3.up), out hit, Mathf.Infinity, 512))
                {
                    floor = hit.collider.gameObject.name;
                }
            }
        }
        if (door)
        {
            return Tools.GetFloorName(floor) + " / " + Tools.GetFloorName(floor2);
        }
        else
        {
            return Tools.GetFloorName(floor);
        }
    }

    /// <summary>
    /// Runs after the glTF load finishes: physics setup, layer, location, materials, snapshots,
    /// linked-object placement, then the material catalog fetch. The snapshots follow ApplayMatObj,
    /// so m_ChildrenMat holds the applied materials rather than the raw glTF ones.
    /// </summary>
    async Task LoadObjectAsync(GameObject furniGO, bool fromVasque = false)
    {
        furniGO.GetComponent<GLTFComponent>().isMobile = !LoadingManager.instance.m_IsDesktop;
        await furniGO.GetComponent<GLTFComponent>().Load();

        Init();
        // Layer 11 for ordinary objects and 12 for technical ones; a model loaded through the
        // fromVasque path goes on layer 14 instead.
        if (!fromVasque)
        {
            if (!furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo.technical)
            {
                InputController.SetLayerOnAll(furniGO, 11);
            }
            else
            {
                InputController.SetLayerOnAll(furniGO, 12);
            }
        }
        else
        {
            InputController.SetLayerOnAll(furniGO, 14);
        }


        // Type ID 255 takes the two-sided door path of GetEmplacement.
        m_Emplacement = GetEmplacement(transform.position, transform.forward, false, m_ObjectInfo.m_TypeID.Contains(255));

        CanvasManager.instance.m_FileLoader.ApplayMatObj(gameObject, false);

        // Whatever Init chose, a freshly loaded object ends up kinematic.
        if (GetComponent<Rigidbody>())
        {
            GetComponent<Rigidbody>().isKinematic = true;
        }

        SaveBaseMaterial();
        SaveTrueMaterial();

        SetVasqueRobinet(furniGO);

        StartCoroutine(GetZoneMaterial());
    }

    /// <summary>
    /// Only technical objects with type ID 245 or 252 act here. Linked object i is moved onto the
    /// i-th anchor whose name contains "AccrocheRobinet". Linked objects after the last placed one
    /// are reset to their base model on layer 14, and with no anchor at all every linked object is
    /// reset.
    /// </summary>
    public void SetVasqueRobinet(GameObject furniGO)
    {
        if (furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo.technical)
        {
            if (furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo.m_TypeID.Contains(245) || furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo.m_TypeID.Contains(252))
            { //vasque & plan
                MIVATIXMenuiserie mivatixMenuiserie = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Menui) as MIVATIXMenuiserie;

                List<Transform> linkList = GetChildrenByName(furniGO.transform, "AccrocheRobinet");

                // linkedObj is rebuilt only when the furniture data lists links; otherwise the
                // existing list is used.
                if (m_FurnitureInfo.m_LinkedList.Count != 0)
                {
                    linkedObj = GetLinkedObj();
                }

                if (linkList.Count > 0)
                {
                    int lastIndex = 0;
                    for (int i = 0; i < linkList.Count; i++)
                    {
                        if (i < linkedObj.Count && linkedObj[i] != null)
                        {
                            // The layer to return to is stored on a RefBaseLayer component,
                            // defaulting to 12 the first time, so a placed object regains the
                            // layer it had before it was parked on layer 14.
                            if (linkedObj[i].gameObject.GetComponent<RefBaseLayer>() == null)
                            {
                                linkedObj[i].gameObject.AddComponent<RefBaseLayer>();
                                linkedObj[i].GetComponent<RefBaseLayer>().m_BaseLayer = 12;
                            }
                            InputController.SetLayerOnAll(linkedObj[i].gameObject, linkedObj[i].GetComponent<RefBaseLayer>().m_BaseLayer);

                            linkedObj[i].transform.position = linkList[i].transform.position;
                            // Only type ID 252 also turns the placed object: its forward axis
                            // points opposite the anchor's right axis.
                            if (furniGO.GetComponent<FurnitureBehaviour>().m_ObjectInfo.m_TypeID.Contains(252))
                            {
                                linkedObj[i].transform.forward = -linkList[i].transform.right;
                            }
                            lastIndex = i;
                        }
                    }

                    // Example: with 3 anchors and 4 linked objects, indices 0 to 2 are placed,
                    // lastIndex becomes 2, and only index 3 is reset.
                    for (int i = lastIndex + 1; i < linkedObj.Count; i++)
                    {
                        // The menuiserie modification (type 3) of the removed object is dropped
                        // before its model is reset to m_BaseObjectInfo.
                        mivatixMenuiserie.DeleteMenuiserieModification(linkedObj[i], 3, "");
                        StartCoroutine(linkedObj[i].ChangeModel(linkedObj[i].m_BaseObjectInfo, null, true, true));
                        if (linkedObj[i].gameObject.GetComponent<RefBaseLayer>() == null)
                        {
                            linkedObj[i].gameObject.AddComponent<RefBaseLayer>();
                            linkedObj[i].gameObject.GetComponent<RefBaseLayer>().m_BaseLayer = 12;
                        }
                        InputController.SetLayerOnAll(linkedObj[i].gameObject, 14);
                    }
                }
                else
                {
                    for (int i = 0; i < linkedObj.Count; i++)
                    {
                        mivatixMenuiserie.DeleteMenuiserieModification(linkedObj[i], 3, "");
                        // The coroutine is started only while this object is active, as Unity
                        // cannot start coroutines on an inactive GameObject; the modification and
                        // layer are still reset.
                        if (gameObject.activeSelf)
                        {
                            StartCoroutine(linkedObj[i].ChangeModel(linkedObj[i].m_BaseObjectInfo, null, true, true));
                        }
                        if(linkedObj[i].gameObject.GetComponent<RefBaseLayer>() == null)
                        {
                            linkedObj[i].gameObject.AddComponent<RefBaseLayer>();
                            linkedObj[i].gameObject.GetComponent<RefBaseLayer>().m_BaseLayer = 12;
                        }
                        InputController.SetLayerOnAll(linkedObj[i].gameObject, 14);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Case-insensitive substring match over the whole subtree, parent included, in hierarchy
    /// order, so "Accroche" also matches "AccrocheRobinet".
    /// </summary>
    List<Transform> GetChildrenByName(Transform parent, string name)
    {
        List<Transform> alltransform = new List<Transform>();
        Transform[] childTransform = parent.GetComponentsInChildren<Transform>();

        foreach (Transform child in childTransform)
        {
            if (child.name.ToLower().Contains(name.ToLower()))
            {
                alltransform.Add(child);
            }
        }

        return alltransform;
    }

    /// <summary>
    /// Resolves link ids to loaded objects by scanning ObjectManager's list for each id. The result
    /// follows m_LinkedList order, skips ids with no loaded object, and holds several entries if
    /// several objects share an id.
    /// </summary>
    public List<FurnitureBehaviour> GetLinkedObj()
    {
        List<FurnitureBehaviour> output = new List<FurnitureBehaviour>();

        for (int j = 0; j < m_FurnitureInfo.m_LinkedList.Count; j++)
        {
            for (int k = 0; k < ObjectManager.instance.m_ObjectsInfo.Count; k++)
            {
                if (ObjectManager.instance.m_ObjectsInfo[k].m_FurnitureInfo.id == m_FurnitureInfo.m_LinkedList[j])
                {
                    output.Add(ObjectManager.instance.m_ObjectsInfo[k]);
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Same resolution as GetLinkedObj; the result goes to the caller and no field is set.
    /// </summary>
    public List<FurnitureBehaviour> GetTempLinkedObj()
    {
        List<FurnitureBehaviour> output = new List<FurnitureBehaviour>();

        for (int j = 0; j < m_FurnitureInfo.m_LinkedList.Count; j++)
        {
            for (int k = 0; k < ObjectManager.instance.m_ObjectsInfo.Count; k++)
            {
                if (ObjectManager.instance.m_ObjectsInfo[k].m_FurnitureInfo.id == m_FurnitureInfo.m_LinkedList[j])
                {
                    output.Add(ObjectManager.instance.m_ObjectsInfo[k]);
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Downloads webPath/file into persistentDataPath/directory, polling the request about once per
    /// frame. On a network or HTTP error nothing is written. An existing file is never overwritten.
    /// </summary>
    IEnumerator DownloadFurniture(string webPath, string file, string directory)
    {
        string documentPath = Path.Combine(Application.persistentDataPath, directory);
        string filePath = Path.Combine(documentPath, file);

        string URLItem = Path.Combine(webPath, file);

        UnityWebRequest www = new UnityWebRequest(URLItem);
        www.downloadHandler = new DownloadHandlerBuffer();

        www.SendWebRequest();

        while (!www.isDone)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }

        if (!www.isNetworkError && !www.isHttpError)
        {
            byte[] result = www.downloadHandler.data;
            if (!File.Exists(filePath))
            {
                File.WriteAllBytes(filePath, result);
            }

            yield return 0;
        }
        yield return 0;
    }

    /// <summary>
    /// Opens the full-screen preview with a loading text, then fetches the model's image from the
    /// library and shows it, or shows "Photo non disponible" when there is none.
    /// </summary>
    public IEnumerator GetLinkedImage(int idObject)
    {
        CanvasManager.instance.m_CarouselPlan.ToggleCarousel(false);
        CanvasManager.instance.m_ApercuLoadingText.gameObject.SetActive(true);
        CanvasManager.instance.m_ApercuLoadingText.text = "Aperçu en cours";
        CanvasManager.instance.m_FSPlan.overrideSprite = null;
        CanvasManager.instance.m_FSPlan.transform.parent.gameObject.SetActive(true);
        CanvasManager.instance.AnimOpenCanvasGroup(CanvasManager.instance.m_FSPlan.transform.parent.GetComponent<CanvasGroup>());

        UnityWebRequest www = new UnityWebRequest(LoadingManager.root + "library/models/" + idObject);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SendWebRequest();

        while (!www.isDone)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);

            CanvasManager.instance.m_ApercuLoadingText.text = "Photo non disponible";
        }
        else
        {
            Texture2D tex2d = null;
            tex2d = new Texture2D(1, 1, TextureFormat.RGBA32, false, false);
            // Texture size 1×1 is a placeholder; LoadImage resizes the texture to the decoded
            // image.
            tex2d.LoadImage(www.downloadHandler.data);
            CanvasManager.instance.m_FSPlan.overrideSprite = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));
            CanvasManager.instance.m_FSPlan.preserveAspect = true;

            // Unity's LoadImage leaves an 8×8 placeholder when the data is not a decodable image,
            // so a width of 8 is treated as no photo.
            if (CanvasManager.instance.m_FSPlan.overrideSprite.texture.width == 8)
            {
                CanvasManager.instance.m_ApercuLoadingText.text = "Photo non disponible";
                CanvasManager.instance.m_FSPlan.overrideSprite = null;
            }
            else
            {
                CanvasManager.instance.m_ApercuLoadingText.gameObject.SetActive(false);
            }

            yield return 0;
        }
    }
    #endregion

    #region Couleur
    /// <summary>
    /// Replaces matList with three fixed zones and their fixed material ids, the last two zones
    /// sharing one id list; nothing is fetched, so GetZoneMaterial must run afterwards to load
    /// those materials.
    /// </summary>
    public void CreateFakeZoneMat()
    {
        ZoneMat[] zoneMatVasque = new ZoneMat[3];
        for(int i = 0; i < 3; i++)
        {
            zoneMatVasque[i] = new ZoneMat();
        }

        m_ObjectInfo.matList = new ZoneMatList();

        m_ObjectInfo.matList.zoneMats = zoneMatVasque;

        m_ObjectInfo.matList.zoneMats[0].zone = "Zone 1 : Façade";  
        m_ObjectInfo.matList.zoneMats[0].mat = new int[2];
        m_ObjectInfo.matList.zoneMats[0].mat[0] = 427;
        m_ObjectInfo.matList.zoneMats[0].mat[1] = 656;
        m_ObjectInfo.matList.zoneMats[1].zone = "Zone 2 : Tablie"; 
        m_ObjectInfo.matList.zoneMats[1].mat = new int[3];
        m_ObjectInfo.matList.zoneMats[1].mat[0] = 912;
        m_ObjectInfo.matList.zoneMats[1].mat[1] = 913;
        m_ObjectInfo.matList.zoneMats[1].mat[2] = 909;
        m_ObjectInfo.matList.zoneMats[2].zone = "Zone 2 : Tablier";
        m_ObjectInfo.matList.zoneMats[2].mat = new int[3];
        m_ObjectInfo.matList.zoneMats[2].mat[0] = 912;
        m_ObjectInfo.matList.zoneMats[2].mat[1] = 913;
        m_ObjectInfo.matList.zoneMats[2].mat[2] = 909;
    }

    /// <summary>
    /// Loads the catalog entries this object still lacks, then replays saved modifications. With
    /// nothing to fetch it only replays them, and only the menuiserie part when the MIVATIX manager
    /// already knows this furniture. On a network or HTTP error nothing is replayed.
    /// </summary>
    public IEnumerator GetZoneMaterial()
    {
        string matList = ComputeMatList();

        if (matList == "")
        {
            if (!MIVATIXManager.instance.FurnitureExist(this))
            {
                ApplyExistingModification();
            }
            else
            {
                ApplyExistingModification(true);
            }

            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("wantedId", matList);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadMaterialPhp, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string text = www.downloadHandler.text;
            // The server returns a bare JSON array, and JsonUtility only parses objects, so the
            // array is wrapped as the dive_materials field.
            var converter = "{\"dive_materials\":" + text + "}";

            ListDiveMaterial result = JsonUtility.FromJson<ListDiveMaterial>(converter);

            for (int j = 0; j < result.dive_materials.Length; j++)
            {
                // Entries are appended; duplicates are kept out only because ComputeMatList
                // requests ids not yet present.
                m_AllZoneMat.Add(result.dive_materials[j]);
            }

            ApplyExistingModification();
        }
        yield return 0;
    }
    /// <summary>
    /// Collects the distinct material ids of all zones, removes those already in m_AllZoneMat, and
    /// formats the rest as a JSON array of strings ending in an empty string. Example: zones {427,
    /// 656} and {912, 913, 909} with an empty catalog give ["427","656","912","913","909",""]. It
    /// returns "" only when matList has no zones or the zones have no ids.
    /// </summary>
    string ComputeMatList() //Renvoie la liste de matériaux à récupéré pour identifier les texture.
    {
        if (m_ObjectInfo.matList.zoneMats == null)
        {
            return "";
        }

        List<int> tempMatList = new List<int>();
        List<int> newMatList = new List<int>();

        for (int i = 0; i < m_ObjectInfo.matList.zoneMats.Length; i++)
        {
            ZoneMat currentZone = m_ObjectInfo.matList.zoneMats[i];
            for (int j = 0; j < currentZone.mat.Length; j++)
            {
                if (!tempMatList.Contains(currentZone.mat[j]))
                {
                    tempMatList.Add(currentZone.mat[j]);
                }
            }
        }

        if (tempMatList.Count == 0)
        {
            return "";
        }

        for (int i = 0; i < tempMatList.Count; i++)
        {
            bool wouldWeCallIt = false;
            for (int j = 0; j < m_AllZoneMat.Count; j++)
            {
                if (tempMatList[i] == m_AllZoneMat[j].id)
                {
                    wouldWeCallIt = true;
                    break;
                }
            }
            if (!wouldWeCallIt)
            {
                newMatList.Add(tempMatList[i]);
            }
        }

        string output = "[";
        for (int i = 0; i < newMatList.Count; i++)
        {
            if (i + 1 == newMatList.Count)
            {
                output += "\"" + newMatList[i] + "\"";
            }
            else
            {
                output += "\"" + newMatList[i] + "\",";
            }
        }
        output += ",\"\"]";
        return output;
    }

    /// <summary>
    /// Colour modifications are replayed unless onlyMenui is true. The first call runs the full
    /// menuiserie replay coroutine and sets modifChecked, and every later call only reapplies
    /// menuiserie colours.
    /// </summary>
    public void ApplyExistingModification(bool onlyMenui = false)
    {
        if (!onlyMenui)
        {
            MIVATIXCouleur mivatixCouleur = MIVATIXManager.instance.GetMIVATIXParentByTag("couleur") as MIVATIXCouleur;
            mivatixCouleur.ApplyExistingModification(this);
        }

        MIVATIXMenuiserie mivatixMenu = MIVATIXManager.instance.GetMIVATIXParentByTag("menuiserie") as MIVATIXMenuiserie;

        if (modifChecked)
        {
            mivatixMenu.ApplyExistingModificationColor(this);
        }
        else
        {
            modifChecked = true;
            StartCoroutine(mivatixMenu.ApplyExistingModification(this));
        }
    }

    /// <summary>
    /// Priority: the electrical added-object id, then the plumbing one, then the furniture id; an
    /// id of 0 means that modification is absent.
    /// </summary>
    public int GetAddedFurnitureID()
    {
        if (m_AddedObjectModificationElectrique.id != 0)
        {
            return m_AddedObjectModificationElectrique.id;
        }

        if (m_AddedObjectModificationPlomberie.id != 0)
        {
            return m_AddedObjectModificationPlomberie.id;
        }

        return m_FurnitureInfo.id;
    }

    /// <summary>
    /// Returns the added_mivatix_type code matching GetAddedFurnitureID: 0 for electrical, 7 for
    /// plumbing, -1 for plain furniture. CheckCurrentZoneMaterial compares against the same codes.
    /// </summary>
    public int GetAddedMIVATIXType()
    {
        if (m_AddedObjectModificationElectrique.id != 0)
        {
            return 0;
        }

        if (m_AddedObjectModificationPlomberie.id != 0)
        {
            return 7;
        }

        return -1;
    }

    /// <summary>
    /// Rebuilds the zone panel: for each zone with a name and at least one material it adds a title
    /// button, a collapsible material list and a separator line. Materials not yet in m_AllZoneMat
    /// get no item. Does nothing while the catalog is empty, so GetZoneMaterial must finish first.
    /// </summary>
    public void PopulateZoneModificationMenu()
    {
        m_MaterialListElement.Clear();
        m_TitleElement.Clear();
        m_ListElement.Clear();

        if (m_AllZoneMat.Count == 0)
        {
            return;
        }

        CanvasManager.instance.m_ModificationChoicePanelPorte.SetActive(true);
        CanvasManager.instance.m_SummaryPanelPorte.SetActive(false);

        GameObject ModificationChoicePanel = CanvasManager.instance.m_ModificationChoicePanelPorte;
        Tools.DeleteChildren(ModificationChoicePanel, 2);

        for (int i = 0; i < m_ObjectInfo.matList.zoneMats.Length; i++)
        {
            ZoneMat zoneMatCurrent = m_ObjectInfo.matList.zoneMats[i];
            if (zoneMatCurrent.zone != "" && zoneMatCurrent.mat.Length != 0)
            {
                // Copies of the loop index and zone name for the listeners; capturing i directly
                // would give every button the index after the loop ends.
                int currInd = i;
                string zoneName = zoneMatCurrent.zone.ToLower();
                GameObject tempTitleObject = Instantiate(CanvasManager.instance.m_LabelTitlePrefab, ModificationChoicePanel.transform);
                GameObject tempListIterationObject = Instantiate(CanvasManager.instance.m_LabelListPrefab, ModificationChoicePanel.transform);
                GameObject line = Instantiate(CanvasManager.instance.m_LabelLINEPrefab, ModificationChoicePanel.transform);

                m_TitleElement.Add(tempTitleObject);
                m_ListElement.Add(tempListIterationObject);

                // Tablet lists are 430 high with 380 of content; other builds use 860 and 700.
                if (LoadingManager.instance.m_IsTablet)
                {
                    RectTransform rectListT = tempListIterationObject.transform as RectTransform;
                    RectTransform rectContentT = tempListIterationObject.transform.GetChild(0).transform as RectTransform;

                    rectListT.sizeDelta = new Vector3(rectListT.sizeDelta.x, 430);
                    rectContentT.sizeDelta = new Vector3(rectContentT.sizeDelta.x, 380);
                }
                else
                {
                    RectTransform rectList = tempListIterationObject.transform as RectTransform;
                    RectTransform rectContent = tempListIterationObject.transform.GetChild(0).transform as RectTransform;

                    rectList.sizeDelta = new Vector3(rectList.sizeDelta.x, 860);
                    rectContent.sizeDelta = new Vector3(rectContent.sizeDelta.x, 700);
                }

                tempTitleObject.GetComponent<TypeMaterialManager>().m_TypeName.text = zoneMatCurrent.zone;
                

                // Title click works as an accordion: it records the zone, clears the material
                // selection to -1, toggles this list, rotates its arrow (90 open, -90 closed),
                // closes every other list and marks the material already saved for the zone.
                tempTitleObject.GetComponent<Button>().onClick.AddListener(delegate
                {
                    m_LastZoneSelected = currInd;
                    m_LastZoneNameSelected = zoneName;
                    m_LastMaterialSelected = -1;

                    tempListIterationObject.SetActive(!tempListIterationObject.activeSelf);

                    if (tempListIterationObject.activeSelf)
                    {
                        tempTitleObject.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, 90);
                    }
                    else
                    {
                        tempTitleObject.GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
                    }

                    for(int j = 0; j < m_ListElement.Count; j++)
                    {
                        if (m_ListElement[j] != tempListIterationObject)
                        {
                            m_ListElement[j].SetActive(false);
                            m_TitleElement[j].GetComponent<TypeMaterialManager>().m_Arrow.rectTransform.localEulerAngles = new Vector3(0, 0, -90);
                        }
                    }
                    CheckCurrentZoneMaterial(currInd);
                });

                Transform validateButton = tempListIterationObject.transform.GetChild(1).GetChild(0);
                // Validate saves the last selected zone and material on this object and its linked
                // objects, then closes the panel and goes back to colour-change mode with editable
                // objects highlighted.
                validateButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    TryToAddModification(m_LastZoneNameSelected.ToLower(), m_LastDiveMaterialSelected);
                    PropagateSaveColorOnLinked(m_LastZoneNameSelected.ToLower(), m_LastDiveMaterialSelected);

                    InputController.instance.ChangeInputMode(InputController.InputMode.COLORCHANGE, true);
                    CanvasManager.instance.m_ModificationChoicePanelPorte.SetActive(false);
                    ObjectManager.instance.SetHightlightOnEditableObject(true, true);
                });

                Transform deleteButton = tempListIterationObject.transform.GetChild(1).GetChild(1);
                // Delete removes the zone's colour modification from this object and its linked
                // objects, resetting their renderers, then closes the panel the same way as
                // validate.
                deleteButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    TryToDeleteModificationCouleur(m_LastZoneNameSelected.ToLower());
                    PropagateDeleteColorOnLinked(m_LastZoneNameSelected.ToLower());

                    InputController.instance.ChangeInputMode(InputController.InputMode.COLORCHANGE, true);
                    CanvasManager.instance.m_ModificationChoicePanelPorte.SetActive(false);
                    ObjectManager.instance.SetHightlightOnEditableObject(true, true);
                });

                Transform contentPanel = tempListIterationObject.transform.GetChild(0).GetComponent<ScrollRect>().content;

                for (int j = 0; j < zoneMatCurrent.mat.Length; j++)
                {
                    for (int k = 0; k < m_AllZoneMat.Count; k++)
                    {
                        if (zoneMatCurrent.mat[j] == m_AllZoneMat[k].id)
                        {
                            GameObject temp = Instantiate(CanvasManager.instance.m_LabelIterationPrefab, contentPanel);

                            MaterialIteration matIte = temp.GetComponent<MaterialIteration>();
                            m_MaterialListElement.Add(matIte);

                            matIte.m_LinkedObj = this;
                            // m_Iteration stores the index into m_AllZoneMat, the form
                            // ApplyMaterialOnZone expects, not the index within the zone's own
                            // list.
                            matIte.m_Iteration = k;
                            matIte.m_Zone = i;
                            matIte.m_ZoneName =  zoneMatCurrent.zone.ToLower();

                            matIte.m_Material = m_AllZoneMat[k];

                            StartCoroutine(MaterialManager.instance.LoadImageIcon(m_AllZoneMat[k].icon, (Sprite sprite) => {
                                matIte.m_Appercu.sprite = sprite;
                            }));

                            matIte.m_MaterialName.text = m_AllZoneMat[k].name;
                            matIte.m_MaterialMaker.text = m_AllZoneMat[k].maker == null ? "" : m_AllZoneMat[k].maker;
                            matIte.m_MaterialDetail.text = m_AllZoneMat[k].detail == null ? "" : m_AllZoneMat[k].detail;
                            // Price is cast to int before formatting, so any fractional part is
                            // dropped, and the apartment currency is appended.
                            matIte.m_MaterialPrice.text = "+ "+ CanvasManager.FormatNumber((int)m_AllZoneMat[k].price) + CanvasManager.instance.m_FileLoader.m_CurrentAppart.devise;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the menu item of the material already saved for the zone: first from the colour
    /// manager, then from the menuiserie manager, which can override it. m_LastMaterialSelected
    /// becomes an index into m_MaterialListElement, which holds items from all zones.
    /// </summary>
    public void CheckCurrentZoneMaterial(int zoneIndex)
    {
        ZoneMat zoneMatCurrent = m_ObjectInfo.matList.zoneMats[zoneIndex];

        MIVATIXCouleur mivatixColor = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Color) as MIVATIXCouleur;
        MIVATIXMenuiserie mivatixMenui = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Menui) as MIVATIXMenuiserie;

        if (mivatixColor.isActivate)
        {
            for (int i = 0; i < mivatixColor.m_ModificationList.Count; i++)
            {
                // && binds tighter than ||, so the zone must match and then any one of the
                // following: the furniture id, the electrical added id with type 0, or the
                // plumbing added id with type 7.
                if (mivatixColor.m_ModificationList[i].zone.ToLower() == zoneMatCurrent.zone.ToLower() && (mivatixColor.m_ModificationList[i].furniture_id == m_FurnitureInfo.id ||
                    mivatixColor.m_ModificationList[i].added_furniture == m_AddedObjectModificationElectrique.id && mivatixColor.m_ModificationList[i].added_mivatix_type == 0 ||
                    mivatixColor.m_ModificationList[i].added_furniture == m_AddedObjectModificationPlomberie.id && mivatixColor.m_ModificationList[i].added_mivatix_type == 7))
                {
                    for (int j = 0; j < m_MaterialListElement.Count; j++)
                    {
                        if (m_MaterialListElement[j].m_Material.id == mivatixColor.m_ModificationList[i].material_id)
                        {
                            m_MaterialListElement[j].Check();
                            m_LastMaterialSelected = j;
                            break;
                        }
                    }
                    break;
                }
            }
        }
        if (mivatixMenui.isActivate)
        {
            for (int i = 0; i < mivatixMenui.m_ModificationList.Count; i++)
            {
                // Menuiserie entries match on zone and furniture id only; added-object ids are not
                // considered here.
                if (mivatixMenui.m_ModificationList[i].zone.ToLower() == zoneMatCurrent.zone.ToLower() && mivatixMenui.m_ModificationList[i].furniture_id == m_FurnitureInfo.id)
                {
                    for (int j = 0; j < m_MaterialListElement.Count; j++)
                    {
                        if (m_MaterialListElement[j].m_Material.id == mivatixMenui.m_ModificationList[i].material_id)
                        {
                            m_MaterialListElement[j].Check();
                            m_LastMaterialSelected = j;
                            return;
                        }
                    }
                    return;
                }
            }
        }
    }

    public void UncheckMaterialElement()
    {
        for (int j = 0; j < m_MaterialListElement.Count; j++)
        {
            m_MaterialListElement[j].UnCheck();
        }
    }

    /// <summary>
    /// Applies m_AllZoneMat[material] to the renderer whose index equals zone. The material's .mat
    /// JSON is downloaded when missing, and a Standard material is built from its texture, colour,
    /// opacity, tiling, roughness, metalness and alpha cut-off. Waiting until the end of the frame
    /// first delays the renderer change until that frame has finished rendering.
    /// </summary>
    public IEnumerator ApplyMaterialOnZone(int zone, int material)
    {
        Texture2D map = null;
        yield return new WaitForEndOfFrame();
        DiveMaterial wantedMat = m_AllZoneMat[material];
        string path = Path.Combine(Path.Combine(Application.persistentDataPath, Path.Combine("gestion", "label")), wantedMat.id + ".mat");
        if (!File.Exists(path))
        {
            yield return StartCoroutine(DownloadMaterial(LoadingManager.root + "library/materials", wantedMat.id + ".mat", Path.Combine("gestion", "label")));
            // Write time is reset to now on each fresh download.
            File.SetLastWriteTime(path, DateTime.Now);
        }

        byte[] bytes = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, Path.Combine(Path.Combine("gestion", "label"), wantedMat.id + ".mat")));
        string str = System.Text.Encoding.ASCII.GetString(bytes);

        LabelComponent.MatMapDive matmap = JsonUtility.FromJson<LabelComponent.MatMapDive>(str);

        // Desktop uses the full map and other builds the mobile map; an empty or blank string
        // leaves the material without a texture.
        string mapToLoad = LoadingManager.instance.m_IsDesktop ? matmap.map : matmap.mobile;

        // try to convert the base64 in Texture2D
        if (!string.IsNullOrWhiteSpace(mapToLoad))
        {
            // Strips a data-URI header such as "data:image/png;base64," by keeping everything
            // after the first comma; with no comma IndexOf gives -1 and the whole string is kept.
            mapToLoad = mapToLoad.Substring(mapToLoad.IndexOf(',') + 1);
            map = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            map.LoadImage(Convert.FromBase64String(mapToLoad));
            float widthBase = map.width;
            float heightBase = map.height;

            // Apply runs when either side is at most 1024. Only when both exceed it is a warning
            // logged instead; the texture is still assigned below.
            if (map.width <= 1024 || map.height <= 1024)
            {
                map.Apply();
            }
            else
            {
                widthBase = map.width;
                heightBase = map.height;
                Debug.LogWarning("Texture too heavy : " + widthBase + "/" + heightBase);
            }
        }

        Color color = new Color();

        // color convertion to hex
        string matieres = Convert.ToString(matmap.color, 16);
        // Left-pads the hex colour to six digits: 255 becomes "ff" and then "0000ff", which parses
        // as pure blue.
        if (matieres.Length != 6)
        {
            int repeat = 6 - matieres.Length;
            for (int i = 0; i < repeat; i++)
            {
                matieres = "0" + matieres;
            }
        }

        ColorUtility.TryParseHtmlString("#" + matieres, out color);
        // Opacity goes into the alpha of the colour, but the colour is only set on desktop, so
        // other builds keep the shader's default colour.
        color.a = matmap.opacity;

        // applying properties on the mat.
        Renderer[] allRenderers = gameObject.GetComponentsInChildren<Renderer>();

        Material matTemp = new Material(Shader.Find("Standard"));
        matTemp.name = material + "-obj";
        matTemp.mainTexture = map;
        if (LoadingManager.instance.m_IsDesktop)
        {
            matTemp.SetColor("_Color", color);
        }
        matTemp.mainTextureScale = new Vector2(matmap.mapRepeatX, matmap.mapRepeatY);
        // Standard shader smoothness is the inverse of roughness: roughness 0.3 gives _Glossiness
        // 0.7.
        matTemp.SetFloat("_Glossiness", 1 - matmap.roughness);
        matTemp.SetFloat("_Metallic", matmap.metalness);
        matTemp.SetFloat("_Cutoff", matmap.alphaTest);

        // The texture currently on this renderer is destroyed to free memory unless it is still
        // the one saved in m_ChildrenMat for this index, which ResetZoneMaterial needs intact.
        if (zone >= m_ChildrenMat.Count || m_ChildrenMat[zone] == null || m_ChildrenMat[zone].mainTexture != allRenderers[zone].material.mainTexture)
        {
            DestroyImmediate(allRenderers[zone].material.mainTexture);
        }
        allRenderers[zone].material = matTemp;

        yield break;
    }

    /// <summary>
    /// Same download as DownloadFurniture but skips the request entirely when the file already
    /// exists; failures are logged and nothing is written.
    /// </summary>
    IEnumerator DownloadMaterial(string webPath, string file, string directory)
    {
        string documentPath = Path.Combine(Application.persistentDataPath, directory);
        string filePath = Path.Combine(documentPath, file);

        if (!File.Exists(filePath))
        {
            string URLItem = Path.Combine(webPath, file);

            UnityWebRequest www = new UnityWebRequest(URLItem);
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
                byte[] result = www.downloadHandler.data;
                if (!File.Exists(filePath))
                {
                    File.WriteAllBytes(filePath, result);
                }
                yield return 0;
            }
            yield return 0;
        }

        yield return 0;
    }

    /// <summary>
    /// Sets the four selection fields that the menu's validate and delete buttons read.
    /// </summary>
    public void SetLastZoneSelected(int lastZone, int lastMaterial, string lastZoneName, DiveMaterial lastDiveMaterial)
    {
        m_LastZoneSelected = lastZone;
        m_LastMaterialSelected = lastMaterial;
        m_LastZoneNameSelected = lastZoneName;
        m_LastDiveMaterialSelected = lastDiveMaterial;
    }

    /// <summary>
    /// Registers a modification only when a zone has this lower-case name and the material id is in
    /// m_AllZoneMat. It is then sent to the colour manager and the menuiserie manager (type 6),
    /// each only if active.
    /// </summary>
    public void TryToAddModification(string zoneName, DiveMaterial material)
    {
        bool flag = false;
        bool flag2 = false;

        if (m_ObjectInfo.matList.zoneMats == null)
            return;

        for (int i = 0; i < m_ObjectInfo.matList.zoneMats.Length; i++)
        {
            if (m_ObjectInfo.matList.zoneMats[i].zone.ToLower() == zoneName)
            {
                flag = true;
                for (int j = 0; j < m_AllZoneMat.Count; j++)
                {
                    if (m_AllZoneMat[j].id == material.id)
                    {
                        flag2 = true;
                    }
                }
            }
        }

        if (flag && flag2)
        {
            MIVATIXCouleur mivatixColor = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Color) as MIVATIXCouleur;
            if (mivatixColor.isActivate)
            {
                mivatixColor.AddModification(this, null, TypeModification.Color, zoneName, material);
            }

            MIVATIXMenuiserie mivatixMenuiserie = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Menui) as MIVATIXMenuiserie;
            if (mivatixMenuiserie.isActivate)
            {
                mivatixMenuiserie.AddMenuiserieModification(this, 6, zoneName, material);
            }
        }
    }

    /// <summary>
    /// Resets every zone with the given lower-case name to its saved material and removes the
    /// colour modification. An object without zones instead loses all of its colour modifications.
    /// </summary>
    public void TryToDeleteModificationCouleur(string zoneName)
    {
        bool flag = false;

        if (m_ObjectInfo.matList.zoneMats == null)
        {
            MIVATIXCouleur mivatixColor = MIVATIXManager.instance.GetMIVATIXParentByTag("couleur") as MIVATIXCouleur;
            mivatixColor.DeleteAllModificationOfFurniture(this, null, TypeModification.Color);
            return;
        }
        for (int i = 0; i < m_ObjectInfo.matList.zoneMats.Length; i++)
        {
            if (m_ObjectInfo.matList.zoneMats[i].zone.ToLower() == zoneName)
            {
                flag = true;
                ResetZoneMaterial(i);
            }
        }

        if (flag)
        {
            MIVATIXCouleur mivatixColor = MIVATIXManager.instance.GetMIVATIXParentByTag("couleur") as MIVATIXCouleur;
            mivatixColor.DeleteModification(this, null, TypeModification.Color, zoneName);
        }
    }

    /// <summary>
    /// Menuiserie counterpart of TryToDeleteModificationCouleur; objects without zones are skipped,
    /// and the modification type is 6.
    /// </summary>
    public void TryToDeleteModificationMenuiserie(string zoneName)
    {
        bool flag = false;

        if (m_ObjectInfo.matList.zoneMats == null)
            return;

        for (int i = 0; i < m_ObjectInfo.matList.zoneMats.Length; i++)
        {
            if (m_ObjectInfo.matList.zoneMats[i].zone.ToLower() == zoneName)
            {
                flag = true;
                ResetZoneMaterial(i);
            }
        }

        if (flag)
        {
            MIVATIXMenuiserie mivatixMenuiserie = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Menui) as MIVATIXMenuiserie;
            mivatixMenuiserie.DeleteMenuiserieModification(this, 6, zoneName);
        }
    }

    /// <summary>
    /// Renderer index equals zone index here too; m_ChildrenMat must have been captured for the
    /// same hierarchy.
    /// </summary>
    public void ResetZoneMaterial(int zone)
    {
        Renderer[] allRenderers = gameObject.GetComponentsInChildren<Renderer>();

        allRenderers[zone].material = m_ChildrenMat[zone];
    }

    /// <summary>
    /// Applies the zone material on each linked object at once, without registering a modification;
    /// m_FakeLinkedObj replaces linkedObj when it has entries.
    /// </summary>
    public void PropagateChangeColorOnLinked(string zoneName, DiveMaterial material)
    {
        List<FurnitureBehaviour> listToUse = linkedObj;

        if(m_FakeLinkedObj.Count > 0)
        {
            listToUse = m_FakeLinkedObj;
        }

        for(int i = 0; i < listToUse.Count; i++)
        {
            listToUse[i].TryToModifyZoneColorPropagated(zoneName, material);
        }
    }

    /// <summary>
    /// Registers the modification on each linked object, each running its own zone and catalog
    /// checks.
    /// </summary>
    public void PropagateSaveColorOnLinked(string zoneName, DiveMaterial material)
    {
        List<FurnitureBehaviour> listToUse = linkedObj;

        if (m_FakeLinkedObj.Count > 0)
        {
            listToUse = m_FakeLinkedObj;
        }

        for (int i = 0; i < listToUse.Count; i++)
        {
            listToUse[i].TryToAddModification(zoneName, material);
        }
    }

    /// <summary>
    /// Lower-cases the zone name before delegating, because the receivers compare against
    /// lower-cased zone names.
    /// </summary>
    public void PropagateDeleteColorOnLinked(string zoneName)
    {
        List<FurnitureBehaviour> listToUse = linkedObj;

        if (m_FakeLinkedObj.Count > 0)
        {
            listToUse = m_FakeLinkedObj;
        }

        for (int i = 0; i < listToUse.Count; i++)
        {
            listToUse[i].TryToDeleteModificationCouleur(zoneName.ToLower());
        }
    }

    public void PropagateDeleteColorOnLinkedMenuiserie(string zoneName)
    {
        List<FurnitureBehaviour> listToUse = linkedObj;

        if (m_FakeLinkedObj.Count > 0)
        {
            listToUse = m_FakeLinkedObj;
        }

        for (int i = 0; i < listToUse.Count; i++)
        {
            listToUse[i].TryToDeleteModificationMenuiserie(zoneName.ToLower());
        }
    }

    /// <summary>
    /// Applies only to the first zone with this name and the first catalog entry with the material
    /// id, and records them as the last selection. A name with no zone, or a material not yet
    /// loaded, changes nothing.
    /// </summary>
    public void TryToModifyZoneColorPropagated(string zoneName, DiveMaterial material)
    {
        if (m_ObjectInfo.matList.zoneMats == null)
        {
            return;
        }

        for (int i = 0; i < m_ObjectInfo.matList.zoneMats.Length; i++)
        {
            if (m_ObjectInfo.matList.zoneMats[i].zone.ToLower() == zoneName)
            {
                for (int j = 0; j < m_AllZoneMat.Count; j++)
                {
                    if (m_AllZoneMat[j].id == material.id)
                    {
                        StartCoroutine(ApplyMaterialOnZone(i, j));
                        SetLastZoneSelected(i, j, zoneName, material);
                        break;
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Looks up the loaded catalog entry for a saved colour modification; material_id 0 never
    /// matches, and null means the material is not loaded.
    /// </summary>
    public DiveMaterial GetMaterialLinked(ModificationCouleur mod)
    {
        for (int j = 0; j < m_AllZoneMat.Count; j++)
        {
            if(mod.material_id != 0 && mod.material_id == m_AllZoneMat[j].id)
            {
                return m_AllZoneMat[j];
            }
        }

        return null;
    }

    /// <summary>
    /// Same lookup for a menuiserie modification.
    /// </summary>
    public DiveMaterial GetMaterialLinked(ModificationMenuiserie mod)
    {
        for (int j = 0; j < m_AllZoneMat.Count; j++)
        {
            if (mod.material_id != 0 && mod.material_id == m_AllZoneMat[j].id)
            {
                return m_AllZoneMat[j];
            }
        }

        return null;
    }

    /// <summary>
    /// Loaded catalog entries for one zone in the zone's own order; ids not yet fetched are
    /// skipped, so the result can be shorter than zone.mat.
    /// </summary>
    public List<DiveMaterial> GetLoadedMaterialOfZone(ZoneMat zoneMastList)
    {
        List<DiveMaterial> output = new List<DiveMaterial>();

        for(int j = 0; j < zoneMastList.mat.Length; j++)
        {
            for (int k = 0; k < m_AllZoneMat.Count; k++)
            {
                if (zoneMastList.mat[j] == m_AllZoneMat[k].id)
                {
                    output.Add(m_AllZoneMat[k]);
                    break;
                }
            }
        }

        return output;
    }
    #endregion

    /// <summary>
    /// Collects type-242 objects linked directly and one level further through each fake-linked
    /// object, with duplicates removed.
    /// </summary>
    public List<FurnitureBehaviour> GetLinkedMitigeur()
    {
        List<FurnitureBehaviour> output = new List<FurnitureBehaviour>();

        for (int i = 0; i < linkedObj.Count; i++)
        {
            if (linkedObj[i].m_ObjectInfo.m_TypeID.Contains(242) && !output.Contains(linkedObj[i]))
            {
                output.Add(linkedObj[i]);
            }
        }

        for(int i = 0; i < m_FakeLinkedObj.Count; i++)
        {
            for(int j = 0; j < m_FakeLinkedObj[i].linkedObj.Count; j++)
            {
                if (m_FakeLinkedObj[i].linkedObj[j].m_ObjectInfo.m_TypeID.Contains(242) && !output.Contains(m_FakeLinkedObj[i].linkedObj[j]))
                {
                    output.Add(m_FakeLinkedObj[i].linkedObj[j]);
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Direct links with type ID 256 in linkedObj order; Update shows only the first of these.
    /// </summary>
    public List<FurnitureBehaviour> GetLinkedPoignee()
    {
        List<FurnitureBehaviour> output = new List<FurnitureBehaviour>();

        for (int i = 0; i < linkedObj.Count; i++)
        {
            if (linkedObj[i].m_ObjectInfo.m_TypeID.Contains(256))
            {
                output.Add(linkedObj[i]);
            }
        }

        return output;
    }

    /// <summary>
    /// Counts direct links carrying the type ID; an object with the ID listed twice still counts
    /// once.
    /// </summary>
    public int GetCountOfLinkedByType(int type)
    {
        int output = 0;

        for (int i = 0; i < linkedObj.Count; i++)
        {
            if (linkedObj[i].m_ObjectInfo.m_TypeID.Contains(type))
            {
                output++;
            }
        }

        return output;
    }

    /// <summary>
    /// Same effect as ChangeCollision without the unused type list.
    /// </summary>
    public void ToggleMeshCollider(bool enable)
    {
        MeshCollider[] colliders = GetComponentsInChildren<MeshCollider>();
        for(int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = enable;
        }
    }

    /// <summary>
    /// Flips the object on local X and its linked objects on their local Z. The door orientation
    /// swaps Base with TirantInverse and SensInverse with ToutInverse, so mirroring twice restores
    /// both scale and orientation.
    /// </summary>
    public void MirrorFurnitureX()
    {
        Vector3 baseMirror = transform.localScale;
        transform.localScale = new Vector3(-baseMirror.x, baseMirror.y, baseMirror.z);

        for(int i = 0; i < linkedObj.Count; i++)
        {
            Vector3 baseMirrors = linkedObj[i].transform.localScale;
            linkedObj[i].transform.localScale = new Vector3(baseMirrors.x, baseMirrors.y, -baseMirrors.z);
        }

        if(m_DoorOuverture != null)
        {
            switch (m_DoorOuverture.m_DoorOrientation)
            {
                case PorteOrientation.Base:
                    m_DoorOuverture.m_DoorOrientation = PorteOrientation.TirantInverse;
                    break;
                case PorteOrientation.SensInverse:
                    m_DoorOuverture.m_DoorOrientation = PorteOrientation.ToutInverse;
                    break;
                case PorteOrientation.TirantInverse:
                    m_DoorOuverture.m_DoorOrientation = PorteOrientation.Base;
                    break;
                case PorteOrientation.ToutInverse:
                    m_DoorOuverture.m_DoorOrientation = PorteOrientation.SensInverse;
                    break;
            }
        }
    }

    /// <summary>
    /// Flips only this object on local Z, leaving linked objects alone; the door orientation swaps
    /// Base with SensInverse and TirantInverse with ToutInverse, again undone by a second call.
    /// </summary>
    public void MirrorFurnitureZ()
    {
        Vector3 baseMirror = transform.localScale;
        transform.localScale = new Vector3(baseMirror.x, baseMirror.y, -baseMirror.z);

        if (m_DoorOuverture != null)
        {
            switch (m_DoorOuverture.m_DoorOrientation)
            {
                case PorteOrientation.Base:
                    m_DoorOuverture.m_DoorOrientation = PorteOrientation.SensInverse;
                    break;
                case PorteOrientation.SensInverse:
                    m_DoorOuverture.m_DoorOrientation = PorteOrientation.Base;
                    break;
                case PorteOrientation.TirantInverse:
                    m_DoorOuverture.m_DoorOrientation = PorteOrientation.ToutInverse;
                    break;
                case PorteOrientation.ToutInverse:
                    m_DoorOuverture.m_DoorOrientation = PorteOrientation.TirantInverse;
                    break;
            }
        }
    }
}
