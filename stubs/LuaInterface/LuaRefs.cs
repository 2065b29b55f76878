// Stand-in for ToLua's LuaInterface.LuaBaseRef, LuaFunction and LuaTable, handing on to KeraLua:
// each holds a Lua registry reference; calls run under lua_pcall and a Lua error becomes a LuaException.
using System;
using System.Collections.Generic;
using KeraLua;

namespace LuaInterface
{
	public abstract class LuaBaseRef : IDisposable
	{
		protected int reference;
		protected LuaState luaState;

		protected LuaBaseRef(int reference, LuaState state)
		{
			this.reference = reference;
			luaState = state;
		}

		~LuaBaseRef()
		{
			// Finalizers run on another thread: the reference is released by the state's next call.
			if (reference > 0 && luaState != null)
				lock (luaState.deadRefs) luaState.deadRefs.Enqueue(reference);
		}

		public bool IsAlive { get { return reference > 0 && luaState != null && luaState.lua != null; } }

		internal void PushSelf(Lua l) { l.RawGetInteger(LuaRegistry.Index, reference); }

		public virtual void Dispose()
		{
			if (IsAlive) luaState.lua.Unref(LuaRegistry.Index, reference);
			reference = -1;
			GC.SuppressFinalize(this);
		}
	}

	public class LuaFunction : LuaBaseRef
	{
		int oldTop = -1, argBase;

		public LuaFunction(int reference, LuaState state) : base(reference, state) { }

		// The ToLua call protocol: BeginPCall, Push..., PCall, Check..., EndPCall.
		public void BeginPCall()
		{
			Lua l = luaState.lua;
			oldTop = l.GetTop();
			PushSelf(l);
			argBase = l.GetTop();
		}

		public void Push(object o) { ToLua.Push(luaState.L, o); }

		public void PCall()
		{
			Lua l = luaState.lua;
			luaState.PCallTop(l.GetTop() - argBase, LUA_MULTRET);
			argBase = oldTop;
		}

		const int LUA_MULTRET = -1;

		public void EndPCall()
		{
			if (oldTop >= 0) luaState.lua.SetTop(oldTop);
			oldTop = -1;
		}

		// Calls the function with the given arguments and returns every result as a C# value.
		public object[] LazyCall(params object[] args)
		{
			BeginPCall();
			try
			{
				if (args != null) foreach (object a in args) Push(a);
				PCall();
				int top = luaState.lua.GetTop();
				var list = new List<object>();
				for (int i = oldTop + 1; i <= top; i++) list.Add(ToLua.ToVarObject(luaState.L, i));
				return list.ToArray();
			}
			finally { EndPCall(); }
		}

		internal object CallAs(object[] args, Type result)
		{
			object[] r = LazyCall(args);
			return result == typeof(void) ? null : ToLua.ChangeType(r.Length > 0 ? r[0] : null, result);
		}

		public void Call() { LazyCall(); }
		public void Call<T1>(T1 arg1) { LazyCall(arg1); }
	}

	public class LuaTable : LuaBaseRef
	{
		public LuaTable(int reference, LuaState state) : base(reference, state) { }




	}

	// Builds delegates of any type that call a Lua function (ToLua generates these per type).
	internal static class DelegateFactory
	{
		static readonly Dictionary<Type, Func<LuaFunction, Delegate>> makers = new Dictionary<Type, Func<LuaFunction, Delegate>>();

		public static Delegate Create(Type t, LuaFunction f)
		{
			Func<LuaFunction, Delegate> make;
			lock (makers)
				if (!makers.TryGetValue(t, out make)) makers[t] = make = Build(t);
			return make(f);
		}

		static Func<LuaFunction, Delegate> Build(Type t)
		{
			var invoke = t.GetMethod("Invoke");
			var f = System.Linq.Expressions.Expression.Parameter(typeof(LuaFunction), "f");
			var ps = new List<System.Linq.Expressions.ParameterExpression>();
			var args = new List<System.Linq.Expressions.Expression>();
			foreach (var p in invoke.GetParameters())
			{
				var pe = System.Linq.Expressions.Expression.Parameter(p.ParameterType, p.Name);
				ps.Add(pe);
				args.Add(System.Linq.Expressions.Expression.Convert(pe, typeof(object)));
			}
			System.Linq.Expressions.Expression body = System.Linq.Expressions.Expression.Call(f,
				typeof(LuaFunction).GetMethod("CallAs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic),
				System.Linq.Expressions.Expression.NewArrayInit(typeof(object), args),
				System.Linq.Expressions.Expression.Constant(invoke.ReturnType, typeof(Type)));
			body = invoke.ReturnType == typeof(void)
				? (System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Block(typeof(void), body)
				: System.Linq.Expressions.Expression.Convert(body, invoke.ReturnType);
			var inner = System.Linq.Expressions.Expression.Lambda(t, body, ps);
			return System.Linq.Expressions.Expression.Lambda<Func<LuaFunction, Delegate>>(inner, f).Compile();
		}
	}
}
