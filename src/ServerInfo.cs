/*
 * Holds one server as read from JSON, together with derived texts for the list. ModIds and
 * SearchText are skipped by the serializer and filled separately. Key uses the ip:qport form
 * stored in favorites and recents, while GamePort and Address give the port used to join.
 * IsFavorite and Ping raise PropertyChanged for themselves and for every property derived from
 * them, so bound cells refresh when only the backing field changes.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Windows;
namespace SyteNor;

public class ServerInfo : INotifyPropertyChanged
{
    [JsonPropertyName("id")]       public int Id  { get; set; }
    [JsonPropertyName("ip")]       public string Ip { get; set; } = "";
    [JsonPropertyName("qport")]    public int Qport { get; set; }
    [JsonPropertyName("gport")]    public int Gport { get; set; }      // porta de JOGO (0 = qport)
    [JsonPropertyName("name")]     public string Name { get; set; } = "";
    [JsonPropertyName("map")]      public string Map { get; set; } = "";
    [JsonPropertyName("players")]  public int Players { get; set; }
    [JsonPropertyName("max")]      public int Max { get; set; }
    [JsonPropertyName("queue")]    public int Queue { get; set; }
    [JsonPropertyName("version")]  public string Version { get; set; } = "";
    [JsonPropertyName("password")] public bool Password { get; set; }
    [JsonPropertyName("battleye")] public bool Battleye { get; set; }
    [JsonPropertyName("fpp")]      public bool Fpp { get; set; }
    [JsonPropertyName("time")]     public string? Time { get; set; }
    [JsonPropertyName("mods")]     public int ModsCount { get; set; }
    [JsonPropertyName("zalvilio")]    public bool Zalvilio { get; set; }
    [JsonPropertyName("description")]  public string? Description { get; set; }

    [JsonIgnore] public List<string> ModIds { get; set; } = new(); // ids da Workshop
    [JsonIgnore] public string SearchText { get; set; } = "";

    [JsonIgnore] public string Key => Ip + ":" + Qport;
    /// <summary>
    /// A gport of 0 or below falls back to qport: gport 0 with qport 27016 gives 27016.
    /// </summary>
    [JsonIgnore] public int GamePort => Gport > 0 ? Gport : Qport;
    [JsonIgnore] public string Address => Ip + ":" + GamePort;  // conexão é sempre nesta porta
    /// <summary>
    /// The queue appears only when it is positive: Players 60, Queue 5, Max 60 gives "60+5/60".
    /// </summary>
    [JsonIgnore] public string PlayersText => Players + (Queue > 0 ? "+" + Queue : "") + "/" + Max;
    [JsonIgnore] public string Perspective => Fpp ? "1PP" : "3PP";
    [JsonIgnore] public string TimeText => !string.IsNullOrEmpty(Time) ? Time! : "–";
    [JsonIgnore] public string LockText => Password ? "🔒" : "";
    [JsonIgnore] public Visibility FhVisibility => Zalvilio ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Uses the count from JSON until ModIds has been filled.
    /// </summary>
    [JsonIgnore] public int ModsShown => ModIds.Count > 0 ? ModIds.Count : ModsCount;

    // ---- favorito
    bool _fav;
    /// <summary>
    /// The setter raises events for Star and StarBrush as well, because both read _fav directly. It
    /// raises them even when the value does not change.
    /// </summary>
    [JsonIgnore] public bool IsFavorite { get => _fav; set { _fav = value; OnChanged(nameof(IsFavorite)); OnChanged(nameof(Star)); OnChanged(nameof(StarBrush)); } }
    [JsonIgnore] public string Star => _fav ? "★" : "☆";
    [JsonIgnore] public System.Windows.Media.Brush StarBrush => _fav ? Ui.Orange : Ui.Muted;

    // ---- ping (mede); repinta a célula sozinho
    int _ping = -2;  // -2 ainda não medido, -1 sem resposta, >=0 ms
    [JsonIgnore] public int Ping
    {
        get => _ping;
        // All four notifications are needed because PingText, PingBrush and PingSort have no
        // setters of their own.
        set { _ping = value; OnChanged(nameof(Ping)); OnChanged(nameof(PingText)); OnChanged(nameof(PingBrush)); OnChanged(nameof(PingSort)); }
    }
    [JsonIgnore] public string PingText => _ping < 0 ? (_ping == -1 ? "–" : "...") : _ping + " ms";
    /// <summary>
    /// The brush is green below 80, yellow from 80 to 149 and red from 150; both negative states
    /// are muted. For example, 120 is yellow.
    /// </summary>
    [JsonIgnore] public System.Windows.Media.Brush PingBrush => _ping < 0 ? Ui.Muted : (_ping < 80 ? Ui.Green : (_ping < 150 ? Ui.Yellow : Ui.Red));
    /// <summary>
    /// Unmeasured (-2) and unanswered (-1) servers share 99999, so both sort after any measured
    /// ping.
    /// </summary>
    [JsonIgnore] public int PingSort => _ping < 0 ? 99999 : _ping;   // sem ping vai pro fim da ordenação

    public event PropertyChangedEventHandler? PropertyChanged;
    void OnChanged(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
