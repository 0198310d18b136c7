namespace Common.NetStandard.Types.Enums {
	/// <summary>
	/// Stored as an integer; keep the explicit values stable. Only InfoComment and
	/// InsertAlarmConfirmComment are written to the outbox.
	/// </summary>
	public enum CommentTypeEnum {
		Unknown = 0,
		InfoComment = 1,
		InsertAlarmConfirmComment = 2
	}
}
