/*
 * Loads an apartment's glTF model from a server path built from its program, ilot, building and
 * apartment ids, restyles its meshes by name, then fetches apartment, configuration, group, label
 * and furniture records through POST requests that each send a "wantedId" form field. Only after
 * the model finishes loading does it set materials, place the orbit centre and start two
 * coroutines: one positions the light and camera from the apartment record, the other reads
 * configurations and chains groups, then furniture, alongside labels. The chosen configuration in
 * m_CurrentConfig supplies the id for those later requests. Ceiling surfaces collected during
 * styling are toggled whenever the camera view changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityGLTF;
using elronor;

public class ImportAppartement : MonoBehaviour
{
    /// <summary>
    /// Server script paths are relative and always prefixed with LoadingManager.root when posted.
    /// </summary>
    readonly string m_ReadAppartPhp = "library/phps/unity/appartement/BMReadAppartementidDB.php";
    readonly string m_ReadConfigPhp = "library/phps/unity/appartement/BMReadConfigidDB.php";
    readonly string m_ReadGroupsPhp = "library/phps/unity/appartement/BMReadGroupidDB.php";
    readonly string m_ReadFurniturePhp = "library/phps/unity/appartement/BMReadFurnitureidDB.php";
    readonly string m_ReadLabelPhp = "library/phps/unity/appartement/DReadLabel.php";
    readonly string m_ReadObjectPhp = "library/phps/unity/appartement/GetObjectID.php";

    GLTFComponent m_GLTFComp;
    /// <summary>
    /// Starts false, so the first ChangeCameraView call, made by LoadAppartement, selects the
    /// exterior orbital view.
    /// </summary>
    bool m_IsOrbital = false;
    Appartement m_CurrentAppart;
    Configuration[] m_AllConfig;
    /// <summary>
    /// The configuration whose principale is 1, with the last match winning; if none matches it
    /// stays null until a loader falls back to the first configuration.
    /// </summary>
    Configuration m_CurrentConfig;

    /// <summary>
    /// Parent transform for every instantiated furniture object.
    /// </summary>
    public GameObject m_ObjNull;
    Group[] m_AllGroup;
    public GameObject m_GroupPrefab;

    Furniture[] m_AllFurniture;
    public GameObject m_FurniturePrefab;

    /// <summary>
    /// Parent transform for every instantiated label.
    /// </summary>
    public GameObject m_LabelNull;
    Label[] m_AllLabel;
    public GameObject m_LabelPrefab;
    /// <summary>
    /// Ceiling and current-floor meshes found by ApplayMatAppart, each keeping its real material
    /// and the invisible one to switch between.
    /// </summary>
    private List<BaseMaterial> plafonds = new List<BaseMaterial>();

    public int idProgram;
    public int idIlot;
    public int idBuilding;
    public int idAppartement;
    public OrbitControls m_MainCam;
    public Light m_PointLight;

    // Start is called before the first frame update
    void Start()
    {
        m_GLTFComp = this.GetComponent<GLTFComponent>();
        // The ids are inspector fields and must be set before Start; with ids 1, 2, 3, 4 the URI
        // is root + "library/architecture/p1/i2/b3/a4/model_appartement.glb".
        m_GLTFComp.GLTFUri = LoadingManager.root + "library/architecture/p" + idProgram + "/i" + idIlot + "/b" + idBuilding + "/a" + idAppartement + "/model_appartement.glb";
        // The returned task is not awaited, so Start returns before the model has loaded.
        StartAppartLoading();
    }

    /// <summary>
    /// Order matters: styling and centring need the loaded hierarchy, and the coroutines start
    /// afterwards so ChangeCameraView finds plafonds already filled.
    /// </summary>
    async Task<string> StartAppartLoading()
    {
        await m_GLTFComp.Load();
        ApplayMatAppart();
        SetCameraCenter();
        StartCoroutine(LoadAppartement());
        // The apartment and configuration requests run side by side with no ordering between them.
        StartCoroutine(LoadConfiguration());
        return "";
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ApplayMatAppart()
    {
        // Assumes the meshes sit as direct children three levels below this object's first child;
        // deeper descendants are not styled.
        Transform sceneGO = transform.GetChild(0).GetChild(0).GetChild(0);

        for (int i = 0; i < sceneGO.transform.childCount; i++)
        {
            string nameChild = sceneGO.GetChild(i).name;

            // Children without a Renderer are skipped.
            if(sceneGO.GetChild(i).GetComponent<Renderer>())
            {
                //Materials
                sceneGO.GetChild(i).GetComponent<Renderer>().material = MaterialManager.instance.m_Mur; //wall
                if (nameChild.Contains("verre")) // If "verre" --> Glass
                {
                    sceneGO.GetChild(i).GetComponent<Renderer>().material = MaterialManager.instance.m_Verre; //glass
                }

                // Floor meshes other than the current-floor slab take the ground material but keep
                // the texture they were imported with.
                if (nameChild.Contains("Sol_") || nameChild.Contains("sol_"))
                {
                    if(!nameChild.Contains("Etage_courant"))
                    {
                        // Captured before the swap, because assigning the ground material replaces
                        // the renderer's material and its texture.
                        Material originMat = sceneGO.GetChild(i).GetComponent<Renderer>().material;
                        sceneGO.GetChild(i).GetComponent<Renderer>().material = MaterialManager.instance.m_Sol; //ground 
                        if(originMat.mainTexture != null)
                        {
                            sceneGO.GetChild(i).GetComponent<Renderer>().material.mainTexture = originMat.mainTexture;
                        }
                    }
                }

                // Room codes in mesh names; when the material has no texture, it receives the
                // secondary texture.
                if (nameChild.Contains("_SEJO_") || nameChild.Contains("_CHPA_") || nameChild.Contains("_DEGT_") || nameChild.Contains("_CHAF_") ||
                    nameChild.Contains("_CHEG_") || nameChild.Contains("_CHEF_") || nameChild.Contains("_CHAG_") || nameChild.Contains("_ENTR_"))
                {
                    if (sceneGO.GetChild(i).GetComponent<Renderer>().material.mainTexture == null)
                    {
                        sceneGO.GetChild(i).GetComponent<Renderer>().material.mainTexture = MaterialManager.instance.m_SecTexture;
                    }
                }

                // Kitchen and wet-room codes receive the humid texture when they have none.
                if (nameChild.Contains("_CUIS_") || nameChild.Contains("_SANI_") || nameChild.Contains("_SDEB_"))  
                {
                    if (sceneGO.GetChild(i).GetComponent<Renderer>().material.mainTexture == null)
                    {
                        sceneGO.GetChild(i).GetComponent<Renderer>().material.mainTexture = MaterialManager.instance.m_HumideTexture;
                    }
                }

                // Ceilings and the current-floor slab keep their material, with glossiness zeroed,
                // in a BaseMaterial, then are hidden behind the invisible material while still
                // casting shadows.
                if (nameChild.Contains("Plafond") || nameChild.Contains("Sol_Etage_courant"))
                { 
                    BaseMaterial bm = sceneGO.GetChild(i).gameObject.AddComponent<BaseMaterial>();
                    sceneGO.GetChild(i).GetComponent<Renderer>().material.SetFloat("_Glossiness", 0.0f);
                    bm.m_BaseMaterial = sceneGO.GetChild(i).GetComponent<Renderer>().material;
                    bm.m_ToSwitch = MaterialManager.instance.m_Invisible;
                    plafonds.Add(bm);
                    sceneGO.GetChild(i).GetComponent<Renderer>().material = MaterialManager.instance.m_Invisible;
                    sceneGO.GetChild(i).GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                }
            }

        }
    }

    /// <summary>
    /// Restyles a loaded furniture model, assuming the same three-level hierarchy as the apartment
    /// model.
    /// </summary>
    public void ApplayMatObj(GameObject obj)
    {
        Transform sceneGO = obj.transform.GetChild(0).GetChild(0).GetChild(0);

        for (int i = 0; i < sceneGO.transform.childCount; i++)
        {
            string nameChild = sceneGO.GetChild(i).name;

            if (sceneGO.GetChild(i).GetComponent<Renderer>())
            {
                //Materials
                sceneGO.GetChild(i).GetComponent<Renderer>().material.SetFloat("_Glossiness", sceneGO.GetChild(i).GetComponent<Renderer>().material.GetFloat("_Glossiness") - 1.0f);

                // Mirror meshes, matched in either case and in two spellings, take the shared
                // mirror material.
                if (nameChild.Contains("mirroir") || nameChild.Contains("Mirroir") || nameChild.Contains("mirror") || nameChild.Contains("Mirror"))
                {
                    sceneGO.GetChild(i).GetComponent<Renderer>().material = MaterialManager.instance.m_Mirroir; //mirroir
                }

                // Foliage meshes keep their material but switch it to alpha blending.
                if (nameChild.Contains("branches") || nameChild.Contains("plante") || nameChild.Contains("rose"))
                {
                    SetupMaterialWithBlendMode(sceneGO.GetChild(i).GetComponent<Renderer>().material, "Blend");
                }

                // Cube meshes are hidden with the none material but still cast shadows.
                if (nameChild.Contains("Cube") || nameChild.Contains("cube"))
                {
                    sceneGO.GetChild(i).GetComponent<Renderer>().material = MaterialManager.instance.m_None;
                    sceneGO.GetChild(i).GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                }

                // Glass meshes take the glass material, which is then set to premultiplied
                // transparency.
                if (nameChild.Contains("verre") || nameChild.Contains("Verre"))
                {
                    sceneGO.GetChild(i).GetComponent<Renderer>().material = MaterialManager.instance.m_Verre;
                    SetupMaterialWithBlendMode(sceneGO.GetChild(i).GetComponent<Renderer>().material, "Transparent");
                }
            }

        }
    }

    public void SetCameraCenter()
	{
        // Centre of all renderer bounds, raised 6 units on Y.
        m_MainCam.center.transform.position = GetMaxBounds(this.gameObject).center + new Vector3(0, 6, 0);
    }

    Bounds GetMaxBounds(GameObject g)
    {
        // The box starts as a zero-size point at the object's position, so that point is always
        // inside the result even if every renderer lies elsewhere.
        var b = new Bounds(g.transform.position, Vector3.zero);
        foreach (Renderer r in g.GetComponentsInChildren<Renderer>())
        {
            b.Encapsulate(r.bounds);
        }
        return b;
    }

    /// <summary>
    /// Reads the apartment record; the reply is a JSON array and only its first element is used.
    /// </summary>
    IEnumerator LoadAppartement()
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("wantedId", idAppartement);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadAppartPhp, wwwForm);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonString = www.downloadHandler.text;

            Appartement[] allAppart = JsonConvert.DeserializeObject<Appartement[]>(jsonString);
            m_CurrentAppart = allAppart[0];

            //Point light position
            m_PointLight.transform.position = m_CurrentAppart.GetViewExtTar() + new Vector3(0, -2, 0);

            // Because m_IsOrbital starts false, this first call selects the exterior view.
            ChangeCameraView();
        }
    }

    /// <summary>
    /// Toggles between the interior and exterior camera, relying on m_CurrentAppart set by
    /// LoadAppartement.
    /// </summary>
    public void ChangeCameraView()
    {
        // Leaving orbital mode gives the interior view, allows polar angles down to -90 and passes
        // true to every collected ceiling; the exterior branch passes false and limits the polar
        // angle to 0.
        if(m_IsOrbital)
        {
            m_IsOrbital = false;
            SetOrbitView(m_CurrentAppart.GetViewInCam(), m_CurrentAppart.GetViewInTar());
            m_MainCam.minPolarAngle = -90;
            for(int i = 0; i < plafonds.Count; i++)
            {
                plafonds[i].SwitchToBase(true);
            }
        }
        else
        {
            m_IsOrbital = true;
            SetOrbitView(m_CurrentAppart.GetViewExtCam(), m_CurrentAppart.GetViewExtTar());
            m_MainCam.minPolarAngle = 0;
            for (int i = 0; i < plafonds.Count; i++)
            {
                plafonds[i].SwitchToBase(false);
            }
        }
    }

	void SetOrbitView(Vector3 camera, Vector3 center)
	{
        // SetSpherical takes the centre first, so the arguments are passed in the reverse of this
        // method's order.
        m_MainCam.SetSpherical(center, camera);
    }

    /// <summary>
    /// Reads every configuration of the apartment and picks the principal one before loading groups
    /// and labels.
    /// </summary>
    IEnumerator LoadConfiguration()
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("wantedId", idAppartement);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadConfigPhp, wwwForm);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonString = www.downloadHandler.text;
            m_AllConfig = JsonConvert.DeserializeObject<Configuration[]>(jsonString);

            for (int i=0; i<m_AllConfig.Length; i++)
            {
                if(m_AllConfig[i].principale == 1)
                {
                    m_CurrentConfig = m_AllConfig[i];
                }
            }

            // Groups, and furniture after them, load alongside labels; all of them need
            // m_AllConfig set here.
            StartCoroutine(LoadGroups());
            StartCoroutine(LoadLabel());
        }
    }

    IEnumerator LoadLabel()
    {
        WWWForm wwwForm = new WWWForm();
        // With no configurations there is no id to send, so labels are skipped.
        if (m_AllConfig.Length == 0)
        {
            yield break;
        }
        if (m_CurrentConfig == null)
        {
            m_CurrentConfig = m_AllConfig[0];
        }
        wwwForm.AddField("wantedId", m_CurrentConfig.id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadLabelPhp, wwwForm);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonString = www.downloadHandler.text;
            m_AllLabel = JsonConvert.DeserializeObject<Label[]>(jsonString);

            for (int i=0; i < m_AllLabel.Length; i++)
            {
                // Each label is placed under m_LabelNull at its parsed position, with X mirrored,
                // and initialised by its own coroutine started on this component.
                GameObject labelGO = GameObject.Instantiate(m_LabelPrefab, m_LabelNull.transform);
                LabelComponent labelComp = labelGO.GetComponent<LabelComponent>();
                labelGO.transform.position = m_AllLabel[i].GetPosition();
                labelComp.m_Appartement = this.gameObject;
                StartCoroutine(labelComp.InitLabel(m_AllLabel[i]));
            }
        }
    }

    /// <summary>
    /// Reads the groups of the current configuration and then starts the furniture load.
    /// </summary>
    IEnumerator LoadGroups()
    {
        if (m_AllConfig.Length == 0)
        {
            yield break;
        }
        if (m_CurrentConfig == null)
        {
            m_CurrentConfig = m_AllConfig[0];
        }
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("wantedId", m_CurrentConfig.id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadGroupsPhp, wwwForm);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonString = www.downloadHandler.text;
            m_AllGroup = JsonConvert.DeserializeObject<Group[]>(jsonString);

            for (int i = 0; i < m_AllGroup.Length; i++)
            {
                // A missing prefab skips instantiation, but furniture still loads.
                if (m_GroupPrefab != null)
                {
                    // Groups get no parent and use their rotation values directly as Euler
                    // degrees, unlike furniture, which converts radians.
                    GameObject groupGO = GameObject.Instantiate(m_GroupPrefab);
                    groupGO.transform.position = new Vector3(m_AllGroup[i].posX, m_AllGroup[i].posY, m_AllGroup[i].posZ);
                    groupGO.transform.eulerAngles = new Vector3(m_AllGroup[i].rotX, m_AllGroup[i].rotY, m_AllGroup[i].rotZ);
                    groupGO.transform.localScale = new Vector3(m_AllGroup[i].sclX, m_AllGroup[i].sclY, m_AllGroup[i].sclZ);
                    groupGO.name = m_AllGroup[i].name;
                }
            }

            // Furniture loads only after the group request succeeds.
            StartCoroutine(LoadFurniture());
        }
    }

    IEnumerator LoadFurniture()
    {
        if (m_AllConfig.Length == 0)
        {
            yield break;
        }
        if (m_CurrentConfig == null)
        {
            m_CurrentConfig = m_AllConfig[0];
        }
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("wantedId", m_CurrentConfig.id);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadFurniturePhp, wwwForm);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonString = www.downloadHandler.text;
            m_AllFurniture = JsonConvert.DeserializeObject<Furniture[]>(jsonString);

            for (int i = 0; i < m_AllFurniture.Length; i++)
            {
                // Waiting on each lookup makes the object requests run one at a time, while the
                // model loads they start are not awaited.
                yield return StartCoroutine(GetObjectID(m_AllFurniture[i]));
            }
        }
    }

    /// <summary>
    /// Looks up the object record for one furniture item and builds its instance; the first
    /// result's name names the model file, so "chair" gives root + "library/models/chair.glb".
    /// </summary>
    IEnumerator GetObjectID(Furniture furni)
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("wantedId", furni.idObject);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + m_ReadObjectPhp, wwwForm);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonString = www.downloadHandler.text;
            ObjectDIVE[] objectDive = JsonConvert.DeserializeObject<ObjectDIVE[]>(jsonString);

            if (m_FurniturePrefab != null)
            {
                GameObject furnitureGO = GameObject.Instantiate(m_FurniturePrefab, m_ObjNull.transform);
                // X is negated to mirror the position, as Label.GetPosition does.
                furnitureGO.transform.position = new Vector3(-furni.posX, furni.posY, furni.posZ);
                furnitureGO.transform.localScale = new Vector3(furni.sclX, furni.sclY, furni.sclZ);
                furnitureGO.transform.rotation = ConvertTHREEToUnity( new Vector3(furni.rotX, furni.rotY, furni.rotZ) );
                furnitureGO.name = furni.name;
                furnitureGO.GetComponent<GLTFComponent>().GLTFUri = LoadingManager.root + "library/models/" + objectDive[0].name + ".glb";
                // Keeps a reference to the instance on the furniture record.
                furni.m_GameObject = furnitureGO;
                LoadObjectAsync(furnitureGO);
            }
            
        }
    }

    /// <summary>
    /// Materials are applied only once the furniture model has loaded.
    /// </summary>
    async Task LoadObjectAsync(GameObject furniGO)
    {
        await furniGO.GetComponent<GLTFComponent>().Load();
        ApplayMatObj(furniGO);
    }

    /// <summary>
    /// Converts radians to degrees and negates Y and Z to follow the mirrored X; the product qz *
    /// qy * qx applies X first, then Y, then Z, so (0, π/2, 0) becomes -90 degrees about up.
    /// </summary>
    public static Quaternion ConvertTHREEToUnity(Vector3 rot)
    {
        Vector3 vf = new Vector3( rot.x * Mathf.Rad2Deg, -(rot.y * Mathf.Rad2Deg), -(rot.z * Mathf.Rad2Deg) );
        Quaternion qx = Quaternion.AngleAxis(vf.x, Vector3.right);
        Quaternion qy = Quaternion.AngleAxis(vf.y, Vector3.up);
        Quaternion qz = Quaternion.AngleAxis(vf.z, Vector3.forward);
        return qz * qy * qx;
    }

    #region SetupMaterialWithBlendMode
    //Call this function to set a material's blend Mode
    public static void SetupMaterialWithBlendMode(Material material, string blendMode)
    {
        // Unknown mode strings leave the material untouched, and only "Blend" also sets _Mode.
        // Opaque's queue of -1 uses the shader default, Cutout uses 2450 and the blended modes use
        // 3000; Transparent blends with One as source for premultiplied alpha, while Fade and
        // Blend use SrcAlpha.
        switch (blendMode)
        {
            case "Opaque":
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = -1;
                break;
            case "Cutout":
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.EnableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 2450;
                break;
            case "Fade":
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
            case "Transparent":
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;

            case "Blend":
                material.SetFloat("_Mode", 2);
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
        }
    }
    #endregion
}
