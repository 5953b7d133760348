/*
 * Selectable option pairing a key with a display name shown by ToString.
 */
namespace KatekizamCitalica.Models;

public sealed class GlasOption
{
    public string Kljuc { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public override string ToString() => Name;
}
