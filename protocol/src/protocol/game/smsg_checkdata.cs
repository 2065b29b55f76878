/*
 * A protobuf-net contract holding a required landaren.player_t and a repeated list of
 * landaren.role_t, both nested as sub-messages.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"smsg_checkdata")]
  public class smsg_checkdata : IExtensible
  {
    private landaren.player_t _player;
    private readonly List<landaren.role_t> _roles = new List<landaren.role_t>();
    private IExtension extensionObject;

    #region constructor
    public smsg_checkdata() {}
    #endregion
    #region given name 

    [ProtoMember(1, IsRequired = true, Name=@"player", DataFormat = DataFormat.Default)]
    public landaren.player_t player
    {
      get { return _player; }
      set { _player = value; }
    }

    /// <summary>
    /// The roles list has no setter and is created along with the instance, so deserialization
    /// appends each tag-2 entry into it, and an empty list is sent as nothing.
    /// </summary>
    [ProtoMember(2, Name=@"roles", DataFormat = DataFormat.Default)]
    public List<landaren.role_t> roles
    {
      get { return _roles; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}
