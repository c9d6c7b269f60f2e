// Stand-in for the host side of the Unity Player: what the player program (player/) and the tests drive. The scenes
// are registered by the host and built in code; each Step runs one frame.
using System;

namespace UnityEngine
{
    public static class Engine
    {
        internal static event Action FixedStep;
        internal static event Action BeforeUpdate;
        internal static event Action EndOfFrame;

        // Le serveur qui répond à toute requête des scripts vers un hôte distant (chemin et requête gardés) ; ce poste n'a
        // pas d'autre réseau.
        public static string server;

        internal static Uri Redirect(string url)
        {
            Uri uri = new Uri(url, UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri || uri.IsFile || uri.IsLoopback || string.IsNullOrEmpty(server) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                return uri;
            }
            Uri target = new Uri(server);
            return new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
        }

        // Cote hote : un objet de remplacement de la scene (et ses copies) prend les composants et les enfants que le code
        // lui demande, comme l'objet de la scene d'origine les portait : ce que rendent alors GetComponent et GetChild.
        public static Func<GameObject, Type, Component> missingComponent;
        public static Func<Transform, int, Transform> missingChild;

        public static void MarkPlaceholder(GameObject go)
        {
            go.m_Placeholder = true;
        }

        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            Runtime.s_Scenes[buildIndex] = (name, build);
        }

        public static void LoadScene(int buildIndex)
        {
            Runtime.LoadScene(buildIndex);
        }

        public static int activeScene
        {
            get { return Runtime.s_ActiveScene; }
        }

        public static void Step(float deltaTime)
        {
            Runtime.Step(deltaTime);
        }

        public static bool quitRequested
        {
            get { return Runtime.s_QuitRequested; }
        }

        // Détruit tous les objets et oublie les scènes en cours (entre deux tests).
        public static void Reset()
        {
            Runtime.Reset();
        }

        internal static void RaiseFixedStep()
        {
            FixedStep?.Invoke();
        }

        internal static void RaiseBeforeUpdate()
        {
            BeforeUpdate?.Invoke();
        }

        internal static void RaiseEndOfFrame()
        {
            EndOfFrame?.Invoke();
        }
    }
}
