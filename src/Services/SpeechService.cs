using System.IO;
using System.Speech.Synthesis;
using KatekizamCitalica.Models;

namespace KatekizamCitalica.Services;

/// <summary>
/// Govor kroz glasove instalirane u sustavu (hrvatski, ako postoji u Windowsima).
///
/// Tri moguća izvora glasova:
///  1) “Klasični” Microsoft glasovi (instalirani s jezičnim paketom hrvatskog) – pokreću se kroz System.Speech. Najpouzdaniji.
///  2) “Moderni” OneCore glasovi – tekst se sintetizira u privremeni wav koji svira MediaPlayer.
///  3) Azure Neural hrvatski glasovi (Gabrijela/Srećko) – samo ako je ključ zapisan u Data\azure-kljuc.txt; zahtjev ide na internet, a zvuk se sprema u cache.
/// Ako OneCore ili Azure zakaže, prelazi se na sljedeći izvor. Govor se uvijek može zaustaviti pozivom Stop().</summary>
public sealed class SpeechService : IDisposable
{
    private static readonly string DataDir = Path.Combine(AppContext.BaseDirectory, "Data");
    private static readonly string AzureConfigPath = Path.Combine(DataDir, "azure-kljuc.txt");
    private static readonly string GlasPostavkePath = Path.Combine(DataDir, "govor-postavke.txt");
    private static readonly string CacheDir = Path.Combine(DataDir, "govor-cache");

    private readonly SpeechSynthesizer _sapi = new();
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    private System.Windows.Media.MediaPlayer? _player;
    private readonly HttpClient _http = new();
    private bool _playerActive;
    private Glas? _odabrani;
    private List<Glas> _glasovi = new();
    private CancellationTokenSource? _cts;
    private bool _croatianVoiceSelected;
    private bool _disposed;
    private string? _azureKey;
    private string _azureRegion = "westeurope";

    public SpeechService()
    {
        // Captures the dispatcher of the constructing thread. MediaPlayer calls are marshalled to
        // it, so the service should be created on the UI thread.
        _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        try { _sapi.SetOutputToDefaultAudioDevice(); } catch { }
        try { _sapi.Rate = 0; } catch { }
        UcitajAzureKljuc();
        IzgradiPopisGlasova();
        OdaberiPocetniGlas();
    }

    /// <summary>True dok SAPI govori ili MediaPlayer svira zvuk.</summary>
    public bool IsSpeaking
    {
        get
        {
            // Reading State can throw, for example after the synthesizer is disposed, so the
            // MediaPlayer flag alone is then the answer.
            try { return _sapi.State == SynthesizerState.Speaking || _playerActive; }
            catch { return _playerActive; }
        }
    }

    /// <summary>Je li odabran hrvatski glas.</summary>
    public bool HasCroatianVoice => _croatianVoiceSelected;

    // ---------- Izrada popisa svih dostupnih glasova (klasični + OneCore + Azure) ----------

    private void IzgradiPopisGlasova()
    {
        var popis = new List<Glas>();
        // 1) Klasični (System.Speech)
        try
        {
            foreach (var info in _sapi.GetInstalledVoices().Where(v => v.Enabled))
            {
                popis.Add(new Glas(info.VoiceInfo.Name, Nacin.Sapi, info.VoiceInfo.Name));
            }
        }
        catch { }
        // 2) OneCore (Modern) – preskoči one koji se po imenu poklapaju sa SAPI glasom
        try
        {
            // Strips "Microsoft " and " Desktop" so that a classic "Microsoft X Desktop" and a
            // OneCore "Microsoft X" both reduce to "X". The OneCore copy is then skipped and each
            // voice is listed once.
            var postojece = new HashSet<string>(popis.Select(x => x.Prikaz.Replace("Microsoft ", "").Replace(" Desktop", ""))
                                                   , StringComparer.OrdinalIgnoreCase);
            foreach (var info in Windows.Media.SpeechSynthesis.SpeechSynthesizer.AllVoices)
            {
                var prikaz = info.DisplayName.Replace("Microsoft ", "");
                if (postojece.Contains(prikaz)) continue;
                popis.Add(new Glas(info.DisplayName + " (" + info.Language + ")", Nacin.OneCore, info.Id));
            }
        }
        catch { }
        // Sorting happens before the Azure entries are added, so they always stay at the end of
        // the menu.
        popis = popis.OrderBy(v => v.Prikaz).ToList();
        // 3) Azure Neural - dodaj samo ako postoji ključ
        if (!string.IsNullOrEmpty(_azureKey))
        {
            // The Id is the Azure voice name that goes into the SSML. These entries appear only
            // when a key was loaded.
            popis.Add(new Glas("🌐 Gabrijela – hrvatski (Azure)", Nacin.Azure, "hr-HR-GabrijelaNeural"));
            popis.Add(new Glas("🌐 Srećko – hrvatski (Azure)", Nacin.Azure, "hr-HR-SreckoNeural"));
        }
        _glasovi = popis;
    }

