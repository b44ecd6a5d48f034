// Stand-in for the analytics tracker, plain: logs each page view.
using UnityEngine;

namespace Telmetro.Managers
{
	public static class TrackerManager
	{
		public static void TrackPageview(string page)
		{
			Debug.Log ("TrackerManager - TrackPageview() " + page);
		}
	}
}
