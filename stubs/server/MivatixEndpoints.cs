// The stand-in for the DIVE PHP backend: MIVATIX/ scripts (category records, requests, program settings, options, global and per-category modifications).
using System.Globalization;
using System.Text.Json.Nodes;

namespace DiveServer
{
    public static class MivatixEndpoints
    {
        // Codes des catégories (TypeMIVATIX) = clés de MIVATIXList
        private static readonly string[] Keys = { "elec", "sol", "mur", "sdb", "plinthe", "cuisine", "porte", "plomberie", "cloison", "plafond", "couleur", "menuiserie" };

        // Table des modifications et champ du dossier, par code ; sol, mur (peinture) et plinthe sont rangés par label
        private static readonly Dictionary<int, (string Table, string Owner)> Tables = new Dictionary<int, (string, string)>
        {
            [0] = ("elec", "idMIVATIXElectrique"), [1] = ("sol", "mivatix_id"), [2] = ("mur", "mivatix_id"), [3] = ("sdb", "idMIVATIXSalledeau"),
            [4] = ("plinthe", "mivatix_id"), [6] = ("porte", "mivatix_id"), [7] = ("plomberie", "idMIVATIXPlomberie"), [8] = ("cloison", "mivatix_id"),
            [10] = ("couleur", "mivatix_id"), [11] = ("menuiserie", "mivatix_id")
        };

        private static readonly int[] ByLabel = { 1, 2, 4 };

        // data : id 0 (ou inconnu) insère et rend le nouvel id, sinon met à jour et rend "0"
        private static string Upsert(Req r, string table)
        {
            JsonObject data = r.Data();
            JsonObject record = r.Db.Find(table, Store.Int(data["id"]));
            if (Store.Int(data["id"]) == 0 || record == null)
            {
                return r.Db.Insert(table, data).ToString(CultureInfo.InvariantCulture);
            }
            foreach (KeyValuePair<string, JsonNode> field in data)
            {
                record[field.Key] = field.Value?.DeepClone();
            }
            r.Db.Save(table);
            return "0";
        }

        private static string Delete(Req r, string table) => r.Db.Delete(table, r.I("toDelete")) ? "1" : "0";

        private static JsonObject Category(Req r, int id, int code) =>
            code >= 0 && code < Keys.Length ? r.Db.Find("mivatix", id)?[Keys[code]] as JsonObject : null;

        private static string SetCategory(Req r, string field)
        {
            JsonObject data = r.Data();
            JsonObject category = Category(r, Store.Int(data["wantedId"]), Store.Int(data["wantedTable"]));
            if (category == null || data[field] == null)
            {
                return "0";
            }
            category[field] = data[field].DeepClone();
            r.Db.Save("mivatix");
            return "1";
        }

        // Envoi : catégorie à l'état 1, ses modifications en attente (0) aussi
        private static bool Send(Req r, int id, int code)
        {
            JsonObject category = Category(r, id, code);
            if (category == null)
            {
                return false;
            }
            category["state"] = 1;
            r.Db.Save("mivatix");
            if (Tables.TryGetValue(code, out (string Table, string Owner) modifications))
            {
                foreach (JsonObject row in r.Db.Where(modifications.Table, modifications.Owner, id).Where(m => Store.Int(m["state"]) == 0))
                {
                    row["state"] = 1;
                }
                r.Db.Save(modifications.Table);
            }
            return true;
        }

        private static JsonObject WithLabel(Req r, JsonObject row)
        {
            JsonObject result = (JsonObject)row.DeepClone();
            JsonObject label = r.Db.Find("label", Store.Int(row["label_id"]));
            JsonObject material = r.Db.Find("material", Store.Int(row["idMaterial"]));
            result["labelName"] = label?["name"]?.DeepClone() ?? "";
            result["surface"] = label?["surface"]?.DeepClone() ?? 0;
            result["price"] = material?["price"]?.DeepClone() ?? 0;
            return result;
        }

        // Peinture, plinthe, sol : champs de formulaire, une ligne par (dossier, label)
        private static string UpdateByLabel(Req r, string table)
        {
            string ownerKey = r.Form.Keys.FirstOrDefault(k => k.StartsWith("idMIVATIX", StringComparison.Ordinal)) ?? "mivatix_id";
            string labelKey = r.Form.Keys.FirstOrDefault(k => k.StartsWith("idLabel", StringComparison.Ordinal)) ?? "label_id";
            int owner = r.I(ownerKey);
            int label = r.I(labelKey);
            JsonObject row = r.Db.All(table).FirstOrDefault(m => Store.Int(m["mivatix_id"]) == owner && Store.Int(m["label_id"]) == label);
            bool isNew = row == null;
            row ??= new JsonObject { ["mivatix_id"] = owner, [ownerKey] = owner, ["label_id"] = label, ["comment"] = "" };
            row["idMaterial"] = r.I("idMaterial");
            if (r.Form.ContainsKey("base_surface"))
            {
                row["base_surface"] = r.F("base_surface");
            }
            row["modif_price"] = r.F("modif_price");
            row["emplacement"] = r.S("emplacement");
            row["state"] = 0;
            if (isNew)
            {
                return r.Db.Insert(table, row).ToString(CultureInfo.InvariantCulture);
            }
            r.Db.Save(table);
            return "0";
        }

