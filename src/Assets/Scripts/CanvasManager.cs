/*
 * Drives the main user interface of an apartment configurator. It switches the header and footer
 * pages, fills apartment and program details, loads carousel images and authorisation flags from
 * the server, and shows the popups used to move, add, link or delete electrical, plumbing, door
 * and partition items. The class is a scene singleton reached through instance; MIVATIXManager,
 * InputController, ObjectManager and CloisonManager call into it, and it calls back into them from
 * button listeners it builds at runtime. PopulateModificationList builds the project summary: it
 * clears the list, runs one category display method that groups rows under piece panels kept in
 * m_PieceTitleList, then appends global rows. Server calls run as coroutines, so fields such as
 * m_Authorisations or m_IsPlanLoaded only hold fresh values after their coroutine finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using elronor;
using DG.Tweening;
using System.Linq;
using System.Globalization;

public class CanvasManager : MonoBehaviour
{
    public bool m_ForTablet = true;

    /// <summary>
    /// Static handle set by the first CanvasManager that runs Awake; other scripts and this class's
    /// own closures reach the UI through it.
    /// </summary>
    public static CanvasManager instance;

    //Call Server
    private readonly string m_ReadInterfaceAuthorisationPhp = "library/phps/unity/appartement/ReadInterfaceAuthorisation.php";
    /// <summary>
    /// Relative path of the activity endpoint used by PageAnalytics; LoadingManager.root is
    /// prefixed when the request is built, as it is for the authorisation path above.
    /// </summary>
    private readonly string m_SendActivity = "library/phps/unity/client/SendAction.php";
    /// <summary>
    /// Overwritten from the JSON reply in GetAuthorisationInterface; until that coroutine succeeds
    /// it keeps its previous value.
    /// </summary>
    public InterfaceAuthorisation m_Authorisations;

    [Header("Header")]
    public GameObject m_Header;
    public GameObject m_ButtonHeader;
    /// <summary>
    /// Header tabs indexed by SelectHeaderButton; each needs a TextMeshProUGUI on itself and a
    /// first child that is shown only while the tab is selected.
    /// </summary>
    public GameObject[] m_HeaderButton;
    public GameObject m_MIVATIXHeader;
    public TextMeshProUGUI m_MIVATIXHeaderPrice;

    [Header("InfoClient")]
    public TextMeshProUGUI m_DisplayAppartName;
    public TextMeshProUGUI m_ClientName;
    public GameObject m_CanvasListAppart;
    public GameObject m_ListAppart;
    public Color m_AppartActivateColor;
    public Color m_AppartDesactivateColor;

    [Header("Content")]
    public GameObject m_ContentLotAppart;
    public GameObject m_ContentLotProgram;
    public GameObject m_ContentCalendar;
    public GameObject m_ContentConfigurator;
    public GameObject m_ContentMyProject;

    [Header("Calendar")]
    public GameObject m_CalendarLeft;
    public GameObject m_CalendarRight;
    public Image m_SpecialCalendarImage;

    [Header("AppartInfo")]
    public TextMeshProUGUI m_DisplayAppartPiece;
    public TextMeshProUGUI m_DisplayAppartSurface;
    public TextMeshProUGUI m_DisplayAppartFloor;
    public TextMeshProUGUI m_DisplayAppartPrice;
    public TextMeshProUGUI m_DisplayAppartMIVATIXPrice;
    public Image m_AppartementImage;
    public Image m_ProgramImage;

    public Button m_360Button;
    public GameObject m_360ButtonParent;
    public MeshRenderer m_360RenderSphere;
    public GameObject m_ReturnFrom360;
    public Carousel m_CarouselAppartement;
    public Carousel m_CarouselPlan;
    public Carousel m_CarouselCloisonnement;
    public GameObject m_ReturnCRMButton;

    [Header("ProgrammeInfo")]
    public Image m_LogoPromoteurImage;
    public TextMeshProUGUI m_ContactInfo;
    public Carousel m_CarouselProgram;

    [Header("LeftMenuButton")]
    public GameObject m_ChangeCamButton;
    public GameObject m_ToggleMeuble;
    public GameObject m_ToggleLight;

    [Header("RightMenuButton")]
    public GameObject m_SolButton;
    public GameObject m_PlintheButton;
    public GameObject m_PeintureButton;
    public GameObject m_ElectriciteButton;
    public GameObject m_CuisineButton;
    public GameObject m_PorteButton;
    public GameObject m_PlomberieButton;
    public GameObject m_CloisonButton;
    public GameObject m_FauxPlafondButton;
    public GameObject m_SalleDeauButton;
    public GameObject m_OptionButton;
    public GameObject m_CouleurButton;
    public GameObject m_MenuiserieButton;
    /// <summary>
    /// Start appends the thirteen right-menu category buttons here in a fixed order, after any
    /// entries already set in the inspector.
    /// </summary>
    public List<GameObject> m_RightButtons;

    [Header("NullParent")]
    public GameObject m_ObjNull;
    public GameObject m_LabelNull;
    public GameObject m_LabelSol;
    public GameObject m_LabelPeinture;
    public GameObject m_LabelPlinthe;
    public GameObject m_LabelElectrique;
    public GameObject m_LabelSalleDeBain;
    public GameObject m_LabelBaignoireDouche;
    public GameObject m_LabelInfo;
    public GameObject m_Label360;
    public GameObject m_LabelFaience;
    public GameObject m_LabelCamera;
    public GameObject m_LabelAutre;

    [Header("Configurateur")]
    public GameObject m_LabelPopup;
    public TextMeshProUGUI m_LabelPopupTitle;
    public GameObject m_LightPopup;

    public GameObject m_ElectriqueSelectionPopup;
    public GameObject m_ElectriqueMovementPopup;
    public GeneralMenu m_LeftMenu;
    public GeneralMenu m_RightMenu;

    public GameObject m_RenderPopup;
    public TextMeshProUGUI m_RenderText;
    public GameObject m_CloseRenderButton;
    public TextMeshProUGUI m_RenderValidateText;

    public VanishingMessage m_Vanishing;

    [Header("LeftMenuElement")]
    public GameObject m_HideObject;
    public GameObject m_Mesure;
    public GameObject m_ChangeView;
    public GameObject m_Lighting;
    public GameObject m_Render;
    public GameObject m_PMR;
    public GameObject m_Help;

    [Header("Global Modification")]
    public GameObject m_GlobalModifPopup;
    public TextMeshProUGUI m_GlobalModifTitle;
    public TextMeshProUGUI m_GlobalModifDescription;
    public TextMeshProUGUI m_GlobalModifPrice;

    public Image m_GlobalModifImageOff;
    public Image m_GlobalModifImageOn;
    public Toggle m_GlobalModifSwitch;

    [Header("ElectriqueGeneralPopup")]
    public Button m_ElectriqueGeneralModifier;
    public Button m_ElectriqueGeneralLiaison;
    public Button m_ElectriqueGeneralSupprimer;
    public Button m_ElectriqueGeneralClose;

    [Header("ElectriqueMovePopup")]
    public Slider m_LeftRightSliderElectrique;
    public TMP_InputField m_LeftRightInputFieldElectrique;

    public TextMeshProUGUI m_LeftRightMinElectrique;
    public TextMeshProUGUI m_LeftRightMaxElectrique;

    public Slider m_TopDownSliderElectrique;
    public TMP_InputField m_TopDownInputFieldElectrique;

    public TextMeshProUGUI m_TopDownMinElectrique;
    public TextMeshProUGUI m_TopDownMaxElectrique;

    public Button m_ValidatePositionButtonElectrique;
    public Button m_ResetPositionButtonElectrique;

    [Header("ElectriqueDeletePopup")]
    public GameObject m_ElectriqueSupprimerPopup;
    public Button m_ElectriqueSupprimerValider;
    public Button m_ElectriqueSupprimerAnnuler;

    [Header("ElectriqueAjoutTechnique")]
    public GameObject m_ElectriciteAddPopup;
    /// <summary>
    /// Set to true by SetAddElectricObjectVisibility when the catalogue lists it checks are all
    /// empty; ToggleAddElectriquePopup then keeps the add popup closed. Nothing in this class sets
    /// it back to false.
    /// </summary>
    public bool m_AddElectriquePopupIsEmpty = false;

    public GameObject m_AddPrise;
    public GameObject m_AddPriseTV;
    public GameObject m_AddPriseRJ;
    public GameObject m_AddPriseUSB;
    public GameObject m_AddPriseSpeciales;
    public GameObject m_AddPriseExterieures;
    public GameObject m_AddInterrupteur;
    public GameObject m_AddApplique;
    public GameObject m_AddPlafonnier;

    [Header("ElectriqueLinkPopup")]
    public GameObject m_ElectriqueLinkPopup;

    [Header("ElectriqueModifierPopup")]
    public GameObject m_ElectriqueModifierPopup;

    [Header("ElectriqueVoletUniquePopup")]
    public GameObject m_VoletUniquePopup;
    public TextMeshProUGUI m_EditableVoletUniqueText;
    public TextMeshProUGUI m_VoletUniquePrice;

    public Toggle m_VoletUniqueToggle;
    public Button m_VoletUniqueValidate;
    public Button m_VoletUniqueCancel;

    [Header("ElectriqueVoletAllPopup")]
    public GameObject m_VoletAllPopup;
    public TextMeshProUGUI m_EditableVoletAllText;
    public TextMeshProUGUI m_VoletAllPrice;

    public Button m_VoletAllValidate;
    public Button m_VoletAllCancel;

    [Header("ElectriquePropagatePopup")]
    public GameObject m_PropagateElecPanel;
    public TextMeshProUGUI m_PropagateElecText;
    public TextMeshProUGUI m_PropagateElecPrice;

    [Header("PlomberieGeneralPopup")]
    public GameObject m_PlomberieGeneralPopup;
    public Button m_PlomberieMoveButton;
    public Button m_PlomberieChangeWallButton;
    public Button m_PlomberieDeleteButton;
    public Button m_PlomberieCloseButton;

    [Header("PlomberieAddPopup")]
    public GameObject m_PlomberieAddPopup;
    public Button m_PlomberieAddLLButton;

    [Header("PlomberieMovePopup")]
    public GameObject m_PlomberieMovePopup;
    public Slider m_LeftRightSliderPlomberie;
    public TMP_InputField m_LeftRightInputFieldPlomberie;

    public TextMeshProUGUI m_LeftRightMinPlomberie;
    public TextMeshProUGUI m_LeftRightMaxPlomberie;

    public Button m_ValidatePositionButtonPlomberie;
    public Button m_RemovePositionButtonPlomberie;
    public Button m_ResetPositionButtonPlomberie;

    [Header("PlomberieDeletePopup")]
    public GameObject m_PlomberieSupprimerPopup;
    public Button m_PlomberieSupprimerValider;
    public Button m_PlomberieSupprimerAnnuler;
    public GameObject m_ResetPosErrorPopupEP;

    [Header("Choice modification")]
    [Header("Salle de bain")]
    public GameObject m_OverviewPanel;
    public Button m_MitigeurButton;
    public Button m_PommeauDoucheButton;
    public Button m_VasqueButton;
    public Button m_SwitchDoucheBainButton;
    public Button m_PareDoucheButton;
    public Button m_SecheServietteButton;
    public Button m_HauteurFaienceButton;
    public Button m_LaveMainButton;
    public Button m_WCButton;
    public GameObject m_FaiencePanel;
    public FaienceElementBehaviour[] m_FaienceElementList;
    [Header("Mesh modification panel")]
    public GameObject m_ModificationPanel;
    public TextMeshProUGUI m_TitleText;

    [Header("Switch receiver panel")]
    public GameObject m_SwitchReceiverPanel;
    public Toggle m_SwitchReceiverToggle;
    public TextMeshProUGUI m_SwitchPrice;

    [Header("Tutoriel")]
    public GameObject m_TutoPopup;
    public TextMeshProUGUI m_TutoText;
    public GameObject m_NavPopup;

    [Header("General")]
    [Header("Porte")]
    public GameObject m_GeneralPanelPorte;
    public GameObject m_GeneralModifierPorte;
    public GameObject m_GeneralDeplacerPorte;
    public GameObject m_GeneralAjouterPorte;
    public GameObject m_GeneralSupprimerPorte;
    public GameObject m_GeneralOrientationPorte;

    public GameObject m_PopupModifierPorte;
    public ListingManager m_ListTypePorte;
    public GameObject m_ListContentTypePorte;
    public GameObject m_PorteTypePrefab;

    public ListingManager m_ListModelPorte;
    public GameObject m_ListContentModelPorte;
    public GameObject m_PorteModelPrefab;

    public GameObject m_SensPanelPorte;
    public TextMeshProUGUI m_OrientationPortePrix;
    public GameObject m_DeplacerPanelPorte;
    public TextMeshProUGUI m_DeplacerPortePrix;

    [Header("PorteLegacy")]
    public GameObject m_SummaryPanelPorte;
    public GameObject m_PanneauPorteButton;
    public GameObject m_EncadrementPorteButton;
    public GameObject m_PoigneePorteButton;
    public GameObject m_ModificationChoicePanelPorte;

    public GameObject m_PropagatePortePanel;
    public TextMeshProUGUI m_PropagatePortePrice;

    [Header("Options")]
    public GameObject m_OptionPopup;
    public GameObject m_OptionContent;
    public Button m_OptionValidate;

    public GameObject m_OptionPrefab;

    [Header("Menuiserie")]
    public GameObject m_CuisineMenu;
    public GameObject[] m_CuisineButtonList;
    public GameObject m_CuisineFinition;
    public GameObject m_CuisineFinitionContent;
    public GameObject m_MitigeurCuisineButton;
    public GameObject m_MitigeurCuisineModel;
    public GameObject m_MitigeurCuisineModelContent;

    public GameObject m_VasqueMenu;
    public GameObject m_MitigeurVasqueButton;
    public GameObject m_MitigeurVasqueModel;
    public GameObject m_MitigeurVasqueModelContent;
    public GameObject m_VasqueIntermediaire;
    public GameObject m_VasqueModelButton;
    public GameObject m_VasqueModel;
    public GameObject m_VasqueModelContent;
    public GameObject m_VasqueFinition;
    public GameObject m_VasqueFinitionContent;

    public GameObject m_FinitionPrefab;
    public GameObject m_ModelPrefab;
    public GameObject m_FinitionTitlePrefab;
    public GameObject m_FinitionListPrefab;

    public Image[] m_VLMIconToSwitch;
    public Sprite m_VasqueIcon;
    public Sprite m_LaveMainIcon;
    public TextMeshProUGUI[] m_VLMTextToSwitch;

    [Header("Cloisons")]
    public GameObject m_CloisonGeneralPopup;
    public GameObject m_DeplacerCloison;
    public TextMeshProUGUI m_DeplacerCloisonPrice;

    public GameObject m_ModifierCloison;

    public GameObject m_AddCloison;
    public TextMeshProUGUI m_AddCloisonPrice;

    public GameObject m_DeleteCloison;
    public TextMeshProUGUI m_DeleteCloisonPrice;

    public GameObject m_AddOuvertureCloison;
    public TextMeshProUGUI m_AddOuvertureCloisonPrice;

    public GameObject m_DeleteOuvertureCloison;
    public TextMeshProUGUI m_DeleteOuvertureCloisonPrice;

    /// <summary>
    /// Serializable pair edited in the inspector: one OpenPanelCloison entry and the
    /// CloisonOptionButton list tied to it, collected in m_OpenModifierPanelCloison.
    /// </summary>
    [System.Serializable]
    public class OpenPanelCloisonAssociation
    {
        public OpenPanelCloison m_OpenModifierTitle;
        public List<CloisonOptionButton> m_AssociatedButton;
    }
    public List<OpenPanelCloisonAssociation> m_OpenModifierPanelCloison;
    public List<CloisonOptionButton> m_PossibleChangeCheckCloison;

    public GameObject m_CloisonModifierPopup;
    public GameObject m_CloisonDeplacerPopup;
    public GameObject m_CloisonAjouterCloisonPopup;
    public GameObject m_CloisonSupprimerCloisonPopup;
    public GameObject m_CloisonAjouterOuverturePopup;
    public GameObject m_CloisonSupprimerOuverturePopup;
    public Button m_CloisonValiderSupprimerOuverturePopup;
    public GameObject m_CloisonBlockDeletePopup;
    public GameObject m_CloisonBlockChangePopup;
    public GameObject m_CloisonBlockChangeTypePortePopup;

    [Header("Cloisons")]
    public Canvas m_SurfaceCanvas;
    public GameObject m_SurfacePrefab;

    [Header("MyProject")]
    public ContentListModification m_ModificationScroll;
    public GameObject m_PieceTitlePrefab;
    public GameObject m_ModificationElementPrefab;
    /// <summary>
    /// Piece header panels created during the current summary build. Rows are grouped by matching a
    /// panel's m_PieceName text, so PopulateModificationList clears this list before each rebuild.
    /// </summary>
    public List<ModificationPiece> m_PieceTitleList = new List<ModificationPiece>();
    public Button m_SendRequest;
    public GameObject m_MiddleMPParent;
    public GameObject m_GeneratePlanMPParent;
    public GameObject m_ModifMobileParent;
    public TextMeshProUGUI m_MIVATIXOpenTT;
    public TextMeshProUGUI m_TextPlanGeneration;

    [Header("Footer")]
    public GameObject[] m_FooterButton;
    public Color m_FooterActivateColor;
    public Color m_FooterDesactivateColor;

    [Header("Prefabs")]
    public GameObject m_AppartButtonPrefab;
    public GameObject m_LabelTitlePrefab;
    public GameObject m_LabelListPrefab;
    public GameObject m_LabelLINEPrefab;
    public GameObject m_LabelIterationPrefab;
    public GameObject m_FaienceIterationPrefab;
    public GameObject m_ObjectIterationPrefab;
    public GameObject m_360ButtonPrefab;
    public GameObject m_FacePartPrefab;

    [Header("Icons")]
    public Sprite m_FPSIcon;
    public Sprite m_OrbitIcon;
    public Sprite m_Checked;
    public Sprite m_Unchecked;
    public Sprite m_MIVATIXSolLightGreen;
    public Sprite m_MIVATIXPeintureLightGreen;
    public Sprite m_MIVATIXPlintheLightGreen;
    public Sprite m_MIVATIXElectricityLightGreen;
    public Sprite m_MIVATIXPlomberieLightGreen;
    public Sprite m_TMASDBLightGreen;
    public Sprite m_MIVATIXPorteLightGreen;
    public Sprite m_MesureBlue;
    public Sprite m_MesureGreen;

    [Header("Fullscreen Popup")]
    public Image m_FSPlan;
    public TextMeshProUGUI m_ApercuLoadingText;

    [Header("Loading Popup")]
    public LoadingPopup m_LoadingPopupScript;
    public LoadingBar m_LoadingBarScript;
    public TextMeshProUGUI m_CoutLoadingText;

    /// <summary>
    /// Whether ToogleHelp last turned the help overlay on; flipped at the end of each call.
    /// </summary>
    bool helpActivate;
    /// <summary>
    /// Set by LoadFromFolder once plan images have finished loading; TogglePlan opens the
    /// full-screen plan only while it is true.
    /// </summary>
    public bool m_IsPlanLoaded;

    /// <summary>
    /// Category last passed to PopulateModificationList.
    /// </summary>
    public TypeMIVATIX lastProjectOpen;

    /// <summary>
    /// Tooltips that ToogleHelp closes and locks while help is on, restoring each one's open state
    /// when help is turned off.
    /// </summary>
    public List<AnimTooltip> m_TooltipList = new List<AnimTooltip>();

    public LoadFile m_FileLoader;
    public GameObject floatingCanvasElementsParent;
    public LightManager m_LightManager;
    public FloatingCanvasElement m_TTMesure;
    /// <summary>
    /// Sprite that TogglePlan places in the full-screen image once the plan is loaded.
    /// </summary>
    public Sprite m_PlanSprite;

    public Sprite m_ToggleEvannOff;
    public Sprite m_ToggleEvannOn;
    public Sprite m_ProgramAppercu;
    /// <summary>
    /// Keeps the first instance as the singleton. A later CanvasManager leaves instance unchanged
    /// and is not destroyed, so calls through instance keep reaching the first one.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }
    /// <summary>
    /// Colours footer tab 0 as active, shows the lot-apartment page with the button header, and
    /// fills m_RightButtons. Each child of footer tab 0 must carry an Image or else a
    /// TextMeshProUGUI, since the else branch reads the text component without a check.
    /// </summary>
    private void Start()
    {
        for (int i = 0; i < m_FooterButton[0].transform.childCount; i++)
        {
            if (m_FooterButton[0].transform.GetChild(i).GetComponent<Image>())
            {
                m_FooterButton[0].transform.GetChild(i).GetComponent<Image>().color = m_FooterActivateColor;
            }
            else
            {
                m_FooterButton[0].transform.GetChild(i).GetComponent<TextMeshProUGUI>().color = m_FooterActivateColor;
            }
        }

        // Same visible page state that SelectFooterButton(0) sets, without its analytics record or
        // header-tab reset.
        m_ButtonHeader.SetActive(true);
        m_MIVATIXHeader.SetActive(false);
        m_ContentLotAppart.SetActive(true);
        m_ContentLotProgram.SetActive(false);
        m_ContentCalendar.SetActive(false);
        m_ContentConfigurator.SetActive(false);
        m_ContentMyProject.SetActive(false);

        #region List RightButtons
        // The order of these additions fixes the order of m_RightButtons: floor, skirting, paint,
        // electricity, kitchen, door, plumbing, partition, false ceiling, bathroom, options,
        // colour, joinery.
        m_RightButtons.Add(m_SolButton);
        m_RightButtons.Add(m_PlintheButton);
        m_RightButtons.Add(m_PeintureButton);
        m_RightButtons.Add(m_ElectriciteButton);
        m_RightButtons.Add(m_CuisineButton);
        m_RightButtons.Add(m_PorteButton);
        m_RightButtons.Add(m_PlomberieButton);
        m_RightButtons.Add(m_CloisonButton);
        m_RightButtons.Add(m_FauxPlafondButton);
        m_RightButtons.Add(m_SalleDeauButton);
        m_RightButtons.Add(m_OptionButton);
        m_RightButtons.Add(m_CouleurButton);
        m_RightButtons.Add(m_MenuiserieButton);
        #endregion
    }
    /// <summary>
    /// Polls two keyboard shortcuts each frame. Left Ctrl+K flips the FPS counter held by
    /// InputController; Left Ctrl+Left Alt+E sets the partition error popup's m_IsEnable flag when
    /// that popup exists. GetKey requires the modifiers to be held, while GetKeyDown fires only on
    /// the frame the letter goes down, so holding the keys does not repeat the action.
    /// </summary>
    private void Update()
    {
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.K))
        {
            InputController.instance.m_FPSCount.gameObject.SetActive(!InputController.instance.m_FPSCount.gameObject.activeSelf);
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.E))
        {
            if (CloisonManager.instance.m_CloisonErrorPopup != null)
            {
                CloisonManager.instance.m_CloisonErrorPopup.m_IsEnable = true;
            }
        }
    }
    public void DisableGameObject(GameObject go)
    {
        go.SetActive(false);
    }
    /// <summary>
    /// Hides right-menu category buttons whose category MIVATIXManager.MIVATIXEnable reports as
    /// disabled. Each button ends active only if it was already active and its flag is true, so
    /// this method can hide buttons but never shows one. The flag array is indexed by casting the
    /// TypeMIVATIX value to int, so it must hold an entry for every category used here.
    /// </summary>
    public void HideBlockedMIVATIX()
    {
        MIVATIXOverview summary = ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement];

        bool[] isEnable = MIVATIXManager.instance.MIVATIXEnable();

        m_ElectriciteButton.SetActive(isEnable[(int)TypeMIVATIX.Elec] && m_ElectriciteButton.activeSelf);
        m_SolButton.SetActive(isEnable[(int)TypeMIVATIX.Sol] && m_SolButton.activeSelf);
        m_PeintureButton.SetActive(isEnable[(int)TypeMIVATIX.Mur] && m_PeintureButton.activeSelf);
        m_SalleDeauButton.SetActive(isEnable[(int)TypeMIVATIX.Sdb] && m_SalleDeauButton.activeSelf);
        m_PlintheButton.SetActive(isEnable[(int)TypeMIVATIX.Plin] && m_PlintheButton.activeSelf);
        m_CuisineButton.SetActive(isEnable[(int)TypeMIVATIX.Cuis] && m_CuisineButton.activeSelf);
        m_PorteButton.SetActive(isEnable[(int)TypeMIVATIX.Pte] && m_PorteButton.activeSelf);
        m_PlomberieButton.SetActive(isEnable[(int)TypeMIVATIX.Plom] && m_PlomberieButton.activeSelf);
        m_CloisonButton.SetActive(isEnable[(int)TypeMIVATIX.Cloi] && m_CloisonButton.activeSelf);
        m_FauxPlafondButton.SetActive(isEnable[(int)TypeMIVATIX.Plaf] && m_FauxPlafondButton.activeSelf);
        m_CouleurButton.SetActive(isEnable[(int)TypeMIVATIX.Color] && m_CouleurButton.activeSelf);
        m_MenuiserieButton.SetActive(isEnable[(int)TypeMIVATIX.Menui] && m_MenuiserieButton.activeSelf);
        // The ternary maps an empty option array to 0 and anything else to 1, so the option button
        // stays visible only when at least one option exists and it was already active.
        m_OptionButton.SetActive((MIVATIXManager.instance.m_Options.Length == 0 ? 0 : 1) == 1 && m_OptionButton.activeSelf);
    }
    /// <summary>
    /// Sets interactable on the twelve category buttons; m_OptionButton is not changed here, and
    /// every listed object must have a Button component.
    /// </summary>
    public void SetMIVATIXButtonInteractivity(bool active)
    {
        m_ElectriciteButton.GetComponent<Button>().interactable = active;
        m_SolButton.GetComponent<Button>().interactable = active;
        m_PeintureButton.GetComponent<Button>().interactable = active;
        m_SalleDeauButton.GetComponent<Button>().interactable = active;
        m_PlintheButton.GetComponent<Button>().interactable = active;
        m_CuisineButton.GetComponent<Button>().interactable = active;
        m_PorteButton.GetComponent<Button>().interactable = active;
        m_PlomberieButton.GetComponent<Button>().interactable = active;
        m_CloisonButton.GetComponent<Button>().interactable = active;
        m_FauxPlafondButton.GetComponent<Button>().interactable = active;
        m_CouleurButton.GetComponent<Button>().interactable = active;
        m_MenuiserieButton.GetComponent<Button>().interactable = active;
    }
    /// <summary>
    /// Tells the right-hand GeneralMenu which button counts as last clicked for a category. Plaf
    /// and any value without a case make no call, leaving the menu's last-clicked entry as it was.
    /// </summary>
    public void SetMIVATIXLastCliked(TypeMIVATIX mivatix)
    {
        switch (mivatix)
        {
            case TypeMIVATIX.Elec:
                m_RightMenu.SetLastClicked(m_ElectriciteButton);
                break;
            case TypeMIVATIX.Sol:
                m_RightMenu.SetLastClicked(m_SolButton);
                break;
            case TypeMIVATIX.Mur:
                m_RightMenu.SetLastClicked(m_PeintureButton);
                break;
            case TypeMIVATIX.Sdb:
                m_RightMenu.SetLastClicked(m_SalleDeauButton);
                break;
            case TypeMIVATIX.Plin:
                m_RightMenu.SetLastClicked(m_PlintheButton);
                break;
            case TypeMIVATIX.Cuis:
                m_RightMenu.SetLastClicked(m_CuisineButton);
                break;
            case TypeMIVATIX.Pte:
                m_RightMenu.SetLastClicked(m_PorteButton);
                break;
            case TypeMIVATIX.Plom:
                m_RightMenu.SetLastClicked(m_PlomberieButton);
                break;
            case TypeMIVATIX.Cloi:
                m_RightMenu.SetLastClicked(m_CloisonButton);
                break;
            case TypeMIVATIX.Color:
                m_RightMenu.SetLastClicked(m_CouleurButton);
                break;
            case TypeMIVATIX.Menui:
                m_RightMenu.SetLastClicked(m_MenuiserieButton);
                break;
            case TypeMIVATIX.Options:
                m_RightMenu.SetLastClicked(m_OptionButton);
                break;
            case TypeMIVATIX.Plaf:
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Coroutine that posts the current apartment id to the authorisation endpoint and parses the
    /// reply with JsonUtility into m_Authorisations. Each left-menu tool's LockedUI is locked when
    /// its flag is 0. On a network or HTTP error it only logs, leaving m_Authorisations and every
    /// lock as they were. Example: a reply with hide_enable 0 and mesure_enable 1 locks the hide
    /// tool and unlocks the measure tool.
    /// </summary>
    public IEnumerator GetAuthorisationInterface()
    {
        WWWForm post = new WWWForm();
        post.AddField("appartement_id", LoadFile.idAppartement);
        UnityWebRequest www1 = UnityWebRequest.Post(LoadingManager.root + m_ReadInterfaceAuthorisationPhp, post);
        www1.downloadHandler = new DownloadHandlerBuffer();
        // Control returns to Unity here; the rest of the method runs in a later frame, once the
        // request has completed.
        yield return www1.SendWebRequest();
        if (www1.isNetworkError || www1.isHttpError)
        {
            Debug.Log(www1.error);
        }
        else
        {
            m_Authorisations = JsonUtility.FromJson<InterfaceAuthorisation>(www1.downloadHandler.text);
            m_HideObject.GetComponent<LockedUI>().locked = m_Authorisations.hide_enable == 0;
            m_Mesure.GetComponent<LockedUI>().locked = m_Authorisations.mesure_enable == 0;
            m_ChangeView.GetComponent<LockedUI>().locked = m_Authorisations.changeView_enable == 0;
            // Rendering is locked for any render_enable of zero or below, and also whenever the
            // displayed apartment's overview has id -1, whatever the flag says.
            m_Render.GetComponent<LockedUI>().locked = m_Authorisations.render_enable <= 0 || ClientManager.instance.m_Client.m_MIVATIXOverviewList[ClientManager.instance.m_DisplayedAppartement].id == -1;
            m_Lighting.GetComponent<LockedUI>().locked = m_Authorisations.lighting_enable == 0;
        }
    }
    #region Footer / Header Setting
    /// <summary>
    /// Highlights one header tab and switches the lot content between the apartment and program
    /// views. Every tab is first reset to white on desktop or tablet, or to a dark blue otherwise,
    /// and its first child is hidden; the chosen tab then gets m_FooterActivateColor and its first
    /// child is shown. Index 0 shows the apartment lot and its carousel, 1 the program lot and its
    /// carousel; any other valid index only moves the highlight. An index outside m_HeaderButton
    /// throws after the reset loop.
    /// </summary>
    public void SelectHeaderButton(int buttonIndex)
    {
        for (int i = 0; i < m_HeaderButton.Length; i++)
        {
            if (LoadingManager.instance.m_IsDesktop || LoadingManager.instance.m_IsTablet)
            {
                m_HeaderButton[i].GetComponent<TextMeshProUGUI>().color = Color.white;
            }
            else
            {
                // RGB 0.24, 0.4, 0.54 is the inactive tab text colour on platforms that are
                // neither desktop nor tablet.
                m_HeaderButton[i].GetComponent<TextMeshProUGUI>().color = new Color(0.24f, 0.4f, 0.54f);
            }
            m_HeaderButton[i].transform.GetChild(0).gameObject.SetActive(false);
        }
        m_HeaderButton[buttonIndex].GetComponent<TextMeshProUGUI>().color = m_FooterActivateColor;
        m_HeaderButton[buttonIndex].transform.GetChild(0).gameObject.SetActive(true);

        switch (buttonIndex)
        {
            case 0:
                m_ContentLotAppart.SetActive(true);
                m_ContentLotProgram.SetActive(false);

                m_CarouselAppartement.gameObject.SetActive(true);
                break;
            case 1:
                m_ContentLotAppart.SetActive(false);
                m_ContentLotProgram.SetActive(true);

                m_CarouselProgram.gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Makes every footer tab non-interactable when lockButton is true, and interactable again when
    /// false; LoadFromFolder passes false once carousel images are in place.
    /// </summary>
    public void LockFooterButton(bool lockButton)
    {
        for (int i = 0; i < m_FooterButton.Length; i++)
        {
            m_FooterButton[i].GetComponent<Button>().interactable = !lockButton;
        }
    }

    /// <summary>
    /// Switches the main page under the footer. It closes the apartment list, recolours every
    /// footer tab's children to the active or inactive colour, restores the header, then shows one
    /// content page and sends a page-view record through PageAnalytics. Index 2 (configurator)
    /// hides the header object afterwards, and index 3 refreshes the category buttons with
    /// RefreshButtonMIVATIX(false). An index without a case still recolours the tabs and restores
    /// the header but leaves the content pages as they were.
    /// </summary>
    public void SelectFooterButton(int buttonIndex)
    {
        // forceClose makes OpenListAppart end with the apartment list hidden, whatever its
        // previous state.
        OpenListAppart(true);
        for (int i = 0; i < m_FooterButton.Length; i++)
        {
            for (int j = 0; j < m_FooterButton[i].transform.childCount; j++)
            {
                if (i == buttonIndex)
                {
                    if (m_FooterButton[i].transform.GetChild(j).GetComponent<Image>())
                    {
                        m_FooterButton[i].transform.GetChild(j).GetComponent<Image>().color = m_FooterActivateColor;
                    }
                    else
                    {
                        m_FooterButton[i].transform.GetChild(j).GetComponent<TextMeshProUGUI>().color = m_FooterActivateColor;

                    }
                }
                else
                {
                    if (m_FooterButton[i].transform.GetChild(j).GetComponent<Image>())
                    {
                        m_FooterButton[i].transform.GetChild(j).GetComponent<Image>().color = m_FooterDesactivateColor;
                    }
                    else
                    {
                        m_FooterButton[i].transform.GetChild(j).GetComponent<TextMeshProUGUI>().color = m_FooterDesactivateColor;
                    }
                }
            }
        }

        //DesktopSetting
        m_Header.GetComponent<CanvasGroup>().interactable = true;
        // Restores full alpha, raycast blocking and interactivity on the header's CanvasGroup so
        // every page below starts with a usable header; case 2 then deactivates the header object
        // itself.
        m_Header.GetComponent<CanvasGroup>().blocksRaycasts = true;
        m_Header.GetComponent<CanvasGroup>().alpha = 1f;
        m_Header.SetActive(true);

        switch (buttonIndex)
        {
            case 0:
                PageAnalytics("Accueil");
                SelectHeaderButton(0);
                m_ButtonHeader.SetActive(true);
                m_MIVATIXHeader.SetActive(false);
                m_ContentLotAppart.SetActive(true);
                m_ContentLotProgram.SetActive(false);
                m_ContentCalendar.SetActive(false);
                m_ContentConfigurator.SetActive(false);
                m_ContentMyProject.SetActive(false);
                break;

            case 1:
                PageAnalytics("Calendrier");
                m_ButtonHeader.SetActive(false);
                m_MIVATIXHeader.SetActive(true);
                m_ContentLotAppart.SetActive(false);
                m_ContentLotProgram.SetActive(false);
                m_ContentCalendar.SetActive(true);
                m_ContentConfigurator.SetActive(false);
                m_ContentMyProject.SetActive(false);
                break;

            case 2:
                PageAnalytics("Configurateur");
                // numberOnConfigurator counts entries made outside 360 mode. On the first such
                // entry it goes from 0 to 1 before the check, so the navigation popup shows; the
                // second increment further down then moves it to 2, so on later entries the check
                // sees 3, 5 and so on and the popup stays hidden. In 360 mode the counter is left
                // alone.
                if (!m_FileLoader.on360) { numberOnConfigurator++; }
                if (numberOnConfigurator == 1)
                {
                    m_NavPopup.SetActive(true);
                }
                else { m_NavPopup.SetActive(false); }
                m_ButtonHeader.SetActive(false);
                m_MIVATIXHeader.SetActive(true);
                m_ContentLotAppart.SetActive(false);
                m_ContentLotProgram.SetActive(false);
                m_ContentCalendar.SetActive(false);
                m_ContentConfigurator.SetActive(true);
                m_ContentMyProject.SetActive(false);

                if (!m_FileLoader.on360) { numberOnConfigurator++; }

                //DesktopSetting
                m_Header.SetActive(false);
                break;

            case 3:
                PageAnalytics("Mon projet");
                m_ButtonHeader.SetActive(false);
                m_MIVATIXHeader.SetActive(true);
                m_ContentLotAppart.SetActive(false);
                m_ContentLotProgram.SetActive(false);
                m_ContentCalendar.SetActive(false);
                m_ContentConfigurator.SetActive(false);
                m_ContentMyProject.SetActive(true);

                MIVATIXManager.instance.RefreshButtonMIVATIX(false);
                break;

            default:
                break;
        }
    }
    #endregion
    #region Analytics
    /// <summary>
    /// Posts one page-view record holding the device type, the page label and the promoter, program
    /// and apartment ids to the activity endpoint. Tools.SendRequest runs as a coroutine on this
    /// component, so the reply arrives frames later; its callback hides m_MiddleMPParent when that
    /// reference is set, whatever the reply text is.
    /// </summary>
    public void PageAnalytics(string pageType)
    {
        WWWForm post = new WWWForm();
        post.AddField("type", LoadingManager.instance.osType);
        post.AddField("label", pageType);
        post.AddField("promoteur_id", LoadFile.idPromoteur);
        post.AddField("program_id", LoadFile.idProgram);
        post.AddField("appart_id", LoadFile.idAppartement);

        StartCoroutine(Tools.SendRequest(LoadingManager.root + m_SendActivity, post, delegate (string result)
        {
            // Close Waiting Pop-Up
            if (m_MiddleMPParent != null)
                m_MiddleMPParent.SetActive(false);
        }));
    }
    #endregion
    #region Data Setting
    /// <summary>
    /// Shows the client's first and last name separated by a single space.
    /// </summary>
    public void SetClientInfo(UserClient client)
    {
        m_ClientName.text = client.firstName + " " + client.lastName;
    }

    /// <summary>
    /// Fills the apartment summary texts. Example: nb_piece 3, surface 65, floor 2 and price 250000
    /// give '3 pieces', '65 m²', 'etage 2' and '+250 000' followed by the currency of the loader's
    /// current apartment, which FormatPriceString reads rather than app.
    /// </summary>
    public void SetInfoOnSelectAppart(Appartement app)
    {
        m_DisplayAppartName.text = app.name;        
        m_DisplayAppartPiece.text = app.nb_piece + " pieces";
        m_DisplayAppartSurface.text = app.surface + " m²";
        m_DisplayAppartFloor.text = "etage " + app.floor;
        m_DisplayAppartPrice.text = FormatPriceString(app.price);
    }
    #endregion
    #region Choice Appartment
    /// <summary>
    /// Flips the apartment list's visibility; with forceClose true the list is hidden afterwards,
    /// whatever the flip did.
    /// </summary>
    public void OpenListAppart(bool forceClose = false)
    {
        m_CanvasListAppart.SetActive(!m_CanvasListAppart.activeSelf);
        if (forceClose) { m_CanvasListAppart.SetActive(false); }
    }
    #endregion

    /// <summary>
    /// Puts the orbit icon on the camera button when isOrbit is true, and the first-person icon
    /// otherwise.
    /// </summary>
    public void SwitchCameraIcon(bool isOrbit)
    {
        if (isOrbit)
            m_ChangeCamButton.GetComponent<Image>().sprite = m_OrbitIcon;
        else
            m_ChangeCamButton.GetComponent<Image>().sprite = m_FPSIcon;
    }

    public void OpenObject(GameObject obj)
    {
        obj.SetActive(true);
    }
    public void CloseObject(GameObject obj)
    {
        obj.SetActive(false);
    }

    public void ToggleMeuble()
    {
        ObjectManager.instance.ToggleObject(false, false, false);
    }
    public void ToggleLight()
    {
        m_LightPopup.SetActive(!m_LightPopup.activeSelf);
    }

    /// <summary>
    /// Switches the help overlay. Turning it on stores each tooltip's m_Open in m_LastOpen, sets
    /// m_Open to false, calls ToogleTooltip and locks the tooltip. Turning it off unlocks each
    /// tooltip, calls ToogleTooltip again and then restores m_Open from m_LastOpen. m_Open is
    /// forced before the toggle when entering help and restored only after the toggle when leaving,
    /// so ToogleTooltip sees the forced value both times. The navigation popup follows the new help
    /// state.
    /// </summary>
    public void ToogleHelp()
    {
        if (!helpActivate)
        {
            for (int i = 0; i < m_TooltipList.Count; i++)
            {
                m_TooltipList[i].m_LastOpen = m_TooltipList[i].m_Open;

                m_TooltipList[i].m_Open = false;
                m_TooltipList[i].ToogleTooltip();
                m_TooltipList[i].LockState(true);
            }
        }
        else
        {
            for (int i = 0; i < m_TooltipList.Count; i++)
            {
                m_TooltipList[i].LockState(false);
                m_TooltipList[i].ToogleTooltip();
                m_TooltipList[i].m_Open = m_TooltipList[i].m_LastOpen;
            }
        }

        helpActivate = !helpActivate;
        m_NavPopup.SetActive(helpActivate);
    }

    /// <summary>
    /// Turns the plan carousel on and then, if the plan images have loaded, shows m_PlanSprite full
    /// screen by fading its parent CanvasGroup from 0 to 1 over 0.3 s. Before loading finishes only
    /// the carousel changes.
    /// </summary>
    public void TogglePlan()
    {
        instance.m_CarouselPlan.ToggleCarousel(true);
        if (m_IsPlanLoaded)
        {
            m_ApercuLoadingText.gameObject.SetActive(false);
            m_FSPlan.overrideSprite = m_PlanSprite;
            CanvasGroup cg = m_FSPlan.transform.parent.GetComponent<CanvasGroup>();
            cg.alpha = 0;
            cg.gameObject.SetActive(true);
            cg.DOFade(1, .3f);
        }
    }

    #region Animation Tools
    /// <summary>
    /// Activates the object first so the tween is visible, then fades its CanvasGroup to alpha 1
    /// over 0.3 s with DOTween; the completion callback writes the exact end value.
    /// </summary>
    public void AnimOpenCanvasGroup(CanvasGroup cg)
    {
        cg.gameObject.SetActive(true);
        cg.DOFade(1, 0.3f).OnComplete(delegate { cg.alpha = 1; });
    }
    /// <summary>
    /// Fades to alpha 0 over 0.3 s and deactivates the object only when the tween completes, so it
    /// stays active for the whole fade.
    /// </summary>
    public void AnimCloseCanvasGroup(CanvasGroup cg)
    {
        cg.DOFade(0, 0.3f).OnComplete(delegate { cg.alpha = 0; cg.gameObject.SetActive(false); });
    }
    #endregion

    /// <summary>
    /// Maps a label type code to the container its label objects are placed under. Codes 1 to 7 and
    /// 9 to 12 each have a case, with 5 pointing at m_LabelAutre; 8 and every other value fall back
    /// to m_LabelAutre as well. Example: type 7 returns m_LabelElectrique, whose type-7 children
    /// DisplayElectriqueModification scans when removing shutter choices.
    /// </summary>
    public Transform GetLabelParentByType(int type)
    {
        switch (type)
        {
            case 1: return m_LabelSol.transform;               
            case 2: return m_LabelPeinture.transform;

            case 3: return m_LabelCamera.transform;

            case 4: return m_LabelPlinthe.transform;

            case 5: return m_LabelAutre.transform;

            case 6: return m_Label360.transform;

            case 7: return m_LabelElectrique.transform;              

            case 9: return m_LabelSalleDeBain.transform;

            case 10: return m_LabelBaignoireDouche.transform;

            case 11: return m_LabelInfo.transform;

            case 12: return m_LabelFaience.transform;

            default: return m_LabelAutre.transform;
        }
    }
    
    /// <summary>
    /// Closes the label popup and the light popup.
    /// </summary>
    public void ResetInterface()
    {
        m_LabelPopup.SetActive(false);
        m_LightPopup.SetActive(false);       
    }
    
    /// <summary>
    /// Enables or disables picking and drawing for every label under parent: each child's
    /// SphereCollider and the MeshRenderer on that child's first child. Every child needs both
    /// components, or the GetComponent result is null and the access throws.
    /// </summary>
    public void SetLabelChildRendererActive(Transform parent, bool active)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            parent.GetChild(i).transform.GetComponent<SphereCollider>().enabled = active;
            parent.GetChild(i).transform.GetChild(0).GetComponent<MeshRenderer>().enabled = active;
           
        }
    }
    
    /// <summary>
    /// Upper height limit of each floor, in the order of the apartment's floorList; filled by
    /// CreateFloorButton and read by ChangeFloor and isBetweenFloor.
    /// </summary>
    public List<float> floorsValues;

    /// <summary>
    /// Counts configurator entries made outside 360 mode; SelectFooterButton uses it to show the
    /// navigation popup only on the first entry.
    /// </summary>
    int numberOnConfigurator;
    /// <summary>
    /// Sums m_TotalPrice over every category in MIVATIXManager, adds the current configuration's
    /// price, and writes the same formatted total to the header and to the apartment summary.
    /// Example: categories at 1200 and 300 with a configuration price of 500 show '+2 000' followed
    /// by the currency.
    /// </summary>
    public void UpdateTotalMIVATIXPrice()
    {
        float totalMIVATIXPrice = 0;

        for (int i = 0; i < MIVATIXManager.instance.m_MIVATIXList.Count; i++)
        {
            totalMIVATIXPrice += MIVATIXManager.instance.m_MIVATIXList[i].m_TotalPrice;
        }

        totalMIVATIXPrice += m_FileLoader.m_CurrentConfig.price;
        m_MIVATIXHeaderPrice.text = FormatPriceString(totalMIVATIXPrice);
        m_DisplayAppartMIVATIXPrice.text = FormatPriceString(totalMIVATIXPrice);
    }
    /// <summary>
    /// Rebuilds the project summary for one category. It empties the panel list and the scroll
    /// content, sets the title and icon, lets the matching display method add rows grouped under
    /// piece panels, then appends that category's global modifications. Types without a case here,
    /// such as Cuis, Plaf or Options, keep the previous title text and only receive global rows.
    /// lastProjectOpen records the category now shown.
    /// </summary>
    public void PopulateModificationList(TypeMIVATIX type)
    {
        // Clearing the panel list first matters because every display method reuses any listed
        // panel whose name matches; stale entries would collect new rows into panels that are
        // being deleted.
        m_PieceTitleList.Clear();
        elronor.Tools.DeleteChildren(m_ModificationScroll.m_Content, 2, "");
        m_ModificationScroll.m_TitleIcon.color = Color.white;
        lastProjectOpen = type;

        switch (type)
        {
            case TypeMIVATIX.Sol:
                m_ModificationScroll.m_TitleText.text = GuiManager.GetMivatixName(TypeMIVATIX.Sol);
                m_ModificationScroll.m_TitleIcon.sprite = GuiManager.mivatixIcons[(int)TypeMIVATIX.Sol];
                DisplaySolModification(type);
                break;
            case TypeMIVATIX.Mur:
                m_ModificationScroll.m_TitleText.text = GuiManager.GetMivatixName(TypeMIVATIX.Mur);
                m_ModificationScroll.m_TitleIcon.sprite = GuiManager.mivatixIcons[(int)TypeMIVATIX.Mur];
                DisplayPeintureModification(type);
                break;
            case TypeMIVATIX.Plin:
                m_ModificationScroll.m_TitleText.text = GuiManager.GetMivatixName(TypeMIVATIX.Plin);
                m_ModificationScroll.m_TitleIcon.sprite = GuiManager.mivatixIcons[(int)TypeMIVATIX.Plin];
                DisplayPlintheModification(type);
                break;
            case TypeMIVATIX.Elec:
                m_ModificationScroll.m_TitleText.text = GuiManager.GetMivatixName(TypeMIVATIX.Elec);
                m_ModificationScroll.m_TitleIcon.sprite = GuiManager.mivatixIcons[(int)TypeMIVATIX.Elec];
                DisplayElectriqueModification(type);
                break;
            case TypeMIVATIX.Plom:
                m_ModificationScroll.m_TitleText.text = GuiManager.GetMivatixName(TypeMIVATIX.Plom);
                m_ModificationScroll.m_TitleIcon.sprite = GuiManager.mivatixIcons[(int)TypeMIVATIX.Plom];
                DisplayPlomberieModification(type);
                break;
            case TypeMIVATIX.Sdb:
                m_ModificationScroll.m_TitleText.text = GuiManager.GetMivatixName(TypeMIVATIX.Sdb);
                m_ModificationScroll.m_TitleIcon.sprite = GuiManager.mivatixIcons[(int)TypeMIVATIX.Sdb];
                DisplaySDBModification(type);
                break;
            case TypeMIVATIX.Pte:
                m_ModificationScroll.m_TitleText.text = GuiManager.GetMivatixName(TypeMIVATIX.Pte);
                m_ModificationScroll.m_TitleIcon.sprite = GuiManager.mivatixIcons[(int)TypeMIVATIX.Pte];
                DisplayPorteModification(type);
                break;
            case TypeMIVATIX.Cloi:
                m_ModificationScroll.m_TitleText.text = GuiManager.GetMivatixName(TypeMIVATIX.Cloi);
                m_ModificationScroll.m_TitleIcon.sprite = GuiManager.mivatixIcons[(int)TypeMIVATIX.Cloi];
                DisplayCloisonModification(type);
                break;
            case TypeMIVATIX.Color:
                m_ModificationScroll.m_TitleText.text = GuiManager.GetMivatixName(TypeMIVATIX.Color);
                m_ModificationScroll.m_TitleIcon.sprite = GuiManager.mivatixIcons[(int)TypeMIVATIX.Color];
                DisplayCouleurModification(type);
                break;
            case TypeMIVATIX.Menui:
                m_ModificationScroll.m_TitleText.text = GuiManager.GetMivatixName(TypeMIVATIX.Menui);
                m_ModificationScroll.m_TitleIcon.sprite = GuiManager.mivatixIcons[(int)TypeMIVATIX.Menui];
                DisplayMenuiModification(type);
                break;
        }
        // Global rows are appended after the category rows so they can join panels those rows
        // already created.
        DisplayGlobalModification(type);
    }
    /// <summary>
    /// Forwards the three flags to menu.ToggleMenuInline unchanged.
    /// </summary>
    public void ToggleGeneralMenu(GeneralMenu menu, bool force = false, bool enable = false, bool affectmenu = true)
    {
        menu.ToggleMenuInline(force, enable, affectmenu);
    }
    /// <summary>
    /// Coroutine that exports the partition plan as SVG for categories whose request type is
    /// Mivatix; other types do nothing. It shows the m_GeneratePlanMPParent overlay and waits 0.1
    /// s, so the overlay is drawn before ExportPlanSvg.GeneratePlan runs, and hides the overlay
    /// once the export call returns.
    /// </summary>
    public IEnumerator GeneratePlan(TypeMIVATIX type)
    {
        if (MIVATIXManager.GetTypeRequest(type) == TypeRequest.Mivatix)
        {
            m_GeneratePlanMPParent.SetActive(true);

            yield return new WaitForSeconds(0.1f);

            ExportPlanSvg exportPlan = new ExportPlanSvg();
            exportPlan.GeneratePlan();
            m_GeneratePlanMPParent.SetActive(false);
        }
    }
    /// <summary>
    /// Rebinds the Send button for one category's summary and decides whether it can be pressed. It
    /// is disabled when there are no modifications and no global modification for the category,
    /// when dateLimit is already past, when dateStart is still ahead, when the parent has nothing
    /// to send, or when the category's state is 1. Example: three modifications, a start date in
    /// the past and a deadline in the future enable the button and hide the opening note.
    /// </summary>
    public void UpdateSendRequestState(MIVATIXParent parent, float modifCount)
    {
        bool isUndefined = Convert.ToDateTime(parent.m_MIVATIXObject.dateLimit).Ticks < DateTime.Now.Ticks;
        bool hasNotStart = Convert.ToDateTime(parent.m_MIVATIXObject.dateStart).Ticks > DateTime.Now.Ticks;

        // Old listeners are removed first so repeated summary rebuilds leave exactly one click
        // handler, bound to the parent passed in this call.
        m_SendRequest.onClick.RemoveAllListeners();
        m_SendRequest.onClick.AddListener(delegate ()
        {
            // Disabling the button as soon as it is clicked stops a second press from sending
            // again; nothing in this handler re-enables it.
            m_SendRequest.interactable = false;

            if (MIVATIXManager.GetTypeRequest(parent.m_TypeMIVATIX) == TypeRequest.Mivatix)
            {
                StartCoroutine(MIVATIXManager.instance.SendRequestGroupOfModification(TypeRequest.Mivatix));
            }
            else
                StartCoroutine(parent.SendRequestOfModification());

            m_MiddleMPParent.SetActive(false);

            // The plan export follows only for Mivatix-type requests and only when CloisonManager
            // holds at least one partition.
            if (CloisonManager.instance.m_CloisonList.Count > 0 && MIVATIXManager.GetTypeRequest(parent.m_TypeMIVATIX) == TypeRequest.Mivatix)
            {
                StartCoroutine(GeneratePlan(parent.m_TypeMIVATIX));
            }
        });
        if ((modifCount <= 0f && !MIVATIXManager.instance.GlobalModExist(parent.m_MIVATIXType)) || isUndefined || hasNotStart || !parent.HaveModificationToSend() || parent.m_MIVATIXObject.state == 1)
        {
            m_SendRequest.interactable = false;
        }
        else
        {
            m_SendRequest.interactable = true;
        }

        if (hasNotStart)
        {
            // InvariantCulture with a fixed pattern prints the opening date as two-digit day,
            // two-digit month and four-digit year separated by dots, whatever the device locale.
            m_MIVATIXOpenTT.text = "Ouverture de l'envoi de requete le " + Convert.ToDateTime(parent.m_MIVATIXObject.dateStart).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            m_MIVATIXOpenTT.gameObject.SetActive(true);
        }
        else
        {
            m_MIVATIXOpenTT.gameObject.SetActive(false);
        }
    }
    #region Display modifications
    /// <summary>
    /// Adds one summary row per floor modification, grouped under a panel per labelName. The parent
    /// is fetched by type and cast with as, so a type that is not a MIVATIXSol gives null and the
    /// first access throws. For each modification it finds or creates the piece panel, colours the
    /// row by state, takes name, maker and detail from the matching label's current material or
    /// from fixed fallback texts, and wires the info, modify and delete buttons. The other category
    /// display methods follow this pattern with their own lookups.
    /// </summary>
    public void DisplaySolModification(TypeMIVATIX type)
    {
        MIVATIXSol MIVATIXSoltma = MIVATIXManager.instance.GetMIVATIXParentByType(type) as MIVATIXSol;
        // Runs before any row is built, so the Send button reflects the current modification count
        // even when the list is empty.
        UpdateSendRequestState(MIVATIXSoltma, MIVATIXSoltma.m_ModificationList.Count);

        bool isUndefined = Convert.ToDateTime(MIVATIXSoltma.m_MIVATIXObject.dateLimit).Ticks < DateTime.Now.Ticks;

        for (int i = 0; i < MIVATIXSoltma.m_ModificationList.Count; i++)
        {
            #region Var Instance
            ModificationSol modif = MIVATIXSoltma.m_ModificationList[i];
            ModificationPiece modifPiece = null;
            #endregion
            #region Search Piece panel
            // Linear search on the visible panel text; modifications sharing a labelName share one
            // panel, which is how rows are grouped.
            for (int j = 0; j < m_PieceTitleList.Count; j++)
            {
                if (m_PieceTitleList[j].m_PieceName.text == MIVATIXSoltma.m_ModificationList[i].labelName)
                {
                    modifPiece = m_PieceTitleList[j];
                    break;
                }
            }

            if (modifPiece == null)
            {
                modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                modifPiece.m_PieceName.text = MIVATIXSoltma.m_ModificationList[i].labelName;
                m_PieceTitleList.Add(modifPiece);
            }
            #endregion
            GameObject go = Instantiate(m_ModificationElementPrefab, modifPiece.transform);
            ModificationElement mod = go.GetComponent<ModificationElement>();

            #region Enable
            // State 1 paints the row title dark green, state 2 dark red, and any other state a
            // grey-blue; state 2 also shows a zero price and the comment.
            mod.m_TypeModification.color = ((modif.state == 1) ? new Color(0, 0.5f, 0) : ((modif.state == 2) ? new Color(0.5f, 0, 0) : new Color(0.26f, 0.4f, 0.5f)));
            #endregion
            #region texts
            LabelComponent labelParent = null;
            // The loop does not stop at the first hit, so if several labels share an id the last
            // one wins; with no match labelParent stays null and the fallback texts are used.
            for (int j = 0; j < MIVATIXManager.instance.m_LabelMaterialList.Count; j++)
            {
                if (MIVATIXSoltma.m_ModificationList[i].label_id == MIVATIXManager.instance.m_LabelMaterialList[j].m_Label.id)
                {
                    labelParent = MIVATIXManager.instance.m_LabelMaterialList[j];
                }
            }

            // Name, maker and detail come from the label's current material index, that is, the
            // material shown in the scene now, not from data stored in the modification.
            mod.m_TypeModification.text = labelParent != null ? labelParent.m_AllMaterialMap[labelParent.m_CurrentIndex].matInfo.name : "Changement materiau";
            mod.m_ModificationPrice.text = FormatPriceString(modif.state != 2 ? modif.modif_price : 0);
            mod.m_FabricantText.text = labelParent != null ? labelParent.m_AllMaterialMap[labelParent.m_CurrentIndex].matInfo.maker : "Fabricant Inconu";
            mod.m_CaracText.text = labelParent != null ? labelParent.m_AllMaterialMap[labelParent.m_CurrentIndex].matInfo.detail : "Information Inconu";
            if (MIVATIXSoltma.m_ModificationList[i].state == 2)
            {
                mod.m_CommentText.text = "Commentaire : " + MIVATIXSoltma.m_ModificationList[i].comment;
            }
            #endregion
            #region OpenPanel
            // The button panel is open while its listeners are attached and closed at the end of
            // the iteration, so each row starts collapsed and the info button flips it.
            mod.m_ButtonParent.SetActive(true);
            mod.m_ModifInfo.GetComponent<Button>().onClick.AddListener(delegate
            {
                mod.m_ButtonParent.SetActive(!mod.m_ButtonParent.activeSelf);
            });
            #endregion
            #region Modify / Delete Part

            // Copied into a local declared inside the loop body, so each row's closures keep their
            // own modification instead of reading the list at the shared index i.
            ModificationSol solMod = MIVATIXSoltma.m_ModificationList[i];
            // Finds the scene label with the modification's id, reopens the floor category and
            // moves the camera to that label; if no label matches, the camera call receives null.
            mod.m_ModifyButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                ModificationSol modifData = solMod;

                Transform transformToPlaceCam = null;
                for (int ii = 0; ii < MIVATIXManager.instance.m_LabelMaterialList.Count; ii++)
                {
                    if (modifData.label_id == MIVATIXManager.instance.m_LabelMaterialList[ii].m_Label.id)
                    {
                        transformToPlaceCam = MIVATIXManager.instance.m_LabelMaterialList[ii].transform;
                    }
                }
                MIVATIXManager.instance.CloseMIVATIX();
                MIVATIXManager.instance.OpenMIVATIX("sol");
                InputController.instance.SetCameraOnPoint(transformToPlaceCam, 1f,0.01f, false, true);
            });
            // Starts the parent's deletion request coroutine on this component; this handler does
            // not rebuild the summary itself.
            mod.m_DeleteButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                ModificationSol modifData = solMod;
                MIVATIXSol sol = MIVATIXManager.instance.GetMIVATIXParentByTag("sol") as MIVATIXSol;

                StartCoroutine(sol.DeleteSolModificationRequest(modifData));
            });

            // Past the deadline, or when the category's state is 1, rows stay listed but their
            // modify and delete buttons cannot be pressed.
            if (isUndefined || MIVATIXSoltma.m_MIVATIXObject.state == 1)
            {
                mod.m_ModifyButton.interactable = false;
                mod.m_DeleteButton.interactable = false;
            }

            mod.m_ButtonParent.SetActive(false);
            #endregion
        }
    }
    /// <summary>
    /// Builds the wall-paint summary with the same flow as the floor summary, with two differences:
    /// new panel titles keep only the text before the first '!' of labelName, and the delete
    /// handler also resets the label's material in the scene.
    /// </summary>
    public void DisplayPeintureModification(TypeMIVATIX type)
    {
        MIVATIXPeinture MIVATIXPeinturetma = MIVATIXManager.instance.GetMIVATIXParentByType(type) as MIVATIXPeinture;
        UpdateSendRequestState(MIVATIXPeinturetma, MIVATIXPeinturetma.m_ModificationList.Count);

        bool isUndefined = Convert.ToDateTime(MIVATIXPeinturetma.m_MIVATIXObject.dateLimit).Ticks < DateTime.Now.Ticks;

        for (int i = 0; i < MIVATIXPeinturetma.m_ModificationList.Count; i++)
        {
            #region Var Instance
            ModificationPeinture modif = MIVATIXPeinturetma.m_ModificationList[i];
            ModificationPiece modifPiece = null;
            #endregion
            #region Search Piece panel
            for (int j = 0; j < m_PieceTitleList.Count; j++)
            {
                if(m_PieceTitleList[j].m_PieceName.text == MIVATIXPeinturetma.m_ModificationList[i].labelName)
                {
                    modifPiece = m_PieceTitleList[j];
                    break;
                }
            }

            if(modifPiece == null)
            {
                modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                // Example: a labelName of 'Salon!2' gives the panel title 'Salon'; a name without
                // '!' is kept whole.
                string[] name = MIVATIXPeinturetma.m_ModificationList[i].labelName.Split('!');
                modifPiece.m_PieceName.text = name[0];
                m_PieceTitleList.Add(modifPiece);
            }
            #endregion

            GameObject go = Instantiate(m_ModificationElementPrefab, modifPiece.transform);
            ModificationElement mod = go.GetComponent<ModificationElement>();

            #region Enable
            mod.m_TypeModification.color = ((modif.state == 1) ? new Color(0, 0.5f, 0) : ((modif.state == 2) ? new Color(0.5f, 0, 0) : new Color(0.26f, 0.4f, 0.5f)));
            #endregion
            #region texts
            LabelComponent label = null;
            for (int j = 0; j < MIVATIXManager.instance.m_LabelMaterialList.Count; j++)
            {
                if (MIVATIXPeinturetma.m_ModificationList[i].label_id == MIVATIXManager.instance.m_LabelMaterialList[j].m_Label.id)
                {
                    label = MIVATIXManager.instance.m_LabelMaterialList[j];
                }
            }

            mod.m_TypeModification.text = label != null ? label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.name : "Changement materiau";
            mod.m_ModificationPrice.text = FormatPriceString(modif.state != 2 ? modif.modif_price : 0);
            mod.m_FabricantText.text = label != null ? label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.maker : "Fabricant Inconu";
            mod.m_CaracText.text = label != null ? label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.detail : "Information Inconu";
            if (MIVATIXPeinturetma.m_ModificationList[i].state == 2)
            {
                mod.m_CommentText.text = "Commentaire : " + MIVATIXPeinturetma.m_ModificationList[i].comment;
            }
            #endregion
            #region OpenPanel
            mod.m_ButtonParent.SetActive(true);
            mod.m_ModifInfo.GetComponent<Button>().onClick.AddListener(delegate
            {
                mod.m_ButtonParent.SetActive(!mod.m_ButtonParent.activeSelf);
            });
            #endregion
            #region Modify / Delete Part
            ModificationPeinture peintureMod = MIVATIXPeinturetma.m_ModificationList[i];
            mod.m_ModifyButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                ModificationPeinture modifData = peintureMod;

                Transform transformToPlaceCam = null;
                for (int ii = 0; ii < MIVATIXManager.instance.m_LabelMaterialList.Count; ii++)
                {
                    if (modifData.label_id == MIVATIXManager.instance.m_LabelMaterialList[ii].m_Label.id)
                    {
                        transformToPlaceCam = MIVATIXManager.instance.m_LabelMaterialList[ii].transform;
                    }
                }
                MIVATIXManager.instance.CloseMIVATIX();
                MIVATIXManager.instance.OpenMIVATIX("peinture");
                InputController.instance.SetCameraOnPoint(transformToPlaceCam, 1f, 0.01f, false, true);
            });
            // Besides the server request, switches the label back to material index 0 at once. A
            // label under a faience parent also resets that parent's in-use child to 0, and an
            // open label popup is refreshed through SelectLabelMaterial. The label used is the one
            // found for this row's text above.
            mod.m_DeleteButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                ModificationPeinture modifData = peintureMod;
                MIVATIXPeinture peinture = MIVATIXManager.instance.GetMIVATIXParentByTag("peinture") as MIVATIXPeinture;

                StartCoroutine(peinture.DeletePeintureModificationRequest(modifData));
                if (label.m_FaienceParent != null)
                {
                    label.SwitchMat(0);
                    label.m_FaienceParent.ChangeOnUseChildrenLabel(0);
                }
                else
                {
                    label.SwitchMat(0);
                }
                if (m_LabelPopup.activeSelf)
                {
                    label.SelectLabelMaterial();
                }
            });

            if (isUndefined || MIVATIXPeinturetma.m_MIVATIXObject.state == 1)
            {
                mod.m_ModifyButton.interactable = false;
                mod.m_DeleteButton.interactable = false;
            }

            mod.m_ButtonParent.SetActive(false);
            #endregion
        }
    }
    /// <summary>
    /// Builds the skirting summary exactly like the floor summary, reopening the plinthe category
    /// on modify and sending the plinthe deletion request on delete.
    /// </summary>
    public void DisplayPlintheModification(TypeMIVATIX type)
    {
        MIVATIXPlinthe MIVATIXPlinthetma = MIVATIXManager.instance.GetMIVATIXParentByType(type) as MIVATIXPlinthe;
        UpdateSendRequestState(MIVATIXPlinthetma, MIVATIXPlinthetma.m_ModificationList.Count);
        bool isUndefined = Convert.ToDateTime(MIVATIXPlinthetma.m_MIVATIXObject.dateLimit).Ticks < DateTime.Now.Ticks;

        for (int i = 0; i < MIVATIXPlinthetma.m_ModificationList.Count; i++)
        {
            #region Var Instance
            ModificationPlinthe modif = MIVATIXPlinthetma.m_ModificationList[i];
            ModificationPiece modifPiece = null;
            #endregion
            #region Search Piece panel
            for (int j = 0; j < m_PieceTitleList.Count; j++)
            {
                if (m_PieceTitleList[j].m_PieceName.text == MIVATIXPlinthetma.m_ModificationList[i].labelName)
                {
                    modifPiece = m_PieceTitleList[j];
                    break;
                }
            }

            if (modifPiece == null)
            {
                modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                modifPiece.m_PieceName.text = MIVATIXPlinthetma.m_ModificationList[i].labelName;
                m_PieceTitleList.Add(modifPiece);
            }
            #endregion

            GameObject go = Instantiate(m_ModificationElementPrefab, modifPiece.transform);
            ModificationElement mod = go.GetComponent<ModificationElement>();

            #region Enable
            mod.m_TypeModification.color = ((modif.state == 1) ? new Color(0, 0.5f, 0) : ((modif.state == 2) ? new Color(0.5f, 0, 0) : new Color(0.26f, 0.4f, 0.5f)));
            #endregion
            #region texts
            LabelComponent label = null;
            for (int j = 0; j < MIVATIXManager.instance.m_LabelMaterialList.Count; j++)
            {
                if (MIVATIXPlinthetma.m_ModificationList[i].label_id == MIVATIXManager.instance.m_LabelMaterialList[j].m_Label.id)
                {
                    label = MIVATIXManager.instance.m_LabelMaterialList[j];
                }
            }

            mod.m_TypeModification.text = label != null ? label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.name : "Changement materiau";
            mod.m_ModificationPrice.text = FormatPriceString(modif.state != 2 ? modif.modif_price : 0);
            mod.m_FabricantText.text = label != null ? label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.maker : "Fabricant Inconu";
            mod.m_CaracText.text = label != null ? label.m_AllMaterialMap[label.m_CurrentIndex].matInfo.detail : "Information Inconu";
            if (MIVATIXPlinthetma.m_ModificationList[i].state == 2)
            {
                mod.m_CommentText.text = "Commentaire : " + MIVATIXPlinthetma.m_ModificationList[i].comment;
            }
            #endregion
            #region OpenPanel
            mod.m_ButtonParent.SetActive(true);
            mod.m_ModifInfo.GetComponent<Button>().onClick.AddListener(delegate
            {
                mod.m_ButtonParent.SetActive(!mod.m_ButtonParent.activeSelf);
            });
            #endregion
            #region Modify / Delete Part
            ModificationPlinthe plintheMod = MIVATIXPlinthetma.m_ModificationList[i];
            mod.m_ModifyButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                ModificationPlinthe modifData = plintheMod;

                Transform transformToPlaceCam = null;
                for (int ii = 0; ii < MIVATIXManager.instance.m_LabelMaterialList.Count; ii++)
                {
                    if (modifData.label_id == MIVATIXManager.instance.m_LabelMaterialList[ii].m_Label.id)
                    {
                        transformToPlaceCam = MIVATIXManager.instance.m_LabelMaterialList[ii].transform;
                    }
                }
                MIVATIXManager.instance.CloseMIVATIX();
                MIVATIXManager.instance.OpenMIVATIX("plinthe");
                InputController.instance.SetCameraOnPoint(transformToPlaceCam, 1f, 0.01f, false, true);
            });
            mod.m_DeleteButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                ModificationPlinthe modifData = plintheMod;
                MIVATIXPlinthe plinthe = MIVATIXManager.instance.GetMIVATIXParentByTag("plinthe") as MIVATIXPlinthe;

                StartCoroutine(plinthe.DeletePlintheModificationRequest(modifData));
            });

            if (isUndefined || MIVATIXPlinthetma.m_MIVATIXObject.state == 1)
            {
                mod.m_ModifyButton.interactable = false;
                mod.m_DeleteButton.interactable = false;
            }

            mod.m_ButtonParent.SetActive(false);
            #endregion
        }
    }
    /// <summary>
    /// Builds the electrical summary. Each modification is tied to a piece of furniture or, failing
    /// that, to a label; modifications with neither get no row. Panel titles are 'name - id' for
    /// furniture, or the label's name when only a label exists. The category's readiness check
    /// comes after UpdateSendRequestState, so the Send button is updated even while the category is
    /// not ready.
    /// </summary>
    public void DisplayElectriqueModification(TypeMIVATIX type)
    {
        MIVATIXElectrique MIVATIXElectriquetma = MIVATIXManager.instance.GetMIVATIXParentByType(type) as MIVATIXElectrique;
        UpdateSendRequestState(MIVATIXElectriquetma, MIVATIXElectriquetma.m_ModificationList.Count);
        bool isUndefined = Convert.ToDateTime(MIVATIXElectriquetma.m_MIVATIXObject.dateLimit).Ticks < DateTime.Now.Ticks;
        // Before the category reports isReadyToUse no rows are added, so the freshly cleared list
        // shows only global rows.
        if (!MIVATIXElectriquetma.isReadyToUse) { return; }

        for (int i = 0; i < MIVATIXElectriquetma.m_ModificationList.Count; i++)
        {
            #region Var Instance
            ModificationElectrique modif = MIVATIXElectriquetma.m_ModificationList[i];
            FurnitureBehaviour actualFB = MIVATIXElectriquetma.GetFurnitureLinked(MIVATIXElectriquetma.m_ModificationList[i]);
            LabelComponent actualLC = MIVATIXElectriquetma.GetLabelLinked(MIVATIXElectriquetma.m_ModificationList[i]);
            ModificationPiece modifPiece = null;
            #endregion
            #region Search Piece panel
            for (int j = 0; j < m_PieceTitleList.Count; j++)
            {
                // Without furniture the search is skipped, so label-only modifications always
                // create a new panel titled with the label name.
                if (actualFB == null)
                    break;
                // The id part is the furniture id when non-zero, else the added-object
                // modification id when non-zero, else '?'. Example: furniture named 'Prise' with
                // furniture id 0 and added-object id 42 matches a panel titled 'Prise - 42'.
                if (m_PieceTitleList[j].m_PieceName.text == actualFB.m_ObjectInfo.name + " - " + (actualFB.m_FurnitureInfo.id != 0 ? actualFB.m_FurnitureInfo.id.ToString() : actualFB.m_AddedObjectModificationElectrique.id != 0 ? actualFB.m_AddedObjectModificationElectrique.id.ToString() : "?"))
                {
                    modifPiece = m_PieceTitleList[j];
                    break;
                }
            }

            if (modifPiece == null && actualFB != null)
            {
                modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                modifPiece.m_PieceName.text = actualFB.m_ObjectInfo.name + " - " + (actualFB.m_FurnitureInfo.id != 0 ? actualFB.m_FurnitureInfo.id.ToString() : actualFB.m_AddedObjectModificationElectrique.id != 0 ? actualFB.m_AddedObjectModificationElectrique.id.ToString() : "?");
                m_PieceTitleList.Add(modifPiece);
            }

            if (modifPiece == null && actualFB == null && actualLC != null)
            {
                modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                modifPiece.m_PieceName.text = actualLC.m_Label.name;
                m_PieceTitleList.Add(modifPiece);
            }
            #endregion

            if (modifPiece != null)
            {
                GameObject go = Instantiate(m_ModificationElementPrefab, modifPiece.transform);
                ModificationElement mod = go.GetComponent<ModificationElement>();

                #region Enable
                mod.m_TypeModification.color = ((modif.state == 1) ? new Color(0, 0.5f, 0) : ((modif.state == 2) ? new Color(0.5f, 0, 0) : new Color(0.26f, 0.4f, 0.5f)));
                #endregion
                #region texts
                // GetMIVATIXText turns the integer modification type into the French action label
                // used for electrical rows.
                mod.m_TypeModification.text = GetMIVATIXText(type, (TypeModification)modif.modificationType, null);
                mod.m_ModificationPrice.text = FormatPriceString(modif.state != 2 ? modif.modif_price : 0);
                mod.m_FabricantText.text = actualFB != null ? actualFB.m_ObjectInfo.maker : "Fabricant Inconu";
                mod.m_CaracText.text = actualFB != null ? actualFB.m_ObjectInfo.maker : "Information Inconu";
                if (MIVATIXElectriquetma.m_ModificationList[i].state == 2 && mod.m_CommentText != null)
                {
                    mod.m_CommentText.text = "Commentaire : " + MIVATIXElectriquetma.m_ModificationList[i].comment;
                }
                #endregion

                // The integer type is read here so the delete closure switches on this row's own
                // value.
                int testType = MIVATIXElectriquetma.m_ModificationList[i].modificationType;

                #region OpenPanel
                mod.m_ButtonParent.SetActive(true);
                mod.m_ModifInfo.GetComponent<Button>().onClick.AddListener(delegate
                {
                    mod.m_ButtonParent.SetActive(!mod.m_ButtonParent.activeSelf);
                });
                #endregion
                #region Modify / Delete Part
                ModificationElectrique solMod = MIVATIXElectriquetma.m_ModificationList[i];
                // Clears the current selection, moves the camera to the furniture or label,
                // reopens the electrical category, then either selects the furniture again or
                // opens the single-shutter popup for the label.
                mod.m_ModifyButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    InputController.instance.OnUnselectObject();
                    ModificationElectrique modifData = solMod;

                    Transform transformToPlaceCam = null;
                    if (actualFB != null)
                    {
                        transformToPlaceCam = actualFB.gameObject.transform;
                    }
                    else if (actualLC != null)
                    {
                        transformToPlaceCam = actualLC.gameObject.transform;
                    }
                    MIVATIXManager.instance.CloseMIVATIX();
                    InputController.instance.SetCameraOnPoint(transformToPlaceCam, 1f, 0.01f, false, true);
                    MIVATIXManager.instance.OpenMIVATIX("electrique");
                    if (actualFB != null)
                    {
                        InputController.instance.OnSelectObject(transformToPlaceCam.gameObject);
                    }
                    else if (actualLC != null)
                    {
                        SetValueVoletUnique(actualLC);

                    }
                });
                // Undoes the change in the scene according to the stored type before the
                // modification is removed: 1 deletes the created object, 2 puts a moved object
                // back, 3 restores the base model, 4 clears pending links, 5 removes shutter
                // choices. Any other type does nothing.
                mod.m_DeleteButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    MIVATIXElectrique mivatix = MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique;
                    switch (testType)
                    {
                        case 1: //Creation
                            // DeleteElectricObject acts on InputController's current selection, so
                            // the created object is made the selection first.
                            InputController.instance.m_SelectedGO = actualFB.gameObject;
                            InputController.instance.DeleteElectricObject();
                            break;
                        case 2: //Deplacement
                            ModificationElectrique deplacementModif = null;
                            // When SnapToWall reports the stored base position as invalid, the
                            // object is not moved back: the camera focuses it, it is selected in
                            // the electrical category and m_ResetPosErrorPopupEP is shown, and the
                            // Move modification is kept.
                            if (actualFB != null && actualFB.GetComponent<SnapToWall>() != null && !actualFB.GetComponent<SnapToWall>().BasePositionIsValid())
                            {
                                InputController.instance.OnUnselectObject();
                                ModificationElectrique modifData = solMod;

                                Transform transformToPlaceCam = null;
                                if (actualFB != null)
                                {
                                    transformToPlaceCam = actualFB.gameObject.transform;
                                }
                                else if (actualLC != null)
                                {
                                    transformToPlaceCam = actualLC.gameObject.transform;
                                }
                                MIVATIXManager.instance.CloseMIVATIX();
                                InputController.instance.SetCameraOnPoint(transformToPlaceCam, 1f, 0.01f, false, true);
                                MIVATIXManager.instance.OpenMIVATIX("electrique");
                                if (actualFB != null)
                                {
                                    InputController.instance.OnSelectObject(transformToPlaceCam.gameObject);
                                }
                                else if (actualLC != null)
                                {
                                    SetValueVoletUnique(actualLC);

                                }

                                instance.m_ResetPosErrorPopupEP.SetActive(true);
                                break;
                            }
                            else
                            {
                                // With an added-object id of 0 the base position comes from the
                                // existing Move modification; otherwise from the object's own
                                // added-object modification.
                                if (actualFB.m_AddedObjectModificationElectrique.id == 0)
                                {
                                    deplacementModif = mivatix.GetExistingModificationByType(TypeModification.Move, actualFB);
                                }
                                else
                                {
                                    deplacementModif = actualFB.m_AddedObjectModificationElectrique;
                                }
                                // If neither source is found the position falls back to
                                // Vector3.zero and the rotation is left as it is.
                                Vector3 basePosition = Vector3.zero;
                                if (deplacementModif != null)
                                {
                                    basePosition = new Vector3(deplacementModif.basePositionX, deplacementModif.basePositionY, deplacementModif.basePositionZ);
                                    actualFB.transform.localEulerAngles = new Vector3(deplacementModif.base_rotation_x, deplacementModif.base_rotation_y, deplacementModif.base_rotation_z);
                                }
                                actualFB.transform.position = basePosition;
                                // Called after the transform is restored so MovementBehaviour
                                // re-evaluates the object at its base position before the
                                // modification is deleted.
                                actualFB.GetComponent<MovementBehaviour>().DefineMovableType();

                                mivatix.DeleteElectricityModification(actualFB, (int)TypeModification.Move);
                            }
                            break;
                        case 3: //Couleur
                            if (actualFB.m_BaseObjectInfo != null)
                            {
                                StartCoroutine(actualFB.ChangeModel(actualFB.m_BaseObjectInfo, null, true));
                            }
                            mivatix.DeleteElectricityModification(actualFB, (int)TypeModification.Switch_choice);
                            break;
                        case 4: // Linkage
                            actualFB.m_TempLinked.Clear();
                            mivatix.DeleteElectricityModification(actualFB, (int)TypeModification.Link);
                            break;
                        case 5: //Choix Volet
                            // An empty single-shutter text is the same condition on which
                            // SetValueVoletUnique goes straight to the all-shutters popup, so here
                            // the shutter choice is removed from every type-7 label under
                            // m_LabelElectrique instead of only this row's label.
                            if (MIVATIXManager.instance.m_Texts.voletUnique == "")
                            {
                                for (int j = 0; j < m_LabelElectrique.transform.childCount; j++)
                                {
                                    if (m_LabelElectrique.transform.GetChild(j).GetComponent<LabelComponent>().m_Label.type == 7)
                                    {
                                        mivatix.DeleteElectricityModification(null, (int)TypeModification.Shutter, m_LabelElectrique.transform.GetChild(j).GetComponent<LabelComponent>());
                                    }
                                }
                            }
                            else
                            {
                                mivatix.DeleteElectricityModification(null, (int)TypeModification.Shutter, actualLC);
                            }
                            break;
                    }
                });

                if (isUndefined || MIVATIXElectriquetma.m_MIVATIXObject.state == 1)
                {
                    mod.m_ModifyButton.interactable = false;
                    mod.m_DeleteButton.interactable = false;
                }

                mod.m_ButtonParent.SetActive(false);
                #endregion
            }
        }
    }
    /// <summary>
    /// Builds the plumbing summary. Only furniture-linked modifications get rows, titled like the
    /// electrical ones but with the plumbing added-object id. Modify clears both the general and
    /// plumbing selections and reselects the object in the plumbing category; delete removes a
    /// created object for type 1 and, for type 2, restores the base position and rotation before
    /// removing the Move modification.
    /// </summary>
    public void DisplayPlomberieModification(TypeMIVATIX type)
    {
        MIVATIXPlomberie MIVATIXPlomberietma = MIVATIXManager.instance.GetMIVATIXParentByType(type) as MIVATIXPlomberie;
        UpdateSendRequestState(MIVATIXPlomberietma, MIVATIXPlomberietma.m_ModificationList.Count);
        bool isUndefined = Convert.ToDateTime(MIVATIXPlomberietma.m_MIVATIXObject.dateLimit).Ticks < DateTime.Now.Ticks;

        if (!MIVATIXPlomberietma.isReadyToUse) { return; }

        for (int i = 0; i < MIVATIXPlomberietma.m_ModificationList.Count; i++)
        {
            #region Var Instance
            ModificationPlomberie modif = MIVATIXPlomberietma.m_ModificationList[i];
            FurnitureBehaviour actualFB = MIVATIXPlomberietma.GetFurnitureLinked(MIVATIXPlomberietma.m_ModificationList[i]);
            ModificationPiece modifPiece = null;
            #endregion
            #region Search Piece panel
            for (int j = 0; j < m_PieceTitleList.Count; j++)
            {
                if (actualFB == null)
                    break;
                if (m_PieceTitleList[j].m_PieceName.text == actualFB.m_ObjectInfo.name + " - " + (actualFB.m_FurnitureInfo.id != 0 ? actualFB.m_FurnitureInfo.id.ToString() : actualFB.m_AddedObjectModificationPlomberie.id != 0 ? actualFB.m_AddedObjectModificationPlomberie.id.ToString() : "?"))
                {
                    modifPiece = m_PieceTitleList[j];
                    break;
                }
            }

            if (modifPiece == null && actualFB != null)
            {
                modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                modifPiece.m_PieceName.text = actualFB.m_ObjectInfo.name + " - " + (actualFB.m_FurnitureInfo.id != 0 ? actualFB.m_FurnitureInfo.id.ToString() : actualFB.m_AddedObjectModificationPlomberie.id != 0 ? actualFB.m_AddedObjectModificationPlomberie.id.ToString() : "?");
                m_PieceTitleList.Add(modifPiece);
            }
            #endregion

            if (modifPiece != null)
            {
                GameObject go = Instantiate(m_ModificationElementPrefab, modifPiece.transform);
                ModificationElement mod = go.GetComponent<ModificationElement>();

                #region Enable
                mod.m_TypeModification.color = ((modif.state == 1) ? new Color(0, 0.5f, 0) : ((modif.state == 2) ? new Color(0.5f, 0, 0) : new Color(0.26f, 0.4f, 0.5f)));
                #endregion
                #region texts
                mod.m_TypeModification.text = GetMIVATIXText(type, (TypeModification)modif.modificationType, null);
                mod.m_ModificationPrice.text = FormatPriceString(modif.state != 2 ? modif.modif_price : 0);
                mod.m_FabricantText.text = actualFB != null ? actualFB.m_ObjectInfo.maker : "Fabricant Inconu";
                mod.m_CaracText.text = actualFB != null ? actualFB.m_ObjectInfo.maker : "Information Inconu";
                if (MIVATIXPlomberietma.m_ModificationList[i].state == 2)
                {
                    mod.m_CommentText.text = "Commentaire : " + MIVATIXPlomberietma.m_ModificationList[i].comment;
                }
                #endregion
                #region OpenPanel
                int testType = MIVATIXPlomberietma.m_ModificationList[i].modificationType;

                mod.m_ButtonParent.SetActive(true);
                mod.m_ModifInfo.GetComponent<Button>().onClick.AddListener(delegate
                {
                    mod.m_ButtonParent.SetActive(!mod.m_ButtonParent.activeSelf);
                });
                #endregion
                #region Modify / Delete Part
                ModificationPlomberie solMod = MIVATIXPlomberietma.m_ModificationList[i];
                mod.m_ModifyButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    InputController.instance.OnUnselectObject();
                    InputController.instance.OnUnselectObjectPlomberie();

                    ModificationPlomberie modifData = solMod;

                    Transform transformToPlaceCam = null;
                    if (actualFB != null)
                    {
                        transformToPlaceCam = actualFB.gameObject.transform;
                    }
                    MIVATIXManager.instance.CloseMIVATIX();
                    InputController.instance.SetCameraOnPoint(transformToPlaceCam, 1f, 0.01f, false, true);
                    MIVATIXManager.instance.OpenMIVATIX("plomberie");
                    if (actualFB != null)
                    {
                        InputController.instance.OnSelectObject(transformToPlaceCam.gameObject);
                    }
                });
                mod.m_DeleteButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    MIVATIXPlomberie mivatix = MIVATIXManager.instance.GetMIVATIXParentByTag("plomberie") as MIVATIXPlomberie;
                    switch (testType)
                    {
                        case 1: //Creation
                            InputController.instance.m_SelectedGO = actualFB.gameObject;
                            InputController.instance.DeletePlomberieObject();
                            break;
                        case 2: //Deplacement
                            ModificationPlomberie deplacementModif = null;
                            if (actualFB.m_AddedObjectModificationPlomberie.id == 0)
                            {
                                // Same source choice as the electrical move case: the existing
                                // Move modification when the added-object id is 0, otherwise the
                                // object's own modification.
                                deplacementModif = mivatix.GetExistingModificationByType((int)TypeModification.Move, actualFB);
                            }
                            else
                            {
                                deplacementModif = actualFB.m_AddedObjectModificationPlomberie;
                            }
                            Vector3 basePosition = Vector3.zero;
                            if (deplacementModif != null)
                            {
                                basePosition = new Vector3(deplacementModif.basePositionX, deplacementModif.basePositionY, deplacementModif.basePositionZ);
                            }
                            // The position falls back to Vector3.zero when no modification is
                            // found, while the rotation is only applied when one is.
                            actualFB.transform.position = basePosition;
                            if (deplacementModif != null)
                            {
                                actualFB.transform.localEulerAngles = new Vector3(deplacementModif.baseRotationX, deplacementModif.baseRotationY, deplacementModif.baseRotationZ);
                            }
                            actualFB.GetComponent<MovementBehaviour>().DefineMovableType();
                            
                            mivatix.DeletePlomberieModification(actualFB, (int)TypeModification.Move);
                            break;
                    }
                });

                if (isUndefined || MIVATIXPlomberietma.m_MIVATIXObject.state == 1)
                {
                    mod.m_ModifyButton.interactable = false;
                    mod.m_DeleteButton.interactable = false;
                }

                mod.m_ButtonParent.SetActive(false);
                #endregion
            }
        }
    }
    /// <summary>
    /// Builds the bathroom summary. Panel titles come from the furniture's name and id, else the
    /// linked label's name and id, else '?'; modifications with neither furniture nor label get no
    /// row. Only type 3 has a delete action: it removes the Switch_choice modification and reloads
    /// the base model, running CheckWCState on the furniture once the reload finishes.
    /// </summary>
    private void DisplaySDBModification(TypeMIVATIX type)
    {
        MIVATIXSalleDeBain MIVATIXSalleDeBaintma = MIVATIXManager.instance.GetMIVATIXParentByType(type) as MIVATIXSalleDeBain;
        UpdateSendRequestState(MIVATIXSalleDeBaintma, MIVATIXSalleDeBaintma.m_ModificationList.Count);
        bool isUndefined = Convert.ToDateTime(MIVATIXSalleDeBaintma.m_MIVATIXObject.dateLimit).Ticks < DateTime.Now.Ticks;

        if (!MIVATIXSalleDeBaintma.isReadyToUse) { return; }

        for (int i = 0; i < MIVATIXSalleDeBaintma.m_ModificationList.Count; i++)
        {
            #region Var Instance
            ModificationSalleDeBain modif = MIVATIXSalleDeBaintma.m_ModificationList[i];
            FurnitureBehaviour actualFB = MIVATIXSalleDeBaintma.GetFurnitureLinked(MIVATIXSalleDeBaintma.m_ModificationList[i]);
            LabelComponent label = MIVATIXManager.instance.GetLinkedLabelByID(MIVATIXSalleDeBaintma.m_ModificationList[i].label_id);
            string objectName = actualFB != null ? actualFB.m_ObjectInfo.name : label!=null? label.m_Label.name :"?";
            string objectID = actualFB != null ? actualFB.m_FurnitureInfo.id.ToString() : label != null ? label.m_Label.id.ToString() : "?";
            ModificationPiece modifPiece = null;
            #endregion
            #region Search Piece panel
            for (int j = 0; j < m_PieceTitleList.Count; j++)
            {
                // Label-only rows skip the search, so each of them gets a new panel.
                if (actualFB == null)
                    break;
             
                if (m_PieceTitleList[j].m_PieceName.text == objectName + " - " + objectID)
                {
                    modifPiece = m_PieceTitleList[j];
                    break;
                }
            }

            if (modifPiece == null && (actualFB != null || label != null))
            {
                modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                modifPiece.m_PieceName.text = objectName + " - " + objectID;
                m_PieceTitleList.Add(modifPiece);
            }
            #endregion

            if (modifPiece != null)
            {
                GameObject go = Instantiate(m_ModificationElementPrefab, modifPiece.transform);
                ModificationElement mod = go.GetComponent<ModificationElement>();

                #region Enable
                mod.m_TypeModification.color = ((modif.state == 1) ? new Color(0, 0.5f, 0) : ((modif.state == 2) ? new Color(0.5f, 0, 0) : new Color(0.26f, 0.4f, 0.5f)));
                #endregion
                #region texts
                mod.m_TypeModification.text = GetMIVATIXText(type, (TypeModification)modif.modificationType, null);

                mod.m_ModificationPrice.text = FormatPriceString(modif.state != 2 ? modif.modif_price : 0);
                mod.m_FabricantText.text = actualFB != null ? actualFB.m_ObjectInfo.maker : "Fabricant Inconu";
                mod.m_CaracText.text = actualFB != null ? actualFB.m_ObjectInfo.maker : "Information Inconu";
                if (MIVATIXSalleDeBaintma.m_ModificationList[i].state == 2)
                {
                    mod.m_CommentText.text = "Commentaire : " + MIVATIXSalleDeBaintma.m_ModificationList[i].comment;
                }
                #endregion

                int testType = MIVATIXSalleDeBaintma.m_ModificationList[i].modificationType;
                #region OpenPanel
                mod.m_ButtonParent.SetActive(true);
                mod.m_ModifInfo.GetComponent<Button>().onClick.AddListener(delegate
                {
                    mod.m_ButtonParent.SetActive(!mod.m_ButtonParent.activeSelf);
                });
                #endregion

                #region Modify / Delete Part
                ModificationSalleDeBain solMod = MIVATIXSalleDeBaintma.m_ModificationList[i];
                mod.m_ModifyButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    InputController.instance.OnUnselectObject();
                    InputController.instance.OnUnselectObjectPlomberie();

                    ModificationSalleDeBain modifData = solMod;

                    Transform transformToPlaceCam = null;
                    if (actualFB != null)
                    {
                        transformToPlaceCam = actualFB.gameObject.transform;
                    }
                    MIVATIXManager.instance.CloseMIVATIX();
                    InputController.instance.SetCameraOnPoint(transformToPlaceCam, 1f, 0.01f, false, true);
                    MIVATIXManager.instance.OpenMIVATIX("salledebain");
                    if (actualFB != null)
                    {
                        InputController.instance.OnSelectObject(transformToPlaceCam.gameObject);
                    }
                });
                mod.m_DeleteButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    MIVATIXSalleDeBain sdb = MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain") as MIVATIXSalleDeBain;
                    switch (testType)
                    {
                        case 3: // Modele Mesh
                            if (actualFB.m_AddedObjectModificationPlomberie.id == 0)
                            {
                                sdb.GetExistingModificationByType((int)TypeModification.Switch_choice, actualFB);
                            }
                            sdb.DeleteSalledebainModification(actualFB, (int)TypeModification.Switch_choice);
                            // ChangeModel runs as a coroutine, so the callback and with it
                            // CheckWCState run only after the base model has been reloaded.
                            StartCoroutine(actualFB.ChangeModel(actualFB.m_BaseObjectInfo, () => { sdb.CheckWCState(actualFB); }, true));
                            break;
                    }
                });

                if (isUndefined || MIVATIXSalleDeBaintma.m_MIVATIXObject.state == 1)
                {
                    mod.m_ModifyButton.interactable = false;
                    mod.m_DeleteButton.interactable = false;
                }

                mod.m_ButtonParent.SetActive(false);
                #endregion
            }
        }
    }
    /// <summary>
    /// Builds the partition summary. Each modification is matched to a scene partition by its name,
    /// and modifications whose partition is not found are skipped. The panel title joins 'Cloison
    /// ', the emplacement, ' - ' and a part of the partition's object name taken through
    /// Tools.GetTextPart. Modify switches to the configurator page and selects the partition;
    /// delete calls DeleteModification on the parent with the stored type.
    /// </summary>
    private void DisplayCloisonModification(TypeMIVATIX type)
    {
        MIVATIXCloison MIVATIXCloisontma = MIVATIXManager.instance.GetMIVATIXParentByType(type) as MIVATIXCloison;
        UpdateSendRequestState(MIVATIXCloisontma, MIVATIXCloisontma.m_ModificationList.Count);
        bool isUndefined = Convert.ToDateTime(MIVATIXCloisontma.m_MIVATIXObject.dateLimit).Ticks < DateTime.Now.Ticks;
        if (!MIVATIXCloisontma.isReadyToUse) { return; }

        for (int i = 0; i < MIVATIXCloisontma.m_ModificationList.Count; i++)
        {
            ModificationCloison modif = MIVATIXCloisontma.m_ModificationList[i];

            // Get Cloison
            CloisonParent cloison = CloisonManager.instance.GetCloisonByName(modif.name);
            if (cloison == null) continue;

            string _nameCloison = "Cloison " + modif.emplacement + " - " + Tools.GetTextPart(cloison.name, -1, 1);

            #region Search Piece panel
            ModificationPiece modifPiece = null;
            for (int j = 0; j < m_PieceTitleList.Count; j++)
            {
                if (m_PieceTitleList[j].m_PieceName.text == _nameCloison)
                {
                    modifPiece = m_PieceTitleList[j];
                    break;
                }
            }

            if (modifPiece == null)
            {
                modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                modifPiece.m_PieceName.text = _nameCloison;
                m_PieceTitleList.Add(modifPiece);
            }
            #endregion

            GameObject go = Instantiate(m_ModificationElementPrefab, modifPiece.transform);
            ModificationElement mod = go.GetComponent<ModificationElement>();

            #region Enable
            mod.m_TypeModification.color = ((modif.state == 1) ? new Color(0, 0.5f, 0) : ((modif.state == 2) ? new Color(0.5f, 0, 0) : new Color(0.26f, 0.4f, 0.5f)));
            #endregion
            #region texts
            // The partition is passed so that a type-change row can name the partition's current
            // type.
            mod.m_TypeModification.text = GetMIVATIXText(type, (TypeModification)modif.modification_type, cloison);
            mod.m_ModificationPrice.text = FormatPriceString(modif.state != 2 ? modif.modif_price : 0);
            mod.m_FabricantText.text = "";
            mod.m_CaracText.text = "";
            if (MIVATIXCloisontma.m_ModificationList[i].state == 2)
            {
                mod.m_CommentText.text = "Commentaire : " + MIVATIXCloisontma.m_ModificationList[i].comment;
            }
            #endregion
            #region OpenPanel
            mod.m_ButtonParent.SetActive(true);
            mod.m_ModifInfo.GetComponent<Button>().onClick.AddListener(delegate
            {
                mod.m_ButtonParent.SetActive(!mod.m_ButtonParent.activeSelf);
            });
            #endregion
            #region Modify / Delete Part
            mod.m_ModifyButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                InputController.instance.OnUnselectObject();
                InputController.instance.OnUnselectObjectPlomberie();
                //CALLING MODIFICATION GESTION
                MIVATIXManager.instance.CloseMIVATIX();
                MIVATIXManager.instance.OpenMIVATIX("cloison");
                // SelectFooterButton(2) shows the configurator page before OnSelect selects the
                // partition.
                instance.SelectFooterButton(2);
                cloison.OnSelect();
            });
            mod.m_DeleteButton.GetComponent<Button>().onClick.AddListener(delegate
            {
                MIVATIXCloisontma.DeleteModification(cloison, (TypeModification)modif.modification_type);
            });

            if (isUndefined || MIVATIXCloisontma.m_MIVATIXObject.state == 1)
            {
                mod.m_ModifyButton.interactable = false;
                mod.m_DeleteButton.interactable = false;
            }

            mod.m_ButtonParent.SetActive(false);
            #endregion
        }
    }
    /// <summary>
    /// Returns the French label for a category and modification type, or an empty string for any
    /// pair without an entry. Floor, wall, skirting, colour and joinery categories always yield an
    /// empty string. For partitions a type change reads the partition's current m_CloisonType; a
    /// null partition or a type without a case gives an empty string. Example: Pte with Orientation
    /// returns 'Changement d'orientation'.
    /// </summary>
    public string GetMIVATIXText(TypeMIVATIX mivatix_type, TypeModification modif_type, CloisonParent cloison)
    {
        switch (mivatix_type)
        {
            case TypeMIVATIX.Elec:
                switch (modif_type)
                {
                    case TypeModification.Add: return "Creation";
                    case TypeModification.Move: return "Deplacement";
                    case TypeModification.Switch_choice: return "Changement modele";
                    case TypeModification.Link: return "Lien";
                    case TypeModification.Shutter: return "Activation volet roulant";
                }
                break;
            case TypeMIVATIX.Sol:
            case TypeMIVATIX.Mur:
            case TypeMIVATIX.Plin:
                switch (modif_type)
                {
                    case TypeModification.Switch_choice: return "";
                }
                break;
            case TypeMIVATIX.Sdb:
                switch (modif_type)
                {
                    case TypeModification.Switch_choice: return "Modification aspect";
                }
                break;
            case TypeMIVATIX.Pte:
                switch (modif_type)
                {
                    case TypeModification.Add: return "Ajout";
                    case TypeModification.Move: return "Deplacement";
                    case TypeModification.Switch_choice: return "Modification aspect";
                    case TypeModification.Delete: return "Suppression";
                    case TypeModification.Orientation: return "Changement d'orientation";
                    case TypeModification.Switch_mivatix: return "Modification de type";
                }
                break;
            case TypeMIVATIX.Plom:
                switch (modif_type)
                {
                    case TypeModification.Add: return "Creation";
                    case TypeModification.Move: return "Deplacement";
                }
                break;
            case TypeMIVATIX.Cloi:
                switch (modif_type)
                {
                    case TypeModification.Add: return "Ajout";
                    case TypeModification.Move: return "Deplacement";
                    case TypeModification.Delete: return "Suppression";
                    case TypeModification.Switch_mivatix:
                        if (cloison == null) return "";
                        switch (cloison.m_CloisonType)
                        {
                            case CloisonType.IsolationPhonique: return "Modification en isolation phonique";
                            case CloisonType.Renforcee: return "Modification en cloison renforcee";
                            case CloisonType.MiVerriere: return "Modification en verriere mi-hauteur";
                            case CloisonType.ToutVerriere: return "Modification en verriere toute hauteur";
                            case CloisonType.Demi: return "Modification en cloison mi-hauteur";
                        }
                        break;
                }
                break;
            case TypeMIVATIX.Color:
                switch (modif_type)
                {
                    case TypeModification.Color: return "";
                }
                break;
            case TypeMIVATIX.Menui:
                switch (modif_type)
                {
                    case TypeModification.Switch_choice: return "";
                }
                break;
        }
        return "";
    }
    /// <summary>
    /// Builds the door summary. A modification whose furniture is not found is passed to
    /// DeleteModificationRequest and skipped; furniture whose type ids contain 255 is skipped
    /// without deletion. New panel titles pass names containing '_' through
    /// Tools.RemoveTextUnderscore. Modify switches to the configurator and selects the door; delete
    /// undoes the stored type, removing or restoring the partition opening for Add and Delete rows
    /// and carrying model changes to linked furniture.
    /// </summary>
    private void DisplayPorteModification(TypeMIVATIX type)
    {
        MIVATIXPorte MIVATIXPortetma = MIVATIXManager.instance.GetMIVATIXParentByType(type) as MIVATIXPorte;
        UpdateSendRequestState(MIVATIXPortetma, MIVATIXPortetma.m_ModificationList.Count);
        bool isUndefined = Convert.ToDateTime(MIVATIXPortetma.m_MIVATIXObject.dateLimit).Ticks < DateTime.Now.Ticks;
        if (!MIVATIXPortetma.isReadyToUse) { return; }

        for (int i = 0; i < MIVATIXPortetma.m_ModificationList.Count; i++)
        {
            #region Var Instance
            ModificationPorte modif = MIVATIXPortetma.m_ModificationList[i];

            FurnitureBehaviour actualFB = MIVATIXPortetma.GetFurnitureLinked(MIVATIXPortetma.m_ModificationList[i]);
            if (actualFB == null)
            {
                MIVATIXPortetma.DeleteModificationRequest(modif);
                continue;
            }
            if (actualFB.m_ObjectInfo.m_TypeID.Contains(255))
            {
                continue;
            }

            #endregion
            #region Search Piece panel
            string objectName = actualFB != null ? actualFB.m_ObjectInfo.name : "?";
            string objectID = actualFB != null ? actualFB.m_FurnitureInfo.id.ToString() : "?";
            ModificationPiece modifPiece = null;
            for (int j = 0; j < m_PieceTitleList.Count; j++)
            {
                if (actualFB == null)
                    break;
                if (m_PieceTitleList[j].m_PieceName.text == objectName + " - " + objectID)
                {
                    modifPiece = m_PieceTitleList[j];
                    break;
                }
            }

            if (modifPiece == null && actualFB != null)
            {
                modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                modifPiece.m_PieceName.text = objectName.Contains("_") ? Tools.RemoveTextUnderscore(objectName, 1) + " - " + objectID : objectName + " - " + objectID;
                m_PieceTitleList.Add(modifPiece);
            }
            #endregion

            if (modifPiece != null && !actualFB.m_ObjectInfo.m_TypeID.Contains(255))
            {
                GameObject go = Instantiate(m_ModificationElementPrefab, modifPiece.transform);
                ModificationElement mod = go.GetComponent<ModificationElement>();

                #region Enable
                mod.m_TypeModification.color = ((modif.state == 1) ? new Color(0, 0.5f, 0) : ((modif.state == 2) ? new Color(0.5f, 0, 0) : new Color(0.26f, 0.4f, 0.5f)));
                #endregion
                #region texts
                mod.m_TypeModification.text = GetMIVATIXText(type, (TypeModification)modif.modification_type, null);
                mod.m_ModificationPrice.text = FormatPriceString(modif.state != 2 ? modif.modif_price : 0);
                mod.m_FabricantText.text = actualFB != null ? actualFB.m_ObjectInfo.maker : "Fabricant Inconu";
                mod.m_CaracText.text = actualFB != null ? actualFB.m_ObjectInfo.maker : "Information Inconu";
                if (MIVATIXPortetma.m_ModificationList[i].state == 2)
                {
                    mod.m_CommentText.text = "Commentaire : " + MIVATIXPortetma.m_ModificationList[i].comment;
                }

                #endregion
                #region OpenPanel
                int testType = MIVATIXPortetma.m_ModificationList[i].modification_type;
                mod.m_ButtonParent.SetActive(true);
                mod.m_ModifInfo.GetComponent<Button>().onClick.AddListener(delegate
                {
                    mod.m_ButtonParent.SetActive(!mod.m_ButtonParent.activeSelf);
                });
                #endregion
                #region Modify / Delete Part
                ModificationPorte porteMod = MIVATIXPortetma.m_ModificationList[i];
                mod.m_ModifyButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    InputController.instance.OnUnselectObject();
                    InputController.instance.OnUnselectObjectPlomberie();


                    //CALLING MODIFICATION GESTION
                    MIVATIXManager.instance.CloseMIVATIX();
                    Transform transformToPlaceCam = null;
                    if (actualFB != null)
                    {
                        transformToPlaceCam = actualFB.gameObject.transform;
                    }
                    InputController.instance.SetCameraOnPoint(transformToPlaceCam, 1f, 0.01f, false, true);
                    MIVATIXManager.instance.OpenMIVATIX("porte");
                    instance.SelectFooterButton(2);
                    InputController.instance.SelectPorte(actualFB);
                });
                mod.m_DeleteButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    MIVATIXPorte mivatix = MIVATIXManager.instance.GetMIVATIXParentByTag("porte") as MIVATIXPorte;
                    TypeModification modifType = (TypeModification)testType;
                    switch (modifType)
                    {
                        case TypeModification.Add:
                            // Undoing an Add asks CloisonManager to remove the door's opening
                            // first; a door without m_DoorOuverture ends the case without deleting
                            // the modification.
                            if (actualFB.m_DoorOuverture == null)
                                break;
                            CloisonManager.instance.SelectSupprimerOuverture(actualFB.m_DoorOuverture);
                            mivatix.DeleteModification(actualFB, TypeModification.Add);
                            break;
                        case TypeModification.Move:
                            mivatix.DeleteModification(actualFB, TypeModification.Move);
                            break;
                        case TypeModification.Switch_choice:
                            if (actualFB.m_AddedObjectModificationPlomberie.id == 0)
                            {
                                mivatix.GetModification(TypeModification.Switch_choice, actualFB);
                            }
                            MIVATIXPortetma.DeleteModification(actualFB, TypeModification.Switch_choice);

                            // When GetPortePart returns 256 the model change is not carried
                            // further; otherwise every furniture listed in the door's m_LinkedList
                            // loses its Switch_choice modification too.
                            if (MIVATIXPortetma.GetPortePart(actualFB.m_ObjectInfo) == 256)
                                break;

                            foreach (var item in actualFB.m_FurnitureInfo.m_LinkedList)
                            {
                                FurnitureBehaviour linkedFb = ObjectManager.instance.GetFurnitureByID(item);
                                MIVATIXPortetma.DeleteModification(linkedFb, TypeModification.Switch_choice);
                            }
                            break;
                        case TypeModification.Delete:
                            if (actualFB.m_DoorOuverture == null)
                                break;
                            // Undoing a Delete puts the opening back through CloisonManager before
                            // removing the modification, the reverse of the Add case.
                            CloisonManager.instance.SelectAjouterOuverture(actualFB.m_DoorOuverture);
                            mivatix.DeleteModification(actualFB, TypeModification.Delete);
                            break;
                        case TypeModification.Orientation:
                            mivatix.DeleteModification(actualFB, TypeModification.Orientation);
                            break;
                        // Removes both the type change and the model choice for this door, then
                        // applies the same linked-furniture rule as the model-change case.
                        case TypeModification.Switch_mivatix:
                            MIVATIXPortetma.DeleteModification(actualFB, TypeModification.Switch_mivatix);
                            MIVATIXPortetma.DeleteModification(actualFB, TypeModification.Switch_choice);

                            if (MIVATIXPortetma.GetPortePart(actualFB.m_ObjectInfo) == 256)
                                break;

                            foreach (var item in actualFB.m_FurnitureInfo.m_LinkedList)
                            {
                                FurnitureBehaviour linkedFb = ObjectManager.instance.GetFurnitureByID(item);
                                MIVATIXPortetma.DeleteModification(linkedFb, TypeModification.Switch_choice);
                            }
                            break;
                    }
                });

                if (isUndefined || MIVATIXPortetma.m_MIVATIXObject.state == 1)
                {
                    mod.m_ModifyButton.interactable = false;
                    mod.m_DeleteButton.interactable = false;
                }

                mod.m_ButtonParent.SetActive(false);
                #endregion
            }
        }
    }
    /// <summary>
    /// Builds the colour summary. Only Color-type modifications are listed; those whose furniture
    /// cannot be found are collected and, after the loop, each is deleted on the server through a
    /// coroutine. Rows are titled with the zone and material name and show the material's maker and
    /// detail. Delete removes the colour for the lower-cased zone on the furniture and repeats that
    /// removal on linked furniture.
    /// </summary>
    private void DisplayCouleurModification(TypeMIVATIX type)
    {
        MIVATIXCouleur MIVATIXCoulautma = MIVATIXManager.instance.GetMIVATIXParentByType(type) as MIVATIXCouleur;
        UpdateSendRequestState(MIVATIXCoulautma, MIVATIXCoulautma.m_ModificationList.Count);
        bool isUndefined = Convert.ToDateTime(MIVATIXCoulautma.m_MIVATIXObject.dateLimit).Ticks < DateTime.Now.Ticks;
        if (!MIVATIXCoulautma.isReadyToUse) { return; }

        List<ModificationCouleur> objectNotFoundModif = new List<ModificationCouleur>();

        for (int i = 0; i < MIVATIXCoulautma.m_ModificationList.Count; i++)
        {
            ModificationCouleur modif = MIVATIXCoulautma.m_ModificationList[i];
            FurnitureBehaviour actualFB = MIVATIXCoulautma.GetFurnitureLinked(MIVATIXCoulautma.m_ModificationList[i]);
            if (modif.modification_type == (int)TypeModification.Color)
            {
                if (actualFB == null && modif.modification_type == (int)TypeModification.Color)
                {
                    objectNotFoundModif.Add(modif);
                }
                else
                {
                    if (actualFB == null)
                        continue;

                    #region Search Piece panel
                    DiveMaterial mat = actualFB.GetMaterialLinked(MIVATIXCoulautma.m_ModificationList[i]);
                    string objectName = actualFB != null ? actualFB.m_ObjectInfo.name : "?";
                    string objectID = actualFB != null ? actualFB.m_FurnitureInfo.id.ToString() : "?";
                    ModificationPiece modifPiece = null;
                    for (int j = 0; j < m_PieceTitleList.Count; j++)
                    {
                        if (actualFB == null)
                            break;
                        if (m_PieceTitleList[j].m_PieceName.text == objectName + " - " + objectID)
                        {
                            modifPiece = m_PieceTitleList[j];
                            break;
                        }
                    }

                    if (modifPiece == null && actualFB != null)
                    {
                        modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                        modifPiece.m_PieceName.text = objectName.Contains("_") ? Tools.RemoveTextUnderscore(objectName, 1) + " - " + objectID : objectName + " - " + objectID;
                        m_PieceTitleList.Add(modifPiece);
                    }
                    #endregion

                    if (modifPiece != null)
                    {
                        GameObject go = Instantiate(m_ModificationElementPrefab, modifPiece.transform);
                        ModificationElement mod = go.GetComponent<ModificationElement>();

                        int testType = modif.modification_type;
                        #region Enable
                        mod.m_TypeModification.color = ((modif.state == 1) ? new Color(0, 0.5f, 0) : ((modif.state == 2) ? new Color(0.5f, 0, 0) : new Color(0.26f, 0.4f, 0.5f)));
                        #endregion
                        #region texts
                        switch ((TypeModification)testType)
                        {
                            case TypeModification.Move:
                                mod.m_TypeModification.text = "Deplacement";
                                break;
                            case TypeModification.Color:
                                if (modif != null && modif.zone != "" && mat != null)
                                {
                                    // The zone's first letter is upper-cased: zone 'facade' with a
                                    // material named 'Chene' gives 'Facade : Chene'.
                                    mod.m_TypeModification.text = (modif.zone != "" ? char.ToUpper(modif.zone[0]) + modif.zone.Substring(1) : "") + " : " + mat.name;
                                }
                                break;
                        }

                        mod.m_ModificationPrice.text = FormatPriceString(modif.state != 2 ? modif.modif_price : 0);
                        mod.m_FabricantText.text = mat != null ? mat.maker : "Fabricant Inconu";
                        mod.m_CaracText.text = mat != null ? mat.detail : "Information Inconu";
                        if (MIVATIXCoulautma.m_ModificationList[i].state == 2)
                        {
                            mod.m_CommentText.text = "Commentaire : " + MIVATIXCoulautma.m_ModificationList[i].comment;
                        }
                        #endregion
                        #region OpenPanel
                        mod.m_ButtonParent.SetActive(true);
                        mod.m_ModifInfo.GetComponent<Button>().onClick.AddListener(delegate
                        {
                            mod.m_ButtonParent.SetActive(!mod.m_ButtonParent.activeSelf);
                        });
                        #endregion
                        #region Modify / Delete Part
                        ModificationCouleur porteMod = MIVATIXCoulautma.m_ModificationList[i];
                        mod.m_ModifyButton.GetComponent<Button>().onClick.AddListener(delegate
                        {
                            InputController.instance.OnUnselectObject();
                            InputController.instance.OnUnselectObjectPlomberie();
                            InputController.instance.OnUnselectObjectCouleur();
                            ModificationCouleur pm = porteMod;
                            Transform transformToPlaceCam = null;
                            if (actualFB != null)
                            {
                                transformToPlaceCam = actualFB.gameObject.transform;
                            }
                            MIVATIXManager.instance.CloseMIVATIX();
                            InputController.instance.SetCameraOnPoint(transformToPlaceCam, 1f, 0.01f, false, true);
                            MIVATIXManager.instance.OpenMIVATIX("couleur");
                            if (actualFB != null)
                            {
                                InputController.instance.OnSelectObject(transformToPlaceCam.gameObject);
                            }
                        });
                        mod.m_DeleteButton.GetComponent<Button>().onClick.AddListener(delegate
                        {
                            actualFB.TryToDeleteModificationCouleur(modif.zone.ToLower());
                            actualFB.PropagateDeleteColorOnLinked(modif.zone.ToLower());
                        });

                        if (isUndefined || MIVATIXCoulautma.m_MIVATIXObject.state == 1)
                        {
                            mod.m_ModifyButton.interactable = false;
                            mod.m_DeleteButton.interactable = false;
                        }

                        mod.m_ButtonParent.SetActive(false);
                        #endregion
                    }
                }
            }
        }

        if (MIVATIXCoulautma.isReadyToUse)
        {
            for (int i = 0; i < objectNotFoundModif.Count; i++)
            {
                MIVATIXCouleur mivatix = MIVATIXManager.instance.GetMIVATIXParentByTag("couleur") as MIVATIXCouleur;
                StartCoroutine(mivatix.DeleteModificationRequest(objectNotFoundModif[i]));
            }
        }
    }
    /// <summary>
    /// Builds the joinery summary. Modifications without furniture are collected and deleted on the
    /// server after the loop. Type 3 rows describe a model change, type 6 rows a zone colour built
    /// like the colour summary; other types keep the prefab's texts except for price and comment.
    /// Delete restores the base model for type 3 and, for type 6, removes the zone colour on the
    /// furniture and its linked furniture.
    /// </summary>
    private void DisplayMenuiModification(TypeMIVATIX type)
    {
        MIVATIXMenuiserie MIVATIXMenuitma = MIVATIXManager.instance.GetMIVATIXParentByType(type) as MIVATIXMenuiserie;
        UpdateSendRequestState(MIVATIXMenuitma, MIVATIXMenuitma.m_ModificationList.Count);
        bool isUndefined = Convert.ToDateTime(MIVATIXMenuitma.m_MIVATIXObject.dateLimit).Ticks < DateTime.Now.Ticks;
        if (!MIVATIXMenuitma.isReadyToUse) { return; }
        List<ModificationMenuiserie> objectNotFoundModif = new List<ModificationMenuiserie>();

        for (int i = 0; i < MIVATIXMenuitma.m_ModificationList.Count; i++)
        {
            #region Var Instance
            ModificationMenuiserie modif = MIVATIXMenuitma.m_ModificationList[i];
            FurnitureBehaviour actualFB = MIVATIXMenuitma.GetFurnitureLinked(MIVATIXMenuitma.m_ModificationList[i]);
            if (actualFB == null)
            {
                objectNotFoundModif.Add(MIVATIXMenuitma.m_ModificationList[i]);
                continue;
            }

            #endregion
            #region Search Piece panel
            string objectName = actualFB != null ? actualFB.m_ObjectInfo.name : "?";
            string objectID = actualFB != null ? actualFB.m_FurnitureInfo.id.ToString() : "?";
            ModificationPiece modifPiece = null;
            for (int j = 0; j < m_PieceTitleList.Count; j++)
            {
                if (actualFB == null)
                    break;
                if (m_PieceTitleList[j].m_PieceName.text == objectName + " - " + objectID)
                {
                    modifPiece = m_PieceTitleList[j];
                    break;
                }
            }

            if (modifPiece == null && actualFB != null)
            {
                modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                modifPiece.m_PieceName.text = objectName.Contains("_") ? Tools.RemoveTextUnderscore(objectName, 1) + " - " + objectID : objectName + " - " + objectID;
                m_PieceTitleList.Add(modifPiece);
            }
            #endregion

            if (modifPiece != null)
            {
                GameObject go = Instantiate(m_ModificationElementPrefab, modifPiece.transform);
                ModificationElement mod = go.GetComponent<ModificationElement>();

                #region Enable
                mod.m_TypeModification.color = ((modif.state == 1) ? new Color(0, 0.5f, 0) : ((modif.state == 2) ? new Color(0.5f, 0, 0) : new Color(0.26f, 0.4f, 0.5f)));
                #endregion
                #region texts

                DiveMaterial actualMat = actualFB.GetMaterialLinked(MIVATIXMenuitma.m_ModificationList[i]);
                switch (MIVATIXMenuitma.m_ModificationList[i].modification_type)
                {
                    case 3:
                        mod.m_TypeModification.text = "Changement modele";
                        mod.m_FabricantText.text = actualFB != null ? actualFB.m_ObjectInfo.maker : "Fabricant Inconu";
                        mod.m_CaracText.text = actualFB != null ? actualFB.m_ObjectInfo.maker : "Information Inconu";
                        break;
                    case 6:
                        Debug.Log(actualMat);
                        // zone[0] needs a non-empty zone; the material part falls back to '?' when
                        // no material is linked.
                        mod.m_TypeModification.text = char.ToUpper(modif.zone[0]) + modif.zone.Substring(1) + " : " + (actualMat != null ? actualMat.name : "?");
                        mod.m_FabricantText.text = actualMat != null ? actualMat.maker : "Fabricant Inconu";
                        mod.m_CaracText.text = actualMat != null ? actualMat.detail : "Information Inconu";
                        break;
                }
                mod.m_ModificationPrice.text = FormatPriceString(modif.state != 2 ? modif.modif_price : 0);
                if (MIVATIXMenuitma.m_ModificationList[i].state == 2)
                {
                    mod.m_CommentText.text = "Commentaire : " + MIVATIXMenuitma.m_ModificationList[i].comment;
                }
                #endregion
                #region OpenPanel
                mod.m_ButtonParent.SetActive(true);
                mod.m_ModifInfo.GetComponent<Button>().onClick.AddListener(delegate
                {
                    mod.m_ButtonParent.SetActive(!mod.m_ButtonParent.activeSelf);
                });
                #endregion
                #region Modify / Delete Part
                ModificationMenuiserie porteMod = MIVATIXMenuitma.m_ModificationList[i];
                mod.m_ModifyButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    InputController.instance.OnUnselectObject();
                    InputController.instance.OnUnselectObjectPlomberie();
                    InputController.instance.OnUnselectObjectCouleur();
                    ModificationMenuiserie pm = porteMod;

                    Transform transformToPlaceCam = null;
                    if (actualFB != null)
                    {
                        transformToPlaceCam = actualFB.gameObject.transform;
                    }
                    MIVATIXManager.instance.CloseMIVATIX();
                    InputController.instance.SetCameraOnPoint(transformToPlaceCam, 1f, 0.01f, false, true);
                    MIVATIXManager.instance.OpenMIVATIX("menuiserie");
                    if (actualFB != null)
                    {
                        InputController.instance.OnSelectObject(transformToPlaceCam.gameObject);
                    }
                });
                mod.m_DeleteButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    if (porteMod.modification_type == 3) // Modele Mesh
                    {
                        if (actualFB.m_BaseObjectInfo != null)
                        {
                            StartCoroutine(actualFB.ChangeModel(actualFB.m_BaseObjectInfo, null, true));
                        }
                        MIVATIXMenuitma.DeleteMenuiserieModification(actualFB, (int)TypeModification.Switch_choice, "");
                    }
                    if (porteMod.modification_type == 6) // Couleur
                    {
                        actualFB.TryToDeleteModificationMenuiserie(modif.zone.ToLower());
                        actualFB.PropagateDeleteColorOnLinkedMenuiserie(modif.zone.ToLower());
                    }
                });

                if (isUndefined || MIVATIXMenuitma.m_MIVATIXObject.state == 1)
                {
                    mod.m_ModifyButton.interactable = false;
                    mod.m_DeleteButton.interactable = false;
                }

                mod.m_ButtonParent.SetActive(false);
                #endregion
            }
        }

        if (MIVATIXMenuitma.isReadyToUse)
        {
            for (int i = 0; i < objectNotFoundModif.Count; i++)
            {
                MIVATIXMenuiserie mivatix = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Menui) as MIVATIXMenuiserie;
                StartCoroutine(mivatix.DeleteMenuiserieModificationRequest(objectNotFoundModif[i]));
            }
        }
    }
    #endregion
    /// <summary>
    /// Formats a price as a whole number with space-separated thousands followed by the current
    /// apartment's currency. Zero and positive values get a '+'; negatives keep their own '-'. The
    /// int cast drops the fraction toward zero, so 1234.9 shows '+1 234', -1234.9 shows '-1 234',
    /// and -0.5 shows '0' with no sign.
    /// </summary>
    string FormatPriceString(float price)
    {
        return price >= 0 ? "+" + FormatNumber((int)price) + " " + instance.m_FileLoader.m_CurrentAppart.devise : (FormatNumber((int)price)) + " " + instance.m_FileLoader.m_CurrentAppart.devise;
    }
    /// <summary>
    /// Uses a new NumberFormatInfo with a space as group separator, so grouping does not depend on
    /// the device culture: 1234567 becomes '1 234 567' and -2500 becomes '-2 500'.
    /// </summary>
    static public string FormatNumber(int number)
    {
        NumberFormatInfo numberFormat = new NumberFormatInfo();
        numberFormat.NumberGroupSeparator = " ";
        return number.ToString("#,0", numberFormat);
    }
    /// <summary>
    /// force with enable opens the electrical action popup, force without enable closes it, and no
    /// force flips it.
    /// </summary>
    public void ToggleGeneralMenuElectric(bool force = false, bool enable = false)
    {
        if (force && enable)
        {
            m_ElectriqueSelectionPopup.SetActive(true);
            return;
        }
        if (force && !enable)
        {
            m_ElectriqueSelectionPopup.SetActive(false);
            return;
        }
        m_ElectriqueSelectionPopup.SetActive(!m_ElectriqueSelectionPopup.activeSelf);
    }
    /// <summary>
    /// Flips the electrical action popup; when it ends closed, InputController is put back into
    /// selection mode through the two ToggleSelectionMode calls.
    /// </summary>
    public void ToggleGeneralMenuElectric()
    {
        m_ElectriqueSelectionPopup.SetActive(!m_ElectriqueSelectionPopup.activeSelf);
        if (!m_ElectriqueSelectionPopup.activeSelf)
        {
            InputController.instance.ToggleSelectionMode(true);
            InputController.instance.ToggleSelectionMode(true, true);
        }
    }
    /// <summary>
    /// With force set, enable alone decides whether the movement popup is shown.
    /// </summary>
    public void ToggleMovingMenuElectric(bool force = false, bool enable = false)
    {
        if (force && enable)
        {
            m_ElectriqueMovementPopup.SetActive(true);
            return;
        }
        if (force && !enable)
        {
            m_ElectriqueMovementPopup.SetActive(false);
            return;
        }
        m_ElectriqueMovementPopup.SetActive(!m_ElectriqueSelectionPopup.activeSelf);
    }
    public void ToggleMovingMenuElectric()
    {
        m_ElectriqueMovementPopup.SetActive(!m_ElectriqueMovementPopup.activeSelf);
    }
    /// <summary>
    /// Shows the delete confirmation and hides the action popup, or the reverse, so only one of the
    /// two is visible.
    /// </summary>
    public void ToggleDeleteMenuElectric(bool enable)
    {
        m_ElectriqueSupprimerPopup.SetActive(enable);
        m_ElectriqueSelectionPopup.SetActive(!enable);
    }

    public void OnDeleteElectricObject()
    {
        InputController.instance.DeleteElectricObject();
    }

    /// <summary>
    /// Enters or leaves linking mode. Entering turns on link selection, enables link mode, closes
    /// the action popup and opens the link popup. Leaving turns link selection off, returns to
    /// normal selection, highlights technical electrical objects again and reopens the action
    /// popup.
    /// </summary>
    public void ToggleLinkMenuElectric(bool enable)
    {
        if (enable)
        {
            InputController.instance.ToggleSelectionLinkMode(true, true);
            InputController.instance.EnableLinkMode();

            ToggleGeneralMenuElectric(true, false);
            m_ElectriqueLinkPopup.SetActive(true);
        }
        else
        {
            InputController.instance.ToggleSelectionLinkMode(true, false);
            InputController.instance.ToggleSelectionMode(true, true);

            ObjectManager.instance.SetHighLightElectricTechnicalObject(true);
            ToggleGeneralMenuElectric(true, true);
            m_ElectriqueLinkPopup.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the move sliders for a wall item: the horizontal range is -left to right and the
    /// vertical range bottom to top, with bottom used as given. The horizontal labels show '+right'
    /// on the min text and '-left' on the max text, each rounded to two decimals; the vertical
    /// labels are written unrounded. Example: left 1.234 and right 0.5 give a range of -1.234 to
    /// 0.5 labelled '+0.5m' and '-1.23m'.
    /// </summary>
    public void SetPositionSlidersMinMaxElectrique(float left, float right, float top, float bottom)
    {
        m_LeftRightSliderElectrique.minValue = -left;
        m_LeftRightSliderElectrique.maxValue = right;

        m_TopDownSliderElectrique.minValue = bottom;
        m_TopDownSliderElectrique.maxValue = top;

        m_LeftRightMinElectrique.text = "+" + (Mathf.Round(right * 100) / 100).ToString() + "m";
        m_LeftRightMaxElectrique.text = "-" + (Mathf.Round(left * 100) / 100).ToString() + "m";

        m_TopDownMinElectrique.text = bottom.ToString() + "m";
        m_TopDownMaxElectrique.text = top.ToString() + "m";
    }

    /// <summary>
    /// Ceiling variant: both axes are offsets around the current point, so the vertical range
    /// becomes -bottom to top and all four labels are signed and rounded to two decimals.
    /// </summary>
    public void SetPositionSlidersMinMaxElectriqueCeilling(float left, float right, float top, float bottom)
    {
        m_LeftRightSliderElectrique.minValue = -left;
        m_LeftRightSliderElectrique.maxValue = right;

        m_TopDownSliderElectrique.minValue = -bottom;
        m_TopDownSliderElectrique.maxValue = top;

        m_LeftRightMinElectrique.text = "+" + (Mathf.Round(right * 100) / 100).ToString() + "m";
        m_LeftRightMaxElectrique.text = "-" + (Mathf.Round(left * 100) / 100).ToString() + "m";

        m_TopDownMinElectrique.text = "-" + (Mathf.Round(bottom * 100) / 100).ToString() + "m";
        m_TopDownMaxElectrique.text = "+" + (Mathf.Round(top * 100) / 100).ToString() + "m";
    }

    /// <summary>
    /// Moves the selected object along the wall to the slider value; with nothing selected it
    /// returns at once. The selected object must carry a SnapToWall component.
    /// </summary>
    public void UpdatePositionSliderXElectrique()
    {
        if (InputController.instance.m_SelectedGO == null)
            return;

        InputController.instance.m_SelectedGO.GetComponent<SnapToWall>().SnapWithSliderX(m_LeftRightSliderElectrique.value);
    }

    public void UpdatePositionSliderYElectrique()
    {
        if (InputController.instance.m_SelectedGO == null)
            return;

        InputController.instance.m_SelectedGO.GetComponent<SnapToWall>().SnapWithSliderY(m_TopDownSliderElectrique.value);
    }

    /// <summary>
    /// Reads the typed horizontal offset with the invariant culture, clamps it to the slider's
    /// range and snaps the selected object there. NumberStyles.Float accepts only a dot as decimal
    /// separator, so '0.5' is read while '0,5' fails to parse and nothing moves. Example: with a
    /// range of -1.2 to 0.5, typing '3' snaps to 0.5.
    /// </summary>
    public void UpdatePositionInputXElectrique()
    {
        if (InputController.instance.m_SelectedGO == null)
            return;

        float f = 0f;
        bool res = float.TryParse(m_LeftRightInputFieldElectrique.text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f);
        if (res)
        {
            f = Mathf.Clamp(f, m_LeftRightSliderElectrique.minValue, m_LeftRightSliderElectrique.maxValue);
            InputController.instance.m_SelectedGO.GetComponent<SnapToWall>().SnapWithSliderX(f);
        }
    }

    /// <summary>
    /// Same parsing and clamping as the horizontal input, against the vertical slider's range.
    /// </summary>
    public void UpdatePositionInputYElectrique()
    {
        if (InputController.instance.m_SelectedGO == null)
            return;

        float f = 0f;
        bool res = float.TryParse(m_TopDownInputFieldElectrique.text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f);
        if (res)
        {
            f = Mathf.Clamp(f, m_TopDownSliderElectrique.minValue, m_TopDownSliderElectrique.maxValue);
            InputController.instance.m_SelectedGO.GetComponent<SnapToWall>().SnapWithSliderY(f);
        }
    }

    /// <summary>
    /// Rounds to two decimals and mirrors the value into the slider, and into the input field
    /// unless inputField is false. Example: 0.456 becomes 0.46.
    /// </summary>
    public void UpdatePositionValuesXElectrique(float value, bool inputField = true)
    {
        value = Mathf.Round(value * 100) / 100;
        if (inputField)
            m_LeftRightInputFieldElectrique.text = (value).ToString();
        m_LeftRightSliderElectrique.value = value;
    }

    public void UpdatePositionValuesYElectrique(float value, bool inputField = true)
    {
        value = Mathf.Round(value * 100) / 100;
        if (inputField)
            m_TopDownInputFieldElectrique.text = (value).ToString();
        m_TopDownSliderElectrique.value = value;
    }
    
    public void ValidatePositionSetInteractivityElectrique(bool canInteract)
    {
        m_ValidatePositionButtonElectrique.interactable = canInteract;
    }

    /// <summary>
    /// Opens or closes the add popup, but keeps it closed whenever m_AddElectriquePopupIsEmpty is
    /// set.
    /// </summary>
    public void ToggleAddElectriquePopup(bool enable)
    {
        Debug.Log("Display add");
        if (!m_AddElectriquePopupIsEmpty)
        {
            m_ElectriciteAddPopup.SetActive(enable);            
        }
        else
        {
            m_ElectriciteAddPopup.SetActive(false);
        }
    }

    /// <summary>
    /// Hides each add button whose catalogue list is empty. The empty flag is set when
    /// m_AppliqueListe, m_InterrupteurListe, m_PlafonnierListe and the four m_Prise lists for
    /// plain, TV, RJ and USB are all empty; the special and exterior lists are not part of that
    /// test. Buttons are only hidden here, never shown again.
    /// </summary>
    public void SetAddElectricObjectVisibility(MIVATIXCatalogue cat)
    {
        if (cat.m_AppliqueListe.Count == 0 &&
            cat.m_InterrupteurListe.Count == 0 &&
            cat.m_PlafonnierListe.Count == 0 &&
            cat.m_PriseListe.Count == 0 &&
            cat.m_PriseTVListe.Count == 0 &&
            cat.m_PriseRJListe.Count == 0 &&
            cat.m_PriseUSBListe.Count == 0)
        {
            m_AddElectriquePopupIsEmpty = true;
        }             

        if (cat.m_AppliqueListe.Count == 0)
        {
            m_AddApplique.SetActive(false);
        }
        if (cat.m_InterrupteurListe.Count == 0)
        {
            m_AddInterrupteur.SetActive(false);
        }
        if (cat.m_PlafonnierListe.Count == 0)
        {
            m_AddPlafonnier.SetActive(false);
        }
        if (cat.m_PriseListe.Count == 0)
        {
            m_AddPrise.SetActive(false);
        }
        if (cat.m_PriseTVListe.Count == 0)
        {
            m_AddPriseTV.SetActive(false);
        }
        if (cat.m_PriseRJListe.Count == 0)
        {
            m_AddPriseRJ.SetActive(false);
        }
        if (cat.m_PriseUSBListe.Count == 0)
        {
            m_AddPriseUSB.SetActive(false);
        }
        if (cat.m_PriseSpecialListe.Count == 0)
        {
            m_AddPriseSpeciales.SetActive(false);
        }
        if (cat.m_PriseExtListe.Count == 0)
        {
            m_AddPriseExterieures.SetActive(false);
        }
    }

    public void ToggleVoletUniquePopup(bool enable)
    {
        m_VoletUniquePopup.SetActive(enable);
    }

    /// <summary>
    /// Prepares the single-shutter popup for one label. If the single-shutter text is empty it
    /// closes this popup and opens the all-shutters popup in its add-or-remove-all form instead.
    /// Otherwise it shows the text and unit price, ticks the toggle when the label already has a
    /// Shutter modification, and rebinds validate and cancel. The object selection is cleared and
    /// the add popup closed before this popup opens.
    /// </summary>
    public void SetValueVoletUnique(LabelComponent label)
    {
        if (MIVATIXManager.instance.m_Texts.voletUnique == "")
        {
            ToggleVoletUniquePopup(false);
            SetValueVoletAll(true, true);
            return;
        }
        SetText(m_EditableVoletUniqueText, MIVATIXManager.instance.m_Texts.voletUnique);
        // The unit price is truncated to an integer: an ajoutVolet of 350.8 is shown as 350
        // followed by the currency, on the line under the caption.
        m_VoletUniquePrice.text = "Prix de l'option : \n" + FormatNumber((int)MIVATIXManager.instance.m_Prices.ajoutVolet) + " " + instance.m_FileLoader.m_CurrentAppart.devise;

        MIVATIXElectrique mivatixElec = MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique;
        ModificationElectrique mod = mivatixElec.GetExistingModificationByType(TypeModification.Shutter, null, label);

        if (mod != null)
        {
            m_VoletUniqueToggle.isOn = true;
        }
        else
        {
            m_VoletUniqueToggle.isOn = false;
        }

        // The popup is reused for every label, so earlier listeners must go; otherwise one click
        // would also act on labels opened before.
        m_VoletUniqueValidate.onClick.RemoveAllListeners();
        m_VoletUniqueCancel.onClick.RemoveAllListeners();

        m_VoletUniqueValidate.onClick.AddListener(delegate
        {
            bool enableVolet = false;
            if (mod != null)
            {
                if (!m_VoletUniqueToggle.isOn)
                {
                    // 5 is passed as a raw code; case 5 of the electrical summary's delete handler
                    // treats the same code as the shutter choice. The toggle state alone decides
                    // between delete and add.
                    mivatixElec.DeleteElectricityModification(null, 5, label);
                }
                else
                {
                    mivatixElec.AddElectricityModification(null, 5, label);
                    enableVolet = true;
                }
            }
            else
            {
                if (!m_VoletUniqueToggle.isOn)
                {
                    mivatixElec.DeleteElectricityModification(null, 5, label);
                }
                else
                {
                    mivatixElec.AddElectricityModification(null, 5, label);
                    enableVolet = true;
                }
            }

            ToggleVoletUniquePopup(false);
            // enableVolet tells the all-shutters popup whether to offer adding the shutter to
            // every label or removing it from every label.
            SetValueVoletAll(enableVolet);
        });
        m_VoletUniqueCancel.onClick.AddListener(delegate
        {
            ToggleVoletUniquePopup(false);
            ToggleAddElectriquePopup(true);
        });

        InputController.instance.OnUnselectObject();
        ToggleAddElectriquePopup(false);
        ToggleVoletUniquePopup(true);
    }

    public void ToggleVoletAllPopup(bool enable)
    {
        m_VoletAllPopup.SetActive(enable);
    }

    /// <summary>
    /// Shows the all-shutters popup. The price is ajoutVolet times the number of electrical labels,
    /// truncated to an integer and prefixed with '-' when the offer is a removal: 150 per shutter
    /// over 4 labels reads '600' or '-600'. In the normal form validate adds or removes on every
    /// label according to baseOptionEnable and cancel only closes; with onlyMulti, validate adds on
    /// every label and cancel removes from every label. Both forms close the popup and reopen the
    /// add popup.
    /// </summary>
    public void SetValueVoletAll(bool baseOptionEnable, bool onlyMulti = false)
    {
        SetText(m_EditableVoletAllText, MIVATIXManager.instance.m_Texts.voletAll);
        if (baseOptionEnable)
        {
            m_VoletAllPrice.text = "Prix de l'option : \n" + FormatNumber((int)(MIVATIXManager.instance.m_Prices.ajoutVolet * ObjectManager.instance.m_ElectriqueLabel.Count)) + " " + instance.m_FileLoader.m_CurrentAppart.devise;
        }
        else
        {
            m_VoletAllPrice.text = "Prix de l'option : \n-" + FormatNumber((int)(MIVATIXManager.instance.m_Prices.ajoutVolet * ObjectManager.instance.m_ElectriqueLabel.Count)) + " " + instance.m_FileLoader.m_CurrentAppart.devise;
        }

        // Both buttons are cleared before rebinding because every call reuses the same popup.
        m_VoletAllValidate.onClick.RemoveAllListeners();
        m_VoletAllCancel.onClick.RemoveAllListeners();
        
        if (!onlyMulti)
        {
            m_VoletAllValidate.onClick.AddListener(delegate
            {
                for (int i = 0; i < ObjectManager.instance.m_ElectriqueLabel.Count; i++)
                {
                    if (baseOptionEnable)
                    {
                        MIVATIXElectrique mivatixElec = MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique;
                        mivatixElec.AddElectricityModification(null, 5, ObjectManager.instance.m_ElectriqueLabel[i]);
                    }
                    else
                    {
                        MIVATIXElectrique mivatixElec = MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique;
                        mivatixElec.DeleteElectricityModification(null, 5, ObjectManager.instance.m_ElectriqueLabel[i]);
                    }
                }
                ToggleVoletAllPopup(false);
                ToggleAddElectriquePopup(true);
            });
            m_VoletAllCancel.onClick.AddListener(delegate
            {
                ToggleVoletAllPopup(false);
                ToggleAddElectriquePopup(true);
            });
        }
        else
        {
            m_VoletAllValidate.onClick.AddListener(delegate
            {
                for (int i = 0; i < ObjectManager.instance.m_ElectriqueLabel.Count; i++)
                {
                    MIVATIXElectrique mivatixElec = MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique;
                    mivatixElec.AddElectricityModification(null, 5, ObjectManager.instance.m_ElectriqueLabel[i]);
                }
                ToggleVoletAllPopup(false);
                ToggleAddElectriquePopup(true);
            });
            m_VoletAllCancel.onClick.AddListener(delegate
            {
                for (int i = 0; i < ObjectManager.instance.m_ElectriqueLabel.Count; i++)
                {
                    MIVATIXElectrique mivatixElec = MIVATIXManager.instance.GetMIVATIXParentByTag("electrique") as MIVATIXElectrique;
                    mivatixElec.DeleteElectricityModification(null, 5, ObjectManager.instance.m_ElectriqueLabel[i]);
                }
                ToggleVoletAllPopup(false);
                ToggleAddElectriquePopup(true);
            });
        }

        ToggleAddElectriquePopup(false);
        ToggleVoletAllPopup(true);
    }
    /// <summary>
    /// force with enable opens the plumbing action popup, force without enable closes it, and no
    /// force flips it.
    /// </summary>
    public void ToggleGeneralMenuPlomberie(bool force = false, bool enable = false)
    {
        if (force && enable)
        {
            m_PlomberieGeneralPopup.SetActive(true);
            return;
        }
        if (force && !enable)
        {
            m_PlomberieGeneralPopup.SetActive(false);
            return;
        }        
        m_PlomberieGeneralPopup.SetActive(!m_PlomberieGeneralPopup.activeSelf);
    }
    /// <summary>
    /// Flips the plumbing action popup; when it ends closed, the same two ToggleSelectionMode calls
    /// as the electrical version restore selection mode.
    /// </summary>
    public void ToggleGeneralMenuPlomberie()
    {
        m_PlomberieGeneralPopup.SetActive(!m_PlomberieGeneralPopup.activeSelf);
        if (!m_PlomberieGeneralPopup.activeSelf)
        {
            InputController.instance.ToggleSelectionMode(true);
            InputController.instance.ToggleSelectionMode(true, true);
        }
    }
    public void ToggleMovingMenuPlomberie(bool force = false, bool enable = false)
    {
        if (force && enable)
        {
            m_PlomberieMovePopup.SetActive(true);
            return;
        }
        if (force && !enable)
        {
            m_PlomberieMovePopup.SetActive(false);
            return;
        }
        m_PlomberieMovePopup.SetActive(!m_PlomberieMovePopup.activeSelf);
    }
    /// <summary>
    /// A call with a single bool binds to this overload rather than the optional-parameter one
    /// above, since C# prefers a candidate that needs no default arguments; it sets the popup
    /// directly.
    /// </summary>
    public void ToggleMovingMenuPlomberie(bool enable)
    {
        m_PlomberieMovePopup.SetActive(enable);
    }
    /// <summary>
    /// Swaps the plumbing delete confirmation with the plumbing action popup so only one is
    /// visible.
    /// </summary>
    public void ToggleDeleteMenuPlomberie(bool enable)
    {
        m_PlomberieSupprimerPopup.SetActive(enable);
        m_PlomberieGeneralPopup.SetActive(!enable);
    }
    public void OnDeletePlomberieObject()
    {
        InputController.instance.DeletePlomberieObject();
    }

    /// <summary>
    /// Plumbing items move only horizontally: the slider spans -left to right, and the labels show
    /// '+right' and '-left' rounded to two decimals.
    /// </summary>
    public void SetPositionSlidersMinMaxPlomberie(float left, float right)
    {
        m_LeftRightSliderPlomberie.minValue = -left;
        m_LeftRightSliderPlomberie.maxValue = right;

        m_LeftRightMinPlomberie.text = "+" + (Mathf.Round(right * 100) / 100).ToString() + "m";
        m_LeftRightMaxPlomberie.text = "-" + (Mathf.Round(left * 100) / 100).ToString() + "m";
    }

    public void UpdatePositionSliderXPlomberie()
    {
        if (InputController.instance.m_SelectedGO == null)
            return;

        InputController.instance.m_SelectedGO.GetComponent<SnapToWall>().SnapWithSliderX(m_LeftRightSliderPlomberie.value);
    }

    /// <summary>
    /// Parses and clamps the typed offset like the electrical input, then snaps the selected
    /// plumbing object to it.
    /// </summary>
    public void UpdatePositionInputXPlomberie()
    {
        if (InputController.instance.m_SelectedGO == null)
            return;

        float f = 0f;
        bool res = float.TryParse(m_LeftRightInputFieldPlomberie.text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f);
        if (res)
        {
            f = Mathf.Clamp(f, m_LeftRightSliderPlomberie.minValue, m_LeftRightSliderPlomberie.maxValue);
            InputController.instance.m_SelectedGO.GetComponent<SnapToWall>().SnapWithSliderX(f);
        }
    }

    /// <summary>
    /// Rounds to two decimals and mirrors the value into the slider, and into the input field
    /// unless inputField is false.
    /// </summary>
    public void UpdatePositionValuesXPlomberie(float value, bool inputField = true)
    {
        value = Mathf.Round(value * 100) / 100;
        if (inputField)
            m_LeftRightInputFieldPlomberie.text = (value).ToString();
        m_LeftRightSliderPlomberie.value = value;
    }

    /// <summary>
    /// Besides interactable, shows the validate button and hides the remove button when canInteract
    /// is true, and the reverse otherwise, so exactly one of the two is visible.
    /// </summary>
    public void ValidatePositionSetInteractivityPlomberie(bool canInteract)
    {
        m_ValidatePositionButtonPlomberie.interactable = canInteract;
        if (canInteract)
        {
            m_ValidatePositionButtonPlomberie.gameObject.SetActive(true);
            m_RemovePositionButtonPlomberie.gameObject.SetActive(false);
        }
        else
        {
            m_ValidatePositionButtonPlomberie.gameObject.SetActive(false);
            m_RemovePositionButtonPlomberie.gameObject.SetActive(true);
        }
    }

    public void ToggleAddPlomberiePopup(bool enable)
    {
        m_PlomberieAddPopup.SetActive(enable);
    }

    /// <summary>
    /// Starts or ends choosing a new surface for the selected plumbing item; with nothing selected
    /// it does nothing. Starting switches InputController to apartment-surface selection,
    /// highlights every surface of the plumbing label and closes the plumbing action popup; ending
    /// returns to object selection, removes the highlight and reopens that popup.
    /// </summary>
    public void ToggleChangePiecePlomberiePopup(bool enable)
    {
        if (InputController.instance.m_SelectedGO == null)
            return;

        if (enable)
        {
            InputController.instance.ToggleSelectionAppartementMode(true, true);
            ObjectManager.instance.HighlightAppartementSurfaces(ObjectManager.instance.m_PlomberieLabel.m_AllSurfaces, true);

            ToggleGeneralMenuPlomberie(true, false);
        }
        else
        {
            InputController.instance.ToggleSelectionMode(true, true);
            ObjectManager.instance.HighlightAppartementSurfaces(ObjectManager.instance.m_PlomberieLabel.m_AllSurfaces, false);

            ToggleGeneralMenuPlomberie(true, true);
        }
    }

    /// <summary>
    /// Electrical counterpart of the plumbing surface choice, without highlighting any surfaces.
    /// </summary>
    public void ToggleChangePieceElectricPopup(bool enable)
    {
        if (InputController.instance.m_SelectedGO == null)
            return;

        if (enable)
        {
            InputController.instance.ToggleSelectionAppartementMode(true, true);

            ToggleGeneralMenuElectric(true, false);
        }
        else
        {
            InputController.instance.ToggleSelectionMode(true, true);

            ToggleGeneralMenuElectric(true, true);
        }
    }

    /// <summary>
    /// Loads the tutorial text for a key from MIVATIXManager's texts and opens the tutorial popup.
    /// An unknown key leaves the previous text in place but still opens the popup.
    /// </summary>
    public void SetTutoText(string type)
    {
        switch (type)
        {
            case "hideObject":
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.hideObject);
                break;
            case "mesure":
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.mesure);
                break;
            case "view360":
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.view360);
                break;
            case "changeView":
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.changeView);
                break;
            case "lighting":
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.lighting);
                break;
            case "sols":
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.sols);
                break;
            case "plinthe":
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.plinthe);
                break;
            case "peinture":
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.peinture);
                break;
            case "salledeau":
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.salledeau);
                break;
            case "electricite":                
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.electricite);
                break;
            case "cuisine":
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.cuisine);
                break;
            case "menuiserie":
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.menuiserie);
                break;
            case "plomberie":                
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.plomberie);
                break;
            case "cloison":                
                SetText(m_TutoText, MIVATIXManager.instance.m_Texts.cloison);
                break;
            default:
                break;
        }
        ToggleTutoPopup(true);
    }

    public void ToggleTutoPopup(bool enable)
    {
        m_TutoPopup.SetActive(enable);
    }

    /// <summary>
    /// Moves the modification list under m_ModifMobileParent at the given child position and makes
    /// it visible.
    /// </summary>
    public void SetModificationListSibling(int toIndex)
    {
        m_ModificationScroll.gameObject.SetActive(true);
        m_ModificationScroll.transform.SetParent(m_ModifMobileParent.transform);
        m_ModificationScroll.transform.SetSiblingIndex(toIndex);
    }

    /// <summary>
    /// Writes a server string into a TextMeshPro text after turning escaped markers into
    /// characters: the two-character sequence backslash-n becomes a line break, and '#lt;', '#gt;'
    /// and '#amp;' become '&lt;', '&gt;' and '&amp;'. Example: 'Prix#lt;b#gt;' becomes
    /// 'Prix&lt;b&gt;', which TextMeshPro then reads as a rich-text tag.
    /// </summary>
    public static void SetText(TextMeshProUGUI tmp, string str)
    {
        tmp.text = str.Replace("\\n", "\n").Replace("#lt;", "<").Replace("#gt;", ">").Replace("#amp;", "&");
    }

    /// <summary>
    /// Same as SetText, except that '&amp;lt;' and '&amp;gt;' are the markers for '&lt;' and
    /// '&gt;'; '#amp;' is still the marker for '&amp;'.
    /// </summary>
    public static void SetTextLabel(TextMeshProUGUI tmp, string str)
    {
        tmp.text = str.Replace("\\n", "\n").Replace("&lt;", "<").Replace("&gt;", ">").Replace("#amp;", "&");
    }

    [Header("Floor Elements")]
    public GameObject m_FloorPopup;
    public GameObject m_FloorButtonPrefab;

    /// <summary>
    /// Rebuilds the floor selector from m_CurrentAppart.floorList, entries separated by '/', each a
    /// floor name and height separated by '~'. Floor '0' is labelled 'RDC'. Each height is lowered
    /// by 0.2, except the last, which is raised by 100, and stored in floorsValues as that floor's
    /// upper limit. Example: '0~2.5/1~5.3' gives buttons 'RDC' and '1' with limits 2.3 and 105.3.
    /// The popup is shown only when it ends with more than one child.
    /// </summary>
    public void CreateFloorButton()
    {
        m_FloorPopup.SetActive(false);
        Tools.DeleteChildren(m_FloorPopup, 1, "");
        floorsValues.Clear();

        // With no loader or an empty floor list the method returns with the popup hidden and
        // floorsValues empty.
        if (m_FileLoader == null || m_FileLoader.m_CurrentAppart.floorList == "")
            return;

        string[] listOfFloors = m_FileLoader.m_CurrentAppart.floorList.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
        floorsValues.Clear();
        for (int i = 0; i < listOfFloors.Length; i++)
        {
            string[] floorData = listOfFloors[i].Split(new string[] { "~" }, StringSplitOptions.RemoveEmptyEntries);
            GameObject current = Instantiate(m_FloorButtonPrefab, m_FloorPopup.transform);
            current.GetComponentInChildren<TextMeshProUGUI>().text = floorData[0] == "0" ? "RDC" : floorData[0];
            // Heights are parsed with the invariant culture, so they must use a dot as decimal
            // separator; an entry without a '~' part has no floorData[1] and throws.
            float value = float.Parse(floorData[1], NumberStyles.Float, CultureInfo.InvariantCulture) ;
            if (i == listOfFloors.Length - 1)
            {
                value += 100;
            }
            else
            {
                value -= 0.2f;
            }
            floorsValues.Add(value);
            // Copied to a per-iteration local because a closure over the loop variable i would
            // share it, and every button would call ChangeFloor with its final value.
            int index = i;
            current.GetComponent<Button>().onClick.AddListener(delegate {
                ChangeFloor(index);
            });
        }

        if (m_FloorPopup.transform.childCount <= 1)
        {
            m_FloorPopup.SetActive(false);
        }
        else
        {
            m_FloorPopup.SetActive(true);
        }
    }
    
    /// <summary>
    /// Both start at 100 and are replaced by ChangeFloor when a floor is chosen.
    /// </summary>
    public int currentfloorindex = 100;
    public float currentfloorvalue = 100;

    /// <summary>
    /// Records the chosen floor and moves geometry above its limit out of view under the loaded
    /// model, the null-object parent and the label parent. value must be a valid index into
    /// floorsValues.
    /// </summary>
    public void ChangeFloor(int value)
    {
        currentfloorvalue = floorsValues[value];
        currentfloorindex = value;
        HideGOForFloor(m_FileLoader.gameObject, currentfloorvalue);
        HideGOForFloor(m_ObjNull, currentfloorvalue);
        HideGOForFloor(m_LabelNull, currentfloorvalue);
        MIVATIXSalleDeBain sdb = MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain") as MIVATIXSalleDeBain;
    }
    /// <summary>
    /// Tests whether a height lies strictly between the previous floor's limit and this floor's
    /// limit, using -1000 below the first floor and 1000 when floorIndex is past the last stored
    /// limit; with no floors every position passes. Example: limits 2.3 and 105.3 with floorIndex 1
    /// accept y between 2.3 and 105.3; floorIndex 0 accepts y between -1000 and 2.3.
    /// </summary>
    public static bool isBetweenFloor(Vector3 position, int floorIndex, List<float> allFloorValues)
    {
        if (allFloorValues.Count == 0)
            return true;
        else
            return ((floorIndex > 0 ? allFloorValues[floorIndex - 1] : -1000) < position.y) && (position.y < (floorIndex < allFloorValues.Count ? allFloorValues[floorIndex] : 1000));
    }
    /// <summary>
    /// Returns one box enclosing every renderer under g, or a zero-size box at g's position when
    /// there is none. The first renderer's bounds seed the box, so the first Encapsulate in the
    /// loop changes nothing.
    /// </summary>
    Bounds GetMaxBounds(GameObject g)
    {
        var renderers = g.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
            return new Bounds(g.transform.position, Vector3.zero);
        var b = renderers[0].bounds;
        foreach (Renderer r in renderers)
        {
            b.Encapsulate(r.bounds);
        }
        return b;
    }

    /// <summary>
    /// Moves every renderer under go between its base layer and layer 13 according to the floor
    /// limit. A renderer whose box centre lies below valueToCheck gets back the layer stored in its
    /// RefBaseLayer and its collider enabled; one at or above it goes to layer 13 with its collider
    /// disabled. Renderers on layer 14 are never changed. Example: with a limit of 2.3, an object
    /// centred at y 0.5 keeps its layer, one centred at 3.1 moves to layer 13.
    /// </summary>
    public void HideGOForFloor(GameObject go, float valueToCheck)
    {
        Renderer[] listRenderer = go.GetComponentsInChildren<Renderer>();
        foreach (Renderer child in listRenderer)
        {
            Collider c = child.GetComponent<Collider>();
            GameObject childGo = child.gameObject;
            Bounds bound = child.bounds;
            // Partition pieces use the bounds of their whole partition, so every part of one
            // partition falls on the same side of the limit.
            MeshUpdater mup = childGo.GetComponent<MeshUpdater>();
            if (mup != null)
            {
                if (mup.m_CloisonPart != null)
                {
                    bound = GetMaxBounds(mup.m_CloisonPart.m_CloisonParent.gameObject);
                }
            }
            Vector3 position = bound.center;
            // Height is used below for tall meshes: one over 3 units high is also moved to layer
            // 13 when its height exceeds the limit, even with its centre below it. Example: a
            // 4-unit mesh centred at 1.5 is hidden for a limit of 2.3 but kept for 105.3.
            float height = bound.max.y - bound.min.y;
            RefBaseLayer rbl;
            // A RefBaseLayer is added and initialised the first time a renderer passes through
            // here, so m_BaseLayer is available when the renderer has to be restored later.
            if (childGo.GetComponent<RefBaseLayer>())
            {
                rbl = childGo.GetComponent<RefBaseLayer>();
            }
            else
            {
                rbl = childGo.AddComponent<RefBaseLayer>();
                rbl.Init();
            }
            //BackGround
            if (position.y < valueToCheck)
            {
                if (childGo.layer != 14)
                {
                    childGo.layer = rbl.m_BaseLayer;
                    if (c)
                        c.enabled = true;
                }
            }
            else
            {
                //FrontGround
                if (childGo.layer != 14)
                {
                    childGo.layer = 13;
                    if (c)
                        c.enabled = false;
                }
            }
            //Plafond
            if (height > 3 && height > valueToCheck)
            {
                if (childGo.layer != 14)
                {
                    childGo.layer = 13;
                    if (c)
                        c.enabled = false;
                }
            }
        }
    }

    #region Global modif

    /// <summary>
    /// Appends rows for the global modifications of one category, grouped by their emplacement
    /// text, so they can join panels created by the category's own rows. The row title is the
    /// matching label's name, or 'Modification customisee' when no label id matches. Modify reopens
    /// the category by type and moves the camera to the label; delete starts the global deletion
    /// request coroutine.
    /// </summary>
    public void DisplayGlobalModification(TypeMIVATIX type)
    {
        MIVATIXManager manager = MIVATIXManager.instance;
        for (int i = 0; i < manager.m_GlobalModifications.Count; i++)
        {
            GlobalModification glob = manager.m_GlobalModifications[i];
            if ((int)type == glob.MIVATIX_type)
            {
                ModificationPiece modifPiece = null;

                for (int j = 0; j < m_PieceTitleList.Count; j++)
                {
                    if (m_PieceTitleList[j].m_PieceName.text == glob.emplacement)
                    {
                        modifPiece = m_PieceTitleList[j];
                        break;
                    }
                }

                if (modifPiece == null)
                {
                    modifPiece = Instantiate(m_PieceTitlePrefab, m_ModificationScroll.m_Content.transform).GetComponent<ModificationPiece>();
                    modifPiece.m_PieceName.text = glob.emplacement;
                    m_PieceTitleList.Add(modifPiece);
                }

                GameObject go = Instantiate(m_ModificationElementPrefab, modifPiece.transform);
                ModificationElement mod = go.GetComponent<ModificationElement>();
                #region Enable
                mod.m_TypeModification.color = ((glob.state == 1) ? new Color(0, 0.5f, 0) : ((glob.state == 2) ? new Color(0.5f, 0, 0) : new Color(0.26f, 0.4f, 0.5f)));
                #endregion
                #region texts
                LabelComponent labelParent = null;
                for (int j = 0; j < MIVATIXManager.instance.m_LabelMaterialList.Count; j++)
                {
                    if (glob.label_id == MIVATIXManager.instance.m_LabelMaterialList[j].m_Label.id)
                    {
                        labelParent = MIVATIXManager.instance.m_LabelMaterialList[j];
                    }
                }
                mod.m_TypeModification.text = labelParent != null ? labelParent.m_Label.name : "Modification customisee";
                mod.m_ModificationPrice.text = FormatPriceString(glob.state != 2 ? glob.modif_price : 0);

                if (glob.state == 2)
                {
                    mod.m_CommentText.text = "Commentaire : " + glob.comment;
                }
                #endregion
                #region OpenPanel
                mod.m_ButtonParent.SetActive(true);
                mod.m_ModifInfo.GetComponent<Button>().onClick.AddListener(delegate
                {
                    mod.m_ButtonParent.SetActive(!mod.m_ButtonParent.activeSelf);
                });
                #endregion
                #region Modify / Delete Part

                GlobalModification solMod = glob;
                TypeMIVATIX alsoofType = type;
                mod.m_ModifyButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    GlobalModification modifData = solMod;

                    Transform transformToPlaceCam = null;
                    for (int ii = 0; ii < MIVATIXManager.instance.m_LabelMaterialList.Count; ii++)
                    {
                        if (modifData.label_id == MIVATIXManager.instance.m_LabelMaterialList[ii].m_Label.id)
                        {
                            transformToPlaceCam = MIVATIXManager.instance.m_LabelMaterialList[ii].transform;
                        }
                    }
                    MIVATIXManager.instance.CloseMIVATIX();
                    MIVATIXManager.instance.OpenMIVATIX(alsoofType);
                    InputController.instance.SetCameraOnPoint(transformToPlaceCam, 1f, 0.01f, false, true);
                });
                mod.m_DeleteButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    GlobalModification modifData = solMod;
                    MIVATIXManager mivatixManager = MIVATIXManager.instance;
                    StartCoroutine(mivatixManager.DeleteGlobalModificationRequest(modifData, alsoofType));
                });

                mod.m_ButtonParent.SetActive(false);
                #endregion
            }
        }
    }
    #endregion

    /// <summary>
    /// Clears the carousel, shows its placeholder when it has one, and starts LoadFromFolder to
    /// fill it.
    /// </summary>
    public void CarouselCouroutine(string path, Carousel currentCarousel, string type, string otherPath = "")
    {
        currentCarousel.ClearCarousel();
        if (currentCarousel.m_Placeholder != null)
        {
            currentCarousel.m_Placeholder.gameObject.SetActive(true);
        }

        StartCoroutine(LoadFromFolder(path, currentCarousel, type, otherPath));
    }

    /// <summary>
    /// Coroutine that asks the server for the file names in a folder and loads them into the
    /// carousel in order. A reply of '[]' or 'false' hides the carousel and falls back to the older
    /// single-image loaders for the plan, sample image and program types. Otherwise each image is
    /// downloaded and added, then the carousel is revealed with its arrows unlocked and the footer
    /// re-enabled. On a network error it only logs, leaving the placeholder as it was.
    /// </summary>
    public IEnumerator LoadFromFolder(string path, Carousel currentCarousel, string type, string otherPath = "")
    {
        WWWForm post = new WWWForm();
        post.AddField("path", path);

        UnityWebRequest www = UnityWebRequest.Post(LoadingManager.root + currentCarousel.m_GetFolderContentPhp, post);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            if (www.downloadHandler.text == "[]" || www.downloadHandler.text == "false")
            {
                currentCarousel.gameObject.SetActive(false);
                currentCarousel.m_Placeholder.gameObject.SetActive(false);
                currentCarousel.m_OverridedImage.color = new Color(1, 1, 1, 1);
                if (type == "planCarousel")
                {
                    StartCoroutine(m_FileLoader.LoadPlan());
                }
                if (type == "sampleImage")
                {
                    instance.m_FileLoader.OldLoadPerspective();
                }
                if (type == "programCarousel")
                {
                    instance.m_FileLoader.OldLoadProgramPerspective();
                }
                yield break;
            }
            else
            {
                currentCarousel.m_OverridedImage.color = new Color(1, 1, 1, 0);
                List<string> renderName = new List<string>();
                // Names are taken by splitting on commas and keeping the text between the first
                // pair of double quotes: ["a.jpg","b.jpg"] gives 'a.jpg' and 'b.jpg'. An entry
                // named 'php.ini' is left out.
                string[] listOfRender = www.downloadHandler.text.Split(',');
                foreach (var item in listOfRender)
                {
                    string[] data = item.Split('"');
                    if (data[1] == "php.ini")
                    {
                        continue;
                    }
                    renderName.Add(data[1]);
                }
                currentCarousel.curentID = 0;
                for (int i = 0; i < renderName.Count; i++)
                {
                    string currentRender = renderName[i];
                    // Each load is awaited, so images arrive strictly one after another. Plan and
                    // sample images come from m_AppartPath plus the type, program images from the
                    // program's architecture folder on the server, configuration plans from
                    // m_AppartPath plus otherPath.
                    if (type == "planCarousel")
                    {
                        yield return StartCoroutine(LoadImage(instance.m_FileLoader.m_AppartPath + type, currentRender, currentCarousel, type));
                    }
                    if (type == "sampleImage")
                    {
                        yield return StartCoroutine(LoadImage(instance.m_FileLoader.m_AppartPath + type, currentRender, currentCarousel, type));
                    }
                    if (type == "programCarousel")
                    {
                        yield return StartCoroutine(LoadImage(LoadingManager.root + "library/architecture/p" + LoadFile.idProgram.ToString() + "/" + type, currentRender, currentCarousel, type));
                    }
                    if (type == "configPlanCarousel")
                    {
                        yield return StartCoroutine(LoadImageConfig(instance.m_FileLoader.m_AppartPath ?? "", currentRender, currentCarousel, type, otherPath));
                    }
                    StartCoroutine(currentCarousel.AlignImage());
                    // In local mode only the first image is loaded.
                    if (m_FileLoader.isLocal)
                    {
                        break;
                    }
                }
                // Both plan types set m_IsPlanLoaded, which lets TogglePlan open the full-screen
                // view.
                if (type == "planCarousel")
                {
                    instance.m_IsPlanLoaded = true;
                }
                if (type == "configPlanCarousel")
                {
                    instance.m_IsPlanLoaded = true;
                }

                currentCarousel.m_Placeholder.gameObject.SetActive(false);
                currentCarousel.GetComponent<CanvasGroup>().alpha = 1;
                currentCarousel.arrowLock = false;

                instance.LockFooterButton(false);
            }
        }
        yield return 0;
    }
    /// <summary>
    /// Downloads one image into persistent data under the apartment's folder for this type, reads
    /// the bytes back from that file and turns them into a sprite on a new carousel item. The
    /// texture starts at 1×1 and LoadImage resizes it; RGB24 drops any alpha channel. The sprite
    /// goes on the item's first child, while the item's own Image is what m_ListImage receives.
    /// </summary>
    private IEnumerator LoadImage(string serverpath, string name, Carousel currentCarousel, string type)
    {        
        yield return StartCoroutine(instance.m_FileLoader.DownloadFile(serverpath, name, "gestion/appartement/a" + LoadFile.idAppartement + "/" + type));
        byte[] downloadedBytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("gestion/appartement/a" + LoadFile.idAppartement + "/" + type, name)));
        Texture2D texture = null;
        texture = new Texture2D(1, 1, TextureFormat.RGB24, false, false);
        texture.LoadImage(downloadedBytes);

        GameObject go = Instantiate(currentCarousel.m_ImagePrefab, currentCarousel.transform);
        Sprite newSprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        go.transform.GetChild(0).GetComponent<Image>().sprite = newSprite;
        go.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;

        currentCarousel.m_ListImage.Add(go.GetComponent<Image>());
        yield return 0;
    }

    /// <summary>
    /// Configuration-plan variant: otherPath is appended to the server path and also names the
    /// local folder, and RGBA32 keeps transparency.
    /// </summary>
    private IEnumerator LoadImageConfig(string serverpath, string name, Carousel currentCarousel, string type, string otherPath)
    {
        yield return StartCoroutine(instance.m_FileLoader.DownloadFile(serverpath + otherPath, name, "gestion/appartement/a" + LoadFile.idAppartement + "/" + otherPath));
        byte[] downloadedBytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("gestion/appartement/a" + LoadFile.idAppartement + "/" + otherPath, name)));
        Texture2D texture = null;
        texture = new Texture2D(1, 1, TextureFormat.RGBA32, false, false);
        texture.LoadImage(downloadedBytes);

        GameObject go = Instantiate(currentCarousel.m_ImagePrefab, currentCarousel.transform);
        Sprite newSprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        go.transform.GetChild(0).GetComponent<Image>().sprite = newSprite;
        go.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;

        currentCarousel.m_ListImage.Add(go.GetComponent<Image>());
        yield return 0;
    }

    /// <summary>
    /// Shows a full-screen preview of a material's photo. It opens the full-screen view with an
    /// 'Aperçu en cours' message, requests the material's id under library/materials/ on the server
    /// and polls until the request is done. An error shows 'Photo non disponible'; so does a
    /// decoded image 8 pixels wide, in which case the sprite is cleared.
    /// </summary>
    public IEnumerator GetLinkedImage(DiveMaterial mat)
    {
        m_CarouselPlan.ToggleCarousel(false);        
        m_ApercuLoadingText.gameObject.SetActive(true);
        m_ApercuLoadingText.text = "Aperçu en cours";
        m_FSPlan.overrideSprite = null;
        m_FSPlan.transform.parent.gameObject.SetActive(true);
        AnimOpenCanvasGroup(m_FSPlan.transform.parent.GetComponent<CanvasGroup>());
        UnityWebRequest www = new UnityWebRequest(LoadingManager.root + "library/materials/" + mat.id);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SendWebRequest();
        while (!www.isDone)
        {
            yield return new WaitForSeconds(Time.deltaTime);
        }
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
            m_ApercuLoadingText.text = "Photo non disponible";
        }
        else
        {
            Texture2D texture = null;
            texture = new Texture2D(1, 1, TextureFormat.RGBA32, false, false);
            texture.LoadImage(www.downloadHandler.data);

            m_FSPlan.overrideSprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            if (m_FSPlan.overrideSprite.texture.width == 8)
            {
                m_ApercuLoadingText.text = "Photo non disponible";
                m_FSPlan.overrideSprite = null;
            }
            else
            {
                m_ApercuLoadingText.gameObject.SetActive(false);
            }
            yield return 0;
        }
    }
    /// <summary>
    /// Deactivates every child of ui's parent, ui itself included.
    /// </summary>
    public void CloseAllSiblings(Transform ui)
    {
        for (int i = 0; i < ui.parent.childCount; i++)
        {
            ui.parent.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the move price for the selected partition, returning at once when none is selected. An
    /// existing Move modification overrides reset, so a partition already moved always shows its
    /// cost; otherwise reset shows '+ 0.00 €'. The cost is rounded to two decimals: 12.346 shows as
    /// 12.35 after '+ ' and before ' €'.
    /// </summary>
    public void UpdateDeplacementCloisonPrix(bool reset = false)
    {
        MIVATIXCloison parent = MIVATIXManager.instance.GetMIVATIXParentByType(TypeMIVATIX.Cloi) as MIVATIXCloison;

        if (CloisonManager.instance.m_SelectedCloison == null)
        {
            return;
        }
        ModificationCloison mod = parent.GetModification(TypeModification.Move, CloisonManager.instance.m_SelectedCloison.gameObject.name);
        float moveCost = parent.GetPrice(CloisonManager.instance.m_SelectedCloison, TypeModification.Move);
        if (mod != null)
        {
            reset = false;
        }
        if (reset)
        {
            m_DeplacerCloisonPrice.text = "+ 0.00 €";
        }
        else
        {
            m_DeplacerCloisonPrice.text = "+ " + ((Mathf.Round(moveCost * 100) / 100).ToString()) + " €";
        }        
    }

    /// <summary>
    /// Opens the program's CRM page only when crm_id is positive, logging the address first;
    /// otherwise it returns without opening anything.
    /// </summary>
    public void OpenCRMPage()
    {        
        string pageURLKEY = "";
        if(LoadFile.m_ProgramInfo.crm_id > 0)
        {
            pageURLKEY = LoadFile.m_ProgramInfo.crm_url;
        }
        else
        {
            return;
        }
        Debug.Log(pageURLKEY);
        Application.OpenURL(pageURLKEY);
    }
}
