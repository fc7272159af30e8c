using System;
using System.Linq;

namespace Installer.Core.Models.InfReader.InfFiles.InfFileTypes
{
    /// <summary>
    /// Media-class INF file that detects audio drivers from the file path.
    /// </summary>
    public class MediaInfFile : InfFileBase
    {
        private bool? _isIntelAudioDriver;

        public MediaInfFile(InfFileInfoSet infInfoSet) : base(infInfoSet)
        {
        }

        /// <summary>
        /// The first result is cached in _isIntelAudioDriver, which then holds the combined
        /// audio-and-manufacturer result, not only the audio check.
        /// </summary>
        public bool IsIntelAudioDriver
        {
            get
            {
                bool result = this._isIntelAudioDriver ?? this.IsAudioDriver && this.IsIntelManufacturer;

                if (!this._isIntelAudioDriver.HasValue)
                {
                    this._isIntelAudioDriver = result;
                }

                return result;
            }
        }

        /// <summary>
        /// Matches by case-insensitive substring of the full path, so a folder name containing one
        /// of the names also matches.
        /// </summary>
        private bool IsAudioDriver
        {
            get
            {
                return Installer.Core.Managers.DeviceOperation.Constants.AudioDriverInfFileNames.Any(n => this.InfFilePath.Contains(n, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