        private static void Modifications(Dictionary<string, Func<Req, string>> h, int code, string get, string update, string delete)
        {
            (string table, string owner) = Tables[code];
            if (ByLabel.Contains(code))
            {
                h["MIVATIX/" + get] = r => Store.JsonList(r.Db.Where(table, owner, r.I("wantedId")).Select(m => WithLabel(r, m)));
                h["MIVATIX/" + update] = r => UpdateByLabel(r, table);
            }
            else
            {
                h["MIVATIX/" + get] = r => Store.JsonList(r.Db.Where(table, owner, r.I("wantedId")));
                h["MIVATIX/" + update] = r => Upsert(r, table);
            }
            h["MIVATIX/" + delete] = r => Delete(r, table);
        }

        public static void Map(Dictionary<string, Func<Req, string>> h)
        {
            h["MIVATIX/GetAllCurrentMIVATIX.php"] = r =>
            {
                JsonObject dossier = r.Db.First("dossier", "idAppartement", r.I("apt_id"));
                JsonObject mivatix = dossier == null ? null : (JsonObject)r.Db.Find("mivatix", Store.Int(dossier["mivatix_id"]))?.DeepClone();
                mivatix?.Remove("id");
                return Store.Json(mivatix);
            };
            h["MIVATIX/UpdateMIVATIXPrice.php"] = r => SetCategory(r, "price");
            h["MIVATIX/UpdateMIVATIXState.php"] = r => SetCategory(r, "state");
            h["MIVATIX/SendRequestMIVATIX2.php"] = r => r.Form.ContainsKey("id_switch") && Send(r, r.I("id"), r.I("id_switch")) ? "1" : "0";
            h["MIVATIX/SendRequestMIVATIXGroup.php"] = r =>
            {
                string[] ids = r.Form["ids[]"].ToArray();
                string[] codes = r.Form["ids_switch[]"].ToArray();
                int sent = 0;
                for (int i = 0; i < Math.Min(ids.Length, codes.Length); i++)
                {
                    sent += int.TryParse(ids[i], out int id) && int.TryParse(codes[i], out int code) && Send(r, id, code) ? 1 : 0;
                }
                return sent.ToString(CultureInfo.InvariantCulture);
            };

            h["MIVATIX/GetGlobalModifications.php"] = AppartementEndpoints.List("global_modification", "mivatix_id");
            h["MIVATIX/UpdateGlobalModification.php"] = r => Upsert(r, "global_modification");
            h["MIVATIX/DeleteGlobalModification.php"] = r => Delete(r, "global_modification");

            h["MIVATIX/ReadMIVATIXLimitations.php"] = AppartementEndpoints.One("mivatix_limitation", "idProgram");
            h["MIVATIX/ReadMIVATIXCatalogue.php"] = AppartementEndpoints.One("mivatix_catalogue", "idProgram");
            h["MIVATIX/ReadMIVATIXText.php"] = AppartementEndpoints.One("mivatix_text", "idProgram");
            h["MIVATIX/ReadMIVATIXPrices.php"] = AppartementEndpoints.One("mivatix_price", "idProgram");
            h["MIVATIX/ReadMIVATIXCloisonnementPrices.php"] = AppartementEndpoints.One("cloisonnement_price", "id_program");

            // Options du programme, communes (appart_id 0) ou propres à l'appartement
            h["MIVATIX/GetCustomTitle.php"] = r => Store.JsonList(r.Db.Where("custom_option", "program_id", r.I("program_id"))
                .Where(o => Store.Int(o["appart_id"]) == 0 || Store.Int(o["appart_id"]) == r.I("appart_id")));
            h["MIVATIX/GetCustomModifications.php"] = r => Store.JsonList(r.Db.Where("option_choice", "program_id", r.I("program_id"))
                .Where(o => Store.Int(o["appart_id"]) == r.I("appart_id")));
            h["MIVATIX/UpdateCustomModification.php"] = r => Upsert(r, "option_choice");
            h["MIVATIX/DeleteCustomModification.php"] = r => Delete(r, "option_choice");
            h["MIVATIX/SendCustomMail.php"] = r => r.Db.Event("custom_mail", new JsonObject
            {
                ["appart_id"] = r.I("id"),
                ["user_id"] = r.I("user_id"),
                ["options"] = string.Join("/", r.Db.Where("option_choice", "appart_id", r.I("id")).Where(o => Store.Int(o["user_id"]) == r.I("user_id")).Select(o => Store.Text(o["custom_id"])))
            }).ToString(CultureInfo.InvariantCulture);

            Modifications(h, 8, "GetCloison.php", "UpdateCloison.php", "DeleteCloison.php");
            Modifications(h, 6, "GetPorte.php", "UpdatePorte.php", "DeletePorte.php");
            Modifications(h, 10, "GetMobilier.php", "UpdateMobilier.php", "DeleteMobilier.php");
            Modifications(h, 0, "GetElectriqueModifications.php", "UpdateElectriqueModification3.php", "DeleteElectriqueModification.php");
            Modifications(h, 7, "GetPlomberieModifications.php", "UpdatePlomberieModification2.php", "DeletePlomberieModification.php");
            Modifications(h, 11, "GetMenuiserieModifications.php", "UpdateMenuiserieModification2.php", "DeleteMenuiserieModification.php");
            Modifications(h, 3, "GetSalledeauModifications.php", "UpdateSalledeauModification2.php", "DeleteSalledeauModification.php");
            Modifications(h, 2, "GetPeintureModifications.php", "UpdatePeintureModification3.php", "DeletePeintureModification.php");
            Modifications(h, 4, "GetPlintheModifications.php", "UpdatePlintheModification2.php", "DeletePlintheModification.php");
            Modifications(h, 1, "GetSolModifications.php", "UpdateSolModification.php", "DeleteSolModification.php");
        }
    }
}
