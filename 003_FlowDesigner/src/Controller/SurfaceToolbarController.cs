/*
 * Declares a toolbar controller class whose only member is an empty parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Flow.Designer.Model;
using Flow.Designer.Model.Designer;
using Flow.Designer.View;
using Flow.Lib.Helpers;

namespace Flow.Designer.Controller
{
	public class SurfaceToolbarController
	{
		public SurfaceToolbarController()
		{
		}
	}
}
