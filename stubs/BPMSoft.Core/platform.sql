-- Stand-in for the host platform's own tables (not the real platform): only the tables and
-- columns the parts read or write. A lookup column X is the column "XId" with a foreign key.
CREATE TABLE IF NOT EXISTS "Account" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Name" varchar(250) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS "DocumentType" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Name" varchar(250) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS "Calendar" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Name" varchar(250) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS "Contact" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Name" varchar(250) NOT NULL DEFAULT '',
	"CalendarId" uuid REFERENCES "Calendar" ("Id")
);

-- Users and roles: a user has a contact, a role may have a parent role.
CREATE TABLE IF NOT EXISTS "SysAdminUnit" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Name" varchar(250) NOT NULL DEFAULT '',
	"ContactId" uuid REFERENCES "Contact" ("Id"),
	"ParentRoleId" uuid REFERENCES "SysAdminUnit" ("Id")
);

-- The calendar's User is a user or a role.
ALTER TABLE "Calendar" ADD COLUMN IF NOT EXISTS "UserId" uuid REFERENCES "SysAdminUnit" ("Id");

CREATE TABLE IF NOT EXISTS "SysUserInRole" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"SysUserId" uuid REFERENCES "SysAdminUnit" ("Id"),
	"SysRoleId" uuid REFERENCES "SysAdminUnit" ("Id")
);

CREATE TABLE IF NOT EXISTS "DayInCalendar" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CalendarId" uuid REFERENCES "Calendar" ("Id"),
	"DayOfWeekId" uuid,
	"DayTypeId" uuid
);

CREATE TABLE IF NOT EXISTS "DayOff" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"CalendarId" uuid REFERENCES "Calendar" ("Id"),
	"Date" date,
	"DayTypeId" uuid
);

CREATE TABLE IF NOT EXISTS "WorkingTimeInterval" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"DayInCalendarId" uuid REFERENCES "DayInCalendar" ("Id"),
	"DayOffId" uuid REFERENCES "DayOff" ("Id"),
	"From" time,
	"To" time
);

CREATE TABLE IF NOT EXISTS "Document" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Name" varchar(250) NOT NULL DEFAULT '',
	"Number" varchar(250) NOT NULL DEFAULT '',
	"AccountId" uuid REFERENCES "Account" ("Id"),
	"TypeId" uuid REFERENCES "DocumentType" ("Id")
);

-- Files of the Document section.
CREATE TABLE IF NOT EXISTS "DocumentFile" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Name" varchar(500) NOT NULL DEFAULT '',
	"Data" bytea,
	"Size" integer NOT NULL DEFAULT 0,
	"TypeId" uuid,
	"SysFileStorageId" uuid,
	"DocumentId" uuid REFERENCES "Document" ("Id")
);
