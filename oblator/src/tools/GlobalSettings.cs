/*
 * Holds application-wide state: static URLs and keys loaded from config/config.json, plus a
 * per-user JSON cache file under roaming AppData. The cache stores sound, entrance, window, hotkey
 * and saved-account settings. A lazily created singleton owns the cache JsonData; static helpers
 * fetch it through GetInstance, change it, and write the whole tree back through SaveCacheData.
 * RUNNING_LOGIN_TYPE should be set before InitConfig, and InitConfig must run before InitCacheData
 * because it sets cacheFileName. SaveCacheData writes nothing until InitCacheData has succeeded.
 * InitializeCef configures and starts the embedded browser, keeping its cache in the same AppData
 * folder.
 */
using CefSharp;
using CefSharp.WinForms;
using LitJson;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using oblator.entities;

namespace oblator.tools
{

    /// <summary>
    /// 全局静态数据
    /// </summary>
    class GlobalSettings
    {
        //本地运行数据保存路径
        internal static readonly string LOCAL_APP_DATA_PATH = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "qcdldplus");

        //游戏登录地址
        internal static string GAME_LOGIN_ADDRESS;
        //游戏主页地址
        internal static string GAME_HOME_URL_1;
        //运营首页地址
        internal static string GAME_HOME_PAGE_ADDRESS;
        //论坛地址
        internal static string GAME_FORUM_ADDRESS;
        //关于的顺网二维码页面
        internal static string GAME_HOME_SW_QR_ADDRESS;
        //关于的QQ二维码页面
        internal static string GAME_HOME_QQ_QR_ADDRESS;
        //关于弹窗的图片地址
        internal static string GAME_FORUM_ICON;
        //关于的QQ手机二维码页面
        internal static string GAME_MOBILE_QR_ADDRESS;

        //手机伪装
        internal static string GAME_PHONE_PC_TEST;
        internal static string GAME_PHONE_PC_RELEASE;
        internal static string GAME_PHONE_PC;

        //当前版本号
        internal static string GAME_VERSION;

        //是否为测试版
        internal static string IS_TEST;

        /// <summary>
        /// Guards the first creation of instance inside GetInstance.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// Created on the first GetInstance call and kept for the life of the process.
        /// </summary>
        private static GlobalSettings instance;
        /// <summary>
        /// Null until InitializeCef sets it to the BrowserCache folder.
        /// </summary>
        internal static string CEF_CACHE_PATH;
        internal static string OPENID_KEY { get; set; }
        internal static string TOKEN_KEY { get; set; }
        internal static string UIN_KEY { get; set; }
        internal static string NICKNAME_KEY { get; set; }
        /// <summary>
        /// Full rooted path of the cache file, built by InitConfig from LOCAL_APP_DATA_PATH and the
        /// configured name; null before that call.
        /// </summary>
        internal string cacheFileName;
        /// <summary>
        /// Set to true only by a successful InitCacheData. While false, SaveCacheData returns false
        /// without writing, so changes stay in memory only.
        /// </summary>
        private bool isInitCacheDataSuccess = false;
        /// <summary>
        /// Primary screen size in pixels, captured once when the singleton is constructed.
        /// </summary>
        internal static int PXWIDTH;
        internal static int PXHEIGHT;


        /// <summary>
        /// 客户端请求地址类型
        /// </summary>
        internal enum END_CLIENT_ADDRESS
        {
            /// <summary>
            /// Underlying values 0 to 3 line up with the type numbers that
            /// CustomResourceRequestHandler.ModifyUrl branches on; 0 means no rewriting.
            /// </summary>
            None, QQNC_H5, QQNC_Flash, QQMC_Flash
        }
        /// <summary>
        /// 客户端请求地址类型
        /// </summary>
        internal static int END_CLIENT_ADDRESS_TYPE
        {
            // Kept as a plain int. The default 0 turns URL rewriting off, because the request
            // handler only rewrites for values above zero.
            get; set;
        }

