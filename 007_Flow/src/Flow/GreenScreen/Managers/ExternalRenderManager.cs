/*
 * Declares an internal class with a parameterless constructor that does nothing, so an instance
 * carries no state.
 */
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Managers.Data;
using Flow.GreenScreen.Managers.Panels;
using Flow.GreenScreen.Managers.Tools;
using Flow.GreenScreen.NamedPipes;
using Flow.GreenScreen.Panels;
using System.Windows;
using System.Windows.Controls;

namespace Flow.GreenScreen.Managers
{
    class ExternalRenderManager
    {

        public ExternalRenderManager()
        {

        }

    }
}
