/*
 * Starts the client on the shared GlobalSettings instance. It takes the login type from the launch
 * arguments, makes sure the local data folder exists, and loads the config, cache data, browser
 * engine and game settings in that order before showing the main window. If the config cannot be
 * read, it shows an error box and shuts down.
 */
using oblator.tools;
using System.IO;
using System.Windows;

namespace oblator
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // 启动器传入 loginType=X，须在 InitConfig 之前设置
            foreach (string arg in e.Args)
            {
                if (arg.StartsWith("loginType="))
                {
                    // If several loginType arguments are given, the last one wins.
                    GlobalSettings.RUNNING_LOGIN_TYPE = arg.Substring("loginType=".Length);
                }
            }
            // 日志和缓存文件都写在这个目录下
            Directory.CreateDirectory(GlobalSettings.LOCAL_APP_DATA_PATH);

            GlobalSettings settings = GlobalSettings.GetInstance();
            if (!settings.InitConfig())
            {
                Utils.ShowErrorMessageBox("读取配置文件失败，请重新安装");
                Shutdown();
                return;
            }
            settings.InitCacheData();
            settings.InitializeCef();
            settings.InitGameRunningConfig();
            new MainWindowWinforms().Show();
        }
    }
}
