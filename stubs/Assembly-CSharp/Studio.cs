// Stand-in for the Studio application's Studio class (the game's Assembly-CSharp.dll, served
// nowhere): it holds what the plugin waits for, and loads a scene only by checking that the file is
// there and printing its full path; no scene is parsed.
using System;
using System.Collections;
using System.IO;

namespace Studio
{
    public class Studio
    {
        public object rootButtonCtrl;

        public static Studio Instance { get; set; }

        public IEnumerator LoadSceneCoroutine(string path)
        {
            yield return null;
            Console.WriteLine(File.Exists(path)
                ? "Studio loaded scene: " + Path.GetFullPath(path)
                : "Studio found no scene file at: " + path);
        }
    }
}
