/*
 * Extends Emailer with a settable ProjectController reference, and its two-argument constructor
 * chains to the three-argument one with showProgress set to true.
 */
using Flow.Lib.Net;
using Flow.Lib.Helpers;
using System.Windows;
using Flow.Lib;

namespace Flow.Controller.Project
{
    public class ProjectEmailer : Emailer
    {
        public ProjectController ProjectController
        {
            get;
            set;
        }

        public ProjectEmailer(string subject, string body) : this(subject, body, true)
        {
        }

        public ProjectEmailer(string subject, string body, bool showProgress) : base(subject, body, showProgress)
        {
        }
    }
}
