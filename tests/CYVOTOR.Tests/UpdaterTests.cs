/*
 * Checks that printing the version writes the package name, version number and site line into the
 * harness output.
 */
using Xunit;

namespace CYVOTOR.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void PrintVersion_WritesPackageNameAndVersionFromManifest()
        {
            Harness.NewDrawing();
            new Updater().PrintVersion();
            Assert.Contains("CYVOTOR 1.0.0", Harness.Output);
            Assert.Contains("Visit RalsaTec.com", Harness.Output);
        }
    }
}
