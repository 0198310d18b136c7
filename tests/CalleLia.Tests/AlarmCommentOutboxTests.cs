/*
 * Tests InsertCommentToLastSampleSqlDbWriter against a fresh SqlStandIn database built from
 * calle_lia_tables.sql. Inserting a comment sets or leaves the channel's
 * ConfirmAlarmByCommentRequested flag and queues an outbox row, GetOutboxItems reads that queue,
 * and MarkOutboxCompleted takes an item out of it. Each test gets its own server and open
 * connection from the constructor, which seeds one device with two channels; Dispose closes the
 * connection before the server. The tests cover outbox order and limits, refusals on a closed
 * connection, and the rollback of the flag when the outbox insert fails.
 */
using CalleLia.Business.AlarmCommentsWriter;
using CalleLia.Enums;
using Common.NetStandard.Types.Enums;
using Dapper;
using Microsoft.Data.SqlClient;
using TestSupport;

namespace CalleLia.Tests;

// The outbox writer against the SQL Server stand-in holding 005's own tables.
public sealed class AlarmCommentOutboxTests : IDisposable
{
    private readonly SqlStandIn _server = new($"callelia={Path.Combine(SqlStandIn.RepoRoot, "005_CalleLia", "SQL", "calle_lia_tables.sql")}");
    private readonly SqlConnection _cn;
    private static readonly DateTime Sample = new(2024, 5, 6, 7, 0, 0, DateTimeKind.Utc);

    public AlarmCommentOutboxTests()
    {
        _cn = new SqlConnection(_server.ConnectionString("sa", SqlStandIn.SaPassword, "callelia"));
        _cn.Open();
        // The device is the first row of a fresh table and so gets Id 1, which is why both
        // channels use DeviceId 1. Channel 2 is the control that a comment on channel 1 must leave
        // unflagged.
        _cn.Execute("INSERT INTO dbo.Devices (SerieId, KeyIdent) VALUES (6, N'64610120'); INSERT INTO dbo.OnlineSampleChannels (DeviceId, ChNum) VALUES (1, 1), (1, 2)");
    }

    public void Dispose()
    {
        _cn.Dispose();
        _server.Dispose();
    }

    private bool Flag(int ch) => _cn.ExecuteScalar<bool>("SELECT ConfirmAlarmByCommentRequested FROM dbo.OnlineSampleChannels WHERE ChNum = @ch", new { ch });

    private Task Insert(CommentTypeEnum type, DateTime now, int ch = 1) =>
        InsertCommentToLastSampleSqlDbWriter.InsertCommentToLastSampleAndOutbox(_cn, DeviceSerieEnum.LoraSensor, "64610120", now, Sample, type, ch, "text", Guid.Empty);

    [Fact]
    public async Task CommentFlagsTheChannelAndQueuesTheOutboxRow()
    {
        // Milliseconds plus 4567 extra ticks make a timestamp finer than a millisecond, so the
        // equality check below proves DtUtcNow survives the round trip at full precision.
        var now = new DateTime(2024, 5, 6, 8, 0, 0, 123, DateTimeKind.Utc).AddTicks(4567);
        await Insert(CommentTypeEnum.InsertAlarmConfirmComment, now);

        Assert.True(Flag(1));
        Assert.False(Flag(2));
        var item = Assert.Single(await InsertCommentToLastSampleSqlDbWriter.GetOutboxItems(_cn, 10));
        Assert.Equal((6, "64610120", CommentTypeEnum.InsertAlarmConfirmComment, 1, "text", Guid.Empty), (item.SerieId, item.KeyIdent, item.CommentType, item.ChNum, item.Comment, item.UserGuid));
        Assert.Equal(now, item.DtUtcNow);
        Assert.Equal(Sample, item.SampleUtcDt);

        // The row is found again by its exact timestamps.
        Assert.True(await InsertCommentToLastSampleSqlDbWriter.MarkOutboxCompleted(_cn, item));
        // A second completion of the same item finds no row left and returns false instead of
        // throwing.
        Assert.False(await InsertCommentToLastSampleSqlDbWriter.MarkOutboxCompleted(_cn, item));
        Assert.Empty(await InsertCommentToLastSampleSqlDbWriter.GetOutboxItems(_cn, 10));
    }

    [Fact]
    public async Task CommentTypesAndRefusals()
    {
        await Insert(CommentTypeEnum.InsertAlarmConfirmComment, Sample.AddHours(2));
        await Insert(CommentTypeEnum.InfoComment, Sample.AddHours(1));
        Assert.False(Flag(1));
        await Insert(CommentTypeEnum.Unknown, Sample.AddHours(3));

        var items = await InsertCommentToLastSampleSqlDbWriter.GetOutboxItems(_cn, 10);
        // Items come back in DtUtcNow order, not insertion order, since the one-hour comment was
        // written after the two-hour one. The Unknown comment added no row.
        Assert.Equal(new[] { Sample.AddHours(1), Sample.AddHours(2) }, items.Select(i => i.DtUtcNow));
        Assert.Single(await InsertCommentToLastSampleSqlDbWriter.GetOutboxItems(_cn, 1));
        // A limit of 0 is refused with ArgumentOutOfRangeException rather than giving an empty
        // list.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => InsertCommentToLastSampleSqlDbWriter.GetOutboxItems(_cn, 0));

        // This connection is created but never opened, so both writer calls must throw
        // InvalidOperationException instead of opening it themselves.
        using var closed = new SqlConnection(_cn.ConnectionString);
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            InsertCommentToLastSampleSqlDbWriter.InsertCommentToLastSampleAndOutbox(closed, DeviceSerieEnum.LoraSensor, "1", Sample, Sample, CommentTypeEnum.InfoComment, 1, "", null));
        await Assert.ThrowsAsync<InvalidOperationException>(() => InsertCommentToLastSampleSqlDbWriter.MarkOutboxCompleted(closed, 6, "1", Sample, Sample));
    }

    [Fact]
    public async Task FailingStatementRollsBothBack()
    {
        await Insert(CommentTypeEnum.InfoComment, Sample.AddHours(1));
        // The same outbox key again: the flag update is undone with the failed insert.
        var ex = await Assert.ThrowsAsync<SqlException>(() => Insert(CommentTypeEnum.InsertAlarmConfirmComment, Sample.AddHours(1)));
        // 2627 is SQL Server's error number for a primary key or unique constraint violation.
        Assert.Equal(2627, ex.Number);
        // The failed insert was an alarm-confirm comment, while the first was an InfoComment,
        // which does not set the flag. So a true flag here would mean its update survived the
        // failed insert.
        Assert.False(Flag(1));
        Assert.Single(await InsertCommentToLastSampleSqlDbWriter.GetOutboxItems(_cn, 10));
    }
}
