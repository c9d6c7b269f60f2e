/*
 * Contains an orientation value type and a base class that exports a floor plan as SVG. Spherical
 * stores two angles in degrees with a per-axis radius and a field of view; it converts to and from
 * Cartesian vectors and interpolates between two instances. In ExportPlan, GeneratePlan takes the
 * current apartment and all MeshFilters from LoadFile's object, inactive ones included.
 * ApartmentSettings then derives the bounds, centre and scale, and only after that does the
 * overridable CreatePlan run, drawing with WorldToPlan and the lookup helpers. The
 * modification-detail methods scan MIVATIXManager for entries tied to a furniture, door or
 * partition and return their numbers and colours, queuing one annex line per modification.
 * CreateAnnexe then lays those lines out as SVG text.
 */
using UnityEngine;
using System.Text.RegularExpressions;


namespace elronor
{
    /// <summary>
    /// Angles are in degrees: theta turns in the x/z plane from +x toward +z, and phi is the
    /// elevation toward +y. radius holds one length per axis, so Cartesian can stretch the sphere
    /// into an ellipsoid, and the float overloads of Set write the same value into all three
    /// components.
    /// </summary>
    [System.Serializable]
    public class Spherical
    {
        public Vector3 radius = new Vector3(10, 10, 10);
        public float phi;
        public float theta;
        public float fov = 60F;
        public float distance;

        /// <summary>
        /// Reused buffer for the Cartesian getter. Vector3 is a struct, so callers receive a copy,
        /// not this field.
        /// </summary>
        private Vector3 cartesian;

        /// <summary>
        /// Copies radius, phi, theta and fov from another instance. distance keeps its current
        /// value.
        /// </summary>
        public void Set(Spherical _spherical)
        {
            Set(_spherical.radius, _spherical.phi, _spherical.theta, _spherical.fov);
        }

        /// <summary>
        /// The three-angle overloads leave fov untouched, and the four-argument overloads also set
        /// it.
        /// </summary>
        public void Set(float _radius, float _phi, float _theta)
        {
            radius.Set(_radius, _radius, _radius);
            phi = _phi;
            theta = _theta;
        }

        public void Set(float _radius, float _phi, float _theta, float _fov)
        {
            radius.Set(_radius, _radius, _radius);
            phi = _phi;
            theta = _theta;
            fov = _fov;
        }

        public void Set(Vector3 _radius, float _phi, float _theta)
        {
            radius = _radius;
            phi = _phi;
            theta = _theta;
        }

        public void Set(Vector3 _radius, float _phi, float _theta, float _fov)
        {
            radius = _radius;
            phi = _phi;
            theta = _theta;
            fov = _fov;
        }

        /// <summary>
        /// Converts a Cartesian vector into angles. An x of zero is nudged to Mathf.Epsilon so s.z
        /// / s.x never divides by zero. Atan only covers -90 to 90 degrees, so the 180 added for
        /// negative x moves those vectors into the opposite half, giving theta in -90 to 270.
        /// Example: (-1, 0, 1) gives Atan(-1) = -45, plus 180 = 135, with r = 1.414 and phi = 0.
        /// </summary>
        public void Set(Vector3 s)
        {
            if (s.x == 0) s.x = Mathf.Epsilon;

            var r = s.magnitude;
            radius.Set(r, r, r);
            // 57.29578 converts radians to degrees.
            theta = Mathf.Atan(s.z / s.x) * 57.29578F;
            if (s.x < 0) theta += 180.0F;
            // phi is the elevation, Asin(y / r), which lies in -90 to 90 degrees.
            phi = Mathf.Asin(s.y / r) * 57.29578F;
        }

        /// <summary>
        /// Same conversion as Set(Vector3), but the result goes into a new instance and this one is
        /// left unchanged. The returned instance keeps the default fov of 60.
        /// </summary>
        public Spherical Get(Vector3 s)
        {
            Spherical spher = new Spherical();
            if (s.x == 0) s.x = Mathf.Epsilon;
            var r = s.magnitude;
            spher.radius.Set(r, r, r);
            spher.theta = Mathf.Atan(s.z / s.x) * 57.29578F;
            if (s.x < 0) spher.theta += 180.0F;
            spher.phi = Mathf.Asin(s.y / r) * 57.29578F;
            return spher;
        }

        /// <summary>
        /// Inverse of Set(Vector3): 0.017453292 turns degrees into radians, and each axis is scaled
        /// by its own radius component. Example: phi 0, theta 135 and radius (1.414, 1.414, 1.414)
        /// give about (-1, 0, 1), the vector from the Set example.
        /// </summary>
        public Vector3 Cartesian
        {
            get
            {
                float theta = this.theta * 0.017453292F;
                float cos = Mathf.Cos(phi * 0.017453292F);

                cartesian.Set(
                radius.x * cos * Mathf.Cos(theta),
                radius.y * Mathf.Sin(phi * 0.017453292F),
                radius.z * cos * Mathf.Sin(theta));
                return cartesian;
            }
        }

        /// <summary>
        /// Returns the angle in degrees, 0 to 180, between the two Cartesian vectors. Vector3.Angle
        /// compares directions only, so radius matters only when its components differ.
        /// </summary>
        public float Angle(Spherical s)
        {
            Vector3 v = Cartesian;
            Vector3 v2 = s.Cartesian;
            return Vector3.Angle(v, v2);
        }

