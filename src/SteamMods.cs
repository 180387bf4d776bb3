/*
 * Talks to the Steam client through Steamworks.NET to subscribe to, download, check and repair
 * workshop mods. EnsureNative finds and loads the native steam_api64 library, preferring a copy
 * extracted from an embedded resource, and routes the library's imports to it. Init then sets the
 * app id environment variables and connects, leaving a message in Error on failure. Ready gates
 * Shutdown, Pump, PersonaName and the Steam path of InstallFolder; EnsureDownloaded and
 * Unsubscribe call Steam without checking it, so a successful Init must come first. Repair chains
 * unsubscribe, shutdown, folder removal, reconnect and download.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Steamworks;

namespace SyteNor;

/// <summary>Mods via Workshop da Steam, usando a SteamAPI do cliente.</summary>
public static class SteamMods
{
    public const uint DayzAppId = 221100;   // DayZ do Steam (Workshop)

    public static bool Ready { get; private set; }
    public static string Error { get; private set; } = "";

    /// <summary>
    /// _nativeDone limits the search to once per process, even when nothing loaded. _native keeps
    /// the handle that the import resolver hands out.
    /// </summary>
    static bool _nativeDone;
    static IntPtr _native = IntPtr.Zero;

    /// <summary>A dll da SteamAPI vai embutida dentro do .exe. É extraída para a
    /// pasta do launcher e carregada dali (ou da pasta do app, ou da do DayZ).</summary>
    static void EnsureNative()
    {
        if (_nativeDone) return;
        // The flag is set before the search, so a later Init never extracts or probes again.
        _nativeDone = true;

        var candidates = new System.Collections.Generic.List<string>();
        try
        {
            using var s = typeof(SteamMods).Assembly.GetManifestResourceStream("steam_api64.dll");
            // A null stream means nothing is embedded, and only the app and game folders are
            // tried.
            if (s != null)
            {
                var dir = System.IO.Path.Combine(Settings.Dir, "bin");
                System.IO.Directory.CreateDirectory(dir);
                var dst = System.IO.Path.Combine(dir, "steam_api64.dll");
                try
                {
                    // The file is rewritten only when it is missing or its length differs from the
                    // resource.
                    bool stale = !System.IO.File.Exists(dst) || new System.IO.FileInfo(dst).Length != s.Length;
                    if (stale) { using var o = System.IO.File.Create(dst); s.CopyTo(o); }
                }
                catch { }
                // The path is added even if writing failed, since an earlier copy may still load.
                // The Exists check below drops it otherwise.
                candidates.Add(dst);
            }
        }
        catch { }
        candidates.Add(System.IO.Path.Combine(System.AppContext.BaseDirectory, "steam_api64.dll"));
        // Candidates are tried in this order: the extracted copy, the app's own folder, then the
        // game folder when Paths finds one.
        var dz = Paths.DayzDir();
        if (dz != null) candidates.Add(System.IO.Path.Combine(dz, "steam_api64.dll"));

        foreach (var p in candidates)
            if (System.IO.File.Exists(p) && System.Runtime.InteropServices.NativeLibrary.TryLoad(p, out _native)) break;

        // as chamadas da Steamworks.NET passam a usar a dll carregada acima
        if (_native != System.IntPtr.Zero)
        {
            try
            {
                // Every import of the Steamworks.NET assembly whose name starts with steam_api
                // gets this handle; zero leaves other names to default probing. A second resolver
                // for the same assembly throws, which the catch absorbs.
                System.Runtime.InteropServices.NativeLibrary.SetDllImportResolver(
                    typeof(Steamworks.SteamAPI).Assembly,
                    (name, _, _) => name.StartsWith("steam_api", System.StringComparison.OrdinalIgnoreCase)
                                    ? _native : System.IntPtr.Zero);
            }
            catch { }
        }
    }

    /// <summary>Conecta na Steam. App id no ambiente é o que faz o cliente se
    /// identificar como DayZ. Não abre a Steam se ela não estiver rodando.</summary>
    public static bool Init()
    {
        // Once connected, later calls return at once and leave Error unchanged.
        if (Ready) return true;
        Error = "";
        EnsureNative();
        // app id do DayZ no ambiente
        System.Environment.SetEnvironmentVariable("SteamAppId", DayzAppId.ToString());
        System.Environment.SetEnvironmentVariable("SteamGameId", DayzAppId.ToString());
        try
        {
            // A false here returns before SteamAPI.Init is called, with its own message.
            if (!SteamAPI.IsSteamRunning())
            {
                Error = "A Steam não está aberta. Abra a Steam, entre na sua conta e tente de novo.";
                return false;
            }
            if (!SteamAPI.Init())
            {
                Error = "Não consegui conectar na Steam. Confira se a Steam está aberta e logada numa conta que tem o DayZ.";
                return false;
            }
            Ready = true;
            return true;
        }
        catch (DllNotFoundException)
        {
            // Reached when neither the resolved handle nor default probing supplies the library.
            Error = "Arquivo steam_api64.dll não encontrado. Baixe o launcher de novo no site.";
            return false;
        }
        catch (System.Exception ex) { Error = "Erro ao iniciar a Steam: " + ex.Message; return false; }
    }

    public static void Shutdown()
    {
        if (!Ready) return;
        try { SteamAPI.Shutdown(); } catch { }
        // Ready is cleared even if SteamAPI.Shutdown throws, so a later Init connects again.
        Ready = false;
    }

    /// <summary>Roda os callbacks pendentes da Steam.</summary>
    public static void Pump()
    {
        if (!Ready) return;
        // Steam callbacks are processed only when something calls this regularly.
        try { SteamAPI.RunCallbacks(); } catch { }
    }

    public static string PersonaName()
    {
        // Returns an empty string when not connected or when the call throws.
        try { return Ready ? SteamFriends.GetPersonaName() : ""; } catch { return ""; }
    }

    /// <summary>
    /// ulong.Parse throws on a non-numeric or too large id. StatusOf and InstallFolder turn that
    /// into their fallbacks; the other callers let it propagate.
    /// </summary>
    static PublishedFileId_t Pid(string id) => new(ulong.Parse(id));

    /// <summary>
    /// The raw value is cast through int to get EItemState bits.
    /// </summary>
    static EItemState State(PublishedFileId_t id) => (EItemState)(int)SteamUGC.GetItemState(id);
    /// <summary>
    /// An item is ready only when it is installed, needs no update and has no download running or
    /// queued; Installed|NeedsUpdate is not ready.
    /// </summary>
    static bool IsReady(EItemState st) => ((st & EItemState.Installed) != 0)
                                          && ((st & EItemState.NeedsUpdate) == 0)
                                          && ((st & (EItemState.Downloading | EItemState.DownloadPending)) == 0);

    /// <summary>Garante que todos os mods estão instalados e atualizados.
    /// forceCheck pede o download de todos e espera alguns segundos antes de conferir.</summary>
    public static async Task EnsureDownloaded(IList<ModRef> mods, Action<string, double> report, CancellationToken ct, bool forceCheck = false)
    {
        // ids and mods share indexes, so mods[i] names ids[i].
        var ids = mods.Select(m => Pid(m.Id)).ToList();

        // Subscribes each unsubscribed item. When all is true it requests a high-priority download
        // for every item; otherwise only items that are not ready are requested.
        void Kick(bool all)
        {
            for (int i = 0; i < ids.Count; i++)
            {
                var st = State(ids[i]);
                if ((st & EItemState.Subscribed) == 0) SteamUGC.SubscribeItem(ids[i]);
                if (all || !IsReady(st)) SteamUGC.DownloadItem(ids[i], true); // prioridade alta
            }
        }
        Kick(forceCheck);
        // Cancellation during the 2.5 s wait throws before any state is read.
        if (forceCheck) { report("Pedindo para a Steam conferir " + ids.Count + " mods...", 0); await Task.Delay(2500, ct); }

        // Stall tracking: lastChange moves whenever the bytes got or the ready count change, and
        // kicks counts re-requests since the last progress.
        var lastChange = System.DateTime.UtcNow;
        ulong lastBytes = 0;
        int lastDone = -1;
        int kicks = 0;

        while (true)
        {
            ct.ThrowIfCancellationRequested();
            // Callbacks run on each pass, so this loop does not depend on Pump.
            SteamAPI.RunCallbacks();

            int done = 0;
            ulong got = 0, total = 0;
            string? current = null;
            var missing = new List<string>();

            for (int i = 0; i < ids.Count; i++)
            {
                var st = State(ids[i]);
                if (IsReady(st)) { done++; continue; }
                missing.Add(mods[i].Name);
                // Only items reporting a positive total add to the byte sums; the others only add
                // their names to missing.
                if (SteamUGC.GetItemDownloadInfo(ids[i], out var dl, out var tot) && tot > 0)
                {
                    got += dl; total += tot;
                    // current is the first item flagged as downloading. Otherwise the status shows
                    // the first missing name.
                    if (current == null && (st & EItemState.Downloading) != 0) current = mods[i].Name;
                }
            }

            // An empty list returns at once, since 0 ready equals 0 items.
            if (done == ids.Count) { report("Mods prontos!", 1); return; }

            string status = "Baixando mods: " + done + " de " + ids.Count + " prontos";
            if (total > 0) status += "  ·  " + Ui.Bytes((long)got) + " de " + Ui.Bytes((long)total);
            status += "\n" + (current ?? missing[0]);
            // The fraction is the ready items plus the byte share spread over the rest. Example: 4
            // mods, 2 ready and 30 of 100 MB got give (2 + 0.3 × 2) / 4 = 0.65.
            double frac = total > 0 ? (done + (double)got / total * (ids.Count - done)) / ids.Count
                                    : (double)done / ids.Count;
            report(status, frac);

            // Any change in bytes or ready count resets the 45 s timer and the re-request count.
            if (got != lastBytes || done != lastDone) { lastBytes = got; lastDone = done; lastChange = System.DateTime.UtcNow; kicks = 0; }
            else if ((System.DateTime.UtcNow - lastChange).TotalSeconds > 45)
            {
                // After each 45 s without progress the loop re-requests, up to three times. A
                // fourth stall, about 180 s without progress, throws with up to eight missing
                // names.
                if (kicks < 3) { Kick(false); kicks++; lastChange = System.DateTime.UtcNow; }
                else throw new LauncherException(
                    "A Steam parou de baixar estes mods:\n• " + string.Join("\n• ", missing.Take(8)) +
                    "\n\nAbra a Steam > Downloads para ver o motivo (espaço em disco, mod removido da Workshop...) e tente de novo.");
            }
            // Cancellation during this wait ends the loop with an exception.
            await Task.Delay(400, ct);
        }
    }

    /// <summary>Estado do mod na Workshop, para a tela de mods.</summary>
    public static (string text, System.Windows.Media.Brush brush) StatusOf(string id)
    {
        try
        {
            // The checks run in priority order: a download beats a pending update, which beats
            // installed. Installed|Downloading reads "baixando".
            var st = State(Pid(id));
            if ((st & (EItemState.Downloading | EItemState.DownloadPending)) != 0) return ("baixando", Ui.Yellow);
            if ((st & EItemState.NeedsUpdate) != 0) return ("atualização pendente", Ui.Yellow);
            // An installed item that is not subscribed shows a muted "não assinado".
            if ((st & EItemState.Installed) != 0) return (st & EItemState.Subscribed) != 0 ? ("atualizado", Ui.Green) : ("não assinado", Ui.Muted);
            return ("não instalado", Ui.Red);
        }
        catch { return ("–", Ui.Muted); }
    }

    /// <summary>Apaga e baixa de novo um mod (repara download corrompido).</summary>
    public static async Task Repair(ModRef m, Action<string, double> report, CancellationToken ct)
    {
        // Connects here, and again after the Shutdown below, because the Steam calls on both sides
        // need a connection.
        if (!Init()) throw new LauncherException(Error);
        var id = Pid(m.Id);
        // The folder is looked up before unsubscribing, while Steam still reports it.
        var folder = InstallFolder(m.Id);

        report("Removendo " + m.Name + "...", 0.02);
        SteamUGC.UnsubscribeItem(id);
        await Task.Delay(1500, ct);

        // fecha a conexão e espera a pasta sumir
        Shutdown();
        // Waits up to 20 s, checking once a second, for the folder to vanish. A null folder skips
        // the wait.
        for (int i = 0; i < 20 && folder != null && System.IO.Directory.Exists(folder); i++)
            await Task.Delay(1000, ct);

        if (folder != null && System.IO.Directory.Exists(folder))
        {
            // Leftover files are deleted recursively. A failure is ignored, and the download still
            // goes ahead.
            try { System.IO.Directory.Delete(folder, true); } catch { }
        }

        // Shutdown cleared Ready, so this Init connects anew.
        if (!Init()) throw new LauncherException(Error);
        report("Baixando " + m.Name + " de novo...", 0.05);
        SteamUGC.SubscribeItem(id);
        SteamUGC.DownloadItem(id, true);
        await Task.Delay(2500, ct);
        // Returns once Steam reports the item ready; it throws on a stall or on cancellation.
        await EnsureDownloaded(new List<ModRef> { m }, report, ct);

        // se a pasta veio vazia, pede o download de novo
        var got = InstallFolder(m.Id);
        // A ready state with no folder, or with an empty one, still counts as a failed download.
        bool empty = got == null || !System.IO.Directory.EnumerateFileSystemEntries(got).Any();
        if (empty)
        {
            // Makes one extra request with an 8 s wait; a second empty result throws.
            SteamUGC.DownloadItem(id, true);
            await Task.Delay(8000, ct);
            await EnsureDownloaded(new List<ModRef> { m }, report, ct);
            got = InstallFolder(m.Id);
            empty = got == null || !System.IO.Directory.EnumerateFileSystemEntries(got).Any();
            if (empty)
                throw new LauncherException("A Steam não baixou o mod de novo.\nFeche e abra a Steam e tente reparar outra vez.");
        }
    }

    /// <summary>Pasta já com o mod: a que a Steam informa ou a da Workshop.</summary>
    public static string? InstallFolder(string id)
    {
        try
        {
            // The Steam path is used only when connected and when the folder exists; the path
            // buffer is 1024 characters.
            if (Ready && SteamUGC.GetItemInstallInfo(Pid(id), out var sz, out var path, 1024, out var ts)
                     && System.IO.Directory.Exists(path)) return path;
        }
        catch { }
        // The fallback is a subfolder named by the id inside the workshop folder from Paths.
        var wk = Paths.WorkshopDir();
        if (wk != null)
        {
            var p = System.IO.Path.Combine(wk, id);
            if (System.IO.Directory.Exists(p)) return p;
        }
        // Returns null when neither source has a folder.
        return null;
    }

    /// <summary>Desassina o mod.</summary>
    public static void Unsubscribe(string id) => SteamUGC.UnsubscribeItem(Pid(id));
}
