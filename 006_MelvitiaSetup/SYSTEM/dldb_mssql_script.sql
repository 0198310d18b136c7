-- Datalogger database (CDB), version 22.1. T-SQL for Microsoft SQL Server; batches are separated
-- by go lines. After running it the setup inserts the database's row into keyDbIdentification.

CREATE TABLE dbo.keyVersion (
  version_order int NOT NULL,
  major int NOT NULL,
  minor int NOT NULL,
  CONSTRAINT PK_keyVersion PRIMARY KEY (version_order)
)
go

INSERT INTO dbo.keyVersion (version_order, major, minor) VALUES (1, 22, 1)
go

CREATE TABLE dbo.keyDbIdentification (
  db_guid uniqueidentifier NOT NULL,
  CONSTRAINT PK_keyDbIdentification PRIMARY KEY (db_guid)
)
go

CREATE ROLE dldb_reader
go
CREATE ROLE dldb_writer
go
CREATE ROLE dldb_restricted_writer
go

GRANT SELECT, EXECUTE TO dldb_reader
go
GRANT INSERT, UPDATE, DELETE TO dldb_writer
go

-- Checks that this database's objects exist, that its keys hold (a version row; at most one
-- identification row) and compares the version: 0 = same, positive = the caller's (API) version
-- is newer, negative = older.
CREATE PROCEDURE dbo.procVerifyAllObjects
  @version_major int,
  @version_minor int,
  @all_exists bit OUTPUT,
  @keys_ok bit OUTPUT,
  @version_check_result int OUTPUT
AS
BEGIN
  SET NOCOUNT ON;
  DECLARE @db_major int, @db_minor int;

  SET @all_exists = 1;
  IF OBJECT_ID(N'dbo.keyVersion', N'U') IS NULL SET @all_exists = 0;
  IF OBJECT_ID(N'dbo.keyDbIdentification', N'U') IS NULL SET @all_exists = 0;

  SET @keys_ok = 0;
  SET @version_check_result = 0;
  IF @all_exists = 1
  BEGIN
    IF EXISTS (SELECT 1 FROM dbo.keyVersion) AND (SELECT COUNT(*) FROM dbo.keyDbIdentification) <= 1
      SET @keys_ok = 1;

    SELECT @db_major = major, @db_minor = minor
    FROM dbo.keyVersion
    WHERE version_order = (SELECT MAX(version_order) FROM dbo.keyVersion);

    IF @db_major IS NOT NULL
      SET @version_check_result = CASE WHEN @version_major <> @db_major THEN SIGN(@version_major - @db_major)
                                       ELSE SIGN(@version_minor - @db_minor) END;
  END

  RETURN 0;
END
go