    /// <summary>Nazivi svih glasova za izbornik.</summary>
    public List<string> DostupniGlasovi() => _glasovi.Select(g => g.Prikaz).ToList();

    /// <summary>Ime trenutačno odabranog glasa ili null.</summary>
    public string? TrenutniGlas => _odabrani?.Prikaz;

    /// <summary>Odabir glasa po nazivu; odabir se pamti.</summary>
    public void OdaberiGlas(string naziv)
    {
        var glas = _glasovi.FirstOrDefault(g => g.Prikaz == naziv);
        if (glas is null) return;
        Stop();
        _odabrani = glas;
        // The flag follows the chosen voice, by the same rule as at startup.
        _croatianVoiceSelected = JeHrvatski(glas);
        if (glas.Nacin == Nacin.Sapi)
        {
            try { _sapi.SelectVoice(glas.Id); } catch { }
        }
        SpremiOdabraniGlas();
    }

    private void OdaberiPocetniGlas()
    {
        var zapamceni = UcitajZapamceniGlas();
        // The remembered name must match a display name exactly. If that voice is gone, for
        // example because the Azure key was removed, the automatic choice below is used instead.
        if (zapamceni is not null && _glasovi.Any(g => g.Prikaz == zapamceni))
        {
            _odabrani = _glasovi.First(g => g.Prikaz == zapamceni);
        }
        else
        {
            // 1. HR SAPI – najpouzdaniji
            _odabrani = ProbajNaciHrvatskiSapi()
                        ?? _glasovi.FirstOrDefault(g => g.Nacin == Nacin.OneCore && g.Prikaz.Contains("(hr", StringComparison.OrdinalIgnoreCase))
                        ?? _glasovi.FirstOrDefault(g => g.Nacin == Nacin.Azure)
                        ?? _glasovi.FirstOrDefault();
        }
        if (_odabrani is not null)
        {
            // This recomputes the flag even when ProbajNaciHrvatskiSapi had already set it.
            _croatianVoiceSelected = JeHrvatski(_odabrani);
            if (_odabrani.Nacin == Nacin.Sapi)
                try { _sapi.SelectVoice(_odabrani.Id); } catch { }
        }
    }

    /// <summary>
    /// A voice counts as Croatian if it is an Azure voice, a OneCore entry whose label carries
    /// "(hr…)", or a name containing "Matej".
    /// </summary>
    private static bool JeHrvatski(Glas glas)
        => glas.Nacin == Nacin.Azure
           || glas.Prikaz.Contains("(hr", StringComparison.OrdinalIgnoreCase)
           || glas.Prikaz.Contains("Matej", StringComparison.OrdinalIgnoreCase);

    private Glas? ProbajNaciHrvatskiSapi()
    {
        try
        {
            // Takes the first enabled classic voice whose culture language is "hr". The match
            // against the list goes through Id, which for classic voices is the SAPI name.
            var hr = _sapi.GetInstalledVoices().Where(v => v.Enabled)
                          .FirstOrDefault(v => v.VoiceInfo.Culture.TwoLetterISOLanguageName.Equals("hr", StringComparison.OrdinalIgnoreCase));
            if (hr is not null)
            {
                _croatianVoiceSelected = true;
                return _glasovi.FirstOrDefault(g => g.Nacin == Nacin.Sapi && g.Id == hr.VoiceInfo.Name);
            }
        }
        catch { }
        return null;
    }

