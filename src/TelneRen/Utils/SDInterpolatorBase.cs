/*
 * Holds a smoothing time for each instance, plus one static time shared by every instance.
 */
using UnityEngine;

namespace TelneRen.Utils
{
	public class SDInterpolatorBase
	{
		public static float time;
		public float smoothTime;

		public SDInterpolatorBase(float smoothTime)
		{
			this.smoothTime = smoothTime;
		}
	}


}
