// Stand-in for Aurigma Graphics Mill: Aurigma.GraphicsMill.ColorManagementProvider, a bitmap's
// colour management settings. The engine is kept; no colour management is done.
using Aurigma.GraphicsMill.Transforms;

namespace Aurigma.GraphicsMill
{
	public class ColorManagementProvider
	{
		internal ColorManagementProvider()
		{
		}

		public ColorManagementEngine ColorManagementEngine { get; set; }
	}
}
