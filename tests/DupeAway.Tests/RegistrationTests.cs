/*
 * Checks that key validation rejects an absent key and an arbitrary typed key, and that a key
 * written to the registry reads back unchanged but still fails validation.
 */
using DupeAway.Back_End;
using Microsoft.Win32;
using Xunit;

namespace DupeAway.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void NoKeyAndATypedKeyAreInvalid()
        {
            Assert.Equal(DARegistrationHandler.DARegistrationKeyType.Invalid, DARegistrationHandler.IsRegistrationKeyValid(null));
            Assert.Equal(DARegistrationHandler.DARegistrationKeyType.Invalid, DARegistrationHandler.IsRegistrationKeyValid("ABCDE-FGHIJ-KLMNO-PQRST"));
        }

        [Fact]
        public void StoredKeyReadsBackAndStaysBehindTheCheck()
        {
            // Removing the subtree, with no error if it is absent, gives a clean start, so the
            // first read finds nothing and returns null.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\DupeAway", false);
            Assert.Null(DARegistrationHandler.ReadRegistryRegKey());

            DARegistrationHandler.SetRegistryRegKey("ABCDE-FGHIJ-KLMNO-PQRST");

            Assert.Equal("ABCDE-FGHIJ-KLMNO-PQRST", DARegistrationHandler.ReadRegistryRegKey());
            // Storing a key does not make it valid; the check still rejects it.
            Assert.Equal(DARegistrationHandler.DARegistrationKeyType.Invalid,
                DARegistrationHandler.IsRegistrationKeyValid(DARegistrationHandler.ReadRegistryRegKey()));
        }
    }
}
