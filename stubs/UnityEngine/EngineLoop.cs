// Stand-in for the Unity engine, written from this project's callers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        private static double s_Time;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get { return (float)s_Time; } }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float unscaledDt)
        {
            unscaledDeltaTime = unscaledDt;
            // No cap is applied; Unity also clamps deltaTime to Time.maximumDeltaTime.
            deltaTime = unscaledDt * timeScale;
            s_Time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = 0f;
            s_Time = 0d;
            timeScale = 1f;
        }
    }

    // Unity's player loop: messages, frames, deferred destruction and scene changes.
    public static class EngineLoop
    {
        internal const int AwakeMessage = 0, StartMessage = 1, UpdateMessage = 2, OnDestroyMessage = 3;
        private static readonly string[] k_MessageNames = { "Awake", "Start", "Update", "OnDestroy" };
        private static readonly Dictionary<Type, MethodInfo[]> s_MessageMethods = new Dictionary<Type, MethodInfo[]>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> s_Doomed = new List<Object>();
        internal static string s_NextScene;

        /// <summary>Runs one frame; returns the scene that SceneManager.LoadScene asked for during it
        /// (the current scene's objects are then gone), else null.</summary>
        public static string Step(float unscaledDt)
        {
            Time.Advance(unscaledDt);
            UnityEngine.InputSystem.InputSystem.Update();
            // A frame runs only Start and Update before end-of-frame destruction; there is no
            // FixedUpdate, LateUpdate, coroutine or OnEnable step as in Unity.
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (b.m_Started || !Runs(b)) continue;
                b.m_Started = true;
                Send(b, StartMessage);
            }
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (b.m_Started && Runs(b)) Send(b, UpdateMessage);
            Flush();
            string scene = s_NextScene;
            s_NextScene = null;
            if (scene != null) DestroyScene();
            return scene;
        }

        /// <summary>Destroys every scene object and resets Time (between tests or runs).</summary>
        public static void Reset()
        {
            DestroyScene();
            s_NextScene = null;
            Time.Reset();
        }

        /// <summary>Ends the program's life as the player would: raises Application.quitting.</summary>
        public static void Quit() { Application.Quit(); }

        internal static void Send(Object target, int message)
        {
            Type type = target.GetType();
            if (!s_MessageMethods.TryGetValue(type, out MethodInfo[] found))
            {
                found = new MethodInfo[k_MessageNames.Length];
                for (int i = 0; i < found.Length; i++)
                    for (Type t = type; t != typeof(Object) && found[i] == null; t = t.BaseType)
                        found[i] = t.GetMethod(k_MessageNames[i], BindingFlags.Instance | BindingFlags.Public
                            | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_MessageMethods[type] = found;
            }
            // DoNotWrapExceptions lets a throwing message escape Step and end the frame; Unity
            // logs the exception and goes on with the other behaviours.
            found[message]?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static void Register(MonoBehaviour b)
        {
            s_Behaviours.Add(b);
            if (b.gameObject.activeInHierarchy) Wake(b);
        }

        // Awake for behaviours that wait on an object now active in the hierarchy.
        internal static void AwakeTree(GameObject go)
        {
            for (int i = 0; i < go.m_Components.Count; i++)
                if (go.m_Components[i] is MonoBehaviour b) Wake(b);
            List<Transform> children = go.transform.m_Children;
            for (int i = 0; i < children.Count; i++)
                if (children[i].gameObject.activeSelf) AwakeTree(children[i].gameObject);
        }

        internal static void Queue(Object o)
        {
            if (o.m_Doomed || o.m_Destroyed) return;
            o.m_Doomed = true;
            s_Doomed.Add(o);
        }

        private static void Wake(MonoBehaviour b)
        {
            if (b.m_Awoken || b.m_Destroyed) return;
            b.m_Awoken = true;
            Send(b, AwakeMessage);
        }

        private static bool Runs(MonoBehaviour b)
        {
            if (b.m_Destroyed || b.m_Doomed || !b.m_Awoken || !b.enabled || !b.gameObject.activeInHierarchy) return false;
            for (Transform t = b.transform; t != null; t = t.parent)
                if (t.gameObject.m_Doomed) return false;
            return true;
        }

        private static void Flush()
        {
            for (int i = 0; i < s_Doomed.Count; i++) DestroyNow(s_Doomed[i]);
            s_Doomed.Clear();
        }

        private static void DestroyScene()
        {
            Flush();
            foreach (GameObject go in GameObject.s_All.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            Flush();
        }

        private static void DestroyNow(Object o)
        {
            if (o.m_Destroyed) return;
            if (o is GameObject go)
            {
                List<Transform> children = go.transform.m_Children;
                while (children.Count > 0) DestroyNow(children[children.Count - 1].gameObject);
                for (int i = go.m_Components.Count - 1; i >= 0; i--) Kill(go.m_Components[i]);
                go.m_Components.Clear();
                go.transform.Detach();
                GameObject.s_All.Remove(go);
            }
            else if (o is Component c)
            {
                // Destroying a lone Transform is silently ignored here; Unity refuses it with an
                // error.
                if (o is Transform) return;
                Kill(c);
                c.gameObject.m_Components.Remove(c);
                return;
            }
            o.m_Destroyed = true;
        }

        private static void Kill(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.m_Awoken) Send(b, OnDestroyMessage);
                s_Behaviours.Remove(b);
            }
            c.m_Destroyed = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scene ends at the end of the frame; EngineLoop.Step returns its name.
        public static void LoadScene(string sceneName) { EngineLoop.s_NextScene = sceneName; }
    }
}
