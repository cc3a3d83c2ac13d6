/*
 * Checks the plug-in's start, stop and speech output. Loading patches the game's methods and logs
 * scene loads, while unloading writes the save and stops both scene logging and speech. Speech
 * goes both to Tolk lines and to the log.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using QuZhongJianAccessibility.Patches;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuZhongJianAccessibility.Tests
{
    public class PluginTests : HostTest
    {
        public PluginTests(HostFixture host) : base(host) { }

        [Fact]
        public void LoadPatchesTheGameAndUnloadUnhooksAndFlushesTheSave()
        {
            // Harmony lists every patched method, and both GameMenu.Update and PlayerPrefs.Save
            // must be among them.
            var patched = Harmony.GetAllPatchedMethods().ToList();
            Assert.Contains(AccessTools.Method(typeof(GameMenu), "Update"), patched);
            Assert.Contains(AccessTools.Method(typeof(PlayerPrefs), "Save"), patched);
            SceneManager.LoadScene("Loaded");
            Assert.Contains("=== Scene Loaded: 'Loaded' (mode=Single) ===", Output);

            PlayerPrefs.SetInt("unload", 5);
            try
            {
                // OnDestroy is non-public, so reflection calls it on the fixture's single plug-in.
                typeof(Plugin).GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Host.Manager.GetComponent<Plugin>(), null);
                Assert.Contains("unload=5", File.ReadAllText(SavePath));
                SceneManager.LoadScene("Unloaded");
                TolkBridge.Speak("静");
                // After unloading, scene loads are no longer logged and speech no longer reaches
                // the output.
                Assert.DoesNotContain("Unloaded", Output);
                Assert.Empty(Spoken);
            }
            finally
            {
                // Later tests share this plug-in, so scene logging and Tolk are started again
                // whatever the outcome.
                SceneMonitor.Init();
                TolkBridge.Load();
            }
        }

        [Fact]
        public void SpeechGoesToTolkAndTheLog()
        {
            // Empty and null text write nothing at all, neither a Tolk line nor a log line.
            TolkBridge.Speak("");
            TolkBridge.Speak(null);
            Assert.Empty(Output);

            TolkBridge.Speak("你好");
            // LogAlways logs at Info level and does not speak.
            DebugLogger.LogAlways("总是");
            Assert.Equal(new[] { "你好" }, Spoken);
            Assert.Contains("[Debug: QuZhongJian Accessibility] Speak: 你好", Output);
            Assert.Contains("[Info: QuZhongJian Accessibility] 总是", Output);
        }
    }
}
