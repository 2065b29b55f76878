/*
 * Declares the protobuf-net contracts for the account records. player_t maps 81 numbered fields of
 * the signed-in player; role_t, acc_t, battle_his_t, post_t and post_new_t declare none. Each
 * class implements IExtensible, so fields it does not declare are kept in a private extension
 * object and written back when the object is serialized again. protobuf-net reads and writes the
 * public fields by their ProtoMember tags; the names only label them in the schema.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

// The game's account records (landaren), as the protocol.game messages carry them. player_t holds
// exactly the fields landaren_player_tWrap binds, numbered in that order; the other records carry
// no field that the client reads.
namespace landaren
{
	/// <summary>
	/// The contract name sets the message's schema name. Which values are read and written comes
	/// only from the ProtoMember attributes below.
	/// </summary>
	[Serializable, ProtoContract(Name = @"player_t")]
	public class player_t : IExtensible
	{
		/// <summary>
		/// protobuf-net keeps here, through GetExtensionObject, the fields it cannot match to a
		/// member. They are therefore written back when this object is serialized again.
		/// </summary>
		private IExtension extensionObject;
		/// <summary>
		/// Tag numbers, not field names or declaration order, identify each value on the wire, and
		/// they must match the peer's schema. Renumbering a member makes older data land in the
		/// wrong field or in extensionObject. TwosComplement is a plain varint: guid 300 takes two
		/// bytes (0xAC 0x02), and tags 1 to 15 need a one-byte key while 16 and up need two.
		/// </summary>
		[ProtoMember(1, Name = @"guid", DataFormat = DataFormat.TwosComplement)]
		public ulong guid;
		[ProtoMember(2, Name = @"serverid", DataFormat = DataFormat.TwosComplement)]
		public int serverid;
		/// <summary>
		/// Strings use DataFormat.Default, a length-prefixed UTF-8 value. A string absent from the
		/// data leaves the field null, so readers of name must allow for null.
		/// </summary>
		[ProtoMember(3, Name = @"name", DataFormat = DataFormat.Default)]
		public string name;
		[ProtoMember(4, Name = @"region_id", DataFormat = DataFormat.TwosComplement)]
		public int region_id;
		[ProtoMember(5, Name = @"infomation", DataFormat = DataFormat.Default)]
		public string infomation;
		/// <summary>
		/// A negative int in TwosComplement is sign-extended to 64 bits, so a value such as -1
		/// takes ten bytes on the wire.
		/// </summary>
		[ProtoMember(6, Name = @"sex", DataFormat = DataFormat.TwosComplement)]
		public int sex;
		/// <summary>
		/// The time fields are ulong varints and cannot carry a value below 0.
		/// </summary>
		[ProtoMember(7, Name = @"birth_time", DataFormat = DataFormat.TwosComplement)]
		public ulong birth_time;
		[ProtoMember(8, Name = @"last_daily_time", DataFormat = DataFormat.TwosComplement)]
		public ulong last_daily_time;
		[ProtoMember(9, Name = @"last_week_time", DataFormat = DataFormat.TwosComplement)]
		public ulong last_week_time;
		[ProtoMember(10, Name = @"last_month_time", DataFormat = DataFormat.TwosComplement)]
		public ulong last_month_time;
		[ProtoMember(11, Name = @"last_login_time", DataFormat = DataFormat.TwosComplement)]
		public ulong last_login_time;
		[ProtoMember(12, Name = @"last_check_time", DataFormat = DataFormat.TwosComplement)]
		public ulong last_check_time;
		[ProtoMember(13, Name = @"is_guide", DataFormat = DataFormat.TwosComplement)]
		public int is_guide;
		/// <summary>
		/// An absent scalar decodes as 0, and a sent 0 decodes the same way. A counter such as gold
		/// therefore cannot tell "missing" from zero.
		/// </summary>
		[ProtoMember(14, Name = @"gold", DataFormat = DataFormat.TwosComplement)]
		public int gold;
		[ProtoMember(15, Name = @"jewel", DataFormat = DataFormat.TwosComplement)]
		public int jewel;
		[ProtoMember(16, Name = @"level", DataFormat = DataFormat.TwosComplement)]
		public int level;
		[ProtoMember(17, Name = @"exp", DataFormat = DataFormat.TwosComplement)]
		public int exp;
		[ProtoMember(18, Name = @"cup", DataFormat = DataFormat.TwosComplement)]
		public int cup;
		[ProtoMember(19, Name = @"snow", DataFormat = DataFormat.TwosComplement)]
		public int snow;
		[ProtoMember(20, Name = @"battle_gold", DataFormat = DataFormat.TwosComplement)]
		public int battle_gold;
		[ProtoMember(21, Name = @"max_cup", DataFormat = DataFormat.TwosComplement)]
		public int max_cup;
		[ProtoMember(22, Name = @"max_score", DataFormat = DataFormat.TwosComplement)]
		public int max_score;
		[ProtoMember(23, Name = @"max_sha", DataFormat = DataFormat.TwosComplement)]
		public int max_sha;
		[ProtoMember(24, Name = @"max_lsha", DataFormat = DataFormat.TwosComplement)]
		public int max_lsha;
		[ProtoMember(25, Name = @"box_zd_num", DataFormat = DataFormat.TwosComplement)]
		public int box_zd_num;
		[ProtoMember(26, Name = @"box_zd_opened", DataFormat = DataFormat.TwosComplement)]
		public int box_zd_opened;
		/// <summary>
		/// Repeated fields are lists created at construction. A message with no entries gives an
		/// empty list rather than null, and decoding appends to the existing list. IsPacked is not
		/// set, so each element carries its own key: three box ids are three tag-27 entries.
		/// </summary>
		[ProtoMember(27, Name = @"box_ids", DataFormat = DataFormat.TwosComplement)]
		public List<int> box_ids = new List<int>();
		[ProtoMember(28, Name = @"box_open_slot", DataFormat = DataFormat.TwosComplement)]
		public int box_open_slot;
		[ProtoMember(29, Name = @"box_open_time", DataFormat = DataFormat.TwosComplement)]
		public ulong box_open_time;
		[ProtoMember(30, Name = @"sign_time", DataFormat = DataFormat.TwosComplement)]
		public ulong sign_time;
		[ProtoMember(31, Name = @"sign_index", DataFormat = DataFormat.TwosComplement)]
		public int sign_index;
		[ProtoMember(32, Name = @"sign_finish", DataFormat = DataFormat.TwosComplement)]
		public int sign_finish;
		[ProtoMember(33, Name = @"role_guid", DataFormat = DataFormat.TwosComplement)]
		public List<ulong> role_guid = new List<ulong>();
		[ProtoMember(34, Name = @"role_on", DataFormat = DataFormat.TwosComplement)]
		public ulong role_on;
		/// <summary>
		/// item_id and item_num are separate repeated fields, as are the achieve_, task_ and daily_
		/// lists. Nothing in this class keeps their lengths equal, so code that pairs them by index
		/// must check both counts.
		/// </summary>
		[ProtoMember(35, Name = @"item_id", DataFormat = DataFormat.TwosComplement)]
		public List<int> item_id = new List<int>();
		[ProtoMember(36, Name = @"item_num", DataFormat = DataFormat.TwosComplement)]
		public List<int> item_num = new List<int>();
		[ProtoMember(37, Name = @"avatar", DataFormat = DataFormat.TwosComplement)]
		public List<int> avatar = new List<int>();
		[ProtoMember(38, Name = @"avatar_on", DataFormat = DataFormat.TwosComplement)]
		public int avatar_on;
		[ProtoMember(39, Name = @"battle_his_guids", DataFormat = DataFormat.TwosComplement)]
		public List<ulong> battle_his_guids = new List<ulong>();
		[ProtoMember(40, Name = @"post_guids", DataFormat = DataFormat.TwosComplement)]
		public List<ulong> post_guids = new List<ulong>();
		[ProtoMember(41, Name = @"achieve_id", DataFormat = DataFormat.TwosComplement)]
		public List<int> achieve_id = new List<int>();
		[ProtoMember(42, Name = @"achieve_num", DataFormat = DataFormat.TwosComplement)]
		public List<int> achieve_num = new List<int>();
		[ProtoMember(43, Name = @"achieve_reward", DataFormat = DataFormat.TwosComplement)]
		public List<int> achieve_reward = new List<int>();
		[ProtoMember(44, Name = @"achieve_time", DataFormat = DataFormat.TwosComplement)]
		public List<ulong> achieve_time = new List<ulong>();
		[ProtoMember(45, Name = @"achieve_point", DataFormat = DataFormat.TwosComplement)]
		public int achieve_point;
		[ProtoMember(46, Name = @"achieve_index", DataFormat = DataFormat.TwosComplement)]
		public int achieve_index;
		[ProtoMember(47, Name = @"toukuang", DataFormat = DataFormat.TwosComplement)]
		public List<int> toukuang = new List<int>();
		[ProtoMember(48, Name = @"toukuang_time", DataFormat = DataFormat.TwosComplement)]
		public List<ulong> toukuang_time = new List<ulong>();
		[ProtoMember(49, Name = @"toukuang_on", DataFormat = DataFormat.TwosComplement)]
		public int toukuang_on;
		[ProtoMember(50, Name = @"task_id", DataFormat = DataFormat.TwosComplement)]
		public List<int> task_id = new List<int>();
		[ProtoMember(51, Name = @"task_num", DataFormat = DataFormat.TwosComplement)]
		public List<int> task_num = new List<int>();
		[ProtoMember(52, Name = @"task_reward", DataFormat = DataFormat.TwosComplement)]
		public List<int> task_reward = new List<int>();
		[ProtoMember(53, Name = @"fashion_id", DataFormat = DataFormat.TwosComplement)]
		public List<int> fashion_id = new List<int>();
		[ProtoMember(54, Name = @"fashion_on", DataFormat = DataFormat.TwosComplement)]
		public List<int> fashion_on = new List<int>();
		[ProtoMember(55, Name = @"daily_id", DataFormat = DataFormat.TwosComplement)]
		public List<int> daily_id = new List<int>();
		[ProtoMember(56, Name = @"daily_num", DataFormat = DataFormat.TwosComplement)]
		public List<int> daily_num = new List<int>();
		[ProtoMember(57, Name = @"daily_reward", DataFormat = DataFormat.TwosComplement)]
		public List<int> daily_reward = new List<int>();
		[ProtoMember(58, Name = @"daily_point", DataFormat = DataFormat.TwosComplement)]
		public int daily_point;
		[ProtoMember(59, Name = @"daily_get_id", DataFormat = DataFormat.TwosComplement)]
		public List<int> daily_get_id = new List<int>();
		[ProtoMember(60, Name = @"level_reward", DataFormat = DataFormat.TwosComplement)]
		public List<int> level_reward = new List<int>();
		[ProtoMember(61, Name = @"social_golds", DataFormat = DataFormat.TwosComplement)]
		public List<ulong> social_golds = new List<ulong>();
		[ProtoMember(62, Name = @"total_recharge", DataFormat = DataFormat.TwosComplement)]
		public int total_recharge;
		[ProtoMember(63, Name = @"total_spend", DataFormat = DataFormat.TwosComplement)]
		public int total_spend;
		[ProtoMember(64, Name = @"change_name_num", DataFormat = DataFormat.TwosComplement)]
		public int change_name_num;
		[ProtoMember(65, Name = @"fenxiang_num", DataFormat = DataFormat.TwosComplement)]
		public int fenxiang_num;
		[ProtoMember(66, Name = @"fenxiang_total_num", DataFormat = DataFormat.TwosComplement)]
		public int fenxiang_total_num;
		[ProtoMember(67, Name = @"fenxiang_state", DataFormat = DataFormat.TwosComplement)]
		public int fenxiang_state;
		[ProtoMember(68, Name = @"libao_nums", DataFormat = DataFormat.TwosComplement)]
		public List<int> libao_nums = new List<int>();
		[ProtoMember(69, Name = @"battle_num", DataFormat = DataFormat.TwosComplement)]
		public int battle_num;
		[ProtoMember(70, Name = @"offline_battle_time", DataFormat = DataFormat.TwosComplement)]
		public ulong offline_battle_time;
		[ProtoMember(71, Name = @"first_recharge", DataFormat = DataFormat.TwosComplement)]
		public int first_recharge;
		[ProtoMember(72, Name = @"yue_time", DataFormat = DataFormat.TwosComplement)]
		public ulong yue_time;
		[ProtoMember(73, Name = @"yue_reward", DataFormat = DataFormat.TwosComplement)]
		public int yue_reward;
		[ProtoMember(74, Name = @"yue_first", DataFormat = DataFormat.TwosComplement)]
		public int yue_first;
		[ProtoMember(75, Name = @"nian_time", DataFormat = DataFormat.TwosComplement)]
		public ulong nian_time;
		[ProtoMember(76, Name = @"nian_reward", DataFormat = DataFormat.TwosComplement)]
		public int nian_reward;
		[ProtoMember(77, Name = @"nian_first", DataFormat = DataFormat.TwosComplement)]
		public int nian_first;
		[ProtoMember(78, Name = @"duobao_items", DataFormat = DataFormat.TwosComplement)]
		public List<int> duobao_items = new List<int>();
		[ProtoMember(79, Name = @"duobao_num", DataFormat = DataFormat.TwosComplement)]
		public int duobao_num;
		[ProtoMember(80, Name = @"advertisement_num", DataFormat = DataFormat.TwosComplement)]
		public int advertisement_num;
		/// <summary>
		/// A new member needs a tag the peer's schema agrees on. A number the other side does not
		/// know is kept there as extension data, not read.
		/// </summary>
		[ProtoMember(81, Name = @"advertisement_time", DataFormat = DataFormat.TwosComplement)]
		public ulong advertisement_time;

		/// <summary>
		/// Explicit IExtensible implementation that protobuf-net calls to store or read unknown
		/// fields. Extensible.GetExtensionObject creates the store when createIfMissing is true.
		/// Otherwise it returns the current store, which is null until an unknown field has been
		/// met.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}

	/// <summary>
	/// role_t declares no members, so every field of a role_t message is unknown to it and kept
	/// whole in extensionObject. It re-serializes unchanged, but none of its content is readable as
	/// a field here.
	/// </summary>
	[Serializable, ProtoContract(Name = @"role_t")]
	public class role_t : IExtensible
	{
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}

	/// <summary>
	/// Like role_t: no members, so all its content is kept only as extension data.
	/// </summary>
	[Serializable, ProtoContract(Name = @"acc_t")]
	public class acc_t : IExtensible
	{
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}

	/// <summary>
	/// Like role_t: no members, so all its content is kept only as extension data.
	/// </summary>
	[Serializable, ProtoContract(Name = @"battle_his_t")]
	public class battle_his_t : IExtensible
	{
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}

	/// <summary>
	/// Like role_t: no members, so all its content is kept only as extension data.
	/// </summary>
	[Serializable, ProtoContract(Name = @"post_t")]
	public class post_t : IExtensible
	{
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}

	/// <summary>
	/// Like role_t: no members, so all its content is kept only as extension data.
	/// </summary>
	[Serializable, ProtoContract(Name = @"post_new_t")]
	public class post_new_t : IExtensible
	{
		private IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}
	}
}
