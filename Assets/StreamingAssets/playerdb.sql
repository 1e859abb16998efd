-- The player's database (playerdb.db), as plain SQL: patches run, coins and best score, progress.
CREATE TABLE dbpatch (patchId INTEGER PRIMARY KEY, query TEXT, patched INTEGER);
CREATE TABLE player (key TEXT PRIMARY KEY, intValue INTEGER);
INSERT INTO player VALUES ('coin', 0);
INSERT INTO player VALUES ('bestscore', 0);
CREATE TABLE item_level (itemId TEXT PRIMARY KEY, level INTEGER);
CREATE TABLE item_found (itemId TEXT PRIMARY KEY, found INTEGER);
CREATE TABLE stage_history (stageNumber INTEGER PRIMARY KEY, difficulty INTEGER);
CREATE TABLE enemy_history (enemyId TEXT PRIMARY KEY, difficulty INTEGER);
