using System.Collections.Generic;
using UnityEngine;

// Reuses the inactive copies of a prefab (effects, projectiles, speech bubbles); makes a new copy when none is free.
public class ObjectPool : Singleton<ObjectPool>
{
	private Dictionary<GameObject, List<GameObject>> pool = new Dictionary<GameObject, List<GameObject>>();

	public GameObject PopFromPool(GameObject prefab, Transform parent = null)
	{
		List<GameObject> copies;
		if (!pool.TryGetValue(prefab, out copies))
		{
			copies = new List<GameObject>();
			pool.Add(prefab, copies);
		}
		copies.RemoveAll(x => x == null);

		GameObject obj = copies.Find(x => !x.activeSelf);
		if (obj == null)
		{
			obj = Instantiate(prefab);
			copies.Add(obj);
		}

		obj.transform.SetParent(parent);
		if (parent != null)
		{
			obj.transform.localPosition = Vector3.zero;
		}
		obj.SetActive(true);
		return obj;
	}

	public void PushToPool(GameObject obj, Transform parent = null)
	{
		obj.SetActive(false);
		obj.transform.SetParent(parent != null ? parent : transform);
	}
}
