/*
 * Keeps one mesh of the apartment model in step with the wall or room it belongs to. For a wall
 * face, it records each vertex's relative place along the part, its side of the thickness and its
 * height, then rebuilds z, x and y from those records when the wall is moved, thickened or
 * resized. For a floor, it rebuilds the whole mesh from the room outline traced by its master
 * wall's room path, then ear-clips that outline into triangles. Vertical wall faces probe just in
 * front of themselves to link the floors they face, and floors use those links to pick a master
 * and look for doors. AssignVertex and AssignHeightVertex must run before SetVertexNewPos,
 * ApplyThickness and ApplyHeight, which otherwise return with nothing changed, and collider
 * refreshes wait for the next Update.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Un mesh du modele de l'appartement : face d'une partie de cloison (deplacement, epaisseur, hauteur),
/// sol recalcule depuis les cloisons qui l'entourent, surface en m2 pour son etiquette.
/// Les sommets sont dans le repere de la cloison : x l'epaisseur (centree sur 0), y la hauteur, z la longueur.
/// </summary>
public class MeshUpdater : MonoBehaviour
{
    /// <summary>
    /// Set once in Awake from the object's name; Floor turns the object into a room floor, and
    /// Bottom faces never get a collision box.
    /// </summary>
    public enum PartSide { None, Top, Bottom, Left, Right, Start, End, Floor }

    public CloisonPart m_CloisonPart;
    public LabelComponent m_Label;
    public UserDataBehaviour m_UserData;
    /// <summary>
    /// Working copy of the mesh vertices in local space; every edit lands here first and reaches
    /// the mesh only through ApplyVertexs or UpdateFloor.
    /// </summary>
    public Vector3[] m_Vertexs;
    public PartSide m_Side;
    /// <summary>
    /// Area in world units squared, recomputed after each vertex push and set to 0 by GetSurface
    /// while the object itself is inactive.
    /// </summary>
    public float m_Surface;
    /// <summary>
    /// Cube used for box-projected UVs; ApplyUv runs only when its _Set flag is true.
    /// </summary>
    public UvTransform m_LabelUvTransform;

    // Sol : les faces de cloison qui le bordent, les cloisons autour et celle dont le chemin fait le tour de la piece
    public List<MeshUpdater> m_DirectAdjFloor = new List<MeshUpdater>();
    /// <summary>
    /// Filled by BeginDrawNormal on wall faces; each link is recorded on both sides, here and in
    /// the face's m_DirectAdjFloor.
    /// </summary>
    public List<CloisonParent> m_CloisonAround = new List<CloisonParent>();
    public CloisonParent m_CloisonMaster;
    public List<MeshUpdater> m_SuroundedBy = new List<MeshUpdater>();

    /// <summary>
    /// Set by BeginDrawNormal: a lateral face that finds no floor in front of it.
    /// </summary>
    public bool isOpenCloison;
    /// <summary>
    /// Both flags are consumed and cleared by the next Update, so several requests in one frame
    /// cause one refresh.
    /// </summary>
    public bool refreshCollision;
    public bool update;
    /// <summary>
    /// Per-floor step count times ZFightingStep is added to the floor's height; changing it forces
    /// a rebuild even when the outline is unchanged.
    /// </summary>
    public int heightZFighting;

    // Sommets de base : position le long de la partie (0 debut, 1 fin), cote de l'epaisseur (-1, 0, 1), hauteur
    [SerializeField] private List<float> m_BaseRatio = new List<float>();
    [SerializeField] private List<int> m_BaseSide = new List<int>();
    [SerializeField] private List<float> m_BaseHeight = new List<float>();
    /// <summary>
    /// True for vertices at the top of the part's height range; these follow the wall height in
    /// ApplyHeight.
    /// </summary>
    [SerializeField] private List<bool> m_TopVertex = new List<bool>();
    /// <summary>
    /// Lowest and highest y over all submeshes of the part, so every face of a part shares the same
    /// range.
    /// </summary>
    [SerializeField] private float m_PartBottom;
    [SerializeField] private float m_PartTop;
    /// <summary>
    /// Mean local y of the floor's vertices, measured once in Awake and reused for every rebuild.
    /// </summary>
    [SerializeField] private float m_FloorHeight;

    /// <summary>
    /// Serves both as a position tolerance and as the threshold below which a UV scale counts as
    /// zero.
    /// </summary>
    private const float Epsilon = 0.0001f;
    private const float ZFightingStep = 0.0001f;
    /// <summary>
    /// How far in front of a face the floor probes are placed.
    /// </summary>
    private const float NormalDistance = 0.05f;

    private MeshFilter m_Filter;
    private int[] m_Triangles = new int[0];
    /// <summary>
    /// Last outline and offset used by UpdateFloor; -1 makes the first rebuild happen even when
    /// heightZFighting is 0.
    /// </summary>
    private List<Vector3> m_LastPolygon;
    private int m_LastZFighting = -1;
    /// <summary>
    /// Raised by every vertex push so the collider is rebuilt once, in Update, rather than after
    /// each edit.
    /// </summary>
    private bool m_MeshChanged;

    private void Awake()
    {
        m_Filter = GetComponent<MeshFilter>();
        if (m_Filter != null && m_Filter.sharedMesh != null)
        {
            // Une copie propre a ce mesh (une cloison clonee ne modifie pas celui de l'original)
            Mesh own = Instantiate(m_Filter.sharedMesh);
            own.name = m_Filter.sharedMesh.name;
            m_Filter.mesh = own;
            // The collider is pointed at the copy too, so hits follow the edited shape.
            MeshCollider meshCollider = GetComponent<MeshCollider>();
            if (meshCollider != null)
                meshCollider.sharedMesh = own;
            // Vertices and triangles are cached once here; later reads use these caches rather
            // than the mesh.
            m_Vertexs = own.vertices;
            m_Triangles = own.triangles;
        }
        // With no mesh the arrays stay empty, so surfaces are 0 and the vertex loops do nothing.
        if (m_Vertexs == null)
            m_Vertexs = new Vector3[0];

        m_UserData = GetComponent<UserDataBehaviour>();
        if (m_UserData == null)
            m_UserData = gameObject.AddComponent<UserDataBehaviour>();

        // The side must be known before the floor registration below.
        m_Side = GetSideFromName();

        // Le noeud d'une cloison (Mint, MExt, MPeinture, MGaine, MCaisson) porte la cloison et ses donnees
        Transform wall = transform.parent;
        // Only the first face under a wall node adds CloisonParent; its siblings then find it in
        // their own Awake and skip.
        if (wall != null && IsCloisonNode(wall.name) && wall.GetComponent<CloisonPart>() == null && wall.GetComponent<CloisonParent>() == null)
        {
            if (wall.GetComponent<UserDataBehaviour>() == null)
                wall.gameObject.AddComponent<UserDataBehaviour>();
            wall.gameObject.AddComponent<CloisonParent>();
        }

        // Floor height is the mean of the y values; vertices at 0, 0, 0.02 and 0.02 give 0.01.
        if (m_Side == PartSide.Floor)
        {
            float height = 0f;
            for (int i = 0; i < m_Vertexs.Length; i++)
                height += m_Vertexs[i].y;
            m_FloorHeight = m_Vertexs.Length > 0 ? height / m_Vertexs.Length : 0f;

            // Registering in m_SolList is what lets FindFloorAt find this floor when wall faces
            // probe.
            if (CloisonManager.instance != null && !CloisonManager.instance.m_SolList.Contains(this))
                CloisonManager.instance.m_SolList.Add(this);
        }

        m_Surface = ComputeSurface();
    }

    private void Update()
    {
        // The update flag means an outline rebuild for a floor and a UV reprojection for any other
        // face.
        if (update)
        {
            update = false;
            if (m_Side == PartSide.Floor)
                UpdateFloor();
            else if (m_LabelUvTransform._Set)
                ApplyUv();
        }

        // Both flags are cleared before the refresh, so a request made while refreshing waits for
        // the next frame.
        if (refreshCollision || m_MeshChanged)
        {
            refreshCollision = false;
            m_MeshChanged = false;
            RefreshCollider();
        }
    }

    private void OnDestroy()
    {
        // Leaves the floor list and destroys the mesh copy made in Awake.
        if (CloisonManager.instance != null)
            CloisonManager.instance.m_SolList.Remove(this);
        if (GetMesh() != null)
            Destroy(GetMesh());
    }

    #region Sommets d'une partie de cloison

    /// <summary>
    /// Yields one coordinate per vertex, lazily; any key other than "x", "y" or "z" yields nothing.
    /// </summary>
    public IEnumerable<float> GetValues(string key)
    {
        for (int i = 0; i < m_Vertexs.Length; i++)
        {
            switch (key)
            {
                case "x":
                    yield return m_Vertexs[i].x;
                    break;
                case "y":
                    yield return m_Vertexs[i].y;
                    break;
                case "z":
                    yield return m_Vertexs[i].z;
                    break;
            }
        }
    }

    /// <summary>
    /// Range les sommets entre le debut et la fin de la partie, et de chaque cote de son epaisseur
    /// </summary>
    public void AssignVertex(Vector3 start, Vector3 end)
    {
        // Replaces the stored records, so the ratio and side lists always match the current vertex
        // count.
        ClearBaseList();
        // Ratio example: with start.z 0 and end.z 2, a vertex at z 0.5 gets 0.25; a vertex past
        // the end gets more than 1, which LerpUnclamped keeps later.
        float length = end.z - start.z;
        for (int i = 0; i < m_Vertexs.Length; i++)
        {
            Vector3 v = m_Vertexs[i];
            // For a zero-length part, each vertex is put at the start (0) or the end (1),
            // depending on which side of start it lies.
            if (Mathf.Abs(length) > Epsilon)
                m_BaseRatio.Add((v.z - start.z) / length);
            else
                m_BaseRatio.Add(v.z > start.z ? 1f : 0f);

            // Only the sign of x is kept: 1, -1, or 0 for a vertex on the axis; ApplyThickness
            // later turns it into side times half the thickness.
            m_BaseSide.Add(v.x > Epsilon ? 1 : (v.x < -Epsilon ? -1 : 0));
        }
    }

    /// <summary>
    /// Repere les sommets du haut de la partie (ils suivent la hauteur de la cloison) et ceux de son bas
    /// </summary>
    public void AssignHeightVertex()
    {
        float bottom = float.MaxValue;
        float top = float.MinValue;
        // With no part, the range comes from this mesh alone.
        List<MeshUpdater> meshes = m_CloisonPart != null ? m_CloisonPart.m_SubMesh : new List<MeshUpdater> { this };
        for (int m = 0; m < meshes.Count; m++)
        {
            if (meshes[m] == null)
                continue;
            for (int i = 0; i < meshes[m].m_Vertexs.Length; i++)
            {
                bottom = Mathf.Min(bottom, meshes[m].m_Vertexs[i].y);
                top = Mathf.Max(top, meshes[m].m_Vertexs[i].y);
            }
        }
        // No vertex anywhere leaves bottom above top; the range is then reset to 0.
        if (bottom > top)
        {
            bottom = 0f;
            top = 0f;
        }

        m_PartBottom = bottom;
        m_PartTop = top;
        m_BaseHeight.Clear();
        m_TopVertex.Clear();
        for (int i = 0; i < m_Vertexs.Length; i++)
        {
            m_BaseHeight.Add(m_Vertexs[i].y);
            // A vertex is marked as top only when the part has some height; with bottom 0 and top
            // 2.5, only vertices within Epsilon of 2.5 are marked.
            m_TopVertex.Add(top - bottom > Epsilon && Mathf.Abs(m_Vertexs[i].y - top) < Epsilon);
        }
    }

    public void ClearBaseList()
    {
        m_BaseRatio.Clear();
        m_BaseSide.Clear();
    }

    /// <summary>
    /// Etire la partie entre ses nouveaux debut et fin (le long de z)
    /// </summary>
    public void SetVertexNewPos(Vector3 start, Vector3 end)
    {
        // Needs AssignVertex to have run since the vertex count last changed; otherwise nothing
        // moves.
        if (m_BaseRatio.Count != m_Vertexs.Length)
            return;

        for (int i = 0; i < m_Vertexs.Length; i++)
            m_Vertexs[i].z = Mathf.LerpUnclamped(start.z, end.z, m_BaseRatio[i]);

        ApplyVertexs();
    }

    /// <summary>
    /// Epaisseur de la partie, centree sur l'axe de la cloison
    /// </summary>
    public void ApplyThickness()
    {
        if (m_CloisonPart == null || m_BaseSide.Count != m_Vertexs.Length)
            return;

        // A thickness of 0.1 puts side -1 vertices at -0.05 and side 1 vertices at 0.05; axis
        // vertices stay at 0.
        float half = m_CloisonPart.m_Thickness / 2f;
        for (int i = 0; i < m_Vertexs.Length; i++)
            m_Vertexs[i].x = m_BaseSide[i] * half;

        ApplyVertexs();
    }

    /// <summary>
    /// Une partie adjacente (plinthe, faience) reste plaquee sur les faces de la cloison d'epaisseur thickness :
    /// ses faces exterieures (minX, maxX) sont a sa propre epaisseur de la cloison
    /// </summary>
    public void ReplaceAdjFromThick(float thickness, float minX, float maxX)
    {
        if (m_CloisonPart == null)
            return;

        // With wall thickness 0.1 and a part thickness of 0.01, the outer faces at maxX go to 0.05
        // + 0.005 = 0.055, and the inner faces go to 0.05, on the wall surface.
        float half = thickness / 2f;
        float adj = m_CloisonPart.m_Thickness / 2f;
        for (int i = 0; i < m_Vertexs.Length; i++)
        {
            float x = m_Vertexs[i].x;
            // Vertices are matched by their current x, so minX and maxX must be the part's current
            // extremes; each is tested only on its own side of the axis.
            if (maxX > 0f && Mathf.Abs(x - maxX) < Epsilon)
                x = half + adj;
            else if (minX < 0f && Mathf.Abs(x - minX) < Epsilon)
                x = -(half + adj);
            else if (x > Epsilon)
                x = half;
            else if (x < -Epsilon)
                x = -half;
            m_Vertexs[i].x = x;
        }

        ApplyVertexs();
    }

    /// <summary>
    /// Hauteur de la partie : le haut suit la hauteur de la cloison (une plinthe ou une faience garde la sienne si elle est plus basse),
    /// le bas d'une porte reste a sa hauteur de passage. Retourne faux si la partie n'a plus de hauteur (linteau sous la porte)
    /// </summary>
    public bool ApplyHeight()
    {
        if (m_CloisonPart == null || m_BaseHeight.Count != m_Vertexs.Length)
            return false;

        // The top follows the parent wall's height, falling back to the recorded top of the part.
        float top = m_CloisonPart.m_CloisonParent != null ? m_CloisonPart.m_CloisonParent.m_Height : m_PartTop;
        if (m_CloisonPart.m_Type == PartType.Plinthe || m_CloisonPart.m_Type == PartType.Faience)
            top = Mathf.Min(top, m_PartTop);

        // Doors, and faience with a positive m_FromFloor, keep their lower edge at m_FromFloor
        // instead of the recorded bottom.
        bool fromFloor = m_CloisonPart.m_Type == PartType.Porte || (m_CloisonPart.m_Type == PartType.Faience && m_CloisonPart.m_FromFloor > 0f);
        float bottom = fromFloor ? m_CloisonPart.m_FromFloor : m_PartBottom;
        // When top is not above bottom, every vertex collapses onto top; a door with m_FromFloor
        // 2.1 in a wall 2.0 high becomes flat, and the method returns false.
        bool standing = top > bottom;

        for (int i = 0; i < m_Vertexs.Length; i++)
        {
            float y;
            // Top vertices take the new top, the door's original bottom vertices take m_FromFloor,
            // and the rest keep their base height capped at top; a base y of 1.0 under a top
            // lowered to 0.8 becomes 0.8.
            if (!standing || m_TopVertex[i])
                y = top;
            else if (fromFloor && Mathf.Abs(m_BaseHeight[i] - m_PartBottom) < Epsilon)
                y = bottom;
            else
                y = Mathf.Min(m_BaseHeight[i], top);
            m_Vertexs[i].y = y;
        }

        ApplyVertexs();
        return standing;
    }

    private void ApplyVertexs()
    {
        Mesh mesh = GetMesh();
        // Skipped when the vertex count no longer matches the mesh, as after a floor rebuild.
        if (mesh == null || mesh.vertexCount != m_Vertexs.Length)
            return;

        mesh.vertices = m_Vertexs;
        mesh.RecalculateBounds();
        m_Surface = ComputeSurface();
        m_MeshChanged = true;
    }

    #endregion

    #region Surfaces

    /// <summary>
    /// Surface du mesh en m2 (somme des triangles dans le monde) ; un mesh cache lui-meme n'en a plus
    /// </summary>
    public void GetSurface()
    {
        // activeSelf checks only this object's own flag, not its parents'.
        m_Surface = gameObject.activeSelf ? ComputeSurface() : 0f;
    }

    public void PositionSurface()
    {
        // Also schedules the UV or floor rebuild for the next Update.
        GetSurface();
        update = true;
    }

    private float ComputeSurface()
    {
        if (m_Triangles.Length < 3)
            return 0f;

        // Each triangle's area is half the magnitude of its edge cross product, taken in world
        // space so the object's scale counts; (0,0,0), (2,0,0), (0,0,1) gives 2 × 0.5 = 1.
        Matrix4x4 toWorld = transform.localToWorldMatrix;
        float area = 0f;
        for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
        {
            Vector3 a = toWorld.MultiplyPoint3x4(m_Vertexs[m_Triangles[i]]);
            Vector3 b = toWorld.MultiplyPoint3x4(m_Vertexs[m_Triangles[i + 1]]);
            Vector3 c = toWorld.MultiplyPoint3x4(m_Vertexs[m_Triangles[i + 2]]);
            area += Vector3.Cross(b - a, c - a).magnitude * 0.5f;
        }
        return area;
    }

    private void ApplyUv()
    {
        Mesh mesh = GetMesh();
        if (mesh == null || mesh.vertexCount != m_Vertexs.Length)
            return;

        // Normals are recalculated only when the mesh lacks one per vertex.
        Vector3[] normals = mesh.normals;
        if (normals.Length != m_Vertexs.Length)
        {
            mesh.RecalculateNormals();
            normals = mesh.normals;
        }

        Vector2[] uvs = new Vector2[m_Vertexs.Length];
        // World positions and normals are used, so faces that share a label cube get continuous
        // UVs.
        for (int i = 0; i < m_Vertexs.Length; i++)
            uvs[i] = BoxUv(transform.TransformPoint(m_Vertexs[i]), transform.TransformDirection(normals[i]), m_LabelUvTransform);
        mesh.uv = uvs;
    }

    // Projection sur le cube d'UV de l'etiquette (position, rotation, echelle) selon l'axe de la normale
    private static Vector2 BoxUv(Vector3 world, Vector3 normal, UvTransform uvTransform)
    {
        // Points are moved into cube space by undoing the cube's rotation around _Pos, then
        // divided by its scale; NonZero turns a scale near 0 into 1.
        Quaternion toCube = Quaternion.Inverse(Quaternion.Euler(uvTransform._Rot));
        Vector3 p = toCube * (world - uvTransform._Pos);
        Vector3 n = toCube * normal;
        Vector3 scale = uvTransform._Scl;
        p = new Vector3(p.x / NonZero(scale.x), p.y / NonZero(scale.y), p.z / NonZero(scale.z));

        // The dominant normal axis picks the plane: an x-facing face maps to (z, y), y-facing to
        // (x, z), otherwise (x, y); on ties x wins, then y. For example, n (0.6, 0, 0.8) maps to
        // (x, y).
        if (Mathf.Abs(n.x) >= Mathf.Abs(n.y) && Mathf.Abs(n.x) >= Mathf.Abs(n.z))
            return new Vector2(p.z, p.y);
        if (Mathf.Abs(n.y) >= Mathf.Abs(n.z))
            return new Vector2(p.x, p.z);
        return new Vector2(p.x, p.y);
    }

    private static float NonZero(float value)
    {
        return Mathf.Abs(value) < Epsilon ? 1f : value;
    }

    #endregion

    #region Sols et cloisons autour

    /// <summary>
    /// Trace la normale d'une face verticale de cloison : les sols qu'elle voit devant elle deviennent ses sols adjacents,
    /// une face laterale qui n'en voit aucun est ouverte (donne sur l'exterieur)
    /// </summary>
    public void BeginDrawNormal()
    {
        // Results are reset first, so the method can be called again after walls change.
        m_DirectAdjFloor.Clear();
        isOpenCloison = false;
        if (m_CloisonPart == null || m_CloisonPart.m_CloisonParent == null || CloisonManager.instance == null || m_Triangles.Length < 3)
            return;

        Matrix4x4 toWorld = transform.localToWorldMatrix;
        Vector3[] world = new Vector3[m_Vertexs.Length];
        Vector3 center = Vector3.zero;
        for (int i = 0; i < m_Vertexs.Length; i++)
        {
            world[i] = toWorld.MultiplyPoint3x4(m_Vertexs[i]);
            center += world[i];
        }
        center /= world.Length;

        // The sum of the triangle cross products gives an area-weighted face normal.
        Vector3 normal = Vector3.zero;
        for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            normal += Vector3.Cross(world[m_Triangles[i + 1]] - world[m_Triangles[i]], world[m_Triangles[i + 2]] - world[m_Triangles[i]]);
        if (normal.sqrMagnitude < 1e-12f)
            return;
        normal.Normalize();
        // Faces tilted more than 30° from vertical (top and bottom faces) are skipped and never
        // linked to a floor.
        if (Mathf.Abs(normal.y) > 0.5f)
            return;
        normal.y = 0f;
        normal.Normalize();

        // Une face laterale regarde du cote ou elle est de l'axe de la cloison
        Transform wall = m_CloisonPart.m_CloisonParent.transform;
        // The face's offset from the wall's position is measured along wall.right; a face mostly
        // facing that axis (|dot| > 0.7) is turned to look away from the axis.
        Vector3 lateral = Vector3.Project(center - wall.position, wall.right);
        bool lateralFace = lateral.magnitude > Epsilon && Mathf.Abs(Vector3.Dot(normal, wall.right)) > 0.7f;
        if (lateralFace && Vector3.Dot(normal, lateral) < 0f)
            normal = -normal;

        // The tangent runs horizontally across the face; min and max give the face's extent along
        // it.
        Vector3 tangent = Vector3.Cross(Vector3.up, normal);
        float min = float.MaxValue;
        float max = float.MinValue;
        for (int i = 0; i < world.Length; i++)
        {
            float d = Vector3.Dot(world[i] - center, tangent);
            min = Mathf.Min(min, d);
            max = Mathf.Max(max, d);
        }

        float level = wall.position.y;
        // Three probes sit at 20%, 50% and 80% across the face, 0.05 in front of it; a face
        // spanning -1 to 1 probes at -0.6, 0 and 0.6.
        float[] steps = { 0.2f, 0.5f, 0.8f };
        for (int s = 0; s < steps.Length; s++)
        {
            Vector3 point = center + tangent * Mathf.Lerp(min, max, steps[s]) + normal * NormalDistance;
            MeshUpdater floor = FindFloorAt(point, level);
            // A floor hit by several probes is linked once, on both sides.
            if (floor == null || m_DirectAdjFloor.Contains(floor))
                continue;

            m_DirectAdjFloor.Add(floor);
            if (!floor.m_SuroundedBy.Contains(this))
                floor.m_SuroundedBy.Add(this);
        }

        // Only lateral faces can be open; start and end faces never are.
        isOpenCloison = lateralFace && m_DirectAdjFloor.Count == 0;
    }

    /// <summary>
    /// Parmi les cloisons autour du sol, celle dont le chemin de piece (m_RoomLink) contient le sol avec la surface la plus proche
    /// </summary>
    public void FindMostAccurateMaster()
    {
        if (m_CloisonAround.Count == 0)
            return;

        // Each candidate wall is scored by how far its room polygon's area is from this floor's
        // area, and the lowest score wins.
        Vector3 center = WorldCenter();
        float surface = ComputeSurface();
        CloisonParent best = null;
        float bestScore = float.MaxValue;
        for (int i = 0; i < m_CloisonAround.Count; i++)
        {
            CloisonParent cloison = m_CloisonAround[i];
            if (cloison == null)
                continue;

            List<Vector3> polygon = GetRoomPolygon(cloison);
            // A missing polygon scores 1,000,000 and a centre outside the polygon adds 10,000; a
            // floor of 12 against a polygon of 12.3 with the centre inside scores 0.3.
            float score = 1000000f;
            if (polygon != null)
            {
                score = Mathf.Abs(Mathf.Abs(SignedArea(polygon)) - surface);
                if (!PointInPolygon(center, polygon))
                    score += 10000f;
            }
            // a egalite, une cloison fixe plutot qu'une cloison supprimable
            if (cloison.m_UserData != null && (cloison.m_UserData.deletable || cloison.m_UserData.editable))
                score += 0.01f;

            // The strict comparison keeps the earlier wall on an exact tie.
            if (score < bestScore)
            {
                bestScore = score;
                best = cloison;
            }
        }

        m_CloisonMaster = best;
        if (best != null)
        {
            // This sets m_IsMaster and registers the master; a previously chosen master is not
            // cleared here.
            best.m_IsMaster = true;
            if (CloisonManager.instance != null && !CloisonManager.instance.m_CloisonMasterList.Contains(best))
                CloisonManager.instance.m_CloisonMasterList.Add(best);
        }
    }

    /// <summary>
    /// La piece de ce sol a encore une porte (ou une cloison supprimee) dans une cloison qui la borde
    /// </summary>
    public bool CheckDoor()
    {
        // A hidden floor, or one with no walls around it, counts as having a door.
        if (!gameObject.activeSelf || m_CloisonAround.Count == 0)
            return true;

        for (int i = 0; i < m_CloisonAround.Count; i++)
        {
            CloisonParent cloison = m_CloisonAround[i];
            if (cloison == null)
                continue;
            // A deleted wall counts as an opening.
            if (cloison.m_CloisonType == CloisonType.Delete)
                return true;

            for (int p = 0; p < cloison.m_CloisonPartList.Count; p++)
            {
                CloisonPart part = cloison.m_CloisonPartList[p];
                if (part == null || part.m_Type != PartType.Porte || part.m_IsDeleted)
                    continue;

                // A door part counts if any of its faces sees this floor, or if none of its faces
                // sees any floor at all.
                bool seen = false;
                bool seesThis = false;
                for (int m = 0; m < part.m_SubMesh.Count; m++)
                {
                    if (part.m_SubMesh[m] == null || part.m_SubMesh[m].m_DirectAdjFloor.Count == 0)
                        continue;
                    seen = true;
                    seesThis |= part.m_SubMesh[m].m_DirectAdjFloor.Contains(this);
                }
                if (seesThis || !seen)
                    return true;
            }
        }
        // False only when every live door around the floor is seen from other floors only.
        return false;
    }

    private void UpdateFloor()
    {
        if (m_CloisonMaster == null)
            return;

        List<Vector3> polygon = GetRoomPolygon(m_CloisonMaster);
        // The rebuild is skipped when the outline moved less than 1e-5 per point (squared distance
        // 1e-10) and the offset is unchanged.
        if (polygon == null || (heightZFighting == m_LastZFighting && SamePolygon(polygon, m_LastPolygon)))
            return;

        List<int> triangles = Triangulate(polygon);
        Mesh mesh = GetMesh();
        if (triangles == null || mesh == null)
            return;

        // The outline points lie at y 0 (from Unflat), so they are lifted to the floor's world
        // height before being converted to local space.
        float worldHeight = transform.TransformPoint(new Vector3(0f, m_FloorHeight, 0f)).y;
        Vector3[] vertices = new Vector3[polygon.Count];
        Vector3[] normals = new Vector3[polygon.Count];
        Vector2[] uvs = new Vector2[polygon.Count];
        for (int i = 0; i < polygon.Count; i++)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(polygon[i].x, worldHeight, polygon[i].z));
            // un leger decalage par sol contre le z-fighting des sols qui se recouvrent
            local.y = m_FloorHeight + heightZFighting * ZFightingStep;
            vertices[i] = local;
            normals[i] = Vector3.up;
            // UVs come from the label cube when it is set, or else from the world x and z.
            uvs[i] = m_LabelUvTransform._Set ? BoxUv(polygon[i], Vector3.up, m_LabelUvTransform) : new Vector2(polygon[i].x, polygon[i].z);
        }

        // faces vers le haut
        int[] tris = triangles.ToArray();
        // Each triangle whose local normal points down has two indices swapped, so every triangle
        // faces +y.
        for (int i = 0; i + 2 < tris.Length; i += 3)
        {
            if (Vector3.Cross(vertices[tris[i + 1]] - vertices[tris[i]], vertices[tris[i + 2]] - vertices[tris[i]]).y < 0f)
            {
                int swap = tris[i + 1];
                tris[i + 1] = tris[i + 2];
                tris[i + 2] = swap;
            }
        }

        // The mesh is cleared first because the new vertex count can differ from the old one.
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.triangles = tris;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.RecalculateBounds();

        // The caches are updated so that ComputeSurface and ContainsPoint see the new shape.
        m_Vertexs = vertices;
        m_Triangles = tris;
        m_Surface = gameObject.activeSelf ? ComputeSurface() : 0f;
        m_MeshChanged = true;
        m_LastPolygon = polygon;
        m_LastZFighting = heightZFighting;
    }

    /// <summary>
    /// Contour du sol de la piece faite par le chemin de cloisons de master : chaque cloison du chemin est decalee
    /// de sa demi-epaisseur vers l'interieur et les coins sont les intersections de deux cloisons qui se suivent
    /// </summary>
    private static List<Vector3> GetRoomPolygon(CloisonParent master)
    {
        // The path must have at least three links to close a room.
        List<CloisonParent.LinkCloison> path = master.m_RoomLink;
        if (path == null || path.Count < 3)
            return null;

        int count = path.Count;
        Vector2[] entry = new Vector2[count];
        Vector2[] direction = new Vector2[count];
        float[] thickness = new float[count];
        for (int i = 0; i < count; i++)
        {
            // Each link gives the wall's entry point (its start or end, in world space) and a
            // direction pointing away from that end; any unusable link aborts the outline.
            CloisonParent wall = path[i]._Linked;
            if (wall == null || wall.m_StartPart == null || wall.m_EndPart == null || path[i]._By == CloisonParent.LinkCloison.LinkedBy.None)
                return null;

            Vector3 start = wall.transform.TransformPoint(wall.m_StartPart.m_Start);
            Vector3 end = wall.transform.TransformPoint(wall.m_EndPart.m_End);
            Vector3 forward = wall.transform.forward;
            bool fromStart = path[i]._By == CloisonParent.LinkCloison.LinkedBy.Start;
            entry[i] = Flat(fromStart ? start : end);
            direction[i] = Flat(fromStart ? forward : -forward).normalized;
            thickness[i] = wall.m_Thickness;
            if (direction[i] == Vector2.zero)
                return null;
        }

        // The shoelace sum over entry points gives the path's winding; its sign decides which side
        // is the inside.
        float orientation = 0f;
        for (int i = 0; i < count; i++)
            orientation += Cross(entry[i], entry[(i + 1) % count]);
        if (Mathf.Abs(orientation) < Epsilon)
            return null;

        // Ligne de chaque cloison decalee vers l'interieur de la piece
        Vector2[] point = new Vector2[count];
        // Each line is shifted by half its wall's thickness toward the inside; direction (1,0)
        // with a positive winding and thickness 0.1 moves 0.05 along (0,1).
        for (int i = 0; i < count; i++)
        {
            Vector2 inside = orientation > 0f ? new Vector2(-direction[i].y, direction[i].x) : new Vector2(direction[i].y, -direction[i].x);
            point[i] = entry[i] + inside * (thickness[i] / 2f);
        }

        // The bounding box of the entry points, widened by 1 on each side, rejects corners thrown
        // far away by nearly parallel walls.
        Vector2 min = entry[0];
        Vector2 max = entry[0];
        for (int i = 1; i < count; i++)
        {
            min = Vector2.Min(min, entry[i]);
            max = Vector2.Max(max, entry[i]);
        }
        min -= Vector2.one;
        max += Vector2.one;

        List<Vector3> polygon = new List<Vector3>();
        for (int i = 0; i < count; i++)
        {
            int previous = (i + count - 1) % count;
            // The denominator is the sine of the angle between consecutive walls; below 0.05,
            // about 2.9°, they are treated as aligned.
            float denominator = Cross(direction[previous], direction[i]);
            if (Mathf.Abs(denominator) < 0.05f)
            {
                // cloisons alignees : pas de coin, ou un ressaut si leurs faces ne sont pas dans le prolongement
                if (Mathf.Abs(Cross(point[i] - point[previous], direction[previous])) < 0.002f)
                    continue;
                // Aligned walls whose lines are apart produce a step: entry[i] is projected onto
                // each of the two lines.
                polygon.Add(Unflat(point[previous] + direction[previous] * Vector2.Dot(entry[i] - point[previous], direction[previous])));
                polygon.Add(Unflat(point[i] + direction[i] * Vector2.Dot(entry[i] - point[i], direction[i])));
                continue;
            }

            // The corner is the intersection of the previous wall's shifted line with the current
            // one.
            Vector2 corner = point[previous] + direction[previous] * (Cross(point[i] - point[previous], direction[i]) / denominator);
            if (corner.x < min.x || corner.y < min.y || corner.x > max.x || corner.y > max.y)
                return null;
            polygon.Add(Unflat(corner));
        }

        // A result with fewer than three points, almost no area, or a winding opposite to the path
        // is rejected.
        if (polygon.Count < 3 || Mathf.Abs(SignedArea(polygon)) < 0.01f || SignedArea(polygon) * orientation < 0f)
            return null;
        return polygon;
    }

    private static MeshUpdater FindFloorAt(Vector3 point, float level)
    {
        MeshUpdater found = null;
        // Only floors within 0.3 of the given level are accepted, and the closest in height wins;
        // because of <=, a later floor with an equal gap replaces an earlier one.
        float best = 0.3f;
        List<MeshUpdater> floors = CloisonManager.instance.m_SolList;
        for (int i = 0; i < floors.Count; i++)
        {
            MeshUpdater floor = floors[i];
            if (floor == null || !floor.gameObject.activeSelf)
                continue;

            float gap = Mathf.Abs(floor.transform.TransformPoint(new Vector3(0f, floor.m_FloorHeight, 0f)).y - level);
            if (gap <= best && floor.ContainsPoint(point))
            {
                best = gap;
                found = floor;
            }
        }
        return found;
    }

    private bool ContainsPoint(Vector3 world)
    {
        // The test uses the floor's local x and z against each triangle and ignores height.
        Vector3 local = transform.InverseTransformPoint(world);
        Vector2 p = new Vector2(local.x, local.z);
        for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
        {
            if (PointInTriangle(p, Flat(m_Vertexs[m_Triangles[i]]), Flat(m_Vertexs[m_Triangles[i + 1]]), Flat(m_Vertexs[m_Triangles[i + 2]])))
                return true;
        }
        return false;
    }

    private Vector3 WorldCenter()
    {
        Vector3 center = Vector3.zero;
        for (int i = 0; i < m_Vertexs.Length; i++)
            center += transform.TransformPoint(m_Vertexs[i]);
        // With no vertices, the object's own position stands in as the centre.
        return m_Vertexs.Length > 0 ? center / m_Vertexs.Length : transform.position;
    }

    #endregion

    #region Collisions

    /// <summary>
    /// Une face visible d'une partie principale ou secondaire, non degeneree, recoit une boite de collision
    /// </summary>
    public bool IsCollisionEllegible()
    {
        // Bottom faces, inactive faces, plinths and faience are never eligible.
        if (m_CloisonPart == null || !gameObject.activeInHierarchy || m_Side == PartSide.Bottom)
            return false;
        if (m_CloisonPart.m_Type == PartType.Plinthe || m_CloisonPart.m_Type == PartType.Faience)
            return false;

        Mesh mesh = GetMesh();
        if (mesh == null)
            return false;
        Vector3 size = mesh.bounds.size;
        // At least two bounds extents must exceed 0.001, so a flat face qualifies but a line does
        // not; a size of (0, 2.5, 3) counts 2.
        int dimensions = (size.x > 0.001f ? 1 : 0) + (size.y > 0.001f ? 1 : 0) + (size.z > 0.001f ? 1 : 0);
        return dimensions >= 2;
    }

    private void RefreshCollider()
    {
        Mesh mesh = GetMesh();
        MeshCollider meshCollider = GetComponent<MeshCollider>();
        if (meshCollider != null)
        {
            // Setting null and then the mesh again makes the collider take the edited vertices.
            meshCollider.sharedMesh = null;
            meshCollider.sharedMesh = mesh;
        }
        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null)
            FitBox(box);
    }

    private void FitBox(BoxCollider box)
    {
        Mesh mesh = GetMesh();
        if (mesh == null)
            return;
        // The box copies the mesh's local bounds.
        box.center = mesh.bounds.center;
        box.size = mesh.bounds.size;
    }

    #endregion

    #region Jonctions et etiquettes

    /// <summary>
    /// Face d'une jonction (cloison clonee) : prend le materiau de la face d'origine et rejoint ses etiquettes
    /// </summary>
    public void CheckRealMaterial()
    {
        // The original face is the face with the same object name in the wall this clone was made
        // from.
        MeshUpdater original = GetOriginalFace();
        if (original == null)
            return;

        Renderer renderer = GetComponent<Renderer>();
        Renderer originalRenderer = original.GetComponent<Renderer>();
        if (renderer != null && originalRenderer != null)
            renderer.sharedMaterial = originalRenderer.sharedMaterial;

        // The original's label cube is copied, and the update flag reprojects the UVs next frame.
        m_LabelUvTransform = original.m_LabelUvTransform;
        update = true;

        if (MIVATIXManager.instance == null)
            return;
        List<LabelComponent> labels = MIVATIXManager.instance.m_LabelMaterialList;
        // Each label is asked to take the junction; the last label that accepts it is kept in
        // m_Label.
        for (int i = 0; i < labels.Count; i++)
        {
            if (labels[i] != null && labels[i].TryToAddJonction(original.gameObject, gameObject))
                m_Label = labels[i];
        }
    }

    /// <summary>
    /// Face d'une jonction qui disparait : retiree des etiquettes qui la comptaient
    /// </summary>
    public void CheckIfJonctionIsInLabel()
    {
        // Acts only on faces of cloned walls; every label is asked to drop this face.
        if (m_CloisonPart == null || m_CloisonPart.m_CloisonParent == null || !m_CloisonPart.m_CloisonParent.cloned)
            return;
        if (MIVATIXManager.instance == null)
            return;

        List<LabelComponent> labels = MIVATIXManager.instance.m_LabelMaterialList;
        for (int i = 0; i < labels.Count; i++)
        {
            if (labels[i] != null)
                labels[i].DeleteJonction(gameObject);
        }
        m_Label = null;
    }

    private MeshUpdater GetOriginalFace()
    {
        if (m_CloisonPart == null || m_CloisonPart.m_CloisonParent == null || m_CloisonPart.m_CloisonParent.whoCreatedMe == null)
            return null;

        // The first submesh with a matching name wins.
        List<CloisonPart> parts = m_CloisonPart.m_CloisonParent.whoCreatedMe.m_CloisonPartList;
        for (int p = 0; p < parts.Count; p++)
        {
            if (parts[p] == null)
                continue;
            for (int m = 0; m < parts[p].m_SubMesh.Count; m++)
            {
                if (parts[p].m_SubMesh[m] != null && parts[p].m_SubMesh[m].gameObject.name == gameObject.name)
                    return parts[p].m_SubMesh[m];
            }
        }
        return null;
    }

    #endregion

    #region Outils

    private Mesh GetMesh()
    {
        return m_Filter != null ? m_Filter.sharedMesh : null;
    }

    private PartSide GetSideFromName()
    {
        // The name is wrapped in underscores so tokens match at either end; "Face_Top" becomes
        // "_face_top_". Tests run in order, so a name with both top and left returns Top.
        string name = "_" + gameObject.name.ToLower() + "_";
        if (name.Contains("_top_"))
            return PartSide.Top;
        if (name.Contains("_bottom_"))
            return PartSide.Bottom;
        if (name.Contains("_left_"))
            return PartSide.Left;
        if (name.Contains("_right_"))
            return PartSide.Right;
        if (name.Contains("_start_"))
            return PartSide.Start;
        if (name.Contains("_end_"))
            return PartSide.End;
        // A floor needs the "sol" token, no "etage_courant", and a parent that is not a wall node.
        if (name.Contains("_sol_") && !name.Contains("etage_courant") && (transform.parent == null || !IsCloisonNode(transform.parent.name)))
            return PartSide.Floor;
        return PartSide.None;
    }

    private static bool IsCloisonNode(string name)
    {
        // The leading underscore lets a name that starts with a token match; "mur_MExt2" becomes
        // "_mur_mext2", which contains "_mext".
        string lower = "_" + name.ToLower();
        return lower.Contains("_mint") || lower.Contains("_mext") || lower.Contains("_mpeinture") || lower.Contains("_mgaine") || lower.Contains("_mcaisson");
    }

    private static Vector2 Flat(Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    private static Vector3 Unflat(Vector2 v)
    {
        return new Vector3(v.x, 0f, v.y);
    }

    private static float Cross(Vector2 a, Vector2 b)
    {
        // The z component of the 3D cross product; positive when b turns counterclockwise from a.
        return a.x * b.y - a.y * b.x;
    }

    private static float SignedArea(List<Vector3> polygon)
    {
        // Shoelace formula on x and z; the square (0,0), (1,0), (1,1), (0,1) gives +1.
        float area = 0f;
        for (int i = 0; i < polygon.Count; i++)
            area += Cross(Flat(polygon[i]), Flat(polygon[(i + 1) % polygon.Count]));
        return area / 2f;
    }

    private static bool PointInPolygon(Vector3 point, List<Vector3> polygon)
    {
        // Casts a ray toward +x in the x, z plane; each edge it crosses flips the result.
        bool inside = false;
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            Vector3 a = polygon[i];
            Vector3 b = polygon[j];
            if ((a.z > point.z) != (b.z > point.z) && point.x < (b.x - a.x) * (point.z - a.z) / (b.z - a.z) + a.x)
                inside = !inside;
        }
        return inside;
    }

    private static bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
    {
        // A point on an edge gives a zero, which is neither sign, so it counts as inside.
        float d1 = Cross(b - a, p - a);
        float d2 = Cross(c - b, p - b);
        float d3 = Cross(a - c, p - c);
        bool negative = d1 < 0f || d2 < 0f || d3 < 0f;
        bool positive = d1 > 0f || d2 > 0f || d3 > 0f;
        return !(negative && positive);
    }

    private static bool SamePolygon(List<Vector3> a, List<Vector3> b)
    {
        // A null on either side counts as different, so the first floor rebuild always proceeds.
        if (a == null || b == null || a.Count != b.Count)
            return false;
        for (int i = 0; i < a.Count; i++)
        {
            if ((a[i] - b[i]).sqrMagnitude > 1e-10f)
                return false;
        }
        return true;
    }

    // Decoupe en oreilles d'un contour simple (plan x, z)
    private static List<int> Triangulate(List<Vector3> polygon)
    {
        List<int> indices = new List<int>();
        for (int i = 0; i < polygon.Count; i++)
            indices.Add(i);

        // The ear test below uses the outline's winding sign, so both windings are handled.
        float orientation = Mathf.Sign(SignedArea(polygon));
        List<int> result = new List<int>();
        while (indices.Count > 3)
        {
            bool clipped = false;
            for (int i = 0; i < indices.Count && !clipped; i++)
            {
                int a = indices[(i + indices.Count - 1) % indices.Count];
                int b = indices[i];
                int c = indices[(i + 1) % indices.Count];
                Vector2 pa = Flat(polygon[a]);
                Vector2 pb = Flat(polygon[b]);
                Vector2 pc = Flat(polygon[c]);
                // Only a convex vertex, turning the same way as the outline, can be an ear tip.
                if (Cross(pb - pa, pc - pb) * orientation <= 1e-9f)
                    continue;

                bool empty = true;
                // The ear is rejected if any other remaining vertex lies inside or on it.
                for (int j = 0; j < indices.Count && empty; j++)
                {
                    int k = indices[j];
                    if (k != a && k != b && k != c && PointInTriangle(Flat(polygon[k]), pa, pb, pc))
                        empty = false;
                }
                if (!empty)
                    continue;

                result.Add(a);
                result.Add(b);
                result.Add(c);
                // The ear tip is removed and the scan starts again over the shorter list.
                indices.RemoveAt(i);
                clipped = true;
            }

            if (!clipped)
            {
                // un sommet aligne avec ses voisins ne porte pas de triangle
                int flat = -1;
                for (int i = 0; i < indices.Count && flat < 0; i++)
                {
                    Vector2 pa = Flat(polygon[indices[(i + indices.Count - 1) % indices.Count]]);
                    Vector2 pb = Flat(polygon[indices[i]]);
                    Vector2 pc = Flat(polygon[indices[(i + 1) % indices.Count]]);
                    if (Mathf.Abs(Cross(pb - pa, pc - pb)) <= 1e-9f)
                        flat = i;
                }
                // No ear and no collinear vertex means the outline cannot be split, and null
                // leaves the floor mesh as it was.
                if (flat < 0)
                    return null;
                indices.RemoveAt(flat);
            }
        }

        // The last three indices form the final triangle.
        if (indices.Count == 3)
        {
            result.Add(indices[0]);
            result.Add(indices[1]);
            result.Add(indices[2]);
        }
        return result.Count > 0 ? result : null;
    }

    #endregion
}
