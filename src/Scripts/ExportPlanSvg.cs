/*
 * Turns the apartment shown in the scene into SVG plan pages, one per floor, and posts them as
 * JSON to a server script that builds a PDF. CreatePlan forces a '.' decimal separator on the
 * thread. For each floor it chains Init, Layout (frame, title block and legend), Apartment (walls,
 * doors, windows, furniture, then numbered modification markers) and Close. In the multi-floor
 * case a page is kept only if numberObject counted a door or object on it, and the listing page in
 * currentListingSVG always comes last. The drawing methods share inherited state: currentLoopIndex
 * picks the floor, the ModificationDetail calls fill modifCount, currentColor and currentsColors
 * for the shape drawn next, and modificationNumberList gathers markers until Apartment clears it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace elronor
{
    /// <summary>
    /// Plan exporter that writes SVG markup by string concatenation. Every shape helper returns a
    /// fragment in plan coordinates, and the callers append these in paint order. Later fragments
    /// are painted over earlier ones.
    /// </summary>
    public class ExportPlanSvg : ExportPlan
    {
        /// <summary>
        /// Finished SVG documents in the order they are sent: the kept floor pages first, then the
        /// listing page. CreatePlan clears it at the start, so calling it again on the same
        /// instance never resends old pages.
        /// </summary>
        List<string> svgList = new List<string>();


        /// <summary>
        /// Parameterless constructor with no work of its own; svgList is set up by its field
        /// initializer.
        /// </summary>
        public ExportPlanSvg() { }

        /// <summary>
        /// Builds every page synchronously, then hands one form post to LoadFile.instance.Request.
        /// Progress and the final outcome are only reported by appending lines to
        /// CanvasManager.instance.m_TextPlanGeneration and to the debug log; nothing is returned to
        /// the caller.
        /// </summary>
        protected override void CreatePlan(MeshFilter[] meshFilters)
        {
            // sert a resoudre un bug de converion lors de la creation de fichier svg a des emplacemnts differents
            System.Globalization.CultureInfo customCulture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            // Floats are turned into text by string concatenation, which uses the thread's current
            // culture. With a culture whose decimal separator is a comma, 12.5 would come out as
            // "12,5" and break SVG coordinate lists and the JSON numbers. The clone keeps the
            // culture's other settings, such as the short date pattern used in Layout.
            customCulture.NumberFormat.NumberDecimalSeparator = ".";
            // The changed culture is assigned to the current thread and stays in effect after this
            // method returns, so later formatting on this thread also uses '.'.
            System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;

            // Plain assignment wipes earlier status text; every later status line is appended with
            // +=.
            CanvasManager.instance.m_TextPlanGeneration.text = "Génération des plans modificatifs en cours.\nVeuillez patienter ...\n";
            // currentLoopIndex is the floor being drawn. The drawing methods pass it to
            // CanvasManager.isBetweenFloor, and Layout uses it for the page number and the level
            // label, so it must start at 0 before the first page.
            currentLoopIndex = 0;
            svgList.Clear();
            // The listing state is reset here. currentListingSVG is opened with Init now and only
            // closed after every floor is drawn, so whatever is added to it in between ends up on
            // the single listing page.
            annexeLists.Clear();
            currentListingSVG = "";
            currentLisitingWidth = initialListingWidth;
            currentListingHeight = 0;
            currentListingSVG += Init(1191, 842);
            CanvasManager.instance.m_TextPlanGeneration.text += "Initialized\n";

            // With no floor values only one page is drawn, with currentLoopIndex left at 0, and
            // that page is kept whatever numberObject holds.
            if (CanvasManager.instance.floorsValues.Count > 0)
            {
                for (int floor = 0; floor < CanvasManager.instance.floorsValues.Count; floor++)
                {
                    // Reset for each floor. DrawInteriorDoor and DrawFurnitures each add one for
                    // every door or technical/editable object they find on this floor.
                    numberObject = 0;
                    string svg = Init(1191, 842);
                    svg += Layout();
                    svg += Apartment(meshFilters);
                    svg += Close();
                    // verifie la presence d'objet techniques ou editables dans le plan (donc la necessite de creer le plan)
                    if (numberObject > 0)
                    {
                        // A floor with no counted doors or objects makes no page. currentLoopIndex
                        // still advances below, so page numbers and level labels follow the floor
                        // index and not the count of kept pages: if floor 0 is skipped, the first
                        // page sent reads page 2.
                        svgList.Add(svg);
                    }
                    // Incremented whether or not the page was kept, so floor N is always drawn
                    // with currentLoopIndex equal to N.
                    currentLoopIndex++;
                    // floor equals currentLoopIndex minus one here, because the increment has just
                    // happened.
                    CanvasManager.instance.m_TextPlanGeneration.text += "Plan " + floor + " generated\n";
                }
            }
            else
            {
                string svg = Init(1191, 842);
                svg += Layout();
                svg += Apartment(meshFilters);
                svg += Close();
                svgList.Add(svg);
                CanvasManager.instance.m_TextPlanGeneration.text += "Plan generated\n";
            }
            // Closing the listing only now lets the per-floor Apartment calls keep adding to it.
            // Because the listing is added last, svgList always has at least one entry and
            // svgArray[0] below always exists.
            currentListingSVG += Close();
            svgList.Add(currentListingSVG);
            // The building, block and program ids come from static LoadFile fields and are sent
            // with the apartment id so the server can file the result.
            int buildingId = LoadFile.idBuilding;
            int ilotId = LoadFile.idIlot;
            int programId = LoadFile.idProgram;
            string json = "{";
            for (int i = 0; i < svgList.Count; i++)
            {
                svgList[i].Replace("\"", "\\\"");
            }
            string[] svgArray = svgList.ToArray();

            // JsonUtility cannot serialize a bare array at top level, so the strings are wrapped
            // in SVGArray. ToJson then gives an object with an svgs member holding the array and
            // escapes the quotes inside each SVG string.
            SVGArray sVGArray = new SVGArray();
            sVGArray.svgs = svgArray;
            Debug.Log(sVGArray.svgs.Length);

            Debug.Log(svgArray[0]);
            Debug.Log(JsonUtility.ToJson(sVGArray));

            // The rest of the payload is built by hand and has this shape:
            // {"svg":{"svgs":[...]},"apt_id":…,"bat_id":…,"ilot_id":…,"prog_id":…,"scale":…}. The
            // ids and planScale are inserted without quotes, exactly as their ToString gives them.
            json += "\"svg\":" + JsonUtility.ToJson(sVGArray);
            json += ",\"apt_id\":" + apartment.id;
            json += ",\"bat_id\":" + buildingId;
            json += ",\"ilot_id\":" + ilotId;
            json += ",\"prog_id\":" + programId;
            json += ",\"scale\":" + planScale;
            json += "}";

            // The dictionary holds a single entry, so the form carries one field named json that
            // holds the whole payload.
            Dictionary<string, string> post_data = new Dictionary<string, string>();
            post_data.Add("json", json);

            WWWForm form = new WWWForm();
            foreach (KeyValuePair<string, string> post_arg in post_data)
            {
                form.AddField(post_arg.Key, post_arg.Value);
            }

            // The endpoint path is resolved against LoadFile.root with Path.Combine.
            string url = System.IO.Path.Combine(LoadFile.root, "phps/unity/promoteur/plans/generate_pdf.php");
            CanvasManager.instance.m_TextPlanGeneration.text += "Send svg to pdf\n";
            // The callback receives the server's state string. Only the exact text "0" counts as
            // success; any other value is shown after ERROR in the status text.
            LoadFile.instance.Request(url, form, (state) =>
            {
                if (state == "0")
                {
                    Debug.Log("Finished : " + apartment.id + " - ");
                    CanvasManager.instance.m_TextPlanGeneration.text += "END\n";
                }
                else
                {
                    Debug.Log(state);
                    CanvasManager.instance.m_TextPlanGeneration.text += "ERROR " + state + "\n";
                }
            });
        }

        /// <summary>
        /// Draws the parts of a page that do not depend on the geometry. The drawing area is
        /// 64..953 by 41..802. The title column on the right runs from x 961 to 1129, which is 961
        /// + 168, and its text is centered at x 1045. All values are in SVG user units of the 1191
        /// by 842 page.
        /// </summary>
        string Layout()
        {
            string svg = "";

            #region Encadrement

            string legend = "";
            // Only planScale values of 50, 75, 100 and 200 have a legend image. Any other value
            // leaves legend empty, and ReadAllBytes then throws, so CreatePlan stops before
            // anything is posted.
            switch (planScale)
            {
                case 50:
                    legend = System.IO.Path.Combine(Application.streamingAssetsPath, "legend_50.png");
                    break;
                case 75:
                    legend = System.IO.Path.Combine(Application.streamingAssetsPath, "legend_75.png");
                    break;
                case 100:
                    legend = System.IO.Path.Combine(Application.streamingAssetsPath, "legend_100.png");
                    break;
                case 200:
                    legend = System.IO.Path.Combine(Application.streamingAssetsPath, "legend_200.png");
                    break;
                default:
                    break;
            }
            byte[] legend_byte = System.IO.File.ReadAllBytes(legend);
            // The legend band is as wide as the drawing area (889) and ends on its lower edge: 715
            // + 87 = 802 = 41 + 761.
            svg += Image(legend_byte, 64, 715, 889, 87);
            // The page number is drawn right-aligned at (110, 795) inside the legend band, as
            // currentLoopIndex + 1, so the first floor shows 1.
            svg += Text(966 - 856, 957 - 162, 16, "end", "black", (currentLoopIndex + 1).ToString());

            // There are two nested frames: the outer one spans 43..1150 by 21..822 and the inner
            // one 56..1136 by 35..809. Both contain the drawing area and the title column.
            svg += Border(43, 21, 1107, 801);   //main border
            svg += Border(56, 35, 1080, 774);

            svg += Border(64, 41, 889, 761);    //main part

            svg += Border(961, 41, 168, 59);
            // Program name, building address and postcode with city are centered in the top title
            // cell at 961 + 84 = 1045.
            svg += Text(961 + 168 * 0.5f, 65, 16, "middle", "black", LoadFile.m_ProgramInfo.name);
            svg += Text(961 + 168 * 0.5f, 79, 9, "middle", "black", LoadFile.m_BuildingInfo.Adresse);
            svg += Text(961 + 168 * 0.5f, 90, 9, "middle", "black", LoadFile.m_ProgramInfo.CodePostal + " - " + LoadFile.m_ProgramInfo.Ville);

            svg += Border(961, 105, 168, 108);
            // The program photo comes from the first carousel entry, via the Image on its first
            // child. Without carousel entries the page falls back to m_ProgramImage. EncodeToJPG
            // works only on a CPU-readable texture, and the fallback branch logs isReadable before
            // encoding.
            if (CanvasManager.instance.m_CarouselProgram.m_ListImage.Count > 0)
            {
                byte[] photo = CanvasManager.instance.m_CarouselProgram.m_ListImage[0].transform.GetChild(0).GetComponent<Image>().sprite.texture.EncodeToJPG();
                svg += Image(photo, 961, 105, 168, 108);
            }
            else
            {
                Texture2D t = CanvasManager.instance.m_ProgramImage.sprite.texture;
                Debug.Log(t.isReadable);
                byte[] photo = t.EncodeToJPG();
                svg += Image(photo, 961, 105, 168, 108);
            }

            svg += Border(961, 218, 168, 13);
            // The lot cell spans the full column width. Below it, three 56-wide cells are centered
            // at 989, 1045 and 1101 for type, level and building.
            svg += Text(1045, 227, 8, "middle", "black", "Lot n°: " + apartment.name);

            svg += Border(961, 231, 56, 13);
            svg += Text(989, 240, 7, "middle", "black", "Type: " + apartment.nb_piece);
            svg += Border(1017, 231, 56, 13);
            // The level is the apartment's base floor plus the page's floor index. For example,
            // floor "2" on the second page (currentLoopIndex 1) prints Niveau: 3. int.Parse throws
            // if apartment.floor is not an integer.
            svg += Text(1045, 240, 7, "middle", "black", "Niveau: " + (int.Parse(apartment.floor) + currentLoopIndex));
            svg += Border(1073, 231, 56, 13);
            svg += Text(1101, 240, 7, "middle", "black", "Batiment: " + LoadFile.m_BuildingInfo.name);

            svg += Border(961, 248, 168, 54);
            svg += Text(1045, 264, 16, "middle", "black", "PLAN TRAVAUX");
            svg += Text(1045, 281, 16, "middle", "black", "MODIFICATIFS");
            svg += Text(1045, 298, 16, "middle", "black", "ACQUEREUR");

            svg += Border(961, 306, 168, 24);
            svg += Text(1045, 324, 16, "middle", "black", "LEGENDE");
            // Each legend row has a 20 by 20 swatch at the left of the column, an outline for the
            // whole row and a label cell starting at x 981. Fill is used because these corners are
            // already page coordinates and need no world-to-plan mapping. The list is cleared and
            // refilled for each row.
            List<Vector2> rectPoints = new List<Vector2>();
            rectPoints.Add(new Vector2(961, 330));
            rectPoints.Add(new Vector2(981, 330));
            rectPoints.Add(new Vector2(981, 350));
            rectPoints.Add(new Vector2(961, 350));
            // ToHtmlStringRGB returns six hex digits without a '#', so the prefix is added to make
            // a valid SVG colour. The same colours cAdd, cDelete and cMod are the ones the
            // modification details apply to shapes.
            svg += Fill(rectPoints, "#" + ColorUtility.ToHtmlStringRGB(cAdd));
            svg += Border(961, 330, 168, 20);
            svg += Border(981, 330, 148, 20);
            svg += Text(986, 344, 12, "left", "black", "Demande d'ajout");

            rectPoints.Clear();
            rectPoints.Add(new Vector2(961, 350));
            rectPoints.Add(new Vector2(981, 350));
            rectPoints.Add(new Vector2(981, 370));
            rectPoints.Add(new Vector2(961, 370));
            svg += Fill(rectPoints, "#" + ColorUtility.ToHtmlStringRGB(cDelete));
            svg += Border(961, 350, 168, 20);
            svg += Border(981, 350, 148, 20);
            svg += Text(986, 364, 12, "left", "black", "Demande de suppression");

            rectPoints.Clear();
            rectPoints.Add(new Vector2(961, 370));
            rectPoints.Add(new Vector2(981, 370));
            rectPoints.Add(new Vector2(981, 390));
            rectPoints.Add(new Vector2(961, 390));
            svg += Fill(rectPoints, "#" + ColorUtility.ToHtmlStringRGB(cMod));
            svg += Border(961, 370, 168, 20);
            svg += Border(981, 370, 148, 20);
            svg += Text(986, 384, 12, "left", "black", "Demande de modification");

            svg += Border(961, 707, 168, 64);
            svg += Text(1045, 718, 11, "middle", "black", "MAITRISE D'OUVRAGE(S)");
            // The promoter logo is drawn only if one was loaded. It is encoded as PNG, unlike the
            // JPG program photo.
            if (LoadFile.logoPromoteur != null)
            {
                byte[] logoPromoteur = LoadFile.logoPromoteur.EncodeToPNG();
                svg += Image(logoPromoteur, 963, 722, 56, 47);
            }
            svg += Text(1074, 740, 8, "middle", "black", LoadFile.m_ProgramInfo.dealer_name);
            svg += Text(1074, 750, 6, "middle", "black", LoadFile.m_ProgramInfo.dealer_adress);
            svg += Text(1074, 758, 6, "middle", "black", LoadFile.m_ProgramInfo.dealer_cp + ", " + LoadFile.m_ProgramInfo.dealer_city);

            svg += Border(961, 775, 120, 27);
            svg += Text(962, 783, 8, "start", "black", "DATE:");
            // The date uses the current culture's short date pattern. The culture was cloned from
            // the original, so only the decimal separator differs from the user's settings.
            svg += Text(1079, 800, 16, "end", "black", System.DateTime.Now.ToString("d"));
            svg += Border(1081, 775, 48, 27);
            svg += Text(1082, 783, 8, "start", "black", "INDICE:");
            // The revision cell always shows the letter A.
            svg += Text(1127, 800, 16, "end", "black", "A");

            #endregion

            return svg;
        }

        /// <summary>
        /// UpdateModifsNumbers runs before any shape is drawn. C# evaluates the + operands left to
        /// right, so interior walls, exterior walls, main doors, interior doors, windows and
        /// furniture all add their markers to modificationNumberList before DrawModifNumber reads
        /// it. The same order puts the markers on top in the SVG.
        /// </summary>
        string Apartment(MeshFilter[] meshFilters)
        {
            MIVATIXManager.instance.UpdateModifsNumbers();
            string app = ""
                + DrawInteriorWall(meshFilters)
                + DrawExteriorWall(meshFilters)
                + DrawMainDoor(meshFilters)
                + DrawInteriorDoor(meshFilters)
                + DrawWindows(meshFilters)
                + DrawFurnitures()
                + DrawModifNumber();

            // CreateAnnexe runs while this floor's markers are still in the list. Clearing the
            // list afterwards lets the next floor start empty, since DrawInteriorWall resets the
            // colour state but not the list.
            CreateAnnexe();
            modificationNumberList.Clear();

            return app;
        }

        //returns true if the object is vertically oriented according to the plan
        bool IsVerticalOriented(List<Vector3> vertices)
        {
            // Only consecutive pairs are compared, not the closing edge from the last vertex back
            // to the first. Edge length is measured in world space, but the vertical test compares
            // extents after WorldToPlan. If the extents are equal, or there are fewer than two
            // vertices, the result is false.
            float maxDist = 0;
            bool v = false;
            for (int i = 1; i < vertices.Count; i++)
            {
                float dist = Vector3.Distance(vertices[i - 1], vertices[i]);
                if (dist > maxDist)
                {
                    maxDist = dist;
                    Vector2 p1 = WorldToPlan(vertices[i - 1].x, vertices[i - 1].z);
                    Vector2 p2 = WorldToPlan(vertices[i].x, vertices[i].z);
                    float deltaX = Mathf.Max(p1.x, p2.x) - Mathf.Min(p1.x, p2.x);
                    float deltaY = Mathf.Max(p1.y, p2.y) - Mathf.Min(p1.y, p2.y);
                    if (deltaY > deltaX)
                        v = true;
                    else
                        v = false;
                }
            }
            return v;
        }

        /// <summary>
        /// Draws partition walls: meshes named Wall_Full_bottom under a parent named Mint that lie
        /// on the current floor. A wall is drawn only if it has a MeshUpdater with a CloisonParent,
        /// because the polygon and the markers are both produced inside that check.
        /// </summary>
        string DrawInteriorWall(MeshFilter[] meshFilters)
        {
            string svg = "";

            // Shared colour and marker state is reset before the loop. Each qualifying wall then
            // overwrites it through the out parameters of CloisonModificationDetail.
            modifCount.Clear();
            currentColor = cWall;
            currentsColors = new List<Color>();
            hideNumber = false;

            foreach (MeshFilter m in meshFilters)
            {
                if (Contain(m, "Wall_Full_bottom"))
                {
                    if (HasParent(m, "Mint"))
                    {
                        // The floor test uses a point half a unit above the mesh position. The
                        // door and window passes test the raw position.
                        if (CanvasManager.isBetweenFloor(m.gameObject.transform.position + new Vector3(0, 0.5f, 0), currentLoopIndex, CanvasManager.instance.floorsValues))
                        {
                            List<Vector3> vertices = WorldVertices(m);
                            float angle = 9999;
                            bool drawPolygon = true;
                            // Quads are drawn as filled polygons. Two-vertex meshes get markers
                            // but no polygon. Any other vertex count is skipped.
                            if (vertices.Count != 4)
                            {
                                if (vertices.Count == 2)
                                {
                                    // Padding [a, b] to [a, b, a, b] gives the later code a
                                    // vertices[2]. The center (vertices[2] + vertices[0]) / 2 then
                                    // equals a, so the markers of such a wall sit on its first
                                    // vertex, and IsVerticalOriented still sees the a–b edge.
                                    vertices.Add(vertices[0]);
                                    vertices.Add(vertices[1]);
                                    drawPolygon = false;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            if (m.GetComponent<MeshUpdater>() != null)
                            {
                                CloisonParent c = m.GetComponent<MeshUpdater>().m_CloisonPart.m_CloisonParent;
                                if (c != null)
                                {
                                    // A deleted wall loses its polygon but still gets its numbered
                                    // markers.
                                    if (c.m_CloisonType == CloisonType.Delete)
                                    {
                                        drawPolygon = false;
                                    }
                                    int oldType = -1;
                                    // The out parameters replace modifCount, currentColor,
                                    // currentsColors and hideNumber for this wall. oldType is
                                    // filled but not used in this method.
                                    CloisonModificationDetail(c, out modifCount, out currentColor, out currentsColors, out oldType, out hideNumber);

                                    // The midpoint of the 0–2 diagonal is the center of the quad
                                    // and is used as the anchor for the markers.
                                    Vector3 center = (vertices[2] + vertices[0]) * 0.5f;

                                    if (drawPolygon)
                                    {
                                        svg += Polygon(vertices, "#" + ColorUtility.ToHtmlStringRGB(currentColor));
                                    }
                                    // 270 marks a vertical wall. In CalculateOffsetAngle it falls
                                    // in [270, 360), so with width 0 the markers are shifted 10
                                    // units to the right. 9999 is the horizontal sentinel: it
                                    // skips the offset and selects the above-the-point layout in
                                    // ModifNUmber.
                                    angle = IsVerticalOriented(vertices) ? 270 : 9999;
                                    if (!hideNumber)
                                    {
                                        // One marker is added per modification number, all at the
                                        // same plan point. group_index and group_total let
                                        // ModifNUmber spread a group of n markers 10 units apart.
                                        for (int i = 0; i < modifCount.Count; i++)
                                        {
                                            ModificationNumber modifNumber = new ModificationNumber();
                                            Vector2 pos = WorldToPlan(center.x, center.z);
                                            modifNumber.pos_x = center.x;
                                            modifNumber.pos_y = center.z;
                                            modifNumber.plan_x = pos.x;
                                            modifNumber.plan_y = pos.y;
                                            modifNumber.angle = angle;
                                            modifNumber.width = 0;
                                            modifNumber.number = modifCount[i];
                                            modifNumber.color = currentsColors[i];
                                            modifNumber.group_index = i;
                                            modifNumber.group_total = modifCount.Count;
                                            modificationNumberList.Add(modifNumber);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return svg;
        }

        /// <summary>
        /// Draws structural walls: Wall_Full_bottom meshes under MGaine or Mext on the current
        /// floor. They get a solid #1d1d1d fill with no modification colour and no markers, and
        /// every vertex is used in order, whatever their number.
        /// </summary>
        string DrawExteriorWall(MeshFilter[] meshFilters)
        {
            string svg = "";

            foreach (MeshFilter m in meshFilters)
            {
                if (Contain(m, "Wall_Full_bottom"))
                {
                    if (HasParent(m, "MGaine") || HasParent(m, "Mext"))
                    {
                        if (CanvasManager.isBetweenFloor(m.gameObject.transform.position + new Vector3(0, 0.5f, 0), currentLoopIndex, CanvasManager.instance.floorsValues))
                        {
                            svg += Polygon(WorldVertices(m), "#1d1d1d");
                        }
                    }
                }
            }

            return svg;
        }

        /// <summary>
        /// Draws the entrance door: Wall_Door_bottom under Mext and not under anything named
        /// window, on the current floor. It needs exactly four vertices.
        /// </summary>
        string DrawMainDoor(MeshFilter[] meshFilters)
        {
            string svg = "";

            foreach (MeshFilter m in meshFilters)
            {
                if (Contain(m, "Wall_Door_bottom"))
                {
                    if (HasParent(m, "Mext") && !HasInParent(m, "window"))
                    {
                        if (CanvasManager.isBetweenFloor(m.gameObject.transform.position, currentLoopIndex, CanvasManager.instance.floorsValues))
                        {
                            List<Vector3> vertices = WorldVertices(m);
                            if (vertices.Count != 4)
                            {
                                continue;
                            }
                            float length1 = (vertices[1] - vertices[0]).magnitude;
                            float length2 = (vertices[3] - vertices[0]).magnitude;
                            Vector3 pos = (vertices[2] + vertices[0]) * 0.5f;
                            // Multiplying by 2836 and dividing by planScale turns world lengths
                            // into plan units. For example, a 0.9 side at scale 50 becomes 0.9 ×
                            // 2836 / 50 ≈ 51.05. The longer side is the door length and the
                            // shorter its thickness.
                            float l = Mathf.Max(length1, length2) * 2836f / planScale;
                            float h = Mathf.Min(length1, length2) * 2836f / planScale;

                            // The orientation is the yaw of the mesh's grandparent transform, not
                            // of the mesh itself.
                            float angle = m.transform.parent.parent.rotation.eulerAngles.y;
                            svg += DoorMain(pos.x, pos.z, l, h, false, angle);
                        }
                    }
                }
            }

            return svg;
        }

        /// <summary>
        /// Draws interior doors: Wall_Door_bottom under Mint on the current floor. A door that
        /// belongs to a deleted partition is skipped entirely, with no symbol and no markers.
        /// Two-vertex meshes are padded as in DrawInteriorWall and then get markers only.
        /// </summary>
        string DrawInteriorDoor(MeshFilter[] meshFilters)
        {
            string svg = "";

            modifCount.Clear();
            currentColor = cDoor;
            currentsColors = new List<Color>();

            foreach (MeshFilter m in meshFilters)
            {
                if (Contain(m, "Wall_Door_bottom"))
                {
                    if (HasParent(m, "Mint"))
                    {
                        if (CanvasManager.isBetweenFloor(m.gameObject.transform.position, currentLoopIndex, CanvasManager.instance.floorsValues))
                        {
                            List<Vector3> vertices = WorldVertices(m);
                            bool drawPolygon = true;
                            if (vertices.Count != 4)
                            {
                                if (vertices.Count == 2)
                                {
                                    vertices.Add(vertices[0]);
                                    vertices.Add(vertices[1]);
                                    drawPolygon = false;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // The MeshUpdater, its m_CloisonPart and the CloisonParent are used
                            // here without a null check, unlike in DrawInteriorWall.
                            if (m.GetComponent<MeshUpdater>().m_CloisonPart.m_CloisonParent.m_CloisonType != CloisonType.Delete)
                            {
                                float length1 = (vertices[1] - vertices[0]).magnitude;
                                float length2 = (vertices[3] - vertices[0]).magnitude;
                                Vector3 center = (vertices[2] + vertices[0]) * 0.5f;
                                FurnitureBehaviour door = m.GetComponent<MeshUpdater>().m_CloisonPart.m_DoorObject;
                                if (door != null)
                                {
                                    // A door is counted as soon as it has a door object, even if
                                    // none of the type ids below matches a symbol.
                                    numberObject++;
                                    List<int> typeIDs = door.m_ObjectInfo.m_TypeID;
                                    float size = Mathf.Max(length1, length2) * 2836f / planScale;
                                    // The door height is the vertex height above the grandparent's
                                    // position, in world units. It is shown ×100 in the dimension
                                    // label of each door symbol.
                                    float height = vertices[0].y - m.transform.parent.parent.position.y;
                                    float thick = Mathf.Min(length1, length2) * 2836f / planScale;
                                    // A negative x scale mirrors the hinge side. A negative z
                                    // scale turns the door by 180° and mirrors it again. For
                                    // example, scale (-1, 1, -1) with yaw 30 gives reverse false
                                    // and angle 210.
                                    bool reverse = door.gameObject.transform.localScale.x < 0;
                                    float angle = door.gameObject.transform.rotation.eulerAngles.y;
                                    // The leaf is drawn open at 90° unless the detail text
                                    // contains "<30°". The opening angle is only passed to
                                    // DoorSimple.
                                    float opening = 90;
                                    if (door.m_ObjectInfo.detail.Contains("<30°"))
                                        opening = 30;
                                    if (door.gameObject.transform.localScale.z < 0)
                                    {
                                        angle += 180;
                                        reverse = !reverse;
                                    }
                                    int oldType = -1;
                                    DoorModificationDetail(door, out modifCount, out currentColor, out currentsColors, out oldType);
                                    if (drawPolygon)
                                    {
                                        // The first matching type id picks the symbol, in the
                                        // order 268, 269, 270, 286. The symbol is drawn in the
                                        // colour just set by DoorModificationDetail.
                                        if (typeIDs.Contains(268))
                                            svg += DoorSimple(center.x, center.z, size, height, thick, reverse, angle, "#" + ColorUtility.ToHtmlStringRGB(currentColor), opening);
                                        else if (typeIDs.Contains(269))
                                            svg += DoorGalandage(center.x, center.z, size, height, thick, reverse, angle, "#" + ColorUtility.ToHtmlStringRGB(currentColor));
                                        else if (typeIDs.Contains(270))
                                            svg += DoorSliding(center.x, center.z, size, height, thick, reverse, angle, "#" + ColorUtility.ToHtmlStringRGB(currentColor));
                                        else if (typeIDs.Contains(286))
                                            svg += DoorDouble(center.x, center.z, size, height, thick, reverse, angle, "#" + ColorUtility.ToHtmlStringRGB(currentColor));
                                    }
                                    // Door markers always use the 9999 horizontal sentinel, so
                                    // they are never offset by angle and are drawn above the door
                                    // center.
                                    for (int i = 0; i < modifCount.Count; i++)
                                    {
                                        ModificationNumber modifNumber = new ModificationNumber();
                                        Vector2 pos = WorldToPlan(center.x, center.z);
                                        modifNumber.pos_x = center.x;
                                        modifNumber.pos_y = center.z;
                                        modifNumber.plan_x = pos.x;
                                        modifNumber.plan_y = pos.y;
                                        modifNumber.angle = 9999;
                                        modifNumber.width = 0;
                                        modifNumber.number = modifCount[i];
                                        modifNumber.color = currentsColors[i];
                                        modifNumber.group_index = i;
                                        modifNumber.group_total = modifCount.Count;
                                        modificationNumberList.Add(modifNumber);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return svg;
        }

        /// <summary>
        /// Draws windows: Wall_Window_bottom under Mext on the current floor, with exactly four
        /// vertices. The options string is looked up at the window center with y set to 0 and split
        /// on '_'. Fewer than six fields means no window is drawn.
        /// </summary>
        string DrawWindows(MeshFilter[] meshFilters)
        {
            string svg = "";

            foreach (MeshFilter m in meshFilters)
            {
                if (Contain(m, "Wall_Window_bottom"))
                {
                    if (HasParent(m, "Mext"))
                    {
                        if (CanvasManager.isBetweenFloor(m.gameObject.transform.position, currentLoopIndex, CanvasManager.instance.floorsValues))
                        {
                            List<Vector3> vertices = WorldVertices(m);
                            if (vertices.Count != 4)
                            {
                                continue;
                            }
                            float length1 = (vertices[1] - vertices[0]).magnitude;
                            float length2 = (vertices[3] - vertices[0]).magnitude;
                            Vector3 pos = (vertices[2] + vertices[0]) * 0.5f;
                            string options = GetWindowOptions(meshFilters, new Vector3(pos.x, 0, pos.z));
                            string[] optionsSplt = options.Split(char.Parse("_"));
                            if (optionsSplt.Length >= 6)
                            {
                                float l = Mathf.Max(length1, length2) * 2836f / planScale;
                                float h = Mathf.Min(length1, length2) * 2836f / planScale;
                                // As for the main door, the grandparent yaw is used. Window
                                // subtracts 90 from it before rotating.
                                float angle = m.transform.parent.parent.rotation.eulerAngles.y;
                                svg += Window(pos.x, pos.z, l, h, angle, optionsSplt);
                            }
                        }
                    }
                }
            }

            return svg;
        }

        /// <summary>
        /// Draws the furniture and equipment from ObjectManager rather than from the mesh list.
        /// Only objects flagged technical or editable on the current floor are drawn, and each one
        /// adds to numberObject. The symbol helpers read currentColor, so
        /// FurnitureModificationDetail must run before the symbol is chosen.
        /// </summary>
        string DrawFurnitures()
        {
            string svg = "";

            modifCount.Clear();
            currentColor = cBase;
            currentsColors = new List<Color>();

            for (int i = 0; i < ObjectManager.instance.m_ObjectsInfo.Count; i++)
            {
                FurnitureBehaviour f = ObjectManager.instance.m_ObjectsInfo[i];
                if (f != null)
                {
                    if (f.gameObject != null)
                    {
                        if (f.m_ObjectInfo.technical || f.m_ObjectInfo.editable)
                        {
                            if (CanvasManager.isBetweenFloor(f.gameObject.transform.position, currentLoopIndex, CanvasManager.instance.floorsValues))
                            {
                                numberObject++;
                                List<int> typeID = f.m_ObjectInfo.m_TypeID;
                                Vector3 position = f.gameObject.transform.position;
                                float angle = f.gameObject.transform.rotation.eulerAngles.y;
                                Vector3 oScale = f.gameObject.transform.localScale;
                                // GetFurnitureSize, scaled by 2836 / planScale, sets the size of
                                // the stretchable symbols. The plumbing, electrical and lighting
                                // symbols use fixed scales and ignore it.
                                Vector2 size = GetFurnitureSize(f);
                                float modif_width = 0;
                                int oldType = -1;
                                FurnitureModificationDetail(f, out modifCount, out currentColor, out currentsColors, out oldType);

                                // The first matching type id in this chain wins. An object that
                                // matches none gets no symbol but still gets its markers and links
                                // below.
                                if (typeID.Contains(273))
                                {
                                    svg += WCStandard(position.x, position.z, angle, size * 2836f / planScale, oScale);
                                    modif_width = 0;
                                }
                                else if (typeID.Contains(272))
                                {
                                    svg += WCSuspended(position.x, position.z, angle, size * 2836f / planScale, oScale);
                                    modif_width = 0;
                                }
                                else if (typeID.Contains(245))
                                {
                                    svg += Vasque(position.x, position.z, angle, size * 2836f / planScale, oScale);
                                    modif_width = 0;
                                }
                                else if (typeID.Contains(248) && !typeID.Contains(243) && !typeID.Contains(244))
                                {
                                    svg += Baignoire(position.x, position.z, angle, size * 2836f / planScale, oScale);
                                    modif_width = 0;
                                }
                                else if (typeID.Contains(247) && !typeID.Contains(243) && !typeID.Contains(244))
                                {
                                    svg += Douche(position.x, position.z, angle, size * 2836f / planScale, oScale);
                                    modif_width = 0;
                                }
                                else if (typeID.Contains(252))
                                {
                                    svg += LaveMains(position.x, position.z, angle, size * 2836f / planScale, oScale);
                                    modif_width = 0;
                                }
                                else if (typeID.Contains(288))
                                {
                                    // modif_width is the extra distance, beyond the fixed 10, that
                                    // CalculateOffsetAngle pushes this object's markers away from
                                    // the symbol. Each branch sets it to the size of that symbol's
                                    // text.
                                    svg += AttentePlomberie(position.x, position.z, angle, DiagramPlan.AttenteLaveLinge, oScale);
                                    modif_width = 9.0f; //9mm hauteur texte
                                }
                                else if (typeID.Contains(291))
                                {
                                    svg += AttentePlomberie(position.x, position.z, angle, DiagramPlan.AttenteEvier, oScale);
                                    modif_width = 9.0f; //9mm hauteur texte
                                }
                                else if (typeID.Contains(294))
                                {
                                    svg += AttentePlomberie(position.x, position.z, angle, DiagramPlan.AttenteExterieur, oScale);
                                    modif_width = 9.0f; //9mm hauteur texte
                                }
                                else if (typeID.Contains(290))
                                {
                                    svg += AttentePlomberie(position.x, position.z, angle, DiagramPlan.AttenteLaveMain, oScale);
                                    modif_width = 9.0f; //9mm hauteur texte
                                }
                                else if (typeID.Contains(289))
                                {
                                    svg += AttentePlomberie(position.x, position.z, angle, DiagramPlan.AttenteLaveVaisselle, oScale);
                                    modif_width = 9.0f; //9mm hauteur texte
                                }
                                else if (typeID.Contains(292))
                                {
                                    svg += AttentePlomberie(position.x, position.z, angle, DiagramPlan.AttenteMeubleVasque, oScale);
                                    modif_width = 9.0f; //9mm hauteur texte
                                }
                                else if (typeID.Contains(293))
                                {
                                    svg += AttentePlomberie(position.x, position.z, angle, DiagramPlan.AttenteFrigo, oScale);
                                    modif_width = 9.0f; //9mm hauteur texte
                                }
                                else if (typeID.Contains(323))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.PriseCourant16AT, oScale);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(322))
                                {
                                    // The last argument gives the number of elements in the block.
                                    // DiagramElectric shifts the symbol left by 7.6034 × n / 2 so
                                    // that a wider block stays centered on the object. For n = 3
                                    // the shift is about 11.41.
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.InterrupteurVVDoublePC, oScale, 3);
                                    modif_width = 14.0f; //14mm hauteur texte
                                }
                                else if (typeID.Contains(321))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.InterrupteurVVDouble, oScale, 2);
                                    modif_width = 9.0f; //9mm hauteur texte
                                }
                                else if (typeID.Contains(320))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.InterrupteurVVPC, oScale, 2);
                                    modif_width = 14.0f; //14mm hauteur texte
                                }
                                else if (typeID.Contains(319))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.InterrupteurDoublePC, oScale, 3);
                                    modif_width = 14.0f; //14mm hauteur texte
                                }
                                else if (typeID.Contains(318))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.InterrupteurSimplePC, oScale, 2);
                                    modif_width = 14.0f; //14mm hauteur texte
                                }
                                else if (typeID.Contains(316))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.InterrupteurVaEtVient, oScale);
                                    modif_width = 9.0f; //9mm hauteur texte
                                }
                                else if (typeID.Contains(315))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.InterrupteurDouble, oScale, 2);
                                    modif_width = 9.0f; //9mm hauteur texte
                                }
                                else if (typeID.Contains(314))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.InterrupteurSimple, oScale);
                                    modif_width = 9.0f; //9mm hauteur texte
                                }
                                else if (typeID.Contains(313))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.SortieCable, oScale);
                                    modif_width = 3.0f; //3mm hauteur texte
                                }
                                else if (typeID.Contains(311))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.Bloc_PCUSB, oScale, 2);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(310))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.Bloc_PCRJ45TV, oScale, 3);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(309))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.Bloc_2PCRJ45TV, oScale, 4);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(308))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.Bloc_2PC2RJ45TV, oScale, 5);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(307))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.Bloc_2PC2RJ45, oScale, 4);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(306))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.Bloc_PCRJ45, oScale, 2);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(305))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.PriseCourantH, oScale);
                                    modif_width = 16.0f; //16mm hauteur texte
                                }
                                else if (typeID.Contains(304))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.Bloc_3PCH, oScale, 3);
                                    modif_width = 16.0f; //16mm hauteur texte
                                }
                                else if (typeID.Contains(303))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.Bloc_2PCH, oScale, 2);
                                    modif_width = 16.0f; //16mm hauteur texte
                                }
                                else if (typeID.Contains(302))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.Bloc_3PC, oScale, 3);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(301))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.Bloc_2PC, oScale, 2);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(300))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.PriseCourantH, oScale);
                                    modif_width = 16.0f; //16mm hauteur texte
                                }
                                else if (typeID.Contains(299))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.PriseMicroOnde, oScale);
                                    modif_width = 14.0f; //14mm hauteur texte
                                }
                                else if (typeID.Contains(296))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.PriseFour, oScale);
                                    modif_width = 19.0f; //19mm hauteur texte
                                }
                                else if (typeID.Contains(279))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.PriseCourant16ATEtanche, oScale);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(278))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.PrisePlaqueCuisson, oScale);
                                    modif_width = 17.0f; //17mm hauteur texte
                                }
                                else if (typeID.Contains(277))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.PriseHotte, oScale);
                                    modif_width = 18.0f; //18mm hauteur texte
                                }
                                else if (typeID.Contains(263))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.CommandeVolet, oScale);
                                    modif_width = 7.0f; //7mm hauteur texte
                                }
                                else if (typeID.Contains(251))
                                {
                                    svg += SecheServiette(position.x, position.z, angle, size * 2836f / planScale, oScale);
                                    modif_width = 4.0f; //4mm hauteur texte
                                }
                                else if (typeID.Contains(249))
                                {
                                    svg += Radiateur(position.x, position.z, angle, size * 2836f / planScale, oScale);
                                    modif_width = 4.0f; //4mm hauteur texte
                                }
                                else if (typeID.Contains(241))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.PriseUSB, oScale);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(240))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.PriseRJ45, oScale);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(239))
                                {
                                    svg += DiagramElectric(position.x, position.z, angle, DiagramPlan.PriseTV, oScale);
                                    modif_width = 6.0f; //6mm hauteur texte
                                }
                                else if (typeID.Contains(236))
                                {
                                    svg += Plafonier(position.x, position.z, angle, DiagramPlan.Plafonnier, oScale, 1, true);
                                    modif_width = 0.0f; //0mm hauteur texte
                                }
                                else if (typeID.Contains(235))
                                {
                                    svg += Applique(position.x, position.z, angle, DiagramPlan.AppliqueMurale, oScale, 1, true);
                                    modif_width = 0.0f; //0mm hauteur texte
                                }

                                // Furniture markers keep the object's yaw and the width chosen
                                // above. CalculateOffsetAngle uses both to push the group to one
                                // side of the symbol.
                                for (int num = 0; num < modifCount.Count; num++)
                                {
                                    ModificationNumber modifNumber = new ModificationNumber();
                                    Vector2 pos = WorldToPlan(position.x, position.z);
                                    modifNumber.pos_x = position.x;
                                    modifNumber.pos_y = position.z;
                                    modifNumber.plan_x = pos.x;
                                    modifNumber.plan_y = pos.y;
                                    modifNumber.angle = angle;
                                    modifNumber.width = modif_width;
                                    modifNumber.number = modifCount[num];
                                    modifNumber.color = currentsColors[num];
                                    modifNumber.group_index = num;
                                    modifNumber.group_total = modifCount.Count;
                                    modificationNumberList.Add(modifNumber);
                                }

                                // When FurnitureModificationDetail reports oldType 4, a line is
                                // drawn from the object to each position returned by
                                // GetLinkedPosition, in the current modification colour.
                                if (oldType == 4)
                                {
                                    List<Vector3> pts = GetLinkedPosition(f);
                                    for (int j = 0; j < pts.Count; j++)
                                    {
                                        svg += Link(f.transform.position, pts[j]);
                                    }
                                }
                                // currentColor is restored to the base colour after each object,
                                // so it holds cBase between objects and once the loop ends.
                                currentColor = cBase;
                            }
                        }
                    }
                }
            }

            return svg;
        }

        /// <summary>
        /// Opens an SVG root of the given size. The numbers go through the current culture, so
        /// non-integer sizes depend on the '.' separator set in CreatePlan. Each call needs a
        /// matching Close.
        /// </summary>
        string Init(float width, float height)
        {
            return "<svg "
                + "width=\"" + width + "\" "
                + "height=\"" + height + "\" "
                + "xmlns=\"http://www.w3.org/2000/svg\">";
        }

        string Close()
        {
            return "</svg>";
        }

        /// <summary>
        /// Draws an unfilled black rectangle outline with the shared strokeWidth. Integer
        /// parameters keep the frame coordinates free of decimals.
        /// </summary>
        string Border(int x, int y, int width, int height)
        {
            return "<rect "
                + "x=\"" + x + "\" "
                + "y=\"" + y + "\" "
                + "width=\"" + width + "\" "
                + "height=\"" + height + "\" "
                + "stroke=\"black\" fill=\"none\" stroke-width=\"" + strokeWidth + "\"/>";
        }

        /// <summary>
        /// The whole symbol is built in a group rotated by angle + 90 about the door center. It has
        /// two jambs 2 units wide at the ends, a line across the opening, a leaf of length opening
        /// = length − 4 with its swing arc, a small triangle 10 units deep below the wall, and the
        /// apartment name in grey. This file only calls it with reverse false, so only the second
        /// branch is used.
        /// </summary>
        string DoorMain(float x, float y, float length, float thick, bool reverse, float angle)
        {
            float offsetAngle = 90 + angle;
            float black = 2;
            int offsety = apartment.name.Length;
            // The label moves further from the wall the more the door's rotated direction has a
            // vertical component, by 4 units per character of the name. For example, "A12" at
            // angle 0 gives offsetAngle 90, sin 1, and a distance of 22 + 3 × 4 = 34.
            float textToTheLeft = 22 + Mathf.Abs(Mathf.Sin(offsetAngle * Mathf.Deg2Rad)) * offsety * 4;
            Vector2 pos = WorldToPlan(x, y);
            float opening = length - 2f * black;
            string svg = "";
            svg += "<g transform=\"rotate(" + offsetAngle + " " + pos.x + " " + pos.y + ")\">";
            svg += "<rect x=\"" + (pos.x - length / 2f) + "\" y=\"" + (pos.y - thick / 2f) + "\" width=\"" + black + "\" height=\"" + thick + "\" fill=\"none\" stroke=\"#959595\" stroke-width=\"" + strokeWidth + "\"/>";
            svg += "<rect x=\"" + (pos.x + length / 2f - black) + "\" y=\"" + (pos.y - thick / 2f) + "\" width=\"" + black + "\" height=\"" + thick + "\" fill=\"none\" stroke=\"#959595\" stroke-width=\"" + strokeWidth + "\"/>";
            svg += "<line x1=\"" + (pos.x - length / 2f + black) + "\" x2=\"" + (pos.x + length / 2f - black) + "\" y1=\"" + pos.y + "\" y2=\"" + pos.y + "\" stroke=\"#959595\" stroke-width=\"" + strokeWidth + "\"/>";
            if (reverse)
            {
                svg += "<rect x=\"" + (pos.x + length / 2f - 2 * black) + "\" y=\"" + (pos.y - thick / 2f - opening) + "\" width=\"" + black + "\" height=\"" + opening + "\" fill=\"none\" stroke=\"#959595\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<path d=\"M " + (pos.x + length / 2f - 2f * black) + " " + (pos.y - thick / 2f - opening) + " A " + opening + " " + opening + " 0 0 0 " + (pos.x - length / 2f + black) + " " + (pos.y - thick / 2f) + "\" fill=\"none\" stroke=\"#959595\" stroke-width=\"" + strokeWidth + "\"/>";
            }
            else
            {
                svg += "<rect x=\"" + (pos.x - length / 2f + black) + "\" y=\"" + (pos.y - thick / 2f - opening) + "\" width=\"" + black + "\" height=\"" + opening + "\" fill=\"none\" stroke=\"#959595\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<path d=\"M " + (pos.x + length / 2f - black) + " " + (pos.y - thick / 2f) + " A " + opening + " " + opening + " 0 0 0 " + (pos.x - length / 2f + 2f * black) + " " + (pos.y - thick / 2f - opening) + "\" fill=\"none\" stroke=\"#959595\" stroke-width=\"" + strokeWidth + "\"/>";
            }
            svg += "<polygon points=\"" + pos.x + "," + (pos.y + thick / 2) + " " + (pos.x - 5) + "," + (pos.y + thick / 2 + 10) + " " + (pos.x + 5) + "," + (pos.y + thick / 2 + 10) + "\" fill=\"#959595\"/>";
            // The text is rotated back by 360 − offsetAngle about its own point, which cancels the
            // group's rotation so the name stays horizontal on the page.
            svg += "<text x=\"" + pos.x + "\" y=\"" + (pos.y + thick / 2f + textToTheLeft) + "\" font-size=\"15\" font-family=\"Arial\" text-anchor=\"middle\" fill=\"#959595\" dominant-baseline=\"central\" transform=\"rotate(" + (360 - offsetAngle) + "," + pos.x + "," + (pos.y + thick / 2 + textToTheLeft) + ")\">" + apartment.name + "</text>";
            svg += "</g>";
            return svg;
        }

        /// <summary>
        /// The L-shaped jambs are six-point polygons at each end. The leaf, thickOpening = length −
        /// 4 long, is drawn inside a group rotated about its hinge by opening − 90 (or 90 −
        /// opening), so 90 leaves it square to the wall and 30 folds it toward the wall. The arc
        /// runs between the leaf tip and the far jamb.
        /// </summary>
        string DoorSimple(float x, float y, float length, float height, float thick, bool reverse, float angle, string colorHexa, float opening = 90)
        {
            Vector2 pos = WorldToPlan(x, y);
            float angleInPlan = angle;
            float black = 2f;
            float smallerBar = 1.5f;
            float thickOpening = length - 2 * black;
            // The dimension reverses the plan scaling to get world units and multiplies by 100.
            // For example, length 51.048 at scale 50 gives 0.9, so "90", and a height of 2.04
            // gives "204", for a label of "90x204".
            string dimension = Mathf.RoundToInt(length * planScale / 2836 * 100) + "x" + Mathf.RoundToInt(height * 100);
            float textAngle = -90;
            string textAnchor = "end";
            string svg = "";
            svg += "<g transform=\"rotate(" + angleInPlan + " " + pos.x + " " + pos.y + ")\">";
            svg += "<polygon points=\"" + (pos.x - length / 2) + "," + (pos.y + thick / 2) + " " + (pos.x - length / 2) + "," + (pos.y - thick / 2) + " " + (pos.x - length / 2 + black) + "," + (pos.y - thick / 2) + " " + (pos.x - length / 2 + black) + "," + (pos.y) + " " + (pos.x - length / 2 + black + smallerBar) + "," + (pos.y) + " " + (pos.x - length / 2 + black + smallerBar) + "," + (pos.y + thick / 2) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
            svg += "<polygon points=\"" + (pos.x + length / 2) + "," + (pos.y + thick / 2) + " " + (pos.x + length / 2) + "," + (pos.y - thick / 2) + " " + (pos.x + length / 2 - black) + "," + (pos.y - thick / 2) + " " + (pos.x + length / 2 - black) + "," + (pos.y) + " " + (pos.x + length / 2 - black - smallerBar) + "," + (pos.y) + " " + (pos.x + length / 2 - black - smallerBar) + "," + (pos.y + thick / 2) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
            if (reverse)
            {
                // The label is turned 180° and anchored at its start when angle + opening falls in
                // [270, 450). For example, angle 200 with opening 90 gives 290, so textAngle
                // becomes 90 and the anchor becomes start.
                if (angleInPlan + opening >= 270 && angleInPlan + opening < 270 + 180)
                {
                    textAngle += 180;
                    textAnchor = "start";
                }
                svg += "<g transform=\"rotate(" + (opening - 90) + " " + (pos.x + length / 2 - black) + " " + (pos.y - thick / 2) + ")\">";
                svg += "<rect x=\"" + (pos.x + length / 2 - smallerBar - black) + "\" y=\"" + (pos.y - thick / 2 - thickOpening) + "\" width=\"" + smallerBar + "\" height=\"" + thickOpening + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<text x=\"" + (pos.x + length / 2 - 2f * black - smallerBar) + "\" y=\"" + (pos.y - thick / 2 - thickOpening) + "\" font-size=\"3\" font-family=\"Arial\" text-anchor=\"" + textAnchor + "\" fill=\"#959595\" dominant-baseline=\"middle\" transform=\"rotate(" + textAngle + "," + (pos.x + length / 2 - 2f * black - smallerBar) + "," + (pos.y - thick / 2 - thickOpening) + ")\">" + dimension + "</text>";
                svg += "</g>";

                // The outer corner of the leaf is rotated about the hinge by the same angle as the
                // leaf group, so the arc starts exactly at the leaf tip, which lies outside the
                // rotated group.
                Vector2 arcpos = RotatePoint(pos.x + length / 2 - black - smallerBar, pos.y - thick / 2 - thickOpening, pos.x + length / 2 - black, pos.y - thick / 2, opening - 90);

                svg += "<path d=\"M " + arcpos.x + " " + arcpos.y + " A " + thickOpening + " " + thickOpening + " 0 0 0 " + (pos.x - length / 2 + black) + " " + (pos.y - thick / 2) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
            }
            else
            {
                // Without reverse the hinge is at the left jamb. The flip test uses angle + 90 −
                // opening over [180, 360).
                if (angleInPlan + 90 - opening >= 180 && angleInPlan + 90 - opening < 180 + 180)
                {
                    textAngle += 180;
                    textAnchor = "start";
                }
                svg += "<g transform=\"rotate(" + (90 - opening) + " " + (pos.x - length / 2 + black) + " " + (pos.y - thick / 2) + ")\">";
                svg += "<rect x=\"" + (pos.x - length / 2 + black) + "\" y=\"" + (pos.y - thick / 2 - thickOpening) + "\" width=\"" + smallerBar + "\" height=\"" + thickOpening + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<text x=\"" + (pos.x - length / 2 + 2f * black + smallerBar) + "\" y=\"" + (pos.y - thick / 2 - thickOpening) + "\" font-size=\"3\" font-family=\"Arial\" text-anchor=\"" + textAnchor + "\" fill=\"#959595\" dominant-baseline=\"middle\" transform=\"rotate(" + textAngle + "," + (pos.x - length / 2 + 2f * black + smallerBar) + "," + (pos.y - thick / 2 - thickOpening) + ")\">" + dimension + "</text>";
                svg += "</g>";

                Vector2 arcpos = RotatePoint(pos.x - length / 2 + black + smallerBar, pos.y - thick / 2 - thickOpening, pos.x - length / 2 + black, pos.y - thick / 2, 90 - opening);

                svg += "<path d=\"M " + (pos.x + length / 2 - black) + " " + (pos.y - thick / 2) + " A " + thickOpening + " " + thickOpening + " 0 0 0 " + arcpos.x + " " + arcpos.y + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
            }
            svg += "</g>";
            return svg;
        }

        /// <summary>
        /// The clear width is split into two leaves of 31% and 69%, each with its own arc. reverse
        /// only swaps which side gets the small leaf. The label is flipped for angles in [180,
        /// 360).
        /// </summary>
        string DoorDouble(float x, float y, float length, float height, float thick, bool reverse, float angle, string colorHexa)
        {
            Vector2 pos = WorldToPlan(x, y);
            float angleInPlan = angle;
            float black = 2f;
            float smallerBar = 1.5f;
            float op1 = (length - 2f * black) * 0.31f;
            float op2 = (length - 2f * black) * 0.69f;
            // The label uses the full length, not the clear width. At scale 100, a length of 60
            // gives 60 × 0.31 × 100 / 2836 × 100 ≈ 66 and 60 × 0.69 × 100 / 2836 × 100 ≈ 146, for
            // "66-146x204" with a height of 2.04.
            string dimension = Mathf.RoundToInt(length * 0.31f * planScale / 2836 * 100) + "-" + Mathf.RoundToInt(length * 0.69f * planScale / 2836 * 100) + "x" + Mathf.RoundToInt(height * 100);
            float textAngle = -90;
            string textAnchor = "end";
            if (angleInPlan >= 180 && angleInPlan < 360)
            {
                textAngle += 180;
                textAnchor = "start";
            }
            string svg = "";
            svg += "<g transform=\"rotate(" + angleInPlan + " " + pos.x + " " + pos.y + ")\">";
            svg += "<polygon points=\"" + (pos.x - length / 2) + "," + (pos.y + thick / 2) + " " + (pos.x - length / 2) + "," + (pos.y - thick / 2) + " " + (pos.x - length / 2 + black) + "," + (pos.y - thick / 2) + " " + (pos.x - length / 2 + black) + "," + (pos.y) + " " + (pos.x - length / 2 + black + smallerBar) + "," + (pos.y) + " " + (pos.x - length / 2 + black + smallerBar) + "," + (pos.y + thick / 2) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
            svg += "<polygon points=\"" + (pos.x + length / 2) + "," + (pos.y + thick / 2) + " " + (pos.x + length / 2) + "," + (pos.y - thick / 2) + " " + (pos.x + length / 2 - black) + "," + (pos.y - thick / 2) + " " + (pos.x + length / 2 - black) + "," + (pos.y) + " " + (pos.x + length / 2 - black - smallerBar) + "," + (pos.y) + " " + (pos.x + length / 2 - black - smallerBar) + "," + (pos.y + thick / 2) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
            if (reverse)
            {
                svg += "<rect x=\"" + (pos.x - length / 2 + black) + "\" y=\"" + (pos.y - thick / 2 - op1) + "\" width=\"" + smallerBar + "\" height=\"" + op1 + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<rect x=\"" + (pos.x + length / 2 - black - smallerBar) + "\" y=\"" + (pos.y - thick / 2 - op2) + "\" width=\"" + smallerBar + "\" height=\"" + op2 + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<path d=\"M " + (pos.x - length / 2 + black + op1) + " " + (pos.y - thick / 2) + " A " + op1 + " " + op1 + " 0 0 0 " + (pos.x - length / 2 + black + smallerBar) + " " + (pos.y - thick / 2 - op1) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<path d=\"M " + (pos.x + length / 2 - black - smallerBar) + " " + (pos.y - thick / 2 - op2) + " A " + op2 + " " + op2 + " 0 0 0 " + (pos.x + length / 2 - black - op2) + " " + (pos.y - thick / 2) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<text x=\"" + (pos.x + length / 2 - 2 * black - smallerBar) + "\" y=\"" + (pos.y - thick / 2 - op2) + "\" font-size=\"3\" font-family=\"Arial\" text-anchor=\"" + textAnchor + "\" fill=\"#959595\" dominant-baseline=\"middle\" transform=\"rotate(" + textAngle + "," + (pos.x + length / 2 - 2 * black - smallerBar) + "," + (pos.y - thick / 2 - op2) + ")\">" + dimension + "</text>";
            }
            else
            {
                svg += "<rect x=\"" + (pos.x - length / 2 + black) + "\" y=\"" + (pos.y - thick / 2 - op2) + "\" width=\"" + smallerBar + "\" height=\"" + op2 + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<rect x=\"" + (pos.x + length / 2 - black - smallerBar) + "\" y=\"" + (pos.y - thick / 2 - op1) + "\" width=\"" + smallerBar + "\" height=\"" + op1 + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<path d=\"M " + (pos.x - length / 2 + black + op2) + " " + (pos.y - thick / 2) + " A " + op2 + " " + op2 + " 0 0 0 " + (pos.x - length / 2 + black + smallerBar) + " " + (pos.y - thick / 2 - op2) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<path d=\"M " + (pos.x + length / 2 - black - smallerBar) + " " + (pos.y - thick / 2 - op1) + " A " + op1 + " " + op1 + " 0 0 0 " + (pos.x + length / 2 - black - op1) + " " + (pos.y - thick / 2) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<text x=\"" + (pos.x - length / 2 + 2 * black + smallerBar) + "\" y=\"" + (pos.y - thick / 2 - op2) + "\" font-size=\"3\" font-family=\"Arial\" text-anchor=\"" + textAnchor + "\" fill=\"#959595\" dominant-baseline=\"middle\" transform=\"rotate(" + textAngle + "," + (pos.x - length / 2 + 2 * black + smallerBar) + "," + (pos.y - thick / 2 - op2) + ")\">" + dimension + "</text>";
            }
            svg += "</g>";
            return svg;
        }

        /// <summary>
        /// The leaf slides into a pocket next to the opening. A white rectangle covers a band one
        /// length long at 40% of the wall thickness beside the opening, and three lines outline the
        /// pocket. The leaf, 20% thick, runs from 0.2L to 1.2L past the center on the pocket side,
        /// so it overlaps both opening and pocket. reverse puts the pocket on the positive-x side.
        /// </summary>
        string DoorGalandage(float x, float y, float length, float height, float thick, bool reverse, float angle, string colorHexa)
        {
            Vector2 pos = WorldToPlan(x, y);
            float angleInPlan = angle;
            string dimension = Mathf.RoundToInt(length * planScale / 2836 * 100) + "x" + Mathf.RoundToInt(height * 100);
            float textAngle = 0;
            string textAnchor = "middle";
            // Labels on doors turned between 90° and 270° get an extra 180° rotation.
            if (angleInPlan >= 90 && angleInPlan < 270)
            {
                textAngle += 180;
            }
            string svg = "";
            svg += "<g transform=\"rotate(" + angleInPlan + " " + pos.x + " " + pos.y + ")\">";
            if (reverse)
            {
                svg += "<rect x=\"" + (pos.x + length / 2) + "\" y=\"" + (pos.y - thick / 2 * 0.4f) + "\" width=\"" + length + "\" height=\"" + (thick * 0.4f) + "\" fill=\"#ffffff\" stroke=\"none\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<line x1=\"" + (pos.x + length * 1.5f) + "\" y1=\"" + (pos.y - thick / 2 * 0.4f) + "\" x2=\"" + (pos.x + length * 0.5f) + "\" y2=\"" + (pos.y - thick / 2 * 0.4f) + "\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<line x1=\"" + (pos.x + length * 1.5f) + "\" y1=\"" + (pos.y + thick / 2 * 0.4f) + "\" x2=\"" + (pos.x + length * 0.5f) + "\" y2=\"" + (pos.y + thick / 2 * 0.4f) + "\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<line x1=\"" + (pos.x + length * 1.5f) + "\" y1=\"" + (pos.y - thick / 2 * 0.4f) + "\" x2=\"" + (pos.x + length * 1.5f) + "\" y2=\"" + (pos.y + thick / 2 * 0.4f) + "\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<rect x=\"" + (pos.x + length * 0.2f) + "\" y=\"" + (pos.y - thick * 0.1f) + "\" width=\"" + length + "\" height=\"" + (thick * 0.2f) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<text x=\"" + (pos.x + length * 0.35f) + "\" y=\"" + (pos.y - thick / 2 - 0.2f) + "\" font-size=\"3\" font-family=\"Arial\" text-anchor=\"" + textAnchor + "\" fill=\"#959595\" dominant-baseline=\"middle\" transform=\"rotate(" + textAngle + "," + (pos.x + length * 0.35f) + "," + (pos.y - thick / 2 - 0.2f) + ")\">" + dimension + "</text>";
            }
            else
            {
                svg += "<rect x=\"" + (pos.x - length * 1.5f) + "\" y=\"" + (pos.y - thick / 2 * 0.4f) + "\" width=\"" + length + "\" height=\"" + (thick * 0.4f) + "\" fill=\"#ffffff\" stroke=\"none\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<line x1=\"" + (pos.x - length * 1.5f) + "\" y1=\"" + (pos.y - thick / 2 * 0.4f) + "\" x2=\"" + (pos.x - length * 0.5f) + "\" y2=\"" + (pos.y - thick / 2 * 0.4f) + "\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<line x1=\"" + (pos.x - length * 1.5f) + "\" y1=\"" + (pos.y + thick / 2 * 0.4f) + "\" x2=\"" + (pos.x - length * 0.5f) + "\" y2=\"" + (pos.y + thick / 2 * 0.4f) + "\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<line x1=\"" + (pos.x - length * 1.5f) + "\" y1=\"" + (pos.y - thick / 2 * 0.4f) + "\" x2=\"" + (pos.x - length * 1.5f) + "\" y2=\"" + (pos.y + thick / 2 * 0.4f) + "\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<rect x=\"" + (pos.x - length * 1.2f) + "\" y=\"" + (pos.y - thick * 0.1f) + "\" width=\"" + length + "\" height=\"" + (thick * 0.2f) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<text x=\"" + (pos.x - length * 0.35f) + "\" y=\"" + (pos.y - thick / 2 - 0.2f) + "\" font-size=\"3\" font-family=\"Arial\" text-anchor=\"" + textAnchor + "\" fill=\"#959595\" dominant-baseline=\"middle\" transform=\"rotate(" + textAngle + "," + (pos.x - length * 0.35f) + "," + (pos.y - thick / 2 - 0.2f) + ")\">" + dimension + "</text>";
            }
            svg += "</g>";
            return svg;
        }

        /// <summary>
        /// Draws a dashed rail 2.1 lengths long and a solid leaf 1.1 lengths long, set just outside
        /// the face of the wall. Without reverse the rail spans −1.5L..0.6L from the center. With
        /// reverse it is mirrored to −0.6L..1.5L, and the leaf is mirrored with it.
        /// </summary>
        string DoorSliding(float x, float y, float length, float height, float thick, bool reverse, float angle, string colorHexa)
        {
            Vector2 pos = WorldToPlan(x, y);
            float angleInPlan = angle;
            float smallerBar = 1.5f;
            string dimension = Mathf.RoundToInt(length * planScale / 2836 * 100) + "x" + Mathf.RoundToInt(height * 100);
            float textAngle = 0;
            string textAnchor = "middle";
            if (angleInPlan >= 90 && angleInPlan < 270)
            {
                textAngle += 180;
            }
            string svg = "";
            svg += "<g transform=\"rotate(" + angleInPlan + " " + pos.x + " " + pos.y + ")\">";
            if (reverse)
            {
                svg += "<rect x=\"" + (pos.x + length * 1.5f - length * 2.1f) + "\" y=\"" + (pos.y - thick * 0.5f - smallerBar - 0.8f - 0.4f) + "\" width=\"" + (length * 2.1f) + "\" height=\"" + (smallerBar + 0.8f) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-dasharray=\"2 1\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<rect x=\"" + (pos.x + length * 1.5f - length * 1.1f - 0.4f) + "\" y=\"" + (pos.y - thick * 0.5f - smallerBar - 0.8f) + "\" width=\"" + (length * 1.1f) + "\" height=\"" + (smallerBar) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<text x=\"" + (pos.x + length * 0.6f) + "\" y=\"" + (pos.y - thick / 2 - smallerBar * 3) + "\" font-size=\"3\" font-family=\"Arial\" text-anchor=\"" + textAnchor + "\" fill=\"#959595\" dominant-baseline=\"middle\" transform=\"rotate(" + textAngle + "," + (pos.x + length * 0.6f) + "," + (pos.y - thick / 2 - smallerBar * 3) + ")\">" + dimension + "</text>";
            }
            else
            {
                svg += "<rect x=\"" + (pos.x - length * 1.5f) + "\" y=\"" + (pos.y - thick * 0.5f - smallerBar - 0.8f - 0.4f) + "\" width=\"" + (length * 2.1f) + "\" height=\"" + (smallerBar + 0.8f) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-dasharray=\"2 1\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<rect x=\"" + (pos.x - length * 1.5f + 0.4f) + "\" y=\"" + (pos.y - thick * 0.5f - smallerBar - 0.8f) + "\" width=\"" + (length * 1.1f) + "\" height=\"" + (smallerBar) + "\" fill=\"none\" stroke=\"" + colorHexa + "\" stroke-width=\"" + strokeWidth + "\"/>";
                svg += "<text x=\"" + (pos.x - length * 0.6f) + "\" y=\"" + (pos.y - thick / 2 - smallerBar * 3) + "\" font-size=\"3\" font-family=\"Arial\" text-anchor=\"" + textAnchor + "\" fill=\"#959595\" dominant-baseline=\"middle\" transform=\"rotate(" + textAngle + "," + (pos.x - length * 0.6f) + "," + (pos.y - thick / 2 - smallerBar * 3) + ")\">" + dimension + "</text>";
            }
            svg += "</g>";
            return svg;
        }

        /// <summary>
        /// Fields read from options: [1] the label at the right end, [2] and [3] the top label, [4]
        /// the part count with its last character dropped, [5] to [4 + n] the part widths in
        /// centimetres, and [5 + n] "fr" or another value for the sash style. options therefore
        /// needs at least 6 + n entries.
        /// </summary>
        string Window(float x, float y, float length, float thick, float angle, string[] options)
        {
            Vector2 pos = WorldToPlan(x, y);
            // wt, 16% of the wall thickness, is the depth of the frame strip along the positive-y
            // face that holds the sashes. bh, 61%, is the depth of the dashed band drawn outside
            // that face.
            float wt = thick * 0.16f;

            // Draws a sliding sash as two end blocks and a connecting line. Even-indexed sashes
            // sit in the outer half of the frame strip and odd ones in the inner half, so
            // neighbouring sashes lie on separate tracks. Every sash after the first is pulled
            // back by wt / 4 so that it overlaps the previous one.
            string String_Coulissant(int pIndex, float pStart, float pSize)
            {
                // sx and sw are the frame's inner span, wt × 0.3 in from each end. pStart and
                // pSize are fractions of this span.
                float sx = pos.x - (length * 0.5f) + (wt * 0.3f);
                float sw = length - (wt * 0.6f);
                float of = (pIndex == 0) ? 0 : wt * 0.25f;
                string result = "";

                if (pIndex % 2 == 0)
                {
                    result += "<rect x=\"" + (sx + sw * pStart - of) + "\" y=\"" + (pos.y + thick * 0.5f - wt) + "\" width=\"" + (wt) + "\" height=\"" + (wt * 0.5f) + "\" fill=\"none\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";
                    result += "<rect x=\"" + (sx + sw * pStart - of + sw * pSize - wt * 0.75f) + "\" y=\"" + (pos.y + thick * 0.5f - wt) + "\" width=\"" + (wt) + "\" height=\"" + (wt * 0.5f) + "\" fill=\"none\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";
                    result += "<line x1=\"" + (sx + sw * pStart - of + wt) + "\" x2=\"" + (sx + sw * pStart - of + sw * pSize - wt * 0.75f) + "\" y1=\"" + (pos.y + thick * 0.5f - wt * 0.75f) + "\" y2=\"" + (pos.y + thick * 0.5f - wt * 0.75f) + "\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";
                }
                else
                {
                    result += "<rect x=\"" + (sx + sw * pStart - of) + "\" y=\"" + (pos.y + thick * 0.5f - wt * 0.5f) + "\" width=\"" + (wt) + "\" height=\"" + (wt * 0.5f) + "\" fill=\"none\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";
                    result += "<rect x=\"" + (sx + sw * pStart - of + sw * pSize - wt * 0.75f) + "\" y=\"" + (pos.y + thick * 0.5f - wt * 0.5f) + "\" width=\"" + (wt) + "\" height=\"" + (wt * 0.5f) + "\" fill=\"none\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";
                    result += "<line x1=\"" + (sx + sw * pStart - of + wt) + "\" x2=\"" + (sx + sw * pStart - of + sw * pSize - wt * 0.75f) + "\" y1=\"" + (pos.y + thick * 0.5f - wt * 0.25f) + "\" y2=\"" + (pos.y + thick * 0.5f - wt * 0.25f) + "\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";

                }


                return result;
            }

            // Draws a casement sash on a single track: end blocks wt × 0.75 wide over the full
            // strip depth, with a line through the middle.
            string String_Francaise(float pStart, float pSize)
            {
                float sx = pos.x - (length * 0.5f) + (wt * 0.3f);
                float sw = length - (wt * 0.6f);
                string result = "";

                result += "<rect x=\"" + (sx + sw * pStart) + "\" y=\"" + (pos.y + thick * 0.5f - wt) + "\" width=\"" + (wt * 0.75f) + "\" height=\"" + (wt) + "\" fill=\"none\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";
                result += "<rect x=\"" + (sx + sw * pStart + (sw * pSize) - wt * 0.75f) + "\" y=\"" + (pos.y + thick * 0.5f - wt) + "\" width=\"" + (wt * 0.75f) + "\" height=\"" + (wt) + "\" fill=\"none\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";
                result += "<line x1=\"" + (sx + sw * pStart + wt * 0.75f) + "\" x2=\"" + (sx + sw * pStart + (sw * pSize) - (wt * 0.75f)) + "\" y1=\"" + (pos.y + thick * 0.5f - wt * 0.5f) + "\" y2=\"" + (pos.y + thick * 0.5f - wt * 0.5f) + "\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";

                return result;
            }

            float bh = thick * 0.61f;
            float angleInPlan = angle - 90;
            // If field [2] is "All", the top label reads "All. " followed by field [3]. Otherwise
            // it reads "Seuil", field [3] and "cm". The other bottom label is always "VRE".
            string codeBinder = options[2] == "All" ? ("All. " + options[3]) : ("Seuil " + options[3] + "cm");
            string codePlan_Left = options[1];
            string codePlan_Right = "VRE";
            float textAngle = 0;
            string textAnchor = "middle";
            if (angleInPlan >= 90 && angleInPlan < 270)
            {
                textAngle += 180;
            }
            string svg = "";
            svg += "<g transform=\"rotate(" + angleInPlan + " " + pos.x + " " + pos.y + ")\">";
            svg += "<rect x=\"" + (pos.x - length * 0.5f) + "\" y=\"" + (pos.y - thick * 0.5f) + "\" width=\"" + (length) + "\" height=\"" + (thick) + "\" fill=\"none\" stroke=\"#959595\" stroke-width=\"" + strokeWidth + "\"/>";
            svg += "<rect x=\"" + (pos.x - length * 0.5f) + "\" y=\"" + (pos.y + thick * 0.5f - wt) + "\" width=\"" + (length) + "\" height=\"" + (wt) + "\" fill=\"none\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";
            svg += "<rect x=\"" + (pos.x - length * 0.5f - wt) + "\" y=\"" + (pos.y + thick * 0.5f) + "\" width=\"" + (length + wt * 2) + "\" height=\"" + (bh) + "\" fill=\"none\" stroke=\"#959595\" stroke-dasharray=\"2 1\" stroke-width=\"" + strokeWidth + "\"/>";
            svg += "<line x1=\"" + (pos.x - length * 0.5f + wt * 0.3f) + "\" x2=\"" + (pos.x - length * 0.5f + wt * 0.3f) + "\" y1=\"" + (pos.y + thick * 0.5f - wt) + "\" y2=\"" + (pos.y + thick * 0.5f) + "\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";
            svg += "<line x1=\"" + (pos.x + length * 0.5f - wt * 0.3f) + "\" x2=\"" + (pos.x + length * 0.5f - wt * 0.3f) + "\" y1=\"" + (pos.y + thick * 0.5f - wt) + "\" y2=\"" + (pos.y + thick * 0.5f) + "\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";
            // The last character of field [4] is dropped before parsing, so "2V" gives 2 parts.
            // Any text that does not end in an integer followed by one character makes int.Parse
            // throw.
            int numParts = int.Parse(options[4].Substring(0, options[4].Length - 1));
            bool isVEC_FR = options[5 + numParts] == "fr";
            float size = 0;
            for (int i = 0; i < numParts; i++)
            {
                // The scale factor appears in every _size and in size, so it cancels in _size /
                // size: each part's share depends only on its centimetre value. For example, parts
                // of 60 and 90 give shares of 0.4 and 0.6, starting at 0 and 0.4.
                size += (int.Parse(options[5 + i]) / 100f) * 2836f / planScale;
            }

            float start = 0;
            for (int i = 0; i < numParts; i++)
            {
                float _size = (int.Parse(options[5 + i]) / 100f) * 2836f / planScale;
                if (isVEC_FR)
                {
                    svg += String_Francaise(start, _size / size);
                }
                else
                {
                    svg += String_Coulissant(i, start, _size / size);
                }
                start += _size / size;
            }

            // Three grey labels are placed: the top label 8 units in from the left end on the
            // inner face, field [1] at the right end below the frame, and VRE inside the dashed
            // band near the left end.
            float offsetY = 2;
            svg += "<text x=\"" + (pos.x - length * 0.5f + 8) + "\" y=\"" + (pos.y - thick / 2 + offsetY) + "\" font-size=\"3\" font-family=\"Arial\" text-anchor=\"" + textAnchor + "\" fill=\"#959595\" dominant-baseline=\"middle\" transform=\"rotate(" + textAngle + "," + (pos.x - length * 0.5f + 8) + "," + (pos.y - thick / 2 + offsetY) + ")\">" + codeBinder + "</text>";
            svg += "<text x=\"" + (pos.x + length * 0.5f) + "\" y=\"" + (pos.y + thick / 2 + offsetY) + "\" font-size=\"3\" font-family=\"Arial\" text-anchor=\"" + textAnchor + "\" fill=\"#959595\" dominant-baseline=\"middle\" transform=\"rotate(" + textAngle + "," + (pos.x + length * 0.5f) + "," + (pos.y + thick / 2 + offsetY) + ")\">" + codePlan_Left + "</text>";
            svg += "<text x=\"" + (pos.x - length * 0.45f) + "\" y=\"" + (pos.y + thick / 2 + bh - offsetY) + "\" font-size=\"3\" font-family=\"Arial\" text-anchor=\"" + textAnchor + "\" fill=\"#959595\" dominant-baseline=\"middle\" transform=\"rotate(" + textAngle + "," + (pos.x - length * 0.45f) + "," + (pos.y + thick / 2 + bh - offsetY) + ")\">" + codePlan_Right + "</text>";
            svg += "</g>";
            return svg;
        }

        /// <summary>
        /// Stretches the stored toilet symbol to size s relative to its reference size and centers
        /// it across its width at the object. The top of the symbol is anchored at the object's y.
        /// A negative x or z scale mirrors it through Mathf.Sign. Replacing 000000 recolours the
        /// symbol's black in the current modification colour. For example, s.x 18.48 gives a ratio
        /// of 2 and a shift of 9.24.
        /// </summary>
        string WCStandard(float x, float y, float a, Vector2 s, Vector3 oScale)
        {
            Vector2 pos = WorldToPlan(x, y);
            Vector2 referenceSize = new Vector2(9.24f, 15.96f);
            float svgRatio = s.x / referenceSize.x;
            string svg = "";
            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + (pos.x - referenceSize.x * svgRatio / 2) + " " + pos.y + ")"
            + " scale(" + (svgRatio * Mathf.Sign(oScale.x)) + " " + ((s.y / referenceSize.y) * Mathf.Sign(oScale.z)) + ")\">"
            + DiagramPlan.WCStandard.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Same stretching and centering as WCStandard, with the reference size of the suspended
        /// toilet symbol.
        /// </summary>
        string WCSuspended(float x, float y, float a, Vector2 s, Vector3 oScale)
        {
            Vector2 pos = WorldToPlan(x, y);
            Vector2 referenceSize = new Vector2(13.38f, 14.19f);
            float svgRatio = s.x / referenceSize.x;
            string svg = "";
            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + (pos.x - referenceSize.x * svgRatio / 2) + " " + pos.y + ")" + " scale(" + (svgRatio * Mathf.Sign(oScale.x)) + " " + ((s.y / referenceSize.y) * Mathf.Sign(oScale.z)) + ")\">"
            + DiagramPlan.WCSuspended.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Unlike the toilets, the symbol's origin is placed on the object position without
        /// centering, then stretched per axis by s over the reference size and mirrored by the
        /// scale signs.
        /// </summary>
        string Vasque(float x, float y, float a, Vector2 s, Vector3 oScale)
        {
            Vector2 pos = WorldToPlan(x, y);
            Vector2 referenceSize = new Vector2(18.24f, 11.791f);
            string svg = "";
            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + pos.x + " " + pos.y + ")" + " scale(" + ((s.x / referenceSize.x) * Mathf.Sign(oScale.x)) + " " + ((s.y / referenceSize.y) * Mathf.Sign(oScale.z)) + ")\">"
            + DiagramPlan.Vasque.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Same uncentered stretch as Vasque, with the bathtub reference size.
        /// </summary>
        string Baignoire(float x, float y, float a, Vector2 s, Vector3 oScale)
        {
            Vector2 pos = WorldToPlan(x, y);
            Vector2 referenceSize = new Vector2(15.959f, 31.11f);
            string svg = "";
            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + pos.x + " " + pos.y + ")" + " scale(" + ((s.x / referenceSize.x) * Mathf.Sign(oScale.x)) + " " + ((s.y / referenceSize.y) * Mathf.Sign(oScale.z)) + ")\">"
            + DiagramPlan.Baignoire.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Same uncentered stretch as Vasque, with the shower reference size.
        /// </summary>
        string Douche(float x, float y, float a, Vector2 s, Vector3 oScale)
        {
            Vector2 pos = WorldToPlan(x, y);
            Vector2 referenceSize = new Vector2(20.27f, 20.299f);
            string svg = "";
            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + pos.x + " " + pos.y + ")" + " scale(" + ((s.x / referenceSize.x) * Mathf.Sign(oScale.x)) + " " + ((s.y / referenceSize.y) * Mathf.Sign(oScale.z)) + ")\">"
            + DiagramPlan.Douche.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Same uncentered stretch as Vasque, with the hand-basin reference size.
        /// </summary>
        string LaveMains(float x, float y, float a, Vector2 s, Vector3 oScale)
        {
            Vector2 pos = WorldToPlan(x, y);
            Vector2 referenceSize = new Vector2(14.281f, 9.84f);
            string svg = "";
            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + pos.x + " " + pos.y + ")" + " scale(" + ((s.x / referenceSize.x) * Mathf.Sign(oScale.x)) + " " + ((s.y / referenceSize.y) * Mathf.Sign(oScale.z)) + ")\">"
            + DiagramPlan.LaveMains.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Draws the given plumbing symbol d at a fixed ×1.7, whatever the plan scale or object
        /// size. It is centered across its width by 5.975 × 1.7 / 2 ≈ 5.08 and recoloured with
        /// currentColor.
        /// </summary>
        string AttentePlomberie(float x, float y, float a, string d, Vector3 oScale)
        {
            Vector2 pos = WorldToPlan(x, y);
            Vector2 referenceSize = new Vector2(5.975f, 8.21f);
            string svg = "";
            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + (pos.x - referenceSize.x * 1.7f / 2) + " " + pos.y + ")" + " scale(" + (1.7 * Mathf.Sign(oScale.x)) + " " + (1.7 * Mathf.Sign(oScale.z)) + ")\">"
            + d.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Draws the DiagramPlan.AlimentationVRE symbol at a fixed ×1.7 and shifted left by a fixed
        /// 11.4155. Unlike the other symbols it is inserted without the colour replacement.
        /// </summary>
        string AlimentationVRE(float x, float y, float a, Vector3 oScale)
        {
            Vector2 pos = WorldToPlan(x, y);
            string svg = "";
            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + (pos.x - 11.415501f) + " " + pos.y + ")"
            + " scale(" + (1.7 * Mathf.Sign(oScale.x)) + " " + (1.7 * Mathf.Sign(oScale.z)) + ")\">"
            + DiagramPlan.AlimentationVRE
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Stretched like Radiateur. The centering shift is 16.26 × 1.4 / 2 ≈ 11.38, based on the
        /// reference width and not on s.
        /// </summary>
        string SecheServiette(float x, float y, float a, Vector2 s, Vector3 oScale)
        {
            Vector2 pos = WorldToPlan(x, y);
            Vector2 referenceSize = new Vector2(16.26f, 3.51f);
            string svg = "";
            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + (pos.x - referenceSize.x * 1.4f / 2) + " " + pos.y + ")" + " scale(" + ((s.x / referenceSize.x) * Mathf.Sign(oScale.x)) + " " + ((s.y / referenceSize.y) * Mathf.Sign(oScale.z)) + ")\">"
            + DiagramPlan.SecheServiette.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Same uncentered stretch as Vasque, with the radiator reference size.
        /// </summary>
        string Radiateur(float x, float y, float a, Vector2 s, Vector3 oScale)
        {
            Vector2 pos = WorldToPlan(x, y);
            Vector2 referenceSize = new Vector2(16.26f, 3.51f);
            string svg = "";
            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + pos.x + " " + pos.y + ")" + " scale(" + ((s.x / referenceSize.x) * Mathf.Sign(oScale.x)) + " " + ((s.y / referenceSize.y) * Mathf.Sign(oScale.z)) + ")\">"
            + DiagramPlan.Radiateur.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Draws a wall light symbol at a fixed ×1.4, rotated by the object's yaw minus 90 and
        /// shifted by 9.703401 × n / 2 on both axes, so one element moves about 4.85 up and left.
        /// </summary>
        string Applique(float x, float y, float a, string d, Vector3 oScale, int elem_number = 1, bool yToo = false)
        {
            Vector2 pos = WorldToPlan(x, y);
            string svg = "";

            svg += "<g transform=\"rotate(" + (a - 90f) + " " + pos.x + " " + pos.y + ")"
            + " translate(" + (pos.x - 9.703401f * elem_number / 2) + " " + (pos.y - 9.703401f * elem_number / 2) + ")" + " scale(" + (1.4 * Mathf.Sign(oScale.x)) + " " + (1.4 * Mathf.Sign(oScale.z)) + ")\">"
            + d.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Same fixed ×1.4 scale and two-axis shift as Applique, but rotated by the object's yaw
        /// itself.
        /// </summary>
        string Plafonier(float x, float y, float a, string d, Vector3 oScale, int elem_number = 1, bool yToo = false)
        {
            Vector2 pos = WorldToPlan(x, y);
            string svg = "";

            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + (pos.x - 9.703401f * elem_number / 2) + " " + (pos.y - 9.703401f * elem_number / 2) + ")" + " scale(" + (1.4 * Mathf.Sign(oScale.x)) + " " + (1.4 * Mathf.Sign(oScale.z)) + ")\">"
            + d.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// Draws an electrical symbol at a fixed ×1.4. It is shifted only along x, by 7.6034 per
        /// element over two, so that multi-element blocks stay centered on the object.
        /// </summary>
        string DiagramElectric(float x, float y, float a, string d, Vector3 oScale, int elem_number = 1)
        {
            Vector2 pos = WorldToPlan(x, y);
            string svg = "";

            svg += "<g transform=\"rotate(" + a + " " + pos.x + " " + pos.y + ")"
            + " translate(" + (pos.x - 7.6034f * elem_number / 2) + " " + pos.y + ")" + " scale(" + (1.4 * Mathf.Sign(oScale.x)) + " " + (1.4 * Mathf.Sign(oScale.z)) + ")\">"
            + d.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor))
            + "</g>";
            return svg;
        }

        /// <summary>
        /// A marker with number 0 produces nothing. Markers in a group are spread around x: t =
        /// (total − 1) × 5 and cx = x − t + index × 10, so a group of three lands at −10, 0 and
        /// +10. The 9999 sentinel puts the circle 7 above the point; any other angle puts it on the
        /// point. The final Replace colours both the circle and the digit.
        /// </summary>
        string ModifNUmber(float x, float y, int i, Color c, int index, int total, int angle, float width)
        {
            if (i == 0)
                return "";
            int r = 5;
            int num = total - 1;
            int t = (num * r);
            Vector2 pos = new Vector2(x, y);
            string svg = "<g id=\"modif_" + i + "\">" + "<circle ";
            //not vertical wall (-45° to 45°)
            if (angle == 9999)
            {
                svg += "cx=\"" + (pos.x - t + index * 2 * r) + "\" ";
                svg += "cy=\"" + (pos.y - 7) + "\" ";
                svg += "fill=\"none\" stroke=\"#000000\" ";
                svg += "r=\"" + r + "\"/>";

                svg += "<text ";
                svg += "x=\"" + (pos.x - t + index * 2 * r) + "\" ";
                svg += "y=\"" + (pos.y - 5) + "\" ";
                svg += "dy=\".31em\" ";
                svg += "font-size=\"6\" ";
                svg += "font-family=\"Arial\" ";
                svg += "font-weight=\"bold\" ";
                svg += "text-anchor=\"middle\" ";
                svg += "fill=\"#000000\">" + i + "</text></g>";
            }
            //vertical walls
            else
            {
                svg += "cx=\"" + (pos.x - t + index * 2 * r) + "\" ";
                svg += "cy=\"" + pos.y + "\" ";
                svg += "fill=\"none\" stroke=\"#000000\" ";
                svg += "r=\"" + r + "\"/>";

                svg += "<text ";
                svg += "x=\"" + (pos.x - t + index * 2 * r) + "\" ";
                svg += "y=\"" + (pos.y + 2) + "\" ";
                svg += "dy=\".31em\" ";
                svg += "font-size=\"6\" ";
                svg += "font-family=\"Arial\" ";
                svg += "font-weight=\"bold\" ";
                svg += "text-anchor=\"middle\" ";
                svg += "fill=\"#000000\">" + i + "</text></g>";
            }

            // The template uses 000000 for both stroke and text fill, so a single Replace
            // recolours the whole marker with the colour of its modification.
            return svg.Replace("000000", ColorUtility.ToHtmlStringRGB(c));
        }

        /// <summary>
        /// First pushes angled markers off their symbol, then moves apart markers that are too
        /// close, then emits them in list order. angle is cast to int here, and the 9999 sentinel
        /// survives the cast.
        /// </summary>
        string DrawModifNumber()
        {
            string svg = "";
            CalculateOffsetAngle();
            ReplaceNumber();
            for (int i = 0; i < modificationNumberList.Count; i++)
            {
                ModificationNumber modif = modificationNumberList[i];
                svg += ModifNUmber(modif.plan_x, modif.plan_y, modif.number, modif.color, modif.group_index, modif.group_total, (int)modif.angle, modif.width);
            }
            return svg;
        }

        /// <summary>
        /// Each marker with a real angle is moved width + 10 units in a direction set by its 90°
        /// sector, between −360 and 360. For example, angle 90 with width 9 gives plan_x −= 19, and
        /// angle 0 with width 6 gives plan_y += 16. Angles of 360 or more, or below −360, are not
        /// moved. Assigning through the list indexer only compiles because ModificationNumber is a
        /// reference type.
        /// </summary>
        void CalculateOffsetAngle()
        {
            for (int i = 0; i < modificationNumberList.Count; i++)
            {
                if (modificationNumberList[i].angle != 9999)
                {
                    if (modificationNumberList[i].angle < -270 && modificationNumberList[i].angle >= -360)
                        modificationNumberList[i].plan_x -= modificationNumberList[i].width + 10;
                    if (modificationNumberList[i].angle < -180 && modificationNumberList[i].angle >= -270)
                        modificationNumberList[i].plan_y -= modificationNumberList[i].width + 10;
                    if (modificationNumberList[i].angle < -90 && modificationNumberList[i].angle >= -180)
                        modificationNumberList[i].plan_x += modificationNumberList[i].width + 10;
                    if (modificationNumberList[i].angle < 0 && modificationNumberList[i].angle >= -90)
                        modificationNumberList[i].plan_y += modificationNumberList[i].width + 10;
                    if (modificationNumberList[i].angle >= 0 && modificationNumberList[i].angle < 90)
                        modificationNumberList[i].plan_y += modificationNumberList[i].width + 10;
                    if (modificationNumberList[i].angle >= 90 && modificationNumberList[i].angle < 180)
                        modificationNumberList[i].plan_x -= modificationNumberList[i].width + 10;
                    if (modificationNumberList[i].angle >= 180 && modificationNumberList[i].angle < 270)
                        modificationNumberList[i].plan_y -= modificationNumberList[i].width + 10;
                    if (modificationNumberList[i].angle >= 270 && modificationNumberList[i].angle < 360)
                        modificationNumberList[i].plan_x += modificationNumberList[i].width + 10;
                }
            }
        }
        /// <summary>
        /// While any pair of markers is closer than 10, each later marker of a close pair is moved
        /// right by 11 − d, and the whole pass runs again. Three markers of one group at the same
        /// point end up at plan_x 0, 11 and 22. After the group offsets in ModifNUmber, their
        /// circles are at −10, 11 and 32.
        /// </summary>
        void ReplaceNumber()
        {
            bool go = CheckIfNumberTooClose();
            if (go)
            {
                for (int i = 0; i < modificationNumberList.Count - 1; i++)
                {
                    for (int j = i + 1; j < modificationNumberList.Count; j++)
                    {
                        Vector2 orientation1 = new Vector2(modificationNumberList[i].plan_x, modificationNumberList[i].plan_y);
                        Vector2 orientation2 = new Vector2(modificationNumberList[j].plan_x, modificationNumberList[j].plan_y);
                        if (Vector2.Distance(orientation1, orientation2) < 10)
                        {
                            modificationNumberList[j].plan_x += 10 - (Vector2.Distance(orientation1, orientation2) - 1);
                        }
                    }
                }
                ReplaceNumber();
            }
        }

        /// <summary>
        /// Returns true at the first pair of markers less than 10 plan units apart. With fewer than
        /// two markers the loops do not run and the result is false.
        /// </summary>
        bool CheckIfNumberTooClose()
        {
            bool ret = false;
            for (int i = 0; i < modificationNumberList.Count - 1; i++)
            {
                for (int j = i + 1; j < modificationNumberList.Count; j++)
                {
                    Vector2 orientation1 = new Vector2(modificationNumberList[i].plan_x, modificationNumberList[i].plan_y);
                    Vector2 orientation2 = new Vector2(modificationNumberList[j].plan_x, modificationNumberList[j].plan_y);
                    ret = Vector2.Distance(orientation1, orientation2) < 10;
                    if (ret)
                    {
                        return ret;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Draws a small red circle of radius 1 at each marker's original world anchor, mapped
        /// again through WorldToPlan, so the angle and spacing offsets are not applied.
        /// </summary>
        string DrawPivot()
        {
            string svg = "";
            for (int i = 0; i < modificationNumberList.Count; i++)
            {
                ModificationNumber m = modificationNumberList[i];
                Vector2 pos = WorldToPlan(m.pos_x, m.pos_y);
                svg += "<circle ";
                svg += "cx=\"" + pos.x + "\" ";
                svg += "cy=\"" + pos.y + "\" ";
                svg += "fill=\"none\" stroke=\"#FF0000\" ";
                svg += "r=\"" + 1 + "\"/>";
            }
            return svg;
        }

        /// <summary>
        /// Draws bold Arial text. SecurityElement.Escape turns &amp;, &lt;, &gt;, quotes and
        /// apostrophes in names or addresses into entities, so the text cannot break the
        /// surrounding markup.
        /// </summary>
        string Text(float x, float y, float size, string anchor, string color, string text)
        {
            string svg = "<text ";
            svg += "x=\"" + x + "\" ";
            svg += "y=\"" + y + "\" ";
            svg += "font-size=\"" + size + "\" ";
            svg += "font-family=\"Arial\" ";
            svg += "font-weight=\"bold\" ";
            svg += "text-anchor=\"" + anchor + "\" ";
            svg += "fill=\"" + color + "\">" + System.Security.SecurityElement.Escape(text) + "</text>";
            return svg;
        }

        /// <summary>
        /// Maps each world vertex's x and z through WorldToPlan and writes them in order as one
        /// filled polygon without a stroke. vertices[0] is read first, so the list must not be
        /// empty.
        /// </summary>
        string Polygon(List<Vector3> vertices, string color)
        {
            string svg = "<polygon ";
            svg += "points=\"";
            Vector2 pos = WorldToPlan(vertices[0].x, vertices[0].z);
            svg += pos.x + "," + pos.y;
            for (int i = 1; i < vertices.Count; i++)
            {
                pos = WorldToPlan(vertices[i].x, vertices[i].z);
                svg += " " + pos.x + "," + pos.y;
            }
            svg += "\" fill=\"" + color + "\" />";
            return svg;
        }

        /// <summary>
        /// Same output as Polygon, but the points are used as given, in page coordinates, without
        /// the world-to-plan mapping.
        /// </summary>
        string Fill(List<Vector2> vertices, string color)
        {
            string svg = "<polygon ";
            svg += "points=\"";
            var pos = vertices[0];
            svg += pos.x + "," + pos.y;
            for (int i = 1; i < vertices.Count; i++)
            {
                pos = vertices[i];
                svg += " " + pos.x + "," + pos.y;
            }
            svg += "\" fill=\"" + color + "\" />";
            return svg;
        }

        /// <summary>
        /// The bytes are embedded as a base64 data URI, so the page needs no external files.
        /// preserveAspectRatio meet fits the whole image inside the box and keeps its proportions.
        /// </summary>
        string Image(byte[] img, int x, int y, int width, int height)
        {
            string data = "data:image/png;base64," + System.Convert.ToBase64String(img);
            return "<image "
            + "x=\"" + x + "\" "
            + "y=\"" + y + "\" "
            + "width=\"" + width + "\" "
            + "height=\"" + height + "\" "
            + "href=\"" + data + "\" preserveAspectRatio=\"xMidYMid meet\" />";
        }

        /// <summary>
        /// Returns a black line between the two mapped points, followed by a copy of it recoloured
        /// with currentColor. The copy comes later in the markup and is painted over the black one.
        /// </summary>
        string Link(Vector3 p1, Vector3 p2)
        {
            Vector2 pos = WorldToPlan(p1.x, p1.z);
            Vector2 linkpos = WorldToPlan(p2.x, p2.z);
            string svg = "";
            svg += "<line x1=\"" + pos.x + "\" x2=\"" + linkpos.x + "\" y1=\"" + pos.y + "\" y2=\"" + linkpos.y + "\" stroke=\"#000000\" stroke-width=\"" + strokeWidth + "\"/>";
            svg += svg.Replace("000000", ColorUtility.ToHtmlStringRGB(currentColor));
            return svg;
        }
    }
}
