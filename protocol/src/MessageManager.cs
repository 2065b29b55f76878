using System.Collections.Generic;
using UnityEngine;

/// <summary>A message between parts of the client, named by its type.</summary>
public class s_message
{
	public string m_type;
}

/// <summary>A message from the game server, named by its opcode or event name.</summary>
public class s_net_message
{
	public string m_name;
	public int m_opcode;
}

/// <summary>A C# receiver of the MessageManager's messages.</summary>
public interface IHandle
{
	void message(s_message msg);
	void net_message(s_net_message msg);
}

/// <summary>
/// Queues messages and hands them out on the next Update: client messages and C# net messages to
/// every registered handle, Lua net messages to Lua's Network.OnSocket(name, message).
/// </summary>
public class MessageManager : MonoBehaviour
{
	private readonly List<IHandle> handles = new List<IHandle>();
	private readonly Queue<s_message> messages = new Queue<s_message>();
	private readonly Queue<s_net_message> luaNetMessages = new Queue<s_net_message>();
	private readonly Queue<s_net_message> netMessages = new Queue<s_net_message>();

	public void RegisterHandle(IHandle handle)
	{
		if (handle != null && !handles.Contains(handle))
			handles.Add(handle);
	}

	public void RemoveHandle(IHandle handle)
	{
		handles.Remove(handle);
	}

	public void AddMessage(s_message msg)
	{
		messages.Enqueue(msg);
	}

	public void AddNetMessage(s_net_message msg)
	{
		luaNetMessages.Enqueue(msg);
	}

	public void AddCSharpNetMessage(s_net_message msg)
	{
		netMessages.Enqueue(msg);
	}

	void Update()
	{
		while (messages.Count > 0)
		{
			s_message msg = messages.Dequeue();
			foreach (IHandle handle in handles.ToArray())
				handle.message(msg);
		}
		while (netMessages.Count > 0)
		{
			s_net_message msg = netMessages.Dequeue();
			foreach (IHandle handle in handles.ToArray())
				handle.net_message(msg);
		}
		while (luaNetMessages.Count > 0)
		{
			s_net_message msg = luaNetMessages.Dequeue();
			Util.CallMethod("Network", "OnSocket", msg.m_name, msg);
		}
	}
}
