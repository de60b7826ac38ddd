/*
 * Carries a native message's class and identifier to handlers, with a flag saying whether a
 * decision is wanted and a mutable error code through which deciders report their outcome on the
 * same instance.
 */
using NorveVia.Platform.NativeInterop;
using NorveVia.UI.Framework.Guards;
using System;

namespace NorveVia.Pure.RestoreTool.InteropLayer.Settings
{
	public class PragueMessageArgs : EventArgs
	{
		public PragueMessageArgs(PragueMessageClass messageClass, PragueMessageIdentifier messageIdentifier, bool shouldDecide)
		{
			_messageClass = messageClass;
			_messageIdentifier = messageIdentifier;
			// EVS_S_OK is only the starting value; for a decide message the handler base
			// overwrites it with the no-deciders code before any decider runs.
			ErrorCode = PragueErrorCode.EVS_S_OK;
			ShouldDecide = shouldDecide;

		}

		public PragueMessageClass MessageClass
		{
			get { return _messageClass; }
		}
		public PragueMessageIdentifier MessageIdentifier
		{
			get { return _messageIdentifier; }
		}
		public PragueErrorCode ErrorCode { set; get; }
		public bool ShouldDecide { private set; get; }


		private readonly PragueMessageClass _messageClass;
		private readonly PragueMessageIdentifier _messageIdentifier;
	}
}
