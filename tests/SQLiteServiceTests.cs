/*
 * Runs SQLiteService against katekizam.db in the Data folder next to the test binaries, so the
 * expected ids, numbers and titles below are tied to that file's rows. The tests cover the part
 * list, unit order and filtering, translated titles, paragraphs of a unit, the unit for a
 * paragraph number, text search, and a missing file. xUnit creates a fresh class instance for each
 * test, so each gets its own service object.
 */
using KatekizamCitalica.Services;
using Microsoft.Data.Sqlite;

namespace KatekizamCitalica.Tests;

/// <summary>
/// Runs the view model's calls against the shipped sample database.
/// </summary>
public class SQLiteServiceTests
{
    /// <summary>
    /// Built from AppContext.BaseDirectory so the path resolves against the test output folder
    /// whatever the current directory is.
    /// </summary>
    private readonly SQLiteService _baza = new(Path.Combine(AppContext.BaseDirectory, "Data", "katekizam.db"));

    [Fact]
    public async Task GetDijelovi_ReturnsEachPartOnceInOrder()
    {
        Assert.Equal([0, 1, 2, 3, 4], await _baza.GetDijeloviAsync());
    }

    [Fact]
    public async Task GetJedinice_OrdersByRedoslijedWithRangesAndSubtitles()
    {
        var sve = await _baza.GetJediniceAsync();
        // Ids 3 and 2 are swapped in redoslijed, so id order would fail here.
        Assert.Equal([1, 3, 2, 4, 5, 6, 7, 8, 9], sve.Select(j => j.Id));
        Assert.Equal("br. 1–3", sve[0].RasponBrojeva);
        Assert.Equal("Uvod", sve[0].Podnaslov);
        // A unit with no paragraphs shows no range.
        Assert.Equal(string.Empty, sve.Single(j => j.Id == 7).RasponBrojeva);

        // Filtering by part keeps the redoslijed order, so part 1 gives 3 before 2.
        var prviDio = await _baza.GetJediniceAsync(1);
        Assert.Equal([3, 2], prviDio.Select(j => j.Id));
        Assert.All(prviDio, j => Assert.Equal(1, j.Dio));
    }

    [Fact]
    public async Task GetJedinice_TranslatedTitleFallsBackToCroatian()
    {
        // In part 2 only the first unit has an English title; the second keeps its Croatian one.
        var drugiDio = await _baza.GetJediniceAsync(2, "en");
        Assert.Equal("The sacraments", drugiDio[0].Naslov);
        Assert.Equal("Euharistija", drugiDio[1].Naslov);
        // Subtitles are Croatian only, so other languages get none.
        Assert.Equal(string.Empty, drugiDio[1].Podnaslov);

        // An unknown code is never spliced into the SQL and reads the Croatian title.
        Assert.Equal("Sakramenti", (await _baza.GetJediniceAsync(2, "xx"))[0].Naslov);
    }

    [Fact]
    public async Task GetParagrafi_ReturnsTheUnitsParagraphsByNumber()
    {
        var paragrafi = await _baza.GetParagrafiAsync(1);
        Assert.Equal([1, 2, 3], paragrafi.Select(p => p.Broj));
        Assert.StartsWith("1. Bog je stvorio", paragrafi[0].DisplayText);
        Assert.Empty(await _baza.GetParagrafiAsync(7));
    }

    [Fact]
    public async Task GetJedinicaZaBroj_FindsTheUnitOrNull()
    {
        // Paragraph 6 lies in unit 2, while a number past the last paragraph gives null.
        Assert.Equal(2, await _baza.GetJedinicaZaBrojAsync(6));
        Assert.Null(await _baza.GetJedinicaZaBrojAsync(999));
    }

    [Fact]
    public async Task Search_MatchesTextWithinPartOrEverywhere()
    {
        // The term is padded with spaces and still matches, so the search is expected to ignore
        // surrounding whitespace.
        var svugdje = await _baza.SearchAsync("  Bogu ");
        Assert.Equal([6, 7, 10], svugdje.Select(r => r.Broj));
        // The reference joins "KKC", the paragraph number and the unit title.
        Assert.Equal("KKC 10 · Euharistija", svugdje[2].Reference);
        Assert.Equal(5, svugdje[2].JedinicaId);

        // Restricting to part 1 drops paragraph 10, which lies in unit 5 outside that part.
        Assert.Equal([6, 7], (await _baza.SearchAsync("Bogu", 1)).Select(r => r.Broj));
        Assert.Empty(await _baza.SearchAsync("nepostojeći izraz"));
    }

    [Fact]
    public async Task MissingDatabase_IsReportedAndNotCreated()
    {
        // A new GUID name means no file exists at this path before the test.
        var putanja = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        var baza = new SQLiteService(putanja);
        Assert.False(baza.DatabaseExists());
        await Assert.ThrowsAsync<SqliteException>(() => baza.GetJediniceAsync());
        // Confirms the failed query did not leave a newly created empty database behind.
        Assert.False(File.Exists(putanja));
    }
}
