// Stand-in for the payment gateway's card billing. It answers unpaid: no card is ever charged
// here. Only a test's own in-process call (Paid = true) lets a charge go through; no setting,
// file or request can.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace WalletServer
{
    public sealed class Billing
    {
        public sealed class Charge
        {
            public string TxRef, FlwRef, Otp;
            public decimal Amount;
        }

        private readonly Dictionary<string, Charge> charges = new Dictionary<string, Charge>();

        /// <summary>Whether card charges go through; false unless a test sets it.</summary>
        public bool Paid { get; set; }

        /// <summary>The OTP of the last charge, as the card holder's phone would receive it.</summary>
        public string LastOtp { get; private set; }

        /// <summary>Starts a charge for a payment reference; null when billing answers unpaid.</summary>
        public Charge Start(string txRef, decimal amount)
        {
            if (!Paid)
                return null;
            var charge = new Charge
            {
                TxRef = txRef,
                Amount = amount,
                FlwRef = "FLW-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(6)),
                Otp = RandomNumberGenerator.GetInt32(100000, 1000000).ToString()
            };
            charges[txRef] = charge;
            LastOtp = charge.Otp;
            return charge;
        }

        /// <summary>Completes the charge whose references and OTP match; null otherwise.</summary>
        public Charge Confirm(string txRef, string flwRef, string otp)
        {
            if (!Paid || txRef == null || !charges.TryGetValue(txRef, out var charge) || charge.FlwRef != flwRef || charge.Otp != otp)
                return null;
            charges.Remove(txRef);
            return charge;
        }
    }
}
