/*
 * Extension running an action on a user control's dispatcher thread, invoking synchronously when
 * called from another thread.
 */
using System.Threading;
using System.Windows.Controls;

namespace Flow.View {
    public static class UserControlExtensions {
        public static void InvokeIfRequired(this UserControl uc, System.Action a) {
            if (Thread.CurrentThread != uc.Dispatcher.Thread) {
                uc.Dispatcher.Invoke(a);
            } else {
                a();
            }
        }
    }
}
