/*
 * Builds the ExtrasComponent subclass suited to a component file, chosen by the file's exact name
 * with extension. GetComponent checks the path, SelectComponentDefinition looks the name up in a
 * table of constructors, and the chosen function is called with the full path. Names not in the
 * table get a plain ExtrasComponent, which implements neither install interface, so its
 * RunInstallation throws once the signature check passes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Installer.Core.Models.Components
{
    public static class ExtrasComponentFactory
    {
        public static ExtrasComponent GetComponent(string componentFilePath)
        {
            // Whitespace-only paths are rejected too, with ArgumentNullException rather than
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(componentFilePath))
            {
                throw new ArgumentNullException(nameof(componentFilePath));
            }

            if (!File.Exists(componentFilePath))
            {
                throw new FileNotFoundException(componentFilePath);
            }

            return SelectComponentDefinition(componentFilePath)(componentFilePath);
        }

        private static bool IsPredefinedExtrasComponent(string fileName)
        {
            return PreDefinedExtrasComponentDefinitions.ContainsKey(fileName);
        }

        private static Func<string, ExtrasComponent> SelectComponentDefinition(string componentFilePath)
        {
            var fileNameWithExtension = GetFileNameWithExtension(componentFilePath);
            if (fileNameWithExtension == null)
            {
                return DefaultExtrasComponentDefinition;
            }
            if (!IsPredefinedExtrasComponent(fileNameWithExtension))
            {
                return DefaultExtrasComponentDefinition;
            }

            return PreDefinedExtrasComponentDefinitions[fileNameWithExtension];
        }

        private static string GetFileNameWithExtension(string componentFilePath)
        {
            return new FileInfo(componentFilePath).Name;
        }

        /// <summary>
        /// Keys use the dictionary's default ordinal, case-sensitive comparison, so a file name
        /// that differs only in case falls back to the default. The executable entry always
        /// launches with the -s argument.
        /// </summary>
        private static readonly IDictionary<string, Func<string, ExtrasComponent>> PreDefinedExtrasComponentDefinitions =
            new Dictionary<string, Func<string, ExtrasComponent>>()
            {
                { Constants.IntelDriverAndSupportAssistantFileName,
                    (path) => new SpecificComponents.ExecutableComponent(path, "-s")
                },
                { Constants.DataCollectionAndAnalyticsFileName,
                    (path) => new SpecificComponents.MsiPackageComponent(path)
                },
                { Constants.IgccNextFileName,
                    (path) => new SpecificComponents.MsiPackageComponent(path)
                }
            };

        private static readonly Func<string, ExtrasComponent> DefaultExtrasComponentDefinition = 
            (path) => new ExtrasComponent(path);
    }
}
