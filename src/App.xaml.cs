using System.IO;
using System.IO.Pipes;
using System.Windows;
namespace SyteNor;

/// <summary>
/// The program's start: one instance only; a second start hands its command line to the first
/// through a named pipe and exits.
/// </summary>
public partial class App : Application
{
    const string InstanceName = "SyteNor.Launcher";
    static Mutex? _mutex;
    static CancellationTokenSource? _pipeCts;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var msg = e.Args.Length > 0 ? string.Join(" ", e.Args) : "show";
        _mutex = new Mutex(true, InstanceName, out bool first);
        if (!first)
        {
            try
            {
                using var pipe = new NamedPipeClientStream(".", InstanceName, PipeDirection.Out);
                pipe.Connect(3000);
                using var w = new StreamWriter(pipe);
                w.Write(msg);
            }
            catch { }
            _mutex.Dispose();
            _mutex = null;
            Shutdown();
            return;
        }
        var win = new MainWindow();
        MainWindow = win;
        win.Show();
        _pipeCts = new CancellationTokenSource();
        _ = Listen(win, _pipeCts.Token);
        if (e.Args.Length > 0) win.HandleMessage(msg);
    }

    /// <summary>
    /// Passes each message from a later start to the window, on the UI thread.
    /// </summary>
    static async Task Listen(MainWindow win, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                using var pipe = new NamedPipeServerStream(InstanceName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await pipe.WaitForConnectionAsync(ct);
                using var r = new StreamReader(pipe);
                var msg = (await r.ReadToEndAsync(ct)).Trim();
                win.Dispatcher.Invoke(() => win.HandleMessage(msg.Length > 0 ? msg : "show"));
            }
            catch (OperationCanceledException) { return; }
            catch { }
        }
    }

    /// <summary>
    /// Lets go of the mutex and the pipe, so that a new process of the updater or the setup can start.
    /// </summary>
    public static void ReleaseSingleInstance()
    {
        _pipeCts?.Cancel();
        try { _mutex?.ReleaseMutex(); } catch { }
        _mutex?.Dispose();
        _mutex = null;
    }

    protected override void OnExit(ExitEventArgs e)
    {
        SteamMods.Shutdown();
        ReleaseSingleInstance();
        base.OnExit(e);
    }
}
