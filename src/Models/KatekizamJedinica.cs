/*
 * Describes one unit with its part, its titles and its first and last paragraph numbers.
 */
namespace KatekizamCitalica.Models;

public sealed class KatekizamJedinica
{
    public int Id { get; init; }
    public int Dio { get; init; }
    public string Naslov { get; init; } = string.Empty;
    public string Podnaslov { get; init; } = string.Empty;
    public int PrviBroj { get; init; }
    public int ZadnjiBroj { get; init; }
    public string Name => Naslov;

    /// <summary>
    /// A PrviBroj of 0 means the unit has no paragraphs, so no range is shown; 27 and 49 give "br.
    /// 27–49".
    /// </summary>
    public string RasponBrojeva => PrviBroj > 0
        ? $"br. {PrviBroj}–{ZadnjiBroj}"
        : string.Empty;
}