        /// <summary>
        /// Returns false only when both phi and theta lie strictly between -Mathf.Epsilon and
        /// Mathf.Epsilon, which means both are zero. radius and fov are not checked.
        /// </summary>
        public bool IsMoving()
        {
            if (phi > -Mathf.Epsilon && phi < Mathf.Epsilon && theta > -Mathf.Epsilon && theta < Mathf.Epsilon)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Interpolates each field on its own with Unity's clamped Lerp, so a t outside 0 to 1 acts
        /// as 0 or 1. Angles follow the numeric difference, not the shorter arc: theta from 350 to
        /// 10 at t = 0.5 gives 180. distance is not carried over.
        /// </summary>
        public static Spherical Lerp(Spherical s1, Spherical s2, float t)
        {
            Spherical spher = new Spherical();
            spher.Set(Vector3.Lerp(s1.radius, s2.radius, t), Mathf.Lerp(s1.phi, s2.phi, t), Mathf.Lerp(s1.theta, s2.theta, t), Mathf.Lerp(s1.fov, s2.fov, t));
            return spher;
        }

    }

    /// <summary>
    /// Subclasses override CreatePlan to do the drawing. The protected fields carry state between
    /// GeneratePlan, the helpers and the annex builder, so one instance keeps adding to annexeLists
    /// and currentListingSVG across calls.
    /// </summary>
    public class ExportPlan
    {
        //Current and complete apartment path
        protected string apartmentPath;
        //Current apartment
        protected Appartement apartment;
        //Xmin
        protected float xmin;
        //Xmax
        protected float xmax;
        //Ymin
        protected float ymin;
        //Ymax
        protected float ymax;
        //Needed width for the drawing
        protected float neededWidth;
        //Needed height for the drawing
        protected float neededHeight;
        //Plan scale
        protected float planScale;
        //Base stroke width
        protected readonly float strokeWidth = 0.3f;

        /* COLORS */

        //Current elements color
        protected Color currentColor;
        //Basic color (ex: common walls)
        protected Color cBase = new Color(0f, 0f, 0f);
        //Door color
        protected Color cDoor = new Color(0.584f, 0.584f, 0.5843f);
        //Wall/ceiling color
        protected Color cWall = new Color(0.4588235f, 0.4588235f, 0.4588235f);
        //Add modification color
        protected Color cAdd = new Color(0f, 0.70196f, 0.23529f);
        //Delete modification color
        protected Color cDelete = new Color(1f, 0.3078f, 0.30196f);
        //Modification modification color (ex: move a wall)
        protected Color cMod = new Color(1f, 0.5f, 0f);

        /* CENTER COORDINATES */

        //Apartment center
        protected Vector2 aptCenter = Vector2.zero;
        //Draw center
        protected Vector2 drawCenter = new Vector2(508f, 422f);

        /* NUMBERS */

        //Current loop index
        protected int currentLoopIndex = 0;
        //Number of object inside the list
        protected int numberObject = 0;

        //List of modification numbers
        protected System.Collections.Generic.List<int> modifCount = new System.Collections.Generic.List<int>();
        //List of colors
        protected System.Collections.Generic.List<Color> currentsColors = new System.Collections.Generic.List<Color>();
        //Should we hide numbers
        protected bool hideNumber = false;

        //Annexe elements

        //Current listing width
        protected int currentLisitingWidth = 0;
        //Current listing height
        protected int currentListingHeight = 0;
        //Annexe listing initial width
        protected int initialListingWidth = 40;
        //Annexe listing initial height
        protected int initialListingHeight = 20;
        //Current listing SVG string
        protected string currentListingSVG = "";
        //Annexe list
        protected System.Collections.Generic.List<AnnexeList> annexeLists = new System.Collections.Generic.List<AnnexeList>();
        //Detailed modifications numbers list
        protected System.Collections.Generic.List<ModificationNumber> modificationNumberList = new System.Collections.Generic.List<ModificationNumber>();

        //Plan generation
        public virtual void GeneratePlan()
        {
            // The apartment data and the meshes both come from the LoadFile singleton. Because
            // GetComponentsInChildren(true) includes inactive children, hidden meshes still count
            // toward the bounds.
            this.apartment = LoadFile.instance.m_CurrentAppart;
            this.apartmentPath = LoadFile.instance.m_AppartPath;
            MeshFilter[] meshFilters = LoadFile.instance.gameObject.GetComponentsInChildren<MeshFilter>(true);
            //First we calculate apartment values (ex : width, height)
            this.ApartmentSettings(meshFilters);
            // ApartmentSettings leaves planScale at 0 when the apartment exceeds its largest size
            // bracket. Returning here keeps CreatePlan, and with it WorldToPlan's division by
            // planScale, from running.
            if (planScale == 0)
            {
                Debug.Log("Apartment too big");
                return;
            }
            //We begin to draw the apartment
            this.CreatePlan(meshFilters);
        }

        protected virtual void CreatePlan(MeshFilter[] meshFilters)
        {

        }

