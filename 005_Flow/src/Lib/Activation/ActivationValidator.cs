using System;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace Flow.Lib.Activation
{
    /// <summary>
    /// Tells whether the activation file grants a feature to this computer: the grant must be
    /// signed by the activation service, the feature granted, the grant not expired, and made for
    /// this computer (its machine id, or its fingerprint where the machine id cannot be read).
    /// </summary>
    public class ActivationValidator
    {
        static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The activation service's public key (RSA key XML), which only the service's key pair
        /// can satisfy.
        /// </summary>
        private const string ServicePublicKey = "<activation-service-public-key>";

        public ActivationValidator(string activationFilePath)
        {
            Repository = new ActivationRepository(activationFilePath);
            MachineInfo = new MachineInfo();
        }

        public ActivationRepository Repository { get; private set; }
        public MachineInfo MachineInfo { get; private set; }

        public bool FeatureIsEnabled(string feature)
        {
            ActivationStore store = Repository.Load();
            if (store.Features == null || !store.Features.Contains(feature))
                return false;
            if (DateTime.Now >= store.ActivatedEnd)
                return false;
            return IsThisComputer(store.ComputerId) && IsSignedByService(store);
        }

        private static bool IsSignedByService(ActivationStore store)
        {
            try
            {
                string grant = string.Join(",", store.Features) + "|" + store.ActivatedEnd.ToString("o") + "|" + store.ComputerId;
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(ServicePublicKey);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(grant), "SHA256", Convert.FromBase64String(store.Signature));
                }
            }
            catch (Exception e)
            {
                logger.Info("Activation signature not verified: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// The day pass key is given out by support from the activation service; this computer
        /// has no means to work it out. The value is new and random on every call, so no key the
        /// user types matches it.
        /// </summary>
        public string DayPassValue()
        {
            return Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Grants the feature to this computer for the given number of days from now.
        /// </summary>
        public void GrantActivation(string feature, int days)
        {
            ActivationStore store = Repository.Load();
            if (!store.Features.Contains(feature))
                store.Features.Add(feature);
            store.ActivatedEnd = DateTime.Now.AddDays(days);
            store.ComputerId = ThisComputerId();
            Repository.Save(store);
        }

        private bool IsThisComputer(string computerId)
        {
            if (string.IsNullOrEmpty(computerId))
                return false;
            return computerId == TryGet(MachineInfo.GenerateMachineId) || computerId == TryGet(FingerPrint.NewValue);
        }

        private string ThisComputerId()
        {
            return TryGet(MachineInfo.GenerateMachineId) ?? FingerPrint.NewValue();
        }

        private static string TryGet(Func<string> id)
        {
            try
            {
                return id();
            }
            catch (Exception e)
            {
                logger.Info("Computer identity not available: " + e.Message);
                return null;
            }
        }
    }
}
