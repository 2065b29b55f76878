/*
 * Lets Lua scripts create landaren.player_t records and read and write their fields through ToLua.
 * Register opens a class table, adds a no-argument constructor, a string conversion and one
 * property per field, then closes the table. Each property points at static callbacks in this
 * class. Lua calls a getter with the receiver on its stack; the getter pushes one value and
 * returns 1. A setter also gets the new value, converts it to the field's C# type, stores it and
 * returns 0. Int, ulong and string fields have both a getter and a setter; List fields have only a
 * getter. Every callback turns a managed exception into a Lua error through toluaL_exception.
 */
using System;
using LuaInterface;

/// <summary>
/// Binds landaren.player_t to Lua under ToLua's wrapper scheme. Every field is exposed as a Lua property
/// backed by a static getter, and by a static setter where one is registered. Each accessor reads
/// the receiver from stack slot 1. Setters read the new value from slot 2.
/// </summary>
public class landaren_player_tWrap
{
	/// <summary>
	/// Runs once while the Lua state is being set up, before any script touches landaren.player_t.
	/// Until it has run, the constructor and property names below do not exist on the Lua side.
	/// </summary>
	public static void Register(LuaState L)
	{
		// Opens the class table with System.Object as its base. Every RegFunction and RegVar call
		// lands in this table only because it runs between this call and EndClass, so any new
		// entry must stay inside that pair.
		L.BeginClass(typeof(landaren.player_t), typeof(System.Object));
		// Lua scripts create records with landaren.player_t.New(), which maps to _Createdhc_player_t.
		// Only the argument-less form is accepted.
		L.RegFunction("New", _Createdhc_player_t);
		// __tostring is the Lua metamethod that tostring() and print use. It goes to ToLua's
		// shared op_ToString and not to a helper in this class, so the text comes from ToLua's
		// conversion of the managed object.
		L.RegFunction("__tostring", ToLua.op_ToString);
		// Each RegVar links a Lua property name to its accessors. Reading p.guid calls get_guid
		// and assigning p.guid calls set_guid. The string is the key scripts use, matched
		// independently of the C# method names.
		L.RegVar("guid", get_guid, set_guid);
		L.RegVar("serverid", get_serverid, set_serverid);
		L.RegVar("name", get_name, set_name);
		L.RegVar("region_id", get_region_id, set_region_id);
		// The Lua name and the C# field it reaches are spelled the same way here, so a script must
		// use this exact spelling.
		L.RegVar("infomation", get_infomation, set_infomation);
		L.RegVar("sex", get_sex, set_sex);
		L.RegVar("birth_time", get_birth_time, set_birth_time);
		L.RegVar("last_daily_time", get_last_daily_time, set_last_daily_time);
		L.RegVar("last_week_time", get_last_week_time, set_last_week_time);
		L.RegVar("last_month_time", get_last_month_time, set_last_month_time);
		L.RegVar("last_login_time", get_last_login_time, set_last_login_time);
		L.RegVar("last_check_time", get_last_check_time, set_last_check_time);
		L.RegVar("is_guide", get_is_guide, set_is_guide);
		L.RegVar("gold", get_gold, set_gold);
		L.RegVar("jewel", get_jewel, set_jewel);
		L.RegVar("level", get_level, set_level);
		L.RegVar("exp", get_exp, set_exp);
		L.RegVar("cup", get_cup, set_cup);
		L.RegVar("snow", get_snow, set_snow);
		L.RegVar("battle_gold", get_battle_gold, set_battle_gold);
		L.RegVar("max_cup", get_max_cup, set_max_cup);
		L.RegVar("max_score", get_max_score, set_max_score);
		L.RegVar("max_sha", get_max_sha, set_max_sha);
		L.RegVar("max_lsha", get_max_lsha, set_max_lsha);
		L.RegVar("box_zd_num", get_box_zd_num, set_box_zd_num);
		L.RegVar("box_zd_opened", get_box_zd_opened, set_box_zd_opened);
		// box_ids is a List<int>, so its setter slot is null. Lua can read the property, but this
		// binding registers no way to assign a new list to it.
		L.RegVar("box_ids", get_box_ids, null);
		L.RegVar("box_open_slot", get_box_open_slot, set_box_open_slot);
		L.RegVar("box_open_time", get_box_open_time, set_box_open_time);
		L.RegVar("sign_time", get_sign_time, set_sign_time);
		L.RegVar("sign_index", get_sign_index, set_sign_index);
		L.RegVar("sign_finish", get_sign_finish, set_sign_finish);
		// role_guid holds ulong elements and, like the other lists, is registered with a getter
		// only. The scalar role_on beside it keeps a setter.
		L.RegVar("role_guid", get_role_guid, null);
		L.RegVar("role_on", get_role_on, set_role_on);
		L.RegVar("item_id", get_item_id, null);
		L.RegVar("item_num", get_item_num, null);
		// avatar, a List<int>, has no setter, while avatar_on on the next line is an int with both
		// accessors.
		L.RegVar("avatar", get_avatar, null);
		L.RegVar("avatar_on", get_avatar_on, set_avatar_on);
		// battle_his_guids and post_guids are List<ulong> fields with getters only.
		L.RegVar("battle_his_guids", get_battle_his_guids, null);
		L.RegVar("post_guids", get_post_guids, null);
		// The four achieve_ lists from here to achieve_time each get a separate getter and no
		// setter. achieve_point and achieve_index after them are ints with setters.
		L.RegVar("achieve_id", get_achieve_id, null);
		L.RegVar("achieve_num", get_achieve_num, null);
		L.RegVar("achieve_reward", get_achieve_reward, null);
		L.RegVar("achieve_time", get_achieve_time, null);
		L.RegVar("achieve_point", get_achieve_point, set_achieve_point);
		L.RegVar("achieve_index", get_achieve_index, set_achieve_index);
		// toukuang and toukuang_time are lists and get getters only. toukuang_on is a scalar and
		// keeps a setter.
		L.RegVar("toukuang", get_toukuang, null);
		L.RegVar("toukuang_time", get_toukuang_time, null);
		L.RegVar("toukuang_on", get_toukuang_on, set_toukuang_on);
		L.RegVar("task_id", get_task_id, null);
		L.RegVar("task_num", get_task_num, null);
		L.RegVar("task_reward", get_task_reward, null);
		L.RegVar("fashion_id", get_fashion_id, null);
		// Unlike avatar_on, role_on and toukuang_on, fashion_on is a List<int> in this record, so
		// it gets a null setter like the other lists.
		L.RegVar("fashion_on", get_fashion_on, null);
		L.RegVar("daily_id", get_daily_id, null);
		L.RegVar("daily_num", get_daily_num, null);
		L.RegVar("daily_reward", get_daily_reward, null);
		// daily_point is the only scalar in the daily_ group and the only one of them with a
		// setter.
		L.RegVar("daily_point", get_daily_point, set_daily_point);
		L.RegVar("daily_get_id", get_daily_get_id, null);
		L.RegVar("level_reward", get_level_reward, null);
		// social_golds is a List<ulong>, so it is registered with a getter only even though its
		// name reads like a single amount.
		L.RegVar("social_golds", get_social_golds, null);
		L.RegVar("total_recharge", get_total_recharge, set_total_recharge);
		L.RegVar("total_spend", get_total_spend, set_total_spend);
		L.RegVar("change_name_num", get_change_name_num, set_change_name_num);
		L.RegVar("fenxiang_num", get_fenxiang_num, set_fenxiang_num);
		L.RegVar("fenxiang_total_num", get_fenxiang_total_num, set_fenxiang_total_num);
		L.RegVar("fenxiang_state", get_fenxiang_state, set_fenxiang_state);
		// libao_nums is a list and gets a getter only.
		L.RegVar("libao_nums", get_libao_nums, null);
		L.RegVar("battle_num", get_battle_num, set_battle_num);
		L.RegVar("offline_battle_time", get_offline_battle_time, set_offline_battle_time);
		L.RegVar("first_recharge", get_first_recharge, set_first_recharge);
		L.RegVar("yue_time", get_yue_time, set_yue_time);
		L.RegVar("yue_reward", get_yue_reward, set_yue_reward);
		L.RegVar("yue_first", get_yue_first, set_yue_first);
		L.RegVar("nian_time", get_nian_time, set_nian_time);
		L.RegVar("nian_reward", get_nian_reward, set_nian_reward);
		L.RegVar("nian_first", get_nian_first, set_nian_first);
		// duobao_items is a list with a getter only, and duobao_num is an int with both accessors.
		L.RegVar("duobao_items", get_duobao_items, null);
		L.RegVar("duobao_num", get_duobao_num, set_duobao_num);
		L.RegVar("advertisement_num", get_advertisement_num, set_advertisement_num);
		L.RegVar("advertisement_time", get_advertisement_time, set_advertisement_time);
		// Closes the table opened by BeginClass. After this, landaren.player_t.New and every
		// property above resolve from Lua.
		L.EndClass();
	}

