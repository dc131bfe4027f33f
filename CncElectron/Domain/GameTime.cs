namespace CncElectron.Domain
{
    using System;

    /// <summary>
    /// Plain time snapshot. The parameterless constructor leaves both spans at zero and
    /// IsRunningSlowly false.
    /// </summary>
    public class GameTime
    {
        public GameTime() { }

		/// <summary>
		/// Constructs a new GameTime object.
		/// </summary>
		/// <param name="totalGameTime">The total game time.</param>
		/// <param name="elapsedGameTime">The elapsed game time.</param>
		public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
		{
			TotalGameTime = totalGameTime;
			ElapsedGameTime = elapsedGameTime;
		}

		/// <summary>
		/// Constructs a new GameTime object.
		/// </summary>
		/// <param name="totalRealTime">The total real time</param>
		/// <param name="elapsedRealTime">The elapsed real time</param>
		/// <param name="isRunningSlowly">true if the game loop is running too slow.</param>
		public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, bool isRunningSlowly)
		{
			// The real-time arguments are stored in the game-time properties, because this type
			// keeps no separate real-time values.
			TotalGameTime = totalRealTime;
			ElapsedGameTime = elapsedRealTime;
			IsRunningSlowly = isRunningSlowly;
		}

		/// <summary>
		/// Gets the amount of game time since the start of the game.
		/// </summary>
		public TimeSpan TotalGameTime { get; set; }

		/// <summary>
		/// Gets the amount of elased game time since the last update.
		/// </summary>
		public TimeSpan ElapsedGameTime { get; set; }

		/// <summary>
		/// Should be true if the game loop cannot keep up with the target frame time.
		/// </summary>
		public bool IsRunningSlowly { get; set; }
	}
}
