// The scenes of DIVE built in code, as Unity's scene files hold them: 0 = home and login, 1 and 2 = the apartment viewer.
using System;
using elronor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityGLTF;

namespace DivePlayer
{
    public static class Scenes
    {
        public const string ModelFile = "model_appartement.gltf";

        public static void Register()
        {
            LayerMask.DefineLayer(9, "Appartement");
            LayerMask.DefineLayer(10, "Handlers");
            Wiring.prefabMaker = MakePrefab;
            Engine.RegisterScene(0, "Home", BuildHome);
            Engine.RegisterScene(1, "Appartement", BuildViewer);
            Engine.RegisterScene(2, "AppartementVariant", BuildViewer);
        }

        // Les objets sont crees sous une racine inactive puis detaches : leurs champs sont remplis avant leur Awake.
        private static void Build(bool persistent, Action<Transform> content)
        {
            Wiring.BeginScene(persistent);
            GameObject staging = new GameObject("Staging");
            staging.SetActive(false);
            content(staging.transform);
            Wiring.Fill(staging);
            while (staging.transform.childCount > 0)
            {
                staging.transform.GetChild(0).SetParent(null);
            }
            UnityEngine.Object.DestroyImmediate(staging);
        }

        private static GameObject Root(string name, Transform staging, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(staging);
            foreach (Type t in components)
            {
                go.AddComponent(t);
            }
            return go;
        }

        private static GameObject Canvas(Transform staging)
        {
            GameObject canvas = Wiring.Ui("Canvas", staging, typeof(Canvas));
            Root("EventSystem", staging, typeof(EventSystem), typeof(StandaloneInputModule));
            return canvas;
        }

        private static void BuildHome()
        {
            Build(true, staging =>
            {
                Wiring.Add<LoadingManager>(Root("LoadingManager", staging));
                Wiring.Add<ClientManager>(Root("ClientManager", staging));
                Wiring.Add<MaterialManager>(Root("MaterialManager", staging));
                GameObject canvas = Canvas(staging);
                HomeManager home = Wiring.Add<HomeManager>(Wiring.Ui("HomeManager", canvas.transform));
                home.m_ForTablet = false;
            });
        }

        private static void BuildViewer()
        {
            Build(false, staging =>
            {
                GameObject cam = Root("Main Camera", staging, typeof(Camera), typeof(AmplifyOcclusionEffect), typeof(PostProcessLayer), typeof(PostProcessVolume));
                cam.tag = "MainCamera";
                cam.GetComponent<PostProcessVolume>().profile = ScriptableObject.CreateInstance<PostProcessProfile>();
                Wiring.Add<Camera>(cam);
                Wiring.Add<OrbitControls>(cam);

                GameObject canvas = Canvas(staging);
                Wiring.Add<CanvasManager>(canvas);
                Wiring.Add<GuiManager>(Wiring.Ui("GuiManager", canvas.transform));
                // Les meubles charges se rangent sous cet objet a l'origine de la scene.
                Wiring.Named("m_ObjNull", Root("m_ObjNull", staging));
                Panels(canvas.GetComponent<CanvasManager>(), canvas.transform);

                GameObject loader = Root("Appartement", staging, typeof(GLTFComponent));
                Wiring.Add<LoadFile>(loader).m_FileName = ModelFile;

                MIVATIXManager manager = Wiring.Add<MIVATIXManager>(Root("MIVATIXManager", staging));
                manager.mivatixEnable = new bool[] { true, true, true, true, true, true, true, true, true, true, true, true };
                Type[] categories =
                {
                    typeof(MIVATIXElectrique), typeof(MIVATIXSol), typeof(MIVATIXPeinture), typeof(MIVATIXSalleDeBain),
                    typeof(MIVATIXPlinthe), typeof(MIVATIXCuisine), typeof(MIVATIXPorte), typeof(MIVATIXPlomberie),
                    typeof(MIVATIXCloison), typeof(MIVATIXPlafond), typeof(MIVATIXCouleur), typeof(MIVATIXMenuiserie)
                };
                for (int i = 0; i < categories.Length; i++)
                {
                    manager.m_MIVATIXList.Add((MIVATIXParent)Root(categories[i].Name, manager.transform, categories[i]).GetComponent(categories[i]));
                    manager.m_LoadingOrder.Add((TypeMIVATIX)i);
                }
                MIVATIXOptions options = Root("MIVATIXOptions", manager.transform, typeof(MIVATIXOptions)).GetComponent<MIVATIXOptions>();
                manager.m_MIVATIXList.Add(options);
                manager.m_MIVATIXList.Add(options);
                manager.m_LoadingOrder.Add(TypeMIVATIX.Options);

                Wiring.Add<ObjectManager>(Root("ObjectManager", staging)).m_ModelPath = LoadingManager.root + "library/models";
                Partitions(Wiring.Add<CloisonManager>(Root("CloisonManager", staging)), canvas.GetComponent<CanvasManager>(), staging);
                Wiring.Add<LightManager>(Root("LightManager", staging));
                Wiring.Add<InputController>(Root("InputController", staging));
            });
        }

