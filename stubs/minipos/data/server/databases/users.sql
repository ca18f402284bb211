-- Schema of the POS users database that the launcher seeds (users.db).
CREATE TABLE Users (
    UserId        INTEGER PRIMARY KEY,
    UserName      TEXT,
    LongName      TEXT,
    Password      TEXT,
    Level         INTEGER,
    Status        INTEGER,
    AdmissionDate TEXT,
    PayRate       REAL,
    NfcUuid       TEXT
);
