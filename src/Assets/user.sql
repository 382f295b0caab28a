-- The user database template (user.db); each group keeps a copy. "modified" (UTC, ISO 8601) serves the cloud sync.
CREATE TABLE setting(name TEXT PRIMARY KEY, value TEXT);
-- value: stack number 1..5 (a question without a row is in stack 1)
CREATE TABLE stack(question_id INTEGER PRIMARY KEY, value INTEGER NOT NULL, modified TEXT);
-- value: 1 set, 0 cleared
CREATE TABLE favorite(question_id INTEGER PRIMARY KEY, value INTEGER NOT NULL, modified TEXT);
CREATE TABLE mark(question_id INTEGER PRIMARY KEY, value INTEGER NOT NULL, modified TEXT);
-- kind: 0 saved, 1 default, 2 autosave; data: the session's JSON
CREATE TABLE session(id INTEGER PRIMARY KEY AUTOINCREMENT, kind INTEGER NOT NULL, name TEXT, test_name TEXT, timestamp TEXT, data TEXT NOT NULL);
-- graded quizzes; data: the result's JSON; cloud_id: the shared copy's id on the cloud
CREATE TABLE result(id INTEGER PRIMARY KEY AUTOINCREMENT, test_id INTEGER NOT NULL, mode TEXT, score INTEGER, timestamp TEXT, shared INTEGER NOT NULL DEFAULT 0, data TEXT, cloud_id INTEGER UNIQUE);
CREATE TABLE telemetry(id INTEGER PRIMARY KEY AUTOINCREMENT, timestamp TEXT, data TEXT);
