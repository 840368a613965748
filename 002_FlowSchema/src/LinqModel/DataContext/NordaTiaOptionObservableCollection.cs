/*
 * A plain list of NordaTiaOption filled from the given sequence; it raises no change
 * notifications.
 */
using System.Collections.Generic;

namespace Flow.Schema.LinqModel.DataContext
{
    public class NordaTiaOptionObservableCollection : List<NordaTiaOption>
    {
        public NordaTiaOptionObservableCollection(IEnumerable<NordaTiaOption> options) : base(options)
        {
        }
    }
}
