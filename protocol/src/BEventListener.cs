using UnityEngine;

/// <summary>A panel that wires clicks on its objects.</summary>
public class BEventListener : MonoBehaviour
{
	public void RegisterOnClick(GameObject go, UIEventListener.VoidDelegate onClick)
	{
		UIEventListener.Get(go).onClick = onClick;
	}
}
