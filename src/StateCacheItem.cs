using System;

namespace EldeRen.Builder
{
	/// <summary>
	/// A loaded object description in the state cache, with the time it was last used.
	/// </summary>
	public class StateCacheItem
	{
		private DateTime lastHit;
		private ObjectBuildDescription state;

		public StateCacheItem(DateTime lastHit, ObjectBuildDescription state)
		{
			this.lastHit = lastHit;
			this.state = state;
		}

		public DateTime LastHit
		{
			get {
				return lastHit;
			}
			set {
				lastHit = value;
			}
		}

		public ObjectBuildDescription State
		{
			get {
				return state;
			}
			set {
				state = value;
			}
		}
	}
}
