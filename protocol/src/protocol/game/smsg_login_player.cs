/*
 * A protobuf-net contract combining a required landaren.player_t, repeated role_t and battle_his_t
 * lists, a required post_num and a required 64-bit server_time. It uses the same tags 1 and 2 for
 * player and roles as smsg_checkdata, but each message is decoded by its own contract.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"smsg_login_player")]
  public class smsg_login_player : IExtensible
  {
    private landaren.player_t _player;
    private readonly List<landaren.role_t> _roles = new List<landaren.role_t>();
    private readonly List<landaren.battle_his_t> _battle_his = new List<landaren.battle_his_t>();
    private int _post_num;
    private ulong _server_time;
    private IExtension extensionObject;

    #region constructor
    public smsg_login_player() {}
    #endregion
    #region given name 

    [ProtoMember(1, IsRequired = true, Name=@"player", DataFormat = DataFormat.Default)]
    public landaren.player_t player
    {
      get { return _player; }
      set { _player = value; }
    }

    [ProtoMember(2, Name=@"roles", DataFormat = DataFormat.Default)]
    public List<landaren.role_t> roles
    {
      get { return _roles; }
    }

    /// <summary>
    /// Each battle_his_t element is a separate length-delimited tag-3 entry, appended into the
    /// readonly list on read.
    /// </summary>
    [ProtoMember(3, Name=@"battle_his", DataFormat = DataFormat.Default)]
    public List<landaren.battle_his_t> battle_his
    {
      get { return _battle_his; }
    }

    [ProtoMember(4, IsRequired = true, Name=@"post_num", DataFormat = DataFormat.TwosComplement)]
    public int post_num
    {
      get { return _post_num; }
      set { _post_num = value; }
    }

    /// <summary>
    /// A ulong with TwosComplement is encoded as the plain unsigned varint, and because the field
    /// is required it is written even when 0.
    /// </summary>
    [ProtoMember(5, IsRequired = true, Name=@"server_time", DataFormat = DataFormat.TwosComplement)]
    public ulong server_time
    {
      get { return _server_time; }
      set { _server_time = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}