    // ---------- Govor ----------

    /// <summary>Izgovara navedeni tekst; prethodni govor se prekida. Vraća odmah (ne blokira UI).
    /// Ako odabrani izvor zakaže, prelazi se na OneCore pa na SAPI.</summary>
    public void Speak(string text)
    {
        if (string.IsNullOrWhiteSpace(text) || _disposed) return;
        // Cancels any previous utterance before a new token is created, so only one source plays
        // at a time.
        Stop();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        // The voice is captured now, so choosing another voice during synthesis does not affect
        // this utterance.
        var glas = _odabrani;
        // Runs off the calling thread so the UI is not blocked. The catches inside keep speech
        // errors from escaping the fire-and-forget task.
        _ = Task.Run(async () =>
        {
            try
            {
                switch (glas?.Nacin)
                {
                    case Nacin.OneCore:
                        if (!await ProbajOneCoreAsync(text, glas.Id, token)) await SapiSpeakAsync(text, token);
                        break;
                    case Nacin.Azure:
                        if (!await ProbajAzureAsync(text, glas.Id, token))
                        {
                            // null asks OneCore for the first Croatian voice or the system
                            // default. Classic SAPI is the last resort.
                            if (!await ProbajOneCoreAsync(text, null, token)) await SapiSpeakAsync(text, token);
                        }
                        break;
                    default:
                        await SapiSpeakAsync(text, token);
                        break;
                }
            }
            catch (OperationCanceledException) { }
            catch { /* pogreška u govoru ne smije srušiti aplikaciju */ }
        }, CancellationToken.None);
    }

    /// <summary>Čita jedan paragraf: broj pa tekst.</summary>
    public void CitajParagraf(KatekizamParagraf paragraf) => Speak(paragraf.DisplayText);

    /// <summary>Čita naslov jedinice, pa njezine paragrafe redom.</summary>
    public void CitajJedinicu(string naslov, List<KatekizamParagraf> paragrafi)
        => Speak(string.Join(Environment.NewLine, paragrafi.Select(p => p.DisplayText).Prepend(naslov)));

    /// <summary>Klasičan System.Speech govor (pouzdan).</summary>
    private async Task SapiSpeakAsync(string text, CancellationToken token)
    {
        // Continuations run asynchronously so that awaiting code does not run inside the SAPI
        // SpeakCompleted event.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        void Completed(object? s, SpeakCompletedEventArgs e)
        {
            if (e.Cancelled) tcs.TrySetCanceled();
            else if (e.Error is not null) tcs.TrySetException(e.Error);
            else tcs.TrySetResult(true);
        }
        // The handler is attached before SpeakAsync, so a completion that arrives immediately is
        // not missed. It is detached in finally, so repeated calls do not pile up handlers.
        _sapi.SpeakCompleted += Completed;
        // Cancelling the token cancels all queued SAPI speech. The completion then reports
        // Cancelled, and the await throws OperationCanceledException.
        await using var reg = token.Register(() =>
        {
            try { _sapi.SpeakAsyncCancelAll(); } catch { }
        }).ConfigureAwait(false);
        try
        {
            _sapi.SpeakAsync(text);
            await tcs.Task.ConfigureAwait(false);
        }
        finally { _sapi.SpeakCompleted -= Completed; }
    }

