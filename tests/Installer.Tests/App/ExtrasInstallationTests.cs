using System.Threading.Tasks;
using Installer.Core.Models.Components.SpecificComponents;
using Installer.Core.Models.Enums;
using Installer.Models.StageHelpers;
using Installer.Utilities;
using Xunit;

namespace Installer.Tests.App
{
    [Collection(CommandLineTests.Name)]
    public class ExtrasInstallationTests
    {
        /// <summary>
        /// The update stage lists the graphics driver's own entry (a BlankComponent, always
        /// selected) beside the extras; installing the extras leaves it out, so it is neither
        /// signature-checked on its empty path nor reported as a failed extra.
        /// </summary>
        [Fact]
        public async Task TheGraphicsDriverEntryIsNotInstalledAsAnExtra()
        {
            Assert.True(CommandLineTests.Prepare());
            ExtrasInstallationUtility.AvailableComponents.Clear();
            ExtrasInstallationUtility.AvailableComponents.Add(new Component(new BlankComponent()) { Name = "Graphics driver", IsSelected = true });

            var result = await ExtrasInstallationUtility.Instance.InstallExtraComponentsAsync();

            Assert.Equal(OperationResult.Success, result.OperationResult);
        }
    }
}
