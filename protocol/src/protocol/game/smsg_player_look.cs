/*
 * A protobuf-net contract holding a required landaren.player_t and a repeated
 * landaren.battle_his_t list.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"smsg_player_look")]
  public class smsg_player_look : IExtensible
  {
    private landaren.player_t _player;
    private readonly List<landaren.battle_his_t> _battle_his = new List<landaren.battle_his_t>();
    private IExtension extensionObject;

    #region constructor
    public smsg_player_look() {}
    #endregion
    #region given name 

    [ProtoMember(1, IsRequired = true, Name=@"player", DataFormat = DataFormat.Default)]
    public landaren.player_t player
    {
      get { return _player; }
      set { _player = value; }
    }

    /// <summary>
    /// battle_his uses tag 10, not 2 as its position suggests and not 3 as in smsg_login_player;
    /// the tag number alone decides how this field is encoded and matched when read.
    /// </summary>
    [ProtoMember(10, Name=@"battle_his", DataFormat = DataFormat.Default)]
    public List<landaren.battle_his_t> battle_his
    {
      get { return _battle_his; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}