	/// <summary>
	/// Backs landaren.player_t.New. lua_gettop gives the number of arguments, so New() builds a
	/// record, while New(1) or a colon call landaren.player_t:New(), which passes the class table
	/// as an argument, gives a count of 1 and is rejected.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int _Createdhc_player_t(System.IntPtr L)
	{
		try
		{
			// Every value on the stack at entry is an argument from the Lua call, so the stack top
			// equals the argument count.
			int count = LuaDLL.lua_gettop(L);

			// Zero is the only count accepted. No overload takes initial field values.
			if (count == 0)
			{
				// The record starts with whatever the parameterless constructor of
				// landaren.player_t sets. Scripts then fill it in through the property setters.
				landaren.player_t obj = new landaren.player_t();
				// Wraps the new instance for Lua. Returning 1 tells Lua that exactly one result,
				// the new record, is on the stack.
				ToLua.PushObject(L, obj);
				return 1;
			}
			else
			{
				// Raises a Lua error that names the Lua-side constructor, so the script author
				// sees which call had the wrong arguments.
				return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: landaren.player_t.New");
			}
		}
		catch(Exception e)
		{
			// This overload gets no receiver or message, unlike the accessors, because a
			// constructor has no object to blame. Exceptions from construction or pushing end here
			// instead of unwinding into native code.
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	/// <summary>
	/// Runs when a script reads p.guid. guid is a ulong, so it goes through tolua_pushuint64 and
	/// not lua_pushinteger. A plain Lua number is a double and holds integers exactly only up to
	/// 2^53, so a value like 2^53 + 1 would not survive as one.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_guid(IntPtr L)
	{
		// Declared before the try so the catch block can still pass the receiver to
		// toluaL_exception. It passes null if slot 1 gave no object, or the wrong-typed object if
		// the cast failed.
		object o = null;

		try
		{
			// In p.guid, Lua places p in slot 1, and ToObject maps that userdata back to the
			// managed object it stands for.
			o = ToLua.ToObject(L, 1);
			// If slot 1 holds some other managed type, the cast throws InvalidCastException. A
			// null receiver casts without error and fails only at the field read on the next line,
			// with a NullReferenceException.
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.guid;
			LuaDLL.tolua_pushuint64(L, ret);
			// One value was pushed, so the getter reports 1 result to Lua.
			return 1;
		}
		catch(Exception e)
		{
			// The message names this field for the nil-receiver case. The exception and o travel
			// with it so the helper has the actual cause as well.
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index guid on a nil value");
		}
	}

	/// <summary>
	/// Int fields like serverid are pushed with lua_pushinteger. Every int fits exactly in a Lua
	/// number, so reading back what a setter stored gives the same value, for example 42 in and 42
	/// out.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_serverid(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.serverid;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index serverid on a nil value");
		}
	}

