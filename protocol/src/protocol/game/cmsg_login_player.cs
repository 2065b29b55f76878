/*
 * A protobuf-net contract that wraps one optional landaren.acc_t under tag 1.
 */
using ProtoBuf;
using System;
using System.ComponentModel;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"cmsg_login_player")]
  public class cmsg_login_player : IExtensible
  {
    private landaren.acc_t _acc;
    private IExtension extensionObject;

    #region constructor
    public cmsg_login_player() {}
    #endregion
    #region given name 

    /// <summary>
    /// With IsRequired=false and DefaultValue(null), the field is left out when acc is null, and a
    /// received message without tag 1 leaves acc null, so readers must check it.
    /// </summary>
    [ProtoMember(1, IsRequired = false, Name=@"acc", DataFormat = DataFormat.Default), DefaultValue(null)]
    public landaren.acc_t acc
    {
      get { return _acc; }
      set { _acc = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}
