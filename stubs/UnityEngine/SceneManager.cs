// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are builders registered by the host, in build order.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static readonly List<Action> scenes = new List<Action>();

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
                return;
            }
            // Objects go and the new scene is built at once, while Unity completes the load in the
            // next frame.
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.destroyed && !go.isAsset && !go.dontDestroy && go.transform.parentT == null)
                {
                    Engine.Kill(go);
                }
            }
            Host.Build(scenes[sceneBuildIndex]);
        }
    }
}
