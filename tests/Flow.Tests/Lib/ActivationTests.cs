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
        public void AGrantHoldsOnlyOnThisComputerAndUntilItsEnd()
        {
            var validator = new ActivationValidator(_activationFile);
            validator.GrantActivation("Flow 1 Beta", 1);
            Assert.True(validator.FeatureIsEnabled("Flow 1 Beta"));
            Assert.False(validator.FeatureIsEnabled("Other Feature"));

            ActivationStore store = validator.Repository.Load();
            string thisComputer = store.ComputerId;
            store.ComputerId = "0000-0000-0000-0000";
            validator.Repository.Save(store);
            Assert.False(validator.FeatureIsEnabled("Flow 1 Beta"));

            store.ComputerId = thisComputer;
            store.ActivatedEnd = DateTime.Now.AddMinutes(-1);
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
