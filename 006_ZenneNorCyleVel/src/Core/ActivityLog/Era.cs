namespace ZenneNor.CyleVel.Core.ActivityLog
{
	#region Era

	/// <summary>
	/// Relative age of an activity from today.
	/// </summary>
	public enum Era
	{
		/// <summary>
		/// All entries for the last 24 hours.
		/// </summary>
		Recently,

		/// <summary>
		/// All entries within the last 60 minutes.
		/// </summary>
		LastHour,

		/// <summary>
		/// All entries for the current day.
		/// </summary>
		Today,

		/// <summary>
		/// All entries for the last seven days.
		/// </summary>
		LastSeven,

		/// <summary>
		/// All entries for the last 30 days.
		/// </summary>
		LastThirty,

		/// <summary>
		/// Default.
		/// </summary>
		NoEra
	}

	#endregion
}
