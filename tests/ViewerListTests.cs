/*
 * Checks the viewer's lists and panels after login, each test in its own Session: floor choice,
 * the "Mon projet" rows, help tooltips, sun and head light, category totals, and the door and
 * partition choices. Two tests post a floor covering row to the server before logging in, so the
 * row is already stored when the apartment loads. Saved results are read only after a server id or
 * the server's JSON file shows the write is done.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using DivePlayer;
using elronor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ViewerListTests
{
    // Un revetement de sol enregistre lors d'une visite precedente : carrelage gris (28 €/m2) sur les 15,1 m2 du sejour.
    private static void SavedFloorCovering()
    {
        using (HttpClient http = new HttpClient())
        {
            FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["mivatix_id"] = "1", ["label_id"] = "1", ["idMaterial"] = "2", ["modif_price"] = "422.8", ["emplacement"] = "Séjour"
            });
            // Posts to the base address the player uses, Engine.server, so this must run inside a
            // Session; the test fails unless the reply body is exactly "1". The price 422.8 is 28
            // times 15.1.
            Assert.Equal("1", http.PostAsync(new System.Uri(new System.Uri(Engine.server), "/library/phps/unity/MIVATIX/UpdateSolModification.php"), form).Result.Content.ReadAsStringAsync().Result);
        }
    }

    private static string[] Floors()
    {
        // Skips the popup's first child and returns the text of each later child in hierarchy
        // order, so the arrays compared below hold only those entries.
        return CanvasManager.instance.m_FloorPopup.transform.Cast<Transform>().Skip(1).Select(t => t.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();
    }

    // A02 a deux niveaux : le RDC cache l'etiquette de l'etage ; revenu sur A01 (un niveau), la liste ne garde que son RDC.
    [Fact]
    public void ChosenFloorHidesTheOtherFloorsLabelsAndThePopupListsEachFloorOnce()
    {
        using (Session session = new Session())
        {
            session.Login();
            string apartments = "click Canvas/m_CanvasListAppart/m_ListAppart/m_AppartButtonPrefab(Clone)";
            session.Run("click Canvas/ListeAppartements", apartments + "[1]");
            Assert.Equal(new[] { "RDC", "1" }, Floors());
            session.Until(() => CanvasManager.instance.m_Label360.transform.Find("Vue Etage") is Transform label && label.GetComponent<LabelComponent>().m_IsLoaded);

            session.Run("call CanvasManager.ChangeFloor 0");
            // Only layer 13 is compared: after ChangeFloor 0 the upper floor's icon must be on it
            // and the living-room icon must not.
            Assert.Equal(13, PlayerHost.Find("m_LabelNull/m_Label360/Vue Etage/Icon").layer);
            Assert.NotEqual(13, PlayerHost.Find("m_LabelNull/m_Label360/Vue Séjour/Icon").layer);

            // Button [0] is A01; a single RDC entry shows the popup was rebuilt rather than added
            // to.
            session.Run("click Canvas/ListeAppartements", apartments + "[0]");
            Assert.Equal(new[] { "RDC" }, Floors());
        }
    }

    // "Mon projet" : chaque ligne nomme sa categorie ; la liste d'une categorie ne garde pas les lignes de la precedente.
    [Fact]
    public void MyProjectListsOnlyTheChosenCategoryAndRowsNameTheirCategory()
    {
        using (Session session = new Session())
        {
            SavedFloorCovering();
            session.Login();
            Transform rows = MIVATIXManager.instance.m_MPParent;
            // All is true when there are no rows yet, so the number of rows is only checked by the
            // next assertion.
            session.Until(() => rows.GetComponentsInChildren<ApplyGUI>().All(gui => gui.isUpdate));
            // One row per TypeMIVATIX value 0 to 11, in that order, each showing the name
            // GuiManager gives its category.
            Assert.Equal(Enumerable.Range(0, 12).Select(i => GuiManager.GetMivatixName((TypeMIVATIX)i)),
                rows.GetComponentsInChildren<ApplyGUI>().Select(gui => gui.m_Texts[0].text));

            GameObject content = CanvasManager.instance.m_ModificationScroll.m_Content;
            // The Sol list shows the row posted by SavedFloorCovering; switching to Mur must leave
            // no ModificationPiece from it and retitle the scroll.
            session.Run("call CanvasManager.PopulateModificationList Sol");
            Assert.Equal("Sol Séjour", content.GetComponentInChildren<ModificationPiece>().m_PieceName.text);
            session.Run("call CanvasManager.PopulateModificationList Mur");
            Assert.Empty(content.GetComponentsInChildren<ModificationPiece>());
            Assert.Equal("Revetement vertical", CanvasManager.instance.m_ModificationScroll.m_TitleText.text);
        }
    }

    // L'aide ouvre les infobulles des categories.
    [Fact]
    public void HelpShowsTheCategoryTooltips()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call CanvasManager.ToogleHelp");
            Assert.NotEmpty(CanvasManager.instance.m_TooltipList);
            Assert.All(CanvasManager.instance.m_TooltipList, tooltip => Assert.True(tooltip.m_Background.gameObject.activeSelf));
        }
    }

    // La saison choisie est cochee et leve le soleil a sa hauteur ; l'heure glissee de 15 h a 22 h le tourne d'un quart de tour
    // et l'eteint ; l'interrupteur eteint la lampe frontale que LightManager regle.
    [Fact]
    public void ChosenSeasonAndHourLightTheSunAndHeadLightSwitches()
    {
        using (Session session = new Session())
        {
            session.Login();
            // Opens the light popup and ticks winter; the check compares sprite references, so
            // each season must hold exactly m_Checked or m_Unchecked.
            session.Run("call CanvasManager.ToggleLight", "click Canvas/m_LightPopup/winter");
            Assert.All(LightManager.instance.m_CheckSeason, season =>
                Assert.Same(season.key == "winter" ? CanvasManager.instance.m_Checked : CanvasManager.instance.m_Unchecked, season.m_Check.sprite));

            Light sun = LightManager.instance.m_Sunlight;
            session.Run("call LightManager.ChangeHour 15");
            float afternoon = sun.transform.localEulerAngles.y;
            Assert.Equal(1f, sun.intensity);
            session.Run("slide Canvas/m_LightPopup/m_TimeSlider 1");
            // DeltaAngle gives the signed shortest difference, so wrapping past 360 does not
            // matter: 350 degrees before and 80 after still read as 90.
            Assert.Equal(90f, Mathf.DeltaAngle(afternoon, sun.transform.localEulerAngles.y), 3);
            Assert.Equal(0f, sun.intensity);

            session.Run("toggle Canvas/m_LightPopup/HeadLightToggle off");
            Assert.False(LightManager.instance.m_HeadLight.gameObject.activeSelf);
            session.Run("toggle Canvas/m_LightPopup/HeadLightToggle on");
            Assert.True(LightManager.instance.m_HeadLight.gameObject.activeSelf);
        }
    }

    // Au depart, le total d'une categorie est la somme de ses lignes enregistrees, chargees une fois, comme les options choisies.
    [Fact]
    public void EachTotalIsTheSumOfTheSavedRows()
    {
        // The prepare callback runs before the server starts, so the server loads this single
        // option choice row and the option category later holds exactly one row.
        using (Session session = new Session(s => File.WriteAllText(s.DataFile("db/option_choice.json"),
            "[\n{\"id\":1,\"custom_id\":1,\"user_id\":1,\"promoteur_id\":1,\"program_id\":1,\"appart_id\":1}\n]\n")))
        {
            SavedFloorCovering();
            session.Login();
            MIVATIXSol sol = (MIVATIXSol)MIVATIXManager.instance.GetMIVATIXParentByTag("sol");
            // Waits for the category and for the server's MIVATIX record to carry a positive floor
            // price; the extra second lets any repeated load of saved rows happen before Single
            // counts them.
            session.Until(() => sol.isReadyToUse && session.Dossier()["sol"]["price"].GetValue<double>() > 0);
            session.Player.Wait(1);

            Assert.Single(sol.m_ModificationList);
            Assert.Equal(422.8f, sol.m_TotalPrice, 2);
            Assert.Equal(422.8, session.Dossier()["sol"]["price"].GetValue<double>(), 2);
            // 422.8 appears in the header as +422, so the header drops the decimals rather than
            // rounding up to 423.
            Assert.Equal("+422 €", CanvasManager.instance.m_MIVATIXHeaderPrice.text);
            Assert.Single(((MIVATIXOptions)MIVATIXManager.instance.GetMIVATIXParentByTag("option")).m_ModificationList);
        }
    }

    // Porte : le modele vitre choisi dans la liste remplace la porte et s'enregistre ; le type choisi est coche.
    [Fact]
    public void DoorModelAndTypeButtonsSelectWhatTheyShow()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"porte\"", "wait 1.5", "pick Appartement/Appartement/Appartement/Etage_0/Mur_Mint_01/Porte_SEJO_CHPA",
                "call MIVATIXPorte.SelectModificationPorte");
            // Child 1 of the model list is taken as the glazed model; its info object must be
            // hidden before it is pressed.
            PorteModelButton glazed = CanvasManager.instance.m_ListContentModelPorte.transform.GetChild(1).GetComponent<PorteModelButton>();
            Assert.False(glazed.m_InfoGO.activeSelf);
            glazed.GetComponent<Button>().Press();
            Assert.Same(glazed.m_Checked, glazed.m_Checkbox.sprite);
            // The door counts as replaced once the scene object linked to the button carries the
            // chosen model's id.
            session.Until(() => glazed.m_LinkedGameObject.m_ObjectInfo.id == glazed.m_LinkedObject.id);

            session.Run("call MIVATIXPorte.OnValiderAspect");
            MIVATIXPorte porte = (MIVATIXPorte)MIVATIXManager.instance.GetMIVATIXParentByTag("porte");
            session.Until(() => porte.m_ModificationList.Count == 1 && porte.m_ModificationList[0].id != 0);
            // Validating saves the change as a switch of model, pointing at the chosen one rather
            // than at the old door.
            Assert.Equal((int)TypeModification.Switch_choice, porte.m_ModificationList[0].modification_type);
            Assert.Equal(glazed.m_LinkedObject.id, porte.m_ModificationList[0].current_object_id);

            PorteTypeButton[] types = CanvasManager.instance.m_ListContentTypePorte.GetComponentsInChildren<PorteTypeButton>();
            types[1].GetComponent<Button>().Press();
            Assert.Same(types[1].m_Checked, types[1].m_Checkbox.sprite);
            Assert.Same(types[0].m_Uncheck, types[0].m_Checkbox.sprite);
        }
    }

    // Cloison : chaque type propose est affiche avec son prix ; la mi-verriere choisie s'enregistre comme aspect de la cloison.
    [Fact]
    public void PartitionTypesArePricedAndTheChosenOneIsSaved()
    {
        using (Session session = new Session())
        {
            session.Login();
            session.Run("call MIVATIXManager.OpenMIVATIX \"cloison\"", "wait 1.5", "pick Appartement/Appartement/Appartement/Etage_0/Mur_Mint_01",
                "call CloisonManager.OnSelectModifierCloison");
            // Take uses the numeric value of CloisonType.Delete, so only that many options from
            // the start of the list must show the 120 per-metre price.
            Assert.All(CanvasManager.instance.m_PossibleChangeCheckCloison.Take((int)CloisonType.Delete), option => Assert.Equal("+ 120 €/ml", option.m_Price.text));

            session.Run("call CloisonManager.ChangeTypeOfSelectedCloison " + (int)CloisonType.MiVerriere, "call CloisonManager.OnValidateModifierCloison");
            MIVATIXCloison cloison = (MIVATIXCloison)MIVATIXManager.instance.GetMIVATIXParentByTag("cloison");
            session.Until(() => cloison.m_ModificationList.Count == 1 && cloison.m_ModificationList[0].id != 0);
            Assert.Equal((int)CloisonType.MiVerriere, cloison.m_ModificationList[0].aspect);
        }
    }
}
