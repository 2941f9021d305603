/*
 * GetObject sets up the named pool the first time it is called, using poolSize and DOUBLE
 * inflation, then takes an object from that pool.
 */
using UnityEngine;

namespace UnityEngine.UI
{
	[System.Serializable]
	public class LoopScrollPrefabSource
	{
		public string prefabName;
		public int poolSize = 5;
		bool inited = false;
		
		public virtual GameObject GetObject()
		{
			if (!inited)
			{
				SG.ResourceManager.Instance.InitPool(prefabName, poolSize, SG.PoolInflationType.DOUBLE);
				inited = true;
			}
			return SG.ResourceManager.Instance.GetObjectFromPool(prefabName);
		}
	}
}
