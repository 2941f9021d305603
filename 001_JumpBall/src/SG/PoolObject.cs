/*
 * Component that stores a pool name and a pooled flag.
 */
using UnityEngine;

namespace SG
{
	[DisallowMultipleComponent]
	[AddComponentMenu("")]
	public class PoolObject : MonoBehaviour
	{
		public string poolName;
		public bool isPooled = false;
	}
}
