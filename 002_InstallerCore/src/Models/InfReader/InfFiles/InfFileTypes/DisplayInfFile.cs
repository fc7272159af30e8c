/*
 * Display INF type that classifies the driver package by the key names in its package info
 * section. A DCH key marks it as DCH; otherwise a DC key marks it as DC; otherwise it is unknown.
 * The result is computed once and cached, and every type other than DCH counts as legacy.
 */
using System;
using System.Linq;
using Installer.Core.Models.Enums;

namespace Installer.Core.Models.InfReader.InfFiles.InfFileTypes
{
    public class DisplayInfFile : InfFileBase
    {
        private GraphicsInfFileType? _graphicsInfFileType;

        public DisplayInfFile(InfFileInfoSet infInfoSet) : base(infInfoSet)
        {
        }

        public bool IsLegacyInfFile()
        {
            return this.GraphicsInfFileType != GraphicsInfFileType.Dch;
        }

        public GraphicsInfFileType GraphicsInfFileType
        {
            get
            {
                if (!this._graphicsInfFileType.HasValue)
                {
                    var packageInfo = InfFileHelpers.GetInfSectionData(this.InfFileInfoSet, Sections.Constants.PackageInfoSectionName);
                    var keys = packageInfo!.Directives.Select(dir => dir.Key).ToList();

                    // DCH is checked first, so a section holding both keys is classed as DCH.
                    if (keys.Any(key => key.Equals("DCH", StringComparison.OrdinalIgnoreCase)))
                    {
                        _graphicsInfFileType = GraphicsInfFileType.Dch;
                    }
                    else if (keys.Any(key => key.Equals("DC", StringComparison.OrdinalIgnoreCase)))
                    {
                        _graphicsInfFileType = GraphicsInfFileType.Dc;
                    }
                    else
                    {
                        _graphicsInfFileType = GraphicsInfFileType.Unknown;
                    }
                }

                return _graphicsInfFileType.Value;
            }
        }
    }
}
