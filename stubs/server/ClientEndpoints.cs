// The stand-in for the DIVE PHP backend: client/ scripts (login, CGV, statistics, folders, uploads, 360 renders) and the plans PDF.
using System.Globalization;
using System.Text.Json.Nodes;

namespace DiveServer
{
    public static class ClientEndpoints
    {
        private static readonly string[] Private = { "password", "password_set", "token", "token_limit", "token_used" };

        private static JsonObject User(JsonObject client)
        {
            JsonObject user = (JsonObject)client.DeepClone();
            foreach (string key in Private)
            {
                user.Remove(key);
            }
            return user;
        }

        private static JsonObject Client(Req r, string login) =>
            r.Db.All("client").FirstOrDefault(c => string.Equals(Store.Text(c["login"]), login.Trim(), StringComparison.OrdinalIgnoreCase));

        private static string Set(Req r, string table, params string[] fields)
        {
            JsonObject record = r.Db.Find(table, r.I("id"));
            if (record == null)
            {
                return "0";
            }
            foreach (string field in fields)
            {
                record[field] = r.I(field);
            }
            r.Db.Save(table);
            return "1";
        }

        private static string Log(Req r, string kind)
        {
            JsonObject row = new JsonObject();
            foreach (string key in r.Form.Keys)
            {
                row[key] = r.S(key);
            }
            return r.Db.Event(kind, row).ToString(CultureInfo.InvariantCulture);
        }

        public static void Map(Dictionary<string, Func<Req, string>> h)
        {
            h["client/UserClientConnection.php"] = r =>
            {
                JsonObject client = Client(r, r.S("wantedLogin"));
                if (client == null)
                {
                    return "0";
                }
                bool toSet = !Store.True(client["password_set"]);
                if (toSet && r.S("passwordValidate") == "true")
                {
                    client["password"] = r.S("wantedPassword");
                    client["password_set"] = 1;
                    r.Db.Save("client");
                }
                else if (Store.Text(client["password"]) != r.S("wantedPassword"))
                {
                    return "1";
                }
                else if (toSet)
                {
                    return "2";
                }
                return "[" + Store.Json(User(client)) + "]";
            };
            // Un mot de passe provisoire, envoyé par mail, à redéfinir à la prochaine connexion (réponse "2")
            h["client/ResetPassword.php"] = r =>
            {
                JsonObject client = Client(r, r.S("login"));
                if (client == null || !string.Equals(Store.Text(client["mail"]), r.S("email").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return "0";
                }
                string password = "Dive" + Random.Shared.Next(100000, 1000000).ToString(CultureInfo.InvariantCulture);
                client["password"] = password;
                client["password_set"] = 0;
                r.Db.Save("client");
                r.Db.Event("reset_password_mail", new JsonObject
                {
                    ["client_id"] = Store.Int(client["id"]),
                    ["mail"] = Store.Text(client["mail"]),
                    ["password"] = password
                });
                return "1";
            };
            h["client/AutomaticConnection.php"] = r =>
            {
                JsonObject client = r.S("token") == "" ? null : r.Db.First("client", "token", r.S("token"));
                if (client == null)
                {
                    return "0";
                }
                if (Store.True(client["token_used"]))
                {
                    return "2";
                }
                if (DateTime.TryParse(Store.Text(client["token_limit"]), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime limit) && limit < DateTime.Now)
                {
                    return "1";
                }
                client["token_used"] = 1;
                r.Db.Save("client");
                return Store.Json(User(client));
            };
            h["client/GetPPInfo.php"] = r => "{\"promoteurs\":" + Store.JsonList(r.Db.All("promoteur")) + ",\"programs\":" + Store.JsonList(r.Db.All("program")) + "}";
            h["client/GetUserClientMIVATIXOverview.php"] = r => Store.JsonList(r.Db.Where("dossier", "idClient", r.I("clientId")));
            h["client/GetUserFreeAssign.php"] = r => Store.JsonList(r.Db.Where("free_assign", "client_id", r.I("client_id")));
            h["client/GetCGVDIVE.php"] = h["client/GetGlobalCGVDIVE.php"] = r => Store.Json(r.Db.All("settings").FirstOrDefault());
            h["client/GetCGVPromoteur.php"] = r => Store.Json(r.Db.Find("promoteur", r.I("promoteur_id")));
            h["client/UpdateCGVClient.php"] = r => Set(r, "client", "cgvDiveValidate", "cgvPromotorValidate");
            h["client/UpdateCGVUpdated.php"] = r => Set(r, "client", "cgv_update");

            h["client/AddInstallation.php"] = r => Log(r, "installation");
            h["client/ClientActivity.php"] = r => Log(r, "client_activity");
            h["client/SendAction.php"] = r => Log(r, "action");

            h["client/CreateFolder.php"] = r =>
            {
                string folder = r.Local(r.S("path"));
                if (folder == null)
                {
                    return "0";
                }
                Directory.CreateDirectory(folder);
                return "1";
            };
            h["client/UploadFile.php"] = r =>
            {
                string file = r.Local(r.S("dest"));
                IFormFile source = r.Form.Files["source"];
                if (file == null || source == null || Directory.Exists(file))
                {
                    return "0";
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (FileStream stream = File.Create(file))
                {
                    source.CopyTo(stream);
                }
                return "1";
            };
            h["client/SendRenderRequest.php"] = r =>
            {
                JsonObject request = r.Data();
                request["created_at"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                return r.Db.Insert("render_request", request).ToString(CultureInfo.InvariantCulture);
            };
            h["client/GetOngoingRender.php"] = r => r.Db.Where("render_request", "user", r.I("user"))
                .Count(q => Store.Text(q["destinationPath"]) == r.S("destinationPath") && Store.Eq(q["state"], r.I("state")))
                .ToString(CultureInfo.InvariantCulture);
            // Liste de dossier : ["a.jpg","b.jpg"], [] ou false (dossier absent)
            h["client/GetRender360.php"] = r =>
            {
                string folder = r.Local(r.S("path"));
                if (folder == null || !Directory.Exists(folder))
                {
                    return "false";
                }
                IEnumerable<string> names = Directory.GetFiles(folder).Select(Path.GetFileName).Order(StringComparer.Ordinal);
                return Store.JsonList(names.Select(n => (JsonNode)n));
            };

            // SVG des plans gardés sous library/architecture/p<P>/i<I>/b<B>/a<A>/plans/ ; "0" = succès
            h["promoteur/plans/generate_pdf.php"] = r =>
            {
                JsonObject plan = r.Data("json");
                JsonArray svgs = plan["svg"]?["svgs"] as JsonArray;
                if (svgs == null)
                {
                    return "Invalid json";
                }
                string folder = Path.Combine(r.Www, "library", "architecture", "p" + Store.Int(plan["prog_id"]), "i" + Store.Int(plan["ilot_id"]),
                    "b" + Store.Int(plan["bat_id"]), "a" + Store.Int(plan["apt_id"]), "plans");
                Directory.CreateDirectory(folder);
                string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                for (int i = 0; i < svgs.Count; i++)
                {
                    File.WriteAllText(Path.Combine(folder, "plan_" + stamp + "_" + i + ".svg"), Store.Text(svgs[i]));
                }
                return "0";
            };
        }
    }
}
