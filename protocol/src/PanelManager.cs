using LuaInterface;
using UnityEngine;

/// <summary>
/// Opens and closes the game's NGUI panels under the UI root. A panel is the prefab
/// Resources/UI/&lt;name&gt; (a plain object of that name where the game ships none) carrying a
/// LuaUIBehaviour that drives the Lua module of the same name.
/// </summary>
public class PanelManager : MonoBehaviour
{
	/// <summary>The aspect (width / height) the panels were laid out for.</summary>
	public const float DesignAspect = 16f / 9f;

	public GameObject CreateGUI(string name, LuaFunction callback)
	{
		Transform root = AppFacade._instance.ResourceManager.UIRoot;
		Transform open = root.Find(name);
		GameObject go;
		if (open != null)
		{
			go = open.gameObject;
		}
		else
		{
			GameObject prefab = Resources.Load<GameObject>("UI/" + name);
			go = prefab != null ? Instantiate(prefab) : new GameObject();
			go.name = name;
			go.transform.SetParent(root, false);
			if (go.GetComponent<LuaUIBehaviour>() == null)
				go.AddComponent<LuaUIBehaviour>();
		}
		go.SetActive(true);
		if (callback != null)
		{
			callback.Call(go);
			callback.Dispose();
		}
		return go;
	}

	public void CloseGUI(string name)
	{
		Transform panel = AppFacade._instance.ResourceManager.UIRoot.Find(name);
		if (panel != null)
			Destroy(panel.gameObject);
	}

	public void RemoveAllChild(GameObject go)
	{
		RemoveAllChild(go, null);
	}

	/// <summary>Destroys every child of go except the one named keep.</summary>
	public void RemoveAllChild(GameObject go, string keep)
	{
		if (go == null)
			return;
		for (int i = go.transform.childCount - 1; i >= 0; i--)
		{
			Transform child = go.transform.GetChild(i);
			if (child.name != keep)
				Destroy(child.gameObject);
		}
	}

	public float get_w()
	{
		return Screen.width;
	}

	public float get_h()
	{
		return Screen.height;
	}

	public float get_wh()
	{
		return get_h() > 0 ? get_w() / get_h() : DesignAspect;
	}

	/// <summary>The screen's aspect against the design aspect (above 1: wider).</summary>
	public float get_whscale()
	{
		return get_wh() / DesignAspect;
	}
}
