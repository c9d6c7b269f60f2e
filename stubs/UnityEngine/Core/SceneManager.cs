// Stand-in for UnityEngine.SceneManagement: loading the scenes that the host registered (Engine.RegisterScene), at
// the start of the next frame, as Unity does.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            Runtime.LoadScene(sceneBuildIndex);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            AsyncOperation op = new AsyncOperation();
            Runtime.s_PendingOperation = op;
            Runtime.LoadScene(sceneBuildIndex);
            return op;
        }
    }
}
