/*
 * Tests the shared Prijevod.I instance: that it starts in Croatian, that Postavi switches the
 * language and raises the indexer notification, that an unknown code is ignored, and that all nine
 * codes give non-blank text for each key in Kljucevi.
 */
using System.ComponentModel;
using KatekizamCitalica.Services;

namespace KatekizamCitalica.Tests;

public class PrijevodTests
{
    // The keys the view model reads; every language must have a text for each.
    private static readonly string[] Kljucevi =
    [
        "dioAll", "dio0", "dio1", "dio2", "dio3", "dio4", "upisiteZaTraz", "sadrzajUcitava",
        "tekstNijeDostupan", "ucitavanje", "napomenaBr", "odaberiteJedinicu", "odaberiteLijevo",
        "standardno", "kontrast", "standardniFont", "disleksija", "standardniRazmak", "razmak"
    ];

    [Fact]
    public void Postavi_SwitchesLanguageAndRefreshesLabels()
    {
        var prijevod = Prijevod.I;
        // Holds only if no earlier code left the static instance on another language; the finally
        // block puts it back to "hr" so later tests see the same start.
        Assert.Equal("hr", prijevod.Jezik);
        Assert.Equal("Odaberite jedinicu u lijevom izborniku.", prijevod["odaberiteLijevo"]);

        var promjene = new List<string?>();
        PropertyChangedEventHandler handler = (_, e) => promjene.Add(e.PropertyName);
        prijevod.PropertyChanged += handler;
        try
        {
            prijevod.Postavi("en");
            Assert.Equal("en", prijevod.Jezik);
            Assert.Equal("All parts", prijevod["dioAll"]);
            Assert.Contains("Item[]", promjene);

            // An unknown code keeps the current language.
            prijevod.Postavi("xx");
            Assert.Equal("en", prijevod.Jezik);

            foreach (var kod in new[] { "hr", "en", "de", "it", "es", "fr", "pl", "pt", "sl" })
            {
                prijevod.Postavi(kod);
                Assert.Equal(kod, prijevod.Jezik);
                // A missing key or a short row makes the indexer throw, and Assert.All reports
                // that as a failure for the key concerned.
                Assert.All(Kljucevi, k => Assert.False(string.IsNullOrWhiteSpace(prijevod[k])));
            }
        }
        finally
        {
            prijevod.PropertyChanged -= handler;
            // Needed because Prijevod.I is static and outlives this test.
            prijevod.Postavi("hr");
        }
    }
}