	/// <summary>
	/// name is pushed as a Lua string. What Lua receives if the field is null is decided inside
	/// lua_pushstring, not here.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_name(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			string ret = obj.name;
			LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index name on a nil value");
		}
	}

	/// <summary>
	/// Same path as serverid: slot 1 receiver, int field, one pushed integer, and the nil-index
	/// message names region_id.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_region_id(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.region_id;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index region_id on a nil value");
		}
	}

	/// <summary>
	/// Reads the string field through the same path as name.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_infomation(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			string ret = obj.infomation;
			LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index infomation on a nil value");
		}
	}

	/// <summary>
	/// sex is stored as an int, so Lua sees a number here and not a boolean or a string.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_sex(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.sex;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index sex on a nil value");
		}
	}

	/// <summary>
	/// birth_time is a ulong and takes the 64-bit push, like guid. Scripts get ToLua's uint64 value
	/// rather than a plain number.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_birth_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.birth_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index birth_time on a nil value");
		}
	}

	/// <summary>
	/// Each of the last_*_time getters from here to last_check_time reads a ulong and pushes it
	/// through tolua_pushuint64.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_last_daily_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.last_daily_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index last_daily_time on a nil value");
		}
	}

	/// <summary>
	/// 64-bit getter for last_week_time. The error text in its catch names this field.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_last_week_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.last_week_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index last_week_time on a nil value");
		}
	}

	/// <summary>
	/// 64-bit getter for last_month_time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_last_month_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.last_month_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index last_month_time on a nil value");
		}
	}

	/// <summary>
	/// 64-bit getter for last_login_time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_last_login_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.last_login_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index last_login_time on a nil value");
		}
	}

	/// <summary>
	/// 64-bit getter for last_check_time, the last of the last_*_time group.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_last_check_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.last_check_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index last_check_time on a nil value");
		}
	}

	/// <summary>
	/// is_guide is an int, so a script gets a number such as 0 or 1 and not a Lua boolean. In Lua,
	/// 0 is truthy, so scripts must compare it with a number explicitly.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_is_guide(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.is_guide;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index is_guide on a nil value");
		}
	}

	/// <summary>
	/// The int getter for gold. Reads and writes of gold by a script are two separate callbacks, so
	/// nothing on this side makes an increment like p.gold = p.gold + 1 atomic.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_gold(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.gold;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index gold on a nil value");
		}
	}

	/// <summary>
	/// Int getter for jewel.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_jewel(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.jewel;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index jewel on a nil value");
		}
	}

	/// <summary>
	/// Int getter for level.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_level(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.level;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index level on a nil value");
		}
	}

	/// <summary>
	/// Int getter for exp.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_exp(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.exp;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index exp on a nil value");
		}
	}

	/// <summary>
	/// Int getter for cup.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_cup(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.cup;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index cup on a nil value");
		}
	}

	/// <summary>
	/// Int getter for snow.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_snow(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.snow;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index snow on a nil value");
		}
	}

	/// <summary>
	/// Int getter for battle_gold.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_battle_gold(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.battle_gold;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index battle_gold on a nil value");
		}
	}

	/// <summary>
	/// Int getter for max_cup. Nothing here compares it with cup; both are plain stored values.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_max_cup(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.max_cup;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index max_cup on a nil value");
		}
	}

	/// <summary>
	/// Int getter for max_score.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_max_score(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.max_score;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index max_score on a nil value");
		}
	}

	/// <summary>
	/// Int getter for max_sha.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_max_sha(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.max_sha;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index max_sha on a nil value");
		}
	}

	/// <summary>
	/// Int getter for max_lsha.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_max_lsha(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.max_lsha;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index max_lsha on a nil value");
		}
	}

	/// <summary>
	/// Int getter for box_zd_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_box_zd_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.box_zd_num;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index box_zd_num on a nil value");
		}
	}

	/// <summary>
	/// Int getter for box_zd_opened. It is independent of box_zd_num; neither accessor checks the
	/// other.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_box_zd_opened(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.box_zd_opened;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index box_zd_opened on a nil value");
		}
	}

	/// <summary>
	/// Pushes the List&lt;int&gt; through ToLua.PushSealed instead of a scalar push. This is the
	/// only accessor box_ids has, because Register gives it a null setter.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_box_ids(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			// The field is read straight off the record. This wrapper neither copies the list nor
			// makes an empty one if it is null.
			System.Collections.Generic.List<int> ret = obj.box_ids;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index box_ids on a nil value");
		}
	}

	/// <summary>
	/// Int getter for box_open_slot.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_box_open_slot(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.box_open_slot;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index box_open_slot on a nil value");
		}
	}

	/// <summary>
	/// box_open_time is a ulong and goes through the 64-bit push.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_box_open_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.box_open_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index box_open_time on a nil value");
		}
	}

	/// <summary>
	/// sign_time is a ulong and goes through the 64-bit push.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_sign_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.sign_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index sign_time on a nil value");
		}
	}

	/// <summary>
	/// Int getter for sign_index.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_sign_index(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.sign_index;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index sign_index on a nil value");
		}
	}

	/// <summary>
	/// Int getter for sign_finish.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_sign_finish(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.sign_finish;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index sign_finish on a nil value");
		}
	}

	/// <summary>
	/// List&lt;ulong&gt; getter. The element type stays ulong on the C# side, and Lua gets the list
	/// through PushSealed.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_role_guid(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<ulong> ret = obj.role_guid;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index role_guid on a nil value");
		}
	}

	/// <summary>
	/// role_on is a single ulong, pushed with the 64-bit helper, while role_guid above is a list of
	/// the same element type.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_role_on(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.role_on;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index role_on on a nil value");
		}
	}

	/// <summary>
	/// item_id and item_num are read by separate callbacks. This wrapper keeps no relation between
	/// their lengths or their orders.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_item_id(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.item_id;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index item_id on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for item_num, with no setter counterpart.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_item_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.item_num;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index item_num on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for avatar.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_avatar(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.avatar;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index avatar on a nil value");
		}
	}

	/// <summary>
	/// Int getter for avatar_on. It has a setter, unlike the avatar list.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_avatar_on(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.avatar_on;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index avatar_on on a nil value");
		}
	}

	/// <summary>
	/// List&lt;ulong&gt; getter for battle_his_guids.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_battle_his_guids(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<ulong> ret = obj.battle_his_guids;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index battle_his_guids on a nil value");
		}
	}

	/// <summary>
	/// List&lt;ulong&gt; getter for post_guids.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_post_guids(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<ulong> ret = obj.post_guids;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index post_guids on a nil value");
		}
	}

	/// <summary>
	/// First of the achieve_ list getters. Each one reads its own field, and any pairing by index
	/// across them is left to the script.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_achieve_id(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.achieve_id;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index achieve_id on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for achieve_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_achieve_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.achieve_num;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index achieve_num on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for achieve_reward.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_achieve_reward(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.achieve_reward;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index achieve_reward on a nil value");
		}
	}

	/// <summary>
	/// achieve_time is the one achieve_ list with ulong elements, so it is pushed as a
	/// List&lt;ulong&gt;.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_achieve_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<ulong> ret = obj.achieve_time;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index achieve_time on a nil value");
		}
	}

	/// <summary>
	/// Int getter for achieve_point.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_achieve_point(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.achieve_point;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index achieve_point on a nil value");
		}
	}

	/// <summary>
	/// Int getter for achieve_index.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_achieve_index(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.achieve_index;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index achieve_index on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for toukuang.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_toukuang(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.toukuang;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index toukuang on a nil value");
		}
	}

	/// <summary>
	/// List&lt;ulong&gt; getter for toukuang_time. It is read separately from toukuang, and nothing
	/// here aligns the two.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_toukuang_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<ulong> ret = obj.toukuang_time;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index toukuang_time on a nil value");
		}
	}

	/// <summary>
	/// Int getter for toukuang_on.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_toukuang_on(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.toukuang_on;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index toukuang_on on a nil value");
		}
	}

	/// <summary>
	/// The task_ lists are three independent List&lt;int&gt; getters with no setters.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_task_id(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.task_id;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index task_id on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for task_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_task_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.task_num;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index task_num on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for task_reward.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_task_reward(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.task_reward;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index task_reward on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for fashion_id.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_fashion_id(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.fashion_id;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index fashion_id on a nil value");
		}
	}

	/// <summary>
	/// fashion_on is read as a List&lt;int&gt; and pushed with PushSealed, not lua_pushinteger,
	/// which sets it apart from the other *_on getters.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_fashion_on(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.fashion_on;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index fashion_on on a nil value");
		}
	}

	/// <summary>
	/// The daily_ lists from here to daily_reward are List&lt;int&gt; getters with no setters.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_daily_id(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.daily_id;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index daily_id on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for daily_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_daily_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.daily_num;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index daily_num on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for daily_reward.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_daily_reward(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.daily_reward;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index daily_reward on a nil value");
		}
	}

	/// <summary>
	/// Int getter for daily_point, the one scalar among the daily_ fields.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_daily_point(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.daily_point;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index daily_point on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for daily_get_id.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_daily_get_id(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.daily_get_id;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index daily_get_id on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for level_reward.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_level_reward(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.level_reward;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index level_reward on a nil value");
		}
	}

	/// <summary>
	/// List&lt;ulong&gt; getter for social_golds.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_social_golds(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<ulong> ret = obj.social_golds;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index social_golds on a nil value");
		}
	}

	/// <summary>
	/// total_recharge is an int, so Lua sees whatever int the record holds, within int range.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_total_recharge(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.total_recharge;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index total_recharge on a nil value");
		}
	}

	/// <summary>
	/// Int getter for total_spend.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_total_spend(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.total_spend;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index total_spend on a nil value");
		}
	}

	/// <summary>
	/// Int getter for change_name_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_change_name_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.change_name_num;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index change_name_num on a nil value");
		}
	}

	/// <summary>
	/// Int getter for fenxiang_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_fenxiang_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.fenxiang_num;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index fenxiang_num on a nil value");
		}
	}

	/// <summary>
	/// Int getter for fenxiang_total_num. It is kept apart from fenxiang_num; neither accessor
	/// updates the other.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_fenxiang_total_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.fenxiang_total_num;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index fenxiang_total_num on a nil value");
		}
	}

	/// <summary>
	/// Int getter for fenxiang_state.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_fenxiang_state(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.fenxiang_state;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index fenxiang_state on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for libao_nums.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_libao_nums(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.libao_nums;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index libao_nums on a nil value");
		}
	}

	/// <summary>
	/// Int getter for battle_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_battle_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.battle_num;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index battle_num on a nil value");
		}
	}

	/// <summary>
	/// offline_battle_time is a ulong and goes through the 64-bit push.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_offline_battle_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.offline_battle_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index offline_battle_time on a nil value");
		}
	}

	/// <summary>
	/// Int getter for first_recharge.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_first_recharge(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.first_recharge;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index first_recharge on a nil value");
		}
	}

	/// <summary>
	/// yue_time is a ulong and goes through the 64-bit push. yue_reward and yue_first below are
	/// ints.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_yue_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.yue_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index yue_time on a nil value");
		}
	}

	/// <summary>
	/// Int getter for yue_reward.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_yue_reward(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.yue_reward;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index yue_reward on a nil value");
		}
	}

	/// <summary>
	/// Int getter for yue_first.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_yue_first(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.yue_first;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index yue_first on a nil value");
		}
	}

	/// <summary>
	/// nian_time is a ulong and goes through the 64-bit push. It follows the same layout as the
	/// yue_ trio.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_nian_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.nian_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index nian_time on a nil value");
		}
	}

	/// <summary>
	/// Int getter for nian_reward.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_nian_reward(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.nian_reward;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index nian_reward on a nil value");
		}
	}

	/// <summary>
	/// Int getter for nian_first.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_nian_first(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.nian_first;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index nian_first on a nil value");
		}
	}

	/// <summary>
	/// List&lt;int&gt; getter for duobao_items.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_duobao_items(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			System.Collections.Generic.List<int> ret = obj.duobao_items;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index duobao_items on a nil value");
		}
	}

	/// <summary>
	/// Int getter for duobao_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_duobao_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.duobao_num;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index duobao_num on a nil value");
		}
	}

	/// <summary>
	/// Int getter for advertisement_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_advertisement_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int ret = obj.advertisement_num;
			LuaDLL.lua_pushinteger(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index advertisement_num on a nil value");
		}
	}

	/// <summary>
	/// advertisement_time is a ulong and goes through the 64-bit push. It is the last getter in the
	/// class.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int get_advertisement_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong ret = obj.advertisement_time;
			LuaDLL.tolua_pushuint64(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index advertisement_time on a nil value");
		}
	}

	/// <summary>
	/// Runs for p.guid = v, with p in slot 1 and v in slot 2. Slot 2 is read before the field is
	/// written, so if the read raises an error, guid keeps its old value.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_guid(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			// tolua_checkuint64 reads slot 2 as a 64-bit unsigned value. This matches the getter's
			// 64-bit push, so a value read from p.guid can be written back unchanged.
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.guid = arg0;
			// Returning 0 tells Lua that an assignment produces no results.
			return 0;
		}
		catch(Exception e)
		{
			// Same message as the guid getter, so a nil receiver reports the same way for reads
			// and writes.
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index guid on a nil value");
		}
	}

	/// <summary>
	/// Int setters read slot 2 with luaL_checknumber and cast the result. If slot 2 is neither a
	/// number nor a numeric string, luaL_checknumber raises a Lua error before the field is
	/// touched.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_serverid(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			// The (int) cast truncates toward zero: 7.9 stores 7 and -7.9 stores -7. A value
			// outside int range, such as 3e9, gives an unspecified int in C#'s default unchecked
			// context rather than an exception.
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.serverid = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index serverid on a nil value");
		}
	}

	/// <summary>
	/// Stores the string from slot 2 into name. The field changes only after CheckString returns.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_name(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			string arg0 = ToLua.CheckString(L, 2);
			obj.name = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index name on a nil value");
		}
	}

	/// <summary>
	/// region_id follows the serverid path: it is read as a number and truncated to int.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_region_id(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.region_id = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index region_id on a nil value");
		}
	}

	/// <summary>
	/// String setter with the same shape as set_name.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_infomation(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			string arg0 = ToLua.CheckString(L, 2);
			obj.infomation = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index infomation on a nil value");
		}
	}

	/// <summary>
	/// sex is stored as an int, so p.sex = 1.5 stores 1.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_sex(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.sex = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index sex on a nil value");
		}
	}

	/// <summary>
	/// birth_time is read with tolua_checkuint64, not luaL_checknumber, so it keeps 64 bits,
	/// matching its getter.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_birth_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.birth_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index birth_time on a nil value");
		}
	}

	/// <summary>
	/// 64-bit setter for last_daily_time. The remaining last_*_time setters follow the same path.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_last_daily_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.last_daily_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index last_daily_time on a nil value");
		}
	}

	/// <summary>
	/// 64-bit setter for last_week_time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_last_week_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.last_week_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index last_week_time on a nil value");
		}
	}

	/// <summary>
	/// 64-bit setter for last_month_time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_last_month_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.last_month_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index last_month_time on a nil value");
		}
	}

	/// <summary>
	/// 64-bit setter for last_login_time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_last_login_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.last_login_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index last_login_time on a nil value");
		}
	}

	/// <summary>
	/// 64-bit setter for last_check_time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_last_check_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.last_check_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index last_check_time on a nil value");
		}
	}

	/// <summary>
	/// is_guide takes a number. A Lua boolean such as true is not a number, so luaL_checknumber
	/// raises an error for it.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_is_guide(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.is_guide = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index is_guide on a nil value");
		}
	}

	/// <summary>
	/// Trace: if gold is 100, p.gold = p.gold + 0.5 passes 100.5 in slot 2, and the cast stores
	/// 100.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_gold(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.gold = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index gold on a nil value");
		}
	}

	/// <summary>
	/// Int setter for jewel, truncating any fraction toward zero.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_jewel(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.jewel = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index jewel on a nil value");
		}
	}

	/// <summary>
	/// Int setter for level. Nothing here checks it against exp or any other field.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_level(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.level = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index level on a nil value");
		}
	}

	/// <summary>
	/// Int setter for exp.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_exp(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.exp = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index exp on a nil value");
		}
	}

	/// <summary>
	/// Trace: if cup is 10, p.cup = p.cup - 1.5 passes 8.5, and the cast stores 8.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_cup(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.cup = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index cup on a nil value");
		}
	}

	/// <summary>
	/// Int setter for snow.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_snow(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.snow = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index snow on a nil value");
		}
	}

	/// <summary>
	/// Int setter for battle_gold.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_battle_gold(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.battle_gold = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index battle_gold on a nil value");
		}
	}

	/// <summary>
	/// Int setter for max_cup. It does not compare the new value with cup.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_max_cup(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.max_cup = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index max_cup on a nil value");
		}
	}

	/// <summary>
	/// Int setter for max_score.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_max_score(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.max_score = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index max_score on a nil value");
		}
	}

	/// <summary>
	/// Int setter for max_sha.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_max_sha(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.max_sha = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index max_sha on a nil value");
		}
	}

	/// <summary>
	/// Int setter for max_lsha.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_max_lsha(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.max_lsha = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index max_lsha on a nil value");
		}
	}

	/// <summary>
	/// Int setter for box_zd_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_box_zd_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.box_zd_num = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index box_zd_num on a nil value");
		}
	}

	/// <summary>
	/// Int setter for box_zd_opened. It is written without reference to box_zd_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_box_zd_opened(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.box_zd_opened = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index box_zd_opened on a nil value");
		}
	}

	/// <summary>
	/// Int setter for box_open_slot. There is no range check against box_ids.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_box_open_slot(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.box_open_slot = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index box_open_slot on a nil value");
		}
	}

	/// <summary>
	/// 64-bit setter for box_open_time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_box_open_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.box_open_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index box_open_time on a nil value");
		}
	}

	/// <summary>
	/// 64-bit setter for sign_time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_sign_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.sign_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index sign_time on a nil value");
		}
	}

	/// <summary>
	/// Int setter for sign_index.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_sign_index(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.sign_index = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index sign_index on a nil value");
		}
	}

	/// <summary>
	/// Int setter for sign_finish.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_sign_finish(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.sign_finish = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index sign_finish on a nil value");
		}
	}

	/// <summary>
	/// role_on is a ulong, so it is read with tolua_checkuint64 and not truncated through a Lua
	/// number.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_role_on(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.role_on = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index role_on on a nil value");
		}
	}

	/// <summary>
	/// Int setter for avatar_on. Nothing checks that the value appears in the avatar list.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_avatar_on(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.avatar_on = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index avatar_on on a nil value");
		}
	}

	/// <summary>
	/// Int setter for achieve_point.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_achieve_point(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.achieve_point = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index achieve_point on a nil value");
		}
	}

	/// <summary>
	/// Int setter for achieve_index.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_achieve_index(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.achieve_index = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index achieve_index on a nil value");
		}
	}

	/// <summary>
	/// Int setter for toukuang_on.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_toukuang_on(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.toukuang_on = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index toukuang_on on a nil value");
		}
	}

	/// <summary>
	/// Int setter for daily_point.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_daily_point(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.daily_point = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index daily_point on a nil value");
		}
	}

	/// <summary>
	/// Int setter for total_recharge. As with the other int setters, a fraction is dropped and
	/// out-of-range input gives an unspecified int.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_total_recharge(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.total_recharge = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index total_recharge on a nil value");
		}
	}

	/// <summary>
	/// Int setter for total_spend.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_total_spend(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.total_spend = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index total_spend on a nil value");
		}
	}

	/// <summary>
	/// Int setter for change_name_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_change_name_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.change_name_num = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index change_name_num on a nil value");
		}
	}

	/// <summary>
	/// Int setter for fenxiang_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_fenxiang_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.fenxiang_num = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index fenxiang_num on a nil value");
		}
	}

	/// <summary>
	/// Int setter for fenxiang_total_num. It does not adjust fenxiang_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_fenxiang_total_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.fenxiang_total_num = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index fenxiang_total_num on a nil value");
		}
	}

	/// <summary>
	/// Int setter for fenxiang_state.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_fenxiang_state(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.fenxiang_state = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index fenxiang_state on a nil value");
		}
	}

	/// <summary>
	/// Int setter for battle_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_battle_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.battle_num = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index battle_num on a nil value");
		}
	}

	/// <summary>
	/// 64-bit setter for offline_battle_time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_offline_battle_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.offline_battle_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index offline_battle_time on a nil value");
		}
	}

	/// <summary>
	/// Int setter for first_recharge.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_first_recharge(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.first_recharge = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index first_recharge on a nil value");
		}
	}

	/// <summary>
	/// 64-bit setter for yue_time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_yue_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.yue_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index yue_time on a nil value");
		}
	}

	/// <summary>
	/// Int setter for yue_reward.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_yue_reward(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.yue_reward = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index yue_reward on a nil value");
		}
	}

	/// <summary>
	/// Int setter for yue_first.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_yue_first(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.yue_first = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index yue_first on a nil value");
		}
	}

	/// <summary>
	/// 64-bit setter for nian_time.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_nian_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.nian_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index nian_time on a nil value");
		}
	}

	/// <summary>
	/// Int setter for nian_reward.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_nian_reward(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.nian_reward = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index nian_reward on a nil value");
		}
	}

	/// <summary>
	/// Int setter for nian_first.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_nian_first(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.nian_first = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index nian_first on a nil value");
		}
	}

	/// <summary>
	/// Int setter for duobao_num. It does not change duobao_items, which has no setter.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_duobao_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.duobao_num = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index duobao_num on a nil value");
		}
	}

	/// <summary>
	/// Int setter for advertisement_num.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_advertisement_num(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			int arg0 = (int)LuaDLL.luaL_checknumber(L, 2);
			obj.advertisement_num = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index advertisement_num on a nil value");
		}
	}

	/// <summary>
	/// 64-bit setter for advertisement_time, the last accessor registered in Register. Slot 2 is
	/// read before the field is written, like every other setter.
	/// </summary>
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	private static int set_advertisement_time(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			landaren.player_t obj = (landaren.player_t)o;
			ulong arg0 = LuaDLL.tolua_checkuint64(L, 2);
			obj.advertisement_time = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index advertisement_time on a nil value");
		}
	}
}
