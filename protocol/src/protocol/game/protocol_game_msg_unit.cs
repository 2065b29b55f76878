#pragma warning disable 1591, 0612
#region Designer generated code

using scg = global::System.Collections.Generic;
namespace protocol.game {

  #region Messages
  /// <summary>
  /// Shared per-unit state. It is sent as a message of its own and also nested inside the boss,
  /// monster and player messages, so changing a tag here changes all four encodings. Only guid is
  /// required; every other scalar is optional and omitted while it holds 0 or false. Tags 1-15 get
  /// a one-byte field key and higher tags a two-byte key; for example, tag 200 gives the key
  /// 200&lt;&lt;3 = 1600, which needs two varint bytes.
  /// </summary>
  [global::System.Serializable]
  [global::ProtoBuf.ProtoContract(Name = "msg_battle_unit")]
  public class msg_battle_unit : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Starts at 0, which matches role_id's DefaultValue, so an unset role_id is never written and
    /// reads back as 0.
    /// </summary>
    private int _role_id;
    /// <summary>
    /// Holds any fields whose tags this contract does not declare. It is created lazily through
    /// GetExtensionObject, so a message read from a peer with more fields still carries those
    /// fields when it is written again.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// The repeated members are readonly and have no setters, so protobuf-net adds decoded elements
    /// to these existing lists, and callers must Clear or Add rather than replace them. An empty
    /// list writes nothing for its tag, and deserializing into an instance that already has
    /// elements appends to them.
    /// </summary>
    private readonly scg::List<int> _save_re_id = new scg::List<int>();
    private readonly scg::List<int> _save_re_zhen = new scg::List<int>();
    private readonly scg::List<int> _bhit_tids = new scg::List<int>();
    private readonly scg::List<int> _buffs = new scg::List<int>();
    private readonly scg::List<int> _buffs_time = new scg::List<int>();

    /// <summary>
    /// protobuf-net calls this constructor before filling members, so each field starts at its
    /// initializer and every list is empty rather than null.
    /// </summary>
    public msg_battle_unit() {
    }

    /// <summary>
    /// 基本信息
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = "guid", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public ulong guid { get; set; }

    /// <summary>
    /// 角色id
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "role_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int role_id { get { return _role_id; } set { _role_id = value; } }

    // 坐标与朝向
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = "x", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int x { get; set; }

    /// <summary>
    /// Encoded like x: TwosComplement is a plain varint, so 300 takes two bytes (0xAC 0x02) after a
    /// one-byte key. Any negative value, such as -1, takes ten bytes because it is sign-extended to
    /// 64 bits.
    /// </summary>
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = "y", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int y { get; set; }

    /// <summary>
    /// r and r_py use tags 12 and 13, which are still inside the one-byte key range.
    /// </summary>
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = "r", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int r { get; set; }

    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name = "r_py", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int r_py { get; set; }

    /// <summary>
    /// Written as a varint 0 or 1. Because the DefaultValue is false, only true reaches the stream,
    /// and a missing tag 14 reads back as false.
    /// </summary>
    [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name = "is_move", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(false)]
    public bool is_move { get; set; }

