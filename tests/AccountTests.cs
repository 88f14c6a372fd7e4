/*
 * Checks that saved accounts come back from the cache file newest first and keep one entry per
 * uin. It also checks that they are stored encrypted, that only the newest twenty are kept, and
 * that one can be deleted. TestCache starts each test from an empty cache and rereads the file on
 * Restart.
 */
using oblator.entities;
using oblator.tools;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Accounts are ordered by the millisecond they were saved, so saves are kept apart.
        /// </summary>
        private static void Save(string uin, string openid, string token)
        {
            GlobalSettings.SaveUinAccount(uin, openid, token);
            Thread.Sleep(3);
        }

        [Fact]
        public void SavedAccountsComeBackNewestFirstAndEncrypted()
        {
            TestCache.Start();
            // Each save gets its own millisecond through Save, so the order is decided by the save
            // sequence alone.
            Save("10001", "openid-a", "token-a");
            Save("10002", "openid-b", "token-b");
            // Saving 10001 again replaces its entry instead of adding one, moves it ahead of 10002
            // and gives it the new token.
            Save("10001", "openid-a", "token-a2");

            // Restart rereads the cache file, so the asserts check what was written to disk and
            // not only what is in memory.
            TestCache.Restart();
            List<UinAccount> accounts = GlobalSettings.GetUinAccountList();

            Assert.Equal(new[] { "10001", "10002" }, accounts.ConvertAll(a => a.uin));
            Assert.Equal("openid-a", accounts[0].openid);
            Assert.Equal("token-a2", accounts[0].token);
            Assert.Equal("token-b", accounts[1].token);
            string file = File.ReadAllText(TestCache.CacheFile);
            // Neither the token nor the openid text may appear as plain text in the file.
            Assert.DoesNotContain("token-", file);
            Assert.DoesNotContain("openid-", file);
        }

        [Fact]
        public void OnlyTheNewestTwentyAccountsAreKeptAndOneCanBeDeleted()
        {
            TestCache.Start();
            for (int i = 1; i <= 22; i++)
            {
                // The uins run from 20001 to 20022, since "00" pads 1 to "01".
                Save("200" + i.ToString("00"), "openid" + i, "token" + i);
            }

            List<UinAccount> accounts = GlobalSettings.GetUinAccountList();
            Assert.Equal(20, accounts.Count);
            // After 22 saves, the oldest two, 20001 and 20002, are dropped, leaving 20022 at index
            // 0 and 20003 at index 19.
            Assert.Equal("20022", accounts[0].uin);
            Assert.Equal("20003", accounts[19].uin);

            GlobalSettings.DeleteAccount("20010");
            // Restart checks that the deletion reached the file: 20 accounts minus one leaves 19.
            TestCache.Restart();
            List<string> kept = GlobalSettings.GetUinAccountList().ConvertAll(a => a.uin);
            Assert.Equal(19, kept.Count);
            Assert.DoesNotContain("20010", kept);
            Assert.DoesNotContain("20001", kept);
            Assert.DoesNotContain("20002", kept);
        }
    }
}
