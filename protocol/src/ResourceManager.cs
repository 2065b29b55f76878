using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the game's effects and keeps them in a pool by name. Effect prefabs come from
/// Resources/effect; where one is absent a plain GameObject with the effect's name stands in.
/// An action effect is leased to the unit that plays it and comes back to the pool when its
/// lifetime ends or its owner goes away; returns happen in Update, never inside the owner's own
/// lifecycle callbacks.
/// </summary>
public class ResourceManager : MonoBehaviour
{
	public const int MaxPooledEffects = 256;

	private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
	private readonly Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();
	private readonly Dictionary<GameObject, string> names = new Dictionary<GameObject, string>();
	private readonly Dictionary<GameObject, float> pending = new Dictionary<GameObject, float>();
	private readonly Dictionary<GameObject, unit> leases = new Dictionary<GameObject, unit>();
	private Transform poolRoot;
	private Transform unitRoot;
	private Transform uiRoot;

	public int CreatedEffectCount { get; private set; }
	public int PendingEffectCount { get { return pending.Count; } }
	public int ActiveActionEffectCount { get { return leases.Count; } }

	public int PooledEffectCount
	{
		get
		{
			int count = 0;
			foreach (var list in pool.Values)
				count += list.Count;
			return count;
		}
	}

	/// <summary>The NGUI root the panels live under.</summary>
	public Transform UIRoot
	{
		get
		{
			if (uiRoot == null)
			{
				GameObject root = GameObject.FindWithTag("UIRoot") ?? GameObject.Find("UIRoot") ?? new GameObject("UIRoot");
				uiRoot = root.transform;
			}
			return uiRoot;
		}
	}

	/// <summary>The battle scene's parent of units and their effects.</summary>
	public Transform UnitRoot
	{
		get
		{
			if (unitRoot == null)
				unitRoot = (GameObject.Find("UnitRoot") ?? new GameObject("UnitRoot")).transform;
			return unitRoot;
		}
	}

	private Transform PoolRoot
	{
		get
		{
			if (poolRoot == null)
			{
				poolRoot = new GameObject("EffectPool").transform;
				poolRoot.SetParent(transform, false);
			}
			return poolRoot;
		}
	}

	/// <summary>
	/// Remembers the prefab of an effect; with instantiate, one inactive instance waits in the pool.
	/// </summary>
	public void PrewarmEffect(string name, GameObject prefab, bool instantiate)
	{
		if (prefab != null)
			prefabs[name] = prefab;
		if (!instantiate)
			return;
		GameObject obj = NewEffect(name, false);
		if (!Pool(obj))
			Destroy(obj);
	}

	/// <summary>
	/// An active effect: a pooled one when there is one, else a new instance. low asks for the
	/// prefab's "_low" variant where the game ships one.
	/// </summary>
	public GameObject CreateEffect(string name, bool low)
	{
		if (string.IsNullOrEmpty(name))
			return null;
		if (low && Prefab(name + "_low") != null)
			name += "_low";
		List<GameObject> list;
		if (pool.TryGetValue(name, out list))
		{
			list.RemoveAll(v => v == null);
			if (list.Count > 0)
			{
				GameObject pooled = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
				pooled.SetActive(true);
				return pooled;
			}
		}
		return NewEffect(name, true);
	}

	public GameObject CreateActionEffect(string name)
	{
		return CreateEffect(name, false);
	}

	/// <summary>
	/// Leases the effect to owner for lifetime seconds; playing it again renews the one lease.
	/// </summary>
	public void PlayActionEffect(GameObject obj, unit owner, float lifetime)
	{
		if (obj == null)
			return;
		leases[obj] = owner;
		pending[obj] = Time.time + Mathf.Max(0f, lifetime);
		RestartEffectAtPose(obj);
	}

	/// <summary>Returns the effect to the pool now.</summary>
	public void DeleteEffect(GameObject obj)
	{
		if (obj == null)
			return;
		pending.Remove(obj);
		leases.Remove(obj);
		if (!Pool(obj))
			Destroy(obj);
	}

