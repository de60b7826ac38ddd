/*
 * Extends the message dispatcher with calls to register as a client and to unregister.
 */
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.UI.Framework.Eka.NativeStructs;

namespace NorveVia.Pure.RestoreTool.InteropLayer.Settings
{
  public interface IPragueMessageDispatcher : IMessageDispatcher
  {
    void RegisterClient();

    void Unregister();
  }
}
