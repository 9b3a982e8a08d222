// Stand-in for Unity IAP's UnityEngine.Purchasing.Security namespace (receipt validation), which
// src/Purchaser.cs imports but does not call: only its failure type.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException() { }
        public IAPSecurityException(string message) : base(message) { }
    }
}
