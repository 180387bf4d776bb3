using System.Security.Cryptography;
namespace SyteNor;

public class LauncherException : Exception { public LauncherException(string msg) : base(msg) { } }

// cores/helpers compartilhados
public static class Ui
{
    /// <summary>
    /// Frozen brushes can be shared across threads and are cheaper for WPF to render.
    /// </summary>
    static System.Windows.Media.Brush Freeze(System.Windows.Media.SolidColorBrush b) { b.Freeze(); return b; }
    public static readonly System.Windows.Media.Brush Orange = Freeze(new(System.Windows.Media.Color.FromRgb(255,80,0)));  // #FF5000
    public static readonly System.Windows.Media.Brush Green  = Freeze(new(System.Windows.Media.Color.FromRgb(74,222,128)));
    public static readonly System.Windows.Media.Brush Yellow = Freeze(new(System.Windows.Media.Color.FromRgb(250,204,21)));
    public static readonly System.Windows.Media.Brush Red    = Freeze(new(System.Windows.Media.Color.FromRgb(248,113,113)));
    public static readonly System.Windows.Media.Brush Text   = Freeze(new(System.Windows.Media.Color.FromRgb(221,221,221)));
    public static readonly System.Windows.Media.Brush Muted  = Freeze(new(System.Windows.Media.Color.FromRgb(119,119,119)));

    /// <summary>
    /// Formats bytes in 1024 steps up to TB; two decimals only from GB up, e.g. 1610612736 gives
    /// "1.50 GB". Zero or negative prints "0 MB".
    /// </summary>
    public static string Bytes(long b)
    {
        if (b <= 0) return "0 MB";
        double x = b; string[] u = { "B", "KB", "MB", "GB", "TB" }; int i = 0;
        while (x >= 1024 && i < u.Length - 1) { x /= 1024; i++; }
        return (i >= 3 ? x.ToString("0.00") : x.ToString("0")) + " " + u[i];
    }
}
