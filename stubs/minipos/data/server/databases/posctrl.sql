-- Schema of the POS session tables that the launcher clears and seeds (posctrl.db).
CREATE TABLE UserSession (
    PosId    INTEGER,
    UserId   INTEGER,
    DateTime TEXT
);
CREATE TABLE PosState (
    PosId           INTEGER PRIMARY KEY,
    State           INTEGER,
    BusinessPeriod  TEXT,
    OperatorId      INTEGER,
    OpState         INTEGER,
    OperatorName    TEXT,
    PodType         TEXT,
    PosFunction     TEXT,
    UserControlType INTEGER
);
CREATE TABLE UserCount (
    PosId          INTEGER,
    OperatorId     INTEGER,
    OperatorName   TEXT,
    OperatorLevel  INTEGER,
    BusinessPeriod TEXT,
    InitialFloat   REAL,
    OpenTime       TEXT,
    LastState      INTEGER
);
CREATE TABLE CustomModel (
    PosId     INTEGER,
    PropName  TEXT,
    PropValue TEXT
);
CREATE TABLE PosHistory (
    PosId          INTEGER,
    State          INTEGER,
    BusinessPeriod TEXT,
    UserId         INTEGER,
    UserState      INTEGER,
    DateTime       TEXT
);
