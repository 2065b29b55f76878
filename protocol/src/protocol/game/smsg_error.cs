/*
 * A protobuf-net contract pairing a required int code with an optional text.
 */
using ProtoBuf;
using System;
using System.ComponentModel;

namespace protocol.game
{
  [Serializable, ProtoContract(Name=@"smsg_error")]
  public class smsg_error : IExtensible
  {
    private int _code;
    /// <summary>
    /// Starts as "" and carries DefaultValue(""), so empty text is not written, and a message
    /// without tag 2 reads back as "" rather than null.
    /// </summary>
    private string _text = "";
    private IExtension extensionObject;

    #region constructor
    public smsg_error() {}
    #endregion
    #region given name 

    /// <summary>
    /// Required, so a code of 0 is still written.
    /// </summary>
    [ProtoMember(1, IsRequired = true, Name=@"code", DataFormat = DataFormat.TwosComplement)]
    public int code
    {
      get { return _code; }
      set { _code = value; }
    }

    [ProtoMember(2, IsRequired = false, Name=@"text", DataFormat = DataFormat.Default), DefaultValue("")]
    public string text
    {
      get { return _text; }
      set { _text = value; }
    }
    #endregion
    #region IExtensible
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    #endregion
  }
}
