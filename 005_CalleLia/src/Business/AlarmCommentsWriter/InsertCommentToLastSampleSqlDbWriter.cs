/*
 * Stores alarm comments in SQL Server through Dapper using an outbox table.
 * InsertCommentToLastSampleAndOutbox sets a channel's alarm confirmation flag and appends an
 * outbox row in one server-side transaction, GetOutboxItems reads the oldest rows in batches, and
 * MarkOutboxCompleted deletes a handled row by serie id, key identifier and both timestamps. Each
 * method needs a connection the caller has already opened, and none of them opens or closes it.
 * Reading removes nothing, so a row comes back on every read until it is passed back for deletion.
 */
namespace CalleLia.Business.AlarmCommentsWriter {
	using System;
	using System.Data;
    using System.Data.Common;
    using System.Threading;
	using System.Threading.Tasks;
	using System.Collections.Generic;
	using Common.NetStandard.Types.Enums;
	using CalleLia.Enums;
	using CalleLia.Helpers;
	using Dapper;

    /// <summary>
    /// Inserts a comment in one transaction:
    /// - flags the alarm confirmation request on dbo.OnlineSampleChannels
    /// - writes an outbox item to be processed by another service.
    /// Supports cancellation.
    /// </summary>
    public static class InsertCommentToLastSampleSqlDbWriter {
        /// <summary>
        /// The caller supplies dtUtcNow instead of the method reading the clock, and these two
        /// timestamps, together with serie and key identifier, are what later identify the outbox
        /// row for deletion.
        /// </summary>
        public static async Task InsertCommentToLastSampleAndOutbox(
            DbConnection connection,
            DeviceSerieEnum serie,
            string keyIdent,
            DateTime dtUtcNow,
            DateTime sampleUtcDt,
            CommentTypeEnum commentType,
            int chNum,
            string comment,
            Guid? userGuid,
            CancellationToken cancellationToken = default
        )
        {
            // The state check runs before any work, so a closed or broken connection throws
            // InvalidOperationException instead of reaching the database.
            if(connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Database connection must be open.");

            // Only info comments and alarm confirmation comments are written; any other comment
            // type returns silently, with no database change and no error.
            if(commentType != CommentTypeEnum.InfoComment && commentType != CommentTypeEnum.InsertAlarmConfirmComment)
                return;

            // XACT_ABORT ON dooms the transaction on any runtime error, and the CATCH block rolls
            // back when XACT_STATE() reports an open transaction before rethrowing, so the flag
            // update and the outbox insert commit together or not at all. The UPDATE sets the flag
            // on every channel row of the matched device with that ChNum; if nothing matches, the
            // outbox row is still inserted.
            const string sql = @"SET NOCOUNT ON;
SET XACT_ABORT ON;

BEGIN TRY
  BEGIN TRANSACTION;

  UPDATE osch
  SET ConfirmAlarmByCommentRequested = @ConfirmAlarmByCommentRequested
  FROM dbo.Devices d
    INNER JOIN dbo.OnlineSampleChannels osch
      ON osch.DeviceId = d.DeviceId
  WHERE d.SerieId = @SerieId
    AND d.KeyIdent = @KeyIdent
    AND osch.ChNum = @ChNum;

  INSERT INTO dbo.InsertAlarmConfirmCommentOutbox
  (
    CommentType,
    SerieId,
    KeyIdent,
    SampleUtcDt,
    DtUtcNow,
    ChNum,
    Comment,
    UserGuid
  )
  VALUES
  (
    @CommentType,
    @SerieId,
    @KeyIdent,
    @SampleUtcDt,
    @DtUtcNow,
    @ChNum,
    @Comment,
    @UserGuid
  );

  COMMIT TRANSACTION;
END TRY
BEGIN CATCH
  IF XACT_STATE() <> 0
    ROLLBACK TRANSACTION;

  THROW;
END CATCH;";

            // ConfirmAlarmByCommentRequested is true only for InsertAlarmConfirmComment, so an
            // InfoComment writes false and resets any earlier request on that channel; Dapper
            // sends the CommentType enum as its integer value.
            var p = new DynamicParameters(new
            {
                SerieId = serie.EnumToSerieId(),
                KeyIdent = keyIdent,
                CommentType = commentType,
                ChNum = chNum,
                Comment = comment,
                UserGuid = userGuid,
                ConfirmAlarmByCommentRequested = commentType == CommentTypeEnum.InsertAlarmConfirmComment
            });
            // Both timestamps go out as DateTime2 because Dapper's default DateTime mapping uses
            // the less precise SQL datetime type, and MarkOutboxCompleted later matches these
            // stored values by exact equality.
            p.Add("DtUtcNow", dtUtcNow, DbType.DateTime2);
            p.Add("SampleUtcDt", sampleUtcDt, DbType.DateTime2);

            // The cancellation token reaches Dapper's ExecuteAsync only through the
            // CommandDefinition.
            var command = new CommandDefinition(
                sql,
                p,
                cancellationToken: cancellationToken
            );

            await connection.ExecuteAsync(command);
        }

        /// <summary>
        /// Reports true only when exactly one row was deleted: zero rows (already deleted or values
        /// not matching exactly) gives false, and so does more than one, although those rows are
        /// deleted anyway.
        /// </summary>
        public static async Task<bool> MarkOutboxCompleted(
            DbConnection connection,
            int serieId,
            string keyIdent,
            DateTime dtUtcNow,
            DateTime sampleUtcDt,
            CancellationToken cancellationToken = default
        )
        {
            if(connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Database connection must be open.");

            const string sql = @"DELETE FROM dbo.InsertAlarmConfirmCommentOutbox
WHERE SerieId = @SerieId
  AND KeyIdent = @KeyIdent
  AND DtUtcNow = @DtUtcNow
  AND SampleUtcDt = @SampleUtcDt;";

            var p = new DynamicParameters(new
            {
                SerieId = serieId,
                KeyIdent = keyIdent
            });
            // DateTime2 keeps the comparison at the precision the insert wrote; with a coarser
            // type the sub-millisecond part could differ and nothing would be deleted.
            p.Add("DtUtcNow", dtUtcNow, DbType.DateTime2);
            p.Add("SampleUtcDt", sampleUtcDt, DbType.DateTime2);

            var command = new CommandDefinition(
                sql,
                p,
                cancellationToken: cancellationToken
            );

            var deleted = await connection.ExecuteAsync(command);
            return deleted == 1;
        }

        /// <summary>
        /// Deletes the row an item from GetOutboxItems came from by passing its key fields to the
        /// overload above.
        /// </summary>
        public static async Task<bool> MarkOutboxCompleted(
            DbConnection connection,
            InsertAlarmConfirmCommentOutboxItem item,
            CancellationToken cancellationToken = default
        ) {
            return await MarkOutboxCompleted(
                connection,
                serieId: item.SerieId,
                keyIdent: item.KeyIdent,
                dtUtcNow: item.DtUtcNow,
                sampleUtcDt: item.SampleUtcDt,
                cancellationToken: cancellationToken
            );
        }

        /// <summary>
        /// Returns up to maxCount rows, ordered by DtUtcNow and then SampleUtcDt, as a list; an
        /// empty table gives an empty list. Rows are neither locked nor removed here.
        /// </summary>
        public static async Task<IReadOnlyList<InsertAlarmConfirmCommentOutboxItem>> GetOutboxItems(
            DbConnection connection,
            int maxCount,
            CancellationToken cancellationToken = default
        ) {
            if(connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Database connection must be open.");

            // A zero or negative batch size is rejected before any query runs.
            if(maxCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxCount), "Value must be greater than zero.");

            const string sql = @"SET NOCOUNT ON;

SELECT TOP (@MaxCount)
  SerieId,
  KeyIdent,
  DtUtcNow,
  CommentType,
  SampleUtcDt,
  ChNum,
  Comment,
  UserGuid
FROM dbo.InsertAlarmConfirmCommentOutbox
ORDER BY DtUtcNow, SampleUtcDt;";

            var p = new { MaxCount = maxCount };

            var command = new CommandDefinition(
                sql,
                p,
                cancellationToken: cancellationToken
            );

            // Dapper maps result columns to the item's properties by name, and AsList hands back
            // the buffered rows as a list.
            var items = await connection.QueryAsync<InsertAlarmConfirmCommentOutboxItem>(command);

            return items.AsList();
        }

        /// <summary>
        /// Row shape of the outbox table; SerieId holds the numeric serie id the insert stored, not
        /// a DeviceSerieEnum value.
        /// </summary>
        public sealed class InsertAlarmConfirmCommentOutboxItem {
            public int SerieId { get; set; }
            public string KeyIdent { get; set; }
            public DateTime DtUtcNow { get; set; }
            public CommentTypeEnum CommentType { get; set; }
            public DateTime SampleUtcDt { get; set; }
            public int ChNum { get; set; }
            public string Comment { get; set; }
            public Guid? UserGuid { get; set; }
        }
    }
}
