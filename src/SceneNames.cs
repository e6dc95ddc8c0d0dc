using UnityEngine.SceneManagement;

namespace Teeth
{
    // Scene loading by name.
    public static class SceneNames
    {
        public static void Load(string scene) => SceneManager.LoadScene(scene);
    }
}
