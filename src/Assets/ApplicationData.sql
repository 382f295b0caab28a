-- The application database (ApplicationData.db): groups, tests, settings, main menu; the cloud account and the viewed messages.
CREATE TABLE groups(id INTEGER PRIMARY KEY, name TEXT NOT NULL, abbreviation TEXT NOT NULL UNIQUE, title TEXT NOT NULL, audio_free INTEGER NOT NULL DEFAULT 0);
INSERT INTO groups VALUES
(1, 'Private Pilot', 'PVT', 'Ground School - Private Pilot', 0),
(2, 'Instrument Rating', 'IFR', 'Ground School - Instrument Rating', 0);

-- Test ids are global; a group's content links its questions to them.
CREATE TABLE tests(id INTEGER PRIMARY KEY, group_id INTEGER NOT NULL REFERENCES groups(id), name TEXT NOT NULL, abbreviation TEXT NOT NULL);
INSERT INTO tests VALUES
(1, 1, 'Private Pilot Airplane', 'PAR'),
(2, 1, 'Recreational Pilot Airplane', 'RPA'),
(3, 2, 'Instrument Rating Airplane', 'IRA'),
(4, 2, 'Instrument Rating Helicopter', 'IRH');

CREATE TABLE settings(name TEXT PRIMARY KEY, value TEXT);
INSERT INTO settings VALUES
('IsAcsCodesEnabled', '1'),
('IsSimilarQuestionsEnabled', '1'),
('IsDrivingFamily', '0'),
('AllFiguresPdfUrl', 'http://www.vendor-site.example/groundschool/figures/all-figures.pdf');

-- action: GroundSchool.Core.Classes.MenuAction (PracticeOrTest 0, Continue 1, Update 2, Unlock 3, About 4, Library 5, Cloud 6)
CREATE TABLE menu_items(id INTEGER PRIMARY KEY, title TEXT NOT NULL, action INTEGER NOT NULL, position INTEGER NOT NULL);
INSERT INTO menu_items VALUES
(1, 'Practice or Take a Test', 0, 1),
(2, 'Continue a Saved Session', 1, 2),
(3, 'Update Learning Content', 2, 3),
(4, 'Unlock', 3, 4),
(5, 'Ground School Cloud', 6, 5),
(6, 'Aviation Library', 5, 6),
(7, 'About Ground School', 4, 7);

-- The user settings of the cloud account (UserSetting: Email, Password, IsCloudLoggedIn, IsAutoSync), which outlive a group change.
CREATE TABLE setting(name TEXT PRIMARY KEY, value TEXT);
-- the vendor's messages already viewed
CREATE TABLE message_viewed(id INTEGER PRIMARY KEY);
