using System;
using System.Configuration;
using System.Net;
using Flow.Lib.Persister;
using Flow.Lib.Web;

namespace Flow.Lib.Activation
{
    /// <summary>
    /// Asks the activation service to activate a key for this computer. The service's address
    /// is the ActivationServiceUrl setting of the program's .config file; without it nothing is
    /// sent and the activation fails as if offline.
    /// </summary>
    public class WebServiceActivator
    {
        public const string ServiceUrlSetting = "ActivationServiceUrl";

        private PostSubmitter PostSubmitter { get; set; }

        public WebServiceActivator() : this(new PostSubmitter()) { }

        public WebServiceActivator(PostSubmitter postSubmitter)
        {
            PostSubmitter = postSubmitter;
        }

        /// <summary>
        /// Sends the activation details (key, computer id, fingerprint, name) and returns the
        /// activation the service answers with. Throws WebException when the service cannot be
        /// reached or its answer is not an activation.
        /// </summary>
        public ActivationStore Activate(ActivationStore details)
        {
            string serviceUrl = ConfigurationManager.AppSettings[ServiceUrlSetting];
            if (string.IsNullOrEmpty(serviceUrl))
                throw new WebException("No activation service address is set (" + ServiceUrlSetting + ").");

            PostSubmitter.Url = serviceUrl.TrimEnd('/') + "/activate";
            PostSubmitter.Type = PostSubmitter.PostTypeEnum.Post;
            PostSubmitter.PostItems.Add("ActivationStore", ObjectSerializer.ToXmlString(details));
            string reply = PostSubmitter.Post();
            if (string.IsNullOrEmpty(reply))
                throw new WebException("The activation service did not answer.");
            try
            {
                return ObjectSerializer.FromXmlString<ActivationStore>(reply);
            }
            catch (InvalidOperationException e)
            {
                throw new WebException("The activation service's answer is not an activation: " + reply, e);
            }
        }
    }
}