        // Les outils des cloisons : couleurs d'etat, cotes, poignees de deplacement et choix de type.
        private static void Partitions(CloisonManager cloisons, CanvasManager canvas, Transform staging)
        {
            cloisons.m_CloisonColorState.AddRange(new[] { Color.white, Color.cyan, Color.green, Color.yellow, Color.red });
            for (int i = 0; i < 4; i++)
            {
                cloisons.m_Cotations.Add(new CloisonManager.Cotations
                {
                    line = Root("Cotation" + i, staging, typeof(LineRenderer)).GetComponent<LineRenderer>(),
                    text3D = Root("CotationText" + i, staging, typeof(TextMeshPro)).GetComponent<TextMeshPro>()
                });
            }

            GameObject handlers = Root("MovementHandlers", staging, typeof(CloisonMovementHandlers));
            handlers.SetActive(false);
            CloisonMovementHandlers movement = handlers.GetComponent<CloisonMovementHandlers>();
            movement.m_Left = Handle<HandlerCloison>("Left", handlers.transform, MovementDirection.Left);
            movement.m_Left.transform.localEulerAngles = new Vector3(0, 180, 0);
            movement.m_Left.transform.localPosition = new Vector3(-0.6f, 0.3f, 0);
            movement.m_Right = Handle<HandlerCloison>("Right", handlers.transform, MovementDirection.Right);
            movement.m_Right.transform.localPosition = new Vector3(0.6f, 0.3f, 0);
            movement.m_Center = Handle<HandlerPorte>("Center", handlers.transform, MovementDirection.Static);
            movement.m_SensParent = Root("Sens", handlers.transform);
            movement.m_GSens = Handle<GizmoSens>("GizmoSens", movement.m_SensParent.transform, MovementDirection.Static);
            movement.m_GTirant = Handle<GizmoTirant>("GizmoTirant", movement.m_SensParent.transform, MovementDirection.Static);
            movement.m_GSens.transform.localPosition = new Vector3(0, 0.3f, 0);
            movement.m_GTirant.transform.localPosition = new Vector3(0, 1.2f, 0);
            cloisons.m_MovementHandlers = movement;

            canvas.m_PossibleChangeCheckCloison = new System.Collections.Generic.List<CloisonOptionButton>();
            for (int i = 0; i <= (int)CloisonType.Delete; i++)
            {
                CloisonOptionButton option = Wiring.Ui("CloisonOption" + i, canvas.transform, typeof(CloisonOptionButton)).GetComponent<CloisonOptionButton>();
                option.m_ButtonLinkedType = (CloisonType)i;
                canvas.m_PossibleChangeCheckCloison.Add(option);
            }
            canvas.m_OpenModifierPanelCloison = new System.Collections.Generic.List<CanvasManager.OpenPanelCloisonAssociation>();
            foreach (int count in new[] { 2, 3, 1 })
            {
                CanvasManager.OpenPanelCloisonAssociation section = new CanvasManager.OpenPanelCloisonAssociation();
                section.m_OpenModifierTitle = Wiring.Ui("CloisonSection" + count, canvas.transform, typeof(OpenPanelCloison)).GetComponent<OpenPanelCloison>();
                section.m_AssociatedButton = canvas.m_PossibleChangeCheckCloison.GetRange(0, count);
                canvas.m_OpenModifierPanelCloison.Add(section);
            }
        }

        private static T Handle<T>(string name, Transform parent, MovementDirection direction) where T : Handler
        {
            GameObject go = Child3D(name, parent, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(T));
            go.transform.localScale = Vector3.one * 0.4f;
            go.layer = 10;
            T handle = go.GetComponent<T>();
            handle.m_Direction = direction;
            return handle;
        }

        // Les prefabs que le code instancie, avec les composants qu'il attend sur leurs copies.
        private static GameObject MakePrefab(string field)
        {
            GameObject prefab = PrefabFor(field);
            Wiring.Fill(prefab);
            // Le bouton d'une ligne de choix appelle son OnSelect, lie dans le prefab.
            Button button = prefab.GetComponent<Button>();
            MonoBehaviour row = (MonoBehaviour)prefab.GetComponent<MaterialIteration>() ?? (MonoBehaviour)prefab.GetComponent<FaienceIteration>()
                ?? prefab.GetComponent<ObjectListIteration>();
            if (button != null && row != null)
            {
                button.onClick.AddPersistentListener(row, "OnSelect");
            }
            return prefab;
        }

