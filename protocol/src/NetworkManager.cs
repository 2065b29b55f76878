using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's socket connections by index. The PC local-test build has sockets disabled
/// (IceLocalTest): a connection is refused at once and reported to Lua as a "Disconnect" event;
/// nothing is sent. Events queued by AddEvent reach Lua through the MessageManager.
/// </summary>
public class NetworkManager : MonoBehaviour
{
	private static readonly Queue<KeyValuePair<string, s_net_message>> events = new Queue<KeyValuePair<string, s_net_message>>();

	public static void AddEvent(string evName, s_net_message newEvent)
	{
		lock (events)
			events.Enqueue(new KeyValuePair<string, s_net_message>(evName, newEvent));
	}

	public void Connect(string ip, string port, int myindex)
	{
		Refuse("tcp", ip, port, myindex);
	}

	public void UdpConnect(string ip, string port, int myindex)
	{
		Refuse("udp", ip, port, myindex);
	}

	private void Refuse(string kind, string ip, string port, int myindex)
	{
		Debug.LogWarning("NetworkManager: " + kind + " socket " + ip + ":" + port + " refused; sockets are disabled in this build.");
		AddEvent("Disconnect", new s_net_message { m_name = "Disconnect", m_opcode = myindex });
	}

	public void Disconnect(string index)
	{
	}

	public bool Isconnect(string index)
	{
		return false;
	}

	/// <summary>The round trip in ms; -1 as no connection is ever up.</summary>
	public int GetPing(string index)
	{
		return -1;
	}

	public void SendMessage(string methodName, int value, byte[] buffer)
	{
		Debug.LogWarning("NetworkManager: " + methodName + " (" + value + ") dropped; not connected.");
	}

	public void SendMessageNull(string methodName, int type)
	{
		SendMessage(methodName, type, null);
	}

	void Update()
	{
		MessageManager messages = AppFacade._instance == null ? null : AppFacade._instance.MessageManager;
		if (messages == null)
			return;
		lock (events)
			while (events.Count > 0)
			{
				KeyValuePair<string, s_net_message> ev = events.Dequeue();
				ev.Value.m_name = ev.Key;
				messages.AddNetMessage(ev.Value);
			}
	}
}
