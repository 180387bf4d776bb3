// STAND-IN: replaces Steamworks.NET and the Steam client behind it, which can't be had here.
// Only the members that SteamMods calls. The "Steam client" is a folder named by the environment
// variable STEAM_STUB: Steam runs while that folder exists, STEAM_STUB/workshop/<id>/ is the
// Workshop that items are downloaded from, and an item installs into
// STEAM_STUB/steamapps/workshop/content/<SteamAppId>/<id>. Subscriptions live in the process.
namespace Steamworks;

/// <summary>Workshop item state flags, with Steam's values.</summary>
[Flags]
public enum EItemState
{
    None = 0,
    Subscribed = 1,
    Installed = 4,
    NeedsUpdate = 8,
    Downloading = 16,
    DownloadPending = 32,
}

/// <summary>Id of a published Workshop item.</summary>
public readonly record struct PublishedFileId_t(ulong Value)
{
    public override string ToString() => Value.ToString();
}

public static class SteamAPI
{
    /// <summary>The stand-in's client folder, or null when none is set.</summary>
    internal static string? Root => Environment.GetEnvironmentVariable("STEAM_STUB") is { Length: > 0 } r ? r : null;

    internal static bool Initialized;

    public static bool IsSteamRunning() => Root != null && Directory.Exists(Root);

    public static bool Init() => Initialized = IsSteamRunning();

    public static void Shutdown() => Initialized = false;

    /// <summary>Downloads end at once here, so there is nothing to call back.</summary>
    public static void RunCallbacks() { }
}

public static class SteamFriends
{
    public static string GetPersonaName() => Environment.UserName;
}

public static class SteamUGC
{
    static readonly HashSet<ulong> Subscribed = new();

    static string Source(PublishedFileId_t id) => Path.Combine(SteamAPI.Root ?? "", "workshop", id.ToString());

    static string Installed(PublishedFileId_t id) =>
        Path.Combine(SteamAPI.Root ?? "", "steamapps", "workshop", "content",
                     Environment.GetEnvironmentVariable("SteamAppId") ?? "0", id.ToString());

    public static uint GetItemState(PublishedFileId_t id)
    {
        var st = EItemState.None;
        lock (Subscribed) if (Subscribed.Contains(id.Value)) st |= EItemState.Subscribed;
        if (Directory.Exists(Installed(id))) st |= EItemState.Installed;
        return (uint)st;
    }

    public static void SubscribeItem(PublishedFileId_t id)
    {
        lock (Subscribed) Subscribed.Add(id.Value);
        DownloadItem(id, true);
    }

    /// <summary>Like Steam, unsubscribing deletes the installed item.</summary>
    public static void UnsubscribeItem(PublishedFileId_t id)
    {
        lock (Subscribed) Subscribed.Remove(id.Value);
        if (Directory.Exists(Installed(id))) Directory.Delete(Installed(id), true);
    }

    /// <summary>Copies the item from the Workshop folder into place; false when it isn't there.</summary>
    public static bool DownloadItem(PublishedFileId_t id, bool highPriority)
    {
        if (!SteamAPI.Initialized || !Directory.Exists(Source(id))) return false;
        Copy(Source(id), Installed(id));
        return true;
    }

    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
        foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
    }

    /// <summary>Nothing is ever in flight.</summary>
    public static bool GetItemDownloadInfo(PublishedFileId_t id, out ulong downloaded, out ulong total)
    {
        downloaded = total = 0;
        return false;
    }

    public static bool GetItemInstallInfo(PublishedFileId_t id, out ulong sizeOnDisk, out string folder, uint folderSize, out uint timeStamp)
    {
        folder = Installed(id);
        sizeOnDisk = 0; timeStamp = 0;
        if (!Directory.Exists(folder)) { folder = ""; return false; }
        foreach (var f in new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories)) sizeOnDisk += (ulong)f.Length;
        timeStamp = (uint)new DateTimeOffset(Directory.GetLastWriteTimeUtc(folder)).ToUnixTimeSeconds();
        return true;
    }
}
