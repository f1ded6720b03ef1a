// Stand-in for TonSdk.Core (TON addresses and coin amounts), with the members src/ calls.
using System;
using System.Globalization;

namespace TonSdk.Core
{
    public enum AddressType { Raw, Base64 }

    public class Address
    {
        readonly string m_value;
        bool m_bounceable = true;
        public Address(string value) { m_value = value; }
        public Address IsBounceable(bool value) { m_bounceable = value; return this; }
        /// <summary>
        /// Returns the given string for either type, unlike TonSdk, which formats it as raw or
        /// base64.
        /// </summary>
        public string ToString(AddressType type) => m_value;
        public override string ToString() => m_value;
    }

    public class Coins
    {
        readonly decimal m_value;
        Coins(decimal value) { m_value = value; }
        /// nano units (10^-decimals) to coins.
        public static Coins FromNano(object value, int decimals = 9) =>
            new Coins(Convert.ToDecimal(value, CultureInfo.InvariantCulture) / (decimal)Math.Pow(10, decimals));
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
    }
}
