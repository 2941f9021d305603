// Stand-in for SG.ResourceManager (the object pool that ships with LoopScrollRect): pools of instances of a prefab from the builders' registry or Resources.
using System.Collections.Generic;
using UnityEngine;

namespace SG
{
    /// <summary>
    /// Keeps pools of inactive prefab copies under its own kept-alive object. InitPool makes a
    /// pool, GetObjectFromPool pops and activates a copy (growing the pool when it is empty), and
    /// ReturnObjectToPool deactivates the copy and pushes it back. Unlike the shipped pool, which
    /// loads prefabs with Resources.Load, this stub looks each prefab up in the builders' registry
    /// first.
    /// </summary>
    public enum PoolInflationType { INCREMENT, DOUBLE }

    public class ResourceManager : MonoBehaviour
    {
        class Pool
        {
            public GameObject prefab;
            public PoolInflationType inflation;
            public int total;
            public readonly Stack<GameObject> free = new Stack<GameObject>();
        }

        static ResourceManager _instance;
        readonly Dictionary<string, Pool> pools = new Dictionary<string, Pool>();
        readonly Dictionary<GameObject, string> owner = new Dictionary<GameObject, string>();

        /// <summary>The one pool keeper, created on first use and kept across scene loads.</summary>
        public static ResourceManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("ResourceManager");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<ResourceManager>();
                }
                return _instance;
            }
        }

        public void InitPool(string poolName, int size, PoolInflationType type = PoolInflationType.DOUBLE)
        {
            if (pools.ContainsKey(poolName)) return;
            var prefab = Builders.HasPrefab(poolName) ? Builders.Prefab(poolName) : Resources.Load<GameObject>(poolName);
            if (prefab == null) { Debug.LogError("[ResourceManager] no prefab named " + poolName); return; }
            var pool = new Pool { prefab = prefab, inflation = type };
            pools[poolName] = pool;
            Grow(poolName, pool, Mathf.Max(size, 1));
        }

        void Grow(string poolName, Pool pool, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var go = Instantiate(pool.prefab);
                go.name = pool.prefab.name;
                go.SetActive(false);
                go.transform.SetParent(transform, false);
                owner[go] = poolName;
                pool.free.Push(go);
                pool.total++;
            }
        }

        /// <summary>An active instance from the pool (grown by one or doubled when empty), or null when the pool is unknown.</summary>
        public GameObject GetObjectFromPool(string poolName)
        {
            Pool pool;
            if (!pools.TryGetValue(poolName, out pool)) { Debug.LogError("[ResourceManager] no pool named " + poolName); return null; }
            while (pool.free.Count > 0 && pool.free.Peek() == null) pool.free.Pop();
            if (pool.free.Count == 0) Grow(poolName, pool, pool.inflation == PoolInflationType.DOUBLE ? Mathf.Max(pool.total, 1) : 1);
            var go = pool.free.Pop();
            go.SetActive(true);
            return go;
        }

        public void ReturnObjectToPool(GameObject go)
        {
            string poolName;
            Pool pool;
            if (go == null) return;
            go.SetActive(false);
            go.transform.SetParent(transform, false);
            if (!owner.TryGetValue(go, out poolName) || !pools.TryGetValue(poolName, out pool)) { Destroy(go); return; }
            pool.free.Push(go);
        }
    }
}
