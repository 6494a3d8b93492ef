using System;
using System.Collections.Generic;
using WpsCommon;

namespace WpsClient
{
    /// <summary>
    /// Routes packets to listeners by the packet's exact runtime type. A listener registered for a
    /// base type is not called for derived packets.
    /// </summary>
    public static class EventListener
    {
        public delegate void GameEventListener<T>(T e) where T : PacketBase;

        private static readonly Dictionary<Type, GameEventListener> gameEventToListenerMap = new Dictionary<Type, GameEventListener>();
        /// <summary>
        /// Keyed by the caller's delegate so RemoveListener can find the wrapper it was given.
        /// Delegates with the same method and target compare equal, so adding the same handler
        /// twice is ignored.
        /// </summary>
        private static readonly Dictionary<Delegate, GameEventListener> listenerMap = new Dictionary<Delegate, GameEventListener>();

        private delegate void GameEventListener(PacketBase e);

        public static void AddListener<T>(GameEventListener<T> listener) where T : PacketBase
        {
            AddListenerToMap(listener);
        }

        public static void RemoveListener<T>(GameEventListener<T> listener) where T : PacketBase
        {
            if (listenerMap.TryGetValue(listener, out GameEventListener methodPointer))
            {
                if (gameEventToListenerMap.TryGetValue(typeof(T), out GameEventListener value))
                {
                    value -= methodPointer;
                    // Removing the last wrapper leaves null, so the type entry is dropped rather
                    // than kept holding null.
                    if (value == null)
                        gameEventToListenerMap.Remove(typeof(T));
                    else
                        gameEventToListenerMap[typeof(T)] = value;
                }
                listenerMap.Remove(listener);
            }
        }

        /// <summary>
        /// Trigger event for all listeners registered for the packet's type.
        /// </summary>
        public static void Trigger(PacketBase e)
        {
            // Exact type lookup. A null packet throws here.
            if (gameEventToListenerMap.TryGetValue(e.GetType(), out GameEventListener value))
                value.Invoke(e);
        }

        /// <summary>
        /// Convert the user defined GameEventListener to an internal wrapper delegate and store the mapping
        /// </summary>
        private static GameEventListener AddListenerToMap<T>(GameEventListener<T> listener) where T : PacketBase
        {
            // If we already added the listener then we don't need to add it again
            if (listenerMap.ContainsKey(listener))
                return null;

            // Create the wrapper delegate
            GameEventListener methodPointer = (e) =>
            {
                // The cast holds because this wrapper is stored only under typeof(T), and Trigger
                // matches on the exact type.
                listener((T)e);
            };

            // Map the listener's original Delegate to the wrapper delegate we just created.
            listenerMap[listener] = methodPointer;

            // Map the listener's generic type T to the wrapper delegate we just created.
            if (gameEventToListenerMap.TryGetValue(typeof(T), out GameEventListener value))
            {
                value = (GameEventListener)Delegate.Combine(value, methodPointer);
                gameEventToListenerMap[typeof(T)] = value;
            }
            else
            {
                gameEventToListenerMap[typeof(T)] = methodPointer;
            }

            return methodPointer;
        }
    }
}