	/// <summary>Returns the effect after delay seconds, unless a return is already due.</summary>
	public void DeleteEffect(GameObject obj, float delay)
	{
		if (obj == null || pending.ContainsKey(obj))
			return;
		if (delay <= 0f)
			DeleteEffect(obj);
		else
			pending[obj] = Time.time + delay;
	}

	/// <summary>Restarts the effect's particles where it now stands.</summary>
	public void RestartEffectAtPose(GameObject obj)
	{
		if (obj == null)
			return;
		foreach (ParticleSystem particle in obj.GetComponentsInChildren<ParticleSystem>(true))
		{
			particle.Clear();
			particle.Play();
		}
	}

	/// <summary>
	/// Queues the effects leased to owner for return on the next Update; effects that another unit
	/// holds now are left alone.
	/// </summary>
	public void ReleaseActionEffects(unit owner)
	{
		foreach (var lease in new List<KeyValuePair<GameObject, unit>>(leases))
			if (lease.Value == owner)
				pending[lease.Key] = float.MinValue;
	}

	public bool IsActionEffectPending(GameObject obj)
	{
		return obj != null && pending.ContainsKey(obj);
	}

	public bool IsEffectPooled(GameObject obj)
	{
		string name;
		List<GameObject> list;
		return obj != null && names.TryGetValue(obj, out name) && pool.TryGetValue(name, out list) && list.Contains(obj);
	}

	/// <summary>Destroys the pooled effects and forgets every lease and pending return.</summary>
	public void ClearEffect()
	{
		foreach (var list in pool.Values)
			foreach (GameObject obj in list)
				if (obj != null)
				{
					names.Remove(obj);
					Destroy(obj);
				}
		pool.Clear();
		pending.Clear();
		leases.Clear();
	}

	void Update()
	{
		if (pending.Count == 0)
			return;
		float now = Time.time;
		foreach (var entry in new List<KeyValuePair<GameObject, float>>(pending))
		{
			if (entry.Key == null)
			{
				pending.Remove(entry.Key);
				leases.Remove(entry.Key);
			}
			else if (entry.Value <= now)
			{
				DeleteEffect(entry.Key);
			}
		}
	}

	void OnDestroy()
	{
		ClearEffect();
	}

	private GameObject Prefab(string name)
	{
		GameObject prefab;
		if (!prefabs.TryGetValue(name, out prefab))
		{
			prefab = Resources.Load<GameObject>("effect/" + name);
			prefabs[name] = prefab;
		}
		return prefab;
	}

	private GameObject NewEffect(string name, bool active)
	{
		GameObject prefab = Prefab(name);
		GameObject obj = prefab != null ? Instantiate(prefab) : new GameObject();
		obj.name = name;
		obj.SetActive(active);
		foreach (ParticleSystem particle in obj.GetComponentsInChildren<ParticleSystem>(true))
		{
			// A pooled instance must outlive its particles: stopping them disables or destroys nothing.
			ParticleSystem.MainModule main = particle.main;
			main.stopAction = ParticleSystemStopAction.None;
		}
		names[obj] = name;
		CreatedEffectCount++;
		return obj;
	}

	/// <summary>Deactivates and keeps an effect of this manager; false when it is not one or the pool is full.</summary>
	private bool Pool(GameObject obj)
	{
		string name;
		if (!names.TryGetValue(obj, out name))
			return false;
		List<GameObject> list;
		if (!pool.TryGetValue(name, out list))
			pool[name] = list = new List<GameObject>();
		if (list.Contains(obj))
			return true;
		if (PooledEffectCount >= MaxPooledEffects)
		{
			names.Remove(obj);
			return false;
		}
		obj.SetActive(false);
		obj.transform.SetParent(PoolRoot, false);
		list.Add(obj);
		return true;
	}
}
