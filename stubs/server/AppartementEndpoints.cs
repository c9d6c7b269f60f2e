// The stand-in for the DIVE PHP backend: appartement/ scripts (apartment, program, building, configurations, groups, furniture, objects, labels, materials).
using System.Text.Json.Nodes;

namespace DiveServer
{
    public static class AppartementEndpoints
    {
        public static Func<Req, string> List(string table, string field, string key = "wantedId") => r => Store.JsonList(r.Db.Where(table, field, r.S(key)));

        public static Func<Req, string> One(string table, string field, string key = "wantedId") => r => Store.Json(r.Db.First(table, field, r.S(key)));

        public static void Map(Dictionary<string, Func<Req, string>> h)
        {
            h["appartement/BMReadAppartementidDB.php"] = List("appartement", "id");
            h["appartement/ReadBuilding.php"] = One("building", "id");
            h["appartement/ReadInterfaceAuthorisation.php"] = One("interface", "appartement_id", "appartement_id");
            h["appartement/BMReadConfigidDB.php"] = List("configuration", "idAppartement");
            h["appartement/BMReadGroupidDB.php"] = List("group", "idConfiguration");
            h["appartement/BMReadFurnitureidDB.php"] = List("furniture", "idConfiguration");
            h["appartement/GetObjectID.php"] = List("object", "id");
            h["appartement/ReadLabel.php"] = h["appartement/DReadLabel.php"] = List("label", "idConfiguration");
            h["appartement/ReadMaterialFamily.php"] = r => Store.JsonList(r.Db.All("material_family"));
            h["appartement/ReadMaterialFinish.php"] = r => Store.JsonList(r.Db.All("material_finish"));
            h["appartement/ReadMaterialMaterial.php"] = r => Store.JsonList(r.Db.All("material_material"));
            h["appartement/ReadMaterialType.php"] = r => Store.JsonList(r.Db.All("material_type"));

            // Programme avec ses phases et leurs prix imbriqués
            h["appartement/ReadProgam.php"] = r =>
            {
                JsonObject program = (JsonObject)r.Db.Find("program", r.I("wantedId"))?.DeepClone();
                if (program == null)
                {
                    return "null";
                }
                JsonArray phases = new JsonArray();
                foreach (JsonObject source in r.Db.Where("phase", "program_id", Store.Int(program["id"])))
                {
                    JsonObject phase = (JsonObject)source.DeepClone();
                    phase["prices"] = new JsonArray(r.Db.Where("phase_price", "family_phase_id", Store.Int(phase["id"])).Select(p => p.DeepClone()).ToArray());
                    phases.Add(phase);
                }
                program["phases"] = phases;
                return Store.Json(program);
            };
            // wantedId = ["12","34",""] : un matériau par id non vide, dans l'ordre demandé
            h["appartement/BMReadMaterialid.php"] = r =>
            {
                JsonArray ids;
                try
                {
                    ids = JsonNode.Parse(r.S("wantedId")) as JsonArray ?? new JsonArray();
                }
                catch (System.Text.Json.JsonException)
                {
                    ids = new JsonArray();
                }
                IEnumerable<JsonObject> materials = ids.Select(Store.Text).Where(id => id != "").Distinct()
                    .Select(id => r.Db.First("material", "id", id)).Where(m => m != null);
                return Store.JsonList(materials);
            };
            // Seule la surface du label est enregistrée
            h["appartement/UpdateLabelSurface.php"] = r =>
            {
                JsonObject data = r.Data();
                JsonObject label = r.Db.Find("label", Store.Int(data["id"]));
                if (label == null || data["surface"] == null)
                {
                    return "0";
                }
                label["surface"] = data["surface"].DeepClone();
                r.Db.Save("label");
                return "1";
            };
        }
    }
}