        private static GameObject PrefabFor(string field)
        {
            switch (field)
            {
                case "m_FurniturePrefab":
                    return Prefab3D(field, typeof(FurnitureBehaviour), typeof(GLTFComponent), typeof(MovementBehaviour), typeof(Rigidbody));
                case "m_GroupPrefab":
                    return Prefab3D(field, typeof(GroupBehaviour), typeof(Rigidbody), typeof(MovementBehaviour));
                case "m_LabelPrefab":
                    GameObject label = Prefab3D(field, typeof(LabelComponent), typeof(SphereCollider));
                    Child3D("Icon", label.transform, typeof(MeshFilter), typeof(MeshRenderer));
                    return label;
                case "m_JoueUpPrefab":
                    GameObject joue = Prefab3D(field, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
                    Child3D("Joue", joue.transform, typeof(MeshFilter), typeof(MeshRenderer));
                    return joue;
                case "m_VerrierePrefab":
                case "m_JoueSidePrefab":
                case "m_CubePrefab":
                case "m_VertexPrefab":
                    return Prefab3D(field, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
                case "m_PieceTitlePrefab":
                    return Wiring.Prefab(field, typeof(ModificationPiece));
                case "m_ModificationElementPrefab":
                    return Wiring.Prefab(field, typeof(ModificationElement));
                case "m_LabelTitlePrefab":
                case "m_FinitionTitlePrefab":
                    return Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(TypeMaterialManager));
                case "m_LabelListPrefab":
                case "m_FinitionListPrefab":
                    GameObject list = Wiring.Prefab(field);
                    // Une liste s'ouvre par son titre.
                    list.SetActive(field != "m_LabelListPrefab");
                    Wiring.Ui("List", list.transform, typeof(ScrollRect));
                    GameObject buttons = Wiring.Ui("Buttons", list.transform);
                    Wiring.Ui("Validate", buttons.transform, typeof(Image), typeof(Button));
                    Wiring.Ui("Reset", buttons.transform, typeof(Image), typeof(Button));
                    return list;
                case "m_LabelIterationPrefab":
                case "m_FinitionPrefab":
                    return Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(MaterialIteration));
                case "m_FaienceIterationPrefab":
                    return Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(FaienceIteration));
                case "m_ObjectIterationPrefab":
                    return Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(ObjectListIteration));
                case "m_ModelPrefab":
                    return Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(ObjectMenuiserieIteration));
                case "m_PorteTypePrefab":
                    return Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(PorteTypeButton));
                case "m_PorteModelPrefab":
                    return Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(PorteModelButton));
                case "m_OptionPrefab":
                    return Wiring.Prefab(field, typeof(OptionElement));
                case "m_MPPrefab":
                    GameObject project = Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(MyProjectElement));
                    Wiring.Ui("Icon", project.transform, typeof(Image));
                    GameObject infos = Wiring.Ui("Infos", project.transform);
                    Wiring.Ui("Title", infos.transform, typeof(TextMeshProUGUI));
                    Wiring.Ui("State", infos.transform, typeof(Image));
                    return project;
                case "m_CPrefab":
                    return Wiring.Prefab(field, typeof(CalendarElement));
                case "m_ImagePrefab":
                    GameObject image = Wiring.Prefab(field, typeof(Image), typeof(ConfigurationCard));
                    Wiring.Ui("Image", image.transform, typeof(Image));
                    return image;
                default:
                    GameObject button = Wiring.Prefab(field, typeof(Image), typeof(Button));
                    Wiring.Ui("Text", button.transform, typeof(TextMeshProUGUI));
                    return button;
            }
        }

        private static GameObject Prefab3D(string name, params Type[] components)
        {
            return Child3D(name, Wiring.prefabRoot, components);
        }

        private static GameObject Child3D(string name, Transform parent, params Type[] components)
        {
            GameObject go = new GameObject(name, components);
            go.transform.SetParent(parent, false);
            Blank(go);
            return go;
        }

        // Un rendu porte un materiau blanc, comme dans un prefab de Unity.
        private static void Blank(GameObject go)
        {
            if (go.GetComponent<Renderer>() is Renderer renderer)
            {
                renderer.sharedMaterial = new Material(Shader.Find("Standard"));
            }
        }

        // Les panneaux de l'interface que le code ouvre, ferme ou vide par leur place dans la scene.
        private static void Panels(CanvasManager manager, Transform canvas)
        {
            // Les cloisons ont leur propre canvas, que la categorie allume et eteint, avec leur fenetre generale.
            GameObject surface = Wiring.Ui("m_SurfaceCanvas", canvas, typeof(Canvas));
            surface.SetActive(false);
            manager.m_SurfaceCanvas = surface.GetComponent<Canvas>();
            manager.m_CloisonGeneralPopup = Wiring.Ui("m_CloisonGeneralPopup", surface.transform);
            // Le plan plein ecran s'ouvre en fondu avec son panneau.
            GameObject fullScreen = Wiring.Ui("FullScreenPlan", canvas, typeof(CanvasGroup));
            fullScreen.SetActive(false);
            manager.m_FSPlan = Wiring.Ui("m_FSPlan", fullScreen.transform, typeof(Image)).GetComponent<Image>();
            // Les listes de choix gardent leur titre et leur bouton de fermeture.
            manager.m_ElectriqueModifierPopup = Fixed("m_ElectriqueModifierPopup", canvas, "Title", "Close");
            manager.m_ModificationChoicePanelPorte = Fixed("m_ModificationChoicePanelPorte", canvas, "Title", "Close");
        }

        private static GameObject Fixed(string name, Transform parent, params string[] children)
        {
            GameObject go = Wiring.Ui(name, parent);
            foreach (string child in children)
            {
                Wiring.Ui(child, go.transform);
            }
            return go;
        }
    }
}