        /// <summary>
        /// Computes the horizontal bounding box of every vertex in world space, using world z as
        /// the plan's y axis, then derives the centre and a plan scale. It must run before
        /// WorldToPlan, which reads aptCenter and planScale.
        /// </summary>
        private void ApartmentSettings(MeshFilter[] meshFilters)
        {
            // Seeds the bounds with the opposite extremes, so the first vertex replaces both min
            // and max.
            xmin = float.MaxValue;
            xmax = float.MinValue;
            ymin = float.MaxValue;
            ymax = float.MinValue;
            //We loop each game object
            foreach (MeshFilter meshFilter in meshFilters)
            {
                //We loop each vertex of the mesh
                foreach (var vertex in meshFilter.mesh.vertices)
                {
                    Vector3 transformedVertex = meshFilter.transform.TransformPoint(vertex);
                    if (transformedVertex.x < xmin) xmin = transformedVertex.x;
                    if (transformedVertex.x > xmax) xmax = transformedVertex.x;
                    if (transformedVertex.z < ymin) ymin = transformedVertex.z;
                    if (transformedVertex.z > ymax) ymax = transformedVertex.z;
                }
            }
            //We calculate needed values
            neededWidth = (xmax - xmin) * 100;
            // Extents are multiplied by 100 before being compared against the size brackets below.
            neededHeight = (ymax - ymin) * 100;
            // aptCenter is the midpoint of the box, and WorldToPlan maps this point onto
            // drawCenter.
            aptCenter.x = xmin + (xmax - xmin) / 2;
            aptCenter.y = ymin + (ymax - ymin) / 2;
            Debug.Log(drawCenter);
            //We calculate the scale based on the apartment size
            planScale = 0;
            // The first bracket whose width and height limits both hold sets the scale. Example:
            // extents of 16 by 10 become 1600 by 1000; width fails the 1500 limit, then both pass
            // 2250 and 1875, so planScale is 75. A width of 6000 or more, or a height of 5000 or
            // more, keeps planScale at 0.
            if (neededWidth < 1500 && neededHeight < 1250) planScale = 50;
            else if (neededWidth < 2250 && neededHeight < 1875) planScale = 75;
            else if (neededWidth < 3000 && neededHeight < 2500) planScale = 100;
            else if (neededWidth < 6000 && neededHeight < 5000) planScale = 200;
            else Debug.Log("Apartment too big");
        }

        /// <summary>
        /// Projects a world position onto the plan using x and z only; y is dropped.
        /// </summary>
        protected Vector2 WorldToPlan(Vector3 worldPos)
        {
            return WorldToPlan(worldPos.x, worldPos.z);
        }

        protected Vector2 WorldToPlan(float x, float y)
        {
            // x is mirrored because it is subtracted from drawCenter.x, while y is added. Each
            // world unit becomes 2836 / planScale plan units. Example: planScale 50 gives 56.72,
            // so a point 1 unit past aptCenter on x lands at 508 - 56.72 = 451.28.
            return new Vector2(drawCenter.x - ((x - aptCenter.x) * 2836 / planScale), drawCenter.y + ((y - aptCenter.y) * 2836 / planScale));
        }

        protected bool Contain(MeshFilter mf, string str)
        {
            // Case-insensitive substring test on the mesh's GameObject name.
            return mf.gameObject.name.ToLower().Contains(str.ToLower());
        }

        protected bool HasParent(MeshFilter mf, string str)
        {
            // Tests the grandparent's name, so the mesh must sit at least two levels below another
            // transform.
            return mf.transform.parent.parent.name.ToLower().Contains(str.ToLower());
        }

        protected bool HasInParent(MeshFilter mf, string str)
        {
            // Scans the direct children of the grandparent, meaning the mesh's parent and that
            // parent's siblings, for a case-insensitive name match.
            foreach (Transform child in mf.transform.parent.parent)
            {
                if (child.name.ToLower().Contains(str.ToLower()))
                    return true;
            }
            return false;
        }

        protected System.Collections.Generic.List<Vector3> WorldVertices(MeshFilter mf)
        {
            // Returns each distinct world-space vertex position in first-seen order. List.Contains
            // compares with Vector3.Equals, so only exactly equal positions collapse, and because
            // the check is linear the cost grows with the square of the vertex count.
            Mesh mesh = mf.mesh;
            System.Collections.Generic.List<Vector3> vertices = new System.Collections.Generic.List<Vector3>();
            //We get all mesh vertices
            for (int j = 0; j < mesh.vertices.Length; j++)
            {
                //We use the local to world coordinate matrix
                Vector3 vertex = mf.transform.TransformPoint(mesh.vertices[j]);
                //If not already stored we store it
                if (!vertices.Contains(vertex)) vertices.Add(vertex);
            }
            return vertices;
        }

        protected Vector2 GetFurnitureSize(FurnitureBehaviour f)
        {
            //We set them straight to recalculate the vertices location
            Quaternion tempRot = f.gameObject.transform.rotation;
            // Rotation is reset to identity so the world-space bounds measure the unrotated
            // footprint; position and scale still apply. Both return paths restore the saved
            // rotation.
            f.gameObject.transform.rotation = Quaternion.identity;
            // Without the true argument, only active child meshes are measured.
            MeshFilter[] meshFilters = f.gameObject.GetComponentsInChildren<MeshFilter>();
            if (meshFilters == null || meshFilters.Length == 0)
            {
                Debug.LogError("No mesh in the furniture : " + f.gameObject.name);
                f.gameObject.transform.rotation = tempRot;
                return Vector2.zero;
            }
            // Bounds are seeded from the first vertex of the first mesh, then widened by every
            // vertex of every mesh.
            var vertices = WorldVertices(meshFilters[0]);
            float minX = vertices[0].x;
            float maxX = vertices[0].x;
            float minZ = vertices[0].z;
            float maxZ = vertices[0].z;
            foreach (MeshFilter meshFilter in meshFilters)
            {
                foreach (Vector3 v in WorldVertices(meshFilter))
                {
                    if (v.x < minX)
                    {
                        minX = v.x;
                    }
                    else if (v.x > maxX)
                    {
                        maxX = v.x;
                    }
                    if (v.z < minZ)
                    {
                        minZ = v.z;
                    }
                    else if (v.z > maxZ)
                    {
                        maxZ = v.z;
                    }
                }
            }
            // Width is along x and depth along z. Example: a footprint spanning x -0.4 to 0.4 and
            // z -0.3 to 0.3 gives (0.8, 0.6).
            Vector2 retVal = new Vector2(maxX - minX, maxZ - minZ);
            f.gameObject.transform.rotation = tempRot;
            return retVal;
        }

