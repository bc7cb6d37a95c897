// Stand-in for the Unity engine, written for this project from its callers; not Unity's code.
// The log, time, application, screen, file loading, headset, analytics and scene services.
// No headset is there unless the host sets one; analytics events only go to the log; WWW reads
// file:// URLs from disk, since there is no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class SerializeField : Attribute
    {
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception exception) => Console.WriteLine(exception);
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Application
    {
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string version => "1.0.0";
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
    }

    public static class SystemInfo
    {
        public static int maxTextureSize => 16384;
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        public byte[] bytes = new byte[0];
        public string error;
        public bool isDone = true;
        public float progress = 1;

        public WWW(string url)
        {
            try
            {
                if (!url.StartsWith("file://"))
                    throw new IOException("No network: " + url);
                bytes = File.ReadAllBytes(url.Substring("file://".Length));
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public override bool keepWaiting => !isDone;

        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.XR
{
    public static class XRDevice
    {
        public static bool isPresent { get; set; }
        public static string model { get; set; } = "";
    }

    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static bool isDeviceActive { get; set; }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("Analytics " + customEventName + ": " + string.Join(", ", eventData.Select(e => e.Key + "=" + e.Value)));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Stand-in only: the host registers how each scene is built.
        public static Dictionary<int, Action> sceneBuilders = new Dictionary<int, Action>();

        public static void LoadScene(int sceneBuildIndex)
        {
            EngineLoop.Clear();
            sceneBuilders[sceneBuildIndex]();
        }
    }
}
