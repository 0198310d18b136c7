-- Tables of this back end that InsertCommentToLastSampleSqlDbWriter works on (T-SQL, SQL Server).
-- Batches are separated by go lines.

CREATE TABLE dbo.Devices (
  DeviceId int IDENTITY(1,1) NOT NULL,
  SerieId int NOT NULL,
  KeyIdent nvarchar(64) NOT NULL,
  CONSTRAINT PK_Devices PRIMARY KEY (DeviceId),
  CONSTRAINT UQ_Devices_SerieId_KeyIdent UNIQUE (SerieId, KeyIdent)
)
go

CREATE TABLE dbo.OnlineSampleChannels (
  DeviceId int NOT NULL,
  ChNum int NOT NULL,
  ConfirmAlarmByCommentRequested bit NOT NULL DEFAULT 0,
  CONSTRAINT PK_OnlineSampleChannels PRIMARY KEY (DeviceId, ChNum),
  CONSTRAINT FK_OnlineSampleChannels_Devices FOREIGN KEY (DeviceId) REFERENCES dbo.Devices (DeviceId)
)
go

-- One row per comment waiting for another service; it is deleted by its key once processed.
CREATE TABLE dbo.InsertAlarmConfirmCommentOutbox (
  SerieId int NOT NULL,
  KeyIdent nvarchar(64) NOT NULL,
  DtUtcNow datetime2(7) NOT NULL,
  SampleUtcDt datetime2(7) NOT NULL,
  CommentType int NOT NULL,
  ChNum int NOT NULL,
  Comment nvarchar(max) NULL,
  UserGuid uniqueidentifier NULL,
  CONSTRAINT PK_InsertAlarmConfirmCommentOutbox PRIMARY KEY (SerieId, KeyIdent, DtUtcNow, SampleUtcDt)
)
go
