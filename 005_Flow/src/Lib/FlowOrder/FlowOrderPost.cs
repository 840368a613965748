/*
 * Posts an order summary to a web service. Post wraps the FlowOrderStore in a
 * WebServiceFlowOrderMessage, serializes it to XML, adds it as a form item and returns the
 * response body, which is null when PostSubmitter.Post gives null.
 */
using System;
using System.Configuration;
using Flow.Lib.Web;
using Flow.Lib.Persister;

namespace Flow.Lib.FlowOrder
{
    public class FlowOrderPost
    {
        private PostSubmitter PostSubmitter { get; set; }

        public FlowOrderPost() : this(new PostSubmitter()) { }
        public FlowOrderPost(PostSubmitter postsubmitter)
        {
            PostSubmitter = postsubmitter;
        }

        public string Post(FlowOrderStore src)
        {
            WebServiceFlowOrderMessage ErrorMess = new WebServiceFlowOrderMessage();
            ErrorMess.FlowOrderStore = src;
            
            // The FlowOrderServiceUrl app setting, when present, replaces the built-in address.
            PostSubmitter.Url = ConfigurationManager.AppSettings["FlowOrderServiceUrl"] ?? "https://service.example/activationservice/floworder";
            PostSubmitter.Type = PostSubmitter.PostTypeEnum.Post;
            PostSubmitter.PostItems.Add("WebServiceFlowOrderMessage", ObjectSerializer.ToXmlString(new WebServiceFlowOrderMessage() { FlowOrderStore = src }));
            string result = PostSubmitter.Post();
            if (result == null)
            {
                return null;
            }
            return result;
        }
    }




    /// <summary>
    /// Serialized envelope; Post fills only FlowOrderStore and leaves ErrorMsg unset.
    /// </summary>
    public class WebServiceFlowOrderMessage
    {
        public FlowOrderStore FlowOrderStore { get; set; }
        public string ErrorMsg { get; set; }
        public WebServiceFlowOrderMessage() { }
    }
}
