/// <summary>
/// Exposes a MessageManager component to Lua through ToLua, so Lua scripts can register and remove
/// handlers and queue plain or network messages. Register runs once per LuaState and binds each
/// static wrapper under a Lua-side name inside a class table whose base is MonoBehaviour. Each
/// wrapper reads its arguments from the Lua stack, calls the matching MessageManager method, and
/// reports how many results it pushed back. Any C# exception becomes a Lua error rather than
/// escaping into native code.
/// </summary>
public class MessageManagerWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		// Every RegFunction call must sit between BeginClass and EndClass, or the function is not
		// attached to this class table.
		L.BeginClass(typeof(MessageManager), typeof(UnityEngine.MonoBehaviour));
		L.RegFunction("RegisterHandle", RegisterHandle);
		L.RegFunction("RemoveHandle", RemoveHandle);
		L.RegFunction("AddMessage", AddMessage);
		L.RegFunction("AddNetMessage", AddNetMessage);
		L.RegFunction("AddCSharpNetMessage", AddCSharpNetMessage);
		// Binding __eq lets Lua's == operator compare two wrapped managers through op_Equality
		// below.
		L.RegFunction("__eq", op_Equality);
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int RegisterHandle(System.IntPtr L)
	{
		try
		{
			// Two arguments are required because a Lua colon call such as mgr:RegisterHandle(h)
			// passes the manager itself as argument 1.
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			MessageManager obj = (MessageManager)LuaInterface.ToLua.CheckObject<MessageManager>(L, 1);
			IHandle arg0 = (IHandle)LuaInterface.ToLua.CheckObject<IHandle>(L, 2);
			obj.RegisterHandle(arg0);
			// Returning 0 tells Lua that no values were pushed as results.
			return 0;
		}
		catch (System.Exception e)
		{
			// The exception is converted into a Lua error, so the calling script sees a failure
			// and not a crash.
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int RemoveHandle(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			MessageManager obj = (MessageManager)LuaInterface.ToLua.CheckObject<MessageManager>(L, 1);
			IHandle arg0 = (IHandle)LuaInterface.ToLua.CheckObject<IHandle>(L, 2);
			obj.RemoveHandle(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int AddMessage(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			MessageManager obj = (MessageManager)LuaInterface.ToLua.CheckObject<MessageManager>(L, 1);
			s_message arg0 = (s_message)LuaInterface.ToLua.CheckObject<s_message>(L, 2);
			obj.AddMessage(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int AddNetMessage(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			MessageManager obj = (MessageManager)LuaInterface.ToLua.CheckObject<MessageManager>(L, 1);
			s_net_message arg0 = (s_net_message)LuaInterface.ToLua.CheckObject<s_net_message>(L, 2);
			obj.AddNetMessage(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int AddCSharpNetMessage(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			MessageManager obj = (MessageManager)LuaInterface.ToLua.CheckObject<MessageManager>(L, 1);
			s_net_message arg0 = (s_net_message)LuaInterface.ToLua.CheckObject<s_net_message>(L, 2);
			obj.AddCSharpNetMessage(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int op_Equality(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			// ToObject, unlike CheckObject, does no type check, so nil or a destroyed object can
			// reach the comparison.
			UnityEngine.Object obj = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 1);
			UnityEngine.Object arg0 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 2);
			// Unity's overloaded == treats a destroyed object as equal to null.
			bool o = obj == arg0;
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			// One boolean result was pushed, so 1 is returned.
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
