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

CREATE TABLE dbo.DevTypes (
  id_dev_type tinyint NOT NULL,
  dev_type_desc nvarchar(64) NOT NULL,
  CONSTRAINT PK_DevTypes PRIMARY KEY (id_dev_type)
)
go

INSERT INTO dbo.DevTypes (id_dev_type, dev_type_desc) VALUES (1, N'Web sensor'), (2, N'WiFi sensor'), (3, N'WebSensor2'), (4, N'U-Logger')
go

-- A device is created by its first sample.
CREATE TABLE dbo.Devices (
  id_dev int IDENTITY(1,1) NOT NULL,
  serial_number int NOT NULL,
  id_dev_type tinyint NOT NULL,
  order_dev_name nvarchar(64) NOT NULL,
  dev_name nvarchar(64) NULL,
  user_dev_name nvarchar(64) NULL,
  user_dev_desc nvarchar(256) NULL,
  last_sample_from_ip nvarchar(64) NULL,
  CONSTRAINT PK_Devices PRIMARY KEY (id_dev),
  CONSTRAINT UQ_Devices_serial_number UNIQUE (serial_number),
  CONSTRAINT FK_Devices_DevTypes FOREIGN KEY (id_dev_type) REFERENCES dbo.DevTypes (id_dev_type)
)
go

-- Each physical channel has a record channel (its samples) and an online channel (its latest
-- value) bound to the record channel. id_data_type: 1 = analog, 2 = binary.
CREATE TABLE dbo.VirtualChannels (
  id_virtual_channel int IDENTITY(1,1) NOT NULL,
  id_dev int NOT NULL,
  phys_chan_number int NOT NULL,
  is_online bit NOT NULL,
  bind_online_to_rec int NULL,
  id_data_type tinyint NOT NULL,
  chan_name nvarchar(64) NOT NULL,
  data_unit nvarchar(16) NULL,
  user_chan_name nvarchar(64) NULL,
  decimal_places tinyint NOT NULL,
  bin_desc_0 nvarchar(64) NULL,
  bin_desc_1 nvarchar(64) NULL,
  CONSTRAINT PK_VirtualChannels PRIMARY KEY (id_virtual_channel),
  CONSTRAINT UQ_VirtualChannels UNIQUE (id_dev, phys_chan_number, is_online),
  CONSTRAINT FK_VirtualChannels_Devices FOREIGN KEY (id_dev) REFERENCES dbo.Devices (id_dev)
)
go

CREATE TABLE dbo.Samples (
  id_sample bigint IDENTITY(1,1) NOT NULL,
  id_virtual_channel int NOT NULL,
  sample_utc datetime2(7) NOT NULL,
  value float NULL,
  error_code int NULL,
  bin_value bit NULL,
  alarm_1 bit NOT NULL,
  alarm_2 bit NOT NULL,
  arrival_utc datetime2(7) NOT NULL,
  source nvarchar(128) NULL,
  CONSTRAINT PK_Samples PRIMARY KEY (id_sample),
  CONSTRAINT FK_Samples_VirtualChannels FOREIGN KEY (id_virtual_channel) REFERENCES dbo.VirtualChannels (id_virtual_channel)
)
go

CREATE INDEX IX_Samples_channel_time ON dbo.Samples (id_virtual_channel, sample_utc)
go

CREATE TABLE dbo.OnlineValues (
  id_virtual_channel int NOT NULL,
  sample_utc datetime2(7) NOT NULL,
  value float NULL,
  error_code int NULL,
  bin_value bit NULL,
  alarm_1 bit NOT NULL,
  alarm_2 bit NOT NULL,
  CONSTRAINT PK_OnlineValues PRIMARY KEY (id_virtual_channel),
  CONSTRAINT FK_OnlineValues_VirtualChannels FOREIGN KEY (id_virtual_channel) REFERENCES dbo.VirtualChannels (id_virtual_channel)
)
go

