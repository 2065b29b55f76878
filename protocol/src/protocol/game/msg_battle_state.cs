/*
 * A protobuf-net snapshot contract with a required zhen, tid and init_item, plus six repeated
 * lists of bosses, monsters, players, effects, item bases and items. The lists are readonly fields
 * exposed only through getters, so they are never null and the deserializer fills them in place.
 * The snapshot travels nested, as the state field of cmsg_battle_state and of smsg_battle_link.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"msg_battle_state")]
  public class msg_battle_state : IExtensible
  {
    private int _zhen;
    private readonly List<msg_battle_boss> _boss = new List<msg_battle_boss>();
    private readonly List<msg_battle_monster> _monsters = new List<msg_battle_monster>();
    private readonly List<msg_battle_player> _players = new List<msg_battle_player>();
    private readonly List<msg_battle_effect> _effects = new List<msg_battle_effect>();
    private readonly List<msg_battle_item_base> _bases = new List<msg_battle_item_base>();
    private int _tid;
    private readonly List<msg_battle_item> _items = new List<msg_battle_item>();
    /// <summary>
    /// A bool with no default attribute; because it is required, it is always written, as 0 or 1.
    /// </summary>
    private bool _init_item;
    private IExtension extensionObject;

    #region constructor
    public msg_battle_state() {}
    #endregion
    #region given name 

    [ProtoMember(1, IsRequired = true, Name=@"zhen", DataFormat = DataFormat.TwosComplement)]
    public int zhen
    {
      get { return _zhen; }
      set { _zhen = value; }
    }

    /// <summary>
    /// Each element of a repeated message list is written as a separate length-delimited entry, so
    /// an empty list adds no bytes to the snapshot.
    /// </summary>
    [ProtoMember(2, Name=@"boss", DataFormat = DataFormat.Default)]
    public List<msg_battle_boss> boss
    {
      get { return _boss; }
    }

    [ProtoMember(3, Name=@"monsters", DataFormat = DataFormat.Default)]
    public List<msg_battle_monster> monsters
    {
      get { return _monsters; }
    }

    [ProtoMember(4, Name=@"players", DataFormat = DataFormat.Default)]
    public List<msg_battle_player> players
    {
      get { return _players; }
    }

    [ProtoMember(5, Name=@"effects", DataFormat = DataFormat.Default)]
    public List<msg_battle_effect> effects
    {
      get { return _effects; }
    }

    [ProtoMember(6, Name=@"bases", DataFormat = DataFormat.Default)]
    public List<msg_battle_item_base> bases
    {
      get { return _bases; }
    }

    [ProtoMember(7, Name=@"items", DataFormat = DataFormat.Default)]
    public List<msg_battle_item> items
    {
      get { return _items; }
    }

    /// <summary>
    /// tid and init_item take tags 8 and 9 even though the tid backing field sits between bases and
    /// items; only the tag numbers matter to the wire format.
    /// </summary>
    [ProtoMember(8, IsRequired = true, Name=@"tid", DataFormat = DataFormat.TwosComplement)]
    public int tid
    {
      get { return _tid; }
      set { _tid = value; }
    }

    [ProtoMember(9, IsRequired = true, Name=@"init_item", DataFormat = DataFormat.Default)]
    public bool init_item
    {
      get { return _init_item; }
      set { _init_item = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}
