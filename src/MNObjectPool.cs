using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Object pool keyed by prefab name. Pop reuses an idle object or clones the prefab of that name
/// (the clone keeps the name); Push deactivates the object and keeps it under the pool.
/// </summary>
public class MNObjectPool : MonoBehaviour
{
    public static MNObjectPool instance;
    [SerializeField] List<GameObject> _prefabList = new List<GameObject>();
    Dictionary<string, List<GameObject>> _pool = new Dictionary<string, List<GameObject>>();

    void Awake()
    {
        instance = this;
    }

    public GameObject PopFromPool(string name)
    {
        List<GameObject> list;
        if (_pool.TryGetValue(name, out list))
        {
            list.RemoveAll(x => x == null);
            if (list.Count > 0)
            {
                var go = list[0];
                list.RemoveAt(0);
                go.SetActive(true);
                return go;
            }
        }
        var prefab = _prefabList.Find(x => x != null && x.name == name);
        if (prefab == null)
        {
            return null;
        }
        var clone = Instantiate(prefab, transform);
        clone.name = prefab.name;
        clone.SetActive(true);
        return clone;
    }

    public void PushToPool(string name, GameObject go)
    {
        if (go == null)
        {
            return;
        }
        go.SetActive(false);
        go.transform.SetParent(transform);
        if (!_pool.ContainsKey(name))
        {
            _pool[name] = new List<GameObject>();
        }
        if (!_pool[name].Contains(go))
        {
            _pool[name].Add(go);
        }
    }
}
