/*
 * Adds a typed payload to message arguments, plus a profile-message flag. The payload is either
 * supplied directly or built by a factory on first access.
 */
using System;
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.UI.Framework.Eka.NativeStructs;
using NorveVia.UI.Framework.Guards;

namespace NorveVia.Pure.RestoreTool.InteropLayer.Settings
{
  public class PragueMessageArgs<TMessage> : PragueMessageArgs
    where TMessage : class, IUnknownStruct
  {
    public PragueMessageArgs(PragueMessageClass messageClass, PragueMessageIdentifier messageIdentifier, bool shouldDecide, TMessage message)
      : base(messageClass, messageIdentifier, shouldDecide)
    {
      Guard.ArgumentIsNotNull(message);

      // Wrapping the ready object in a Lazy lets both constructors share one field and one Message
      // getter.
      _message = new Lazy<TMessage>(() => message);
      _isProfileMessage = message is ProfileBase;
    }

    public PragueMessageArgs(PragueMessageClass messageClass, PragueMessageIdentifier messageIdentifier, bool shouldDecide, bool isProfileMessage, Func<TMessage> messageFactory)
      : base(messageClass, messageIdentifier, shouldDecide)
    {
      Guard.ArgumentIsNotNull(messageFactory);

      _message = new Lazy<TMessage>(messageFactory);
      // The flag is passed in because testing the type here would force the factory to run early.
      _isProfileMessage = isProfileMessage;
    }

    /// <summary>
    /// The first read runs the factory once, and later reads return the same object.
    /// </summary>
    public TMessage Message => Guard.EnsureArgumentIsNotNull(_message.Value);

    public bool IsProfileMessage => _isProfileMessage;

    private readonly Lazy<TMessage> _message;
    private readonly bool _isProfileMessage;
  }
}
