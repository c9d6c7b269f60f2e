// The stand-in for the DIVE PHP backend: POST library/phps/unity/<area>/<script>.php answered from the store, data/www served at the site root.
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;

DiveServer.ServerApp.Create(args).Run();

namespace DiveServer
{
    public static class ServerApp
    {
        // args comme en ligne de commande : --urls http://127.0.0.1:5080 --data stubs/server/data
        public static WebApplication Create(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Limits.MaxRequestBodySize = null);
            builder.Services.Configure<FormOptions>(form =>
            {
                form.ValueLengthLimit = int.MaxValue;
                form.MultipartBodyLengthLimit = long.MaxValue;
            });
            WebApplication app = builder.Build();

            string data = Path.GetFullPath(builder.Configuration["data"] ?? "data");
            string www = Path.Combine(data, "www");
            Directory.CreateDirectory(www);
            Store store = new Store(Path.Combine(data, "db"));

            Dictionary<string, Func<Req, string>> scripts = new Dictionary<string, Func<Req, string>>();
            ClientEndpoints.Map(scripts);
            AppartementEndpoints.Map(scripts);
            MivatixEndpoints.Map(scripts);

            FileExtensionContentTypeProvider types = new FileExtensionContentTypeProvider();
            types.Mappings[".gltf"] = "model/gltf+json";
            types.Mappings[".glb"] = "model/gltf-binary";
            types.Mappings[".mat"] = "application/json";
            // Un modele demande par le nom de son objet (ImportAppartement) est celui de l'objet : library/models/<id>.glb
            app.Use((context, next) =>
            {
                string path = context.Request.Path.Value ?? "";
                if (path.StartsWith("/library/models/", StringComparison.Ordinal) && path.EndsWith(".glb", StringComparison.Ordinal)
                    && !File.Exists(Path.Combine(www, path.TrimStart('/'))))
                {
                    JsonObject named;
                    lock (store)
                    {
                        named = store.First("object", "name", Path.GetFileNameWithoutExtension(path));
                    }
                    if (named != null)
                    {
                        context.Request.Path = "/library/models/" + Store.Int(named["id"]) + ".glb";
                    }
                }
                return next();
            });
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(www),
                ContentTypeProvider = types,
                ServeUnknownFileTypes = true,
                DefaultContentType = "application/octet-stream"
            });

            // api.ipify.org, que le client interroge pour son adresse publique, est redirige ici : la racine repond l'adresse de l'appelant.
            app.MapGet("/", (HttpContext context) => context.Connection.RemoteIpAddress?.MapToIPv4().ToString() ?? "");

            app.MapPost("/library/phps/unity/{**script}", async (HttpContext context, string script) =>
            {
                if (!scripts.TryGetValue(script, out Func<Req, string> handler))
                {
                    return Results.NotFound();
                }
                IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
                string answer;
                lock (store)
                {
                    answer = handler(new Req { Form = form, Db = store, Www = www });
                }
                return Results.Text(answer, "text/html; charset=UTF-8");
            });
            return app;
        }
    }

    public sealed class Req
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public IFormCollection Form;
        public Store Db;
        public string Www;

        public string S(string key) => Form[key].ToString();

        public int I(string key) => int.TryParse(S(key), NumberStyles.Integer, Inv, out int value) ? value : 0;

        public JsonNode F(string key) => JsonValue.Create(double.TryParse(S(key), NumberStyles.Float, Inv, out double value) ? value : 0);

        public JsonObject Data(string key = "data")
        {
            try
            {
                return JsonNode.Parse(S(key)) as JsonObject ?? new JsonObject();
            }
            catch (System.Text.Json.JsonException)
            {
                return new JsonObject();
            }
        }

        // Chemin relatif au dossier du script PHP (<www>/library/phps/unity/client/) ; null hors de www
        public string Local(string relative)
        {
            try
            {
                string full = Path.GetFullPath(Path.Combine(Www, "library", "phps", "unity", "client", relative));
                return full == Www || full.StartsWith(Www + Path.DirectorySeparatorChar) ? full : null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
