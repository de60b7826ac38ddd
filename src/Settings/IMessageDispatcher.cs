/*
 * Declares a single event through which message arguments are delivered to subscribers.
 */
using System;
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.UI.Framework.Eka.NativeStructs;

namespace NorveVia.Pure.RestoreTool.InteropLayer.Settings
{
  public interface IMessageDispatcher
  {
    event EventHandler<PragueMessageArgs> MessageReceived;
  }
}
