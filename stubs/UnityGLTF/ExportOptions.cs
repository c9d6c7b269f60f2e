// Stand-in for UnityGLTF.ExportOptions: the settings of a GLTFSceneExporter (none are read here).
namespace UnityGLTF
{
    public class ExportOptions
    {
    }
}
