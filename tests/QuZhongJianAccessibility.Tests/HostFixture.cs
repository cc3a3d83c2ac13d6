/*
 * Sets up the shared host once per run and gives every test a clean start. HostFixture points the
 * game root at a fresh temporary folder, captures the console in a StringWriter and attaches the
 * plug-in to a manager object. HostTest, shared by all test classes through the "Host" collection,
 * replaces the focus manager and clears the captured output. It also offers helpers that build
 * objects, simulate key frames and read back what was spoken. Parallel runs are off because every
 * test shares this console, the static Plugin.Focus and the one plug-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using QuZhongJianAccessibility;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuZhongJianAccessibility.Tests
{
    /// <summary>Does the host's part once: the game folder, the console, the BepInEx manager with the plug-in.</summary>
    public class HostFixture
    {
        public readonly StringWriter Output = new StringWriter();
        public readonly GameObject Manager;

        public HostFixture()
        {
            // A new folder for each run keeps save files from other runs out of SavePath.
            Paths.GameRootPath = Path.Combine(Path.GetTempPath(), "qzj-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Paths.GameRootPath);
            // Everything written to the console, speech lines included, is captured here for
            // Output and Spoken.
            Console.SetOut(Output);
            Manager = new GameObject("BepInEx_Manager");
            Manager.AddComponent<Plugin>();
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }

    /// <summary>Each test starts with a fresh focus manager and output, and destroys what it made.</summary>
    [Collection("Host")]
    public abstract class HostTest : IDisposable
    {
        protected readonly HostFixture Host;
        private readonly List<GameObject> _made = new List<GameObject>();

        protected HostTest(HostFixture host)
        {
            Host = host;
            // A new FocusManager per test drops any menus, kept menus and focus left by an earlier
            // test.
            Plugin.Focus = new FocusManager();
            Host.Output.GetStringBuilder().Clear();
        }

        protected string Output => Host.Output.ToString();

        /// <summary>
        /// Speech shows up as console lines prefixed "[Tolk] ". The carriage return is trimmed and
        /// the seven-character prefix cut, so "[Tolk] 你好\r" becomes "你好".
        /// </summary>
        protected string[] Spoken => Output.Split('\n').Select(l => l.TrimEnd('\r'))
            .Where(l => l.StartsWith("[Tolk] ")).Select(l => l.Substring(7)).ToArray();

        protected GameObject Make(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name);
            go.SetActive(active);
            // Children are not tracked, because destroying their root in Dispose removes them too.
            if (parent != null) go.transform.parent = parent.transform;
            else _made.Add(go);
            return go;
        }

        protected T Add<T>(string name, GameObject parent = null) where T : Component, new() => Make(name, parent).AddComponent<T>();

        protected UnityEngine.UI.Text Text(string name, string text, GameObject parent = null)
        {
            var t = Add<UnityEngine.UI.Text>(name, parent);
            t.text = text;
            return t;
        }

        protected static string SavePath => Path.Combine(Paths.GameRootPath, "save", "qzj.save");

        protected static List<object[]> Listen(EventID id)
        {
            var events = new List<object[]>();
            // The arguments of each raised event are appended to the returned list.
            EventPool.AddListener(id, args => events.Add(args));
            return events;
        }

        /// <summary>One frame with the keys held, then one with them released.</summary>
        protected static void Press(params KeyCode[] keys)
        {
            PlayerLoop.RunFrame(keys);
            PlayerLoop.RunFrame();
        }

        public void Dispose()
        {
            // Destroy takes effect at the end of a frame, so one frame is run to finish it before
            // the next test builds its objects.
            foreach (var go in _made) UnityEngine.Object.Destroy(go);
            PlayerLoop.RunFrame();
        }
    }
}
