/*
 * Drives the launcher's update-then-launch sequence as a state machine ticked by a 100 ms timer.
 * The constructor loads the local config and manifest, and Start resets the states and starts the
 * timer. Tick runs NextStep whenever _nextState differs from _curState, and each step, or the
 * async download callback it starts, only sets _nextState and _nextStateParam, so the following
 * step runs on a later tick. The path runs from downloading the remote manifest, through launcher
 * version checks and an optional installer download, to a per-file hotfix and finally starting the
 * game exe. Download failures pass an exception as the state parameter, which NextStep rethrows
 * into its failure dialog.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;

namespace AppLauncher
{
    class LauncherProgress
	{
        /// <summary>
        /// All paths hang off the application base directory: game files live under app and
        /// installer downloads under download.
        /// </summary>
        internal static readonly string RootPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
		internal static readonly string AppDataPath = System.IO.Path.Combine(RootPath, "app");
		internal static readonly string DownloadPath = System.IO.Path.Combine(RootPath, "download");
		internal static readonly string ConfigFileName = System.IO.Path.Combine(RootPath, "launcher_config.json");
		internal static readonly string ManifestName = "manifest.json";
		/// <summary>
		/// The remote manifest is downloaded under this name, so manifest.json stays unchanged
		/// until every hotfix file is in place.
		/// </summary>
		internal static readonly string TmpManifestName = "tmp_manifest.json";


		private readonly MainWindow window;
        private readonly UpdateLabelListener _updateLabelHandler;
        private readonly UpdateProgressBarListener _updateProgressBarHandler;
        private readonly Version _version;
	
		#region 启动器
		public enum State
		{
            None,
            LauncherStart,              // 启动器启动
            DownloadManifestConfig,     // 下载编译配置文件信息
            CompareLauncherVersion,     // 比较并检查启动器版本信息
            DownloadNewInstaller,       // 下载安装最新的启动器文件信息
            InstallLauncher,            // 安装最新的启动器文件信息
            CompareUpdateResVersion,    // 比较并检查版本信息
            CompareUpdateResManifest,   // 比较并检查清单文件信息
            HotfixUpdate,               // 热更新
            HotfixUpdateCompleted,      // 热更新完成
            StartGame,                  // 启动游戏
            ExitLauncher,               // 退出启动器
        }

		// 启动器状态
		private State _nextState;
		/// <summary>
		/// Tick compares the two states; they differ only after a step or callback has chosen a new
		/// one, and NextStep runs once per change.
		/// </summary>
		private State _curState;
		// 下一个状态参数
		private object _nextStateParam;
		// 当前安装文件版本
		private JsonData LauncherConfig { get; set; }
		// 远端版本清单文件
		private JsonData RemoteVersionManifest { get; set; }
		// 本地版本清单文件
		private JsonData LocalVersionManifest { get; set; }

		public delegate void UpdateLabelListener(string msg, int type);// 1: process, 2:fatal
		public delegate void UpdateProgressBarListener(int value);

		/// <summary>
		/// Both launcher_config.json and manifest.json must exist; otherwise the fatal label is
		/// shown and the constructor returns early with _version left null, which makes Start do
		/// nothing. On success it also creates the app and download directories when they are
		/// missing.
		/// </summary>
		public LauncherProgress(MainWindow window, UpdateLabelListener updateLabelHandler, UpdateProgressBarListener updateProgressBarHandler)
		{
			this.window = window;
            _updateLabelHandler = updateLabelHandler;
			_updateProgressBarHandler = updateProgressBarHandler;
			Utils.WriteLog("安装目录：" + RootPath);
			Console.WriteLine("安装目录：" + RootPath);

			// 读取config
			var versionConfig = System.IO.Path.Combine(RootPath, ManifestName);
			if (System.IO.File.Exists(ConfigFileName) && System.IO.File.Exists(versionConfig))
			{
				var configString = System.IO.File.ReadAllText(ConfigFileName);
				var configJsonData = JsonMapper.ToObject(configString);
				configJsonData["is_test"] = "0";
				LauncherConfig = configJsonData;
				Utils.WriteLog("local version info:" + configJsonData["is_test"] + "--" + configJsonData["app_version"]);

				var manifestString = System.IO.File.ReadAllText(versionConfig);
				var manifestJsonData = JsonMapper.ToObject(manifestString);
				LocalVersionManifest = manifestJsonData;
			}
			else
			{
				_updateLabelHandler.Invoke("启动失败，建议重新启动或者重新安装", 2);
				Utils.WriteLog("本地版本信息读取失败！");
				LogUpException();
				return;
			}

			_version = new Version(LauncherConfig["app_version"].ToString());
			if (_version == null)
			{
				Utils.WriteLog("本地版本信息读取失败！");
				LogUpException();
				return;
			}

			if (LauncherConfig["is_test"].ToString().Trim().Equals("1"))
			{
				window.UpdateVersion("test v:" + _version.ToString() + " - " + LocalVersionManifest["version"]);
			}
			else
			{
				window.UpdateVersion("v:" + _version.ToString() + " - " + LocalVersionManifest["version"]);
			}
			Utils.WriteLog(String.Format("版本号 [Version {0}]", _version));

			if (!System.IO.Directory.Exists(AppDataPath))
			{
				System.IO.Directory.CreateDirectory(AppDataPath);
			}

			if (!System.IO.Directory.Exists(DownloadPath))
			{
				System.IO.Directory.CreateDirectory(DownloadPath);
			}
		}

		private void LogUpException()
		{
		}

		/// <summary>
		/// Setting _nextState to LauncherStart and _curState to None makes them differ, so the
		/// first tick runs the first step.
		/// </summary>
		public void Start()
		{
			if (_version == null)
				return;

			_nextState = State.LauncherStart;
			_curState = State.None;
			_nextStateParam = null;
			_curProgress = 0;
			_toProgress = 0;
			StartTimer();
		}

		static System.Timers.Timer timer;
		/// <summary>
		/// The timer is static and created only on the first call; later calls leave the existing
		/// timer as it is.
		/// </summary>
		private void StartTimer()
		{
			if (timer == null)
			{
				timer = new System.Timers.Timer(100);//实例化Timer类
				timer.Elapsed += Tick;//到达时间的时候执行事件tick
				timer.Start();//启动定时器
			}
		}

		private static int _curProgress = 0;
		private static int _toProgress = 0;
		/// <summary>
		/// Runs on each 100 ms elapse. While the shown progress lags _toProgress, it advances by
		/// one per tick and defers any step; otherwise it runs NextStep once for each new state. A
		/// step that starts a download leaves _nextState equal to _curState, so ticks idle until
		/// the download callback sets the next state.
		/// </summary>
		private void Tick(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (_curProgress < _toProgress)
			{
				//当前表现的进度和实际进度不一致时，慢慢调整
				_updateProgressBarHandler.Invoke(++_curProgress);
			}
			else
			{
				if (_curState != _nextState)
				{
					_curState = _nextState;
					NextStep(_nextStateParam);
				}
			}
		}

		public void NextStep(object p = null)
		{
			Utils.WriteLog("start step " + _nextState.ToString());
			try
			{
				// 下载失败：交给下面的启动失败处理
				if (p is Exception)
					throw (Exception)p;
				switch (_nextState)
				{
					case State.LauncherStart:
						_updateLabelHandler.Invoke("启动准备...",1);
						_nextState = State.DownloadManifestConfig;
						_nextStateParam = null;
						break;
					case State.DownloadManifestConfig:
						DownloadManifestConfig();
						break;
					case State.CompareLauncherVersion:
						CompareLauncherVersion();
						break;
					case State.DownloadNewInstaller:
						DownloadNewInstaller();
						break;
					case State.InstallLauncher:
						InstallLauncher();
						break;
					case State.CompareUpdateResVersion:
						CompareUpdateResVersion();
						break;
					case State.CompareUpdateResManifest:
						CompareUpdateResManifest();
						break;
					case State.HotfixUpdateCompleted:
						HotfixUpdateCompleted();
						break;
					case State.StartGame:
						StartGame();
						break;
					case State.ExitLauncher:
					// ExitLauncher, and any state without its own case, ends the process with exit
					// code 0.
					default:
						Environment.Exit(0);
						break;
				}
			}
			catch (Exception e)
			{
				Utils.WriteLog("启动失败 " + e.Message+"\\n"+e.StackTrace);
				_updateLabelHandler.Invoke("启动失败，建议重新启动或者重新安装", 2);
				LogUpException();
				if (timer != null)
					timer.Stop();
				window.ShowMessageBox(MessageDialogWindow.MessageWindowType.ConfirmAndCancel, MessageDialogWindow.MessageWindowInfo.Error, "启动失败，建议重新启动或者重新安装。", () =>
				{
					string pfParamStr = GetPFParamByChannel();
					string browserAddress;
					// The browser address uses the remote manifest's official_address if present,
					// then the local one, then a fixed page. A random number and the channel's pf
					// parameter are appended.
					if (RemoteVersionManifest != null && RemoteVersionManifest.ContainsKey("official_address"))
					{
						browserAddress = RemoteVersionManifest["official_address"].ToString() + new Random().Next() + pfParamStr;
					}
					else if (LocalVersionManifest != null && LocalVersionManifest.ContainsKey("official_address"))
					{
						browserAddress = LocalVersionManifest["official_address"].ToString() + new Random().Next() + pfParamStr;
					}
					else
					{
						browserAddress = "https://downloads.example/miniclient/release/downloadmini.html?v=" + new Random().Next();
					}
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(browserAddress));
				}, () =>
				{
					Environment.Exit(0);
				}, () =>
				 {
					 Environment.Exit(0);
				 }, new string[] { "下载最新", "取 消" });
			}
		}

		// -- 下载编译设置文件
		private void DownloadManifestConfig()
		{
                // Downloads the file named by manifest_address plus manifest_name into
                // tmp_manifest.json; the random t query makes each request URL differ. The
                // completed handler then moves on to CompareLauncherVersion.
                HttpClient.GetHttpClient(null).DownloadFiles((LauncherConfig["manifest_address"].ToString() + LauncherConfig["manifest_name"] + "?t=" + new System.Random().Next()),
					System.IO.Path.Combine(RootPath, TmpManifestName), OnDownloadSetupConfigCompletedHandler, OnDownloadProgressChangedHandler);
        }

		private void OnDownloadSetupConfigCompletedHandler(object sender, AsyncCompletedEventArgs e)
		{
			if (OnDownloadFailed(e))
				return;
			// This is reached only when the download succeeded, so the file read here has been
			// fully written.
			var configString = System.IO.File.ReadAllText(System.IO.Path.Combine(RootPath, TmpManifestName));
			var jsonData = JsonMapper.ToObject(configString);
			RemoteVersionManifest = jsonData;
			_nextState = State.CompareLauncherVersion;
			_nextStateParam = null;
		}

		private void HotfixUpdateCompleted()
		{
			// Runs after every changed file has downloaded. The remote manifest replaces the local
			// one, and then the temporary manifest and the download folder are removed.
			Utils.SaveJsonFile(System.IO.Path.Combine(RootPath, ManifestName), RemoteVersionManifest);
			System.IO.File.Delete(System.IO.Path.Combine(RootPath, TmpManifestName));
			if (System.IO.Directory.Exists(DownloadPath))
				System.IO.Directory.Delete(DownloadPath, true);
			_nextState = State.StartGame;
			_nextStateParam = null;
        }

		// -- 比较更新资源文件
		private void CompareUpdateResManifest()
		{
			_updateLabelHandler.Invoke("检查更新...", 1);

			// Entries are matched by the pair of Name and Uri. Local entries with no remote match
			// are deleted, matched remote entries with a different Hash are updated, and unmatched
			// remote entries are added. Example: local {a.dll,/bin,h1},{old.txt,/,h2} and remote
			// {a.dll,/bin,h9},{new.txt,/,h3} give delete old.txt, update a.dll and add new.txt.
			var localFiles = LocalVersionManifest["list"];
			var remoteFiles = RemoteVersionManifest["list"];

			JsonData localFileData, remoteFileData;
			List<HashFile> deleteFileList = new List<HashFile>();
			List<HashFile> createAndUpdateFileList = new List<HashFile>();
			HashFile fileData;
			// 匹配本地缓存文件,删除目录外的文件
			for (int i = 0; i < localFiles.Count; i++)
			{
				localFileData = localFiles[i];
				var checkDelete = false;
				for (int j = 0; j < remoteFiles.Count; j++)
				{
					remoteFileData = remoteFiles[j];
					if (localFileData["Name"].ToString().Equals(remoteFileData["Name"].ToString()) &&
						localFileData["Uri"].ToString().Equals(remoteFileData["Uri"].ToString()))
					{
						checkDelete = true;
						break;
					}
				}
				if (!checkDelete)
				{
					fileData = new HashFile() { Name = localFileData["Name"].ToString(), Uri = localFileData["Uri"].ToString() };
					deleteFileList.Add(fileData);
				}
			}

			// 匹配远端文件
			localFileData = null;
			for (int i = 0; i < remoteFiles.Count; i++)
			{
				remoteFileData = remoteFiles[i];
				var checkUpdate = false;
				for (int j = 0; j < localFiles.Count; j++)
				{
					localFileData = localFiles[j];
					if (localFileData["Name"].ToString().Equals(remoteFileData["Name"].ToString()) &&
						localFileData["Uri"].ToString().Equals(remoteFileData["Uri"].ToString()))
					{
						checkUpdate = true;
						break;
					}
				}
				// After the break, localFileData holds the matched local entry, so the hash
				// comparison uses that pair.
				if (checkUpdate)//本地存在改远端记录
				{
					if (!localFileData["Hash"].ToString().Equals(remoteFileData["Hash"].ToString()))
					{
						fileData = new HashFile() { Name = remoteFileData["Name"].ToString(), Uri = remoteFileData["Uri"].ToString() };
						Utils.WriteLog("-----------upate " + fileData.Name);
						createAndUpdateFileList.Add(fileData);
					}

				}
				else
				{
					fileData = new HashFile() { Name = remoteFileData["Name"].ToString(), Uri = remoteFileData["Uri"].ToString() };
					Utils.WriteLog("-----------add " + fileData.Name);
					createAndUpdateFileList.Add(fileData);
				}
			}
			DoHotfix(deleteFileList, createAndUpdateFileList);
		}

		private void DoHotfix(List<HashFile> deleteFileList, List<HashFile> createAndUpdateFileList)
		{
			_updateLabelHandler.Invoke("资源更新中...", 1);
			_updateProgressBarHandler.Invoke(0);

			// Deletions count toward the total as well as downloads, so the bar already shows some
			// progress once the deletions are done.
			int totalFiles = deleteFileList.Count + createAndUpdateFileList.Count;
			Utils.WriteLog("delete:" + deleteFileList.Count + "   update:" + createAndUpdateFileList.Count);
			HashFile file;
			string deleteFileName;

			//先删除
			int actDelete = 0;
			for (int i = 0; i < deleteFileList.Count; i++)
			{
				file = deleteFileList[i];
				// Leading slashes are trimmed from Uri because Path.Combine would otherwise treat
				// it as rooted and drop AppDataPath.
				deleteFileName = System.IO.Path.Combine(AppDataPath, file.Uri.TrimStart('/', '\\'), file.Name);
				if (System.IO.File.Exists(deleteFileName))
				{
					System.IO.File.Delete(deleteFileName);
					actDelete++;
				}
			}

			// Example: 2 deletions and 8 updates give floor(2*100/10) = 20. Math.Max keeps the
			// divisor at least 1 when both lists are empty.
			_updateProgressBarHandler.Invoke((int)Math.Floor(deleteFileList.Count * 100.0 / Math.Max(totalFiles, 1)));

			//再开始更新
			Utils.WriteLog("act delete: " + actDelete) ;
			LoopHotFixUpdate(createAndUpdateFileList, 0, totalFiles);
		}

		/// <summary>
		/// Downloads one file per call and calls itself again from the completion callback, so
		/// files arrive strictly one after another. When index reaches the list length, it sets
		/// HotfixUpdateCompleted for the next tick.
		/// </summary>
		private void LoopHotFixUpdate(List<HashFile> createAndUpdateFileList, int index, int totalFiles)
		{
			if (createAndUpdateFileList.Count <= index)
			{
				_updateLabelHandler.Invoke("资源更新完成...", 1);
				Utils.WriteLog("act update: " + index);
				_nextState = State.HotfixUpdateCompleted;
				_nextStateParam = null;
				return;
			}

			var file = createAndUpdateFileList[index];
			var tmpLocalFile = System.IO.Path.Combine(AppDataPath, file.Uri.TrimStart('/', '\\'), file.Name);
			// Creates any missing nested folders of the target path before the download writes
			// into it.
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(tmpLocalFile));
			// The remote URL is download_url + Uri + "/" + Name, followed by a random t query.
			var tmpRemoteFile = RemoteVersionManifest["download_url"] + file.Uri + "/" + file.Name + "?t=" + new System.Random().Next();
			HttpClient.GetHttpClient(null).DownloadFiles(tmpRemoteFile, tmpLocalFile, 
				(object s, AsyncCompletedEventArgs a) => {
				if (OnDownloadFailed(a))
					return;
				index++;
				Utils.WriteLog("file updated: "+ tmpRemoteFile);
				// Progress counts the deletions plus the files already downloaded. Example: with
				// 10 files in total and 8 updates, index is 1 after the first download, giving
				// (10-8+1)*100/10 = 30, and the last download gives 100. totalFiles is at least 1
				// here because the list was non-empty.
				_updateProgressBarHandler.Invoke((int)Math.Floor((totalFiles - createAndUpdateFileList.Count + index)*100.0/ totalFiles));
				LoopHotFixUpdate(createAndUpdateFileList, index, totalFiles);
			});
		}

		// -- 游戏启动
		private void StartGame()
		{
			// Calls App.CurrentApp.ReleaseMutex and then launches app_exe from the app folder with
			// a loginType argument. The next state is ExitLauncher whether or not the exe was
			// found.
			var appPath = System.IO.Path.Combine(AppDataPath, LauncherConfig["app_exe"].ToString());
			if (System.IO.File.Exists(appPath)) {
				//launch
				App.CurrentApp.ReleaseMutex();
				var proc = new System.Diagnostics.Process();
				var info = new System.Diagnostics.ProcessStartInfo(appPath, "loginType=" + GetLoginTypeByChannel());
				proc.StartInfo = info;
				proc.Start();
			} else {
				Utils.WriteLog("cannot find：" + appPath);
				_updateLabelHandler.Invoke("启动失败，建议重新启动或者重新安装", 2);
				LogUpException();
				if (timer != null)
					timer.Stop();
			}
			_nextState = State.ExitLauncher;
			_nextStateParam = null;
		}

		/// <summary>
		/// The channel setting has the form first:second and defaults to 11:30002. The part before
		/// the colon is returned when there is a colon: "12:40001" gives "12", while a value with
		/// no colon gives "11".
		/// </summary>
		private string GetLoginTypeByChannel() 
		{
			string loginType = "11:30002";
            if (LauncherConfig.ContainsKey("channel")) 
			{
				loginType = LauncherConfig["channel"].ToString();
			}
            Utils.WriteLog("running channel:" + loginType);
            string[] types = loginType.Split(':');
			if (types.Length > 1)
				return types[0];
			return "11";
        }

        /// <summary>
        /// Returns "&amp;pf=_" plus the part after the colon, or an empty string when that part is
        /// missing, empty or 30002. Example: "12:40001" gives "&amp;pf=_40001".
        /// </summary>
        private string GetPFParamByChannel()
        {
            string loginType = "11:30002";
            if (LauncherConfig.ContainsKey("channel"))
            {
                loginType = LauncherConfig["channel"].ToString();
            }
            Utils.WriteLog("running channel:" + loginType);
            string[] types = loginType.Split(':');
            string pfParams = null;
            if (types.Length > 1)
                pfParams = types[1];
			if (string.IsNullOrEmpty(pfParams)||pfParams.Equals("30002"))
			{
				pfParams = "";
			}
			else
			{
				pfParams = "&pf=_" + pfParams;
			}
            return pfParams;
        }

        /// <summary>
        /// Maps the channel's second part to an installer folder name: 30002 or no colon gives
        /// "setup", and "12:40001" gives "setup_40001".
        /// </summary>
        private string GetDownloadChannelPath()
		{
			string loginType = "11:30002";
			if (LauncherConfig.ContainsKey("channel"))
			{
				loginType = LauncherConfig["channel"].ToString();
			}
			Utils.WriteLog("running channel:" + loginType);
			string[] types = loginType.Split(':');
			string path;
			if (types.Length > 1)
				path = types[1];
			else
				path = "30002";
			if (path.Equals("30002"))
				return "setup";
			return "setup_" + path;
		}

		// -- 比较启动器版本
		private void CompareLauncherVersion()
		{
			// res is 0 or above when the local launcher is at least the remote app_version, so the
			// resource checks follow directly.
			int res = CheckVersions(_version, new Version(RemoteVersionManifest["app_version"].ToString()));
            Utils.WriteLog("---------检查更新:" + res);
			if (res >= 0)
			{
				_nextState = State.CompareUpdateResVersion;
				_nextStateParam = null;
				return;
			}
			// Each update_tips entry has the form "version#message". The first entry whose version
			// is newer than the local one supplies the message; if that entry has no '#', the loop
			// stops and the default message is used.
			JsonData updateTipsConfig = RemoteVersionManifest["update_tips"];
            string updateTips = null;
			for (int i = 0; i < updateTipsConfig.Count; i++)
			{
				var ts = (string)updateTipsConfig[i];
				Utils.WriteLog("---------update config:"+ ts);
				var tips = ts.Split('#');
                Version checkVersion = new Version(tips[0]);
                if (CheckVersions(_version, checkVersion) < 0)
				{
					if (tips.Length < 2)
						break;
					updateTips = tips[1];
                    break;
                }
            }

            // A result of -1 (same major and minor) offers an optional update, and cancelling or
            // closing it continues to the resource checks. A result of -2 shows a confirm-only
            // warning, and closing it exits the launcher.
            if (res == -1)
			{
				if (updateTips == null)
					updateTips = "微端安装包已更新，是否下载安装？";
				window.ShowMessageBox(MessageDialogWindow.MessageWindowType.ConfirmAndCancel, MessageDialogWindow.MessageWindowInfo.Info, updateTips, () =>
				{
					Utils.WriteLog("-----------user choose to  update launcher");
					_nextState = State.DownloadNewInstaller;
					_nextStateParam = null;
				}, () =>
				{
					Utils.WriteLog("-----------user choose not to  update launcher");
					_nextState = State.CompareUpdateResVersion;
					_nextStateParam = null;
				}, () =>
				{
					Utils.WriteLog("-----------user choose not to  update launcher");
					_nextState = State.CompareUpdateResVersion;
					_nextStateParam = null;
				}, new string[] { "下 载", "取 消" }
				);
			}
			else
			{
				if (updateTips == null)
					updateTips = "抱歉，您的微端版本太低，请下载安装最新版本？";
				window.ShowMessageBox(MessageDialogWindow.MessageWindowType.Confirm, MessageDialogWindow.MessageWindowInfo.Warning, updateTips, () => 
				{
					Utils.WriteLog("-----------user choose to  update launcher");
					_nextState = State.DownloadNewInstaller;
					_nextStateParam = null;
				}, null, ()=>
				{
					Environment.Exit(0);
				}, 
				new string[] { "下载最新" });
			}
		}

		/// <summary>
		/// CompareTo's result is kept when the local version is equal or newer; an older local
		/// version is classified by major and minor. Example: local 1.2.3 against remote 1.2.5
		/// gives -1, and against 1.3.0 gives -2.
		/// </summary>
		private int CheckVersions(Version localVersion, Version remoteVersion)
		{
			int res = localVersion.CompareTo(remoteVersion);
			if (res < 0)
			{
				if (localVersion.Major != remoteVersion.Major || localVersion.Minor != remoteVersion.Minor)
					res = -2;
				else
					res = -1;
			}
			return res;
		}

		// -- 获取launcher
		private void DownloadNewInstaller()
		{
			_updateLabelHandler.Invoke("正在下载安装包...", 1);
			_updateProgressBarHandler.Invoke(0);
			string filePath;
			// channel_setup_address is formatted with {0} as the channel folder and {1} as
			// app_version, while setup_address takes only app_version as {0}.
			if (RemoteVersionManifest.ContainsKey("channel_setup_address")) 
			{
				var path = GetDownloadChannelPath();
				filePath = string.Format(RemoteVersionManifest["channel_setup_address"].ToString(), path, RemoteVersionManifest["app_version"]);
            }
			else
            {
                filePath = string.Format(RemoteVersionManifest["setup_address"].ToString(), RemoteVersionManifest["app_version"]);
            }
			
			Utils.WriteLog("-------download launcher:"+ filePath + "   to:" + DownloadPath + "\\tmp.exe");
			// The installer is saved to download/tmp.exe, which InstallLauncher then runs.
			HttpClient.GetHttpClient(null).DownloadFiles(filePath + "?t="+new Random().Next(), System.IO.Path.Combine(DownloadPath, "tmp.exe"), OnDownloadLauncherCompletedHandler, OnDownloadLauncherProgressChangedHandler);
		}
		private void OnDownloadLauncherProgressChangedHandler(object sender, DownloadProgressChangedEventArgs e)
		{
			_updateProgressBarHandler.Invoke(e.ProgressPercentage);
		}
		private void OnDownloadLauncherCompletedHandler(object sender, AsyncCompletedEventArgs e)
		{
			if (OnDownloadFailed(e))
				return;
			_updateProgressBarHandler.Invoke(100);
			_nextState = State.InstallLauncher;
			_nextStateParam = null;
		}

		private void InstallLauncher()
		{
			var launcherPath = System.IO.Path.Combine(DownloadPath, "tmp.exe");
			// Starts the downloaded installer and then exits. If the file is missing, the timer is
			// stopped without choosing a new state, so the error label stays on screen.
			if (System.IO.File.Exists(launcherPath))
			{
				var proc = new System.Diagnostics.Process();
				var info = new System.Diagnostics.ProcessStartInfo(launcherPath, "");
				proc.StartInfo = info;
				proc.Start();
				_nextState = State.ExitLauncher;
				_nextStateParam = null;
			}
			else
			{
				Utils.WriteLog("cannot find：" + launcherPath);
				_updateLabelHandler.Invoke("安装包没有下载成功，建议自行下载安装", 2);
				LogUpException();
				if (timer != null)
					timer.Stop();
			}
		}

		// -- 比较整体版本
		private void CompareUpdateResVersion()
		{
			_updateLabelHandler.Invoke("检查更新...", 1);
			// Equal manifest version strings skip the per-file comparison and go straight to
			// StartGame. A local manifest without a version key goes to CompareUpdateResManifest.
			if (LocalVersionManifest.ContainsKey("version") && LocalVersionManifest["version"].ToString().Equals(RemoteVersionManifest["version"].ToString()))
			{
				_nextState = State.StartGame;
				_nextStateParam = null;
			}
			else
			{
				_nextState = State.CompareUpdateResManifest;
				_nextStateParam = null;
			}
		}

		// 下载出错或被取消时，下一步按启动失败处理
		private bool OnDownloadFailed(AsyncCompletedEventArgs e)
		{
			if (e.Error == null && !e.Cancelled)
				return false;
			Utils.WriteLog("下载失败", e.Error);
			// A cancellation carries no Error, so an OperationCanceledException is passed in its
			// place. ExitLauncher is set so that NextStep receives the exception, rethrows it and
			// shows the failure dialog before anything exits.
			_nextStateParam = e.Error ?? new OperationCanceledException();
			_nextState = State.ExitLauncher;
			return true;
		}

		/// <summary>
		/// Used for the manifest download; it passes WebClient's percentage straight to the
		/// progress bar.
		/// </summary>
		private void OnDownloadProgressChangedHandler(object sender, DownloadProgressChangedEventArgs e)
		{
			_updateProgressBarHandler.Invoke(e.ProgressPercentage);
        }

        #endregion
    }
}
