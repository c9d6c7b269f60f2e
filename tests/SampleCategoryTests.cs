/*
 * Runs the sample's electrical, bathroom and joinery categories end to end. Each test opens a
 * category by tag and drives it with picks, clicks or direct Button presses. It then waits until
 * that category's m_ModificationList holds a row with a nonzero id before checking object ids,
 * rooms, prices and the JSON files under db/. Menus that no session command reaches are found by
 * component type and pressed in code.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Les categories que l'exemple fournit : electricite, volets roulants, salle de bain, menuiserie.
public class SampleCategoryTests
{
    /// <summary>
    /// Path prefix shared by the walls picked below.
    /// </summary>
    private const string Etage = "Appartement/Appartement/Appartement/Etage_0/";

    // Un interrupteur ajoute sur un mur de la zone electrique, enregistre avec sa piece, puis le plafonnier du sejour lie a lui.
    [Fact]
    public void AddedSwitchIsSavedAndTheCeilingLightLinkedToIt()
    {
        using (Session session = new Session())
        {
            session.Login();
            // CreateNewObject only arms the add, and the following wall pick places the switch.
            session.Run("call MIVATIXManager.OpenMIVATIX \"electrique\"", "wait 1.5", "call MIVATIXManager.CreateNewObject 2",
                "pick " + Etage + "Mur_MPeinture_01/full0/Mur_MPeinture_01_Wall_Full_right_0", "wait 3");
            MIVATIXElectrique elec = (MIVATIXElectrique)MIVATIXManager.instance.GetMIVATIXParentByTag("electrique");
            session.Until(() => elec.m_ModificationList.Any(m => m.modificationType == (int)TypeModification.Add && m.id != 0));
            ModificationElectrique added = elec.m_ModificationList.First(m => m.modificationType == (int)TypeModification.Add);
            // The id 11 comes back below in the lamp link, so both checks rely on this row.
            Assert.Equal(11, added.currentObjectID);
            Assert.Equal("Séjour", added.emplacement);

            // With the link menu on, picking the ceiling light records a LinkLampe row rather than
            // a selection.
            session.Run("call CanvasManager.ToggleLinkMenuElectric true", "pick m_ObjNull/Plafonnier_SEJO_01");
            session.Until(() => elec.m_ModificationList.Any(m => m.modificationType == (int)TypeModification.LinkLampe && m.id != 0));
            // linkedObject lists ids each followed by "/", so one linked switch gives "11/".
            Assert.Equal("11/", elec.m_ModificationList.First(m => m.modificationType == (int)TypeModification.LinkLampe).linkedObject);
        }
    }

    // Un plafonnier s'ajoute au plafond, visible et cliquable en vue premiere personne, a cote de celui du sejour ; deplace au
    // curseur et valide, sa ligne d'ajout garde la nouvelle position.
    [Fact]
    public void CeilingLightIsAddedOnTheCeilingInFirstPersonView()
    {
        using (Session session = new Session())
        {
            session.Login();
            // No pick is made here: a raw press and release at screen point 1300,1000 after the
            // view change places the light. The result therefore depends on what the new view
            // shows at that point.
            session.Run("call MIVATIXManager.OpenMIVATIX \"electrique\"", "wait 1", "call LoadFile.ChangeCameraView", "wait 2",
                "call MIVATIXManager.CreateNewObject 4", "mouse 1300 1000 down", "mouse 1300 1000 up", "wait 2");
            MIVATIXElectrique elec = (MIVATIXElectrique)MIVATIXManager.instance.GetMIVATIXParentByTag("electrique");
            session.Until(() => elec.m_ModificationList.Any(m => m.modificationType == (int)TypeModification.Add && m.id != 0));
            ModificationElectrique added = elec.m_ModificationList.First(m => m.modificationType == (int)TypeModification.Add);
            Assert.Equal(13, added.currentObjectID);

            session.Run("pick m_ObjNull/Plafonnier/Objet/Objet/Modele/Plafonnier_0", "wait 0.5", "slide Canvas/m_LeftRightSliderElectrique 0.5",
                "wait 0.5", "click Canvas/m_ValidatePositionButtonElectrique");
            // The slider value 0.5 is expected as an offset added to the base position, so a base
            // x of 2.0 must be saved as 2.5, within 0.01. The file is read again on each check
            // until such a row appears.
            session.Until(() => JsonNode.Parse(File.ReadAllText(session.DataFile("db/elec.json"))).AsArray()
                .Any(row => (int)row["id"] == added.id && Mathf.Abs((float)row["currentPositionX"] - added.basePositionX - 0.5f) < 0.01f));
            // Errors written only to the log would not fail the test otherwise.
            Assert.DoesNotContain("NullReferenceException", session.Log);
        }
    }

    // Option volet roulant sur la fenetre du sejour : enregistree au prix du programme, la manivelle devient un interrupteur.
    [Fact]
    public void ShutterOptionOnAWindowIsSavedAndSwapsTheOperator()
    {
        using (Session session = new Session())
        {
            session.Login();
            // The label name contains a space, so it is quoted as a single argument of the pick
            // command.
            session.Run("call MIVATIXManager.OpenMIVATIX \"electrique\"", "wait 1.5", "pick \"m_LabelNull/m_LabelElectrique/Fenêtre Séjour\"",
                "toggle Canvas/m_VoletUniqueToggle on", "click Canvas/m_VoletUniqueValidate", "wait 2");
            MIVATIXElectrique elec = (MIVATIXElectrique)MIVATIXManager.instance.GetMIVATIXParentByTag("electrique");
            session.Until(() => elec.m_ModificationList.Any(m => m.modificationType == (int)TypeModification.AddLabelVolet && m.id != 0));
            ModificationElectrique volet = elec.m_ModificationList.First(m => m.modificationType == (int)TypeModification.AddLabelVolet);
            Assert.Equal(1, volet.voletEnable);
            Assert.Equal(150f, volet.modif_price);
            // After the option is saved, the operator's shown hierarchy holds Interrupteur_0.
            Assert.Contains("Interrupteur_0", session.Run("show m_ObjNull/Manoeuvre_SEJO_01"));
        }
    }

    // Salle de bain : choisir la piece par son etiquette, puis un autre mitigeur pour le robinet pose, puis la baignoire.
    [Fact]
    public void BathroomTapChangeAndBathSwapAreSaved()
    {
        using (Session session = new Session())
        {
            session.Login();
            // The type 242 is highlighted before the tap is picked, and the type and object lists
            // below are then filled for it.
            session.Run("call MIVATIXManager.OpenMIVATIX \"salledebain\"", "wait 1.5", "pick \"m_LabelNull/m_LabelSalleDeBain/Salle de bain\"", "wait 1.5",
                "call MIVATIXSalleDeBain.SetTypeToHighlight 242", "pick m_ObjNull/Robinet_SDEB_01");
            // The "Mitigeur" title is pressed to list its models, and the row for object 21 is
            // then pressed to choose it.
            Object.FindObjectsOfType<TypeMaterialManager>().First(title => title.m_TypeName.text == "Mitigeur").GetComponent<Button>().Press();
            ObjectListIteration black = Object.FindObjectsOfType<ObjectListIteration>().First(row => row.m_LinkedObject.id == 21);
            black.GetComponent<Button>().Press();
            session.Run("wait 1");
            // Climbing three parents from the row reaches the panel that holds Buttons/Validate,
            // so a change in the list prefab's depth breaks this lookup.
            black.transform.parent.parent.parent.Find("Buttons/Validate").GetComponent<Button>().Press();

            MIVATIXSalleDeBain sdb = (MIVATIXSalleDeBain)MIVATIXManager.instance.GetMIVATIXParentByTag("salledebain");
            // Count == 1 checks that the tap change alone produced a row before the shower swap
            // starts.
            session.Until(() => sdb.m_ModificationList.Count == 1 && sdb.m_ModificationList[0].id != 0);
            Assert.Contains("\"currentObjectID\":21", File.ReadAllText(session.DataFile("db/sdb.json")));
            Assert.Equal("Salle de bain", sdb.m_ModificationList[0].emplacement);

            // La zone baignoire/douche du sol de la piece montre le bouton d'echange ; la baignoire remplace la douche.
            Assert.True(sdb.m_SwitchDoucheBainButton.gameObject.activeSelf);
            // The swap mode and type 247 are set before the shower is picked, and the bath list is
            // then driven the same way as the tap list.
            session.Run("call MIVATIXSalleDeBain.ToggleSwitchDB true", "call MIVATIXSalleDeBain.SetTypeToHighlight 247", "pick m_ObjNull/Douche_SDEB_01");
            Object.FindObjectsOfType<TypeMaterialManager>().First(title => title.m_TypeName.text == "Baignoire").GetComponent<Button>().Press();
            ObjectListIteration bath = Object.FindObjectsOfType<ObjectListIteration>().First(row => row.m_LinkedObject.id == 27);
            bath.GetComponent<Button>().Press();
            session.Run("wait 1");
            bath.transform.parent.parent.parent.Find("Buttons/Validate").GetComponent<Button>().Press();
            // The substring requires the base id 28 and the current id 27 next to each other, in
            // that key order, in the same row.
            session.Until(() => File.ReadAllText(session.DataFile("db/sdb.json")).Contains("\"baseObjectID\":28,\"currentObjectID\":27"));
        }
    }

    // Menuiserie : une autre finition pour les facades de la cuisine, enregistree des le choix.
    [Fact]
    public void KitchenFrontFinishIsSaved()
    {
        using (Session session = new Session())
        {
            session.Login();
            // The finish list is filled for the "facade" zone only, and that zone is stored with
            // the modification.
            session.Run("call MIVATIXManager.OpenMIVATIX \"menuiserie\"", "wait 2", "pick m_ObjNull/Cuisine_SEJO_01",
                "call MIVATIXMenuiserie.PopulateCuisineFinition \"facade\"");
            // Pressing the finish row alone produces the row waited on below.
            Object.FindObjectsOfType<MaterialIteration>().First(row => row.m_MaterialName.text == "Chêne clair").GetComponent<Button>().Press();

            MIVATIXMenuiserie menuiserie = (MIVATIXMenuiserie)MIVATIXManager.instance.GetMIVATIXParentByTag("menuiserie");
            session.Until(() => menuiserie.m_ModificationList.Count == 1 && menuiserie.m_ModificationList[0].id != 0);
            Assert.Equal("facade", menuiserie.m_ModificationList[0].zone);
            // The chosen "Chêne clair" finish is stored as material 12, both in memory and in
            // menuiserie.json.
            Assert.Equal(12, menuiserie.m_ModificationList[0].material_id);
            Assert.Contains("\"material_id\":12", File.ReadAllText(session.DataFile("db/menuiserie.json")));
        }
    }
}
