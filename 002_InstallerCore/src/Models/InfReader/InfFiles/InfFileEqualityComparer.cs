/*
 * Treats two INF files as equal when their paths match ignoring case, with two nulls equal and
 * null versus non-null unequal. The hash uses the same case-insensitive rule, so equal files
 * always hash alike.
 */
using System;
using System.Collections.Generic;

namespace Installer.Core.Models.InfReader.InfFiles
{
    public class InfFileEqualityComparer : IEqualityComparer<IInfFile>
    {
        public bool Equals(IInfFile x, IInfFile y)
        {
            switch (x is null)
            {
                case true when y is null:
                    return true;

                case false when y is not null:
                    return x.InfFilePath.Equals(y.InfFilePath,
                        StringComparison.OrdinalIgnoreCase);

                default:
                    return false;
            }
        }

        public int GetHashCode(IInfFile obj)
        {
            return obj is null ? -1 : obj.InfFilePath.GetHashCode(
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
