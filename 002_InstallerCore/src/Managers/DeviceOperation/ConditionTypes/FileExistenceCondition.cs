/*
 * Condition on whether a file exists at a fixed path. The path is stored at construction, and the
 * disk is checked again at each evaluation.
 */
using System.IO;

namespace Installer.Core.Managers.DeviceOperation.ConditionTypes
{
    public class FileExistenceCondition : Condition
    {
        private readonly string _filePath;

        private FileExistenceCondition(string filePath, bool isNegativeTest = false) : base(isNegativeTest)
        {
            _filePath = filePath;
        }

        public static FileExistenceCondition FileExists(string filePath)
        {
            return new FileExistenceCondition(filePath);
        }

        public static FileExistenceCondition FileDoesNotExist(string filePath)
        {
            return new FileExistenceCondition(filePath, true);
        }

        public override string ToString() =>
            IsNegativeTest ? $"The \"{_filePath}\" file does NOT exist" : $"The \"{_filePath}\" file exists";

        /// <summary>
        /// File.Exists returns false rather than throwing for a null, invalid or inaccessible path,
        /// so such a path reads as missing and satisfies FileDoesNotExist.
        /// </summary>
        protected override bool IsPositiveConditionSatisfied() =>File.Exists(_filePath);
    }
}
