/*
 * Turns a hardware identifier string into an IIdentifier, with an asynchronous and a synchronous
 * creation method so callers can choose either.
 */
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes;

using System.Threading.Tasks;

namespace Installer.Core.Models.InfReader.Sections.Models.Identifiers.Factory
{
    public interface IIdentifierFactory
    {
        Task<IIdentifier> CreateIdentifierAsync(string identifier);

        IIdentifier CreateIdentifier(string identifier);
    }
}
