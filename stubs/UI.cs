// Stand-in for Unity's UI and scene calls, TextMeshPro's text and Odin's attribute: a plain
// replacement written from what src/Game.cs calls. Nothing is rendered; example/ draws the texts
// and images in a terminal.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    // Blank art: drawn as a block over its rect.
    public class Image : Graphic
    {
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}

namespace Sirenix.OdinInspector
{
    public class TitleGroupAttribute : System.Attribute
    {
        public TitleGroupAttribute(string title) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }

        public GameObject[] GetRootGameObjects()
        {
            return Engine.objects.Where(o => o.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, System.Action> builders = new Dictionary<string, System.Action>();
        static string active, loading;

        // In place of a scene file: the code that builds the scene's objects.
        public static void Register(string name, System.Action build)
        {
            builders[name] = build;
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = active };
        }

        // Takes effect at the end of the frame: every object goes and the scene is built again.
        public static void LoadScene(string name)
        {
            loading = name;
        }

        internal static void LoadPending()
        {
            if (loading == null)
            {
                return;
            }
            foreach (GameObject root in GetActiveScene().GetRootGameObjects())
            {
                root.DestroyNow();
            }
            active = loading;
            loading = null;
            builders[active]();
            Engine.Awake();
        }
    }
}
