/*
 * Exposes Particle2D to Lua through ToLua, binding each Lua-visible method and field name to one
 * static callback in this class. Register defines the Lua class once, and Lua code cannot use
 * these names until it has run. Each callback gets only the Lua state pointer and reads its
 * arguments from the Lua stack by position. Most take the Particle2D at index 1, pass any other
 * value from index 2 onward to the matching Particle2D member, and return how many values they
 * pushed back. Every callback body runs inside a try whose catch hands the exception to
 * toluaL_exception, so C# errors do not propagate out of a callback that native Lua code invokes.
 */
using System;
using UnityEngine;

public class Particle2DWrap
{
	/// <summary>
	/// Builds the Lua class for Particle2D. Every RegFunction and RegVar call here registers into
	/// the class opened by BeginClass, so new bindings belong between BeginClass and EndClass.
	/// </summary>
	public static void Register(LuaInterface.LuaState L)
	{
		// UIWidget is named as the base type of the Lua-side class, which ties this class to the
		// one registered for UIWidget.
		L.BeginClass(typeof(Particle2D), typeof(UIWidget), null);
		// Each RegFunction maps a Lua method name to a static callback below. Lua calls such as
		// p:Reset() put p at stack index 1, which is where each method callback looks for its
		// target.
		L.RegFunction("Reset", new LuaInterface.LuaCSFunction(Particle2DWrap.Reset));
		L.RegFunction("AddRemovableObject", new LuaInterface.LuaCSFunction(Particle2DWrap.AddRemovableObject));
		L.RegFunction("Refresh", new LuaInterface.LuaCSFunction(Particle2DWrap.Refresh));
		L.RegFunction("OnFill", new LuaInterface.LuaCSFunction(Particle2DWrap.OnFill));
		L.RegFunction("GetSpriteNameRandomly", new LuaInterface.LuaCSFunction(Particle2DWrap.GetSpriteNameRandomly));
		L.RegFunction("GetColor", new LuaInterface.LuaCSFunction(Particle2DWrap.GetColor));
		// Binds Lua's __eq metamethod, so comparing two userdata with == in Lua runs op_Equality
		// instead of relying on userdata identity alone.
		L.RegFunction("__eq", new LuaInterface.LuaCSFunction(Particle2DWrap.op_Equality));
		// __tostring uses the shared ToLua.op_ToString callback rather than one defined in this
		// class, so tostring(p) goes through that generic helper.
		L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(LuaInterface.ToLua.op_ToString));
		// Each RegVar pairs a getter and a setter for one Particle2D member. A Lua read such as
		// p.atlas calls the get_ callback with p at index 1, and a write such as p.atlas = a calls
		// the set_ callback with the new value at index 2.
		L.RegVar("atlas", new LuaInterface.LuaCSFunction(Particle2DWrap.get_atlas), new LuaInterface.LuaCSFunction(Particle2DWrap.set_atlas));
		L.RegVar("sprites", new LuaInterface.LuaCSFunction(Particle2DWrap.get_sprites), new LuaInterface.LuaCSFunction(Particle2DWrap.set_sprites));
		L.RegVar("worldSpace", new LuaInterface.LuaCSFunction(Particle2DWrap.get_worldSpace), new LuaInterface.LuaCSFunction(Particle2DWrap.set_worldSpace));
		L.RegVar("emitter", new LuaInterface.LuaCSFunction(Particle2DWrap.get_emitter), new LuaInterface.LuaCSFunction(Particle2DWrap.set_emitter));
		// spwnRate is the member's own spelling, and the Lua name must match it, so Lua scripts
		// also write spwnRate.
		L.RegVar("spwnRate", new LuaInterface.LuaCSFunction(Particle2DWrap.get_spwnRate), new LuaInterface.LuaCSFunction(Particle2DWrap.set_spwnRate));
		L.RegVar("looping", new LuaInterface.LuaCSFunction(Particle2DWrap.get_looping), new LuaInterface.LuaCSFunction(Particle2DWrap.set_looping));
		L.RegVar("duration", new LuaInterface.LuaCSFunction(Particle2DWrap.get_duration), new LuaInterface.LuaCSFunction(Particle2DWrap.set_duration));
		L.RegVar("maxParticles", new LuaInterface.LuaCSFunction(Particle2DWrap.get_maxParticles), new LuaInterface.LuaCSFunction(Particle2DWrap.set_maxParticles));
		L.RegVar("playOnce", new LuaInterface.LuaCSFunction(Particle2DWrap.get_playOnce), new LuaInterface.LuaCSFunction(Particle2DWrap.set_playOnce));
		L.RegVar("emitterRadius", new LuaInterface.LuaCSFunction(Particle2DWrap.get_emitterRadius), new LuaInterface.LuaCSFunction(Particle2DWrap.set_emitterRadius));
		L.RegVar("emitterWidth", new LuaInterface.LuaCSFunction(Particle2DWrap.get_emitterWidth), new LuaInterface.LuaCSFunction(Particle2DWrap.set_emitterWidth));
		L.RegVar("emitterHeight", new LuaInterface.LuaCSFunction(Particle2DWrap.get_emitterHeight), new LuaInterface.LuaCSFunction(Particle2DWrap.set_emitterHeight));
		L.RegVar("minLifeTime", new LuaInterface.LuaCSFunction(Particle2DWrap.get_minLifeTime), new LuaInterface.LuaCSFunction(Particle2DWrap.set_minLifeTime));
		L.RegVar("maxLifeTime", new LuaInterface.LuaCSFunction(Particle2DWrap.get_maxLifeTime), new LuaInterface.LuaCSFunction(Particle2DWrap.set_maxLifeTime));
		L.RegVar("minSize", new LuaInterface.LuaCSFunction(Particle2DWrap.get_minSize), new LuaInterface.LuaCSFunction(Particle2DWrap.set_minSize));
		L.RegVar("maxSize", new LuaInterface.LuaCSFunction(Particle2DWrap.get_maxSize), new LuaInterface.LuaCSFunction(Particle2DWrap.set_maxSize));
		L.RegVar("useSizeRate", new LuaInterface.LuaCSFunction(Particle2DWrap.get_useSizeRate), new LuaInterface.LuaCSFunction(Particle2DWrap.set_useSizeRate));
		L.RegVar("sizeRate", new LuaInterface.LuaCSFunction(Particle2DWrap.get_sizeRate), new LuaInterface.LuaCSFunction(Particle2DWrap.set_sizeRate));
		L.RegVar("useVelocity", new LuaInterface.LuaCSFunction(Particle2DWrap.get_useVelocity), new LuaInterface.LuaCSFunction(Particle2DWrap.set_useVelocity));
		L.RegVar("minAngle", new LuaInterface.LuaCSFunction(Particle2DWrap.get_minAngle), new LuaInterface.LuaCSFunction(Particle2DWrap.set_minAngle));
		L.RegVar("maxAngle", new LuaInterface.LuaCSFunction(Particle2DWrap.get_maxAngle), new LuaInterface.LuaCSFunction(Particle2DWrap.set_maxAngle));
		L.RegVar("minPower", new LuaInterface.LuaCSFunction(Particle2DWrap.get_minPower), new LuaInterface.LuaCSFunction(Particle2DWrap.set_minPower));
		L.RegVar("maxPower", new LuaInterface.LuaCSFunction(Particle2DWrap.get_maxPower), new LuaInterface.LuaCSFunction(Particle2DWrap.set_maxPower));
		L.RegVar("useAcceleration", new LuaInterface.LuaCSFunction(Particle2DWrap.get_useAcceleration), new LuaInterface.LuaCSFunction(Particle2DWrap.set_useAcceleration));
		L.RegVar("accelerationRate", new LuaInterface.LuaCSFunction(Particle2DWrap.get_accelerationRate), new LuaInterface.LuaCSFunction(Particle2DWrap.set_accelerationRate));
		L.RegVar("useRotation", new LuaInterface.LuaCSFunction(Particle2DWrap.get_useRotation), new LuaInterface.LuaCSFunction(Particle2DWrap.set_useRotation));
		L.RegVar("minRotation", new LuaInterface.LuaCSFunction(Particle2DWrap.get_minRotation), new LuaInterface.LuaCSFunction(Particle2DWrap.set_minRotation));
		L.RegVar("maxRotation", new LuaInterface.LuaCSFunction(Particle2DWrap.get_maxRotation), new LuaInterface.LuaCSFunction(Particle2DWrap.set_maxRotation));
		L.RegVar("useRotationRate", new LuaInterface.LuaCSFunction(Particle2DWrap.get_useRotationRate), new LuaInterface.LuaCSFunction(Particle2DWrap.set_useRotationRate));
		L.RegVar("rotationRateX", new LuaInterface.LuaCSFunction(Particle2DWrap.get_rotationRateX), new LuaInterface.LuaCSFunction(Particle2DWrap.set_rotationRateX));
		L.RegVar("rotationRateY", new LuaInterface.LuaCSFunction(Particle2DWrap.get_rotationRateY), new LuaInterface.LuaCSFunction(Particle2DWrap.set_rotationRateY));
		L.RegVar("rotationRateZ", new LuaInterface.LuaCSFunction(Particle2DWrap.get_rotationRateZ), new LuaInterface.LuaCSFunction(Particle2DWrap.set_rotationRateZ));
		L.RegVar("useForce", new LuaInterface.LuaCSFunction(Particle2DWrap.get_useForce), new LuaInterface.LuaCSFunction(Particle2DWrap.set_useForce));
		L.RegVar("force", new LuaInterface.LuaCSFunction(Particle2DWrap.get_force), new LuaInterface.LuaCSFunction(Particle2DWrap.set_force));
		L.RegVar("useAnimatedColor", new LuaInterface.LuaCSFunction(Particle2DWrap.get_useAnimatedColor), new LuaInterface.LuaCSFunction(Particle2DWrap.set_useAnimatedColor));
		L.RegVar("colors", new LuaInterface.LuaCSFunction(Particle2DWrap.get_colors), new LuaInterface.LuaCSFunction(Particle2DWrap.set_colors));
		// curParticleIndex gets a setter as well, so Lua can overwrite it directly. The value is
		// truncated to int in set_curParticleIndex.
		L.RegVar("curParticleIndex", new LuaInterface.LuaCSFunction(Particle2DWrap.get_curParticleIndex), new LuaInterface.LuaCSFunction(Particle2DWrap.set_curParticleIndex));
		// material is registered with a null setter, so only get_material is bound for it and the
		// name is read-only from Lua.
		L.RegVar("material", new LuaInterface.LuaCSFunction(Particle2DWrap.get_material), null);
		// Closes the registration begun by BeginClass.
		L.EndClass();
	}

	/// <summary>
	/// Lua: p:Reset(). CheckArgsCount(L, 1) admits exactly the target and nothing else.
	/// CheckObject&lt;Particle2D&gt; then checks the type of index 1 before Reset runs.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int Reset(IntPtr L)
	{
		int result;
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			Particle2D particle2D = (Particle2D)LuaInterface.ToLua.CheckObject<Particle2D>(L, 1);
			particle2D.Reset();
			// Returns 0 because nothing was pushed, so the Lua call yields no values.
			result = 0;
		}
		catch (Exception e)
		{
			// Catches any exception from the argument checks or from Reset itself, and the
			// callback returns what toluaL_exception returns. Method wrappers pass null where the
			// property accessors pass their target object.
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, null);
		}
		return result;
	}

	/// <summary>
	/// Lua: p:AddRemovableObject(unit). Requires exactly two stack slots. Both the Particle2D at
	/// index 1 and the ParticleUnit at index 2 are type-checked by CheckObject before the call.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int AddRemovableObject(IntPtr L)
	{
		int result;
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			Particle2D particle2D = (Particle2D)LuaInterface.ToLua.CheckObject<Particle2D>(L, 1);
			// A value at index 2 that is not a ParticleUnit fails this check and lands in the
			// catch, so AddRemovableObject is never reached with it.
			ParticleUnit obj = (ParticleUnit)LuaInterface.ToLua.CheckObject<ParticleUnit>(L, 2);
			particle2D.AddRemovableObject(obj);
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, null);
		}
		return result;
	}

	/// <summary>
	/// Lua: p:Refresh(). It has the same shape as Reset: one type-checked argument, a call with no
	/// result, and 0 returned.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int Refresh(IntPtr L)
	{
		int result;
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			Particle2D particle2D = (Particle2D)LuaInterface.ToLua.CheckObject<Particle2D>(L, 1);
			particle2D.Refresh();
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, null);
		}
		return result;
	}

	/// <summary>
	/// Lua: p:OnFill(verts, uvs, cols). With the target that makes four stack slots, hence
	/// CheckArgsCount(L, 4). Each list is checked against its exact element type before the call.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int OnFill(IntPtr L)
	{
		int result;
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 4);
			Particle2D particle2D = (Particle2D)LuaInterface.ToLua.CheckObject<Particle2D>(L, 1);
			// The three buffers differ only in element type, so passing them in the wrong order
			// fails at the first mismatched CheckObject rather than reaching OnFill.
			BetterList<Vector3> verts = (BetterList<Vector3>)LuaInterface.ToLua.CheckObject<BetterList<Vector3>>(L, 2);
			BetterList<Vector2> uvs = (BetterList<Vector2>)LuaInterface.ToLua.CheckObject<BetterList<Vector2>>(L, 3);
			BetterList<Color> cols = (BetterList<Color>)LuaInterface.ToLua.CheckObject<BetterList<Color>>(L, 4);
			particle2D.OnFill(verts, uvs, cols);
			// Nothing is pushed, so the Lua call yields no values.
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, null);
		}
		return result;
	}

	/// <summary>
	/// Lua: local name = p:GetSpriteNameRandomly(). Only the target is accepted. The string result
	/// is pushed with lua_pushstring, and returning 1 tells Lua one value is waiting.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int GetSpriteNameRandomly(IntPtr L)
	{
		int result;
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			Particle2D particle2D = (Particle2D)LuaInterface.ToLua.CheckObject<Particle2D>(L, 1);
			string spriteNameRandomly = particle2D.GetSpriteNameRandomly();
			LuaInterface.LuaDLL.lua_pushstring(L, spriteNameRandomly);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, null);
		}
		return result;
	}

	/// <summary>
	/// Lua: local c = p:GetColor(rate). Takes the target plus one number. The number arrives as a
	/// Lua double and is narrowed to float before the call.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int GetColor(IntPtr L)
	{
		int result;
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			Particle2D particle2D = (Particle2D)LuaInterface.ToLua.CheckObject<Particle2D>(L, 1);
			// Narrowing rounds to the nearest float. For example, 0.1 becomes 0.1f, whose exact
			// double value is 0.10000000149011612.
			float compareRate = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			Color color = particle2D.GetColor(compareRate);
			// Color is a struct, so the Lua side receives the component values. Editing the
			// returned color in Lua does not change anything inside the particle.
			LuaInterface.ToLua.Push(L, color);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, null);
		}
		return result;
	}

	/// <summary>
	/// Implements __eq. Both operands are fetched with ToObject and cast to UnityEngine.Object, so
	/// == resolves to Unity's overloaded operator, which treats a destroyed object as equal to
	/// null.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int op_Equality(IntPtr L)
	{
		int result;
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			// If either operand is not a UnityEngine.Object, the cast throws InvalidCastException
			// and the catch reports it instead of returning false.
			UnityEngine.Object obj = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 1);
			UnityEngine.Object obj2 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 2);
			bool b = obj == obj2;
			// Pushes one boolean, and returning 1 makes it the result that Lua's == sees.
			LuaInterface.LuaDLL.lua_pushboolean(L, b);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, null);
		}
		return result;
	}

	/// <summary>
	/// Getter shape shared by every get_ callback below. obj is declared before the try so the
	/// catch can pass the target to toluaL_exception together with a message naming the field. If
	/// the exception came from ToObject itself, obj is still null at that point.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_atlas(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			// Unlike the CheckObject calls in the method wrappers, ToObject does no type check
			// here. A wrong type surfaces as InvalidCastException from the cast, and a null target
			// surfaces as NullReferenceException on the field read. Both are handled by the catch.
			obj = LuaInterface.ToLua.ToObject(L, 1);
			UIAtlas atlas = ((Particle2D)obj).atlas;
			// UIAtlas goes through the general Push overload, and returning 1 marks one result.
			LuaInterface.ToLua.Push(L, atlas);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index atlas on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Lua: p.sprites. Pushes the List&lt;string&gt; with PushSealed, using the same static type
	/// that set_sprites checks for. A list read here can therefore be assigned back through the
	/// setter.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_sprites(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			System.Collections.Generic.List<string> sprites = ((Particle2D)obj).sprites;
			LuaInterface.ToLua.PushSealed<System.Collections.Generic.List<string>>(L, sprites);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index sprites on a nil value");
		}
		return result;
	}

	/// <summary>
	/// The bool field becomes a Lua boolean through lua_pushboolean, so Lua sees true or false
	/// rather than 1 or 0.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_worldSpace(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			bool worldSpace = ((Particle2D)obj).worldSpace;
			LuaInterface.LuaDLL.lua_pushboolean(L, worldSpace);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index worldSpace on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Particle2D.Emitter is a nested type pushed with the general Push overload. set_emitter reads
	/// it back with the non-generic CheckObject and typeof(Particle2D.Emitter).
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_emitter(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D.Emitter emitter = ((Particle2D)obj).emitter;
			LuaInterface.ToLua.Push(L, emitter);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index emitter on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Float fields are widened to double for lua_pushnumber. The widening is exact, so Lua sees
	/// precisely the stored float; for example, a stored 0.3f reads back as 0.30000001192092896.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_spwnRate(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float spwnRate = ((Particle2D)obj).spwnRate;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)spwnRate);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index spwnRate on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads looping and pushes one boolean. A target that is nil or of the wrong type ends in the
	/// catch, with the message naming looping.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_looping(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			bool looping = ((Particle2D)obj).looping;
			LuaInterface.LuaDLL.lua_pushboolean(L, looping);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index looping on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Floats that are exactly representable, such as 2.5f, reach Lua unchanged.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_duration(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float duration = ((Particle2D)obj).duration;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)duration);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index duration on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Int fields are widened to long and pushed with lua_pushinteger, so any int from -2147483648
	/// to 2147483647 reaches Lua exactly.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_maxParticles(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			int maxParticles = ((Particle2D)obj).maxParticles;
			LuaInterface.LuaDLL.lua_pushinteger(L, (long)maxParticles);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxParticles on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads playOnce and pushes one boolean, following the shared getter shape.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_playOnce(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			bool playOnce = ((Particle2D)obj).playOnce;
			LuaInterface.LuaDLL.lua_pushboolean(L, playOnce);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index playOnce on a nil value");
		}
		return result;
	}

	/// <summary>
	/// emitterRadius, emitterWidth and emitterHeight are separate float fields with separate
	/// accessors. Reading one does not touch the other two.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_emitterRadius(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float emitterRadius = ((Particle2D)obj).emitterRadius;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)emitterRadius);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index emitterRadius on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads emitterWidth as a float and widens it to a Lua number.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_emitterWidth(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float emitterWidth = ((Particle2D)obj).emitterWidth;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)emitterWidth);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index emitterWidth on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads emitterHeight as a float and widens it to a Lua number.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_emitterHeight(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float emitterHeight = ((Particle2D)obj).emitterHeight;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)emitterHeight);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index emitterHeight on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Returns the lower lifetime bound as a Lua number, independently of maxLifeTime.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_minLifeTime(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float minLifeTime = ((Particle2D)obj).minLifeTime;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)minLifeTime);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index minLifeTime on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Returns the upper lifetime bound as a Lua number, independently of minLifeTime.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_maxLifeTime(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float maxLifeTime = ((Particle2D)obj).maxLifeTime;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)maxLifeTime);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxLifeTime on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Returns minSize as a Lua number. The getter and setter for each bound are separate, so Lua
	/// can read and write minSize and maxSize in either order.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_minSize(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float minSize = ((Particle2D)obj).minSize;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)minSize);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index minSize on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Returns maxSize as a Lua number.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_maxSize(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float maxSize = ((Particle2D)obj).maxSize;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)maxSize);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxSize on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads the useSizeRate flag and pushes one boolean.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_useSizeRate(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			bool useSizeRate = ((Particle2D)obj).useSizeRate;
			LuaInterface.LuaDLL.lua_pushboolean(L, useSizeRate);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useSizeRate on a nil value");
		}
		return result;
	}

	/// <summary>
	/// AnimationCurve is a reference type pushed with PushObject, a different push path from the
	/// Unity object, value-type and list pushes in this class. The same call serves the
	/// acceleration and rotation-rate curves.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_sizeRate(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			AnimationCurve sizeRate = ((Particle2D)obj).sizeRate;
			LuaInterface.ToLua.PushObject(L, sizeRate);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index sizeRate on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads the useVelocity flag and pushes one boolean.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_useVelocity(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			bool useVelocity = ((Particle2D)obj).useVelocity;
			LuaInterface.LuaDLL.lua_pushboolean(L, useVelocity);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useVelocity on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Angles are pushed exactly as stored, with no unit conversion or wrapping in this wrapper.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_minAngle(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float minAngle = ((Particle2D)obj).minAngle;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)minAngle);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index minAngle on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Returns maxAngle as stored; for example, a stored 370 reads back as 370 rather than 10.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_maxAngle(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float maxAngle = ((Particle2D)obj).maxAngle;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)maxAngle);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxAngle on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Returns minPower as a Lua number.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_minPower(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float minPower = ((Particle2D)obj).minPower;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)minPower);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index minPower on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Returns maxPower as a Lua number.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_maxPower(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			float maxPower = ((Particle2D)obj).maxPower;
			LuaInterface.LuaDLL.lua_pushnumber(L, (double)maxPower);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxPower on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads the useAcceleration flag and pushes one boolean.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_useAcceleration(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			bool useAcceleration = ((Particle2D)obj).useAcceleration;
			LuaInterface.LuaDLL.lua_pushboolean(L, useAcceleration);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useAcceleration on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Pushes the acceleration curve object with PushObject, as get_sizeRate does.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_accelerationRate(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			AnimationCurve accelerationRate = ((Particle2D)obj).accelerationRate;
			LuaInterface.ToLua.PushObject(L, accelerationRate);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index accelerationRate on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads the useRotation flag and pushes one boolean.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_useRotation(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			bool useRotation = ((Particle2D)obj).useRotation;
			LuaInterface.LuaDLL.lua_pushboolean(L, useRotation);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useRotation on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Vector3 is a struct, so the local holds a copy of minRotation. Changing the pushed value in
	/// Lua leaves the field unchanged until it is assigned back through set_minRotation.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_minRotation(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Vector3 minRotation = ((Particle2D)obj).minRotation;
			LuaInterface.ToLua.Push(L, minRotation);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index minRotation on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Same as get_minRotation for the upper rotation bound: a copy of the struct is pushed.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_maxRotation(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Vector3 maxRotation = ((Particle2D)obj).maxRotation;
			LuaInterface.ToLua.Push(L, maxRotation);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxRotation on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads the useRotationRate flag and pushes one boolean.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_useRotationRate(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			bool useRotationRate = ((Particle2D)obj).useRotationRate;
			LuaInterface.LuaDLL.lua_pushboolean(L, useRotationRate);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useRotationRate on a nil value");
		}
		return result;
	}

	/// <summary>
	/// There is one curve per axis. This getter reads only the X curve and pushes it with
	/// PushObject.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_rotationRateX(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			AnimationCurve rotationRateX = ((Particle2D)obj).rotationRateX;
			LuaInterface.ToLua.PushObject(L, rotationRateX);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index rotationRateX on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads only the Y-axis rotation-rate curve.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_rotationRateY(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			AnimationCurve rotationRateY = ((Particle2D)obj).rotationRateY;
			LuaInterface.ToLua.PushObject(L, rotationRateY);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index rotationRateY on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads only the Z-axis rotation-rate curve.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_rotationRateZ(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			AnimationCurve rotationRateZ = ((Particle2D)obj).rotationRateZ;
			LuaInterface.ToLua.PushObject(L, rotationRateZ);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index rotationRateZ on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads the useForce flag and pushes one boolean.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_useForce(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			bool useForce = ((Particle2D)obj).useForce;
			LuaInterface.LuaDLL.lua_pushboolean(L, useForce);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useForce on a nil value");
		}
		return result;
	}

	/// <summary>
	/// force is a Vector2 struct, so a copy is pushed. Edits made in Lua take effect only through
	/// set_force.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_force(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Vector2 force = ((Particle2D)obj).force;
			LuaInterface.ToLua.Push(L, force);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index force on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads the useAnimatedColor flag and pushes one boolean.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_useAnimatedColor(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			bool useAnimatedColor = ((Particle2D)obj).useAnimatedColor;
			LuaInterface.LuaDLL.lua_pushboolean(L, useAnimatedColor);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useAnimatedColor on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Pushes the List&lt;Color&gt; with PushSealed typed as that exact list type, which is the
	/// type set_colors checks against.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_colors(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			System.Collections.Generic.List<Color> colors = ((Particle2D)obj).colors;
			LuaInterface.ToLua.PushSealed<System.Collections.Generic.List<Color>>(L, colors);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index colors on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Returns the int index widened to long, as get_maxParticles does.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_curParticleIndex(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			int curParticleIndex = ((Particle2D)obj).curParticleIndex;
			LuaInterface.LuaDLL.lua_pushinteger(L, (long)curParticleIndex);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index curParticleIndex on a nil value");
		}
		return result;
	}

	/// <summary>
	/// The only getter without a matching setter, because Register bound material with a null
	/// setter. Material goes through the general Push overload.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int get_material(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Material material = ((Particle2D)obj).material;
			LuaInterface.ToLua.Push(L, material);
			result = 1;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index material on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Setter shape shared by every set_ callback below. The target comes from ToObject without a
	/// type check. The new value is read from index 2 with a type-specific check or conversion. The
	/// callback returns 0 because nothing is pushed. No CheckArgsCount call is made in any setter.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_atlas(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			// The target is cast before index 2 is read, so a wrong target type fails first and
			// the new value is never examined.
			Particle2D particle2D = (Particle2D)obj;
			// CheckObject<UIAtlas> rejects a value of another type before the assignment, so atlas
			// keeps its old value when a write fails.
			UIAtlas atlas = (UIAtlas)LuaInterface.ToLua.CheckObject<UIAtlas>(L, 2);
			particle2D.atlas = atlas;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index atlas on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Uses the non-generic CheckObject with typeof(List&lt;string&gt;), mirroring the PushSealed
	/// type in get_sprites. A failed check leaves sprites as it was.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_sprites(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			System.Collections.Generic.List<string> sprites = (System.Collections.Generic.List<string>)LuaInterface.ToLua.CheckObject(L, 2, typeof(System.Collections.Generic.List<string>));
			particle2D.sprites = sprites;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index sprites on a nil value");
		}
		return result;
	}

	/// <summary>
	/// The new flag is read with luaL_checkboolean at index 2 and stored as is.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_worldSpace(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			bool worldSpace = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			particle2D.worldSpace = worldSpace;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index worldSpace on a nil value");
		}
		return result;
	}

	/// <summary>
	/// The value at index 2 is checked against typeof(Particle2D.Emitter) and then cast. If the
	/// check throws, emitter keeps its previous value.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_emitter(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			Particle2D.Emitter emitter = (Particle2D.Emitter)LuaInterface.ToLua.CheckObject(L, 2, typeof(Particle2D.Emitter));
			particle2D.emitter = emitter;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index emitter on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Lua numbers are doubles narrowed to float here. For example, writing 1e40 exceeds the float
	/// range and stores positive infinity.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_spwnRate(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float spwnRate = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.spwnRate = spwnRate;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index spwnRate on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the boolean at index 2 into looping.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_looping(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			bool looping = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			particle2D.looping = looping;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index looping on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Narrowing rounds to the nearest float. Writing 0.1 stores 0.1f, and get_duration then
	/// returns 0.10000000149011612.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_duration(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float duration = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.duration = duration;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index duration on a nil value");
		}
		return result;
	}

	/// <summary>
	/// The int cast truncates toward zero: 10.9 stores 10 and -0.5 stores 0. Doubles beyond the int
	/// range have no defined result under an unchecked cast, so only whole numbers within that
	/// range are meaningful.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_maxParticles(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			int maxParticles = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.maxParticles = maxParticles;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxParticles on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the boolean at index 2 into playOnce.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_playOnce(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			bool playOnce = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			particle2D.playOnce = playOnce;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index playOnce on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Narrows the number at index 2 to float and stores it as emitterRadius.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_emitterRadius(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float emitterRadius = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.emitterRadius = emitterRadius;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index emitterRadius on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Narrows the number at index 2 to float and stores it as emitterWidth. The radius and height
	/// are unaffected.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_emitterWidth(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float emitterWidth = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.emitterWidth = emitterWidth;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index emitterWidth on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Narrows the number at index 2 to float and stores it as emitterHeight.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_emitterHeight(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float emitterHeight = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.emitterHeight = emitterHeight;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index emitterHeight on a nil value");
		}
		return result;
	}

	/// <summary>
	/// The lifetime bounds are written independently, and this wrapper enforces no ordering between
	/// minLifeTime and maxLifeTime.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_minLifeTime(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float minLifeTime = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.minLifeTime = minLifeTime;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index minLifeTime on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the narrowed upper lifetime bound. No comparison with minLifeTime is made here.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_maxLifeTime(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float maxLifeTime = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.maxLifeTime = maxLifeTime;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxLifeTime on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the narrowed lower size bound.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_minSize(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float minSize = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.minSize = minSize;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index minSize on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the narrowed upper size bound.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_maxSize(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float maxSize = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.maxSize = maxSize;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxSize on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the boolean at index 2 into useSizeRate.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_useSizeRate(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			bool useSizeRate = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			particle2D.useSizeRate = useSizeRate;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useSizeRate on a nil value");
		}
		return result;
	}

	/// <summary>
	/// CheckObject&lt;AnimationCurve&gt; validates index 2 before the curve replaces sizeRate. The
	/// same check guards the acceleration and rotation-rate curve setters.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_sizeRate(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			AnimationCurve sizeRate = (AnimationCurve)LuaInterface.ToLua.CheckObject<AnimationCurve>(L, 2);
			particle2D.sizeRate = sizeRate;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index sizeRate on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the boolean at index 2 into useVelocity.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_useVelocity(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			bool useVelocity = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			particle2D.useVelocity = useVelocity;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useVelocity on a nil value");
		}
		return result;
	}

	/// <summary>
	/// The angle is stored as given after float narrowing. Writing 370 stores 370.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_minAngle(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float minAngle = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.minAngle = minAngle;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index minAngle on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the narrowed maxAngle value with no wrapping or clamping.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_maxAngle(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float maxAngle = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.maxAngle = maxAngle;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxAngle on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the narrowed minPower value.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_minPower(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float minPower = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.minPower = minPower;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index minPower on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the narrowed maxPower value.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_maxPower(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			float maxPower = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.maxPower = maxPower;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxPower on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the boolean at index 2 into useAcceleration.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_useAcceleration(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			bool useAcceleration = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			particle2D.useAcceleration = useAcceleration;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useAcceleration on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Replaces accelerationRate with the curve checked at index 2.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_accelerationRate(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			AnimationCurve accelerationRate = (AnimationCurve)LuaInterface.ToLua.CheckObject<AnimationCurve>(L, 2);
			particle2D.accelerationRate = accelerationRate;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index accelerationRate on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the boolean at index 2 into useRotation.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_useRotation(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			bool useRotation = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			particle2D.useRotation = useRotation;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useRotation on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads index 2 with ToVector3 rather than a Check call, unlike the curve setters. Because
	/// Vector3 is a struct, the field receives its own copy of the values read.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_minRotation(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			Vector3 minRotation = LuaInterface.ToLua.ToVector3(L, 2);
			particle2D.minRotation = minRotation;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index minRotation on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Converts index 2 with ToVector3 and stores the copy as maxRotation.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_maxRotation(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			Vector3 maxRotation = LuaInterface.ToLua.ToVector3(L, 2);
			particle2D.maxRotation = maxRotation;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index maxRotation on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the boolean at index 2 into useRotationRate.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_useRotationRate(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			bool useRotationRate = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			particle2D.useRotationRate = useRotationRate;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useRotationRate on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Replaces only the X-axis curve; the Y and Z curves keep their current values.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_rotationRateX(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			AnimationCurve rotationRateX = (AnimationCurve)LuaInterface.ToLua.CheckObject<AnimationCurve>(L, 2);
			particle2D.rotationRateX = rotationRateX;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index rotationRateX on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Replaces only the Y-axis curve after the CheckObject&lt;AnimationCurve&gt; check.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_rotationRateY(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			AnimationCurve rotationRateY = (AnimationCurve)LuaInterface.ToLua.CheckObject<AnimationCurve>(L, 2);
			particle2D.rotationRateY = rotationRateY;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index rotationRateY on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Replaces only the Z-axis curve after the same check.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_rotationRateZ(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			AnimationCurve rotationRateZ = (AnimationCurve)LuaInterface.ToLua.CheckObject<AnimationCurve>(L, 2);
			particle2D.rotationRateZ = rotationRateZ;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index rotationRateZ on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the boolean at index 2 into useForce.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_useForce(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			bool useForce = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			particle2D.useForce = useForce;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useForce on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Reads index 2 with ToVector2 and stores the resulting struct copy as force.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_force(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			Vector2 force = LuaInterface.ToLua.ToVector2(L, 2);
			particle2D.force = force;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index force on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Stores the boolean at index 2 into useAnimatedColor.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_useAnimatedColor(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			bool useAnimatedColor = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			particle2D.useAnimatedColor = useAnimatedColor;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index useAnimatedColor on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Checks index 2 against typeof(List&lt;Color&gt;), the type get_colors pushes, and stores the
	/// checked list as colors.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_colors(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			System.Collections.Generic.List<Color> colors = (System.Collections.Generic.List<Color>)LuaInterface.ToLua.CheckObject(L, 2, typeof(System.Collections.Generic.List<Color>));
			particle2D.colors = colors;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index colors on a nil value");
		}
		return result;
	}

	/// <summary>
	/// Truncates toward zero like set_maxParticles, so writing 3.7 stores index 3 and writing -1.2
	/// stores -1.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	private static int set_curParticleIndex(IntPtr L)
	{
		object obj = null;
		int result;
		try
		{
			obj = LuaInterface.ToLua.ToObject(L, 1);
			Particle2D particle2D = (Particle2D)obj;
			int curParticleIndex = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			particle2D.curParticleIndex = curParticleIndex;
			result = 0;
		}
		catch (Exception e)
		{
			result = LuaInterface.LuaDLL.toluaL_exception(L, e, obj, "attempt to index curParticleIndex on a nil value");
		}
		return result;
	}
}
