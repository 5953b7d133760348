/*
 * Selectable option with a key, an editable display name and an optional number; ToString shows
 * the name.
 */
namespace KatekizamCitalica.Models;

public sealed class DioOption
{
    public string Kljuc { get; init; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int? Value { get; init; }
    public override string ToString() => Name;
}
