/*
 * Rejects every workspace in Validate and returns an empty path from CreateNewWorkspace.
 */
using Flow;
using Flow.Controls;

namespace Flow.Helpers.FlowController
{
	public class ProjectWorkspaceValidator
	{

		public bool Validate(string projectWorkspace)
		{
			return false;
		}

		public string CreateNewWorkspace()
		{
			return "";
		}
	}
}
