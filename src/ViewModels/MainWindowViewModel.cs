/*
 * Drives the main reading window by holding the collections the UI binds to, the current
 * selections, the display settings and the commands. Choosing a dio reloads the jedinice from
 * SQLiteService, and choosing a jedinica loads its paragrafi. Search results and go-to-number both
 * end in OpenParagrafAsync, which selects the matching jedinica and highlights one paragraf.
 * Display settings are read once in the constructor from a key=value text file and rewritten in
 * full whenever one of them changes. The IsBusy flag is raised during the list loads and disables
 * the navigation, search and open commands while it is set.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using KatekizamCitalica.Models;
using KatekizamCitalica.Services;

namespace KatekizamCitalica.ViewModels;

public sealed class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Bounds shared by the settings loader's clamp and the two font-size commands.
    /// </summary>
    private const double MinFontSize = 14;
    private const double MaxFontSize = 40;

    /// <summary>
    /// Built in the constructor from the katekizam.db path under the application's Data folder. It
    /// is the only data source for jedinice, paragrafi and search.
    /// </summary>
    private readonly SQLiteService _sqliteService;
    private readonly SpeechService _govorService = new();
    private DioOption? _selectedDio;
    private JezikOption? _selectedJezik;
    /// <summary>
    /// Set only after LoadOptions fills Jezici, so the initial language selection does not run the
    /// SelectedJezik side effects.
    /// </summary>
    private bool _jezikInit;
    private string? _selectedWindowsGlas;
    /// <summary>
    /// Plays the same role as _jezikInit for the voice list: OdaberiGlas is not called while the
    /// initial voice is assigned.
    /// </summary>
    private bool _glasInit;
    private KatekizamJedinica? _selectedJedinica;
    private KatekizamSearchResult? _selectedSearchResult;
    private KatekizamParagraf? _highlightedParagraf;
    /// <summary>
    /// Default used when the settings file is missing or has no valid font line.
    /// </summary>
    private double _baseFontSize = 18;
    private string _searchText = string.Empty;
    private string _goToNumberText = string.Empty;
    private string _jedinicaTitle = "Odaberite jedinicu";
    private string _jedinicaSubtitle = "Sadržaj se učitava iz baze podataka";
    private string _statusMessage = "Odaberite jedinicu u lijevom izborniku.";
    private string _searchStatusMessage = "Upišite riječ ili izraz koji želite pronaći.";
    private bool _isHighContrast;
    private bool _useDyslexicFont;
    private bool _extraSpacing;
    private bool _postavkeUcitane;
    /// <summary>
    /// Stays false until UcitajPrikazPostavke finishes, even after a failure. This keeps
    /// SpremiPrikazPostavke from writing the file before it has been read.
    /// </summary>
    private bool _isBusy;

    public ObservableCollection<DioOption> Dijelovi { get; } = new();

    public ObservableCollection<JezikOption> Jezici { get; } = new();

    public ObservableCollection<string> WindowsGlasovi { get; } = new();

    public ObservableCollection<KatekizamJedinica> Jedinice { get; } = new();

    public ObservableCollection<KatekizamParagraf> Paragrafi { get; } = new();

    public ObservableCollection<KatekizamSearchResult> SearchResults { get; } = new();

    public ICommand PreviousJedinicaCommand { get; }

    public ICommand NextJedinicaCommand { get; }

    public ICommand SearchCommand { get; }

    public ICommand ClearSearchCommand { get; }

    public ICommand OpenSearchResultCommand { get; }

    public ICommand GoToNumberCommand { get; }

    public ICommand IncreaseFontCommand { get; }

    public ICommand DecreaseFontCommand { get; }

    public ICommand ToggleContrastCommand { get; }

    public ICommand ReadAloudCommand { get; }

    public ICommand StopReadingCommand { get; }

    public ICommand ToggleDyslexicFontCommand { get; }

    public ICommand ToggleSpacingCommand { get; }

    /// <summary>
    /// Disabled when nothing is selected or the selection is the first entry.
    /// </summary>
    public bool CanGoToPreviousJedinica
        => SelectedJedinica is not null && Jedinice.IndexOf(SelectedJedinica) > 0;

    public bool CanGoToNextJedinica
    {
        get
        {
            if (SelectedJedinica is null)
            {
                return false;
            }

            // IndexOf gives -1 when the selected jedinica is no longer in Jedinice, and the index
            // >= 0 test then returns false. With 5 entries, index 4 is the last one, so the result
            // is false.
            var index = Jedinice.IndexOf(SelectedJedinica);
            return index >= 0 && index < Jedinice.Count - 1;
        }
    }

    public JezikOption? SelectedJezik
    {
        get => _selectedJezik;
        set
        {
            // A language change stops speech, sets the new code on Prijevod.I, and rebuilds the
            // translated dio names and labels. It then reloads the jedinice in the new language,
            // fire-and-forget. The reload is skipped when IsBusy is already set.
            if (SetProperty(ref _selectedJezik, value) && value is not null && _jezikInit)
            {
                _govorService.Stop();
                Prijevod.I.Postavi(value.Kod);
                LokalizirajDijelove();
                LokalizirajPoruke();
                _ = ReloadJediniceAsync();
            }
        }
    }

    /// <summary>
    /// Language code read from Prijevod.I. Paragraph text and search are used only when it equals
    /// "hr".
    /// </summary>
    private string Jezik => Prijevod.I.Jezik;

    public string? SelectedWindowsGlas
    {
        get => _selectedWindowsGlas;
        set
        {
            if (SetProperty(ref _selectedWindowsGlas, value) && value is not null && _glasInit)
            {
                _govorService.OdaberiGlas(value);
            }
        }
    }

    /// <summary>
    /// Exposed so the view can show the voice picker only when there is a choice.
    /// </summary>
    public bool ImaViseGlasova => WindowsGlasovi.Count > 1;

    public DioOption? SelectedDio
    {
        get => _selectedDio;
        set
        {
            // Fire-and-forget reload. Code that changes the dio internally writes _selectedDio
            // directly to avoid this reload.
            if (SetProperty(ref _selectedDio, value) && value is not null)
            {
                _ = ReloadJediniceAsync();
            }
        }
    }

    public KatekizamJedinica? SelectedJedinica
    {
        get => _selectedJedinica;
        set
        {
            // Every change, including to null, starts LoadParagrafiAsync without awaiting it.
            // ResetReadingArea and OpenParagrafAsync assign the field instead, so no second load
            // is started.
            if (SetProperty(ref _selectedJedinica, value))
            {
                _ = LoadParagrafiAsync();
            }
        }
    }

    public KatekizamSearchResult? SelectedSearchResult
    {
        get => _selectedSearchResult;
        set => SetProperty(ref _selectedSearchResult, value);
    }

    public KatekizamParagraf? HighlightedParagraf
    {
        get => _highlightedParagraf;
        set => SetProperty(ref _highlightedParagraf, value);
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // Asks WPF's CommandManager to re-query CanExecute, because SearchCommand and
            // ClearSearchCommand depend on this text.
            if (SetProperty(ref _searchText, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string GoToNumberText
    {
        get => _goToNumberText;
        set
        {
            if (SetProperty(ref _goToNumberText, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string JedinicaTitle
    {
        get => _jedinicaTitle;
        private set => SetProperty(ref _jedinicaTitle, value);
    }

    public string JedinicaSubtitle
    {
        get => _jedinicaSubtitle;
        private set => SetProperty(ref _jedinicaSubtitle, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string SearchStatusMessage
    {
        get => _searchStatusMessage;
        private set => SetProperty(ref _searchStatusMessage, value);
    }

    /// <summary>
    /// Each load sets this to true and clears it in a finally block. The change triggers a command
    /// re-query so the buttons that test !IsBusy update.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>
    /// The setter also raises change notifications for the four derived sizes and saves the
    /// settings. Only the font commands change it after construction, so values stay within 14 to
    /// 40.
    /// </summary>
    public double BaseFontSize
    {
        get => _baseFontSize;
        private set
        {
            if (SetProperty(ref _baseFontSize, value))
            {
                OnPropertyChanged(nameof(TitleFontSize));
                OnPropertyChanged(nameof(SubtitleFontSize));
                OnPropertyChanged(nameof(ListFontSize));
                OnPropertyChanged(nameof(LineHeight));
                SpremiPrikazPostavke();
            }
        }
    }

    /// <summary>
    /// With the default 18, the title is 29 and the subtitle and list text are 16.
    /// </summary>
    public double TitleFontSize => BaseFontSize + 11;

    public double SubtitleFontSize => BaseFontSize - 2;

    public double ListFontSize => BaseFontSize - 2;

    // Standardni prored omogućuje čitanje s manje preskakanja retka.
    // Dodatni razmak dodaje se samo kad to korisnik eksplicitno uključi.
    public double LineHeight => ExtraSpacing ? BaseFontSize * 2.1 : BaseFontSize * 1.62;

    /// <summary>
    /// Toggling notifies every brush and the button label that depend on this flag, then saves the
    /// settings.
    /// </summary>
    public bool IsHighContrast
    {
        get => _isHighContrast;
        private set
        {
            if (SetProperty(ref _isHighContrast, value))
            {
                OnPropertyChanged(nameof(PageBackground));
                OnPropertyChanged(nameof(PanelBackground));
                OnPropertyChanged(nameof(TextBrush));
                OnPropertyChanged(nameof(TitleBrush));
                OnPropertyChanged(nameof(SubtleTextBrush));
                OnPropertyChanged(nameof(ResultBackground));
                OnPropertyChanged(nameof(HighlightBackground));
                OnPropertyChanged(nameof(HighlightBorder));
                OnPropertyChanged(nameof(ContrastButtonLabel));
                SpremiPrikazPostavke();
            }
        }
    }

    /// <summary>
    /// Each brush property builds a new brush on every read through FromHex, choosing one of two
    /// colours by IsHighContrast.
    /// </summary>
    public Brush PageBackground => IsHighContrast
        ? Brushes.Black
        : FromHex("#F2EFE8");

    public Brush PanelBackground => IsHighContrast
        ? FromHex("#101010")
        : Brushes.White;

    public Brush TextBrush => IsHighContrast
        ? Brushes.White
        : FromHex("#2D2D2D");

    public Brush TitleBrush => IsHighContrast
        ? FromHex("#FFD966")
        : FromHex("#082238");

    public Brush SubtleTextBrush => IsHighContrast
        ? FromHex("#CCCCCC")
        : FromHex("#777777");

    public Brush ResultBackground => IsHighContrast
        ? FromHex("#1C1C1C")
        : FromHex("#F7F5F0");

    public Brush HighlightBackground => IsHighContrast
        ? FromHex("#4A3B00")
        : FromHex("#FFF1B8");

    public Brush HighlightBorder => IsHighContrast
        ? FromHex("#FFD966")
        : FromHex("#E7C56A");

    /// <summary>
    /// The label names the mode the button switches to, so it flips with the flag and is re-raised
    /// by LokalizirajPoruke after a language change.
    /// </summary>
    public string ContrastButtonLabel => IsHighContrast ? Prijevod.I["standardno"] : Prijevod.I["kontrast"];

    public bool UseDyslexicFont
    {
        get => _useDyslexicFont;
        private set
        {
            if (SetProperty(ref _useDyslexicFont, value))
            {
                OnPropertyChanged(nameof(ReaderFontFamily));
                OnPropertyChanged(nameof(DyslexicButtonLabel));
                SpremiPrikazPostavke();
            }
        }
    }

    public bool ExtraSpacing
    {
        get => _extraSpacing;
        private set
        {
            if (SetProperty(ref _extraSpacing, value))
            {
                OnPropertyChanged(nameof(LineHeight));
                OnPropertyChanged(nameof(SpacingButtonLabel));
                SpremiPrikazPostavke();
            }
        }
    }

    /// <summary>
    /// The dyslexic face is loaded from the Fonts resource folder through a pack URI. The other
    /// choice is Segoe UI, and a new FontFamily is created on each read.
    /// </summary>
    public FontFamily ReaderFontFamily => UseDyslexicFont
        ? new FontFamily(new Uri("pack://application:,,,/"), "./Resources/Fonts/#OpenDyslexic")
        : new FontFamily("Segoe UI");

    public string DyslexicButtonLabel => UseDyslexicFont ? Prijevod.I["standardniFont"] : Prijevod.I["disleksija"];

    public string SpacingButtonLabel => ExtraSpacing ? Prijevod.I["standardniRazmak"] : Prijevod.I["razmak"];

    /// <summary>
    /// The settings file sits next to the database in the Data folder under the application base
    /// directory.
    /// </summary>
    private static string PrikazPostavkePath
        => Path.Combine(AppContext.BaseDirectory, "Data", "prikaz-postavke.txt");

    /// <summary>
    /// Reads the settings file into the backing fields only, so no setter runs and nothing is saved
    /// during loading. A missing file leaves all defaults in place.
    /// </summary>
    private void UcitajPrikazPostavke()
    {
        try
        {
            if (!File.Exists(PrikazPostavkePath))
            {
                return;
            }

            foreach (var linija in File.ReadAllLines(PrikazPostavkePath))
            {
                // A line with no '=' gives -1, and a line starting with '=' gives 0. Both are
                // skipped, as are unknown keys. If a key repeats, the later line wins.
                int i = linija.IndexOf('=');
                if (i <= 0)
                {
                    continue;
                }
                string kljuc = linija[..i].Trim();
                string vrijednost = linija[(i + 1)..].Trim();

                switch (kljuc)
                {
                    case "font":
                        // Svjesno ne koristi OnPropertyChanged: ovo je unutar konstruktora
                        // (UcitajPrikazPostavke se zove prije InitializeAsync), pa bi se
                        // setter okidao dok sloj binding još ne postoji. Svojstva se
                        // računaju poslije, u konstruktoru.
                        if (double.TryParse(vrijednost,
                                System.Globalization.CultureInfo.InvariantCulture, out double f))
                        {
                            // The number is parsed with invariant culture to match how
                            // SpremiPrikazPostavke writes it. Out-of-range values are clamped, so
                            // 50 becomes 40 and 10 becomes 14; unparsable text keeps the default.
                            _baseFontSize = Math.Clamp(f, MinFontSize, MaxFontSize);
                        }
                        break;
                    case "kontrast":
                        // Only the exact text "1" turns a flag on. Any other value, such as
                        // "true", reads as off.
                        _isHighContrast = vrijednost == "1";
                        break;
                    case "disleksija":
                        _useDyslexicFont = vrijednost == "1";
                        break;
                    case "razmak":
                        _extraSpacing = vrijednost == "1";
                        break;
                }
            }
        }
        catch
        {
            // Ako postavke nedostaju ili su oštećene, aplikacija koristi zadane vrijednosti.
        }
        finally
        {
            _postavkeUcitane = true;
        }
    }

    /// <summary>
    /// Rewrites all four keys on every call, so one change saves the full current state. Write
    /// errors are swallowed.
    /// </summary>
    private void SpremiPrikazPostavke()
    {
        if (!_postavkeUcitane)
        {
            return;
        }

        try
        {
            string? dir = Path.GetDirectoryName(PrikazPostavkePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            var sadrzaj = new System.Text.StringBuilder();
            sadrzaj.AppendLine("font=" + BaseFontSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sadrzaj.AppendLine("kontrast=" + (IsHighContrast ? "1" : "0"));
            sadrzaj.AppendLine("disleksija=" + (UseDyslexicFont ? "1" : "0"));
            sadrzaj.AppendLine("razmak=" + (ExtraSpacing ? "1" : "0"));
            File.WriteAllText(PrikazPostavkePath, sadrzaj.ToString());
        }
        catch
        {
            // Spremanje postavki nije bitno za rad aplikacije.
        }
    }

    /// <summary>
    /// The settings must be loaded first so the font, brushes and labels start from saved values.
    /// LoadOptions then fills the languages, voices and dijelovi, which ReloadJediniceAsync needs
    /// through SelectedDio. The database load starts last and is not awaited.
    /// </summary>
    public MainWindowViewModel()
    {
        string dbPutanja = Path.Combine(AppContext.BaseDirectory, "Data", "katekizam.db");
        _sqliteService = new SQLiteService(dbPutanja);

        PreviousJedinicaCommand = new RelayCommand(_ => MoveJedinica(-1), _ => CanGoToPreviousJedinica && !IsBusy);
        NextJedinicaCommand = new RelayCommand(_ => MoveJedinica(1), _ => CanGoToNextJedinica && !IsBusy);
        // Search and go-to-number are started as fire-and-forget tasks. Their CanExecute tests
        // repeat the input checks so the buttons stay disabled on empty or invalid text.
        SearchCommand = new RelayCommand(_ => _ = SearchAsync(), _ => !IsBusy && !string.IsNullOrWhiteSpace(SearchText));
        ClearSearchCommand = new RelayCommand(_ => ClearSearch(), _ => SearchResults.Count > 0 || !string.IsNullOrWhiteSpace(SearchText));
        // The command parameter must be a KatekizamSearchResult. Its Broj and JedinicaId choose
        // the paragraf to open and the jedinica that contains it.
        OpenSearchResultCommand = new RelayCommand(param =>
        {
            if (param is KatekizamSearchResult rezultat)
            {
                _ = OpenParagrafAsync(rezultat.Broj, rezultat.JedinicaId);
            }
        }, param => param is KatekizamSearchResult && !IsBusy);
        // Only positive whole numbers enable the command, so "0", "-3" or "12a" leave it disabled.
        GoToNumberCommand = new RelayCommand(_ => _ = GoToNumberAsync(), _ => !IsBusy && int.TryParse(GoToNumberText, out int broj) && broj > 0);
        // Steps of 2 are capped at the bounds, so 39 becomes 40 rather than 41.
        IncreaseFontCommand = new RelayCommand(_ => BaseFontSize = Math.Min(MaxFontSize, BaseFontSize + 2), _ => BaseFontSize < MaxFontSize);
        DecreaseFontCommand = new RelayCommand(_ => BaseFontSize = Math.Max(MinFontSize, BaseFontSize - 2), _ => BaseFontSize > MinFontSize);
        ToggleContrastCommand = new RelayCommand(_ => IsHighContrast = !IsHighContrast);
        ToggleDyslexicFontCommand = new RelayCommand(_ => UseDyslexicFont = !UseDyslexicFont);
        ToggleSpacingCommand = new RelayCommand(_ => ExtraSpacing = !ExtraSpacing);
        // Reading is enabled only when paragrafi are loaded. StopReading and the three toggles are
        // always enabled.
        ReadAloudCommand = new RelayCommand(_ => ReadAloud(), _ => Paragrafi.Count > 0);
        StopReadingCommand = new RelayCommand(_ => _govorService.Stop());

        UcitajPrikazPostavke();
        LoadOptions();
        _ = InitializeAsync();
    }

    /// <summary>
    /// Fills the fixed language list, with Hrvatski as the default, and the voices offered by
    /// SpeechService.
    /// </summary>
    private void LoadOptions()
    {
        Jezici.Add(new JezikOption { Kod = "hr", Naziv = "Hrvatski" });
        Jezici.Add(new JezikOption { Kod = "en", Naziv = "English" });
        Jezici.Add(new JezikOption { Kod = "de", Naziv = "Deutsch" });
        Jezici.Add(new JezikOption { Kod = "it", Naziv = "Italiano" });
        Jezici.Add(new JezikOption { Kod = "es", Naziv = "Español" });
        Jezici.Add(new JezikOption { Kod = "fr", Naziv = "Français" });
        Jezici.Add(new JezikOption { Kod = "pl", Naziv = "Polski" });
        Jezici.Add(new JezikOption { Kod = "pt", Naziv = "Português" });
        Jezici.Add(new JezikOption { Kod = "sl", Naziv = "Slovenščina" });
        // These fields are assigned directly so the setters' side effects do not run before the
        // view model is set up.
        _selectedJezik = Jezici[0];
        _jezikInit = true;

        foreach (var glas in _govorService.DostupniGlasovi())
        {
            WindowsGlasovi.Add(glas);
        }

        // Keeps the speech service's current voice when it reports one. Otherwise the first listed
        // voice is used, or null if there are none.
        _selectedWindowsGlas = _govorService.TrenutniGlas ?? WindowsGlasovi.FirstOrDefault();
        _glasInit = true;

        LokalizirajDijelove();
    }

    /// <summary>
    /// Rebuilds the six dio entries with names looked up by their keys, then restores the earlier
    /// selection by its Value.
    /// </summary>
    private void LokalizirajDijelove()
    {
        int? odabrano = _selectedDio?.Value;
        (int? Vrijednost, string Kljuc)[] dijelovi =
        {
            (null, "dioAll"),
            (0, "dio0"),
            (1, "dio1"),
            (2, "dio2"),
            (3, "dio3"),
            (4, "dio4")
        };

        Dijelovi.Clear();
        foreach (var (vrijednost, kljuc) in dijelovi)
        {
            Dijelovi.Add(new DioOption { Value = vrijednost, Kljuc = kljuc, Name = Prijevod.I[kljuc] });
        }

        // A null selection matches the first entry, whose Value is also null, so at startup and
        // after "all" the first entry is chosen. Assigning the field and raising the notification
        // updates the view without starting a reload.
        _selectedDio = Dijelovi.FirstOrDefault(d => d.Value == odabrano) ?? Dijelovi[0];
        OnPropertyChanged(nameof(SelectedDio));
    }

    private void LokalizirajPoruke()
    {
        OnPropertyChanged(nameof(ContrastButtonLabel));
        OnPropertyChanged(nameof(DyslexicButtonLabel));
        OnPropertyChanged(nameof(SpacingButtonLabel));

        // A non-empty result list keeps its count message. Only the idle prompt is translated
        // again.
        if (SearchResults.Count == 0)
        {
            SearchStatusMessage = Prijevod.I["upisiteZaTraz"];
        }
    }

    /// <summary>
    /// When the database file is missing, the messages are set and no load is attempted.
    /// </summary>
    private async Task InitializeAsync()
    {
        if (!_sqliteService.DatabaseExists())
        {
            StatusMessage = "Baza podataka nije pronađena.";
            JedinicaSubtitle = "Provjerite mapu Data.";
            return;
        }

        await ReloadJediniceAsync();
    }

    private async Task ReloadJediniceAsync()
    {
        // Returns without reloading while another load holds IsBusy, or before any dio exists.
        if (SelectedDio is null || IsBusy)
        {
            return;
        }

        try
        {
            IsBusy = true;
            // Clears the current jedinica, paragrafi and highlight before the list changes, so no
            // old selection remains.
            ResetReadingArea();

            // A null Value, from the first dio entry, is the same argument OpenParagrafAsync
            // passes when it needs the whole list.
            var jedinice = await _sqliteService.GetJediniceAsync(SelectedDio.Value, Jezik);

            Jedinice.Clear();
            foreach (var jedinica in jedinice)
            {
                Jedinice.Add(jedinica);
            }

            JedinicaSubtitle = Prijevod.I["sadrzajUcitava"];
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task LoadParagrafiAsync()
    {
        // The view is cleared first so an empty or failed load never shows the previous jedinica's
        // text.
        Paragrafi.Clear();
        NotifyCollectionsChanged();

        if (SelectedJedinica is null)
        {
            ResetReadingArea();
            return;
        }

        try
        {
            IsBusy = true;
            HighlightedParagraf = null;
            JedinicaTitle = SelectedJedinica.Naslov;
            // The subtitle joins Podnaslov and RasponBrojeva with " · ", or shows only the range
            // when there is no Podnaslov.
            JedinicaSubtitle = string.IsNullOrEmpty(SelectedJedinica.Podnaslov)
                ? SelectedJedinica.RasponBrojeva
                : SelectedJedinica.Podnaslov + " · " + SelectedJedinica.RasponBrojeva;

            // For any language but hr, the title and subtitle still change, but no paragrafi are
            // loaded and a notice is shown.
            if (Jezik != "hr")
            {
                StatusMessage = Prijevod.I["tekstNijeDostupan"];
                NotifyCollectionsChanged();
                return;
            }

            StatusMessage = Prijevod.I["ucitavanje"];

            var paragrafi = await _sqliteService.GetParagrafiAsync(SelectedJedinica.Id);
            foreach (var paragraf in paragrafi)
            {
                Paragrafi.Add(paragraf);
            }

            StatusMessage = string.Empty;
            NotifyCollectionsChanged();
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Replaces SearchResults with the matches for SearchText, limited to the selected dio's Value.
    /// </summary>
    private async Task SearchAsync()
    {
        if (string.IsNullOrWhiteSpace(SearchText))
        {
            return;
        }

        // Outside hr, old results are removed and a notice is shown without querying.
        if (Jezik != "hr")
        {
            SearchResults.Clear();
            SearchStatusMessage = Prijevod.I["tekstNijeDostupan"];
            return;
        }

        try
        {
            IsBusy = true;
            SearchResults.Clear();

            var rezultati = await _sqliteService.SearchAsync(SearchText, SelectedDio?.Value);
            foreach (var rezultat in rezultati)
            {
                SearchResults.Add(rezultat);
            }

            // The message depends on the count: 0 quotes the trimmed search text, 1 uses the
            // singular, and any other count is inserted into the plural text.
            SearchStatusMessage = SearchResults.Count switch
            {
                0 => $"Nema rezultata za „{SearchText.Trim()}“.",
                1 => "Pronađen je 1 paragraf.",
                _ => $"Pronađeno je {SearchResults.Count} paragrafa. Prikazuje se najviše 250 rezultata."
            };
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Asks the database which jedinica holds paragraf number broj before opening it. The lookup
    /// runs without setting IsBusy.
    /// </summary>
    private async Task GoToNumberAsync()
    {
        if (!int.TryParse(GoToNumberText, out int broj))
        {
            return;
        }

        int? jedinicaId;
        try
        {
            jedinicaId = await _sqliteService.GetJedinicaZaBrojAsync(broj);
        }
        catch (Exception ex)
        {
            ShowError(ex);
            return;
        }

        // A number the database does not map to a jedinica only sets a status message, and nothing
        // else changes.
        if (jedinicaId is null)
        {
            StatusMessage = $"Paragraf broj {broj} nije pronađen u bazi.";
            return;
        }

        await OpenParagrafAsync(broj, jedinicaId.Value);
    }

    /// <summary>
    /// Shared by search results and go-to-number. It selects the jedinica with id jedinicaId, loads
    /// its paragrafi and highlights the one numbered broj. The finally block always clears the
    /// selected search result, so the same result can be opened again.
    /// </summary>
    private async Task OpenParagrafAsync(int broj, int jedinicaId)
    {
        try
        {
            IsBusy = true;

            var jedinica = Jedinice.FirstOrDefault(item => item.Id == jedinicaId);

            // When the jedinica is outside the current dio's list, every jedinica is loaded and
            // the dio is set to the first entry. The field is assigned so the SelectedDio setter
            // does not reload and overwrite this list.
            if (jedinica is null)
            {
                var sveJedinice = await _sqliteService.GetJediniceAsync(null, Jezik);
                Jedinice.Clear();
                foreach (var item in sveJedinice)
                {
                    Jedinice.Add(item);
                }

                _selectedDio = Dijelovi[0];
                OnPropertyChanged(nameof(SelectedDio));
                jedinica = Jedinice.FirstOrDefault(item => item.Id == jedinicaId);
            }

            // If the id is still not found, the method returns quietly; the finally block still
            // clears IsBusy.
            if (jedinica is null)
            {
                return;
            }

            // The field is assigned instead of the property so LoadParagrafiAsync does not run
            // alongside the load below.
            _selectedJedinica = jedinica;
            OnPropertyChanged(nameof(SelectedJedinica));
            JedinicaTitle = jedinica.Naslov;

            Paragrafi.Clear();

            if (Jezik != "hr")
            {
                JedinicaSubtitle = jedinica.RasponBrojeva;
                StatusMessage = Prijevod.I["tekstNijeDostupan"];
                NotifyCollectionsChanged();
                return;
            }

            var paragrafi = await _sqliteService.GetParagrafiAsync(jedinica.Id);
            foreach (var paragraf in paragrafi)
            {
                Paragrafi.Add(paragraf);
            }

            // Matching is by Broj. When no loaded paragraf has that number, the highlight stays
            // null and a status message is shown.
            HighlightedParagraf = Paragrafi.FirstOrDefault(p => p.Broj == broj);
            JedinicaSubtitle = $"{jedinica.RasponBrojeva} · {Prijevod.I["napomenaBr"]} {broj}";
            StatusMessage = HighlightedParagraf is null
                ? "Odabrani paragraf nije pronađen."
                : string.Empty;

            NotifyCollectionsChanged();
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
        finally
        {
            _selectedSearchResult = null;
            OnPropertyChanged(nameof(SelectedSearchResult));
            IsBusy = false;
        }
    }

    /// <summary>
    /// Reads the highlighted paragraf alone if there is one, otherwise the title and all loaded
    /// paragrafi. ToList hands over a snapshot of the collection.
    /// </summary>
    private void ReadAloud()
    {
        if (HighlightedParagraf is not null)
        {
            _govorService.CitajParagraf(HighlightedParagraf);
        }
        else
        {
            _govorService.CitajJedinicu(JedinicaTitle, Paragrafi.ToList());
        }
    }

    /// <summary>
    /// Resets search to its idle state and re-queries commands, because ClearSearchCommand depends
    /// on the result count.
    /// </summary>
    private void ClearSearch()
    {
        SearchText = string.Empty;
        SearchResults.Clear();
        _selectedSearchResult = null;
        OnPropertyChanged(nameof(SelectedSearchResult));
        SearchStatusMessage = Prijevod.I["upisiteZaTraz"];
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Offsets that move past either end are ignored. From index 0, an offset of -1 does nothing.
    /// </summary>
    private void MoveJedinica(int offset)
    {
        if (SelectedJedinica is null)
        {
            return;
        }

        int index = Jedinice.IndexOf(SelectedJedinica);
        int target = index + offset;
        if (target >= 0 && target < Jedinice.Count)
        {
            SelectedJedinica = Jedinice[target];
        }
    }

    /// <summary>
    /// Used before any list reload and when the selection becomes null. The view then shows only
    /// the prompt texts.
    /// </summary>
    private void ResetReadingArea()
    {
        // The field is written directly so clearing the selection does not start another
        // LoadParagrafiAsync.
        _selectedJedinica = null;
        OnPropertyChanged(nameof(SelectedJedinica));
        Paragrafi.Clear();
        HighlightedParagraf = null;
        JedinicaTitle = Prijevod.I["odaberiteJedinicu"];
        StatusMessage = Prijevod.I["odaberiteLijevo"];
        NotifyCollectionsChanged();
    }

    /// <summary>
    /// The two CanGo properties are computed, so they must be raised by hand whenever Jedinice or
    /// the selection changes.
    /// </summary>
    private void NotifyCollectionsChanged()
    {
        OnPropertyChanged(nameof(CanGoToPreviousJedinica));
        OnPropertyChanged(nameof(CanGoToNextJedinica));
    }

    private static SolidColorBrush FromHex(string hex)
    {
        // If the text cannot be converted, the brush falls back to transparent.
        var color = (Color?)ColorConverter.ConvertFromString(hex) ?? Colors.Transparent;
        return new SolidColorBrush(color);
    }

    /// <summary>
    /// Shows the exception message in a modal error box. Every load catches its exceptions and
    /// reports them here.
    /// </summary>
    private static void ShowError(Exception ex)
    {
        MessageBox.Show(
            "Dogodila se greška:\n\n" + ex.Message,
            "Greška",
            MessageBoxButton.OK,
            MessageBoxImage.Error);
    }
}
