/*
 * Declares an empty internal class; it holds no state and no behavior.
 */
using NLog;
using Flow.Controller.Project;
using Flow.Lib.Helpers;
using Flow.Lib.Persister;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using System.Windows.Threading;

namespace Flow.Controller.Capture
{
    class GrayCardController
    {
    }
}
