// Stand-in for BepInEx 5, the mod loader: the plug-in base class, its attribute, its log and the
// game's root path, as far as the plug-in calls them. Not BepInEx's code.
using System;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }
    }

    public static class Paths
    {
        /// <summary>The game's folder; the host sets it.</summary>
        public static string GameRootPath { get; set; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes every line to the console as "[Level: Source] text".</summary>
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) => _sourceName = sourceName;

        public void LogDebug(object data) => Console.WriteLine($"[Debug: {_sourceName}] {data}");
        public void LogInfo(object data) => Console.WriteLine($"[Info: {_sourceName}] {data}");
    }
}
