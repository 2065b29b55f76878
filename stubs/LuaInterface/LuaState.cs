// Stand-in for ToLua's LuaInterface.LuaState, handing on to KeraLua (a real Lua 5.4 VM).
// A registered class becomes a Lua table (nested by BeginModule) that is also the metatable of its
// objects: functions sit in the table, RegVar getters/setters in its ".get"/".set" tables, and the
// base class is found through ".base". C# callbacks never raise a Lua error across managed frames:
// on an exception they return a private marker and the message, and a small Lua wrapper raises it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using KeraLua;

namespace LuaInterface
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int LuaCSFunction(IntPtr luaState);

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type) { }
	}

	public class LuaException : Exception
	{
		public LuaException(string msg, Exception inner = null) : base(msg, inner) { }
	}

	public class LuaState : IDisposable
	{
		const string Prelude = @"
local ERR, ubox = ...
local rawget, rawset, rawequal, type, error, tostring, setmetatable = rawget, rawset, rawequal, type, error, tostring, setmetatable
local tolua = {}
local function check(a, ...)
	if rawequal(a, ERR) then error((...), 2) end
	return a, ...
end
function tolua.wrap(f) return function(...) return check(f(...)) end end
function tolua.class(gc)
	local cls = {['.get'] = {}, ['.set'] = {}}
	local function index(self, k)
		local c = cls
		if type(k) == 'number' then
			repeat
				local gi = rawget(c, '.geti')
				if gi then return gi(self, k) end
				c = rawget(c, '.base')
			until not c
			return nil
		end
		repeat
			local v = rawget(c, k)
			if v ~= nil then return v end
			local g = rawget(c, '.get')[k]
			if g then return g(self) end
			c = rawget(c, '.base')
		until not c
		return nil
	end
	local function newindex(self, k, v)
		local c, ro = cls, false
		if type(k) == 'number' then
			repeat
				local si = rawget(c, '.seti')
				if si then return si(self, k, v) end
				c = rawget(c, '.base')
			until not c
		else
			repeat
				local s = rawget(c, '.set')[k]
				if s then return s(self, v) end
				if rawget(c, '.get')[k] then ro = true end
				c = rawget(c, '.base')
			until not c
		end
		if ro then error('field or property ' .. tostring(k) .. ' is read-only', 2) end
		if type(self) == 'table' then return rawset(self, k, v) end
		error('field or property ' .. tostring(k) .. ' does not exist', 2)
	end
	cls.__index, cls.__newindex, cls.__gc = index, newindex, gc
	return setmetatable(cls, {__index = index, __newindex = newindex})
end
function tolua.bindthis(obj, get, set)
	return setmetatable({}, {__index = function(_, k) return get(obj, k) end,
		__newindex = function(_, k, v) return set(obj, k, v) end})
end
function tolua.getpath(name)
	local t = _G
	for part in name:gmatch('[^%.]+') do
		local ty = type(t)
		if ty ~= 'table' and ty ~= 'userdata' then return nil end
		t = t[part]
	end
	return t
end
function tolua.setpath(name, v)
	local t, last = _G, nil
	for part in name:gmatch('[^%.]+') do
		if last then
			local n = t[last]
			if n == nil then n = {}; t[last] = n end
			t = n
		end
		last = part
	end
	t[last] = v
end
function tolua.loader(read)
	local searchers = package.searchers
	for i = #searchers, 2, -1 do searchers[i] = nil end
	searchers[2] = function(name)
		local chunk = read((name:gsub('%.', '/')))
		if not chunk then return '\n\tno module ' .. name .. ' in the game scripts' end
		return assert(load(chunk, '@' .. name)), name
	end
end
function tolua.traceback(msg)
	if type(msg) ~= 'string' then msg = tostring(msg) end
	return debug.traceback(msg, 2)
end
return tolua
";
		static readonly Dictionary<IntPtr, LuaState> states = new Dictionary<IntPtr, LuaState>();
		static LuaState last;

		internal Lua lua;
		internal IntPtr L;
		internal int errRef, uboxRef, eboxRef, wrapRef, classRef, bindRef, getPathRef, setPathRef, tracebackRef;
		// The delegates Lua holds must stay reachable, or the GC would collect them under Lua's feet.
		readonly List<object> alive = new List<object>();
		readonly Dictionary<LuaCSFunction, int> wrapped = new Dictionary<LuaCSFunction, int>();
		readonly Stack<int> modules = new Stack<int>();
		readonly Dictionary<Type, ClassInfo> classes = new Dictionary<Type, ClassInfo>();
		readonly Dictionary<Type, int> metaCache = new Dictionary<Type, int>();
		ClassInfo current;
		int fallbackMeta;
		readonly KeraLua.LuaFunction gcFunction;
		internal readonly ObjectTranslator translator = new ObjectTranslator();
		internal readonly Queue<int> deadRefs = new Queue<int>();
		internal Exception pendingException;

		internal class ClassInfo
		{
			public Type type, baseType;
			public int reference;
		}

		// Mono looks for KeraLua's "lua54" beside the loaded KeraLua.dll; a test runner's shadow copy
		// leaves the native library behind. On Unix the library is loaded first from the folder the
		// assemblies were built into (arch subfolder, then top level); Mono's later dlopen("liblua54.so")
		// then finds it by its soname.
		[DllImport("libdl.so.2")]
		static extern IntPtr dlopen(string file, int mode);

		static LuaState()
		{
			if (Path.DirectorySeparatorChar != '/') return;
			try
			{
				string dir = Path.GetDirectoryName(new Uri(typeof(Lua).Assembly.CodeBase).LocalPath);
				string arch = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "ARM64" : "x64";
				foreach (string f in new[] { Path.Combine(dir, arch, "liblua54.so"), Path.Combine(dir, "liblua54.so") })
					if (File.Exists(f) && dlopen(f, 0x102) != IntPtr.Zero) break;
			}
			catch (Exception) { }
		}

		public LuaState()
		{
			lua = new Lua(true);
			// The VM is closed by Dispose only: KeraLua's finalizer would close it on the finalizer
			// thread at shutdown, running __gc callbacks into managed code that is being torn down.
			GC.SuppressFinalize(lua);
			lua.Encoding = System.Text.Encoding.UTF8;
			L = lua.Handle;
			lock (states) states[L] = this;
			last = this;
			gcFunction = GcObject;
			lua.NewTable();
			errRef = lua.Ref(LuaRegistry.Index);
			NewWeakTable("v");
			uboxRef = lua.Ref(LuaRegistry.Index);
			lua.NewTable();
			eboxRef = lua.Ref(LuaRegistry.Index);
			if (lua.LoadString(Prelude, "tolua") != LuaStatus.OK) throw new LuaException(lua.ToString(-1, false));
			PushRef(errRef);
			PushRef(uboxRef);
			if (lua.PCall(2, 1, 0) != LuaStatus.OK) throw new LuaException(lua.ToString(-1, false));
			wrapRef = FieldRef("wrap");
			classRef = FieldRef("class");
			bindRef = FieldRef("bindthis");
			getPathRef = FieldRef("getpath");
			setPathRef = FieldRef("setpath");
			tracebackRef = FieldRef("traceback");
			// require, like DoFile, reads every module through LuaFileUtils.Instance.
			lua.GetField(-1, "loader");
			PushFunction(ReadModule);
			PCallTop(1, 0);
			lua.Pop(1);
		}

		int FieldRef(string name)
		{
			lua.GetField(-1, name);
			return lua.Ref(LuaRegistry.Index);
		}

		void NewWeakTable(string mode)
		{
			lua.NewTable();
			lua.NewTable();
			lua.PushString(mode);
			lua.SetField(-2, "__mode");
			lua.SetMetaTable(-2);
		}

		internal void PushRef(int reference) { lua.RawGetInteger(LuaRegistry.Index, reference); }

		public static LuaState Get(IntPtr ptr)
		{
			LuaState s = last;
			if (s != null && s.L == ptr) return s;
			Lua l = Lua.FromIntPtr(ptr);
			if (l == null) return null;
			lock (states) states.TryGetValue(l.MainThread.Handle, out s);
			return s;
		}

		internal static Lua LuaOf(IntPtr ptr)
		{
			LuaState s = last;
			if (s != null && s.L == ptr) return s.lua;
			return Lua.FromIntPtr(ptr);
		}

		// ToLua's Start runs tolua.lua, its Lua half, which calls into ToLua's own native library; this
		// stand-in has no such library, so the state is ready as soon as it is built and Start adds nothing.
		public void Start() { }

		// --- running code ---
		public void DoString(string chunk, string chunkName = "LuaState.cs")
		{
			int top = lua.GetTop();
			try { Load(lua.LoadString(chunk, chunkName)); PCallTop(0, 0); }
			finally { lua.SetTop(top); }
		}


		public void DoFile(string fileName)
		{
			byte[] chunk = LuaFileUtils.Instance.ReadFile(fileName);
			if (chunk == null) throw new LuaException("cannot open " + fileName);
			int top = lua.GetTop();
			try { Load(lua.LoadBuffer(chunk, "@" + fileName)); PCallTop(0, 0); }
			finally { lua.SetTop(top); }
		}

		static int ReadModule(IntPtr L)
		{
			Lua l = LuaOf(L);
			try
			{
				byte[] chunk = LuaFileUtils.Instance.ReadFile(l.ToString(1, false));
				if (chunk == null) l.PushNil(); else l.PushBuffer(chunk);
				return 1;
			}
			catch (Exception e) { return LuaDLL.toluaL_exception(L, e); }
		}

		void Load(LuaStatus status)
		{
			if (status == LuaStatus.OK) return;
			string msg = lua.ToString(-1, false);
			lua.Pop(1);
			throw new LuaException(msg);
		}

		// Calls the function under its nargs arguments at the top of the stack with a traceback handler;
		// a Lua error becomes a LuaException carrying the C# exception that raised it, if any.
		internal void PCallTop(int nargs, int nresults) { PCallTop(lua, nargs, nresults); }

		internal void PCallTop(Lua l, int nargs, int nresults)
		{
			if (l == lua) Collect();
			int func = l.GetTop() - nargs;
			l.RawGetInteger(LuaRegistry.Index, tracebackRef);
			l.Insert(func);
			pendingException = null;
			LuaStatus status = l.PCall(nargs, nresults, func);
			l.Remove(func);
			if (status != LuaStatus.OK)
			{
				string msg = l.ToString(-1, false) ?? status.ToString();
				l.Pop(1);
				Exception inner = pendingException;
				pendingException = null;
				throw new LuaException(msg, inner);
			}
		}

		// --- globals ---
		public object this[string fullPath]
		{
			get
			{
				int top = lua.GetTop();
				try { PushPath(fullPath); return ToLua.ToVarObject(L, -1); }
				finally { lua.SetTop(top); }
			}
			set
			{
				int top = lua.GetTop();
				try
				{
					PushRef(setPathRef);
					lua.PushString(fullPath);
					ToLua.Push(L, value);
					PCallTop(2, 0);
				}
				finally { lua.SetTop(top); }
			}
		}

		void PushPath(string fullPath)
		{
			PushRef(getPathRef);
			lua.PushString(fullPath);
			PCallTop(1, 1);
		}

		public LuaFunction GetFunction(string name, bool beLogMiss = true)
		{
			int top = lua.GetTop();
			try
			{
				PushPath(name);
				if (!lua.IsFunction(-1)) return null;
				return new LuaFunction(lua.Ref(LuaRegistry.Index), this);
			}
			finally { lua.SetTop(top); }
		}

		public LuaTable GetTable(string fullPath, bool beLogMiss = true)
		{
			int top = lua.GetTop();
			try
			{
				PushPath(fullPath);
				if (!lua.IsTable(-1)) return null;
				return new LuaTable(lua.Ref(LuaRegistry.Index), this);
			}
			finally { lua.SetTop(top); }
		}

		internal void Collect()
		{
			lock (deadRefs)
				while (deadRefs.Count > 0) lua.Unref(LuaRegistry.Index, deadRefs.Dequeue());
		}

		// --- registration, as the *Wrap.Register methods use it ---
		public void BeginModule(string name)
		{
			if (name == null)
			{
				lua.PushGlobalTable();
			}
			else
			{
				PushModule();
				if (lua.RawGetByName(-1, name) != LuaType.Table)
				{
					lua.Pop(1);
					lua.NewTable();
					lua.PushCopy(-1);
					lua.SetFieldRaw(-3, name);
				}
				lua.Remove(-2);
			}
			modules.Push(lua.Ref(LuaRegistry.Index));
		}

		public void EndModule()
		{
			lua.Unref(LuaRegistry.Index, modules.Pop());
		}

		void PushModule()
		{
			if (modules.Count == 0) lua.PushGlobalTable();
			else PushRef(modules.Peek());
		}

		public int BeginClass(Type t, Type baseType, string name = null)
		{
			ClassInfo info;
			if (!classes.TryGetValue(t, out info))
			{
				info = new ClassInfo { type = t, baseType = baseType };
				PushRef(classRef);
				lua.PushCFunction(gcFunction);
				PCallTop(1, 1);
				info.reference = lua.Ref(LuaRegistry.Index);
				classes[t] = info;
			}
			info.baseType = baseType;
			PushModule();
			PushRef(info.reference);
			lua.SetFieldRaw(-2, name ?? t.Name);
			lua.Pop(1);
			current = info;
			return info.reference;
		}

		public void EndClass()
		{
			current = null;
			metaCache.Clear();
			// Base classes may be registered after their subclasses: link every class to its nearest
			// registered ancestor each time one ends.
			foreach (ClassInfo c in classes.Values)
			{
				PushRef(c.reference);
				int baseRef = 0;
				for (Type b = c.baseType; b != null && baseRef == 0; b = b.BaseType)
				{
					ClassInfo bi;
					if (classes.TryGetValue(b, out bi) && bi != c) baseRef = bi.reference;
				}
				if (baseRef != 0) PushRef(baseRef); else lua.PushNil();
				lua.SetFieldRaw(-2, ".base");
				lua.Pop(1);
			}
		}

		public int BeginEnum(Type t)
		{
			int r = BeginClass(t, null);
			RegFunction("__tostring", ToLua.op_ToString);
			return r;
		}

		public void EndEnum() { EndClass(); }

		public void RegFunction(string name, LuaCSFunction func)
		{
			if (current == null) PushModule(); else PushRef(current.reference);
			PushFunction(func);
			lua.SetFieldRaw(-2, name);
			lua.Pop(1);
		}

		public void RegVar(string name, LuaCSFunction get, LuaCSFunction set)
		{
			PushRef(current.reference);
			if (get != null) { lua.RawGetByName(-1, ".get"); PushFunction(get); lua.SetFieldRaw(-2, name); lua.Pop(1); }
			if (set != null) { lua.RawGetByName(-1, ".set"); PushFunction(set); lua.SetFieldRaw(-2, name); lua.Pop(1); }
			lua.Pop(1);
		}

		// Pushes the Lua wrapper of a C# callback (made once per delegate).
		internal void PushFunction(LuaCSFunction func) { PushFunction(lua, func); }

		internal void PushFunction(Lua l, LuaCSFunction func)
		{
			int r;
			if (!wrapped.TryGetValue(func, out r))
			{
				var entry = new Entry(func);
				alive.Add(entry);
				l.RawGetInteger(LuaRegistry.Index, wrapRef);
				l.PushCFunction(entry.native);
				PCallTop(l, 1, 1);
				r = l.Ref(LuaRegistry.Index);
				wrapped[func] = r;
			}
			l.RawGetInteger(LuaRegistry.Index, r);
		}

		sealed class Entry
		{
			readonly LuaCSFunction func;
			public readonly KeraLua.LuaFunction native;
			public Entry(LuaCSFunction f) { func = f; native = Invoke; }
			int Invoke(IntPtr L)
			{
				try { return func(L); }
				catch (Exception e) { return LuaDLL.toluaL_exception(L, e); }
			}
		}

		// __gc of every object userdata: frees its slot in the object table.
		int GcObject(IntPtr ptr)
		{
			try
			{
				IntPtr p = LuaOf(ptr).ToUserData(1);
				if (p != IntPtr.Zero) translator.Remove(Marshal.ReadInt32(p));
			}
			catch (Exception) { }
			return 0;
		}

		internal int GetMetaRef(Lua l, Type t)
		{
			int r;
			if (metaCache.TryGetValue(t, out r)) return r;
			for (Type b = t; b != null && r == 0; b = b.BaseType)
			{
				ClassInfo info;
				if (classes.TryGetValue(b, out info)) r = info.reference;
			}
			if (r == 0)
			{
				if (fallbackMeta == 0)
				{
					l.RawGetInteger(LuaRegistry.Index, classRef);
					l.PushCFunction(gcFunction);
					PCallTop(l, 1, 1);
					PushFunction(l, ToLua.op_ToString);
					l.SetFieldRaw(-2, "__tostring");
					fallbackMeta = l.Ref(LuaRegistry.Index);
				}
				r = fallbackMeta;
			}
			metaCache[t] = r;
			return r;
		}

		// Pushes o as a userdata with its class's metatable; the same object gives the same userdata
		// while Lua holds it, and an enum value always the same userdata.
		internal void PushUserObject(Lua l, object o)
		{
			bool isEnum = o is Enum;
			int id = isEnum ? translator.FindEnum(o) : translator.Find(o);
			int box = isEnum ? eboxRef : uboxRef;
			if (id >= 0)
			{
				l.RawGetInteger(LuaRegistry.Index, box);
				if (l.RawGetInteger(-1, id) != LuaType.Nil) { l.Remove(-2); return; }
				l.Pop(2);
			}
			id = translator.Add(o, isEnum);
			IntPtr p = l.NewUserData(4);
			Marshal.WriteInt32(p, id);
			l.RawGetInteger(LuaRegistry.Index, GetMetaRef(l, o.GetType()));
			l.SetMetaTable(-2);
			l.RawGetInteger(LuaRegistry.Index, box);
			l.PushCopy(-2);
			l.RawSetInteger(-2, id);
			l.Pop(1);
		}

		// The object a userdata at pos stands for, or null when pos holds no userdata of ours.
		internal bool TryGetObject(Lua l, int pos, out object o)
		{
			o = null;
			IntPtr p = l.ToUserData(pos);
			if (p == IntPtr.Zero || l.IsLightUserData(pos)) return false;
			int id = Marshal.ReadInt32(p);
			object candidate;
			if (!translator.TryGet(id, out candidate)) return false;
			pos = l.AbsIndex(pos);
			l.RawGetInteger(LuaRegistry.Index, candidate is Enum ? eboxRef : uboxRef);
			l.RawGetInteger(-1, id);
			bool ours = l.RawEqual(-1, pos);
			l.Pop(2);
			if (ours) o = candidate;
			return ours;
		}

		public void Dispose()
		{
			if (lua == null) return;
			lock (states) states.Remove(L);
			if (last == this) last = null;
			lua.Close();
			lua = null;
			alive.Clear();
		}
	}

	// Object <-> id table behind the userdata: ids are slots in a list, freed by __gc.
	internal class ObjectTranslator
	{
		sealed class RefEq : IEqualityComparer<object>
		{
			public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
		}
		readonly List<object> objects = new List<object> { null };
		readonly Stack<int> free = new Stack<int>();
		readonly Dictionary<object, int> ids = new Dictionary<object, int>(new RefEq());
		readonly Dictionary<object, int> enums = new Dictionary<object, int>();

		public int Find(object o)
		{
			int id;
			return !(o is ValueType) && ids.TryGetValue(o, out id) ? id : -1;
		}

		public int FindEnum(object o)
		{
			int id;
			return enums.TryGetValue(o, out id) ? id : -1;
		}

		public int Add(object o, bool isEnum)
		{
			int id;
			if (free.Count > 0) { id = free.Pop(); objects[id] = o; }
			else { id = objects.Count; objects.Add(o); }
			if (isEnum) enums[o] = id;
			else if (!(o is ValueType)) ids[o] = id;
			return id;
		}

		public bool TryGet(int id, out object o)
		{
			o = id > 0 && id < objects.Count ? objects[id] : null;
			return o != null;
		}

		public void Remove(int id)
		{
			if (id <= 0 || id >= objects.Count || objects[id] == null) return;
			object o = objects[id];
			int cur;
			if (o is Enum) { if (enums.TryGetValue(o, out cur) && cur == id) enums.Remove(o); }
			else if (ids.TryGetValue(o, out cur) && cur == id) ids.Remove(o);
			objects[id] = null;
			free.Push(id);
		}
	}

	internal static class LuaExtensions
	{
		public static LuaType RawGetByName(this Lua l, int index, string name)
		{
			index = l.AbsIndex(index);
			l.PushString(name);
			return l.RawGet(index);
		}

		public static void SetFieldRaw(this Lua l, int index, string name)
		{
			index = l.AbsIndex(index);
			l.PushString(name);
			l.Insert(-2);
			l.RawSet(index);
		}
	}
}