    /// <summary>OneCore/Modern govor: sintetizira u wav pa svira u WPF MediaPlayeru. Vraća false ako sinteza ne uspije.</summary>
    private async Task<bool> ProbajOneCoreAsync(string text, string? voiceId, CancellationToken token)
    {
        try
        {
            using var sintezica = new Windows.Media.SpeechSynthesis.SpeechSynthesizer();
            var glas = voiceId is null
                ? Windows.Media.SpeechSynthesis.SpeechSynthesizer.AllVoices.FirstOrDefault(v => v.Language.StartsWith("hr", StringComparison.OrdinalIgnoreCase))
                  ?? Windows.Media.SpeechSynthesis.SpeechSynthesizer.DefaultVoice
                : Windows.Media.SpeechSynthesis.SpeechSynthesizer.AllVoices.FirstOrDefault(v => v.Id == voiceId);
            if (glas is null) return false;
            sintezica.Voice = glas;
            var stream = await sintezica.SynthesizeTextToStreamAsync(text);
            // A new GUID per file keeps overlapping or quickly repeated calls from writing to the
            // same temp file.
            var wavPath = Path.Combine(Path.GetTempPath(), "ks-katekizam-" + Guid.NewGuid().ToString("N") + ".wav");
            try
            {
                await using (var fs = File.Create(wavPath))
                {
                    await using var readable = stream.AsStreamForRead();
                    await readable.CopyToAsync(fs, token).ConfigureAwait(false);
                }
                return await OdsvirajWavAsync(wavPath, token).ConfigureAwait(false);
            }
            // The temp wav is deleted after playback ends, fails or is cancelled. Deletion errors
            // are ignored.
            finally { try { File.Delete(wavPath); } catch { } }
        }
        catch (OperationCanceledException) { throw; }
        catch { return false; }
    }

    /// <summary>Učitava ključ i regiju za Azure iz Data\azure-kljuc.txt (redovi "kljuc=..." i "regija=..."). Bez ključa Azure glasovi nisu dostupni.</summary>
    private void UcitajAzureKljuc()
    {
        try
        {
            if (!File.Exists(AzureConfigPath)) return;
            foreach (var red in File.ReadAllLines(AzureConfigPath))
            {
                // Limit 2 keeps any '=' inside the value. Lines without '=' are ignored.
                var dio = red.Split('=', 2);
                if (dio.Length != 2) continue;
                switch (dio[0].Trim().ToLowerInvariant())
                {
                    case "kljuc": _azureKey = dio[1].Trim(); break;
                    case "regija": _azureRegion = dio[1].Trim(); break;
                }
            }
            // An empty or whitespace key counts as no key, so the Azure voices are not offered.
            if (string.IsNullOrWhiteSpace(_azureKey)) _azureKey = null;
        }
        catch { _azureKey = null; }
    }

    /// <summary>Azure Neural hrvatski glas. Zvuk se sprema u cache po glasu i tekstu, pa se isti tekst ne traži ponovo.</summary>
    private async Task<bool> ProbajAzureAsync(string text, string voice, CancellationToken token)
    {
        if (string.IsNullOrEmpty(_azureKey) || string.IsNullOrEmpty(voice)) return false;
        try
        {
            Directory.CreateDirectory(CacheDir);
            string kljuc;
            using (var sha = System.Security.Cryptography.SHA1.Create())
            {
                // The cache key is a SHA-1 of "voice|text", written as 40 hex characters. The same
                // text with a different voice gets a different file.
                var bytes = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(voice + "|" + text));
                kljuc = Convert.ToHexString(bytes);
            }
            var wavPath = Path.Combine(CacheDir, "azure-" + kljuc + ".wav");
            if (!File.Exists(wavPath))
            {
                // The text is XML-escaped so characters like '<' or '&' in catechism text do not
                // break the SSML.
                var ssml = "<speak version='1.0' xml:lang='hr-HR'><voice name='" + voice + "'>" + System.Security.SecurityElement.Escape(text) + "</voice></speak>";
                using var req = new HttpRequestMessage(HttpMethod.Post, "https://" + _azureRegion + ".tts.speech.microsoft.com/cognitiveservices/v1");
                req.Headers.Add("Ocp-Apim-Subscription-Key", _azureKey);
                // Requests 24 kHz 16-bit mono RIFF PCM, which MediaPlayer can play directly as a
                // .wav file.
                req.Headers.Add("X-Microsoft-OutputFormat", "riff-24khz-16bit-mono-pcm");
                req.Content = new StringContent(ssml, System.Text.Encoding.UTF8, "application/ssml+xml");
                using var resp = await _http.SendAsync(req, token).ConfigureAwait(false);
                // A failed HTTP status writes nothing to the cache and returns false, so Speak
                // falls back to OneCore or SAPI.
                if (!resp.IsSuccessStatusCode) return false;
                var bajt = await resp.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                // The file is written only after the whole body has arrived, and a write that is
                // cancelled or fails is deleted, so no partial cache entry remains.
                try { await File.WriteAllBytesAsync(wavPath, bajt, token).ConfigureAwait(false); }
                catch { try { File.Delete(wavPath); } catch { } throw; }
            }
            return await OdsvirajWavAsync(wavPath, token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) { throw; }
        catch { return false; }
    }

