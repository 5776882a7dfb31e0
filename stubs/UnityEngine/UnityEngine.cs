// Stand-in for Unity's UnityEngine.dll, which no registry serves here: only the members that the
// plugin and the example call. Nothing is drawn; GUILayout takes the window's input from the host.
namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public static class Application
    {
        public static bool runInBackground { get; set; }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        /// <summary>Text the host types into the text fields drawn next; null types nothing.</summary>
        public static string TypedText { get; set; }

        /// <summary>Caption of the button the host clicks; null clicks none.</summary>
        public static string ClickedButton { get; set; }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return TypedText ?? text;
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return text == ClickedButton;
        }

        public static GUILayoutOption ExpandWidth(bool expand)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }
    }
}