        protected FurnitureBehaviour GetClosestFurniture(Vector3 center)
        {
            FurnitureBehaviour closestF = null;
            // Only furniture strictly closer than 0.5 world units qualifies, measured in 3D
            // including height. With nothing in range the result is null, and on equal distances
            // the earlier entry wins.
            float distMin = 0.5f;
            for (int fIndex = 0; fIndex < ObjectManager.instance.m_ObjectsInfo.Count; ++fIndex)
            {
                FurnitureBehaviour f = ObjectManager.instance.m_ObjectsInfo[fIndex];
                // Entries in ObjectManager's list may be null or may have lost their GameObject,
                // so such entries are skipped.
                if (f == null || f.gameObject == null)
                    continue;

                float dist = Vector3.Distance(f.gameObject.transform.position, center);
                if (dist < distMin)
                {
                    distMin = dist;
                    closestF = f;
                }
            }
            return closestF;
        }

        protected System.Collections.Generic.List<FurnitureBehaviour> GetFurnituresByType(int furnitureType)
        {
            // Collects, in list order, every non-null furniture whose m_TypeID contains the given
            // value. The result is empty when nothing matches.
            System.Collections.Generic.List<FurnitureBehaviour> foundFurnitures = new System.Collections.Generic.List<FurnitureBehaviour>();
            for (int fIndex = 0; fIndex < ObjectManager.instance.m_ObjectsInfo.Count; ++fIndex)
            {
                FurnitureBehaviour f = ObjectManager.instance.m_ObjectsInfo[fIndex];
                if (f == null)
                    continue;

                if (!f.m_ObjectInfo.m_TypeID.Contains(furnitureType))
                    continue;

                foundFurnitures.Add(f);
            }
            return foundFurnitures;
        }

        protected string GetWindowOptions(MeshFilter[] meshFilters, Vector3 center)
        {
            // Matches names containing "#_" followed by F or PF, All or S, a number or v, a digit
            // followed by V, one or more "_number" groups, and finally fr or co, all joined by
            // underscores. Example: "wall #_F_All_12_2V_3_4_fr" yields "#_F_All_12_2V_3_4_fr".
            string regex = @"\#_(F|PF)_(All|S)_(\d+|v)_(\dV)(_\d+)+_(fr|co)";
            System.Collections.Generic.List<Transform> windowTrans = new System.Collections.Generic.List<Transform>();
            System.Collections.Generic.List<string> windowNames = new System.Collections.Generic.List<string>();
            foreach (MeshFilter mf in meshFilters)
            {
                Match m = Regex.Match(mf.gameObject.name, regex);
                if (m.Success)
                {
                    windowTrans.Add(mf.gameObject.transform);
                    // Stores only the matched substring, not the full object name, and that
                    // substring is what the method returns.
                    windowNames.Add(m.Value);
                }
            }
            float dist = 0.5f;
            int closestIndex = -1;
            Vector3 vLocation = new Vector3();
            for (int i = 0; i < windowTrans.Count; ++i)
            {
                // The window's height is zeroed but center keeps its own y, so the distance is
                // purely horizontal only when center.y is 0.
                vLocation.Set(windowTrans[i].position.x, 0, windowTrans[i].position.z);
                float distToFurniture = Vector3.Distance(vLocation, center);
                if (distToFurniture < dist)
                {
                    dist = distToFurniture;
                    closestIndex = i;
                }
            }
            // An empty string means no window lies within 0.5 units.
            if (closestIndex == -1)
                return "";
            return windowNames[closestIndex];
        }

        /// <summary>
        /// Rotates (x, y) about (cx, cy) by a degrees using the standard 2D rotation matrix.
        /// Example: (1, 0) rotated about (0, 0) by 90 gives about (0, 1).
        /// </summary>
        protected Vector2 RotatePoint(float x, float y, float cx, float cy, float a)
        {
            Vector2 retVal = Vector2.zero;
            float ad = a * (Mathf.PI / 180);
            retVal.x = (Mathf.Cos(ad) * (x - cx)) - (Mathf.Sin(ad) * (y - cy)) + cx;
            retVal.y = (Mathf.Sin(ad) * (x - cx)) + (Mathf.Cos(ad) * (y - cy)) + cy;
            return retVal;
        }


        /// <summary>
        /// Maps a TypeModification value to its drawing colour. Add gives cAdd, Delete gives
        /// cDelete, the other listed kinds share cMod, and any unlisted value falls back to white.
        /// </summary>
        private Color GetTypeModificationColor(int type)
        {
            switch ((TypeModification)type)
            {
                case TypeModification.Add: return cAdd;
                case TypeModification.Move:
                case TypeModification.Switch_choice:
                case TypeModification.Link:
                case TypeModification.Shutter:
                case TypeModification.Color:
                case TypeModification.Orientation:
                case TypeModification.Switch_mivatix:
                    return cMod;
                case TypeModification.Delete: return cDelete;
            }
            return new Color(1, 1, 1);
        }

        protected class ModificationNumber
        {
            public float pos_x;
            public float pos_y;
            public float plan_x;
            public float plan_y;
            public float angle;
            public float width;
            public int number;
            public Color color;
            public int group_index;
            public int group_total;
        }

