-- Tables of part 005 (full-text search of section files).
-- Section settings: Name is the section's schema name, Data its settings as JSON.
CREATE TABLE IF NOT EXISTS "SmrSearchSettings" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Data" text
);

-- Search languages: Code is the settings' LanguageCode (the language's LCID), Name in lower case is
-- PostgreSQL's text-search configuration.
CREATE TABLE IF NOT EXISTS "SmrSearchLanguage" (
	"Code" varchar(50) PRIMARY KEY,
	"Name" varchar(250) NOT NULL DEFAULT ''
);

INSERT INTO "SmrSearchLanguage" ("Code", "Name") VALUES
	('1033', 'English'),
	('1049', 'Russian')
ON CONFLICT ("Code") DO NOTHING;
