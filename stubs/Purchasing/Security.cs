// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and the obfuscated key
// classes the IAP tools generate (GooglePlayTangle, AppleTangle): there is no key here, so the validator
// refuses every receipt, as the real one refuses a receipt it cannot verify.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
    }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new IAPSecurityException("No key to verify the receipt with: the receipt is refused.");
        }
    }

    /// <summary>The Google Play public key: none here.</summary>
    public class GooglePlayTangle
    {
        public static byte[] Data() => new byte[0];
    }

    /// <summary>The Apple root certificate: none here.</summary>
    public class AppleTangle
    {
        public static byte[] Data() => new byte[0];
    }
}