        //Creation of the annexe
        protected void CreateAnnexe()
        {
            //Sort rule
            annexeLists.Sort((a1, a2) => { return a1.modif_number.CompareTo(a2.modif_number); });
            // Lines are first sorted by modification number; List.Sort is not stable, so entries
            // with equal numbers may swap. They are then laid out 41 per column, each column 397
            // units right of the previous one and each row 20 units below. Example: i = 0 sits at
            // (40, 20), i = 40 at (40, 820), and i = 41 starts the next column at (437, 20).
            // Output is appended to currentListingSVG, which this method never clears.
            for (int i = 0; i < annexeLists.Count; ++i)
            {
                currentLisitingWidth = ((i / 41) * 397) + initialListingWidth;
                // The row position restarts at the top of each new column of 41.
                if ((i % 41) == 0)
                    currentListingHeight = 0;
                currentListingHeight += initialListingHeight;
                currentListingSVG += AddAnnexeText(currentLisitingWidth, currentListingHeight, 9, "left", annexeLists[i].color, (annexeLists[i].modif_number + "- " + annexeLists[i].annexe_text));
            }
        }

        //Annexe object
        protected struct AnnexeList
        {
            /// <summary>
            /// color holds an SVG colour name used directly as the text fill, such as the red or
            /// black passed by the detail methods.
            /// </summary>
            public int modif_number;
            public string annexe_text;
            public string color;
        }

        private void DrawAnnexeElement(int modifInt, string color, TypeMIVATIX type, ModificationMIVATIX modif, ObjectDIVE objet, ObjectDIVE base_objet, CloisonParent cloison)
        {
            // Queues at most one annex line per modification object. already_use is checked first
            // and then set in every case, so later calls for the same modification from any detail
            // method add nothing.
            if (!modif.already_use)
            {
                AnnexeList annexeList;
                annexeList.modif_number = modifInt;
                // The text comes from GetModifDesc and may be empty when no description matches.
                annexeList.annexe_text = GetModifDesc(type, modif, objet, base_objet, cloison);
                annexeList.color = color;
                annexeLists.Add(annexeList);
            }
            modif.already_use = true;
        }

