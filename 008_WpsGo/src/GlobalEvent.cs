/*
 * Static event hub that lets windows react to app-wide signals: each method raises its event with
 * a null sender, and does nothing when no handler is attached. Static events keep their
 * subscribers alive, so windows must unsubscribe when they close.
 */
using System;

namespace WpsGo
{
    public static class GlobalEvent
    {
        public static event EventHandler OnCloseApp;
        public static event EventHandler OnFreeMutex;
        public static event EventHandler OnFreeMutexAndRestart;
        public static event EventHandler OnAskReconnect;
        public static event EventHandler OnClientReconnected;

        public static void CloseApp()
        {
            OnCloseApp?.Invoke(null, null);
        }

        public static void FreeMutex()
        {
            OnFreeMutex?.Invoke(null, null);
        }

        public static void FreeMutexAndRestart()
        {
            // Only this event passes EventArgs.Empty; the others pass null, so their handlers must
            // not read e.
            OnFreeMutexAndRestart?.Invoke(null, EventArgs.Empty);
        }

        public static void AskReconnect()
        {
            OnAskReconnect?.Invoke(null, null);
        }

        public static void ClientReconnected()
        {
            OnClientReconnected?.Invoke(null, null);
        }

        /// <summary>
        /// Starts as true and changes only through SetDictionaryCallback.
        /// </summary>
        public static bool CanDictionaryProcessUrl { get; private set; } = true;

        public static void SetDictionaryCallback(bool isEnabled)
        {
            CanDictionaryProcessUrl = isEnabled;
        }
    }
}
