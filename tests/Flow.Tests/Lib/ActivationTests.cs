using System;
using System.IO;
using System.Net;
using Flow.Lib.Activation;
using Xunit;

namespace Flow.Tests.Lib
{
    public class ActivationTests
    {
        private readonly string _activationFile = Path.Combine(TestFolders.NewFolder(), "Activation.dat");

        [Fact]
        public void NothingIsGrantedWithoutAnActivation()
        {
            var validator = new ActivationValidator(_activationFile);

            Assert.False(validator.FeatureIsEnabled("Flow 1 Beta"));
            Assert.Null(validator.Repository.Load().ActivationKey);
            Assert.NotEqual(validator.DayPassValue(), validator.DayPassValue());
        }

        [Fact]
        public void AGrantTheServiceDidNotSignEnablesNothingEvenOnThisComputer()
        {
            var validator = new ActivationValidator(_activationFile);
            validator.GrantActivation("Flow 1 Beta", 1);

            ActivationStore store = validator.Repository.Load();
            Assert.Contains("Flow 1 Beta", store.Features);
            Assert.True(store.ActivatedEnd > DateTime.Now);
            Assert.False(validator.FeatureIsEnabled("Flow 1 Beta"));

            store.Signature = Convert.ToBase64String(new byte[128]);
            validator.Repository.Save(store);
            Assert.False(validator.FeatureIsEnabled("Flow 1 Beta"));
        }

        [Fact]
        public void WithoutAServiceAddressTheActivatorSendsNothingAndFails()
        {
            var details = new ActivationStore { ActivationKey = "KEY-1", ComputerName = "PC" };

            Assert.Throws<WebException>(() => new WebServiceActivator().Activate(details));
        }
    }
}
