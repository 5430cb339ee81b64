// Stand-in only, not part of Unity: the host side that the engine plays in a real game. It registers
// scenes by build index as code that creates their objects, loads the first one, runs frames and
// resets the engine. Each frame loads the scenes asked for, runs pending Starts, steps the
// coroutines, applies Destroy and advances the simulated time by one frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Action> toLoad = new List<Action>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();

        public static void Reset()
        {
            foreach (var list in new System.Collections.IList[] { objects, toStart, coroutines, toDestroy, toLoad }) list.Clear();
            scenes.Clear();
            PlayerPrefs.ints.Clear();
            SceneManager.Reset();
            Application.targetFrameRate = -1;
            Time.deltaTime = 0;
            Time.realtimeSinceStartup = 0;
        }

        public static void AddScene(int buildIndex, Action createObjects) { scenes[buildIndex] = createObjects; }

        public static void LoadFirstScene() { Load(0, LoadSceneMode.Single); }

        internal static void Load(int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (GameObject go in objects.Where(go => !Root(go).keptOnLoad).ToList()) Remove(go);
            scenes[buildIndex]();
            SceneManager.Loaded(buildIndex, mode);
        }

        public static void RunFrame()
        {
            List<Action> loads = toLoad.ToList();
            toLoad.Clear();
            foreach (Action load in loads) load();
            List<Coroutine> running = coroutines.ToList();
            while (toStart.Count > 0)
            {
                MonoBehaviour m = toStart[0];
                toStart.RemoveAt(0);
                if (!m.destroyed && !m.gameObject.destroyed) m.Invoke("Start");
            }
            foreach (Coroutine c in running) c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (Object o in toDestroy.ToList())
            {
                if (o is GameObject) Remove((GameObject)o);
                else { o.destroyed = true; ((Component)o).gameObject.components.Remove((Component)o); }
            }
            toDestroy.Clear();
            // Unlike Unity, which measures how long each frame really took, deltaTime is exactly
            // one frame at the target rate and realtimeSinceStartup grows by that, so time moves
            // only when RunFrame is called.
            Time.deltaTime = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            Time.realtimeSinceStartup += Time.deltaTime;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        static GameObject Root(GameObject go)
        {
            return go.transform.parent == null ? go : Root(go.transform.parent.gameObject);
        }

        static void Remove(GameObject go)
        {
            foreach (GameObject child in objects.Where(o => o.transform.parent == go.transform).ToList()) Remove(child);
            // Unlike Unity, removal sends no OnDestroy message to the removed components.
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
            objects.Remove(go);
        }
    }
}
