using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shared yield instructions, so coroutines do not allocate a new one for every wait. A
/// WaitForSeconds holds only its duration, so one object per duration can be yielded by any number
/// of coroutines.
/// </summary>
public static class YieldInstructionCache
{
	public static readonly WaitForEndOfFrame WaitForEndOfFrame = new WaitForEndOfFrame();

	private static readonly Dictionary<float, WaitForSeconds> dicWaitForSeconds = new Dictionary<float, WaitForSeconds>();

	/// <summary>
	/// Scaled game time, like new WaitForSeconds(fseconds).
	/// </summary>
	public static WaitForSeconds WaitForSeconds(float fseconds)
	{
		WaitForSeconds wfs;
		lock (dicWaitForSeconds)
		{
			if (!dicWaitForSeconds.TryGetValue(fseconds, out wfs))
			{
				wfs = new WaitForSeconds(fseconds);
				dicWaitForSeconds.Add(fseconds, wfs);
			}
		}
		return wfs;
	}
}
