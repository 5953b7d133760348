/*
 * Language option with a code and a name; the flag image path is built from the code.
 */
namespace KatekizamCitalica.Models;

public sealed class JezikOption
{
    public string Kod { get; init; } = string.Empty;
    public string Naziv { get; init; } = string.Empty;
    public string Zastava => $"/Assets/flags/{Kod}.png";
    public override string ToString() => Naziv;
}
