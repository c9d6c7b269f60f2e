// Stand-in for StandaloneFileBrowser (SFB): the native save dialog answers with the path the host was given as the
// user's choice (empty, as a cancelled dialog, when none).
namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        // Côté hôte : le chemin que l'utilisateur choisit dans la prochaine boîte de dialogue.
        public static string chosenPath { get; set; } = "";

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            return chosenPath;
        }
    }
}
