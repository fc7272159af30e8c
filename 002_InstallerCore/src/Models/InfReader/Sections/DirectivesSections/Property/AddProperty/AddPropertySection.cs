namespace Installer.Core.Models.InfReader.Sections.DirectivesSections.Property.AddProperty
{
    /// <summary>
    /// An add-property section named by an AddProperty directive.
    /// </summary>
    public class AddPropertySection
    {
        public AddPropertySection(SectionBase sectionBase)
        {
            SectionBase = sectionBase;
        }

        public SectionBase SectionBase { get; }
    }
}