    /// <summary>Svira wav i završava kad zvuk završi.</summary>
    private Task<bool> OdsvirajWavAsync(string wavPath, CancellationToken token)
    {
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // MediaPlayer is tied to the dispatcher thread, so it is created and driven only through
        // Invoke. One instance is reused for all playback.
        _dispatcher.Invoke(() =>
        {
            if (_player is null) _player = new System.Windows.Media.MediaPlayer();
            void Zavrseno(object? s, EventArgs e)
            {
                // Both handlers are detached on either outcome, so later playback on the reused
                // player does not complete this task.
                _player!.MediaEnded -= Zavrseno;
                _player!.MediaFailed -= Pogreska;
                _playerActive = false;
                tcs.TrySetResult(true);
            }
            void Pogreska(object? s, System.Windows.Media.ExceptionEventArgs e)
            {
                _player!.MediaEnded -= Zavrseno;
                _player!.MediaFailed -= Pogreska;
                _playerActive = false;
                tcs.TrySetResult(false);
            }
            _player.MediaEnded += Zavrseno;
            _player.MediaFailed += Pogreska;
            _playerActive = true;
            _player.Open(new Uri(wavPath));
            _player.Play();
        });
        // On cancellation the player is stopped and closed on the UI thread, and the task ends as
        // cancelled.
        token.Register(() =>
        {
            try { _dispatcher.Invoke(() => { try { _player?.Stop(); _player?.Close(); } catch { } _playerActive = false; }); } catch { }
            tcs.TrySetCanceled();
        });
        return tcs.Task;
    }

    /// <summary>Zaustavlja govor bez obzira odakle je došao (SAPI ili MediaPlayer).</summary>
    public void Stop()
    {
        try { _cts?.Cancel(); } catch { }
        try { _sapi.SpeakAsyncCancelAll(); } catch { }
        // Invoke is synchronous, so once Stop returns the player is already stopped and IsSpeaking
        // no longer sees it.
        try { _dispatcher.Invoke(() => { try { _player?.Stop(); _player?.Close(); } catch { } _playerActive = false; }); } catch { }
    }

    // ---------- Pamćenje odabranog glasa ----------

    private string? UcitajZapamceniGlas()
    {
        try
        {
            if (!File.Exists(GlasPostavkePath)) return null;
            foreach (var red in File.ReadAllLines(GlasPostavkePath))
            {
                var dio = red.Split('=', 2);
                if (dio.Length == 2 && dio[0].Trim() == "glas")
                {
                    var v = dio[1].Trim();
                    // An empty saved value means no remembered voice.
                    return v.Length == 0 ? null : v;
                }
            }
        }
        catch { }
        return null;
    }

    private void SpremiOdabraniGlas()
    {
        try
        {
            Directory.CreateDirectory(DataDir);
            // Stores the display name, because OdaberiPocetniGlas matches on Prikaz. A missing
            // selection is written as an empty value.
            File.WriteAllText(GlasPostavkePath, "glas=" + (_odabrani?.Prikaz ?? string.Empty) + Environment.NewLine);
        }
        catch { }
    }

    // ---------- Pomoćni tipovi ----------

    private enum Nacin { Sapi, OneCore, Azure }
    private sealed record Glas(string Prikaz, Nacin Nacin, string Id);

    // ---------- Dispose ----------

    public void Dispose()
    {
        // Repeated Dispose calls do nothing. _disposed also makes Speak ignore later requests.
        if (_disposed) return;
        _disposed = true;
        Stop();
        _sapi.Dispose();
        _http.Dispose();
    }
}