        protected void FurnitureModificationDetail(FurnitureBehaviour furniture, out System.Collections.Generic.List<int> modifNumbers, out Color modifColor, out System.Collections.Generic.List<Color> modifsColors, out int modifType)
        {
            // Scans every electrical, bathroom and plumbing group in MIVATIXManager for
            // modifications tied to this furniture, skipping groups whose object state is 0. A
            // match in state 2 is only queued in the annex in red. Any other match adds its plan
            // number and colour to the lists and is queued in black. modifColor and modifType end
            // up as those of the last such match, or black and -1 if there is none.
            modifNumbers = new System.Collections.Generic.List<int>();
            modifsColors = new System.Collections.Generic.List<Color>();
            modifType = -1;
            modifColor = new Color(0, 0, 0);
            for (int mivatixIndex = 0; mivatixIndex < MIVATIXManager.instance.m_MIVATIXList.Count; ++mivatixIndex)
            {
                switch (MIVATIXManager.instance.m_MIVATIXList[mivatixIndex].m_TypeMIVATIX)
                {
                    case TypeMIVATIX.Elec:
                        MIVATIXElectrique electrique = MIVATIXManager.instance.m_MIVATIXList[mivatixIndex] as MIVATIXElectrique;
                        // This continue applies to the outer for loop, so the whole group is
                        // skipped.
                        if (electrique.m_MIVATIXObject.state == 0) continue;
                        for (int modifIndex = 0; modifIndex < electrique.m_ModificationList.Count; ++modifIndex)
                        {
                            ModificationElectrique addedModif = furniture.m_AddedObjectModificationElectrique;
                            int modifInt = electrique.m_ModificationList[modifIndex].number_plan;
                            // A modification matches through the furniture's own id when that id
                            // is non-zero, or through the id of the furniture's added-object
                            // modification. That id is compared against the modification's
                            // furnitureID, id or addedModificationID.
                            if ((furniture.m_FurnitureInfo.id != 0 && electrique.m_ModificationList[modifIndex].furnitureID == furniture.m_FurnitureInfo.id)
                                || (addedModif.id != 0 && (electrique.m_ModificationList[modifIndex].furnitureID == addedModif.id ||
                                    (electrique.m_ModificationList[modifIndex].id == addedModif.id || electrique.m_ModificationList[modifIndex].addedModificationID == addedModif.id))))
                            {
                                if (electrique.m_ModificationList[modifIndex].state == 2)
                                {
                                    DrawAnnexeElement(modifInt, "red", TypeMIVATIX.Elec, electrique.m_ModificationList[modifIndex], furniture.m_ObjectInfo, furniture.m_BaseObjectInfo, null);
                                }
                                else
                                {
                                    // Electrical matches with modificationType 3, or on furniture
                                    // whose added modification is of type 3, get neither a number
                                    // nor an annex line.
                                    if (!(addedModif.id != 0 && addedModif.modificationType == 3))
                                    {
                                        if (electrique.m_ModificationList[modifIndex].modificationType != 3)
                                        {
                                            modifNumbers.Add(modifInt);
                                            modifColor = GetTypeModificationColor(electrique.m_ModificationList[modifIndex].modificationType);
                                            modifsColors.Add(modifColor);
                                            modifType = electrique.m_ModificationList[modifIndex].modificationType;
                                            DrawAnnexeElement(modifInt, "black", TypeMIVATIX.Elec, electrique.m_ModificationList[modifIndex], furniture.m_ObjectInfo, furniture.m_BaseObjectInfo, null);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case TypeMIVATIX.Sdb:
                        MIVATIXSalleDeBain sdb = MIVATIXManager.instance.m_MIVATIXList[mivatixIndex] as MIVATIXSalleDeBain;
                        if (sdb.m_MIVATIXObject.state == 0) continue;
                        for (int modifIndex = 0; modifIndex < sdb.m_ModificationList.Count; ++modifIndex)
                        {
                            int modifInt = sdb.m_ModificationList[modifIndex].number_plan;
                            // Bathroom modifications match on furnitureID alone, with no non-zero
                            // check on the furniture id.
                            if (sdb.m_ModificationList[modifIndex].furnitureID == furniture.m_FurnitureInfo.id)
                            {
                                if (sdb.m_ModificationList[modifIndex].state == 2)
                                {
                                    DrawAnnexeElement(modifInt, "red", TypeMIVATIX.Sdb, sdb.m_ModificationList[modifIndex], furniture.m_ObjectInfo, furniture.m_BaseObjectInfo, null);
                                }
                                else
                                {
                                    modifNumbers.Add(modifInt);
                                    modifColor = GetTypeModificationColor(sdb.m_ModificationList[modifIndex].modificationType);
                                    modifsColors.Add(modifColor);
                                    modifType = sdb.m_ModificationList[modifIndex].modificationType;
                                    DrawAnnexeElement(modifInt, "black", TypeMIVATIX.Sdb, sdb.m_ModificationList[modifIndex], furniture.m_ObjectInfo, furniture.m_BaseObjectInfo, null);

                                }
                            }
                        }
                        break;
                    case TypeMIVATIX.Plom:
                        MIVATIXPlomberie plomb = MIVATIXManager.instance.m_MIVATIXList[mivatixIndex] as MIVATIXPlomberie;
                        if (plomb.m_MIVATIXObject.state == 0) continue;
                        for (int modifIndex = 0; modifIndex < plomb.m_ModificationList.Count; ++modifIndex)
                        {
                            ModificationPlomberie addedModif = furniture.m_AddedObjectModificationPlomberie;
                            int modifInt = plomb.m_ModificationList[modifIndex].number_plan;
                            // Uses the same matching rule as the electrical case, but without the
                            // type 3 exclusion.
                            if ((furniture.m_FurnitureInfo.id != 0 && plomb.m_ModificationList[modifIndex].furnitureID == furniture.m_FurnitureInfo.id)
                                || (addedModif.id != 0 && (plomb.m_ModificationList[modifIndex].furnitureID == addedModif.id ||
                                    (plomb.m_ModificationList[modifIndex].id == addedModif.id || plomb.m_ModificationList[modifIndex].addedModificationID == addedModif.id))))
                            {
                                if (plomb.m_ModificationList[modifIndex].state == 2)
                                {
                                    DrawAnnexeElement(modifInt, "red", TypeMIVATIX.Plom, plomb.m_ModificationList[modifIndex], furniture.m_ObjectInfo, furniture.m_BaseObjectInfo, null);
                                }
                                else
                                {
                                    modifNumbers.Add(modifInt);
                                    modifColor = GetTypeModificationColor(plomb.m_ModificationList[modifIndex].modificationType);
                                    modifsColors.Add(modifColor);
                                    modifType = plomb.m_ModificationList[modifIndex].modificationType;
                                    DrawAnnexeElement(modifInt, "black", TypeMIVATIX.Plom, plomb.m_ModificationList[modifIndex], furniture.m_ObjectInfo, furniture.m_BaseObjectInfo, null);
                                }
                            }
                        }
                        break;
                }
            }
        }

        protected void DoorModificationDetail(FurnitureBehaviour furniture, out System.Collections.Generic.List<int> modifNumbers, out Color modifColor, out System.Collections.Generic.List<Color> modifsColors, out int modifType)
        {
            // Door counterpart that looks only at door groups. Only non-zero furniture ids match,
            // modification_type 3 is excluded from both the numbers and the annex, and modifColor
            // stays cDoor when nothing matches.
            modifNumbers = new System.Collections.Generic.List<int>();
            modifsColors = new System.Collections.Generic.List<Color>();
            modifType = -1;
            modifColor = cDoor;
            for (int mivatixIndex = 0; mivatixIndex < MIVATIXManager.instance.m_MIVATIXList.Count; ++mivatixIndex)
            {
                if (MIVATIXManager.instance.m_MIVATIXList[mivatixIndex].m_TypeMIVATIX == TypeMIVATIX.Pte)
                {
                    MIVATIXPorte porte = MIVATIXManager.instance.m_MIVATIXList[mivatixIndex] as MIVATIXPorte;
                    if (porte.m_MIVATIXObject.state == 0) continue;
                    for (int modifIndex = 0; modifIndex < porte.m_ModificationList.Count; ++modifIndex)
                    {
                        int modifInt = porte.m_ModificationList[modifIndex].number_plan;
                        if (furniture.m_FurnitureInfo.id != 0 && porte.m_ModificationList[modifIndex].furniture_id == furniture.m_FurnitureInfo.id && porte.m_ModificationList[modifIndex].modification_type != 3)
                        {
                            if (porte.m_ModificationList[modifIndex].state == 2)
                            {
                                DrawAnnexeElement(modifInt, "red", TypeMIVATIX.Pte, porte.m_ModificationList[modifIndex], furniture.m_ObjectInfo, furniture.m_BaseObjectInfo, null);
                            }
                            else
                            {
                                modifNumbers.Add(modifInt);
                                modifColor = GetTypeModificationColor(porte.m_ModificationList[modifIndex].modification_type);
                                modifsColors.Add(modifColor);
                                modifType = porte.m_ModificationList[modifIndex].modification_type;
                                DrawAnnexeElement(modifInt, "black", TypeMIVATIX.Pte, porte.m_ModificationList[modifIndex], furniture.m_ObjectInfo, furniture.m_BaseObjectInfo, null);

                            }
                        }
                    }
                }
            }
        }

        protected void CloisonModificationDetail(CloisonParent cloison, out System.Collections.Generic.List<int> modifNumbers, out Color modifColor, out System.Collections.Generic.List<Color> modifsColors, out int modifType, out bool nbAlreadyUse)
        {
            // Partition counterpart that matches modifications whose name equals the partition's
            // GameObject name. modifColor defaults to cWall.
            modifNumbers = new System.Collections.Generic.List<int>();
            modifsColors = new System.Collections.Generic.List<Color>();
            modifType = -1;
            modifColor = cWall;
            nbAlreadyUse = false;
            for (int mivatixIndex = 0; mivatixIndex < MIVATIXManager.instance.m_MIVATIXList.Count; ++mivatixIndex)
            {
                if (MIVATIXManager.instance.m_MIVATIXList[mivatixIndex].m_TypeMIVATIX == TypeMIVATIX.Cloi)
                {
                    MIVATIXCloison mur = MIVATIXManager.instance.m_MIVATIXList[mivatixIndex] as MIVATIXCloison;
                    if (mur.m_MIVATIXObject.state == 0) continue;
                    for (int modifIndex = 0; modifIndex < mur.m_ModificationList.Count; ++modifIndex)
                    {
                        int modifInt = mur.m_ModificationList[modifIndex].number_plan;
                        if (mur.m_ModificationList[modifIndex].name == cloison.gameObject.name)
                        {
                            if (mur.m_ModificationList[modifIndex].state == 2)
                            {
                                DrawAnnexeElement(modifInt, "red", TypeMIVATIX.Cloi, mur.m_ModificationList[modifIndex], null, null, cloison);
                            }
                            else
                            {
                                // Read before DrawAnnexeElement sets the flag, so true means an
                                // earlier call already queued this modification. With several
                                // matches, the last one decides.
                                nbAlreadyUse = mur.m_ModificationList[modifIndex].already_use;
                                modifNumbers.Add(modifInt);
                                modifColor = GetTypeModificationColor(mur.m_ModificationList[modifIndex].modification_type);
                                modifsColors.Add(modifColor);
                                modifType = mur.m_ModificationList[modifIndex].modification_type;
                                DrawAnnexeElement(modifInt, "black", TypeMIVATIX.Cloi, mur.m_ModificationList[modifIndex], null, null, cloison);
                            }
                        }
                    }
                }
            }
        }

        protected System.Collections.Generic.List<Vector3> GetLinkedPosition(FurnitureBehaviour furniture)
        {
            // Returns the world positions of the furniture's m_TempLinked entries, in list order.
            System.Collections.Generic.List<Vector3> linkPositions = new System.Collections.Generic.List<Vector3>();
            System.Collections.Generic.List<FurnitureBehaviour> linkedFurnitures = furniture.m_TempLinked;
            for (int i = 0; i < linkedFurnitures.Count; ++i)
            {
                linkPositions.Add(linkedFurnitures[i].transform.position);
            }
            return linkPositions;
        }

        private string AddAnnexeText(float x, float y, float size, string anchor, string color, string text)
        {
            // Builds one bold Arial SVG text element, with attributes in this fixed order and text
            // placed between the tags. Example: (40, 20, 9, "left", "black", "3- ...") gives a
            // text tag with x="40" y="20" font-size="9" and fill="black".
            string printText = "<text ";
            printText += "x=\"" + x + "\" ";
            printText += "y=\"" + y + "\" ";
            printText += "font-size=\"" + size + "\" ";
            printText += "font-family=\"Arial\" ";
            printText += "font-weight=\"bold\" ";
            printText += "text-anchor=\"" + anchor + "\" ";
            printText += "fill=\"" + color + "\">" + text + "</text>";
            return printText;
        }

        protected string GetModifDesc(TypeMIVATIX typeMivatix, ModificationMIVATIX _modif, ObjectDIVE objet, ObjectDIVE base_objet, CloisonParent cloison)
        {
            // Builds the French annex sentence for a modification, choosing by group type, then by
            // modification type, then by codes found as substrings of objet.type or
            // base_objet.type. Branches are tested in order and the first match returns; any
            // combination without a sentence falls through to an empty string.
            switch (typeMivatix)
            {
                case TypeMIVATIX.Elec:
                    ModificationElectrique modifElec = _modif as ModificationElectrique;
                    switch ((TypeModification)modifElec.modificationType)
                    {
                        case TypeModification.Add:
                            // Electrical sentences depend on which code appears in the new
                            // object's type. The replacement case also names the base object.
                            if (objet.type.Contains("235"))
                                return "Ajout d'un point lumineux en applique";
                            else if (objet.type.Contains("236"))
                                return "Ajout d'un point lumineux en plafonnier";
                            else if (objet.type.Contains("237"))
                                return "Ajout d'un terminal : " + objet.name;
                            else if (objet.type.Contains("238"))
                                return "Ajout d'une commande : " + objet.name;
                            break;
                        case TypeModification.Move:
                            if (objet.type.Contains("235"))
                                return "Déplacement du point lumineux en applique";
                            else if (objet.type.Contains("236"))
                                return "Déplacement du point lumineux en plafonnier";
                            else if (objet.type.Contains("237"))
                                return "Déplacement du terminal : " + objet.name;
                            else if (objet.type.Contains("238"))
                                return "Déplacement de la commande : " + objet.name;
                            break;
                        case TypeModification.Switch_choice:
                            if (objet.type.Contains("237"))
                                return "Remplacement du terminal " + base_objet.name + " par " + objet.name;
                            else if (objet.type.Contains("238"))
                                return "Remplacement de la commande " + base_objet.name + " par " + objet.name;
                            break;
                        case TypeModification.Link:
                            // The Link and Shutter sentences do not depend on the object type.
                            return "Liaison de la commande : " + ToName(objet.name);
                        case TypeModification.Shutter:
                            return "Electrification du volet roulant";
                    }
                    break;
                case TypeMIVATIX.Sdb:
                    ModificationSalleDeBain modifSdb = _modif as ModificationSalleDeBain;
                    // Bathroom sentences exist only for modificationType 3. They compare the new
                    // object's codes with the base object's to tell a model change from a swap
                    // between kinds.
                    if (modifSdb.modificationType == 3)
                    {
                        if (objet.type.Contains("243"))
                            return "Remplacement de la barre de douche";
                        else if (objet.type.Contains("272"))
                        {
                            if (base_objet.type.Contains("272"))
                                return "Remplacement du modèle de wc suspendus";
                            else if (base_objet.type.Contains("273"))
                                return "Remplacement du wc sur pied par un wc suspendus";
                        }
                        else if (objet.type.Contains("273"))
                        {
                            if (base_objet.type.Contains("273"))
                                return "Remplacement du modèle de wc sur pied";
                            else if (base_objet.type.Contains("272"))
                                return "Remplacement du wc suspendus par un wc sur pied";
                        }
                        else if (objet.type.Contains("244"))
                        {
                            // In this branch both codes are checked on objet.type.
                            if (objet.type.Contains("247"))
                                return "Ajout d'un pare-douche";
                            else if (objet.type.Contains("248"))
                                return "Ajout d'un pare-baignoire";
                        }
                        else if (objet.type.Contains("247"))
                        {
                            if (base_objet.type.Contains("247"))
                                return "Remplacement du modèle de la douche";
                            else if (base_objet.type.Contains("248"))
                                return "Remplacement de la baignoire par une douche";
                        }
                        else if (objet.type.Contains("248"))
                        {
                            if (base_objet.type.Contains("248"))
                                return "Remplacement du modèle de la baignoire";
                            else if (base_objet.type.Contains("247"))
                                return "Remplacement de la douche par une baignoire";
                        }
                        else if (objet.type.Contains("251"))
                            return "Modification du modèle de sèche-serviette";
                    }
                    return "";
                case TypeMIVATIX.Pte:
                    ModificationPorte modifPte = _modif as ModificationPorte;
                    // Door type 3 names both the base and new models, and code 256 in the type
                    // selects the handle wording. Other door types reuse CanvasManager's text for
                    // the modification type with " de porte" appended.
                    if (modifPte.modification_type == 3)
                    {
                        if (objet.type.Contains("256"))
                        {
                            return "Remplacement du modèle de béquille " + ToName(base_objet.name) + " par le modèle " + ToName(objet.name);
                        }
                        return "Remplacement du modèle de porte " + ToName(base_objet.name) + " par le modèle " + ToName(objet.name);
                    }
                    return CanvasManager.instance.GetMIVATIXText(typeMivatix, (TypeModification)modifPte.modification_type, null) + " de porte";
                case TypeMIVATIX.Plom:
                    ModificationPlomberie modifPlomb = _modif as ModificationPlomberie;
                    switch ((TypeModification)modifPlomb.modificationType)
                    {
                        case TypeModification.Add:
                            // Plumbing sentences cover Add and Move only, using the object name
                            // cleaned by ToName and lowercased.
                            return "Ajout d'un(e) " + ToName(objet.name).ToLower() + " comprenant arrivé et évacuation d'eau";
                        case TypeModification.Move:
                            return "Déplacement d'un(e) " + ToName(objet.name).ToLower() + " comprenant arrivé et évacuation d'eau";
                    }
                    break;
                case TypeMIVATIX.Cloi:
                    ModificationCloison modifCloi = _modif as ModificationCloison;
                    // A type 2 modification on a partition whose m_CloisonType is Delete gets its
                    // own sentence. All other partition cases use CanvasManager's wording plus "
                    // de cloison".
                    if (modifCloi.modification_type == 2)
                    {
                        if (cloison.m_CloisonType == CloisonType.Delete)
                        {
                            return "Surface de sol agrandie";
                        }
                    }
                    return CanvasManager.instance.GetMIVATIXText(typeMivatix, (TypeModification)modifCloi.modification_type, cloison) + " de cloison";
                case TypeMIVATIX.Plaf:
                    // Plaf entries, like any unlisted group type, give an empty description.
                    return "";
            }
            return "";
        }

        protected string ToName(string _value)
        {
            // Removes every "col" followed by three digits, turns underscores into spaces, trims,
            // then collapses runs of whitespace. Example: "Porte_col123_Blanche" becomes
            // "Porte__Blanche", then "Porte  Blanche", then "Porte Blanche".
            return Regex.Replace(Regex.Replace(_value, @"col\d{3}", string.Empty).Replace('_', ' ').Trim(), @"\s\s+", " ");
        }
    }

    /// <summary>
    /// Holds an array of SVG strings.
    /// </summary>
    public class SVGArray
    {
        public string[] svgs;
    }
}
