/*
 * Plain data for mods. ModInfo is filled from JSON through its lowercase property names, ModRef
 * pairs an id with a display name for download calls, and ModRow and MyModRow hold the text and
 * brushes for the mod lists. Their derived texts are recomputed from Size and UsedBy on every
 * read.
 */
using System.Text.Json.Serialization;
namespace SyteNor;

public class ModInfo
{
    [JsonPropertyName("id")]      public string Id { get; set; } = "";
    [JsonPropertyName("name")]    public string Name { get; set; } = "";
    [JsonPropertyName("servers")] public int Servers { get; set; }
    [JsonPropertyName("players")] public int Players { get; set; }
}

public record ModRef(string Id, string Name);

// mod do servidor, já com estado (pra tela de mods)
public class ModRow
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Status { get; set; } = "";
    public System.Windows.Media.Brush StatusBrush { get; set; } = Ui.Muted;
}

// mod já no PC
public class MyModRow
{
    public string Id { get; set; } = "";            // id Workshop
    public string Name { get; set; } = "";
    public string Folder { get; set; } = "";
    public long Size { get; set; }
    /// <summary>
    /// Size 3,221,225,472 gives "3.00 GB", with the decimal separator of the current culture; 0 or
    /// less gives "0 MB".
    /// </summary>
    public string SizeText => Ui.Bytes(Size);
    public int UsedBy { get; set; }                  // quantos servidores usam
    /// <summary>
    /// For example, 0 gives "nenhum servidor", 1 gives "1 servidor" and 3 gives "3 servidores".
    /// </summary>
    public string UsedText => UsedBy <= 0 ? "nenhum servidor" : UsedBy + (UsedBy == 1 ? " servidor" : " servidores");
    public System.Windows.Media.Brush UsedBrush => UsedBy <= 0 ? Ui.Muted : Ui.Text;
    // estado (preenchido depois, pela Steam)
    public string Status { get; set; } = "–";
    public System.Windows.Media.Brush StatusBrush { get; set; } = Ui.Muted;
}
