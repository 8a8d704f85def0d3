-- Tables of the numerator part.
CREATE TABLE IF NOT EXISTS "SmrNumberStorage" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Name" varchar(500) NOT NULL UNIQUE,
	"Number" integer NOT NULL DEFAULT 0,
	"ModifiedOn" timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS "SmrNumeratorSettings" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Name" varchar(250),
	"Data" text
);

-- Replacement text for a lookup value when it is put into a number.
CREATE TABLE IF NOT EXISTS "SmrNumeratorLiter" (
	"Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	"Value" uuid NOT NULL,
	"ReplaceValue" varchar(250)
);
