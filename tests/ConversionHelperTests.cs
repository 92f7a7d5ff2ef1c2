/*
 * Checks that GetTemporaryFilePath returns a different path on each call. Each path must sit in
 * the temporary folder, start its file name with the prefix, end with the extension and not yet
 * exist on disk. A null prefix must also work.
 */
using System.IO;
using Xunit;

namespace LibManagedXPSWrapper.Tests
{
    public class ConversionHelperTests
    {
        [Fact]
        public void GetTemporaryFilePathGivesANewPathInTheTemporaryFolderEachCall()
        {
            string first = ConversionHelper.GetTemporaryFilePath(".odttf", "-font");
            string second = ConversionHelper.GetTemporaryFilePath(".odttf", "-font");

            Assert.NotEqual(first, second);
            foreach (string path in new[] { first, second })
            {
                // GetFullPath returns the temporary folder with a trailing separator, so one is
                // added to the directory name before comparing.
                Assert.Equal(Path.GetFullPath(Path.GetTempPath()), Path.GetDirectoryName(path) + Path.DirectorySeparatorChar);
                Assert.StartsWith("-font", Path.GetFileName(path));
                Assert.EndsWith(".odttf", path);
                // Getting a path must not create a file there.
                Assert.False(File.Exists(path));
            }

            string unprefixed = ConversionHelper.GetTemporaryFilePath(".jpg", null);
            Assert.EndsWith(".jpg", unprefixed);
            Assert.False(File.Exists(unprefixed));
        }
    }
}
