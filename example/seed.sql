-- Demo database for the example host: languages, a page tree, softlinked blocks (one nested) and a media item.
INSERT INTO tblLanguageBranch (pkID, LanguageID, Name, Enabled) VALUES
    (1, 'en', 'English', 1), (2, 'sv', 'Svenska', 1), (3, 'de', 'Deutsch', 1), (4, 'fi', 'Suomi', 0);
-- Pages (ContentType 0) under the start page 1; blocks (1) 10 and 11; media (2) 20 under the start page.
INSERT INTO tblContent (pkID, fkParentID, ContentGUID, ContentType, fkMasterLanguageBranchID) VALUES
    (1, NULL, '00000000-0000-0000-0000-000000000001', 0, 1),
    (2, 1, '00000000-0000-0000-0000-000000000002', 0, 1),
    (3, 1, '00000000-0000-0000-0000-000000000003', 0, 1),
    (4, 3, '00000000-0000-0000-0000-000000000004', 0, 1),
    (10, NULL, '00000000-0000-0000-0000-000000000010', 1, 1),
    (11, NULL, '00000000-0000-0000-0000-000000000011', 1, 1),
    (20, 1, '00000000-0000-0000-0000-000000000020', 2, 1);
INSERT INTO tblContentLanguage (fkContentID, fkLanguageBranchID, Name) VALUES
    (1, 1, 'Start'), (1, 2, 'Start (sv)'), (2, 1, 'About us'), (3, 1, 'News'), (3, 2, 'Nyheter'),
    (4, 1, 'Article'), (10, 1, 'Teaser'), (11, 1, 'Teaser link'), (20, 1, 'Logo');
INSERT INTO tblContentProperty (fkContentID, fkLanguageBranchID, String) VALUES
    (1, 1, 'Welcome'), (1, 2, 'Välkommen'), (2, 1, 'Who we are'), (3, 1, 'Latest'), (3, 2, 'Senaste'),
    (4, 1, 'Body'), (10, 1, 'Teaser text'), (11, 1, 'Link text'), (20, 1, 'logo.png');
INSERT INTO tblWorkContent (fkContentID, fkLanguageBranchID) VALUES
    (1, 1), (1, 2), (2, 1), (3, 1), (3, 2), (4, 1), (10, 1), (11, 1), (20, 1);
-- Page 1 links block 10, which links block 11.
INSERT INTO tblContentSoftlink (fkOwnerContentID, fkReferencedContentGUID) VALUES
    (1, '00000000-0000-0000-0000-000000000010'),
    (10, '00000000-0000-0000-0000-000000000011');
