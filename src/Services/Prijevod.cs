using System.ComponentModel;

namespace KatekizamCitalica.Services;

/// <summary>
/// Interface texts in the nine languages; labels bind to Prijevod.I[key] and refresh when
/// Postavi switches the language.
/// </summary>
public sealed class Prijevod : INotifyPropertyChanged
{
    /// <summary>
    /// Static and created once, so the chosen language is shared by every window and binding for
    /// the life of the process, and by every test that touches it.
    /// </summary>
    public static Prijevod I { get; } = new();

    /// <summary>
    /// Language codes in the order of the texts below.
    /// </summary>
    private static readonly string[] Kodovi = ["hr", "en", "de", "it", "es", "fr", "pl", "pt", "sl"];

    /// <summary>
    /// Each array must hold exactly nine texts in the same order as Kodovi, because the indexer
    /// reads position _indeks straight from it; a shorter row throws IndexOutOfRangeException once
    /// a later language is picked. For example, after Postavi("de") the index is 2, so ["dio"]
    /// gives "Teil".
    /// </summary>
    private static readonly Dictionary<string, string[]> Tekstovi = new()
    {
        ["dioAll"] = ["Svi dijelovi", "All parts", "Alle Teile", "Tutte le parti", "Todas las partes", "Toutes les parties", "Wszystkie części", "Todas as partes", "Vsi deli"],
        ["dio0"] = ["Proslov", "Prologue", "Prolog", "Prologo", "Prólogo", "Prologue", "Prolog", "Prólogo", "Prolog"],
        ["dio1"] = ["Ispovijest vjere", "The profession of faith", "Das Glaubensbekenntnis", "La professione della fede", "La profesión de la fe", "La profession de la foi", "Wyznanie wiary", "A profissão da fé", "Izpoved vere"],
        ["dio2"] = ["Slavlje kršćanskog otajstva", "The celebration of the Christian mystery", "Die Feier des christlichen Mysteriums", "La celebrazione del mistero cristiano", "La celebración del misterio cristiano", "La célébration du mystère chrétien", "Celebracja misterium chrześcijańskiego", "A celebração do mistério cristão", "Obhajanje krščanske skrivnosti"],
        ["dio3"] = ["Život u Kristu", "Life in Christ", "Das Leben in Christus", "La vita in Cristo", "La vida en Cristo", "La vie dans le Christ", "Życie w Chrystusie", "A vida em Cristo", "Življenje v Kristusu"],
        ["dio4"] = ["Kršćanska molitva", "Christian prayer", "Das christliche Gebet", "La preghiera cristiana", "La oración cristiana", "La prière chrétienne", "Modlitwa chrześcijańska", "A oração cristã", "Krščanska molitev"],
        ["upisiteZaTraz"] = ["Upišite riječ ili izraz koji želite pronaći.", "Type a word or phrase to find.", "Geben Sie ein Wort oder einen Ausdruck ein.", "Scrivi una parola o un'espressione da cercare.", "Escriba una palabra o frase para buscar.", "Saisissez un mot ou une expression à rechercher.", "Wpisz słowo lub wyrażenie do wyszukania.", "Escreva uma palavra ou expressão a procurar.", "Vpišite besedo ali izraz, ki ga iščete."],
        ["sadrzajUcitava"] = ["Sadržaj se učitava iz baze podataka", "The content is loaded from the database", "Der Inhalt wird aus der Datenbank geladen", "Il contenuto viene caricato dal database", "El contenido se carga desde la base de datos", "Le contenu est chargé depuis la base de données", "Treść jest wczytywana z bazy danych", "O conteúdo é carregado da base de dados", "Vsebina se nalaga iz podatkovne zbirke"],
        ["tekstNijeDostupan"] = ["Tekst nije dostupan na ovom jeziku.", "The text is not available in this language.", "Der Text ist in dieser Sprache nicht verfügbar.", "Il testo non è disponibile in questa lingua.", "El texto no está disponible en este idioma.", "Le texte n'est pas disponible dans cette langue.", "Tekst nie jest dostępny w tym języku.", "O texto não está disponível nesta língua.", "Besedilo v tem jeziku ni na voljo."],
        ["ucitavanje"] = ["Učitavanje…", "Loading…", "Wird geladen…", "Caricamento…", "Cargando…", "Chargement…", "Wczytywanie…", "A carregar…", "Nalaganje…"],
        ["napomenaBr"] = ["odabran br.", "selected no.", "ausgewählt Nr.", "selezionato n.", "seleccionado n.º", "sélectionné n°", "wybrany nr", "selecionado n.º", "izbrana št."],
        ["odaberiteJedinicu"] = ["Odaberite jedinicu", "Choose a unit", "Wählen Sie eine Einheit", "Scegli un'unità", "Elija una unidad", "Choisissez une unité", "Wybierz jednostkę", "Escolha uma unidade", "Izberite enoto"],
        ["odaberiteLijevo"] = ["Odaberite jedinicu u lijevom izborniku.", "Choose a unit in the list on the left.", "Wählen Sie links eine Einheit aus.", "Scegli un'unità nell'elenco a sinistra.", "Elija una unidad en la lista de la izquierda.", "Choisissez une unité dans la liste à gauche.", "Wybierz jednostkę z listy po lewej.", "Escolha uma unidade na lista à esquerda.", "Izberite enoto na seznamu levo."],
        ["standardno"] = ["Standardno", "Standard", "Standard", "Normale", "Estándar", "Standard", "Standardowy", "Padrão", "Standardno"],
        ["kontrast"] = ["Kontrast", "Contrast", "Kontrast", "Contrasto", "Contraste", "Contraste", "Kontrast", "Contraste", "Kontrast"],
        ["standardniFont"] = ["Standardni font", "Standard font", "Standardschrift", "Carattere normale", "Fuente estándar", "Police standard", "Zwykła czcionka", "Letra padrão", "Običajna pisava"],
        ["disleksija"] = ["Font za disleksiju", "Dyslexia font", "Legasthenie-Schrift", "Carattere per dislessia", "Fuente para dislexia", "Police dyslexie", "Czcionka dla dyslektyków", "Letra para dislexia", "Pisava za disleksijo"],
        ["standardniRazmak"] = ["Standardni razmak", "Standard spacing", "Normaler Abstand", "Spaziatura normale", "Espaciado estándar", "Espacement standard", "Zwykłe odstępy", "Espaçamento padrão", "Običajni razmik"],
        ["razmak"] = ["Veći razmak", "Wider spacing", "Größerer Abstand", "Spaziatura ampia", "Espaciado amplio", "Espacement large", "Większe odstępy", "Espaçamento maior", "Večji razmik"],
        // Fixed labels of the main window.
        ["dio"] = ["Dio", "Part", "Teil", "Parte", "Parte", "Partie", "Część", "Parte", "Del"],
        ["jezik"] = ["Jezik", "Language", "Sprache", "Lingua", "Idioma", "Langue", "Język", "Língua", "Jezik"],
        ["glas"] = ["Glas", "Voice", "Stimme", "Voce", "Voz", "Voix", "Głos", "Voz", "Glas"],
        ["prethodna"] = ["Prethodna", "Previous", "Zurück", "Precedente", "Anterior", "Précédente", "Poprzednia", "Anterior", "Prejšnja"],
        ["sljedeca"] = ["Sljedeća", "Next", "Weiter", "Successiva", "Siguiente", "Suivante", "Następna", "Seguinte", "Naslednja"],
        ["trazi"] = ["Traži", "Search", "Suchen", "Cerca", "Buscar", "Rechercher", "Szukaj", "Procurar", "Išči"],
        ["ocisti"] = ["Očisti", "Clear", "Leeren", "Cancella", "Borrar", "Effacer", "Wyczyść", "Limpar", "Počisti"],
        ["idiNaBroj"] = ["Idi na broj", "Go to number", "Gehe zu Nr.", "Vai al numero", "Ir al número", "Aller au n°", "Przejdź do nr", "Ir para o n.º", "Pojdi na št."],
        ["citaj"] = ["Čitaj naglas", "Read aloud", "Vorlesen", "Leggi ad alta voce", "Leer en voz alta", "Lire à voix haute", "Czytaj na głos", "Ler em voz alta", "Beri na glas"],
        ["zaustavi"] = ["Zaustavi", "Stop", "Stopp", "Ferma", "Detener", "Arrêter", "Zatrzymaj", "Parar", "Ustavi"],
        ["doniraj"] = ["Doniraj", "Donate", "Spenden", "Dona", "Donar", "Faire un don", "Wesprzyj", "Doar", "Doniraj"]
    };

    /// <summary>
    /// Position in Kodovi and in every text array; the default 0 selects "hr" until Postavi runs.
    /// </summary>
    private int _indeks;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Current language code; "hr" until Postavi picks another.
    /// </summary>
    public string Jezik => Kodovi[_indeks];

    /// <summary>
    /// A key missing from Tekstovi makes the dictionary throw KeyNotFoundException rather than
    /// return a placeholder, so every key a view binds to must be listed above.
    /// </summary>
    public string this[string kljuc] => Tekstovi[kljuc][_indeks];

    /// <summary>
    /// An unknown code leaves the language as it was.
    /// </summary>
    public void Postavi(string kod)
    {
        // The match uses default string equality, which is case-sensitive: "EN" gives -1 and is
        // ignored like any unknown code.
        int indeks = Array.IndexOf(Kodovi, kod);
        if (indeks < 0)
        {
            // Returning before the events are raised means an ignored code also causes no refresh
            // of the labels.
            return;
        }

        // Nothing compares the new index with the old one, so passing the current code again still
        // raises both notifications.
        _indeks = indeks;
        // "Item[]" refreshes every binding to the indexer.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        // Raised separately because bindings to Jezik are not refreshed by the indexer
        // notification above.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Jezik)));
    }
}
