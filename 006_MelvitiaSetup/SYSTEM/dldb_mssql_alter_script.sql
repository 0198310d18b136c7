-- Upgrade of the datalogger database (CDB) from version 22.0 to 22.1. T-SQL for Microsoft SQL
-- Server; batches are separated by go lines. Version 22.1 added the index of samples by channel
-- and time.

CREATE INDEX IX_Samples_channel_time ON dbo.Samples (id_virtual_channel, sample_utc)
go

INSERT INTO dbo.keyVersion (version_order, major, minor)
SELECT MAX(version_order) + 1, 22, 1 FROM dbo.keyVersion
go
