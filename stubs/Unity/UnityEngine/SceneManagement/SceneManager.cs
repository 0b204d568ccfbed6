// Stand-in for Unity's UnityEngine.SceneManagement: the client runs one scene and loads no other,
// so the scene manager has nothing to do.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
