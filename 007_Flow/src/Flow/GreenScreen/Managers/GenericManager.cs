/*
 * Serves as a base for managers and keeps the PanelData passed at construction; the parameterless
 * constructor stores null.
 */
using Flow.GreenScreen.Data;

namespace Flow.GreenScreen.Managers
{
    public class GenericManager
    {
        protected PanelData _data;
        public GenericManager()
            : this(null)
        {

        }
        public GenericManager(PanelData data)
        {
            this._data = data;
        }
    }
}
