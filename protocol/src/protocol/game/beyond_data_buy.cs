/*
 * Defines protobuf-net wire contracts: each class maps its properties to numbered protobuf fields
 * through ProtoMember and holds no logic beyond plain get and set. Integer members use
 * DataFormat.TwosComplement, so they go on the wire as varints. Strings and nested landaren
 * messages use DataFormat.Default, so they go out as length-delimited entries. The classes share
 * no state. Several replies repeat one shape: repeated roles, types, value1s, value2s and value3s.
 * Every class implements IExtensible, so fields with tags it does not declare are kept in a
 * per-instance extension object rather than being dropped.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace protocol.game
{
    /// <summary>
    /// Carries one int under tag 1 (wire type 0, tag byte 0x08). IsRequired makes protobuf-net
    /// write the field even when it holds the default, so a fresh instance encodes as 08 00 rather
    /// than as zero bytes. A role_id of 300 encodes as 08 AC 02: 300 is 0b100101100, split into the
    /// 7-bit groups 0101100 and 10, written low group first with the continuation bit set on the
    /// first.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_role_hecheng")]
    public class cmsg_role_hecheng : IExtensible
    {
        /// <summary>
        /// Starts at 0, which is the value the property reports until a setter or the deserializer
        /// writes it.
        /// </summary>
        private int _role_id;
        /// <summary>
        /// Stays null until protobuf-net meets a field number this class does not declare, or until
        /// GetExtensionObject is called with createIfMissing true. It then holds those unknown
        /// fields so they are written back out when the instance is serialized again.
        /// </summary>
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"role_id", DataFormat = DataFormat.TwosComplement)]
        public int role_id
        {
            get { return _role_id; }
            set { _role_id = value; }
        }
        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an IExtensible
        /// reference. Extensible.GetExtensionObject allocates the storage into the ref field on
        /// demand. With createIfMissing false and nothing stored yet, the field is left null.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Reply holding a single landaren.role_t, encoded as a nested length-delimited message under tag 1.
    /// </summary>
    [Serializable, ProtoContract(Name = @"smsg_role_hecheng")]
    public class smsg_role_hecheng : IExtensible
    {
        private landaren.role_t _role;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"role", DataFormat = DataFormat.Default)]
        public landaren.role_t role
        {
            get { return _role; }
            set { _role = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// The single required ulong under tag 1 is written as a plain unsigned varint, because
    /// TwosComplement on an unsigned type adds no sign extension. A role_guid of 1 takes one byte
    /// after the tag. Any value of 2^63 or more needs the full ten varint bytes.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_role_levelup")]
    public class cmsg_role_levelup : IExtensible
    {
        private ulong _role_guid;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"role_guid", DataFormat = DataFormat.TwosComplement)]
        public ulong role_guid
        {
            get { return _role_guid; }
            set { _role_guid = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Same wire layout as cmsg_toukuang_on and cmsg_battle_item_on: one required int under tag 1.
    /// The encoded bytes carry field numbers but not the contract Name, so the receiving code must
    /// already know which class to deserialize into.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_avatar_on")]
    public class cmsg_avatar_on : IExtensible
    {
        /// <summary>
        /// TwosComplement sign-extends negative ints to 64 bits. An id of -1 therefore costs ten
        /// varint bytes plus the tag byte, while any value from 0 to 127 costs one byte plus the
        /// tag.
        /// </summary>
        private int _id;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = DataFormat.TwosComplement)]
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// One required int under tag 1, always written, so an id of 0 still produces 08 00 on the
    /// wire.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_toukuang_on")]
    public class cmsg_toukuang_on : IExtensible
    {
        private int _id;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = DataFormat.TwosComplement)]
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// type is a varint under tag 1 (0x08). text is a UTF-8 string, length-delimited under tag 2
    /// (0x12). With type 1 and a three-character ASCII text, the message is 08 01, then 12 03, then
    /// the three text bytes: seven bytes in all.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_chat")]
    public class cmsg_chat : IExtensible
    {
        private int _type;
        /// <summary>
        /// Starts null. Both members are marked required, so the text property is expected to be
        /// set before the message is serialized.
        /// </summary>
        private string _text;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"type", DataFormat = DataFormat.TwosComplement)]
        public int type
        {
            get { return _type; }
            set { _type = value; }
        }
        [ProtoMember(2, IsRequired = true, Name = @"text", DataFormat = DataFormat.Default)]
        public string text
        {
            get { return _text; }
            set { _text = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Tags 1 through 7 are required and are written on every serialization, defaults included.
    /// avatar, toukuang, region_id and name_color are optional: they are skipped while they equal
    /// their DefaultValue of 0. No member uses tag 9, so a field 9 arriving on the wire goes into
    /// the extension object instead of binding to a property.
    /// </summary>
    [Serializable, ProtoContract(Name = @"smsg_chat")]
    public class smsg_chat : IExtensible
    {
        /// <summary>
        /// Unsigned varint under tag 1, written even when 0 because it is required.
        /// </summary>
        private ulong _player_guid;
        private string _player_name;
        private int _sex;
        private int _level;
        private int _type;
        private string _text;
        /// <summary>
        /// Unsigned varint under tag 7. Unlike the optional fields that follow, it is always
        /// present in the output.
        /// </summary>
        private ulong _time;
        /// <summary>
        /// These four initializers match the DefaultValue attributes below. That match makes a
        /// missing field and an explicit 0 read back identically. If an attribute and its
        /// initializer ever disagreed, a value equal to the attribute would be skipped on write,
        /// and the reader would then see the initializer instead.
        /// </summary>
        private int _avatar = default(int);
        private int _toukuang = default(int);
        private int _region_id = default(int);
        private int _name_color = default(int);
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"player_guid", DataFormat = DataFormat.TwosComplement)]
        public ulong player_guid
        {
            get { return _player_guid; }
            set { _player_guid = value; }
        }
        [ProtoMember(2, IsRequired = true, Name = @"player_name", DataFormat = DataFormat.Default)]
        public string player_name
        {
            get { return _player_name; }
            set { _player_name = value; }
        }
        [ProtoMember(3, IsRequired = true, Name = @"sex", DataFormat = DataFormat.TwosComplement)]
        public int sex
        {
            get { return _sex; }
            set { _sex = value; }
        }
        [ProtoMember(4, IsRequired = true, Name = @"level", DataFormat = DataFormat.TwosComplement)]
        public int level
        {
            get { return _level; }
            set { _level = value; }
        }
        [ProtoMember(5, IsRequired = true, Name = @"type", DataFormat = DataFormat.TwosComplement)]
        public int type
        {
            get { return _type; }
            set { _type = value; }
        }
        [ProtoMember(6, IsRequired = true, Name = @"text", DataFormat = DataFormat.Default)]
        public string text
        {
            get { return _text; }
            set { _text = value; }
        }
        [ProtoMember(7, IsRequired = true, Name = @"time", DataFormat = DataFormat.TwosComplement)]
        public ulong time
        {
            get { return _time; }
            set { _time = value; }
        }
        /// <summary>
        /// Optional with DefaultValue 0: an avatar of 0 adds no bytes at all. An avatar of 5 adds
        /// 40 05, since the tag byte is 8 shifted left by 3 with wire type 0, which is 0x40.
        /// </summary>
        [ProtoMember(8, IsRequired = false, Name = @"avatar", DataFormat = DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int avatar
        {
            get { return _avatar; }
            set { _avatar = value; }
        }
        /// <summary>
        /// Tag 10 gives the tag byte 0x50, so a toukuang of 5 adds 50 05. A value of 0 is omitted
        /// and reads back as 0 through the field initializer.
        /// </summary>
        [ProtoMember(10, IsRequired = false, Name = @"toukuang", DataFormat = DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int toukuang
        {
            get { return _toukuang; }
            set { _toukuang = value; }
        }
        /// <summary>
        /// Tag 11 (byte 0x58). Here region_id is optional, while cmsg_player_data sends its own
        /// region_id as required under tag 2.
        /// </summary>
        [ProtoMember(11, IsRequired = false, Name = @"region_id", DataFormat = DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int region_id
        {
            get { return _region_id; }
            set { _region_id = value; }
        }
        /// <summary>
        /// Tag 12 (byte 0x60). Omitted when 0, exactly like the other optional members of this
        /// class.
        /// </summary>
        [ProtoMember(12, IsRequired = false, Name = @"name_color", DataFormat = DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int name_color
        {
            get { return _name_color; }
            set { _name_color = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// A single required UTF-8 string under tag 1 (tag byte 0x0A, followed by a varint byte length
    /// and the bytes). cmsg_gm_command, cmsg_player_name and cmsg_player_info share this layout.
    /// </summary>
    [Serializable, ProtoContract(Name = @"smsg_gonggao")]
    public class smsg_gonggao : IExtensible
    {
        private string _text;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"text", DataFormat = DataFormat.Default)]
        public string text
        {
            get { return _text; }
            set { _text = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Wire-identical to smsg_gonggao. Only the ProtoContract Name differs, and that name is not
    /// part of the encoded bytes.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_gm_command")]
    public class cmsg_gm_command : IExtensible
    {
        private string _text;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"text", DataFormat = DataFormat.Default)]
        public string text
        {
            get { return _text; }
            set { _text = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Five repeated fields, none marked required: an empty list contributes nothing, so an
    /// instance with all lists empty serializes to zero bytes. IsPacked is not set, so every
    /// element carries its own tag. A types list of [1, 2] is written as 10 01 10 02, not as one
    /// packed block.
    /// </summary>
    [Serializable, ProtoContract(Name = @"smsg_gm_command")]
    public class smsg_gm_command : IExtensible
    {
        private IExtension extensionObject;
        /// <summary>
        /// Each list is readonly and exposed only through a getter. protobuf-net therefore fills it
        /// by adding to the existing instance instead of replacing it, so deserializing into an
        /// object that already holds items appends to them.
        /// </summary>
        private readonly List<landaren.role_t> _roles = new List<landaren.role_t>();
        /// <summary>
        /// Each landaren.role_t is written as its own length-delimited entry under tag 1, in list
        /// order. Reading preserves that order.
        /// </summary>
        [ProtoMember(1, Name = @"roles", DataFormat = DataFormat.Default)]
        public List<landaren.role_t> roles
        {
            get { return _roles; }
        }

        /// <summary>
        /// Nothing in this class ties the lengths of types, value1s, value2s and value3s to each
        /// other or to roles. Any pairing of entries by index is left to the code that fills and
        /// reads them.
        /// </summary>
        private readonly List<int> _types = new List<int>();
        [ProtoMember(2, Name = @"types", DataFormat = DataFormat.TwosComplement)]
        public List<int> types
        {
            get { return _types; }
        }

        private readonly List<int> _value1s = new List<int>();
        [ProtoMember(3, Name = @"value1s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value1s
        {
            get { return _value1s; }
        }

        private readonly List<int> _value2s = new List<int>();
        [ProtoMember(4, Name = @"value2s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value2s
        {
            get { return _value2s; }
        }

        /// <summary>
        /// Tag 5 is the last tag in this class. The same five tags, 1 to 5, hold the same member
        /// types in smsg_item_buy and smsg_post_get.
        /// </summary>
        private readonly List<int> _value3s = new List<int>();
        [ProtoMember(5, Name = @"value3s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value3s
        {
            get { return _value3s; }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// One required UTF-8 string under tag 1. An empty name still produces 0A 00 on the wire.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_player_name")]
    public class cmsg_player_name : IExtensible
    {
        private string _name;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"name", DataFormat = DataFormat.Default)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Same single-string layout as cmsg_player_name, with the string under tag 1.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_player_info")]
    public class cmsg_player_info : IExtensible
    {
        private string _info;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"info", DataFormat = DataFormat.Default)]
        public string info
        {
            get { return _info; }
            set { _info = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Two required ints. With sex 0 and region_id 0, both are still sent, giving 08 00 10 00: four
    /// bytes for a message whose values are all defaults.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_player_data")]
    public class cmsg_player_data : IExtensible
    {
        private int _sex;
        private int _region_id;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"sex", DataFormat = DataFormat.TwosComplement)]
        public int sex
        {
            get { return _sex; }
            set { _sex = value; }
        }
        [ProtoMember(2, IsRequired = true, Name = @"region_id", DataFormat = DataFormat.TwosComplement)]
        public int region_id
        {
            get { return _region_id; }
            set { _region_id = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// One required int slot under tag 1. It shares tag and type with the slot of
    /// cmsg_end_open_box, whose extra is_jewel field sits under tag 2.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_start_open_box")]
    public class cmsg_start_open_box : IExtensible
    {
        private int _slot;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"slot", DataFormat = DataFormat.TwosComplement)]
        public int slot
        {
            get { return _slot; }
            set { _slot = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// is_jewel is an int, not a bool, so any 32-bit value goes on the wire. A negative value costs
    /// ten varint bytes. Both fields are required and written even when 0.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_end_open_box")]
    public class cmsg_end_open_box : IExtensible
    {
        private int _slot;
        private int _is_jewel;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"slot", DataFormat = DataFormat.TwosComplement)]
        public int slot
        {
            get { return _slot; }
            set { _slot = value; }
        }
        [ProtoMember(2, IsRequired = true, Name = @"is_jewel", DataFormat = DataFormat.TwosComplement)]
        public int is_jewel
        {
            get { return _is_jewel; }
            set { _is_jewel = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Mixes two required ints, id under tag 1 and jewel under tag 7, with the repeated reply shape
    /// moved to tags 2 through 6. protobuf-net writes members in tag order, so jewel is emitted
    /// after the lists even though its property is declared last here for a different reason: its
    /// placement in the class has no effect on the bytes.
    /// </summary>
    [Serializable, ProtoContract(Name = @"smsg_end_open_box")]
    public class smsg_end_open_box : IExtensible
    {
        /// <summary>
        /// Required: written even when 0, so every encoded instance starts with 08 followed by the
        /// id varint.
        /// </summary>
        private int _id;
        private int _jewel;
        private IExtension extensionObject;
        private readonly List<landaren.role_t> _roles = new List<landaren.role_t>();
        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = DataFormat.TwosComplement)]
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// Repeated nested messages under tag 2, one tag and length per role. Because the list is
        /// readonly, a deserialize into a reused instance adds to its contents.
        /// </summary>
        [ProtoMember(2, Name = @"roles", DataFormat = DataFormat.Default)]
        public List<landaren.role_t> roles
        {
            get { return _roles; }
        }

        /// <summary>
        /// Unpacked repeated ints under tag 3 (tag byte 0x18 before every element). The lists under
        /// tags 4, 5 and 6 follow the same pattern.
        /// </summary>
        private readonly List<int> _types = new List<int>();
        [ProtoMember(3, Name = @"types", DataFormat = DataFormat.TwosComplement)]
        public List<int> types
        {
            get { return _types; }
        }

        private readonly List<int> _value1s = new List<int>();
        [ProtoMember(4, Name = @"value1s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value1s
        {
            get { return _value1s; }
        }

        private readonly List<int> _value2s = new List<int>();
        [ProtoMember(5, Name = @"value2s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value2s
        {
            get { return _value2s; }
        }

        private readonly List<int> _value3s = new List<int>();
        [ProtoMember(6, Name = @"value3s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value3s
        {
            get { return _value3s; }
        }

        /// <summary>
        /// Tag 7 gives the tag byte 0x38. A jewel of 0 is still written as 38 00 because the field
        /// is required.
        /// </summary>
        [ProtoMember(7, IsRequired = true, Name = @"jewel", DataFormat = DataFormat.TwosComplement)]
        public int jewel
        {
            get { return _jewel; }
            set { _jewel = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
    /// <summary>
    /// One required int under tag 1, with the same layout as cmsg_avatar_on.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_battle_item_on")]
    public class cmsg_battle_item_on : IExtensible
    {
        private int _item_id;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"item_id", DataFormat = DataFormat.TwosComplement)]
        public int item_id
        {
            get { return _item_id; }
            set { _item_id = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Two required ints: id under tag 1, num under tag 2. An id of 7 with a num of 1 encodes as 08
    /// 07 10 01. cmsg_item_sell and cmsg_item_direct_buy have the same layout, so the receiving
    /// code must know which class the bytes belong to.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_item_buy")]
    public class cmsg_item_buy : IExtensible
    {
        private int _id;
        private int _num;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = DataFormat.TwosComplement)]
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// num is sent as a signed varint. A negative num costs ten bytes, and a num of 0 is still
        /// written because the field is required.
        /// </summary>
        [ProtoMember(2, IsRequired = true, Name = @"num", DataFormat = DataFormat.TwosComplement)]
        public int num
        {
            get { return _num; }
            set { _num = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Same repeated shape and tags 1 to 5 as smsg_gm_command. With every list empty, it serializes
    /// to zero bytes.
    /// </summary>
    [Serializable, ProtoContract(Name = @"smsg_item_buy")]
    public class smsg_item_buy : IExtensible
    {
        private IExtension extensionObject;
        private readonly List<landaren.role_t> _roles = new List<landaren.role_t>();
        [ProtoMember(1, Name = @"roles", DataFormat = DataFormat.Default)]
        public List<landaren.role_t> roles
        {
            get { return _roles; }
        }

        private readonly List<int> _types = new List<int>();
        [ProtoMember(2, Name = @"types", DataFormat = DataFormat.TwosComplement)]
        public List<int> types
        {
            get { return _types; }
        }

        private readonly List<int> _value1s = new List<int>();
        [ProtoMember(3, Name = @"value1s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value1s
        {
            get { return _value1s; }
        }

        private readonly List<int> _value2s = new List<int>();
        [ProtoMember(4, Name = @"value2s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value2s
        {
            get { return _value2s; }
        }

        private readonly List<int> _value3s = new List<int>();
        [ProtoMember(5, Name = @"value3s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value3s
        {
            get { return _value3s; }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Required id and num under tags 1 and 2, both always present in the output.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_item_sell")]
    public class cmsg_item_sell : IExtensible
    {
        private int _id;
        private int _num;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = DataFormat.TwosComplement)]
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        [ProtoMember(2, IsRequired = true, Name = @"num", DataFormat = DataFormat.TwosComplement)]
        public int num
        {
            get { return _num; }
            set { _num = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Required id and num under tags 1 and 2, matching cmsg_item_buy byte for byte for the same
    /// values.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_item_direct_buy")]
    public class cmsg_item_direct_buy : IExtensible
    {
        private int _id;
        private int _num;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = DataFormat.TwosComplement)]
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }
        [ProtoMember(2, IsRequired = true, Name = @"num", DataFormat = DataFormat.TwosComplement)]
        public int num
        {
            get { return _num; }
            set { _num = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Named msg_ rather than cmsg_ or smsg_. It lists landaren.post_new_t entries for the player given
    /// by player_guid.
    /// </summary>
    [Serializable, ProtoContract(Name = @"msg_post_new_list")]
    public class msg_post_new_list : IExtensible
    {
        /// <summary>
        /// Required unsigned varint under tag 1, written even when 0.
        /// </summary>
        private ulong _player_guid;
        private IExtension extensionObject;
        /// <summary>
        /// Readonly and filled in place, so a message with no post_news entries leaves the list
        /// empty rather than null.
        /// </summary>
        private readonly List<landaren.post_new_t> _post_news = new List<landaren.post_new_t>();
        [ProtoMember(1, IsRequired = true, Name = @"player_guid", DataFormat = DataFormat.TwosComplement)]
        public ulong player_guid
        {
            get { return _player_guid; }
            set { _player_guid = value; }
        }
        /// <summary>
        /// Repeated nested messages, with each landaren.post_new_t written as its own length-delimited
        /// entry under tag 2.
        /// </summary>
        [ProtoMember(2, Name = @"post_news", DataFormat = DataFormat.Default)]
        public List<landaren.post_new_t> post_news
        {
            get { return _post_news; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Only the required player_guid under tag 1. A guid of 0 still encodes as 08 00.
    /// </summary>
    [Serializable, ProtoContract(Name = @"msg_post_new_delete")]
    public class msg_post_new_delete : IExtensible
    {
        private ulong _player_guid;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"player_guid", DataFormat = DataFormat.TwosComplement)]
        public ulong player_guid
        {
            get { return _player_guid; }
            set { _player_guid = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// One repeated nested field under tag 1. An instance with no posts serializes to an empty
    /// payload. Reading an empty payload leaves posts as an empty list, since the list is created
    /// by the field initializer.
    /// </summary>
    [Serializable, ProtoContract(Name = @"smsg_post_look")]
    public class smsg_post_look : IExtensible
    {
        private IExtension extensionObject;
        /// <summary>
        /// Each landaren.post_t is written as its own length-delimited tag-1 entry, in list order.
        /// </summary>
        private readonly List<landaren.post_t> _posts = new List<landaren.post_t>();
        [ProtoMember(1, Name = @"posts", DataFormat = DataFormat.Default)]
        public List<landaren.post_t> posts
        {
            get { return _posts; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// A single required ulong under tag 1, with the same layout as cmsg_post_get and
    /// msg_post_new_delete.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_post_read")]
    public class cmsg_post_read : IExtensible
    {
        private ulong _post_guid;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"post_guid", DataFormat = DataFormat.TwosComplement)]
        public ulong post_guid
        {
            get { return _post_guid; }
            set { _post_guid = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// A single required ulong post_guid under tag 1. The bytes are the same as those of
    /// cmsg_post_read for an equal value.
    /// </summary>
    [Serializable, ProtoContract(Name = @"cmsg_post_get")]
    public class cmsg_post_get : IExtensible
    {
        private ulong _post_guid;
        private IExtension extensionObject;
        [ProtoMember(1, IsRequired = true, Name = @"post_guid", DataFormat = DataFormat.TwosComplement)]
        public ulong post_guid
        {
            get { return _post_guid; }
            set { _post_guid = value; }
        }
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// Same five repeated fields under tags 1 to 5 as smsg_item_buy and smsg_gm_command. None is
    /// required, so empty lists add no bytes.
    /// </summary>
    [Serializable, ProtoContract(Name = @"smsg_post_get")]
    public class smsg_post_get : IExtensible
    {
        private IExtension extensionObject;
        private readonly List<landaren.role_t> _roles = new List<landaren.role_t>();
        [ProtoMember(1, Name = @"roles", DataFormat = DataFormat.Default)]
        public List<landaren.role_t> roles
        {
            get { return _roles; }
        }

        /// <summary>
        /// Unpacked repeated ints under tag 2. Each element adds one tag byte plus its varint, and
        /// a negative element adds ten varint bytes.
        /// </summary>
        private readonly List<int> _types = new List<int>();
        [ProtoMember(2, Name = @"types", DataFormat = DataFormat.TwosComplement)]
        public List<int> types
        {
            get { return _types; }
        }

        private readonly List<int> _value1s = new List<int>();
        [ProtoMember(3, Name = @"value1s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value1s
        {
            get { return _value1s; }
        }

        private readonly List<int> _value2s = new List<int>();
        [ProtoMember(4, Name = @"value2s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value2s
        {
            get { return _value2s; }
        }

        private readonly List<int> _value3s = new List<int>();
        [ProtoMember(5, Name = @"value3s", DataFormat = DataFormat.TwosComplement)]
        public List<int> value3s
        {
            get { return _value3s; }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
