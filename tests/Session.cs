using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using DivePlayer;
using DiveServer;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Le serveur de remplacement (sur un port libre, avec une copie des donnees d'exemple) et le lecteur, pour un test.
public sealed class Session : IDisposable
{
    /// <summary>
    /// Each session gets its own GUID-named directory, so sessions never share data files or logs.
    /// </summary>
    private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "dive-test-" + Guid.NewGuid().ToString("N"));
    private readonly WebApplication m_Server;
    public readonly PlayerHost Player;

    // prepare : ce que le test change dans sa copie des donnees avant le demarrage.
    public Session(Action<Session> prepare = null)
    {
        string root = AppContext.BaseDirectory;
        // Walks up from the test binaries to the folder holding DIVE.slnx. If none is found,
        // GetDirectoryName returns null at the root and Path.Combine throws.
        while (!File.Exists(Path.Combine(root, "DIVE.slnx")))
        {
            root = Path.GetDirectoryName(root);
        }
        Copy(Path.Combine(root, "stubs", "server", "data"), Path.Combine(m_Dir, "server"));
        // Runs after the copy and before the server starts, so the server reads the edited files
        // from its start.
        prepare?.Invoke(this);
        Directory.CreateDirectory(Path.Combine(m_Dir, "player"));
        // Port 0 lets the system pick a free port. The real address is in Urls only after
        // StartAsync, hence the order.
        m_Server = ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0", "--data", Path.Combine(m_Dir, "server") });
        m_Server.StartAsync().Wait();
        Engine.Reset();
        Player = new PlayerHost(m_Server.Urls.First(), Path.Combine(m_Dir, "player"));
        Player.Start();
    }

    private static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }

    public string Run(params string[] commands)
    {
        // Every command runs even if an earlier one failed. Any "error:" in the joined output
        // fails the test with the player log attached.
        string output = string.Concat(commands.Select(Player.Execute));
        Assert.False(output.Contains("error:"), output + Log);
        return output;
    }

    // Fait tourner les images jusqu'a ce que la condition soit vraie.
    public void Until(Func<bool> condition, double seconds = 30)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            // The condition is tested before the deadline, so one that is already true never times
            // out. The limit is wall-clock time, not a frame count.
            Assert.True(DateTime.Now < end, "timed out");
            Player.Frame();
        }
    }

    // Connexion du client d'exemple jusqu'a l'appartement charge, meubles et etiquettes compris.
    public void Login()
    {
        Connect("acheteur", "Dive2026");
        Until(() => CanvasManager.instance != null && ObjectManager.instance.m_ObjectsInfo.Count > 0
            && !CanvasManager.instance.m_LoadingBarScript.gameObject.activeSelf && MIVATIXManager.instance.m_CloisonIsLoaded);
        // Les categories appliquent alors leurs modifications enregistrees.
        Run("wait 1");
    }

    // Login et mot de passe tapes dans la fenetre de connexion, une fois ouverte.
    public void Connect(string login, string password)
    {
        Until(() => PlayerHost.Find("Canvas/HomeManager/m_ConnexionPopUp").activeInHierarchy);
        Run("type Canvas/HomeManager/m_ConnexionPopUp/m_Login " + login, "type Canvas/HomeManager/m_ConnexionPopUp/m_Password " + password,
            "click Canvas/HomeManager/m_ConnexionPopUp/Connexion");
    }

    // Une autre matiere pour une etiquette de la categorie : l'etiquette cliquee, la liste ouverte par son titre, la ligne
    // choisie puis validee.
    public void ChooseMaterial(string category, string label, string list, string material)
    {
        Run("call MIVATIXManager.OpenMIVATIX \"" + category + "\"", "wait 1.5", "pick \"" + label + "\"");
        UnityEngine.Object.FindObjectsOfType<TypeMaterialManager>().First(title => title.m_TypeName.text == list).GetComponent<Button>().Press();
        MaterialIteration row = UnityEngine.Object.FindObjectsOfType<MaterialIteration>().First(r => r.m_MaterialName.text == material);
        row.GetComponent<Button>().Press();
        // Validate is found three parents above the row, so this depends on the list's hierarchy.
        row.transform.parent.parent.parent.Find("Buttons/Validate").GetComponent<Button>().Press();
    }

    public string DataFile(string relative)
    {
        return Path.Combine(m_Dir, "server", relative);
    }

    // Le dossier MIVATIX du premier appartement du client d'exemple, tel que le serveur l'a enregistre.
    public JsonNode Dossier()
    {
        // First throws InvalidOperationException if no dossier has id 1.
        return JsonNode.Parse(File.ReadAllText(DataFile("db/mivatix.json"))).AsArray().First(d => (int)d["id"] == 1);
    }

    public string Log
    {
        get { return File.ReadAllText(Path.Combine(m_Dir, "player", "Player.log")); }
    }

    public void Dispose()
    {
        // The server is stopped before the directory is deleted, so it no longer writes into it.
        m_Server.StopAsync().Wait();
        Engine.Reset();
        try
        {
            // An IOException while deleting, such as a file still open, is ignored so that cleanup
            // never fails the test.
            Directory.Delete(m_Dir, true);
        }
        catch (IOException)
        {
        }
    }
}
