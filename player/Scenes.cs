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
    /// <summary>
    /// Builds every scene in code: Register maps scene indices to builder methods, and each builder
    /// creates its objects under an inactive staging root, fills their fields, then detaches them.
    /// The static field import must hold the four ids before scene 3 is built.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The one glTF file name used in this class; BuildViewer assigns it to the scene's
        /// LoadFile.m_FileName.
        /// </summary>
        public const string ModelFile = "model_appartement.gltf";
        /// <summary>
        /// Used both to register the import viewer in Register and, by callers, to pick that scene.
        /// </summary>
        public const int ImportScene = 3;

        // Les ids programme/ilot/batiment/appartement de l'option --import : la visionneuse ImportAppartement remplace l'accueil.
        public static string import;

        /// <summary>
        /// Registers the two named layers, the prefab hook and the four scene builders. Scenes 1
        /// and 2 use the same builder, so they get identical content.
        /// </summary>
        public static void Register()
        {
            // Layer 10 is the layer Handle puts on the partition handles.
            LayerMask.DefineLayer(9, "Appartement");
            LayerMask.DefineLayer(10, "Handlers");
            // Wiring calls back through this delegate with a field name, and MakePrefab returns
            // the matching object.
            Wiring.prefabMaker = MakePrefab;
            Engine.RegisterScene(0, "Home", BuildHome);
            Engine.RegisterScene(1, "Appartement", BuildViewer);
            Engine.RegisterScene(2, "AppartementVariant", BuildViewer);
            Engine.RegisterScene(ImportScene, "ImportAppartement", BuildImport);
        }

        // Les objets sont crees sous une racine inactive puis detaches : leurs champs sont remplis avant leur Awake.
        private static void Build(bool persistent, Action<Transform> content)
        {
            // Home passes true here; the viewer and import scenes pass false.
            Wiring.BeginScene(persistent);
            // The root is deactivated before content runs, so nothing created under it is active
            // in the hierarchy yet.
            GameObject staging = new GameObject("Staging");
            staging.SetActive(false);
            content(staging.transform);
            // Runs after the whole tree exists but while it is still inactive, so the filled
            // values are already in place when the objects later activate.
            Wiring.Fill(staging);
            // The loop always takes child 0 because each SetParent(null) removes that child from
            // staging and shifts the rest down. A rising index would skip every other child.
            // Children that were deactivated on their own, such as popups, stay inactive after
            // they are moved to the scene root.
            while (staging.transform.childCount > 0)
            {
                staging.transform.GetChild(0).SetParent(null);
            }
            // By now staging has no children, so only the empty root is destroyed.
            // DestroyImmediate removes it at once instead of at the end of the frame.
            UnityEngine.Object.DestroyImmediate(staging);
        }

        /// <summary>
        /// Creates a plain GameObject under the given parent and adds the listed component types in
        /// order. With no types it is a bare Transform holder.
        /// </summary>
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

        /// <summary>
        /// The EventSystem with a StandaloneInputModule is what delivers pointer and key input to
        /// the buttons. It is made as a sibling of the canvas under staging, not inside it.
        /// </summary>
        private static GameObject Canvas(Transform staging)
        {
            GameObject canvas = Wiring.Ui("Canvas", staging, typeof(Canvas));
            Root("EventSystem", staging, typeof(EventSystem), typeof(StandaloneInputModule));
            return canvas;
        }

        private static void BuildHome()
        {
            // The home scene is the only one built with persistent set to true.
            Build(true, staging =>
            {
                Wiring.Add<LoadingManager>(Root("LoadingManager", staging));
                Wiring.Add<ClientManager>(Root("ClientManager", staging));
                Wiring.Add<MaterialManager>(Root("MaterialManager", staging));
                GameObject canvas = Canvas(staging);
                HomeManager home = Wiring.Add<HomeManager>(Wiring.Ui("HomeManager", canvas.transform));
                home.m_ForTablet = false;
                Transform h = home.transform;

                // Les fenetres de l'accueil, cachees jusqu'a ce que le code les ouvre, avec leurs champs et leurs boutons.
                home.m_ConnexionPopUp = Wiring.Ui("m_ConnexionPopUp", h);
                // The login window is made with Wiring.Ui directly, not with Popup, so unlike the
                // other home windows it is not deactivated here.
                Transform login = home.m_ConnexionPopUp.transform;
                home.m_Login = Ui<TMP_InputField>("m_Login", login);
                home.m_Password = Ui<TMP_InputField>("m_Password", login);
                home.m_Password.contentType = TMP_InputField.ContentType.Password;
                home.m_LoginError = Ui<TextMeshProUGUI>("m_LoginError", login);
                // The error line is hidden until the login code shows it.
                home.m_LoginError.gameObject.SetActive(false);
                // Each Bind creates a button under the login window whose persistent listener
                // calls the named HomeManager method. The method is given as a string, so renaming
                // it on HomeManager is not caught at compile time.
                Bind("Oeil", login, home, "TogglePasswordVisibility");
                Bind("Connexion", login, home, "TryConnect");
                Bind("CRM", login, home, "OpenCRMPage");
                Bind("ViderCache", login, home, "ResetCache");

                home.m_PasswordValidationPopUp = Popup("m_PasswordValidationPopUp", h);
                Transform validation = home.m_PasswordValidationPopUp.transform;
                home.m_PasswordNew = Ui<TMP_InputField>("m_PasswordNew", validation);
                home.m_PasswordValidate = Ui<TMP_InputField>("m_PasswordValidate", validation);
                // The chained assignment gives both new-password fields the masked Password
                // content type.
                home.m_PasswordNew.contentType = home.m_PasswordValidate.contentType = TMP_InputField.ContentType.Password;
                Bind("Valider", validation, home, "ValidatePassword");

                home.m_ResetPasswordPopup = Popup("m_ResetPasswordPopup", h);
                // The forgot-password button sits in the login window but opens the reset popup by
                // passing it to OpenObject. The popup has to be created on the line before, or the
                // argument would be null.
                Bind("MotDePasseOublie", login, home, "OpenObject", home.m_ResetPasswordPopup);
                Transform reset = home.m_ResetPasswordPopup.transform;
                home.m_ResetPassMail = Ui<TMP_InputField>("m_ResetPassMail", reset);
                home.m_ResetPassLogin = Ui<TMP_InputField>("m_ResetPassLogin", reset);
                home.m_ResetError = Ui<TextMeshProUGUI>("m_ResetError", reset);
                home.m_ResetError.gameObject.SetActive(false);
                Bind("Envoyer", reset, home, "ResetPassword");

                home.m_ConnexionCRMPopUp = Popup("m_ConnexionCRMPopUp", h);
                Transform crm = home.m_ConnexionCRMPopUp.transform;
                home.m_PromoteursDropDown = Ui<TMP_Dropdown>("m_PromoteursDropDown", crm);
                home.m_ProgramsDropDown = Ui<TMP_Dropdown>("m_ProgramsDropDown", crm);
                // This Connexion button is a separate object from the one in the login window:
                // same name, different parent.
                Bind("Connexion", crm, home, "ConnectToUrl");

                home.m_PopupCGVDIVE = Popup("m_PopupCGVDIVE", h);
                home.m_TextCGVDIVE = Ui<TextMeshProUGUI>("m_TextCGVDIVE", home.m_PopupCGVDIVE.transform);
                Bind("Accepter", home.m_PopupCGVDIVE.transform, home, "ValidateCGVDIVE");
                home.m_PopupCGVPromoteur = Popup("m_PopupCGVPromoteur", h);
                home.m_TextCGVPromoteur = Ui<TextMeshProUGUI>("m_TextCGVPromoteur", home.m_PopupCGVPromoteur.transform);
                // Each CGV popup has its own Accepter button bound to its own validate method.
                Bind("Accepter", home.m_PopupCGVPromoteur.transform, home, "ValidateCGVPromoteur");
                home.m_CGVUpdatedPopup = Popup("m_CGVUpdatedPopup", h);
                // The close button passes its own popup to CloseObject.
                Bind("Fermer", home.m_CGVUpdatedPopup.transform, home, "CloseObject", home.m_CGVUpdatedPopup);

                // No button is made for this popup here.
                home.m_NoAppartPopUp = Popup("m_NoAppartPopUp", h);
                home.m_NewVersionPopup = Popup("m_NewVersionPopup", h);
                Bind("Telecharger", home.m_NewVersionPopup.transform, home, "DLNewVersion");
                home.m_OnDownload = Popup("m_OnDownload", h);
                // There are two progress pairs, each an image plus a percentage text: the DL pair
                // inside the download popup and the plain pair inside the validate popup.
                home.m_RoundLoadingDL = Ui<Image>("m_RoundLoadingDL", home.m_OnDownload.transform);
                home.m_PercentTextDL = Ui<TextMeshProUGUI>("m_PercentTextDL", home.m_OnDownload.transform);
                home.m_ValidatePopUp = Popup("m_ValidatePopUp", h);
                home.m_RoundLoading = Ui<Image>("m_RoundLoading", home.m_ValidatePopUp.transform);
                home.m_PercentText = Ui<TextMeshProUGUI>("m_PercentText", home.m_ValidatePopUp.transform);
            });
        }

        /// <summary>
        /// Creates a UI object and deactivates it, so the object and everything later made under it
        /// stays hidden until code activates it.
        /// </summary>
        private static GameObject Popup(string name, Transform parent)
        {
            GameObject popup = Wiring.Ui(name, parent);
            popup.SetActive(false);
            return popup;
        }

        /// <summary>
        /// Creates a UI object with T as its single requested component and returns that component.
        /// </summary>
        private static T Ui<T>(string name, Transform parent) where T : Component
        {
            return Wiring.Ui(name, parent, typeof(T)).GetComponent<T>();
        }

        // Un bouton lie dans la scene a une methode d'un script.
        private static void Bind(string name, Transform parent, MonoBehaviour target, string method, params object[] args)
        {
            // Any args are stored with the listener and passed to the method on each click, as the
            // footer index and the popup object are.
            Ui<Button>(name, parent).onClick.AddPersistentListener(target, method, args);
        }

        private static void BuildViewer()
        {
            // Order matters in this builder. Footer sets the colours that Panels copies,
            // CalendarPage creates m_CalendarRight before the MIVATIX manager reads it, the
            // category objects exist before Propagation, and the loader and lights exist before
            // Viewer.
            Build(false, staging =>
            {
                GameObject cam = Root("Main Camera", staging, typeof(Camera), typeof(AmplifyOcclusionEffect), typeof(PostProcessLayer), typeof(PostProcessVolume));
                cam.tag = "MainCamera";
                // The volume gets a fresh, empty profile created at runtime, so it starts with no
                // effect settings.
                cam.GetComponent<PostProcessVolume>().profile = ScriptableObject.CreateInstance<PostProcessProfile>();
                Wiring.Add<Camera>(cam);
                Wiring.Add<OrbitControls>(cam);

                GameObject canvas = Canvas(staging);
                // The CanvasManager lives on the canvas object itself, and the later helpers
                // parent their UI under its transform.
                CanvasManager canvasManager = Wiring.Add<CanvasManager>(canvas);
                Footer(canvasManager);
                Wiring.Add<GuiManager>(Wiring.Ui("GuiManager", canvas.transform));
                LotPages(canvasManager);
                CalendarPage(canvasManager);
                // Les meubles charges se rangent sous cet objet a l'origine de la scene.
                Wiring.Named("m_ObjNull", Root("m_ObjNull", staging));
                Panels(canvasManager, canvas.transform);

                GameObject loader = Root("Appartement", staging, typeof(GLTFComponent));
                Wiring.Add<LoadFile>(loader).m_FileName = ModelFile;

                MIVATIXManager manager = Wiring.Add<MIVATIXManager>(Root("MIVATIXManager", staging));
                // Points at the right half of the calendar page built by CalendarPage a few lines
                // earlier.
                manager.m_CParent = canvasManager.m_CalendarRight.transform;
                // There are twelve flags, one for each entry of the categories array below.
                manager.mivatixEnable = new bool[] { true, true, true, true, true, true, true, true, true, true, true, true };
                Type[] categories =
                {
                    typeof(MIVATIXElectrique), typeof(MIVATIXSol), typeof(MIVATIXPeinture), typeof(MIVATIXSalleDeBain),
                    typeof(MIVATIXPlinthe), typeof(MIVATIXCuisine), typeof(MIVATIXPorte), typeof(MIVATIXPlomberie),
                    typeof(MIVATIXCloison), typeof(MIVATIXPlafond), typeof(MIVATIXCouleur), typeof(MIVATIXMenuiserie)
                };
                // Chaque categorie s'inscrit a son index dans son Start : l'inspecteur laisse les places vides.
                for (int i = 0; i < categories.Length; i++)
                {
                    // Each category gets a child named after its type and carrying that component,
                    // under the manager.
                    Root(categories[i].Name, manager.transform, categories[i]);
                    // This only reserves slot i; the entry stays null until the category fills it.
                    manager.m_MIVATIXList.Add(null);
                    // The cast assumes the array order matches the numeric values of TypeMIVATIX:
                    // index 0, MIVATIXElectrique, is queued as (TypeMIVATIX)0.
                    manager.m_LoadingOrder.Add((TypeMIVATIX)i);
                }
                // Les modifications globales (etiquettes personnalisables) et les options s'inscrivent de meme.
                MIVATIXParent global = Root("MIVATIXGlobal", manager.transform, typeof(MIVATIXParent)).GetComponent<MIVATIXParent>();
                // Global has no entry in the categories array, so its type and key string are set
                // by hand.
                global.m_TypeMIVATIX = TypeMIVATIX.Global;
                global.m_MIVATIXType = "global";
                Root("MIVATIXOptions", manager.transform, typeof(MIVATIXOptions));
                // These two extra null slots bring m_MIVATIXList to 14 entries, while only Options
                // is appended to the loading order, making 13 entries there.
                manager.m_MIVATIXList.Add(null);
                manager.m_MIVATIXList.Add(null);
                manager.m_LoadingOrder.Add(TypeMIVATIX.Options);
                // Propagation finds the MIVATIXElectrique and MIVATIXPorte components among the
                // manager's children, so it has to run after the loop that creates them.
                Propagation(canvasManager, canvas.transform, manager);

                // LoadingManager.root is read once, at build time, and concatenated as-is with the
                // relative folder.
                Wiring.Add<ObjectManager>(Root("ObjectManager", staging)).m_ModelPath = LoadingManager.root + "library/models";
                Partitions(Wiring.Add<CloisonManager>(Root("CloisonManager", staging)), canvasManager, staging);
                LightManager lights = Wiring.Add<LightManager>(Root("LightManager", staging));
                FpsCounter(Wiring.Add<InputController>(Root("InputController", staging)), canvas.transform);
                // Viewer receives the loader's LoadFile and the camera transform so the head light
                // can be parented to the camera and handed to both LightManager and LoadFile.
                Viewer(canvasManager, loader.GetComponent<LoadFile>(), lights, cam.transform, staging);
            });
        }

        // La visionneuse seule : le modele, ses meubles et ses etiquettes, une camera orbitale et une lumiere ponctuelle.
        private static void BuildImport()
        {
            // The import scene builds its own LoadingManager and MaterialManager, because it does
            // not go through the home scene.
            Build(false, staging =>
            {
                Wiring.Add<LoadingManager>(Root("LoadingManager", staging));
                Wiring.Add<MaterialManager>(Root("MaterialManager", staging));
                GameObject cam = Root("Main Camera", staging, typeof(Camera));
                cam.tag = "MainCamera";
                Wiring.Add<Camera>(cam);
                Wiring.Add<OrbitControls>(cam);
                Wiring.Add<Light>(Root("Point Light", staging, typeof(Light)));
                // Les gestionnaires que les etiquettes appellent
                GameObject canvas = Canvas(staging);
                Wiring.Add<CanvasManager>(canvas);
                Wiring.Add<MIVATIXManager>(Root("MIVATIXManager", staging));
                Wiring.Add<ObjectManager>(Root("ObjectManager", staging));
                Wiring.Add<CloisonManager>(Root("CloisonManager", staging));
                FpsCounter(Wiring.Add<InputController>(Root("InputController", staging)), canvas.transform);
                // Pas de chargeur de l'appartement du client dans cette scene : ce que l'interface en nomme reste inactif.
                Wiring.Add<LoadFile>(Root("LoadFile", staging)).enabled = false;

                ImportAppartement viewer = Wiring.Add<ImportAppartement>(Root("Appartement", staging, typeof(GLTFComponent)));
                // import must be four '/'-separated integers: "12/3/45/678" gives ids {12, 3, 45,
                // 678}. Fewer than four parts throws IndexOutOfRangeException on the lines below,
                // a non-numeric part makes int.Parse throw FormatException, and a null import
                // throws NullReferenceException. Parts after the fourth are ignored.
                int[] ids = Array.ConvertAll(import.Split('/'), int.Parse);
                viewer.idProgram = ids[0];
                viewer.idIlot = ids[1];
                viewer.idBuilding = ids[2];
                viewer.idAppartement = ids[3];
                // Separate empty roots for the furniture and the labels the viewer loads.
                viewer.m_ObjNull = Root("ObjNull", staging);
                viewer.m_LabelNull = Root("LabelNull", staging);
            });
        }

        // Le pied de page en bas de l'ecran, dans une barre que le code masque en 360 : un bouton par page (Accueil, Calendrier,
        // Configurateur, Mon projet), dont le code colore l'icone et le texte.
        private static void Footer(CanvasManager canvas)
        {
            // Screen.height is read once at build time, so a later window resize does not move the
            // footer.
            GameObject footer = Wiring.Ui("Footer", canvas.transform);
            ((RectTransform)footer.transform).anchoredPosition = new Vector2(0, 60 - Screen.height / 2f);
            Transform bar = Wiring.Ui("Buttons", footer.transform).transform;
            // This active colour is copied later by Panels for the current apartment in the list.
            canvas.m_FooterActivateColor = new Color(0.44f, 0.76f, 0.66f);
            canvas.m_FooterDesactivateColor = Color.white;
            string[] pages = { "Accueil", "Calendrier", "Configurateur", "Mon projet" };
            // The array length follows the four page names.
            canvas.m_FooterButton = new GameObject[pages.Length];
            for (int i = 0; i < pages.Length; i++)
            {
                Button button = Ui<Button>("m_FooterButton" + i, bar);
                // Each button stores its own index 0 to 3 as the listener argument, so
                // SelectFooterButton learns which page was pressed.
                button.onClick.AddPersistentListener(canvas, "SelectFooterButton", i);
                ((RectTransform)button.transform).anchoredPosition = new Vector2((i - 1.5f) * 120, 0);
                Wiring.Ui("Icon", button.transform, typeof(Image));
                Ui<TextMeshProUGUI>("Text", button.transform).text = pages[i];
                canvas.m_FooterButton[i] = button.gameObject;
            }
        }

        // Les pages du lot, leurs carrousels de part et d'autre du centre : l'appartement (ses images a gauche, ses variantes a
        // droite) et le programme.
        private static void LotPages(CanvasManager canvas)
        {
            // The apartment page holds two carousels, at x −500 and +500; the program page holds
            // one, at −500.
            Transform appart = Placeholder("m_ContentLotAppart", canvas.transform).transform;
            canvas.m_CarouselAppartement = CarouselFrame("m_CarouselAppartement", appart, -500);
            canvas.m_CarouselCloisonnement = CarouselFrame("m_CarouselCloisonnement", appart, 500);
            canvas.m_CarouselProgram = CarouselFrame("m_CarouselProgram", Placeholder("m_ContentLotProgram", canvas.transform).transform, -500);
        }

        // Un carrousel et, a cote de lui dans un cadre, ses fleches, son texte d'attente et l'image qui le remplace quand il est
        // vide : le carrousel vide ses enfants a chaque chargement.
        private static Carousel CarouselFrame(string name, Transform parent, float x)
        {
            // Substring(2) drops the two-character prefix, so "m_CarouselAppartement" names the
            // frame "CarouselAppartement" and the carousel keeps the full name inside it. Every
            // caller passes an m_ name.
            Transform frame = Wiring.Ui(name.Substring(2), parent).transform;
            ((RectTransform)frame).anchoredPosition = new Vector2(x, 0);
            Carousel carousel = Wiring.Ui(name, frame, typeof(CanvasGroup), typeof(Carousel)).GetComponent<Carousel>();
            // The arrows are siblings of the carousel inside the frame, not its children.
            carousel.m_LeftButton = Arrow("m_LeftButton", frame, carousel, -1);
            carousel.m_RightButton = Arrow("m_RightButton", frame, carousel, 1);
            carousel.m_Placeholder = Ui<TextMeshProUGUI>("m_Placeholder", frame);
            carousel.m_OverridedImage = Ui<Image>("m_OverridedImage", frame);
            return carousel;
        }

        private static Button Arrow(string name, Transform frame, Carousel carousel, int direction)
        {
            // Places the arrow 110 units left or right of the frame centre: direction −1 gives x =
            // −110 and +1 gives +110.
            Button arrow = Ui<Button>(name, frame);
            ((RectTransform)arrow.transform).anchoredPosition = new Vector2(direction * 110, 0);
            // The same direction is stored as the click argument for MoveCarousel.
            arrow.onClick.AddPersistentListener(carousel, "MoveCarousel", direction);
            return arrow;
        }

        // La page du calendrier : le mois a gauche (sa grille garde les 7 en-tetes des jours), les echeances a droite.
        private static void CalendarPage(CanvasManager canvas)
        {
            canvas.m_ContentCalendar = Wiring.Ui("m_ContentCalendar", canvas.transform);
            canvas.m_CalendarLeft = Wiring.Ui("m_CalendarLeft", canvas.m_ContentCalendar.transform);
            canvas.m_CalendarRight = Wiring.Ui("m_CalendarRight", canvas.m_ContentCalendar.transform);
            Calendar calendar = Wiring.Add<Calendar>(Wiring.Ui("Calendar", canvas.m_CalendarLeft.transform));
            calendar.m_MonthDisplay = Ui<TextMeshProUGUI>("Month", calendar.transform);
            calendar.m_YearDisplay = Ui<TextMeshProUGUI>("Year", calendar.transform);
            // A mid grey, opaque.
            calendar.m_WeekendColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            calendar.m_ParentCalendar = Wiring.Ui("Days", calendar.transform);
            // The headers are laid out Monday first, with each text set to its own short name.
            foreach (string day in new[] { "Lu", "Ma", "Me", "Je", "Ve", "Sa", "Di" })
            {
                Ui<TextMeshProUGUI>(day, calendar.m_ParentCalendar.transform).text = day;
            }
        }

        // Les outils des cloisons : couleurs d'etat, cotes, poignees de deplacement et choix de type.
        private static void Partitions(CloisonManager cloisons, CanvasManager canvas, Transform staging)
        {
            // The list index is the state index: 0 is white, up to 4, which is red.
            cloisons.m_CloisonColorState.AddRange(new[] { Color.white, Color.cyan, Color.green, Color.yellow, Color.red });
            // Four dimension lines, each a LineRenderer paired with a 3D text, made at the staging
            // root rather than under the manager.
            for (int i = 0; i < 4; i++)
            {
                cloisons.m_Cotations.Add(new CloisonManager.Cotations
                {
                    line = Root("Cotation" + i, staging, typeof(LineRenderer)).GetComponent<LineRenderer>(),
                    text3D = Root("CotationText" + i, staging, typeof(TextMeshPro)).GetComponent<TextMeshPro>()
                });
            }

            GameObject handlers = Root("MovementHandlers", staging, typeof(CloisonMovementHandlers));
            // The handle set starts inactive, so the handles stay hidden until the code activates
            // them.
            handlers.SetActive(false);
            CloisonMovementHandlers movement = handlers.GetComponent<CloisonMovementHandlers>();
            // Les poignees gauche et droite se tiennent au-dessus des cloisons de 2,5 m : la vue d'en haut les voit toutes deux.
            movement.m_Left = Handle<HandlerCloison>("Left", handlers.transform, MovementDirection.Left);
            // Turning the left handle 180° about Y makes it the mirror of the right one. The pair
            // sits 0.6 m on either side of the centre.
            movement.m_Left.transform.localEulerAngles = new Vector3(0, 180, 0);
            movement.m_Left.transform.localPosition = new Vector3(-0.6f, 2.8f, 0);
            movement.m_Right = Handle<HandlerCloison>("Right", handlers.transform, MovementDirection.Right);
            movement.m_Right.transform.localPosition = new Vector3(0.6f, 2.8f, 0);
            movement.m_Center = Handle<HandlerPorte>("Center", handlers.transform, MovementDirection.Static);
            movement.m_SensParent = Root("Sens", handlers.transform);
            movement.m_GSens = Handle<GizmoSens>("GizmoSens", movement.m_SensParent.transform, MovementDirection.Static);
            movement.m_GTirant = Handle<GizmoTirant>("GizmoTirant", movement.m_SensParent.transform, MovementDirection.Static);
            // The two gizmos are stacked under Sens, at 0.3 m and 1.2 m.
            movement.m_GSens.transform.localPosition = new Vector3(0, 0.3f, 0);
            movement.m_GTirant.transform.localPosition = new Vector3(0, 1.2f, 0);
            cloisons.m_MovementHandlers = movement;

            canvas.m_PossibleChangeCheckCloison = new System.Collections.Generic.List<CloisonOptionButton>();
            // The bound is inclusive, so one button is made for each CloisonType value from 0 to
            // Delete, and a button's list index equals its enum value. The GetRange call below
            // relies on this.
            for (int i = 0; i <= (int)CloisonType.Delete; i++)
            {
                CloisonOptionButton option = Wiring.Ui("CloisonOption" + i, canvas.transform, typeof(CloisonOptionButton)).GetComponent<CloisonOptionButton>();
                option.m_ButtonLinkedType = (CloisonType)i;
                canvas.m_PossibleChangeCheckCloison.Add(option);
            }
            canvas.m_OpenModifierPanelCloison = new System.Collections.Generic.List<CanvasManager.OpenPanelCloisonAssociation>();
            // Les sections suivent CloisonParent.m_TypeAssociation : verrières, types de base, demi-cloison.
            foreach ((CloisonType first, int count) in new[] { (CloisonType.MiVerriere, 2), (CloisonType.Base, 3), (CloisonType.Demi, 1) })
            {
                CanvasManager.OpenPanelCloisonAssociation section = new CanvasManager.OpenPanelCloisonAssociation();
                // The object names end in the count, so the three sections are named
                // CloisonSection2, CloisonSection3 and CloisonSection1.
                section.m_OpenModifierTitle = Wiring.Ui("CloisonSection" + count, canvas.transform, typeof(OpenPanelCloison)).GetComponent<OpenPanelCloison>();
                section.m_AssociatedButton = canvas.m_PossibleChangeCheckCloison.GetRange((int)first, count);
                canvas.m_OpenModifierPanelCloison.Add(section);
            }
        }

        /// <summary>
        /// Builds a box-collided 3D handle scaled to 0.4 and placed on layer 10, the "Handlers"
        /// layer named in Register. It stores the movement direction on the Handler component.
        /// </summary>
        private static T Handle<T>(string name, Transform parent, MovementDirection direction) where T : Handler
        {
            GameObject go = Child3D(name, parent, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(T));
            go.transform.localScale = Vector3.one * 0.4f;
            go.layer = 10;
            T handle = go.GetComponent<T>();
            handle.m_Direction = direction;
            return handle;
        }

        // Le compteur d'images en haut a gauche de l'ecran, que Ctrl+K affiche et masque.
        private static void FpsCounter(InputController input, Transform canvas)
        {
            input.m_FPSCount = Ui<TextMeshProUGUI>("m_FPSCount", canvas);
            ((RectTransform)input.m_FPSCount.transform).anchoredPosition = new Vector2(80 - Screen.width / 2f, Screen.height / 2f - 30);
            input.m_FPSCount.gameObject.SetActive(false);
        }

        // Un objet de l'interface que les champs de ce nom designent, qui prend les composants qu'on lui demande.
        private static GameObject Placeholder(string name, Transform parent)
        {
            GameObject go = Wiring.Named(name, Wiring.Ui(name, parent));
            Engine.MarkPlaceholder(go);
            return go;
        }

        // Les etiquettes par type sous m_LabelNull, les listes avec les enfants fixes qu'elles gardent, les infobulles des
        // categories, les saisons, l'heure et la lampe frontale.
        private static void Viewer(CanvasManager canvas, LoadFile loader, LightManager lights, Transform cam, Transform staging)
        {
            // Eleven empty groups, each registered by name, sit under this root for labels of each
            // kind.
            GameObject labels = Wiring.Named("m_LabelNull", Root("m_LabelNull", staging));
            foreach (string name in new[] { "m_LabelSol", "m_LabelPeinture", "m_LabelPlinthe", "m_LabelElectrique", "m_LabelSalleDeBain",
                "m_LabelBaignoireDouche", "m_LabelInfo", "m_Label360", "m_LabelFaience", "m_LabelCamera", "m_LabelAutre" })
            {
                Wiring.Named(name, Root(name, labels.transform));
            }
            // Le choix de l'etage au bord droit de l'ecran, la liste des modifications au bord gauche.
            GameObject floors = Placeholder("m_FloorPopup", canvas.transform);
            ((RectTransform)floors.transform).anchoredPosition = new Vector2(Screen.width / 2f - 80, 0);
            Wiring.Ui("Title", floors.transform, typeof(TextMeshProUGUI));

            ContentListModification project = Ui<ContentListModification>("m_ModificationScroll", canvas.transform);
            ((RectTransform)project.transform).anchoredPosition = new Vector2(80 - Screen.width / 2f, 0);
            project.m_Content = Wiring.Ui("m_Content", project.transform);
            project.m_TitleIcon = Ui<Image>("m_TitleIcon", project.m_Content.transform);
            project.m_TitleText = Ui<TextMeshProUGUI>("m_TitleText", project.m_Content.transform);
            canvas.m_ModificationScroll = project;

            // There are thirteen category buttons, each with a child "Tooltip" that carries an
            // AnimTooltip.
            foreach (string name in new[] { "m_ElectriciteButton", "m_SolButton", "m_PeintureButton", "m_SalleDeauButton", "m_PlintheButton", "m_CuisineButton",
                "m_PorteButton", "m_PlomberieButton", "m_CloisonButton", "m_FauxPlafondButton", "m_CouleurButton", "m_MenuiserieButton", "m_OptionButton" })
            {
                Wiring.Ui("Tooltip", Placeholder(name, canvas.transform).transform, typeof(AnimTooltip));
            }

            // The light window starts hidden and holds the seasons, the time slider and the
            // head-light toggle.
            GameObject popup = Placeholder("m_LightPopup", canvas.transform);
            popup.SetActive(false);
            foreach (string key in new[] { "spring", "summer", "autumn", "winter" })
            {
                SeasonBehaviour season = Wiring.Ui(key, popup.transform, typeof(Button), typeof(SeasonBehaviour)).GetComponent<SeasonBehaviour>();
                season.key = key;
                // Each season button passes its own key to ChangeSeason and is added to
                // m_CheckSeason in the order spring, summer, autumn, winter.
                season.GetComponent<Button>().onClick.AddPersistentListener(lights, "ChangeSeason", key);
                lights.m_CheckSeason.Add(season);
            }
            // As a child of the camera, the head light moves and turns with it.
            GameObject head = Root("HeadLight", cam, typeof(Light));
            lights.m_HeadLight = head.GetComponent<Light>();
            // LoadFile gets the GameObject, while LightManager gets its Light component.
            loader.m_HeadLight = head;
            lights.m_TimeSlider = BoundSlider("m_TimeSlider", popup.transform, lights, "SlideTime");
            Toggle toggle = Ui<Toggle>("HeadLightToggle", popup.transform);
            toggle.isOn = true;
            // The toggle passes its own GameObject as the fixed argument to ToggleHeadLight.
            toggle.onValueChanged.AddPersistentListener(loader, "ToggleHeadLight", toggle.gameObject);
        }

        // Les prefabs que le code instancie, avec les composants qu'il attend sur leurs copies.
        private static GameObject MakePrefab(string field)
        {
            // The prefab is built and filled first; the raycast and button steps below then apply
            // to whatever PrefabFor produced.
            GameObject prefab = PrefabFor(field);
            Wiring.Fill(prefab);
            // Un prefab fait pour un champ laisse vide ne retient pas le pointeur, comme les objets de remplacement.
            foreach (Graphic graphic in prefab.GetComponentsInChildren<Graphic>(true))
            {
                // The true argument also reaches Graphics on inactive children, such as the hidden
                // m_InfoGO and m_Expired popups.
                graphic.raycastTarget = false;
            }
            // Le bouton d'une ligne de choix appelle son OnSelect, lie dans le prefab.
            Button button = prefab.GetComponent<Button>();
            // Takes the first of the five row types present on the prefab, in the order written.
            MonoBehaviour row = (MonoBehaviour)prefab.GetComponent<MaterialIteration>() ?? (MonoBehaviour)prefab.GetComponent<FaienceIteration>()
                ?? (MonoBehaviour)prefab.GetComponent<ObjectListIteration>() ?? (MonoBehaviour)prefab.GetComponent<PorteTypeButton>()
                ?? prefab.GetComponent<PorteModelButton>();
            // Prefabs without a Button, or without any of those five row components, get no
            // listener.
            if (button != null && row != null)
            {
                button.onClick.AddPersistentListener(row, "OnSelect");
            }
            return prefab;
        }

        private static GameObject PrefabFor(string field)
        {
            // Field names not listed here fall through to the default case, which builds a generic
            // button with a text child.
            switch (field)
            {
                case "m_FurniturePrefab":
                    return Prefab3D(field, typeof(FurnitureBehaviour), typeof(GLTFComponent), typeof(MovementBehaviour), typeof(Rigidbody));
                case "m_GroupPrefab":
                    return Prefab3D(field, typeof(GroupBehaviour), typeof(Rigidbody), typeof(MovementBehaviour));
                case "m_LabelPrefab":
                    // A label is a clickable sphere collider with a separate mesh child for its
                    // icon.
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
                case "m_ModelPrefab":
                    // m_ModelPrefab gets ObjectMenuiserieIteration, and m_ObjectIterationPrefab
                    // gets ObjectListIteration.
                    GameObject item = Wiring.Prefab(field, typeof(Image), typeof(Button),
                        field == "m_ModelPrefab" ? typeof(ObjectMenuiserieIteration) : typeof(ObjectListIteration));
                    // La fiche de l'objet, que ToggleInformation ouvre et ferme.
                    item.GetComponent<ObjectListIteration>().m_InfoGO = Popup("m_InfoGO", item.transform);
                    return item;
                case "m_PorteTypePrefab":
                    return Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(PorteTypeButton));
                case "m_PorteModelPrefab":
                    GameObject model = Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(PorteModelButton));
                    // La fiche du modele, que ToggleInformation ouvre et ferme.
                    model.GetComponent<PorteModelButton>().m_InfoGO = Popup("m_InfoGO", model.transform);
                    return model;
                case "m_OptionPrefab":
                    return Wiring.Prefab(field, typeof(OptionElement));
                case "m_MPPrefab":
                    GameObject project = Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(MyProjectElement), typeof(ApplyGUI));
                    // L'icone et le nom de la categorie, que ApplyGUI remplit.
                    project.GetComponent<ApplyGUI>().m_Icons = new[] { Ui<Image>("Icon", project.transform) };
                    GameObject infos = Wiring.Ui("Infos", project.transform);
                    project.GetComponent<ApplyGUI>().m_Texts = new[] { Ui<TextMeshProUGUI>("Title", infos.transform) };
                    Wiring.Ui("State", infos.transform, typeof(Image));
                    return project;
                case "m_CPrefab":
                    // A calendar row carries five components. Its icon and title are direct
                    // children, unlike the project row, whose title sits under Infos.
                    GameObject row = Wiring.Prefab(field, typeof(Image), typeof(Button), typeof(CalendarElement), typeof(ApplyGUI), typeof(CalendarMivatixItem));
                    ApplyGUI gui = row.GetComponent<ApplyGUI>();
                    gui.m_Icons = new[] { Ui<Image>("Icon", row.transform) };
                    gui.m_Texts = new[] { Ui<TextMeshProUGUI>("Title", row.transform) };
                    // La marque d'echeance passee, que le code ne montre pas.
                    row.GetComponent<CalendarElement>().m_Expired = Popup("m_Expired", row.transform);
                    return row;
                case "m_ImagePrefab":
                    // The card's own Image and an inner child Image are two separate graphics.
                    GameObject image = Wiring.Prefab(field, typeof(Image), typeof(ConfigurationCard));
                    Wiring.Ui("Image", image.transform, typeof(Image));
                    return image;
                default:
                    GameObject button = Wiring.Prefab(field, typeof(Image), typeof(Button));
                    Wiring.Ui("Text", button.transform, typeof(TextMeshProUGUI));
                    return button;
            }
        }

        /// <summary>
        /// A 3D prefab is placed under Wiring.prefabRoot, not under staging.
        /// </summary>
        private static GameObject Prefab3D(string name, params Type[] components)
        {
            return Child3D(name, Wiring.prefabRoot, components);
        }

        private static GameObject Child3D(string name, Transform parent, params Type[] components)
        {
            // The constructor adds all the given components at once. SetParent with false keeps
            // the local values, so the object sits at the parent's origin.
            GameObject go = new GameObject(name, components);
            go.transform.SetParent(parent, false);
            Blank(go);
            return go;
        }

        // Un rendu porte un materiau blanc, comme dans un prefab de Unity.
        private static void Blank(GameObject go)
        {
            // Only objects that have a Renderer are touched. Each call creates a new Material, so
            // no two objects share one here.
            if (go.GetComponent<Renderer>() is Renderer renderer)
            {
                // The material uses Unity's built-in "Standard" shader, found by name.
                renderer.sharedMaterial = new Material(Shader.Find("Standard"));
            }
        }

        // Les panneaux de l'interface que le code ouvre, ferme ou vide par leur place dans la scene.
        private static void Panels(CanvasManager manager, Transform canvas)
        {
            // Les cloisons ont leur propre canvas, que la categorie allume et eteint, avec leur fenetre generale.
            GameObject surface = Wiring.Ui("m_SurfaceCanvas", canvas, typeof(Canvas));
            // The surface canvas is a nested Canvas that starts disabled, and the cloison general
            // popup lives inside it.
            surface.SetActive(false);
            manager.m_SurfaceCanvas = surface.GetComponent<Canvas>();
            manager.m_CloisonGeneralPopup = Wiring.Ui("m_CloisonGeneralPopup", surface.transform);
            // Le plan plein ecran s'ouvre en fondu avec son panneau, qui porte aussi le carrousel des plans.
            GameObject fullScreen = Wiring.Ui("FullScreenPlan", canvas, typeof(CanvasGroup));
            // The full-screen plan starts hidden. Its carousel is centred at x = 0 inside it.
            fullScreen.SetActive(false);
            manager.m_FSPlan = Ui<Image>("m_FSPlan", fullScreen.transform);
            manager.m_CarouselPlan = CarouselFrame("m_CarouselPlan", fullScreen.transform, 0);
            // La liste des appartements dans le cadre que OpenListAppart ouvre et ferme, et le bouton qui l'ouvre en haut a droite ;
            // le texte de l'appartement courant a la couleur active, comme le pied de page.
            manager.m_CanvasListAppart = Wiring.Ui("m_CanvasListAppart", canvas);
            manager.m_ListAppart = Wiring.Ui("m_ListAppart", manager.m_CanvasListAppart.transform);
            // This copies the colours Footer set earlier; if Panels ran before Footer, these would
            // be the fields' default values.
            manager.m_AppartActivateColor = manager.m_FooterActivateColor;
            manager.m_AppartDesactivateColor = manager.m_FooterDesactivateColor;
            Button apartments = Ui<Button>("ListeAppartements", canvas);
            // The button calls OpenListAppart with false as its argument.
            apartments.onClick.AddPersistentListener(manager, "OpenListAppart", false);
            ((RectTransform)apartments.transform).anchoredPosition = new Vector2(Screen.width / 2f - 80, Screen.height / 2f - 30);
            manager.m_ResetPosErrorPopupEP = Popup("m_ResetPosErrorPopupEP", canvas);
            // Les listes de choix gardent leur titre et leur bouton de fermeture ; elles, l'aide et la modification globale
            // d'une etiquette sont cachees jusqu'a ce que le code les ouvre.
            manager.m_ElectriqueModifierPopup = Fixed("m_ElectriqueModifierPopup", canvas, "Title", "Close");
            manager.m_ModificationChoicePanelPorte = Fixed("m_ModificationChoicePanelPorte", canvas, "Title", "Close");
            manager.m_TutoPopup = Popup("m_TutoPopup", canvas);
            manager.m_TutoText = Ui<TextMeshProUGUI>("m_TutoText", manager.m_TutoPopup.transform);
            manager.m_GlobalModifPopup = Popup("m_GlobalModifPopup", canvas);
            Transform global = manager.m_GlobalModifPopup.transform;
            manager.m_GlobalModifTitle = Ui<TextMeshProUGUI>("m_GlobalModifTitle", global);
            manager.m_GlobalModifDescription = Ui<TextMeshProUGUI>("m_GlobalModifDescription", global);
            manager.m_GlobalModifPrice = Ui<TextMeshProUGUI>("m_GlobalModifPrice", global);
            manager.m_GlobalModifImageOff = Ui<Image>("m_GlobalModifImageOff", global);
            manager.m_GlobalModifImageOn = Ui<Image>("m_GlobalModifImageOn", global);
            manager.m_GlobalModifSwitch = Ui<Toggle>("m_GlobalModifSwitch", global);
            // Les curseurs, en bas a droite, deplacent l'objet electrique ou de plomberie choisi le long de son mur.
            manager.m_LeftRightSliderElectrique = BoundSlider("m_LeftRightSliderElectrique", canvas, manager, "UpdatePositionSliderXElectrique");
            manager.m_TopDownSliderElectrique = BoundSlider("m_TopDownSliderElectrique", canvas, manager, "UpdatePositionSliderYElectrique");
            manager.m_LeftRightSliderPlomberie = BoundSlider("m_LeftRightSliderPlomberie", canvas, manager, "UpdatePositionSliderXPlomberie");
            Slider[] sliders = { manager.m_LeftRightSliderElectrique, manager.m_TopDownSliderElectrique, manager.m_LeftRightSliderPlomberie };
            // All three sliders sit 240 units in from the right edge and stack upward 110 apart
            // from 60 above the bottom. At 1080 pixels high, y is −480, −370 and −260.
            for (int i = 0; i < sliders.Length; i++)
            {
                ((RectTransform)sliders[i].transform).anchoredPosition = new Vector2(Screen.width / 2f - 240, 60 - Screen.height / 2f + 110 * i);
            }
        }

        // Les propositions d'appliquer le nouveau modele d'un objet electrique ou d'une porte aux identiques : Oui l'applique, et
        // chacun de ses deux boutons la ferme.
        private static void Propagation(CanvasManager canvas, Transform parent, MIVATIXManager manager)
        {
            // The electrical panel gets a text and a price; the door panel below gets only a
            // price.
            canvas.m_PropagateElecPanel = Propose("m_PropagateElecPanel", parent, manager.GetComponentInChildren<MIVATIXElectrique>(), "PropagateElecChangeToAll");
            canvas.m_PropagateElecText = Ui<TextMeshProUGUI>("m_PropagateElecText", canvas.m_PropagateElecPanel.transform);
            canvas.m_PropagateElecPrice = Ui<TextMeshProUGUI>("m_PropagateElecPrice", canvas.m_PropagateElecPanel.transform);
            canvas.m_PropagatePortePanel = Propose("m_PropagatePortePanel", parent, manager.GetComponentInChildren<MIVATIXPorte>(), "PropagateDoorChangeToAll");
            canvas.m_PropagatePortePrice = Ui<TextMeshProUGUI>("m_PropagatePortePrice", canvas.m_PropagatePortePanel.transform);
        }

        /// <summary>
        /// Creates a hidden panel whose buttons call methods on the given category component.
        /// </summary>
        private static GameObject Propose(string name, Transform parent, MonoBehaviour category, string propagate)
        {
            GameObject panel = Popup(name, parent);
            Button yes = Ui<Button>("Oui", panel.transform);
            // Oui has two listeners, run in the order added: first the propagate method, then
            // TogglePropagationPanel(false).
            yes.onClick.AddPersistentListener(category, propagate);
            yes.onClick.AddPersistentListener(category, "TogglePropagationPanel", false);
            // Non only closes the panel, with the same false argument.
            Bind("Non", panel.transform, category, "TogglePropagationPanel", false);
            return panel;
        }

        /// <summary>
        /// Creates a slider whose value changes call the named method on the target; no fixed
        /// argument is given.
        /// </summary>
        private static Slider BoundSlider(string name, Transform parent, MonoBehaviour target, string method)
        {
            Slider slider = Ui<Slider>(name, parent);
            slider.onValueChanged.AddPersistentListener(target, method);
            return slider;
        }

        /// <summary>
        /// Creates a hidden popup with one empty child for each given name, in order.
        /// </summary>
        private static GameObject Fixed(string name, Transform parent, params string[] children)
        {
            GameObject go = Popup(name, parent);
            foreach (string child in children)
            {
                Wiring.Ui(child, go.transform);
            }
            return go;
        }
    }
}