        internal static string RUNNING_LOGIN_TYPE
        {
            // InitConfig formats this into GAME_HOME_URL_1, so it has to be set before that call.
            get; set;
        }

        /// <summary>
        /// 缓存的数据
        /// </summary>
        public JsonData cacheData
        {
            // Null until InitCacheData assigns it. Every static helper reaches it through
            // GetInstance and changes it in place.
            get;
            set;
        }

        /// <summary>
        /// 配置文件的数据
        /// </summary>
        internal JsonData config
        {
            // The whole parsed config tree, kept alongside the individual static fields copied out
            // of it.
            get;
            set;
        }

        /// <summary>
        /// Private, so GetInstance is the only way to create the object.
        /// </summary>
        private GlobalSettings() {
            Screen screen = Screen.PrimaryScreen;
            GlobalSettings.PXWIDTH = screen.Bounds.Width;
            GlobalSettings.PXHEIGHT = screen.Bounds.Height;
        }

        /// <summary>
        /// 初始化读取配置文件
        /// </summary>
        internal bool InitConfig()
        {
            try
            {
                // The config is read from the application's own folder, not from the per-user
                // AppData folder.
                String configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "config.json");
                String configStr = File.ReadAllText(configFile, System.Text.Encoding.UTF8);
                JsonData configData = JsonMapper.ToObject(configStr);

                config = configData;

                // Every key is required. A missing key makes the JsonData indexer throw; the catch
                // then returns false, and any fields already assigned above keep their new values.
                GlobalSettings.GAME_LOGIN_ADDRESS = configData["login_address"].ToString();
                // string.Format puts RUNNING_LOGIN_TYPE into {0} and writes the literal texts
                // "{0}" and "{1}" into slots 1 and 2, leaving a new template with two open
                // placeholders. For example, "p?t={0}&a={1}&b={2}" with type "x" becomes
                // "p?t=x&a={0}&b={1}".
                GlobalSettings.GAME_HOME_URL_1 = string.Format(configData["game_url"].ToString(), GlobalSettings.RUNNING_LOGIN_TYPE, "{0}", "{1}");
                GlobalSettings.GAME_HOME_PAGE_ADDRESS = configData["game_home_page"].ToString();

                GlobalSettings.GAME_FORUM_ADDRESS = configData["game_forum"].ToString();

                GlobalSettings.GAME_HOME_SW_QR_ADDRESS = configData["game_home_sw_qr"].ToString();
                GlobalSettings.GAME_HOME_QQ_QR_ADDRESS = configData["game_home_qq_qr"].ToString();


                GlobalSettings.GAME_FORUM_ICON = configData["game_forum_icon"].ToString();

                GlobalSettings.GAME_MOBILE_QR_ADDRESS = configData["game_mobile_qr"].ToString();

                GlobalSettings.GAME_PHONE_PC_TEST = configData["game_phone_pc_test"].ToString();
                GlobalSettings.GAME_PHONE_PC_RELEASE = configData["game_phone_pc_release"].ToString();
                GlobalSettings.GAME_PHONE_PC = configData["game_phone_pc"].ToString();

                GlobalSettings.GAME_VERSION = configData["version"].ToString();
                GlobalSettings.IS_TEST = configData["is_test"].ToString();
                GlobalSettings.OPENID_KEY = configData["openid_key"].ToString();
                GlobalSettings.TOKEN_KEY = configData["token_key"].ToString();
                GlobalSettings.UIN_KEY = configData["uin_key"].ToString();
                GlobalSettings.NICKNAME_KEY = configData["nickname_key"].ToString();
                // This is already a rooted path, so later Path.Combine calls with
                // LOCAL_APP_DATA_PATH return it unchanged.
                this.cacheFileName = System.IO.Path.Combine(LOCAL_APP_DATA_PATH, configData["cache_file_name"].ToString());
            }catch (Exception ex)
            {
                Utils.WriteLog("读取 Config JSON 文件时发生错误：" + ex.Message, ex);
                return false;
            }
            Utils.WriteLog("Reading Config.json is completed");
            return true;
        }

        /// <summary>
        /// 初始化读取缓存数据
        /// </summary>
        internal bool InitCacheData()
        {
            // This line sits outside the try, so a null cacheFileName (InitConfig not yet run)
            // throws to the caller instead of returning false.
            string cacheFile = System.IO.Path.Combine(LOCAL_APP_DATA_PATH, cacheFileName);
            try
            {
                if (File.Exists(cacheFile))
                {
                    string cacheStr = File.ReadAllText(cacheFile, System.Text.Encoding.UTF8);
                    // An existing file is used as it is. Keys missing from it are filled in later
                    // by the individual getters, which add defaults on demand.
                    this.cacheData = LitJson.JsonMapper.ToObject(cacheStr);
                    Console.WriteLine("读取cachedata文件.");
                }
                else
                {
                    // First run: build the default tree and write it out as the new cache file.
                    this.cacheData = new LitJson.JsonData();
                    this.CreateCacheData(this.cacheData);
                    Utils.SaveJsonFile(cacheFile, this.cacheData);
                    Console.WriteLine("cachedata文件已创建.");
                }
                this.isInitCacheDataSuccess = true;
            }
            catch (Exception ex)
            {
                // On a read or parse failure the in-memory cache falls back to defaults and the
                // file is removed, so the next start recreates it. isInitCacheDataSuccess stays
                // false, so nothing is saved for the rest of this session.
                Utils.WriteLog("初始化 CacheData JSON 文件时发生错误：" + ex.Message, ex);
                this.cacheData = new LitJson.JsonData();
                this.CreateCacheData(this.cacheData);
                //清理缓存文件
                try {
                    if (File.Exists(cacheFile))
                    {
                        // Errors while deleting are swallowed, so the method still returns false
                        // in the normal way.
                        File.Delete(cacheFile);
                    }
                }
                catch(Exception){}
                return false;
            }
            return true;
        }

        /// <summary>
        /// 生成缓存数据的基础格式
        /// </summary>
        /// <param name="data"></param>
        private void CreateCacheData (JsonData data) {
            // Flags are stored as the strings "1" and "0", and readers compare against "1"; window
            // sizes are stored as numbers.
            data["sound"] = "1";
            data["entrance"] = "1";
            data["max_size"] = "0";

            JsonData json_win_size = new JsonData();
            json_win_size["w"] = 0;
            json_win_size["h"] = 0;
            data["win_size"] = json_win_size;

            JsonData jsonBoss = new JsonData();
            data["boss"] = jsonBoss;
            // These hotkey defaults match the ones GetBossHotKey writes when the "boss" key is
            // missing.
            jsonBoss["enable"] = "1";
            jsonBoss["keys"] = "Shift + Z";
        }

        /// <summary>
        /// 初始化显示参数
        /// </summary>
        /// <returns></returns>
        internal bool InitGameRunningConfig() {
            // Does no work and always returns true.
            return true;
        }

        /// <summary>
        /// 获取游戏背景音乐配置
        /// </summary>
        /// <returns></returns>
        internal static bool IsSoundOn()
        {
            // The catch covers a missing or unreadable "sound" value: it writes the default "1",
            // saves, and reports sound on.
            JsonData data = GetInstance().cacheData;
            try
            {
                return "1".Equals(data["sound"].ToString());
            }
            catch (Exception ex)
            {
                data["sound"] = "1";
                SaveCacheData();
                return true;
            }
        }

        /// <summary>
        /// 切换音乐开关
        /// </summary>
        /// <returns></returns>
        internal static bool SwitchSoundSettings()
        {
            JsonData data = GetInstance().cacheData;
            try
            {
                // Toggles the value: "1" becomes "0", and anything else, including "0", becomes
                // "1". The returned flag is the new state.
                data["sound"] = "1".Equals(data["sound"].ToString()) ? "0" : "1";
                SaveCacheData();
                return "1".Equals(data["sound"].ToString());
            }
            catch (Exception ex)
            {
                data["sound"] = "1";
                SaveCacheData();
                return true;
            }
        }

        /// <summary>
        /// 保存QQ账号
        /// </summary>
        /// <returns></returns>
        internal static void SaveUinAccount(String uin, String openid, String token)
        {
            // Accounts are kept under "accounts" as a map from uin to an encrypted JSON string
            // that holds openid, token and time.
            JsonData data = GetInstance().cacheData;
            JsonData accounts;
            if(data.ContainsKey("accounts"))
            {
                accounts = data["accounts"];
            }
            else
            {
                accounts = new JsonData();
                data["accounts"] = accounts;
            }
            JsonData account;
            //已经保存的情况，修改token和时间，加密保存
            if (accounts.ContainsKey(uin))
            {
                // For a uin that is already saved, the stored openid is kept and the openid
                // argument is ignored; only token and time change.
                account = JsonMapper.ToObject(CryptoHelper.Decrypt(accounts[uin].ToString()));
                account["token"] = token;
                account["time"] = Utils.GetDateTimeLongString();
            }
            else//未保存
            {
                account = new JsonData();
                account["openid"] = openid;
                account["token"] = token;
                account["time"] = Utils.GetDateTimeLongString();
            }
            // The whole record is encrypted again and replaces the old value under the same uin
            // key.
            accounts[uin] = CryptoHelper.Encrypt(JsonMapper.ToJson(account));
            data["accounts"] = accounts;
            SaveCacheData();
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        /// <param name="boss"></param>
        /// <returns></returns>
        internal static bool SaveBossKey(JsonData boss)
        {
            // Replaces the whole boss object; the return value is the result of the save.
            JsonData data = GetInstance().cacheData;
            data["boss"] = boss;
            return SaveCacheData();
        }

        /// <summary>
        /// 获取QQ账号
        /// </summary>
        /// <returns></returns>
        internal static List<UinAccount> GetUinAccountList()
        {
            List<UinAccount> accountList = new List<UinAccount>();
            JsonData data = GetInstance().cacheData;
            JsonData accounts = null;
            if (data.ContainsKey("accounts"))
            {
                accounts = data["accounts"];
            }
            if (accounts != null && accounts.Count > 0)
            {
                UinAccount account;
                // Each entry is decrypted and parsed here. An entry that fails to decrypt, or that
                // lacks a field, throws out of this method.
                foreach (KeyValuePair<string, JsonData> kvp in accounts)
                {
                    account = new UinAccount();
                    JsonData temp = JsonMapper.ToObject(CryptoHelper.Decrypt(kvp.Value.ToString()));
                    account.uin = kvp.Key;
                    account.openid = temp["openid"].ToString();
                    account.token = temp["token"].ToString();
                    account.time =  long.Parse(temp["time"].ToString());
                    accountList.Add(account);
                }
                //排序并保存最近20个账号
                accountList.Sort((a,b) =>{
                    // Sorts by time in descending order, so the most recent account comes first.
                    return b.time.CompareTo(a.time);
                });
                bool needSave = false;
                // Entries beyond the newest 20 are removed from both the JSON map and the list,
                // and the map is then saved. For example, with 23 accounts the three oldest, at
                // indexes 20 to 22, are dropped.
                if(accountList.Count > 20)
                {
                    for (int i = 20; i < accountList.Count; i++)
                    {
                        accounts.Remove(accountList[i].uin);
                    }
                    accountList.RemoveRange(20, accountList.Count - 20);
                    needSave = true;
                }
                if (needSave)
                {
                    data["accounts"] = accounts;
                    SaveCacheData();
                }
            }
            return accountList;
        }

        internal static void SetEndClientAddressType(int selectedValue)
        {
            GlobalSettings.END_CLIENT_ADDRESS_TYPE = selectedValue;
        }

        /// <summary>
        /// 删除QQ账号
        /// </summary>
        /// <returns></returns>
        internal static void DeleteAccount(String uin)
        {
            JsonData data = GetInstance().cacheData;
            // Expects the "accounts" key to exist already; with no saved accounts, this indexer
            // throws.
            JsonData accounts = data["accounts"];
            if (accounts.ContainsKey(uin))
            {
                accounts.Remove(uin);
                data["accounts"] = accounts;
                SaveCacheData();
            }
        }

        /// <summary>
        /// 保存游戏缓存数据到文件
        /// </summary>
        /// <returns></returns>
        internal static bool SaveCacheData()
        {
            // Rewrites the whole tree each time. Returns false without writing when InitCacheData
            // has not succeeded, and also returns false when SaveJsonFile fails.
            return GlobalSettings.GetInstance().isInitCacheDataSuccess && Utils.SaveJsonFile(System.IO.Path.Combine(LOCAL_APP_DATA_PATH, GlobalSettings.GetInstance().cacheFileName), GlobalSettings.GetInstance().cacheData);
        }

        public static GlobalSettings GetInstance()
        {
            // Double-checked locking: the outer check skips the lock once the instance exists, and
            // the inner check stops two threads that both saw null from each creating an instance.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new GlobalSettings();
                    }
                }
            }
            return instance;
        }


        /// <summary>
        /// 初始化CEF
        /// </summary>
        internal bool InitializeCef()
        {
            Utils.WriteLog("InitializeCef");
            try
            {
                var settings = new CefSharp.WinForms.CefSettings();
                settings.LogSeverity = LogSeverity.Disable;
                settings.CefCommandLineArgs.Add("disable-extensions");
                settings.CefCommandLineArgs.Add("enable-webgl");
                //设置字体，解决UI乱码问题
                settings.CefCommandLineArgs.Add("no-proxy-server", "0");
                settings.CefCommandLineArgs.Add("sans-serif-font-family", "SimSun");
                settings.CefCommandLineArgs.Add("serif-font-family", "SimSun");
                settings.CefCommandLineArgs.Add("fixed-font-family", "SimSun");
                settings.CefCommandLineArgs.Add("default-font-size", "16");
                settings.CefCommandLineArgs.Add("minimum-font-size", "12");
                settings.Locale = "zh-Cn";

                settings.CefCommandLineArgs.Add("enable-system-flash");
                settings.CefCommandLineArgs.Add("enable-media-stream");
                // The plugin DLL path is resolved from the application folder, not from AppData.
                settings.CefCommandLineArgs.Add("ppapi-flash-path", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lib\\pepflashplayer32.dll"));
                settings.CefCommandLineArgs.Add("ppapi-flash-version", "99.0.0.999");
                settings.CefCommandLineArgs.Add("plugin-policy", "allow");
                settings.CefCommandLineArgs.Add("disable-plugins-discovery");
                //HTML5的自动播放
                settings.CefCommandLineArgs["autoplay-policy"] = "no-user-gesture-required";

                settings.CefCommandLineArgs.Add("enable-gpu");

                settings.CefCommandLineArgs.Add("no-sandbox");
                settings.CefCommandLineArgs.Add("enable-chrome-runtime");
                settings.CefCommandLineArgs.Add("multi-threaded-message-loop");
                settings.CefCommandLineArgs.Add("enable-webassembly");//允许WASM

                // Browser preferences and cache persist in BrowserCache, inside the same AppData
                // folder as the settings file.
                settings.PersistUserPreferences = true;
                CEF_CACHE_PATH = Path.Combine(LOCAL_APP_DATA_PATH, "BrowserCache");
                settings.CachePath = CEF_CACHE_PATH;
                Utils.WriteLog("init cef cache path:" + CEF_CACHE_PATH);
                // These two calls come after every setting above is in place, because CefSharp's
                // Initialize takes the settings once and can run only once per process.
                Cef.EnableHighDPISupport();
                Cef.Initialize(settings);
            }
            catch (Exception ex)
            {
                Utils.WriteLog("初始化 CEF 时发生错误：" + ex.Message, ex);
                return false;
            }
            Utils.WriteLog("Initializing CEF settings is completed");
            return true;
        }

        /// <summary>
        /// 获取保存的入口地址
        /// </summary>
        /// <returns></returns>
        internal static String GetGameEntrance()
        {
            JsonData data = GetInstance().cacheData;
            if (!data.ContainsKey("entrance")) {
                data["entrance"] = "1";
                SaveCacheData();
            }
            // Makes sure the "entrance" key exists, but returns GAME_HOME_URL_1 whatever that key
            // holds.
            return GlobalSettings.GAME_HOME_URL_1;
        }

        /// <summary>
        /// 获取保存的入口地址
        /// </summary>
        /// <returns></returns>
        internal static String GetDefaultEntranceValue()
        {
            JsonData data = GetInstance().cacheData;
            if (!data.ContainsKey("entrance"))
            {
                data["entrance"] = "1";
                SaveCacheData();
            }
            // Always a string key, defaulting to "1" when the cache has none.
            return data["entrance"].ToString();
        }

        /// <summary>
        /// 保存选中的入口地址
        /// </summary>
        /// <param name="selectedValue"></param>
        internal static void SaveGameEntrance(String selectedValue)
        {
            JsonData data = GetInstance().cacheData;
            data["entrance"] = selectedValue;
            SaveCacheData();
        }

        internal static JsonData GetBossHotKey()
        {
            JsonData data = GetInstance().cacheData;
            // Returns the live JsonData object, so edits to it change the cache; they reach disk
            // only on a later SaveCacheData call.
            if (data.ContainsKey("boss"))
            {
                return data["boss"];
            }
            else
            {
                JsonData jsonBoss = new JsonData();
                data["boss"] = jsonBoss;
                jsonBoss["enable"] = "1";
                jsonBoss["keys"] = "Shift + Z";
                SaveCacheData();
                return jsonBoss;
            }
        }

        internal static bool GetWindowMaxSettings()
        {
            JsonData data = GetInstance().cacheData;
            if (data.ContainsKey("max_size"))
            {
                return "1".Equals(data["max_size"].ToString());
            }
            else
            {
                // Stored here as the number 0, unlike the string "0" that SaveWindowMaxSettings
                // writes. Both read back as not maximized, because only "1" counts as maximized.
                data["max_size"] = 0;
                SaveCacheData();
                return false;
            }
        }

        internal static JsonData GetWindowSize()
        {
            JsonData data = GetInstance().cacheData;
            if (!data.ContainsKey("win_size"))
            {
                JsonData json_win_size = new JsonData();
                json_win_size["w"] = 0;
                json_win_size["h"] = 0;
                data["win_size"] = json_win_size;
                SaveCacheData();
            }
            // The default size is 0 by 0.
            return data["win_size"];
        }

        internal static void SaveWindowSize(int width, int height)
        {
            JsonData data = GetInstance().cacheData;
            // Creates the win_size object if it is absent, then overwrites both dimensions.
            JsonData json_win_size = data.ContainsKey("win_size") ? data["win_size"] : null;
            if (!data.ContainsKey("win_size") || json_win_size == null)
            {
                json_win_size = new JsonData();
                data["win_size"] = json_win_size;
            }
            json_win_size["w"] = width;
            json_win_size["h"] = height;

            SaveCacheData();
        }

        internal static void SaveWindowMaxSettings(bool maximized)
        {
            JsonData data = GetInstance().cacheData;
            data["max_size"] = maximized ? "1" : "0";
            SaveCacheData();
        }
    }
}
