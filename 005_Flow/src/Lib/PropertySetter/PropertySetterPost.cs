/*
 * Builds the service address from app settings, posts the store as XML through a PostSubmitter
 * (injected or created) and returns the service's reply text unchanged.
 */
using System.Configuration;
using Flow.Lib.Activation;
using Flow.Lib.Persister;
using Flow.Lib.Web;

namespace Flow.Lib.PropertySetter
{
    /// <summary>
    /// Sends a PropertySetterStore to the activation service (the ActivationServiceUrl setting;
    /// nothing is sent without it) and returns its answer.
    /// </summary>
    public class PropertySetterPost
    {
        private PostSubmitter PostSubmitter { get; set; }

        public PropertySetterPost() : this(new PostSubmitter()) { }

        public PropertySetterPost(PostSubmitter postSubmitter)
        {
            PostSubmitter = postSubmitter;
        }

        public string Post(PropertySetterStore src)
        {
            string serviceUrl = ConfigurationManager.AppSettings[WebServiceActivator.ServiceUrlSetting];
            if (string.IsNullOrEmpty(serviceUrl))
                return null;
            PostSubmitter.Url = serviceUrl.TrimEnd('/') + "/propertySetter";
            PostSubmitter.Type = PostSubmitter.PostTypeEnum.Post;
            // The whole store travels XML-serialized in a single form field.
            PostSubmitter.PostItems.Add("PropertySetterStore", ObjectSerializer.ToXmlString(src));
            return PostSubmitter.Post();
        }
    }
}
