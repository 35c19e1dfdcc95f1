// Stand-in for the seller's licence check, which cannot be had here. It refuses every key.

namespace SellerLicensing
{
    public static class LicenseServer
    {
        public static bool IsKeyValid(string key)
        {
            return false;
        }
    }
}
