/*
 * Tests that QTPBorderFunctions.isValid refuses a made-up key, and an empty key when no key is
 * stored, for both PRO and LE licence types.
 */
using RalteVia;
using Xunit;

namespace VelviTecPro.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void AWrongTypedKeyIsRefused()
        {
            var functions = new QTPBorderFunctions();
            Assert.False(functions.isValid("ABCD-EFGH-IJKL-MNOP", LicenseType.PRO));
            Assert.False(functions.isValid("ABCD-EFGH-IJKL-MNOP", LicenseType.LE));
        }

        [Fact]
        public void WithNoKeyStoredAnEmptyKeyIsRefused()
        {
            var functions = new QTPBorderFunctions();
            Assert.False(functions.isValid("", LicenseType.PRO));
            Assert.False(functions.isValid("", LicenseType.LE));
        }
    }
}
