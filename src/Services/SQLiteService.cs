/*
 * Reads units and paragraphs from a SQLite file opened read-only and turns the rows into model
 * objects. Each query opens its own connection and disposes it on return, so the file path is the
 * only shared state. Paragraphs in paragrafi link to units in jedinice through jedinica_id, and
 * part filters use jedinice.dio.
 */
using Microsoft.Data.Sqlite;
using KatekizamCitalica.Models;

namespace KatekizamCitalica.Services;

public sealed class SQLiteService
{
    private readonly string _databasePath;

    public SQLiteService(string databasePath)
    {
        _databasePath = databasePath;
    }

    public bool DatabaseExists()
    {
        return File.Exists(_databasePath);
    }

    public async Task<List<int>> GetDijeloviAsync()
    {
        var dijelovi = new List<int>();

        await using var connection = new SqliteConnection(GetConnectionString());
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();
        // DISTINCT with ORDER BY gives each part number once, in ascending order; an empty table
        // gives an empty list.
        command.CommandText = """
            SELECT DISTINCT dio
            FROM jedinice
            ORDER BY dio;
            """;

        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            dijelovi.Add(reader.GetInt32(0));
        }

        return dijelovi;
    }

    /// <summary>
    /// Language codes that may have their own title column; hr uses the base naslov column.
    /// </summary>
    private static readonly string[] Jezici = ["hr", "en", "de", "it", "es", "fr", "pl", "pt", "sl"];

    public async Task<List<KatekizamJedinica>> GetJediniceAsync(int? dio = null, string jezik = "hr")
    {
        var jedinice = new List<KatekizamJedinica>();

        // A listed code other than hr becomes part of the column name. For example, de reads
        // naslov_de and falls back to naslov where that value is NULL; an unknown code reads
        // naslov.
        var col = jezik != "hr" && Array.IndexOf(Jezici, jezik) >= 0
            ? $"COALESCE(j.naslov_{jezik}, j.naslov)"
            : "j.naslov";

        await using var connection = new SqliteConnection(GetConnectionString());
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();
        // With no part given, the WHERE clause is left out and the $dio parameter is never added,
        // so every unit is returned.
        var filter = dio.HasValue ? "WHERE j.dio = $dio" : "";
        // LEFT JOIN keeps units that have no paragraphs. Their MIN and MAX are NULL and become 0,
        // which KatekizamJedinica treats as having no range.
        command.CommandText = $"""
            SELECT j.id, j.dio, {col} AS naslov, j.podnaslov,
                   COALESCE(MIN(p.broj), 0), COALESCE(MAX(p.broj), 0)
            FROM jedinice j
            LEFT JOIN paragrafi p ON p.jedinica_id = j.id
            {filter}
            GROUP BY j.id
            ORDER BY j.redoslijed;
            """;

        if (dio.HasValue)
        {
            command.Parameters.AddWithValue("$dio", dio.Value);
        }

        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // The subtitle is read only for hr, and a NULL value becomes empty; other languages
            // get an empty subtitle.
            jedinice.Add(new KatekizamJedinica
            {
                Id        = reader.GetInt32(0),
                Dio       = reader.GetInt32(1),
                Naslov    = reader.GetString(2),
                Podnaslov = jezik == "hr" && !reader.IsDBNull(3) ? reader.GetString(3) : string.Empty,
                PrviBroj  = reader.GetInt32(4),
                ZadnjiBroj = reader.GetInt32(5)
            });
        }

        return jedinice;
    }

    public async Task<List<KatekizamParagraf>> GetParagrafiAsync(int jedinicaId)
    {
        var paragrafi = new List<KatekizamParagraf>();

        await using var connection = new SqliteConnection(GetConnectionString());
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT broj, tekst
            FROM paragrafi
            WHERE jedinica_id = $jedinicaId
            ORDER BY broj;
            """;
        command.Parameters.AddWithValue("$jedinicaId", jedinicaId);

        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            paragrafi.Add(new KatekizamParagraf
            {
                Broj = reader.GetInt32(0),
                Tekst = reader.GetString(1)
            });
        }

        return paragrafi;
    }

    public async Task<int?> GetJedinicaZaBrojAsync(int broj)
    {
        await using var connection = new SqliteConnection(GetConnectionString());
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();
        // When no row matches, the scalar is null and the method returns null; LIMIT 1 keeps one
        // row if the same number appears more than once.
        command.CommandText = """
            SELECT jedinica_id
            FROM paragrafi
            WHERE broj = $broj
            LIMIT 1;
            """;
        command.Parameters.AddWithValue("$broj", broj);

        var result = await command.ExecuteScalarAsync();
        return result is null or DBNull ? null : Convert.ToInt32(result);
    }

    public async Task<List<KatekizamSearchResult>> SearchAsync(string searchText, int? dio = null)
    {
        var results = new List<KatekizamSearchResult>();

        await using var connection = new SqliteConnection(GetConnectionString());
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();
        // The two queries differ only in the part filter; both return at most 250 rows, in
        // paragraph order.
        command.CommandText = dio.HasValue
            ? """
              SELECT p.broj, p.tekst, j.id, j.naslov
              FROM paragrafi p
              JOIN jedinice j ON j.id = p.jedinica_id
              WHERE p.tekst LIKE $q AND j.dio = $dio
              ORDER BY p.broj
              LIMIT 250;
              """
            : """
              SELECT p.broj, p.tekst, j.id, j.naslov
              FROM paragrafi p
              JOIN jedinice j ON j.id = p.jedinica_id
              WHERE p.tekst LIKE $q
              ORDER BY p.broj
              LIMIT 250;
              """;
        // The trimmed text is wrapped in wildcards so it matches anywhere; " milost " becomes
        // %milost%. Blank input becomes %% and matches every paragraph, up to the cap.
        command.Parameters.AddWithValue("$q", $"%{searchText.Trim()}%");
        if (dio.HasValue)
        {
            command.Parameters.AddWithValue("$dio", dio.Value);
        }

        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // The unit title comes from the base naslov column, whatever language GetJediniceAsync
            // used.
            results.Add(new KatekizamSearchResult
            {
                Broj = reader.GetInt32(0),
                Tekst = reader.GetString(1),
                JedinicaId = reader.GetInt32(2),
                JedinicaNaslov = reader.GetString(3)
            });
        }

        return results;
    }

    public async Task<int> GetParagrafCountAsync()
    {
        await using var connection = new SqliteConnection(GetConnectionString());
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM paragrafi;";

        // COUNT(*) comes back as a 64-bit integer, so it is converted to int.
        var result = await command.ExecuteScalarAsync();
        return Convert.ToInt32(result);
    }

    /// <summary>
    /// Mode=ReadOnly opens the file without write access, and the connection fails rather than
    /// creating a missing file.
    /// </summary>
    private string GetConnectionString() => $"Data Source={_databasePath};Mode=ReadOnly";
}
