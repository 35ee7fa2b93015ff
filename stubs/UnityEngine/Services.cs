// Stand-in for the Unity engine's Screen, Application, RuntimePlatform, Debug and the Android bridge
// (AndroidJavaObject / AndroidJavaClass): values come from StandIn; logs, opened URLs and quits are recorded.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return StandIn.s_ScreenWidth; } }
        public static int height { get { return StandIn.s_ScreenHeight; } }

        public static void SetResolution(int width, int height, bool fullscreen) { StandIn.SetScreen(width, height); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public static class Application
    {
        public static string streamingAssetsPath { get { return StandIn.StreamingAssetsPath; } }

        public static string persistentDataPath { get { return StandIn.PersistentDataPath; } }

        /// <summary>A project folder's "Assets" folder beside the persistent data (created on first use).</summary>
        public static string dataPath
        {
            get
            {
                string path = StandIn.PersistentDataPath + "/Project/Assets";
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static RuntimePlatform platform { get { return StandIn.Platform; } }
        public static bool isEditor { get { return StandIn.IsEditor; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get { return "1.0"; } }
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) { StandIn.OpenedUrls.Add(url); }
        public static void Quit() { StandIn.QuitCalls++; }
        public static void Quit(int exitCode) { StandIn.QuitCalls++; }
    }

    /// <summary>Log lines go to StandIn.Logs only (nothing is printed).</summary>
    public static class Debug
    {
        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { StandIn.Logs.Add(Text(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { StandIn.Logs.Add("Warning: " + Text(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { StandIn.Logs.Add("Error: " + Text(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { StandIn.Logs.Add("Error: " + exception); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
    }

    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>
    /// A Java object reached through the Android bridge. The stand-in holds its static fields in a dictionary
    /// given by whoever plays the Java side (the SDK stand-in): GetStatic&lt;T&gt;(name) answers from it.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        private readonly Dictionary<string, object> m_Statics;
        private readonly Dictionary<string, object> m_Fields = new Dictionary<string, object>();

        /// <summary>Stand-in constructor: the static fields (name to value) this Java object answers with.</summary>
        public AndroidJavaObject(Dictionary<string, object> staticFields)
        {
            m_Statics = staticFields ?? new Dictionary<string, object>();
        }

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            m_Statics = new Dictionary<string, object>();
        }

        public string className { get; private set; }

        public T GetStatic<T>(string fieldName) { return Read<T>(m_Statics, fieldName); }
        public void SetStatic<T>(string fieldName, T val) { m_Statics[fieldName] = val; }
        public T Get<T>(string fieldName) { return Read<T>(m_Fields, fieldName); }
        public void Set<T>(string fieldName, T val) { m_Fields[fieldName] = val; }

        private static T Read<T>(Dictionary<string, object> fields, string fieldName)
        {
            if (!fields.TryGetValue(fieldName, out object value))
                throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field with name='" + fieldName + "'");
            if (value == null || value is T) return (T)value;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
        public AndroidJavaClass(Dictionary<string, object> staticFields) : base(staticFields) { }
    }
}
