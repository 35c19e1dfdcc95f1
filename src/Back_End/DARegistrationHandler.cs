using Microsoft.Win32;
using SellerLicensing;

namespace DupeAway.Back_End
{
    /// <summary>
    /// Checks registration keys with the seller's licence check and keeps the key in the current
    /// user's registry.
    /// </summary>
    public class DARegistrationHandler
    {
        public enum DARegistrationKeyType { Invalid, Valid }

        private const string RegistryKeyPath = @"Software\DupeAway";
        private const string RegistryValueName = "RegistrationKey";

        /// <summary>
        /// No key is Invalid; any other key is what the seller's licence check says of it.
        /// </summary>
        public static DARegistrationKeyType IsRegistrationKeyValid(string key)
        {
            if (string.IsNullOrEmpty(key))
                return DARegistrationKeyType.Invalid;

            return LicenseServer.IsKeyValid(key) ? DARegistrationKeyType.Valid : DARegistrationKeyType.Invalid;
        }

        public static void SetRegistryRegKey(string key)
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
            {
                regKey.SetValue(RegistryValueName, key);
            }
        }

        /// <summary>
        /// Null when no key is stored.
        /// </summary>
        public static string ReadRegistryRegKey()
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                return regKey == null ? null : regKey.GetValue(RegistryValueName) as string;
            }
        }
    }
}
