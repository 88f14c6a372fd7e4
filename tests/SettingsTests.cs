/*
 * TestCache runs a client start in tests. It sets login type 11, reads the shipped config, and
 * points the cache file at a temporary folder, with Restart rereading that file like a later
 * start. The tests check the game address format, the defaults written on a first run, the
 * dropping of a broken file, settings kept across a restart and log resetting.
 */
using LitJson;
using oblator.tools;
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Reads the shipped config as the client's start does, with the cache file in a temporary folder.
    /// </summary>
    internal static class TestCache
    {
        /// <summary>
        /// Static, so every Start and Restart in one run uses the same random folder.
        /// </summary>
        internal static readonly string CacheFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "cachedata.json");

        /// <summary>
        /// A first run: no cache file, so the defaults are written.
        /// </summary>
        internal static GlobalSettings Start()
        {
            // Set before InitConfig, as App.OnStartup does, because the game address is built with
            // it; the entrance test looks for "loginType=11&".
            GlobalSettings.RUNNING_LOGIN_TYPE = "11";
            GlobalSettings settings = GlobalSettings.GetInstance();
            Assert.True(settings.InitConfig());
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
            // File.Delete does nothing when the file is absent, so the first Start needs no
            // existence check.
            File.Delete(CacheFile);
            // Swapped after InitConfig and before InitCacheData, so the cache is read from and
            // written to the temporary file.
            settings.cacheFileName = CacheFile;
            Assert.True(settings.InitCacheData());
            return settings;
        }

        /// <summary>
        /// The next start: the settings are read again from the cache file.
        /// </summary>
        internal static void Restart()
        {
            Assert.True(GlobalSettings.GetInstance().InitCacheData());
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void InitConfigFormatsTheGameAddressWithTheLoginType()
        {
            TestCache.Start();

            string entrance = GlobalSettings.GetGameEntrance();
            Assert.StartsWith("http://127.0.0.1:", entrance);
            Assert.Contains("loginType=11&", entrance);
            // The entrance is a format string whose {0} and {1} take the type and t; for example,
            // "login" and "42" give type=login&t=42.
            Assert.Contains("type=login&t=42", string.Format(entrance, "login", "42"));
            Assert.Contains("soldaroautologin.html", GlobalSettings.GAME_LOGIN_ADDRESS);
        }

        [Fact]
        public void InitCacheDataWritesDefaultsOnAFirstRunAndDropsABrokenFile()
        {
            GlobalSettings settings = TestCache.Start();
            JsonData written = JsonMapper.ToObject(File.ReadAllText(TestCache.CacheFile));
            Assert.Equal("1", written["sound"].ToString());
            Assert.Equal("Shift + Z", written["boss"]["keys"].ToString());

            // Cut-off JSON makes InitCacheData return false, while sound still reads as on and the
            // broken file is deleted.
            File.WriteAllText(TestCache.CacheFile, "{\"sound\":");
            Assert.False(settings.InitCacheData());
            Assert.True(GlobalSettings.IsSoundOn());
            Assert.False(File.Exists(TestCache.CacheFile));
        }

        [Fact]
        public void SettingsSurviveARestart()
        {
            TestCache.Start();
            // Sound starts on from the defaults, so the switch returns the new state, false.
            Assert.False(GlobalSettings.SwitchSoundSettings());
            JsonData boss = GlobalSettings.GetBossHotKey();
            boss["enable"] = "0";
            boss["keys"] = "Ctrl + F2";
            Assert.True(GlobalSettings.SaveBossKey(boss));
            GlobalSettings.SaveGameEntrance("qqmc");
            GlobalSettings.SaveWindowSize(1024, 700);
            GlobalSettings.SaveWindowMaxSettings(true);

            // Every assert below reads values that Restart loaded back from the file.
            TestCache.Restart();

            Assert.False(GlobalSettings.IsSoundOn());
            Assert.Equal("0", GlobalSettings.GetBossHotKey()["enable"].ToString());
            Assert.Equal("Ctrl + F2", GlobalSettings.GetBossHotKey()["keys"].ToString());
            Assert.Equal("qqmc", GlobalSettings.GetDefaultEntranceValue());
            Assert.Equal(1024, (int)GlobalSettings.GetWindowSize()["w"]);
            Assert.Equal(700, (int)GlobalSettings.GetWindowSize()["h"]);
            Assert.True(GlobalSettings.GetWindowMaxSettings());
        }

        [Fact]
        public void LogContentIsEmptyAfterAReset()
        {
            // This test does not call Start, so the log folder is created here before ResetLog.
            Directory.CreateDirectory(GlobalSettings.LOCAL_APP_DATA_PATH);
            Utils.ResetLog();
            Assert.Equal("", Utils.GetLogContent());

            // A write after the reset shows up in the log content.
            Utils.WriteLog("after reset");
            Assert.Contains("after reset", Utils.GetLogContent());
        }
    }
}
