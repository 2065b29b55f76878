/// <summary>
/// Exposes NetworkManager to Lua through tolua, registering it as a class based on MonoBehaviour.
/// Its instance methods connect, disconnect, report connection state and ping, and send messages;
/// it also has a static AddEvent and an equality operator. Instance calls expect the NetworkManager
/// object in stack slot 1, followed by the method's own arguments. Each callback converts these
/// arguments, calls through and pushes any result. Exceptions become Lua errors instead of escaping
/// into native code.
/// </summary>
public class NetworkManagerWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		L.BeginClass(typeof(NetworkManager), typeof(UnityEngine.MonoBehaviour));
		L.RegFunction("Connect", new LuaInterface.LuaCSFunction(Connect));
		L.RegFunction("UdpConnect", new LuaInterface.LuaCSFunction(UdpConnect));
		L.RegFunction("Disconnect", new LuaInterface.LuaCSFunction(Disconnect));
		L.RegFunction("Isconnect", new LuaInterface.LuaCSFunction(Isconnect));
		L.RegFunction("GetPing", new LuaInterface.LuaCSFunction(GetPing));
		L.RegFunction("SendMessage", new LuaInterface.LuaCSFunction(SendMessage));
		L.RegFunction("SendMessageNull", new LuaInterface.LuaCSFunction(SendMessageNull));
		L.RegFunction("AddEvent", new LuaInterface.LuaCSFunction(AddEvent));
		// Routes Lua's == between two NetworkManager values through op_Equality below.
		L.RegFunction("__eq", new LuaInterface.LuaCSFunction(op_Equality));
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Connect(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 4);
			NetworkManager obj = (NetworkManager)LuaInterface.ToLua.CheckObject<NetworkManager>(L, 1);
			string ip;
			ip = LuaInterface.ToLua.CheckString(L, 2);
			string port;
			port = LuaInterface.ToLua.CheckString(L, 3);
			int myindex;
			// The address and port both arrive as strings. myindex is a Lua number truncated to
			// int and is forwarded with them.
			myindex = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 4);
			obj.Connect(ip, port, myindex);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int UdpConnect(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 4);
			NetworkManager obj = (NetworkManager)LuaInterface.ToLua.CheckObject<NetworkManager>(L, 1);
			string ip;
			ip = LuaInterface.ToLua.CheckString(L, 2);
			string port;
			port = LuaInterface.ToLua.CheckString(L, 3);
			int myindex;
			myindex = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 4);
			// Same argument layout and conversions as Connect, but calls UdpConnect.
			obj.UdpConnect(ip, port, myindex);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Disconnect(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			NetworkManager obj = (NetworkManager)LuaInterface.ToLua.CheckObject<NetworkManager>(L, 1);
			string index;
			// The index is read as a string here, unlike the int myindex that Connect takes;
			// Isconnect and GetPing read it the same way.
			index = LuaInterface.ToLua.CheckString(L, 2);
			obj.Disconnect(index);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Isconnect(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			NetworkManager obj = (NetworkManager)LuaInterface.ToLua.CheckObject<NetworkManager>(L, 1);
			string index;
			index = LuaInterface.ToLua.CheckString(L, 2);
			bool o = obj.Isconnect(index);
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetPing(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			NetworkManager obj = (NetworkManager)LuaInterface.ToLua.CheckObject<NetworkManager>(L, 1);
			string index;
			index = LuaInterface.ToLua.CheckString(L, 2);
			int o = obj.GetPing(index);
			// The int ping value is pushed as a Lua integer.
			LuaInterface.LuaDLL.lua_pushinteger(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int SendMessage(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// Overloads are chosen by argument count and slot types, tested top to bottom. For
			// three arguments the SendMessageOptions test precedes the general object test, and
			// for four the int plus byte[] test precedes object plus options. This order lets the
			// narrower match win before a broader one can take the call.
			if (count == 2)
			{
				NetworkManager obj = (NetworkManager)LuaInterface.ToLua.CheckObject<NetworkManager>(L, 1);
				string methodName;
				methodName = LuaInterface.ToLua.CheckString(L, 2);
				((UnityEngine.Component)obj).SendMessage(methodName);
				return 0;
			}
			else if (count == 3 && LuaInterface.TypeChecker.CheckTypes<UnityEngine.SendMessageOptions>(L, 3))
			{
				NetworkManager obj = (NetworkManager)LuaInterface.ToLua.CheckObject<NetworkManager>(L, 1);
				string methodName;
				methodName = LuaInterface.ToLua.CheckString(L, 2);
				UnityEngine.SendMessageOptions options;
				options = (UnityEngine.SendMessageOptions)LuaInterface.ToLua.ToObject(L, 3);
				((UnityEngine.Component)obj).SendMessage(methodName, options);
				return 0;
			}
			else if (count == 3 && LuaInterface.TypeChecker.CheckTypes<System.Object>(L, 3))
			{
				NetworkManager obj = (NetworkManager)LuaInterface.ToLua.CheckObject<NetworkManager>(L, 1);
				string methodName;
				methodName = LuaInterface.ToLua.CheckString(L, 2);
				System.Object value = LuaInterface.ToLua.ToVarObject(L, 3);
				((UnityEngine.Component)obj).SendMessage(methodName, value);
				return 0;
			}
			else if (count == 4 && LuaInterface.TypeChecker.CheckTypes<System.Int32, System.Byte[]>(L, 3))
			{
				NetworkManager obj = (NetworkManager)LuaInterface.ToLua.CheckObject<NetworkManager>(L, 1);
				string methodName;
				methodName = LuaInterface.ToLua.CheckString(L, 2);
				int value;
				// The type check above confirmed slot 3, so lua_tonumber is read without another
				// check and truncated to int.
				value = (int)LuaInterface.LuaDLL.lua_tonumber(L, 3);
				byte[] buffer;
				buffer = LuaInterface.ToLua.CheckByteBuffer(L, 4);
				// Only this branch calls NetworkManager's own SendMessage taking an int and a byte
				// array; the other branches cast to Component to reach Unity's built-in
				// SendMessage overloads.
				obj.SendMessage(methodName, value, buffer);
				return 0;
			}
			else if (count == 4 && LuaInterface.TypeChecker.CheckTypes<System.Object, UnityEngine.SendMessageOptions>(L, 3))
			{
				NetworkManager obj = (NetworkManager)LuaInterface.ToLua.CheckObject<NetworkManager>(L, 1);
				string methodName;
				methodName = LuaInterface.ToLua.CheckString(L, 2);
				System.Object value = LuaInterface.ToLua.ToVarObject(L, 3);
				UnityEngine.SendMessageOptions options;
				options = (UnityEngine.SendMessageOptions)LuaInterface.ToLua.ToObject(L, 4);
				((UnityEngine.Component)obj).SendMessage(methodName, value, options);
				return 0;
			}
			else
			{
				// Any argument count or slot type combination not matched above raises a Lua error
				// naming this method.
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: NetworkManager.SendMessage");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int SendMessageNull(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			NetworkManager obj = (NetworkManager)LuaInterface.ToLua.CheckObject<NetworkManager>(L, 1);
			string methodName;
			methodName = LuaInterface.ToLua.CheckString(L, 2);
			int type;
			// type is a Lua number truncated to int before being forwarded with the method name.
			type = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
			obj.SendMessageNull(methodName, type);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int AddEvent(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			string evName;
			// AddEvent is static: slot 1 is the event name rather than a NetworkManager instance,
			// and slot 2 must be an s_net_message.
			evName = LuaInterface.ToLua.CheckString(L, 1);
			s_net_message newEvent;
			newEvent = (s_net_message)LuaInterface.ToLua.CheckObject<s_net_message>(L, 2);
			NetworkManager.AddEvent(evName, newEvent);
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
			// Both operands are cast to UnityEngine.Object so that Unity's overloaded == is used,
			// which treats a destroyed object as equal to null. If either value is not a Unity
			// object the cast throws, and the exception becomes a Lua error.
			UnityEngine.Object arg0 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 1);
			UnityEngine.Object arg1 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 2);
			bool o = arg0 == arg1;
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
