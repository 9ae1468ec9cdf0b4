-- Stand-in of the CMS database schema: the tables and columns that the add-on and the CMS stand-in use.
CREATE TABLE tblLanguageBranch (
    pkID INTEGER PRIMARY KEY,
    LanguageID TEXT NOT NULL COLLATE NOCASE,
    Name TEXT,
    Enabled INTEGER NOT NULL DEFAULT 1
);
-- ContentType: 0 page, 1 block, 2 media.
CREATE TABLE tblContent (
    pkID INTEGER PRIMARY KEY,
    fkParentID INTEGER REFERENCES tblContent (pkID),
    ContentGUID TEXT NOT NULL UNIQUE,
    ContentType INTEGER NOT NULL DEFAULT 0,
    fkMasterLanguageBranchID INTEGER REFERENCES tblLanguageBranch (pkID)
);
CREATE TABLE tblContentLanguage (
    fkContentID INTEGER NOT NULL REFERENCES tblContent (pkID),
    fkLanguageBranchID INTEGER NOT NULL REFERENCES tblLanguageBranch (pkID),
    Name TEXT
);
CREATE TABLE tblContentProperty (
    fkContentID INTEGER NOT NULL REFERENCES tblContent (pkID),
    fkLanguageBranchID INTEGER NOT NULL REFERENCES tblLanguageBranch (pkID),
    String TEXT
);
CREATE TABLE tblWorkContent (
    pkID INTEGER PRIMARY KEY,
    fkContentID INTEGER NOT NULL REFERENCES tblContent (pkID),
    fkLanguageBranchID INTEGER NOT NULL REFERENCES tblLanguageBranch (pkID)
);
CREATE TABLE tblContentSoftlink (
    fkOwnerContentID INTEGER NOT NULL REFERENCES tblContent (pkID),
    fkReferencedContentGUID TEXT NOT NULL
);