-- event_level: 1 = information, 2 = warning, 3 = error; event_type as the services number it.
CREATE TABLE dbo.DbEventLog (
  id_event int IDENTITY(1,1) NOT NULL,
  event_utc datetime2(7) NOT NULL,
  event_level tinyint NOT NULL,
  event_type tinyint NOT NULL,
  message nvarchar(max) NOT NULL,
  CONSTRAINT PK_DbEventLog PRIMARY KEY (id_event)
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
GRANT INSERT ON dbo.DbEventLog TO dldb_restricted_writer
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
  IF OBJECT_ID(N'dbo.DevTypes', N'U') IS NULL SET @all_exists = 0;
  IF OBJECT_ID(N'dbo.Devices', N'U') IS NULL SET @all_exists = 0;
  IF OBJECT_ID(N'dbo.VirtualChannels', N'U') IS NULL SET @all_exists = 0;
  IF OBJECT_ID(N'dbo.Samples', N'U') IS NULL SET @all_exists = 0;
  IF OBJECT_ID(N'dbo.OnlineValues', N'U') IS NULL SET @all_exists = 0;
  IF OBJECT_ID(N'dbo.DbEventLog', N'U') IS NULL SET @all_exists = 0;
  IF OBJECT_ID(N'dbo.procSelectDevicesVirtChans', N'P') IS NULL SET @all_exists = 0;
  IF OBJECT_ID(N'dbo.procSelectOnlineValues', N'P') IS NULL SET @all_exists = 0;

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

-- Devices with their virtual channels, each device's rows together and each online channel right
-- before the record channel it is bound to. Two parameter sets are taken (the viewer's list and
-- tree); NULL means no filter. Filters on departments, favourites, groups, measuring parameters,
-- connection types and activity have nothing to select in this database and are accepted only.
CREATE PROCEDURE dbo.procSelectDevicesVirtChans
  @idOrderDepartment int = NULL,
  @showOnlyFavourite bit = NULL,
  @idGrp int = NULL,
  @idVirtualChannel int = NULL,
  @onlyActive bit = NULL,
  @p_id_dev int = NULL,
  @p_is_only_phys_chans bit = NULL,
  @p_id_vc_ms_pars int = NULL,
  @p_conn_type_enum int = NULL,
  @p_only_enabled bit = NULL
AS
BEGIN
  SET NOCOUNT ON;
  SELECT d.serial_number, vc.id_virtual_channel, d.id_dev_type, vc.id_data_type,
    d.dev_name, d.user_dev_name, d.order_dev_name, d.user_dev_desc, t.dev_type_desc,
    vc.chan_name, vc.data_unit, vc.user_chan_name, NULL AS sms_dev_chan_name, NULL AS user_chan_desc,
    vc.phys_chan_number, CASE WHEN vc.id_data_type = 2 THEN N'Binary' ELSE N'Analog' END AS chan_type_desc,
    vc.decimal_places, vc.bin_desc_0, vc.bin_desc_1,
    CAST(vc.is_online AS int) AS is_online, vc.bind_online_to_rec,
    NULL AS id_vc_ms_pars, NULL AS sample_rate_in_sec, NULL AS fresh_use_koef, NULL AS fresh_koef, NULL AS fresh_delay_in_sec,
    d.last_sample_from_ip, NULL AS is_average_value, NULL AS is_buffered_mode, NULL AS buffered_mode_max_msg_cnt
  FROM dbo.Devices d
    INNER JOIN dbo.DevTypes t ON t.id_dev_type = d.id_dev_type
    INNER JOIN dbo.VirtualChannels vc ON vc.id_dev = d.id_dev
  WHERE (@p_id_dev IS NULL OR d.id_dev = @p_id_dev)
    AND (@idVirtualChannel IS NULL OR vc.id_virtual_channel = @idVirtualChannel)
    AND (ISNULL(@p_is_only_phys_chans, 0) = 0 OR vc.is_online = 0)
  ORDER BY d.serial_number, vc.phys_chan_number, vc.is_online DESC;
  RETURN 0;
END
go

-- Each online channel's latest sample (its time shifted by @timeShift minutes), its alarm flags,
-- the range of its record channel's values and its freshness (fresh within an hour). There are no
-- per-user views in this database: @idUsr and @applyUVFilter are accepted only.
CREATE PROCEDURE dbo.procSelectOnlineValues
  @timeShift int = NULL,
  @idUsr int = NULL,
  @applyUVFilter bit = NULL
AS
BEGIN
  SET NOCOUNT ON;
  SELECT d.serial_number, d.order_dev_name, vc.phys_chan_number, vc.id_virtual_channel,
    DATEADD(minute, ISNULL(@timeShift, 0), ov.sample_utc) AS sample_date_time,
    ov.value, ov.value AS anlg_value,
    (SELECT MIN(s.value) FROM dbo.Samples s WHERE s.id_virtual_channel = vc.bind_online_to_rec) AS anlg_value_min,
    (SELECT MAX(s.value) FROM dbo.Samples s WHERE s.id_virtual_channel = vc.bind_online_to_rec) AS anlg_value_max,
    ov.bin_value,
    CAST(CASE WHEN ov.alarm_1 = 1 OR ov.alarm_2 = 1 THEN 1 ELSE 0 END AS bit) AS is_alarm_on,
    ov.alarm_1 AS alarm_1_lo, ov.alarm_2 AS alarm_2_hi,
    CASE WHEN DATEDIFF(second, ov.sample_utc, GETUTCDATE()) <= 3600 THEN 1 ELSE 0 END AS is_fresh,
    DATEDIFF(second, ov.sample_utc, GETUTCDATE()) AS freshness_in_sec,
    CASE WHEN ov.error_code IS NULL THEN 0 ELSE 1 END AS is_warning
  FROM dbo.OnlineValues ov
    INNER JOIN dbo.VirtualChannels vc ON vc.id_virtual_channel = ov.id_virtual_channel
    INNER JOIN dbo.Devices d ON d.id_dev = vc.id_dev
  ORDER BY d.serial_number, vc.phys_chan_number;
  RETURN 0;
END
go
