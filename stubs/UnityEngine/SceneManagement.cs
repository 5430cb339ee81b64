// Plain stand-in of the Unity engine (not Unity): scene loading. A load happens on a following frame.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only isDone here; Unity's AsyncOperation also reports progress and a completed event, and
    /// can hold back activation.
    /// </summary>
    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        static Scene activeScene;

        public static Scene GetActiveScene() { return activeScene; }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            AsyncOperation operation = new AsyncOperation();
            EngineHost.toLoad.Add(() => { EngineHost.Load(sceneBuildIndex, mode); operation.isDone = true; });
            return operation;
        }

        internal static void Loaded(int buildIndex, LoadSceneMode mode)
        {
            Scene scene = new Scene { buildIndex = buildIndex };
            if (mode == LoadSceneMode.Single) activeScene = scene;
            if (sceneLoaded != null) sceneLoaded(scene, mode);
        }

        internal static void Reset() { sceneLoaded = null; activeScene = new Scene(); }
    }
}
