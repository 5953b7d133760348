/*
 * One numbered paragraph; DisplayText puts the number before the text, for example "5. text".
 */
namespace KatekizamCitalica.Models;

public sealed class KatekizamParagraf
{
    public int Broj { get; init; }
    public string Tekst { get; init; } = string.Empty;
    public string DisplayText => $"{Broj}. {Tekst}";
}
