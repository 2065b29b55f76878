using UnityEngine;

/// <summary>
/// The visual actor of a battle unit: its model's animations, its parts, and the action effects
/// it has leased from the ResourceManager, which go back when the unit is disabled or destroyed.
/// </summary>
public class unit : MonoBehaviour
{
	private ResourceManager m_actionResources;
	private Animation m_animation;

	void Awake()
	{
		m_actionResources = LuaHelper.GetResManager();
		m_animation = GetComponentInChildren<Animation>();
	}

	void OnDisable()
	{
		if (m_actionResources != null)
			m_actionResources.ReleaseActionEffects(this);
	}

	void OnDestroy()
	{
		if (m_actionResources != null)
			m_actionResources.ReleaseActionEffects(this);
	}

	public bool is_vis()
	{
		return gameObject.activeInHierarchy;
	}

	public bool has_atcion(string clip)
	{
		return m_animation != null && m_animation[clip] != null;
	}

	/// <summary>
	/// Plays clip on layer at speed and returns the clip's length in seconds (0 when absent).
	/// </summary>
	public float action(int layer, string clip, float speed)
	{
		if (!has_atcion(clip))
			return 0f;
		AnimationState state = m_animation[clip];
		state.layer = layer;
		state.speed = speed;
		m_animation.CrossFade(clip);
		return state.length;
	}

	/// <summary>
	/// Replaces the static part (e.g. "weapon") hung on bone with the model of that name; a model
	/// the game does not ship stands in as an empty object of its name.
	/// </summary>
	public void change_static_part(string part, string model, string bone)
	{
		Transform parent = Find(transform, bone) ?? transform;
		Transform old = parent.Find(part);
		if (old != null)
			Destroy(old.gameObject);
		GameObject prefab = Resources.Load<GameObject>("model/" + model);
		GameObject obj = prefab != null ? Instantiate(prefab) : new GameObject(model);
		obj.name = part;
		obj.transform.SetParent(parent, false);
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;
	}

	private static Transform Find(Transform root, string name)
	{
		if (root.name == name)
			return root;
		for (int i = 0; i < root.childCount; i++)
		{
			Transform found = Find(root.GetChild(i), name);
			if (found != null)
				return found;
		}
		return null;
	}
}
