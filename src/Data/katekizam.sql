-- Schema read by SQLiteService, with a small sample in our own words.
-- Build the database: sqlite3 src/Data/katekizam.db < src/Data/katekizam.sql
-- A NULL translated title falls back to the Croatian naslov.

CREATE TABLE jedinice (
    id         INTEGER PRIMARY KEY,
    dio        INTEGER NOT NULL,
    redoslijed INTEGER NOT NULL,
    naslov     TEXT NOT NULL,
    podnaslov  TEXT,
    naslov_en  TEXT,
    naslov_de  TEXT,
    naslov_it  TEXT,
    naslov_es  TEXT,
    naslov_fr  TEXT,
    naslov_pl  TEXT,
    naslov_pt  TEXT,
    naslov_sl  TEXT
);

CREATE TABLE paragrafi (
    broj        INTEGER NOT NULL,
    tekst       TEXT NOT NULL,
    jedinica_id INTEGER NOT NULL REFERENCES jedinice(id)
);

INSERT INTO jedinice (id, dio, redoslijed, naslov, podnaslov, naslov_en, naslov_de, naslov_it, naslov_es, naslov_fr, naslov_pl, naslov_pt, naslov_sl) VALUES
    (1, 0, 1, 'Čemu služi ovaj katekizam', 'Uvod', 'What this catechism is for', 'Wozu dieser Katechismus dient', NULL, NULL, NULL, NULL, NULL, NULL),
    (3, 1, 2, 'Čovjek traži Boga', 'Prvo poglavlje', 'Man seeks God', 'Der Mensch sucht Gott', 'L''uomo cerca Dio', 'El hombre busca a Dios', 'L''homme cherche Dieu', 'Człowiek szuka Boga', 'O homem procura Deus', 'Človek išče Boga'),
    (2, 1, 3, 'Vjerujem', NULL, 'I believe', 'Ich glaube', 'Io credo', 'Creo', 'Je crois', 'Wierzę', 'Creio', 'Verujem'),
    (4, 2, 4, 'Sakramenti', NULL, 'The sacraments', 'Die Sakramente', NULL, NULL, NULL, NULL, NULL, NULL),
    (5, 2, 5, 'Euharistija', 'Sakramenti inicijacije', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (6, 3, 6, 'Dostojanstvo osobe', NULL, 'The dignity of the person', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (7, 3, 7, 'Deset zapovijedi', NULL, 'The ten commandments', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (8, 4, 8, 'Molitva u životu', NULL, 'Prayer in life', NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (9, 4, 9, 'Očenaš', NULL, 'The Lord''s Prayer', NULL, NULL, NULL, NULL, NULL, NULL, NULL);

-- Unit 7 has no paragraphs yet.
INSERT INTO paragrafi (broj, tekst, jedinica_id) VALUES
    (1, 'Bog je stvorio čovjeka iz ljubavi i poziva ga da ga upozna.', 1),
    (2, 'Ovaj katekizam sažima nauk vjere za one koji žele učiti i poučavati.', 1),
    (3, 'Tekst je podijeljen u dijelove koji slijede jedan za drugim.', 1),
    (4, 'U srcu svakog čovjeka živi želja za Bogom.', 3),
    (5, 'Razum iz stvorenoga svijeta može spoznati da Bog postoji.', 3),
    (6, 'Vjera je osobni odgovor čovjeka Bogu koji mu se objavljuje.', 2),
    (7, 'Vjerovati znači povjeriti se Bogu cijelim srcem.', 2),
    (8, 'Sakramenti su znakovi milosti koje je ustanovio Krist.', 4),
    (9, 'Euharistija je izvor i vrhunac kršćanskog života.', 5),
    (10, 'U euharistijskom slavlju Crkva zahvaljuje Bogu za sve njegove darove.', 5),
    (11, 'Svaka je osoba stvorena na sliku Božju i ima dostojanstvo koje joj nitko ne može oduzeti.', 6),
    (12, 'Savjest pomaže čovjeku razlikovati dobro od zla.', 6),
    (13, 'Molitva je razgovor srca s Bogom.', 8),
    (14, 'Kršćanin moli u svako doba, u radosti i u žalosti.', 8),
    (15, 'Molitvu Očenaš Isus je naučio svoje učenike.', 9);
