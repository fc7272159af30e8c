/*
 * Creates a DDInstall section object from that section's name.
 */
namespace Installer.Core.Models.InfReader.Sections.DDInstall.Factory
{
    public interface IDdInstallFactory
    {
        IDdInstallSection CreateDDInstallSection(string sectionName);
    }
}
