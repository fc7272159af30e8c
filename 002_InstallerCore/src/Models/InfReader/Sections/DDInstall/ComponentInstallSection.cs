namespace Installer.Core.Models.InfReader.Sections.DDInstall
{
    /// <summary>
    /// The component-install section named by an AddComponent directive.
    /// </summary>
    public class ComponentInstallSection
    {
        public ComponentInstallSection(SectionBase sectionBase)
        {
            SectionBase = sectionBase;
        }

        public SectionBase SectionBase { get; }
    }
}
