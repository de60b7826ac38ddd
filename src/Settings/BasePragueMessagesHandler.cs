/*
 * Routes messages from a native message dispatcher to handlers registered by derived classes,
 * matching each message against filters built from its class, its identifier and, for profile
 * messages, a parsed profile name. Plain listeners sit in one multimap and are called for every
 * matching filter, each handing its handler call to the UI thread through Executers.InUiAsync.
 * Deciders sit in another multimap and run synchronously, in filter order, until one writes an
 * error code other than the no-deciders code. Listener registrations hold their handlers through
 * weak wrappers whose cleanup callback removes them again through a backlink table, and one lock
 * guards all three tables.
 */
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Structs;
using NorveVia.UI.Framework.Eka.NativeStructs;
using NorveVia.UI.Framework.Events;
using NorveVia.UI.Framework.Exceptions;
using NorveVia.UI.Framework.Extensions.Enumerables;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.Threading.Executing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace NorveVia.Pure.RestoreTool.InteropLayer.Settings
{
	public abstract class BasePragueMessagesHandler
	{
		/// <summary>
		/// Subscribes at once, so a message raised before a derived constructor registers anything
		/// finds no listeners or deciders.
		/// </summary>
		protected BasePragueMessagesHandler(IMessageDispatcher dispatcher)
		{
			Guard.ArgumentIsNotNull(dispatcher, "dispatcher");
			Trace = ComponentTracer.Get("Settings", this, false);
			_dispatcher = dispatcher;
			_dispatcher.MessageReceived += ProcessPragueMessage;
		}

		protected void ProcessPragueMessage(object sender, PragueMessageArgs args)
		{
			MessageFilter[] filters = GetFiltersByMessage(args);

			if (args.ShouldDecide)
			{
				// A message already marked decided is not offered to the deciders again.
				if (args.ErrorCode == PragueErrorCode.ErrorHasBeenDecided)
				{
					Trace.TraceInformation($"Skip processing prague message - already decided MessageClass='{args.MessageClass}' MessageIdentifier='{args.MessageIdentifier}' ProfileName={GetProfileName(args)}");
					return;
				}

				Action<PragueMessageArgs>[] deciders;
				lock (_syncObject)
				{
					// Deciders are copied under the lock and called outside it, so a decider can
					// register handlers without deadlocking. The order follows the filters, from
					// the profile-qualified ones first to class+identifier, class and identifier.
					deciders = filters.SelectMany(_deciders.GetValues).ToArray();
				}

				// The no-deciders code is the sentinel: a decider that leaves it in place passes
				// the message on, and any other value stops the loop and stands as the answer.
				args.ErrorCode = PragueErrorCode.EVS_E_DISPATCHER_NO_DECIDING_LISTENERS;
				foreach (var decider in deciders)
				{
					decider(args);
					Trace.TraceInformation($"decided for {args.MessageIdentifier} with code {args.ErrorCode} MessageClass='{args.MessageClass}' ProfileName={GetProfileName(args)}");
					if (args.ErrorCode != PragueErrorCode.EVS_E_DISPATCHER_NO_DECIDING_LISTENERS)
						return;
				}

				// Reaching here means the code still holds the no-deciders value; the two traces
				// only tell an empty list apart from deciders that all passed.
				if (deciders.Length == 0)
				{
					Trace.TraceWarning($"No handlers found for MessageClass='{args.MessageClass}' MessageIdentifier='{args.MessageIdentifier}' ProfileName={GetProfileName(args)}");
				}
				else
				{
					Trace.TraceInformation($"Message handled but no deciders found for MessageClass='{args.MessageClass}' MessageIdentifier='{args.MessageIdentifier}' ProfileName={GetProfileName(args)}");
				}

				return;
			}

			Action<PragueMessageArgs>[] listeners;
			lock (_syncObject)
			{
				// A handler registered under several filters that all match this message appears,
				// and runs, once per filter.
				listeners = filters.SelectMany(_listeners.GetValues).ToArray();
			}

			if (listeners.None())
				Trace.TraceWarning($"No listeners found for MessageClass='{args.MessageClass}' MessageIdentifier='{args.MessageIdentifier}' ProfileName={GetProfileName(args)}");
			else
			{
				Trace.TraceInformation($"{listeners.Length} listeners found for MessageClass='{args.MessageClass}' MessageIdentifier='{args.MessageIdentifier}' ProfileName={GetProfileName(args)}. Start processing Prague message.");
				// Both kinds of invoker hand the handler call to Executers.InUiAsync instead of
				// calling it on this thread.
				foreach (var handler in listeners)
					handler(args);
				Trace.TraceInformation($"Finish processing Prague message.");
			}
		}

		private static MessageFilter[] GetFiltersByMessage(PragueMessageArgs message)
		{
			var filters = new[]
			{
                // message class + message identifier
                new MessageFilter(message.MessageClass, message.MessageIdentifier),
				// message class only
				new MessageFilter(message.MessageClass),
				// message identifier only
				new MessageFilter(null, message.MessageIdentifier)
			};

			// Only a profile message whose name parses gets the three extra filters, so filters
			// carrying a profile name match nothing else.
			if (TryGetProfileName(message as PragueMessageArgs<IUnknownStruct>, out ProfileName profileName, out _))
				// profile name + message class + message identifier (this is most strict filter)
				// profile name + message class
				// profile name + message identifier
				filters = filters.Select(filter => filter.AddProfileName(profileName)).Concat(filters).ToArray();

			return filters;
		}

		private static string GetProfileName(PragueMessageArgs message)
		{
			// Used only for tracing; a message without a readable profile gives null, which
			// interpolates as empty text.
			return TryGetProfileName(message as PragueMessageArgs<IUnknownStruct>, out ProfileName profileName, out string name) ? $"'{name}' ({profileName.ToString()})" : null;
		}

		private static bool TryGetProfileName(PragueMessageArgs<IUnknownStruct> args, out ProfileName profileName, out string name)
		{
			// Outputs are cleared first so every false return leaves them at 0 and null; name is
			// set before parsing, so it can be non-null even when the parse fails and false is
			// returned.
			profileName = 0;
			name = null;
			if (args == null || !args.IsProfileMessage)
				return false;
			ProfileBase profileBase = args.Message as ProfileBase;
			if (profileBase == null)
				return false;
			name = profileBase.name;
			return ProfileNameConverter.TryParseNativeName(profileBase.name, ref profileName);
		}

		protected void AddMessageHandler(MessageFilter filter, EventHandler<PragueMessageArgs> handler)
		{
			// The cleanup callback receives the wrapper, which is also the backlink key
			// AddListener stores, so RemoveWeakHandler can find the invoker to drop.
			EventHandler<PragueMessageArgs> weakHandler = WeakEventHandlerFactory.Wrap(handler, eh => RemoveWeakHandler(filter, eh));
			// The untyped handler receives the original args instance.
			Action<PragueMessageArgs> invoker = (args) => Executers.InUiAsync(() => weakHandler(this, args));
			AddListener(filter, invoker, weakHandler);
		}

		protected void AddTypedMessageHandler<TMessage>(MessageFilter filter, EventHandler<PragueMessageArgs<TMessage>> handler) where TMessage : class, IUnknownStruct
		{
			EventHandler<PragueMessageArgs<TMessage>> weakHandler = WeakEventHandlerFactory.Wrap(handler, eh => RemoveWeakHandler(filter, eh));
			// Messages whose payload is not a TMessage are dropped by InvokeTyped, with only
			// TryGetPayload's trace.
			AddListener(filter, (args) => InvokeTyped<TMessage>(args, weakHandler), weakHandler);
		}

		protected void SetDecider<TMessage>(MessageFilter filter, Action<TMessage> handler) where TMessage : class, IUnknownStruct
		{
			// Deciders get no weak wrapper or backlink, so they stay registered for the life of
			// this object.
			lock (_syncObject)
			{
				// Marks the message decided only when the payload is a TMessage; otherwise the
				// code is left unchanged and the next decider is tried.
				_deciders.Add(filter, (m) => InvokeTypedHandler(m, handler));
			}
		}

		protected void SetDecider<TMessage>(MessageFilter filter, Decider<TMessage> handler) where TMessage : class, IUnknownStruct
		{
			lock (_syncObject)
			{
				// The decider's RequestResult becomes the error code; NoDeciders maps back to the
				// sentinel, so returning it passes the message on just as a payload mismatch does.
				_deciders.Add(filter, (args) => InvokeTypedDecider(args, handler));
			}
		}

		protected void SetDecider(MessageFilter filter, Action handler)
		{
			lock (_syncObject)
			{
				// Ignores the payload and always marks the message decided, so no later decider
				// runs.
				_deciders.Add(filter, (message) => { handler(); message.ErrorCode = PragueErrorCode.ErrorHasBeenDecided; });
			}
		}

		private void InvokeTyped<TMessage>(PragueMessageArgs message, Delegate handler)
			where TMessage : class, IUnknownStruct
		{
			if (TryGetPayload<TMessage>(message, out var payload))
			{
				// A fresh args object with shouldDecide false is built, so the handler sees the
				// typed payload but any ErrorCode it sets does not reach the original message.
				var args = new PragueMessageArgs<TMessage>(message.MessageClass, message.MessageIdentifier, false, payload);
				var typedHandler = (EventHandler<PragueMessageArgs<TMessage>>)handler;

				Executers.InUiAsync(() => typedHandler(this, args));
			}
		}

		private void InvokeTypedHandler<TMessage>(PragueMessageArgs message, Action<TMessage> handler) where TMessage : class, IUnknownStruct
		{
			if (TryGetPayload<TMessage>(message, out var payload))
			{
				handler(payload);
				message.ErrorCode = PragueErrorCode.ErrorHasBeenDecided;
			}
		}

		private void InvokeTypedDecider<TMessage>(PragueMessageArgs message, Decider<TMessage> handler) where TMessage : class, IUnknownStruct
		{
			if (TryGetPayload<TMessage>(message, out var payload))
			{
				message.ErrorCode = ConvertResultToErrorCode(handler(payload));
			}
			else
			{
				// A payload mismatch leaves the error code as it was and only traces.
				Trace.TraceWarning($"Decider is missing for: Msg={message.MessageClass}, MsgId={message.MessageIdentifier}");
			}
		}

		private static PragueErrorCode ConvertResultToErrorCode(RequestResult result)
		{
			switch (result)
			{
				case RequestResult.Cancelled:
					return PragueErrorCode.EVS_E_DECIDING_CANCELLED;
				case RequestResult.Decided:
					return PragueErrorCode.ErrorHasBeenDecided;
				case RequestResult.Abandoned:
					return PragueErrorCode.EVS_S_SKIP_MESSAGE;
				case RequestResult.Timeout:
					return PragueErrorCode.EVS_S_MESSAGE_TIMEOUT;
				case RequestResult.NoDeciders:
					return PragueErrorCode.EVS_E_DISPATCHER_NO_DECIDING_LISTENERS;
				default:
					// A value outside the five cases throws, and the exception leaves
					// ProcessPragueMessage through the decider loop.
					throw new UnexpectedValueException(result);
			}
		}

		private bool TryGetPayload<TMessage>(PragueMessageArgs message, out TMessage payload)
		   where TMessage : class, IUnknownStruct
		{
			// Only PragueMessageArgs<IUnknownStruct> carries a payload; any other args yield false
			// with no trace.
			if (!(message is PragueMessageArgs<IUnknownStruct> typedArgs))
			{
				payload = null;
				return false;
			}

			payload = typedArgs.Message as TMessage;

			// A null payload gives false without a warning; only a payload of another struct type
			// is traced.
			if (typedArgs.Message != null && payload == null)
			{
				Trace.TraceWarning($"Unexpected struct: {typedArgs.Message.GetType()}");
			}

			return payload != null;
		}

		private void AddListener(MessageFilter filter, Action<PragueMessageArgs> invoker, object weakObject)
		{
			lock (_syncObject)
			{
				_listeners.Add(filter, invoker);
				// A null weak object stores no backlink, so such a listener cannot be removed by
				// RemoveWeakHandler.
				if (weakObject != null)
					_backlinks.Add(weakObject, invoker);
			}
		}

		private void RemoveWeakHandler(MessageFilter filter, object handler)
		{
			lock (_syncObject)
			{
				// A handler already removed, or never registered, only traces and returns.
				if (!_backlinks.TryGetValue(handler, out var listener))
				{
					Trace.TraceInformation($"message handler for {filter} in back links");
					return;
				}

				// MultiMap.Remove drops the first equal delegate, and the filter's list stays in
				// the map even when it empties.
				_listeners.Remove(filter, listener);
				_backlinks.Remove(handler);
				Trace.TraceInformation($"message handler for {filter} removed");
			}
		}

		/// <summary>
		/// Maps one key to an ordered list of values, keeping duplicates; it has no locking of its
		/// own, so every use here sits under _syncObject.
		/// </summary>
		private sealed class MultiMap<TKey, TValue>
		{
			public void Add(TKey key, TValue value)
			{
				if (!_container.TryGetValue(key, out var list))
				{
					list = new List<TValue>();
					_container.Add(key, list);
				}

				list.Add(value);
			}

			public void Remove(TKey key, TValue value)
			{
				if (_container.TryGetValue(key, out var list))
					list.Remove(value);
			}

			public IList<TValue> GetValues(TKey key)
			{
				// The read-only wrapper still views the live list, which is why callers copy it
				// with ToArray before leaving the lock.
				if (_container.TryGetValue(key, out var list))
					return list.AsReadOnly();

				// Unknown keys share one empty list instead of allocating one per lookup.
				return _emptyList;
			}

			private readonly Dictionary<TKey, List<TValue>> _container = new Dictionary<TKey, List<TValue>>();
			private readonly IList<TValue> _emptyList = new List<TValue>().AsReadOnly();
		}

		/// <summary>
		/// Value-equal key for the multimaps: two filters are equal when class, identifier and
		/// profile name all match, with null standing for an unspecified part, so a class-only
		/// filter matches only lookups that also leave the identifier null.
		/// </summary>
		protected sealed class MessageFilter : IEquatable<MessageFilter>
		{
			public MessageFilter(
				PragueMessageClass? messageClass,
				PragueMessageIdentifier? messageIdentifier = null,
				ProfileName? profileName = null)
			{
				Trace = ComponentTracer.Get("Settings", this, false);
				_messageClass = messageClass;
				_messageIdentifier = messageIdentifier;
				ProfileName = profileName;
				TraceInfo(".ctor");
			}

			/// <summary>
			/// Traces finalization alongside the constructor trace, to follow the lifetimes of
			/// filter instances.
			/// </summary>
			~MessageFilter()
			{
				TraceInfo(".dctor");
			}

			public override int GetHashCode()
			{
				// A null nullable hashes to 0, so a class-only filter without profile hashes as
				// the class alone.
				return _messageClass.GetHashCode()
					^ _messageIdentifier.GetHashCode()
					^ ProfileName.GetHashCode();
			}

			public bool Equals(MessageFilter other)
			{
				return _messageClass == other._messageClass
					&& _messageIdentifier == other._messageIdentifier
					&& ProfileName == other.ProfileName;
			}

			public override bool Equals(object obj)
			{
				return obj is MessageFilter msgFilter && Equals(msgFilter);
			}

			/// <summary>
			/// Lets callers pass a bare message class or identifier where a filter is expected.
			/// </summary>
			public static implicit operator MessageFilter(PragueMessageClass messageClass)
			{
				return new MessageFilter(messageClass);
			}

			public static implicit operator MessageFilter(PragueMessageIdentifier messageIdentifier)
			{
				return new MessageFilter(null, messageIdentifier);
			}

			/// <summary>
			/// Returns a new filter and leaves the receiver unchanged, which GetFiltersByMessage
			/// relies on when it concatenates the originals.
			/// </summary>
			public MessageFilter AddProfileName(ProfileName profileName)
			{
				return new MessageFilter(_messageClass, _messageIdentifier, profileName);
			}

			private void TraceInfo(string msg)
			{
				// base.GetHashCode is the object's identity hash, not the value hash, so equal
				// filters still trace as separate instances.
				Trace.TraceInformation($"MessageFilter: {msg} {this} hc={base.GetHashCode()}");
			}

			public override string ToString()
			{
				// Null parts print empty, so a class-only filter without profile reads as the
				// class followed by '::Any'.
				return $"{_messageClass}:{_messageIdentifier}:{(ProfileName.HasValue ? ProfileName.Value.ToString() : "Any")}";
			}

			public ProfileName? ProfileName { get; private set; }

			private readonly PragueMessageClass? _messageClass;
			private readonly PragueMessageIdentifier? _messageIdentifier;

			private readonly ComponentTracer Trace;
		}

		/// <summary>
		/// The in modifier lets a decider written for a base struct type be used where a more
		/// derived TMessage is expected.
		/// </summary>
		public delegate RequestResult Decider<in TMessage>(TMessage message) where TMessage : IUnknownStruct;

		/// <summary>
		/// Guards _listeners, _backlinks and _deciders together.
		/// </summary>
		private readonly object _syncObject = new object();
		private readonly MultiMap<MessageFilter, Action<PragueMessageArgs>> _listeners = new MultiMap<MessageFilter, Action<PragueMessageArgs>>();
		/// <summary>
		/// Maps each weak wrapper to the invoker made for it, so the wrapper's cleanup can remove
		/// that exact delegate.
		/// </summary>
		private readonly Dictionary<object, Action<PragueMessageArgs>> _backlinks = new Dictionary<object, Action<PragueMessageArgs>>();
		private readonly MultiMap<MessageFilter, Action<PragueMessageArgs>> _deciders = new MultiMap<MessageFilter, Action<PragueMessageArgs>>();
		private readonly IMessageDispatcher _dispatcher;
		private readonly ComponentTracer Trace;
	}
}
