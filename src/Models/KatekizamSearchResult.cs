/*
 * One search hit: a numbered paragraph together with the id and title of its unit, formatted as a
 * reference.
 */
namespace KatekizamCitalica.Models;

public sealed class KatekizamSearchResult
{
    public int Broj { get; init; }
    public string Tekst { get; init; } = string.Empty;
    public int JedinicaId { get; init; }
    public string JedinicaNaslov { get; init; } = string.Empty;
    public string Reference => $"KKC {Broj} · {JedinicaNaslov}";
    public string Text => Tekst;
}
