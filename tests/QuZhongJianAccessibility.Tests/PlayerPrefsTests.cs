/*
 * Checks that PlayerPrefs are kept in a save file under the game root and read back by
 * PlayerPrefsPatch.Init. Each test writes values, saves, clears memory with DeleteAll and reloads
 * with Init, then compares the results. The last test seeds the Windows registry and deletes the
 * save file to check the first-run import.
 */
using System.IO;
using System.Text;
using Microsoft.Win32;
using QuZhongJianAccessibility.Patches;
using UnityEngine;
using Xunit;

namespace QuZhongJianAccessibility.Tests
{
    public class PlayerPrefsTests : HostTest
    {
        public PlayerPrefsTests(HostFixture host) : base(host) { }

        [Fact]
        public void PrefsAreKeptInTheSaveFileAndReadBack()
        {
            PlayerPrefs.SetInt("level", 3);
            PlayerPrefs.SetFloat("volume", 0.75f);
            PlayerPrefs.SetString("name", "琴");
            // A null string is stored as an empty string, so the default "x" is not returned.
            PlayerPrefs.SetString("gone", null);
            Assert.Equal("", PlayerPrefs.GetString("gone", "x"));
            PlayerPrefs.DeleteKey("gone");
            Assert.False(PlayerPrefs.HasKey("gone"));
            Assert.Equal(7, PlayerPrefs.GetInt("missing", 7));
            PlayerPrefs.Save();
            // Save writes key=value lines to SavePath.
            Assert.Contains("level=3", File.ReadAllText(SavePath));

            // DeleteAll clears memory, and Init then reads the file again.
            PlayerPrefs.DeleteAll();
            Assert.False(PlayerPrefs.HasKey("level"));
            PlayerPrefsPatch.Init();
            Assert.Equal(3, PlayerPrefs.GetInt("level", 0));
            Assert.Equal(0.75f, PlayerPrefs.GetFloat("volume", 0f));
            Assert.Equal("琴", PlayerPrefs.GetString("name", null));
        }

        [Fact]
        public void EscapedKeysAndMultilineValuesSurviveAReloadAndBadLinesAreDropped()
        {
            // The key holds = and a backslash, and the value holds CRLF and a trailing backslash,
            // so the file must escape them to keep one entry per line.
            PlayerPrefs.SetString(@"a=b\c", "第一行\r\n第二行\\");
            PlayerPrefs.SetString("path", @"C:\new\red");
            PlayerPrefs.Save();
            // The save is wrapped with bad lines: an entry before any section, an int that does
            // not parse, an empty key, a line with no =, and a float that does not parse. Only
            // f=1.5 is a valid addition.
            File.WriteAllText(SavePath, "orphan=1\n" + File.ReadAllText(SavePath) + "[int]\nbad=x\n=5\nnoequals\n[float]\nf=1.5\nf2=y\n");

            PlayerPrefs.DeleteAll();
            PlayerPrefsPatch.Init();
            Assert.Equal("第一行\r\n第二行\\", PlayerPrefs.GetString(@"a=b\c", null));
            Assert.Equal(@"C:\new\red", PlayerPrefs.GetString("path", null));
            Assert.Equal(1.5f, PlayerPrefs.GetFloat("f", 0f));
            Assert.False(PlayerPrefs.HasKey("bad") || PlayerPrefs.HasKey("f2") || PlayerPrefs.HasKey("orphan") || PlayerPrefs.HasKey(""));
        }

        [Fact]
        public void FirstRunImportsEachRegistryValueKindWithoutItsHashSuffix()
        {
            // The import must map each value kind (DWORD, UTF-8 bytes ending in NUL, and string)
            // to a pref under the name with its _h suffix removed.
            const string path = @"SOFTWARE\Tencent\曲中剑";
            using (var key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue("Stage_h123", 4, RegistryValueKind.DWord);
                key.SetValue("Name_h456", Encoding.UTF8.GetBytes("琴师\0"), RegistryValueKind.Binary);
                key.SetValue("Player_h789", "琴师", RegistryValueKind.String);
            }
            try
            {
                // Deleting the save file makes Init treat this as a first run.
                File.Delete(SavePath);
                PlayerPrefsPatch.Init();
                Assert.Equal(4, PlayerPrefs.GetInt("Stage", 0));
                Assert.Equal("琴师", PlayerPrefs.GetString("Name", null));
                Assert.Equal("琴师", PlayerPrefs.GetString("Player", null));
                Assert.False(PlayerPrefs.HasKey("Stage_h123"));
                // The imported values go straight into the save file.
                Assert.Contains("Stage=4", File.ReadAllText(SavePath));
            }
            finally
            {
                // The subkey is removed even if an assertion fails, leaving the registry as it
                // was.
                Registry.CurrentUser.DeleteSubKeyTree(path);
            }
        }
    }
}
