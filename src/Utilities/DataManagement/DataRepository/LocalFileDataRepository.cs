/*
 * Stores each save as a text file named after its key plus a fixed extension, all in one folder.
 * Keys and the extension may hold only letters, digits, underscores and hyphens, so no key can
 * contain a dot or path separator and reach outside that folder. Writes go to a uniquely named
 * temporary file first and then replace or become the target, so a write that fails midway leaves
 * the previous save as it was. Existence checks and deletes are synchronous file calls wrapped in
 * completed tasks; reading uses the asynchronous file read.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace _Project.Develop.Runtime.Utilities.DataManagement.DataRepository
{
    public class LocalFileDataRepository : IDataRepository
    {
        private readonly string _folderPath;
        private readonly string _saveFileExtension;

        public LocalFileDataRepository(
            string folderPath,
            string saveFileExtension)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
                throw new ArgumentException("Save folder path must not be empty.",
                                            nameof(folderPath));

            ValidateFileNamePart(saveFileExtension, nameof(saveFileExtension));

            // Resolved to an absolute path once, so later changes to the process's current
            // directory do not move where saves go.
            _folderPath = Path.GetFullPath(folderPath);
            _saveFileExtension = saveFileExtension;
        }

        public Task<bool> ExistsAsync(string key)
        {
            return Task.FromResult(File.Exists(FullPathFor(key)));
        }

        public Task<string> ReadAsync(string key)
        {
            return File.ReadAllTextAsync(FullPathFor(key));
        }

        public Task RemoveAsync(string key)
        {
            // Deleting a key that has no file does not throw as long as the folder exists.
            File.Delete(FullPathFor(key));
            return Task.CompletedTask;
        }

        public async Task WriteAsync(string key, string serializedData)
        {
            if (serializedData == null)
                throw new ArgumentNullException(nameof(serializedData));

            string filePath = FullPathFor(key);
            // The N format gives 32 hex digits without dashes, so two writes to the same key use
            // different temporary files.
            string temporaryPath = filePath + "." + Guid.NewGuid().ToString("N") + ".tmp";

            // CreateDirectory does nothing when the folder exists, and lets the first save succeed
            // before it does.
            Directory.CreateDirectory(_folderPath);

            try
            {
                await File.WriteAllTextAsync(temporaryPath, serializedData);

                // File.Replace needs an existing destination, so the first save of a key moves the
                // temporary file into place instead.
                if (File.Exists(filePath))
                {
                    File.Replace(temporaryPath, filePath, destinationBackupFileName: null);
                }
                else
                {
                    File.Move(temporaryPath, filePath);
                }
            }
            finally
            {
                // After a successful replace or move the temporary file is gone and this finds
                // nothing to delete; after a failure it removes the leftover.
                TryDeleteTemporaryFile(temporaryPath);
            }
        }

        /// <summary>
        /// Cleanup errors are swallowed so they cannot replace the exception thrown by the write
        /// itself.
        /// </summary>
        private static void TryDeleteTemporaryFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private string FullPathFor(string key)
        {
            ValidateFileNamePart(key, nameof(key));

            // For example key PlayerData with extension json becomes the file PlayerData.json
            // inside the save folder.
            return Path.Combine(_folderPath, key + "." + _saveFileExtension);
        }

        private static void ValidateFileNamePart(string value, string parameterName)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("Value must not be empty.", parameterName);

            foreach (char symbol in value)
            {
                // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII ones.
                bool isAllowed =
                    char.IsLetterOrDigit(symbol) ||
                    symbol == '_' ||
                    symbol == '-';

                if (!isAllowed)
                    throw new ArgumentException(
                        "Only letters, digits, underscores and hyphens are allowed.",
                        parameterName);
            }
        }
    }
}