    /// <summary>
    /// From tag 16 on, each field key needs two bytes; for example, re_tid's key is 16&lt;&lt;3 =
    /// 128, which no longer fits in seven bits.
    /// </summary>
    [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name = "re_tid", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int re_tid { get; set; }

    [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name = "re_state", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int re_state { get; set; }

    [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name = "re_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int re_id { get; set; }

    [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name = "re_level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int re_level { get; set; }

    [global::ProtoBuf.ProtoMember(19, IsRequired = false, Name = "re_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int re_time { get; set; }

    /// <summary>
    /// re_x, re_y and re_r are separate from x, y and r, so both sets travel together. As with x, a
    /// negative value costs ten bytes.
    /// </summary>
    [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name = "re_x", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int re_x { get; set; }

    [global::ProtoBuf.ProtoMember(21, IsRequired = false, Name = "re_y", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int re_y { get; set; }

    [global::ProtoBuf.ProtoMember(22, IsRequired = false, Name = "re_r", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int re_r { get; set; }

    /// <summary>
    /// Written without packing, so each element carries its own key: three ids cost three two-byte
    /// keys plus three varints.
    /// </summary>
    [global::ProtoBuf.ProtoMember(23, Name = "save_re_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> save_re_id { get { return _save_re_id; } }

    /// <summary>
    /// Nothing in this class keeps the lengths of save_re_zhen and save_re_id equal.
    /// </summary>
    [global::ProtoBuf.ProtoMember(24, Name = "save_re_zhen", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> save_re_zhen { get { return _save_re_zhen; } }

    /// <summary>
    /// Only true is written. The jf_* ints that follow are independent optional values, and the
    /// class does not tie their presence to is_jf.
    /// </summary>
    [global::ProtoBuf.ProtoMember(25, IsRequired = false, Name = "is_jf", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(false)]
    public bool is_jf { get; set; }

    [global::ProtoBuf.ProtoMember(26, IsRequired = false, Name = "jf_sx", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int jf_sx { get; set; }

    [global::ProtoBuf.ProtoMember(27, IsRequired = false, Name = "jf_sy", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int jf_sy { get; set; }

    [global::ProtoBuf.ProtoMember(28, IsRequired = false, Name = "jf_xx", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int jf_xx { get; set; }

    [global::ProtoBuf.ProtoMember(29, IsRequired = false, Name = "jf_yy", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int jf_yy { get; set; }

    /// <summary>
    /// Like the other jf_* members, a 0 here is not written and is indistinguishable on the wire
    /// from an unset value.
    /// </summary>
    [global::ProtoBuf.ProtoMember(30, IsRequired = false, Name = "jf_speed", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int jf_speed { get; set; }

    [global::ProtoBuf.ProtoMember(31, IsRequired = false, Name = "jf_r", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int jf_r { get; set; }

    /// <summary>
    /// Repeated and unpacked, so each element pays the two-byte key for tag 32; an empty list adds
    /// nothing.
    /// </summary>
    [global::ProtoBuf.ProtoMember(32, Name = "bhit_tids", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> bhit_tids { get { return _bhit_tids; } }

    [global::ProtoBuf.ProtoMember(33, IsRequired = false, Name = "death_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int death_time { get; set; }

    [global::ProtoBuf.ProtoMember(34, IsRequired = false, Name = "rtime", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int rtime { get; set; }

    [global::ProtoBuf.ProtoMember(35, IsRequired = false, Name = "attackr", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int attackr { get; set; }

    /// <summary>
    /// An hp of 0 equals the DefaultValue and is not written, so a reader cannot tell it apart from
    /// an hp that was never set.
    /// </summary>
    [global::ProtoBuf.ProtoMember(36, IsRequired = false, Name = "hp", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int hp { get; set; }

    // buff
    [global::ProtoBuf.ProtoMember(37, Name = "buffs", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> buffs { get { return _buffs; } }

    /// <summary>
    /// Separate from buffs; nothing in this class keeps the two counts equal, so code that indexes
    /// one by the other has to check both lengths.
    /// </summary>
    [global::ProtoBuf.ProtoMember(38, Name = "buffs_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> buffs_time { get { return _buffs_time; } }

    //---AI---
    [global::ProtoBuf.ProtoMember(200, IsRequired = false, Name = "is_ai", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int is_ai { get; set; }

    /// <summary>
    /// Tags 200-205 all need two-byte keys. is_ai is an int, not a bool, so any nonzero value is
    /// written and 0 is omitted.
    /// </summary>
    [global::ProtoBuf.ProtoMember(201, IsRequired = false, Name = "eyeRange", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int eyeRange { get; set; }

    [global::ProtoBuf.ProtoMember(202, IsRequired = false, Name = "ai_state", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int ai_state { get; set; }

    [global::ProtoBuf.ProtoMember(203, IsRequired = false, Name = "nextPoint_x", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int nextPoint_x { get; set; }

    [global::ProtoBuf.ProtoMember(204, IsRequired = false, Name = "nextPoint_y", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int nextPoint_y { get; set; }

    [global::ProtoBuf.ProtoMember(205, IsRequired = false, Name = "totalZhen", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int totalZhen { get; set; }

    /// <summary>
    /// protobuf-net calls this explicit IExtensible implementation while reading and writing. With
    /// createIfMissing false it returns the current slot, which may be null; with true it creates
    /// an extension object and stores it in extensionObject through the ref argument.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) {
      return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
  }

  /// <summary>
  /// Embeds the shared unit record under tag 1 as a length-prefixed nested message rather than
  /// flattening its fields, then adds its own fields at tags 2-4.
  /// </summary>
  [global::System.Serializable]
  [global::ProtoBuf.ProtoContract(Name = "msg_battle_boss")]
  public class msg_battle_boss : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Starts null and nothing here creates it, so callers assign a unit before serializing,
    /// because tag 1 is required.
    /// </summary>
    private msg_battle_unit _unit;
    private int _attack_state;
    private int _attackZhen;
    private int _boss_birth_time;
    private global::ProtoBuf.IExtension extensionObject;

    public msg_battle_boss() {
    }

    /// <summary>
    /// DataFormat.Default on a message-typed member encodes it as a length-delimited sub-message.
    /// On reading, protobuf-net fills _unit, creating a msg_battle_unit when it is null and merging
    /// into the existing one otherwise.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = "unit", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public msg_battle_unit unit { get { return _unit; } set { _unit = value; } }

    /// <summary>
    /// attack_state and attackZhen use tags 2 and 3 here, while msg_battle_player carries the same
    /// names at tags 100 and 101, so code copying between the two must go by property, not by tag.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "attack_state", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int attack_state { get { return _attack_state; } set { _attack_state = value; } }

    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "attackZhen", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int attackZhen { get { return _attackZhen; } set { _attackZhen = value; } }

    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = "boss_birth_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int boss_birth_time { get { return _boss_birth_time; } set { _boss_birth_time = value; } }

    /// <summary>
    /// Same extension hook as in msg_battle_unit. The boss keeps its own slot, apart from the
    /// nested unit's slot, so unknown tags stay at the level where they were read.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) {
      return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
  }

  /// <summary>
  /// Embeds the shared unit at tag 1 and adds a birth position and attack_guid at tags 2-4.
  /// </summary>
  [global::System.Serializable]
  [global::ProtoBuf.ProtoContract(Name = "msg_battle_monster")]
  public class msg_battle_monster : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Starts null, as in the boss message; tag 1 is required, so a unit must be assigned before
    /// writing.
    /// </summary>
    private msg_battle_unit _unit;
    private int _birth_x;
    private int _birth_y;
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Initialized to "", so the getter returns "" rather than null when tag 4 is absent, unless a
    /// caller sets null.
    /// </summary>
    private string _attack_guid = "";

    public msg_battle_monster() {
    }

    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = "unit", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public msg_battle_unit unit { get { return _unit; } set { _unit = value; } }

    /// <summary>
    /// birth_x and birth_y are separate from the nested unit's x and y at tags 10 and 11, so both
    /// positions travel.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "birth_x", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int birth_x { get { return _birth_x; } set { _birth_x = value; } }

    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "birth_y", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int birth_y { get { return _birth_y; } set { _birth_y = value; } }

    /// <summary>
    /// Strings are written as length-prefixed UTF-8. "" matches the DefaultValue and is left out,
    /// and protobuf-net also skips a null string, so either one reads back as "".
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = "attack_guid", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute("")]
    public string attack_guid { get { return _attack_guid; } set { _attack_guid = value; } }

    /// <summary>
    /// Extension slot for the monster message, kept apart from the slot of its nested unit.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) {
      return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
  }

  /// <summary>
  /// Embeds the shared unit at tag 1 and adds player fields at tags 2-57 and 100-104. Numbering has
  /// gaps (11, 17-29, 42-49, 58-99), and any incoming tag outside the declared set goes to the
  /// extension slot rather than to a member.
  /// </summary>
  [global::System.Serializable]
  [global::ProtoBuf.ProtoContract(Name = "msg_battle_player")]
  public class msg_battle_player : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Starts null, like the other wrappers, and must be assigned before writing because tag 1 is
    /// required.
    /// </summary>
    private msg_battle_unit _unit;
    private int _sex;
    private int _role_level;
    private int _camp;
    private int _avatar;
    private int _cup;
    private int _toukuang;
    private int _region_id;
    private int _name_color;
    private int _level;
    private int _exp;
    private int _score;
    private int _score_level;
    private int _talent_point;
    private int _die;
    private int _sha;
    private int _lsha;
    private int _max_lsha;
    private int _skill_id;
    private int _skill_level;
    private int _re_pre;
    private int _re_pre_zhen;
    private int _re_pre_zhen1;
    private int _xueren_zhen;
    private bool _is_xueren;
    private int _cost;
    private int _attack_state;
    private int _attackZhen;
    private int _birth_x;
    private int _birth_y;
    private global::ProtoBuf.IExtension extensionObject;
    private string _name = "";
    /// <summary>
    /// The eight repeated fields are readonly lists that protobuf-net appends to. Nothing in the
    /// class keeps attr_type and attr_param1 to attr_param3 at equal lengths.
    /// </summary>
    private readonly scg::List<int> _attr_type = new scg::List<int>();
    private readonly scg::List<int> _attr_param1 = new scg::List<int>();
    private readonly scg::List<int> _attr_param2 = new scg::List<int>();
    private readonly scg::List<int> _attr_param3 = new scg::List<int>();
    private readonly scg::List<int> _fashion = new scg::List<int>();
    private readonly scg::List<int> _lattr_value = new scg::List<int>();
    private readonly scg::List<int> _talent_id = new scg::List<int>();
    private readonly scg::List<int> _talent_level = new scg::List<int>();
    /// <summary>
    /// Initialized to "" so the getter does not return null when tag 104 is absent.
    /// </summary>
    private string _attack_guid = "";

    public msg_battle_player() {
    }

    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = "unit", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public msg_battle_unit unit { get { return _unit; } set { _unit = value; } }

    /// <summary>
    /// Tag 2 takes a one-byte key; for example, a two-character CJK name is 6 UTF-8 bytes, plus one
    /// length byte and one key byte.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = "name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute("")]
    public string name { get { return _name; } set { _name = value; } }

    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = "sex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int sex { get { return _sex; } set { _sex = value; } }

    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = "role_level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int role_level { get { return _role_level; } set { _role_level = value; } }

    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = "camp", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int camp { get { return _camp; } set { _camp = value; } }

    /// <summary>
    /// Tags 6-9 are repeated and unpacked, so each element costs a one-byte key plus its varint.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, Name = "attr_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> attr_type { get { return _attr_type; } }

    [global::ProtoBuf.ProtoMember(7, Name = "attr_param1", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> attr_param1 { get { return _attr_param1; } }

    [global::ProtoBuf.ProtoMember(8, Name = "attr_param2", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> attr_param2 { get { return _attr_param2; } }

    [global::ProtoBuf.ProtoMember(9, Name = "attr_param3", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> attr_param3 { get { return _attr_param3; } }

    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = "avatar", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int avatar { get { return _avatar; } set { _avatar = value; } }

    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = "cup", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int cup { get { return _cup; } set { _cup = value; } }

    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name = "toukuang", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int toukuang { get { return _toukuang; } set { _toukuang = value; } }

    /// <summary>
    /// Repeated like the attr lists; an empty fashion list writes nothing for tag 14.
    /// </summary>
    [global::ProtoBuf.ProtoMember(14, Name = "fashion", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> fashion { get { return _fashion; } }

    [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name = "region_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int region_id { get { return _region_id; } set { _region_id = value; } }

    [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name = "name_color", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int name_color { get { return _name_color; } set { _name_color = value; } }

    /// <summary>
    /// level at tag 30 and role_level at tag 4 are independent ints; nothing here derives one from
    /// the other.
    /// </summary>
    [global::ProtoBuf.ProtoMember(30, IsRequired = false, Name = "level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int level { get { return _level; } set { _level = value; } }

    [global::ProtoBuf.ProtoMember(31, IsRequired = false, Name = "exp", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int exp { get { return _exp; } set { _exp = value; } }

    [global::ProtoBuf.ProtoMember(32, IsRequired = false, Name = "score", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int score { get { return _score; } set { _score = value; } }

    [global::ProtoBuf.ProtoMember(33, IsRequired = false, Name = "score_level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int score_level { get { return _score_level; } set { _score_level = value; } }

    [global::ProtoBuf.ProtoMember(34, Name = "lattr_value", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> lattr_value { get { return _lattr_value; } }

    /// <summary>
    /// talent_id and talent_level are separate lists, and nothing here keeps their lengths equal,
    /// so pairing them by index needs a length check.
    /// </summary>
    [global::ProtoBuf.ProtoMember(35, Name = "talent_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> talent_id { get { return _talent_id; } }

    [global::ProtoBuf.ProtoMember(36, Name = "talent_level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public scg::List<int> talent_level { get { return _talent_level; } }

    [global::ProtoBuf.ProtoMember(37, IsRequired = false, Name = "talent_point", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int talent_point { get { return _talent_point; } set { _talent_point = value; } }

    /// <summary>
    /// die, sha, lsha and max_lsha are each optional, so a 0 is not written and reads back as 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(38, IsRequired = false, Name = "die", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int die { get { return _die; } set { _die = value; } }

    [global::ProtoBuf.ProtoMember(39, IsRequired = false, Name = "sha", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int sha { get { return _sha; } set { _sha = value; } }

    [global::ProtoBuf.ProtoMember(40, IsRequired = false, Name = "lsha", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int lsha { get { return _lsha; } set { _lsha = value; } }

    [global::ProtoBuf.ProtoMember(41, IsRequired = false, Name = "max_lsha", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int max_lsha { get { return _max_lsha; } set { _max_lsha = value; } }

    [global::ProtoBuf.ProtoMember(50, IsRequired = false, Name = "skill_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int skill_id { get { return _skill_id; } set { _skill_id = value; } }

    [global::ProtoBuf.ProtoMember(51, IsRequired = false, Name = "skill_level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int skill_level { get { return _skill_level; } set { _skill_level = value; } }

    /// <summary>
    /// re_pre, re_pre_zhen and re_pre_zhen1 are three independent optional ints; the class does not
    /// relate them.
    /// </summary>
    [global::ProtoBuf.ProtoMember(52, IsRequired = false, Name = "re_pre", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int re_pre { get { return _re_pre; } set { _re_pre = value; } }

    [global::ProtoBuf.ProtoMember(53, IsRequired = false, Name = "re_pre_zhen", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int re_pre_zhen { get { return _re_pre_zhen; } set { _re_pre_zhen = value; } }

    [global::ProtoBuf.ProtoMember(54, IsRequired = false, Name = "re_pre_zhen1", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int re_pre_zhen1 { get { return _re_pre_zhen1; } set { _re_pre_zhen1 = value; } }

    [global::ProtoBuf.ProtoMember(55, IsRequired = false, Name = "xueren_zhen", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int xueren_zhen { get { return _xueren_zhen; } set { _xueren_zhen = value; } }

    /// <summary>
    /// Only true is written for tag 56. xueren_zhen is a separate int that the class does not tie
    /// to this flag.
    /// </summary>
    [global::ProtoBuf.ProtoMember(56, IsRequired = false, Name = "is_xueren", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(false)]
    public bool is_xueren { get { return _is_xueren; } set { _is_xueren = value; } }

    [global::ProtoBuf.ProtoMember(57, IsRequired = false, Name = "cost", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int cost { get { return _cost; } set { _cost = value; } }

    /// <summary>
    /// Tags 100-104 need two-byte keys. These names match fields at tags 2-4 in the monster and
    /// boss messages, but the numbers differ.
    /// </summary>
    [global::ProtoBuf.ProtoMember(100, IsRequired = false, Name = "attack_state", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int attack_state { get { return _attack_state; } set { _attack_state = value; } }

    [global::ProtoBuf.ProtoMember(101, IsRequired = false, Name = "attackZhen", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int attackZhen { get { return _attackZhen; } set { _attackZhen = value; } }

    [global::ProtoBuf.ProtoMember(102, IsRequired = false, Name = "birth_x", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int birth_x { get { return _birth_x; } set { _birth_x = value; } }

    [global::ProtoBuf.ProtoMember(103, IsRequired = false, Name = "birth_y", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int birth_y { get { return _birth_y; } set { _birth_y = value; } }

    /// <summary>
    /// Same string handling as the monster's attack_guid, but under tag 104 instead of tag 4.
    /// </summary>
    [global::ProtoBuf.ProtoMember(104, IsRequired = false, Name = "attack_guid", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute("")]
    public string attack_guid { get { return _attack_guid; } set { _attack_guid = value; } }

    /// <summary>
    /// Extension slot for the player message; unknown tags read at this level, such as 11, are kept
    /// here and written back on the next serialize.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) {
      return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
  }

  #endregion
}

#endregion Designer generated code
