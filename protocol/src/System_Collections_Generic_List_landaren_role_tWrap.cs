/// <summary>
/// Exposes List&lt;landaren.role_t&gt; to Lua. Every callback reads its arguments from the Lua stack,
/// with slot 1 holding the list itself, and returns the number of values it pushed back. Indices
/// passed in from Lua are C# zero-based indices, not Lua's one-based ones, so a script asking for
/// the first entry must pass 0.
/// </summary>
public class System_Collections_Generic_List_landaren_role_tWrap
{
	/// <summary>
	/// Builds the Lua-side class table for the list type. Every RegFunction and RegVar call must
	/// sit between BeginClass and EndClass, because each one attaches to the class that BeginClass
	/// opened. Each Lua name maps onto one static callback below. Some callbacks serve more than
	/// one name.
	/// </summary>
	public static void Register(LuaInterface.LuaState L)
	{
		// Declares object as the base type and List_landaren_role_t as the name scripts use. Lua
		// code therefore refers to the list by that name rather than by the generic C# name.
		L.BeginClass(typeof(System.Collections.Generic.List<landaren.role_t>), typeof(object), "List_landaren_role_t");
		// .geti and .seti are bound to the same callbacks as get_Item and set_Item, so both lookup
		// names reach one implementation. Any change to index reads or writes is made once, in
		// get_Item or set_Item.
		L.RegFunction(".geti", new LuaInterface.LuaCSFunction(get_Item));
		L.RegFunction("get_Item", new LuaInterface.LuaCSFunction(get_Item));
		L.RegFunction(".seti", new LuaInterface.LuaCSFunction(set_Item));
		L.RegFunction("set_Item", new LuaInterface.LuaCSFunction(set_Item));
		L.RegFunction("Add", new LuaInterface.LuaCSFunction(Add));
		L.RegFunction("AddRange", new LuaInterface.LuaCSFunction(AddRange));
		L.RegFunction("AsReadOnly", new LuaInterface.LuaCSFunction(AsReadOnly));
		L.RegFunction("BinarySearch", new LuaInterface.LuaCSFunction(BinarySearch));
		L.RegFunction("Clear", new LuaInterface.LuaCSFunction(Clear));
		L.RegFunction("Contains", new LuaInterface.LuaCSFunction(Contains));
		L.RegFunction("CopyTo", new LuaInterface.LuaCSFunction(CopyTo));
		L.RegFunction("Exists", new LuaInterface.LuaCSFunction(Exists));
		L.RegFunction("Find", new LuaInterface.LuaCSFunction(Find));
		L.RegFunction("FindAll", new LuaInterface.LuaCSFunction(FindAll));
		L.RegFunction("FindIndex", new LuaInterface.LuaCSFunction(FindIndex));
		L.RegFunction("FindLast", new LuaInterface.LuaCSFunction(FindLast));
		L.RegFunction("FindLastIndex", new LuaInterface.LuaCSFunction(FindLastIndex));
		L.RegFunction("ForEach", new LuaInterface.LuaCSFunction(ForEach));
		L.RegFunction("GetEnumerator", new LuaInterface.LuaCSFunction(GetEnumerator));
		L.RegFunction("GetRange", new LuaInterface.LuaCSFunction(GetRange));
		L.RegFunction("IndexOf", new LuaInterface.LuaCSFunction(IndexOf));
		L.RegFunction("Insert", new LuaInterface.LuaCSFunction(Insert));
		L.RegFunction("InsertRange", new LuaInterface.LuaCSFunction(InsertRange));
		L.RegFunction("LastIndexOf", new LuaInterface.LuaCSFunction(LastIndexOf));
		L.RegFunction("Remove", new LuaInterface.LuaCSFunction(Remove));
		L.RegFunction("RemoveAll", new LuaInterface.LuaCSFunction(RemoveAll));
		L.RegFunction("RemoveAt", new LuaInterface.LuaCSFunction(RemoveAt));
		L.RegFunction("RemoveRange", new LuaInterface.LuaCSFunction(RemoveRange));
		L.RegFunction("Reverse", new LuaInterface.LuaCSFunction(Reverse));
		L.RegFunction("Sort", new LuaInterface.LuaCSFunction(Sort));
		L.RegFunction("ToArray", new LuaInterface.LuaCSFunction(ToArray));
		L.RegFunction("TrimExcess", new LuaInterface.LuaCSFunction(TrimExcess));
		L.RegFunction("TrueForAll", new LuaInterface.LuaCSFunction(TrueForAll));
		// New is the only route by which scripts construct a list. It picks one of three List
		// constructors by argument count and type.
		L.RegFunction("New", new LuaInterface.LuaCSFunction(_CreateSystem_Collections_Generic_List_landaren_role_t));
		// The "this" variable has a getter and a null setter, so scripts can read it but not
		// assign it. Its getter returns an object wired to _get_this and _set_this.
		L.RegVar("this", new LuaInterface.LuaCSFunction(_this), null);
		L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(LuaInterface.ToLua.op_ToString));
		// Capacity gets both a getter and a setter, while Count gets a null setter. A script can
		// resize the backing storage directly, but can change Count only through Add, Remove and
		// similar calls.
		L.RegVar("Capacity", new LuaInterface.LuaCSFunction(get_Capacity), new LuaInterface.LuaCSFunction(set_Capacity));
		L.RegVar("Count", new LuaInterface.LuaCSFunction(get_Count), null);
		L.EndClass();
	}

	/// <summary>
	/// Every callback below carries this attribute naming LuaCSFunction, the signature through
	/// which native Lua invokes it.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateSystem_Collections_Generic_List_landaren_role_t(System.IntPtr L)
	{
		try
		{
			// The number of values on the Lua stack selects the overload. There is no receiver
			// here, so slot 1 is the first constructor argument when one is present.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 0)
			{
				// Zero arguments give an empty list with the default capacity.
				System.Collections.Generic.List<landaren.role_t> obj = new System.Collections.Generic.List<landaren.role_t>();
				LuaInterface.ToLua.PushSealed(L, obj);
				return 1;
			}
			else if (count == 1 && LuaInterface.TypeChecker.CheckTypes<int>(L, 1))
			{
				// A single number is taken as an initial capacity, not as a first element.
				// lua_tonumber yields a double and the cast truncates it, so 7.9 becomes 7. A
				// negative value makes the List constructor throw ArgumentOutOfRangeException,
				// which the catch turns into a Lua error. New(16) gives Count 0 and Capacity 16.
				int arg0 = (int)LuaInterface.LuaDLL.lua_tonumber(L, 1);
				System.Collections.Generic.List<landaren.role_t> obj = new System.Collections.Generic.List<landaren.role_t>(arg0);
				LuaInterface.ToLua.PushSealed(L, obj);
				return 1;
			}
			else if (count == 1 && LuaInterface.TypeChecker.CheckTypes<System.Collections.Generic.IEnumerable<landaren.role_t>>(L, 1))
			{
				// Reached only when slot 1 is not a number but is a sequence of role_t, such as
				// another list. The int test runs first, so a number never falls through to here.
				// The new list copies the source's elements in order.
				System.Collections.Generic.IEnumerable<landaren.role_t> arg0 = (System.Collections.Generic.IEnumerable<landaren.role_t>)LuaInterface.ToLua.ToObject(L, 1);
				System.Collections.Generic.List<landaren.role_t> obj = new System.Collections.Generic.List<landaren.role_t>(arg0);
				LuaInterface.ToLua.PushSealed(L, obj);
				return 1;
			}
			else
			{
				// Any other shape of call ends here, for example New(a, b). luaL_throw raises a
				// Lua error carrying this message.
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: System.Collections.Generic.List<landaren.role_t>.New");
			}
		}
		catch (System.Exception e)
		{
			// Each callback wraps its body the same way. A .NET exception from argument conversion
			// or from the List call is passed to toluaL_exception, which reports it to Lua as an
			// error, and its return value goes straight back as the callback's result.
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int _get_this(System.IntPtr L)
	{
		try
		{
			// Performs the same steps as get_Item. Exactly two stack values are required, the list
			// and an index; any other count raises a Lua error before the list is touched.
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// luaL_checknumber raises a Lua error for a non-number, and the cast truncates toward
			// zero, so an index of 1.5 reads element 1. An index below 0, or at or above Count,
			// makes the indexer throw ArgumentOutOfRangeException.
			int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			landaren.role_t o = obj[arg0];
			LuaInterface.ToLua.PushObject(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int _set_this(System.IntPtr L)
	{
		try
		{
			// Three stack values are required: the list, the index and the new value. The slot
			// must already exist, because unlike Insert this cannot grow the list. On a list of
			// Count 3 only indices 0 to 2 are accepted.
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			landaren.role_t arg1 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 3);
			obj[arg0] = arg1;
			// Returns zero because an assignment pushes nothing back.
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int _this(System.IntPtr L)
	{
		try
		{
			// Copies the list in slot 1 to the top of the stack, so tolua_bindthis works on that
			// copy and the argument slot stays where it was.
			LuaInterface.LuaDLL.lua_pushvalue(L, 1);
			// Binds the pushed list together with the _get_this and _set_this pair. The one value
			// left on the stack is this callback's single result.
			LuaInterface.LuaDLL.tolua_bindthis(L, _get_this, _set_this);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_Item(System.IntPtr L)
	{
		try
		{
			// Index reads reach this callback under both .geti and get_Item. Exactly two stack
			// values are required.
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// The index is a truncated Lua number. For a list of three roles, index 2 returns the
			// last one, and index 3 throws ArgumentOutOfRangeException, which reaches Lua as an
			// error rather than as nil.
			int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			landaren.role_t o = obj[arg0];
			LuaInterface.ToLua.PushObject(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_Item(System.IntPtr L)
	{
		try
		{
			// Serves both .seti and set_Item. Exactly three stack values are required.
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// The index is truncated as in get_Item and must satisfy 0 <= index < Count.
			int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			// The new value must convert to landaren.role_t. Otherwise CheckObject raises an error and
			// the slot keeps its old value.
			landaren.role_t arg1 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 3);
			obj[arg0] = arg1;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Add(System.IntPtr L)
	{
		try
		{
			// Two values are required, the list and the new role.
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			landaren.role_t arg0 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 2);
			// Appends at position Count. When Count already equals Capacity, the list first
			// enlarges its storage by doubling it. A list with capacity 4 holding 4 roles has
			// capacity 8 after one more Add.
			obj.Add(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int AddRange(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// Any IEnumerable of role_t is accepted, including another wrapped list or an array.
			// Its elements are appended in enumeration order after the current last element. A
			// value of another type fails the check and nothing is added.
			System.Collections.Generic.IEnumerable<landaren.role_t> arg0 = (System.Collections.Generic.IEnumerable<landaren.role_t>)LuaInterface.ToLua.CheckObject<System.Collections.Generic.IEnumerable<landaren.role_t>>(L, 2);
			obj.AddRange(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int AsReadOnly(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// The result is a view over this same list, not a copy. Later Add or Remove calls on
			// the list show through it, but Lua code holding the view cannot change the list
			// through it.
			System.Collections.ObjectModel.ReadOnlyCollection<landaren.role_t> o = obj.AsReadOnly();
			LuaInterface.ToLua.PushObject(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int BinarySearch(System.IntPtr L)
	{
		try
		{
			// Argument count alone selects the overload. There is no four-argument form, so four
			// values raise the error below.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// The list must already be sorted by the same ordering the search uses, otherwise the
			// result is unspecified. With no comparer the default comparer for landaren.role_t is used,
			// and it throws InvalidOperationException if the type has no default ordering.
			if (count == 2)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				landaren.role_t arg0 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 2);
				// Returns the zero-based index of a match. When there is none, it returns the
				// bitwise complement of the position where the item would be inserted. Searching
				// for b in sorted [a, c] gives insertion point 1, so the result is ~1, which is
				// -2, and a script recovers the slot as -result - 1.
				int o = obj.BinarySearch(arg0);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else if (count == 3)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				landaren.role_t arg0 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 2);
				System.Collections.Generic.IComparer<landaren.role_t> arg1 = (System.Collections.Generic.IComparer<landaren.role_t>)LuaInterface.ToLua.CheckObject<System.Collections.Generic.IComparer<landaren.role_t>>(L, 3);
				// Follows the same rule as the two-argument form, but the given comparer defines
				// the order. It must match the order the list was sorted by.
				int o = obj.BinarySearch(arg0, arg1);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else if (count == 5)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				// Slot 2 is the start index and slot 3 the number of elements, so only positions
				// index through index + count - 1 are searched. A range reaching past Count throws
				// ArgumentException. Searching 0, 3 in a list of 5 examines positions 0 to 2 only.
				int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
				int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
				landaren.role_t arg2 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 4);
				System.Collections.Generic.IComparer<landaren.role_t> arg3 = (System.Collections.Generic.IComparer<landaren.role_t>)LuaInterface.ToLua.CheckObject<System.Collections.Generic.IComparer<landaren.role_t>>(L, 5);
				int o = obj.BinarySearch(arg0, arg1, arg2, arg3);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: System.Collections.Generic.List<landaren.role_t>.BinarySearch");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Clear(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// Sets Count to 0 but keeps Capacity, so the storage stays allocated until TrimExcess
			// or a Capacity assignment shrinks it.
			obj.Clear();
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Contains(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			landaren.role_t arg0 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 2);
			// Equality uses the default equality comparer for landaren.role_t. With no overridden
			// Equals that means reference identity, so an equal-looking but separate record is not
			// found.
			bool o = obj.Contains(arg0);
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int CopyTo(System.IntPtr L)
	{
		try
		{
			// Two values copy everything to the start of the array, three add a destination
			// offset, and five copy a sub-range. Four values are rejected. The five-value form
			// puts the source index before the array, unlike the others.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 2)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				// The destination array must be at least as long as Count. With 4 roles it needs
				// length 4 or more, otherwise the copy throws ArgumentException.
				landaren.role_t[] arg0 = LuaInterface.ToLua.CheckObjectArray<landaren.role_t>(L, 2);
				obj.CopyTo(arg0);
				return 0;
			}
			else if (count == 3)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				landaren.role_t[] arg0 = LuaInterface.ToLua.CheckObjectArray<landaren.role_t>(L, 2);
				// Slot 3 is the offset into the destination array. With 4 roles and offset 2, the
				// array must have length 6 or more.
				int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
				obj.CopyTo(arg0, arg1);
				return 0;
			}
			else if (count == 5)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				// The slots hold the source index, the destination array, the destination offset
				// and the element count. CopyTo(1, arr, 0, 3) on a list of 5 writes elements 1, 2
				// and 3 into arr[0] to arr[2].
				int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
				landaren.role_t[] arg1 = LuaInterface.ToLua.CheckObjectArray<landaren.role_t>(L, 3);
				int arg2 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 4);
				int arg3 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 5);
				obj.CopyTo(arg0, arg1, arg2, arg3);
				return 0;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: System.Collections.Generic.List<landaren.role_t>.CopyTo");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Exists(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// CheckDelegate requires a value in slot 2 that converts to a Predicate of role_t. The
			// predicate is called once per element from the start until it first returns true.
			System.Predicate<landaren.role_t> arg0 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 2);
			// An empty list gives false without calling the predicate.
			bool o = obj.Exists(arg0);
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Find(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			System.Predicate<landaren.role_t> arg0 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 2);
			// When nothing matches, the result is default(landaren.role_t), which is pushed to Lua as
			// is. The script cannot tell "no match" apart from a matching element equal to that
			// default.
			landaren.role_t o = obj.Find(arg0);
			LuaInterface.ToLua.PushObject(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int FindAll(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			System.Predicate<landaren.role_t> arg0 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 2);
			// Builds a new list of every element for which the predicate returns true, kept in
			// their original order. The source list is left unchanged. When nothing matches, the
			// result is an empty list, not nil.
			System.Collections.Generic.List<landaren.role_t> o = obj.FindAll(arg0);
			LuaInterface.ToLua.PushSealed(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int FindIndex(System.IntPtr L)
	{
		try
		{
			// Two values search the whole list, three search from a start index to the end, and
			// four search from a start index over a count. The result is -1 when nothing matches.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 2)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				System.Predicate<landaren.role_t> arg0 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 2);
				int o = obj.FindIndex(arg0);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else if (count == 3)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				// The start index is inclusive and may equal Count, which searches nothing and
				// yields -1. Anything larger throws.
				int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
				System.Predicate<landaren.role_t> arg1 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 3);
				int o = obj.FindIndex(arg0, arg1);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else if (count == 4)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
				// Slot 3 is a count, not an end index, so FindIndex(2, 3, p) tests positions 2, 3
				// and 4 only.
				int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
				System.Predicate<landaren.role_t> arg2 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 4);
				int o = obj.FindIndex(arg0, arg1, arg2);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: System.Collections.Generic.List<landaren.role_t>.FindIndex");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int FindLast(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			System.Predicate<landaren.role_t> arg0 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 2);
			// Scans from the last element toward the first and returns the first match met that
			// way. No match yields default(landaren.role_t), with the same ambiguity as Find.
			landaren.role_t o = obj.FindLast(arg0);
			LuaInterface.ToLua.PushObject(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int FindLastIndex(System.IntPtr L)
	{
		try
		{
			// Dispatches by count as FindIndex does, but each search runs backward from the start
			// index toward position 0. A result of -1 means no match.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 2)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				System.Predicate<landaren.role_t> arg0 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 2);
				int o = obj.FindLastIndex(arg0);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else if (count == 3)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				// The start index is where the backward scan begins, so FindLastIndex(3, p) tests
				// positions 3, 2, 1 and 0.
				int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
				System.Predicate<landaren.role_t> arg1 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 3);
				int o = obj.FindLastIndex(arg0, arg1);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else if (count == 4)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
				// The count runs backward from the start index. FindLastIndex(5, 3, p) tests
				// positions 5, 4 and 3, so startIndex - count + 1 must not fall below 0.
				int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
				System.Predicate<landaren.role_t> arg2 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 4);
				int o = obj.FindLastIndex(arg0, arg1, arg2);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: System.Collections.Generic.List<landaren.role_t>.FindLastIndex");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int ForEach(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// The action is called once per element in index order and returns nothing, so this
			// callback pushes no values.
			System.Action<landaren.role_t> arg0 = (System.Action<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Action<landaren.role_t>>(L, 2);
			obj.ForEach(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetEnumerator(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// List's enumerator is a struct, and the cast to IEnumerator boxes it into one heap
			// object. That lets the Lua side advance the same instance across calls. If the list
			// is modified afterward, the next MoveNext on it throws InvalidOperationException.
			System.Collections.IEnumerator o = (System.Collections.IEnumerator)obj.GetEnumerator();
			LuaInterface.ToLua.Push(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetRange(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
			// Returns a new list holding positions index through index + count - 1, where index +
			// count must not exceed Count. On a list of 5, GetRange(3, 2) gives positions 3 and 4,
			// while GetRange(3, 3) throws ArgumentException. Later slot changes in either list do
			// not affect the other.
			System.Collections.Generic.List<landaren.role_t> o = obj.GetRange(arg0, arg1);
			LuaInterface.ToLua.PushSealed(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int IndexOf(System.IntPtr L)
	{
		try
		{
			// Two values search the whole list, three search from an index to the end, and four
			// search from an index over a count. Equality uses the same default comparer as
			// Contains, and -1 means not found.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 2)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				landaren.role_t arg0 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 2);
				int o = obj.IndexOf(arg0);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else if (count == 3)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				landaren.role_t arg0 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 2);
				int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
				int o = obj.IndexOf(arg0, arg1);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else if (count == 4)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				landaren.role_t arg0 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 2);
				int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
				int arg2 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 4);
				// Slot 4 is a count, so IndexOf(x, 2, 3) examines positions 2, 3 and 4.
				int o = obj.IndexOf(arg0, arg1, arg2);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: System.Collections.Generic.List<landaren.role_t>.IndexOf");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Insert(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// The index may range from 0 to Count inclusive, and every later element shifts up by
			// one. On a list of 3, Insert(3, r) appends, while Insert(4, r) throws
			// ArgumentOutOfRangeException.
			int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			landaren.role_t arg1 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 3);
			obj.Insert(arg0, arg1);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int InsertRange(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			// Inserts the sequence's elements as one block starting at the index, keeping their
			// order. The element previously at that index ends up after the block.
			System.Collections.Generic.IEnumerable<landaren.role_t> arg1 = (System.Collections.Generic.IEnumerable<landaren.role_t>)LuaInterface.ToLua.CheckObject<System.Collections.Generic.IEnumerable<landaren.role_t>>(L, 3);
			obj.InsertRange(arg0, arg1);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int LastIndexOf(System.IntPtr L)
	{
		try
		{
			// Works like IndexOf, but each form scans backward, so the highest matching position
			// is returned.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 2)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				landaren.role_t arg0 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 2);
				int o = obj.LastIndexOf(arg0);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else if (count == 3)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				landaren.role_t arg0 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 2);
				// The index is where the backward scan starts, so LastIndexOf(x, 3) checks
				// positions 3, 2, 1 and 0.
				int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
				int o = obj.LastIndexOf(arg0, arg1);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else if (count == 4)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				landaren.role_t arg0 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 2);
				int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
				// With an index and a count, the scan covers count positions ending at the index.
				// LastIndexOf(x, 4, 2) checks positions 4 and 3.
				int arg2 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 4);
				int o = obj.LastIndexOf(arg0, arg1, arg2);
				LuaInterface.LuaDLL.lua_pushinteger(L, o);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: System.Collections.Generic.List<landaren.role_t>.LastIndexOf");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Remove(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			landaren.role_t arg0 = (landaren.role_t)LuaInterface.ToLua.CheckObject<landaren.role_t>(L, 2);
			// Removes only the first element equal to the argument, so with duplicates one call
			// removes one copy. When nothing matches, it pushes false and leaves the list
			// unchanged.
			bool o = obj.Remove(arg0);
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int RemoveAll(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			System.Predicate<landaren.role_t> arg0 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 2);
			// Removes every element for which the predicate returns true and pushes how many were
			// removed. A result of 0 means the list is unchanged.
			int o = obj.RemoveAll(arg0);
			LuaInterface.LuaDLL.lua_pushinteger(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int RemoveAt(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// Valid indices are 0 to Count - 1, and later elements shift down one place. Removing
			// index 0 of [a, b, c] leaves [b, c].
			int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			obj.RemoveAt(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int RemoveRange(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			// Removes count elements starting at the index, where index + count must not exceed
			// Count. RemoveRange(1, 2) on [a, b, c, d] leaves [a, d].
			int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
			obj.RemoveRange(arg0, arg1);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Reverse(System.IntPtr L)
	{
		try
		{
			// One value reverses the whole list in place, and three values reverse a sub-range.
			// Two or four values are rejected.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 1)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				obj.Reverse();
				return 0;
			}
			else if (count == 3)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
				// Slot 3 is a count, so Reverse(1, 3) on [a, b, c, d, e] gives [a, d, c, b, e].
				int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
				obj.Reverse(arg0, arg1);
				return 0;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: System.Collections.Generic.List<landaren.role_t>.Reverse");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Sort(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// With no comparer the default comparer is used, which throws
			// InvalidOperationException when landaren.role_t has no default ordering. The sort is not
			// stable, so equal elements may change order.
			if (count == 1)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				obj.Sort();
				return 0;
			}
			else if (count == 2 && LuaInterface.TypeChecker.CheckTypes<System.Collections.Generic.IComparer<landaren.role_t>>(L, 2))
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				// With two values, slot 2 is tried first as an IComparer and then as a Comparison
				// delegate. Each branch tests the type before reading, which is why a plain
				// ToObject read suffices. A value matching neither falls through to the error
				// below.
				System.Collections.Generic.IComparer<landaren.role_t> arg0 = (System.Collections.Generic.IComparer<landaren.role_t>)LuaInterface.ToLua.ToObject(L, 2);
				obj.Sort(arg0);
				return 0;
			}
			else if (count == 2 && LuaInterface.TypeChecker.CheckTypes<System.Comparison<landaren.role_t>>(L, 2))
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				// The Comparison must return a negative number, zero or a positive number for
				// less, equal and greater, and must be consistent across calls for the sort to be
				// meaningful.
				System.Comparison<landaren.role_t> arg0 = (System.Comparison<landaren.role_t>)LuaInterface.ToLua.ToObject(L, 2);
				obj.Sort(arg0);
				return 0;
			}
			else if (count == 4)
			{
				System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
				// Four values sort only positions index through index + count - 1 with the
				// comparer. There is no ranged form that takes a Comparison.
				int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
				int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
				System.Collections.Generic.IComparer<landaren.role_t> arg2 = (System.Collections.Generic.IComparer<landaren.role_t>)LuaInterface.ToLua.CheckObject<System.Collections.Generic.IComparer<landaren.role_t>>(L, 4);
				obj.Sort(arg0, arg1, arg2);
				return 0;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: System.Collections.Generic.List<landaren.role_t>.Sort");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int ToArray(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// Copies the elements into a new array of length Count. The array is separate from the
			// list, so later list changes do not show in it.
			landaren.role_t[] o = obj.ToArray();
			LuaInterface.ToLua.Push(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int TrimExcess(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			// Shrinks Capacity toward Count, but the list skips the reallocation when it is
			// already nearly full. Capacity can therefore still exceed Count after this call.
			obj.TrimExcess();
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int TrueForAll(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)LuaInterface.ToLua.CheckObject(L, 1, typeof(System.Collections.Generic.List<landaren.role_t>));
			System.Predicate<landaren.role_t> arg0 = (System.Predicate<landaren.role_t>)LuaInterface.ToLua.CheckDelegate<System.Predicate<landaren.role_t>>(L, 2);
			// Returns true for an empty list without calling the predicate. Otherwise it stops at
			// the first element for which the predicate returns false.
			bool o = obj.TrueForAll(arg0);
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_Capacity(System.IntPtr L)
	{
		// o is declared before the try so that the catch can pass the raw slot value to
		// toluaL_exception along with the nil-index message.
		object o = null;

		try
		{
			// ToObject reads slot 1 without a type check. If the slot holds nil, obj is null and
			// reading Capacity throws NullReferenceException, which is reported with the message
			// below. A value of another type fails the cast with InvalidCastException instead.
			o = LuaInterface.ToLua.ToObject(L, 1);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)o;
			int ret = obj.Capacity;
			LuaInterface.LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index Capacity on a nil value");
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_Count(System.IntPtr L)
	{
		object o = null;

		try
		{
			// Follows the same pattern as get_Capacity. Count is the number of stored roles and
			// never exceeds Capacity.
			o = LuaInterface.ToLua.ToObject(L, 1);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)o;
			int ret = obj.Count;
			LuaInterface.LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index Count on a nil value");
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_Capacity(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			System.Collections.Generic.List<landaren.role_t> obj = (System.Collections.Generic.List<landaren.role_t>)o;
			// The new capacity must be at least Count. With 10 roles, setting Capacity to 5 throws
			// ArgumentOutOfRangeException and nothing changes. Setting it equal to Count drops the
			// unused storage.
			int arg0 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			obj.Capacity = arg0;
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index Capacity on a nil value");
		}
	}
}
