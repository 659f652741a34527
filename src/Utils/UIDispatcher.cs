/*
 * Runs actions on the UI thread from any thread. When the caller is already on that thread the
 * action runs inline, so it may finish before BeginInvoke returns; otherwise it is queued on the
 * application's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Pelretix.Utils
{
    public static class UIDispatcher
    {
        static Dispatcher Dispatcher;

        public static void BeginInvoke(Action action)
        {
            // The dispatcher is fetched once, on first use, and cached.
            if (Dispatcher == null)
                Dispatcher = Deployment.Current.Dispatcher;
            if (Dispatcher.CheckAccess())
            {
                action();
                return;
            }
            Dispatcher.BeginInvoke(action);
        }

        public static void BeginInvoke<T>(Action<T> action, T parameter)
        {
            if (Dispatcher == null)
                Dispatcher = Deployment.Current.Dispatcher;
            if (Dispatcher.CheckAccess())
            {
                action(parameter);
                return;
            }
            Dispatcher.BeginInvoke(action, parameter);
        }
    }
}
