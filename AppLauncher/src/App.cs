/*
 * Keeps the launcher to a single running instance with a named system mutex. OnStartup tries to
 * create the mutex with initial ownership; if it already exists, it shows a notice and shuts down
 * before base.OnStartup runs. The _mutexAcquired flag records whether this process owns the mutex,
 * so ReleaseMutex, called from OnExit, releases it only when owned and then disposes it. Other
 * startup failures show an error dialog and shut down with exit code 1.
 */
using System;
using System.Threading;
using System.Windows;
using static AppLauncher.Utils;

namespace AppLauncher
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private static Mutex _mutex;

        private static bool _mutexAcquired;

        public static App CurrentApp => (App)Current;

        protected override void OnStartup(StartupEventArgs e)
        {
            // 互斥体ID
            const string mutexId = "{4887BE65-1DCF-4854-BB74-99BE65F08011}";

            try
            {
                // createNew is true only when this call created the mutex and so received initial
                // ownership; if the name already exists, the handle is opened without ownership.
                _mutex = new Mutex(true, mutexId, out bool createNew);
                _mutexAcquired = createNew;
                ResetLog();
                WriteLog("mutexId:" + mutexId);

                if (!createNew)
                {
                    MessageBox.Show("应用程序已启动", "提示", MessageBoxButton.OK);
                    // The return skips base.OnStartup, so this instance never continues normal
                    // startup while shutting down.
                    Current.Shutdown();
                    return;
                }

                base.OnStartup(e);
            }
            catch (AbandonedMutexException)
            {
                // 处理被遗弃的互斥体
                _mutexAcquired = true;
                // If the constructor threw, _mutex stays null and ReleaseMutex later does nothing;
                // the flag only marks this instance as the one that continues startup.
                base.OnStartup(e);
            }
            catch (UnauthorizedAccessException ex)
            {
                // 权限相关错误
                MessageBox.Show($"权限不足: {ex.Message}\n\n请尝试以管理员权限运行程序。",
                    "权限错误", MessageBoxButton.OK, MessageBoxImage.Error);
                Current.Shutdown(1);
            }
            catch (Exception ex)
            {
                // 其他启动异常
                MessageBox.Show($"应用程序启动失败: {ex.Message}",
                    "严重错误", MessageBoxButton.OK, MessageBoxImage.Error);
                Current.Shutdown(1);
            }
        }

        public void ReleaseMutex()
        {
            if (_mutex != null)
            {
                try
                {
                    // 仅当本实例获取到互斥体时才释放
                    if (_mutexAcquired)
                    {
                        // Releasing a mutex that is not owned throws ApplicationException, which
                        // is why ownership is checked first and the exception is caught and logged
                        // below.
                        _mutex.ReleaseMutex();
                    }
                }
                catch (ApplicationException ex)
                {
                    // 处理不属于本线程的异常
                    WriteLog($"互斥体释放异常: {ex.Message}");
                }
                catch (AbandonedMutexException ex)
                {
                    // 处理被遗弃的互斥体
                    WriteLog($"互斥体被遗弃: {ex.Message}");
                }
                finally
                {
                    try
                    {
                        // Dispose runs even when the release failed, and the inner finally clears
                        // both fields, so a repeated call finds _mutex null and returns at once.
                        _mutex.Dispose();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        _mutex = null;
                        _mutexAcquired = false;
                    }
                }
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The mutex is released before the base exit handling runs.
            ReleaseMutex();
            base.OnExit(e);
        }
    }
}
