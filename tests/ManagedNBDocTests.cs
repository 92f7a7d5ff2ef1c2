/*
 * Round-trips a two-page document through SaveNBFile under a comma-decimal culture. The test then
 * reads each SVG entry back and compares its attributes, its text and the copied image bytes. The
 * second test checks that saving into a folder that does not exist returns false and does not
 * create the folder. The finally block restores the culture and deletes the temporary files.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace LibManagedXPSWrapper.Tests
{
    public class ManagedNBDocTests
    {
        private static readonly XNamespace svg = "http://www.w3.org/2000/svg";
        private static readonly XNamespace xlink = "http://www.w3.org/1999/xlink";

        [Fact]
        public void SavedPackageHoldsEachPageAsSvgWithItsElementsAndImages()
        {
            // A comma-decimal culture must not change the numbers in the file.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 12.25 as "12,25", so any number formatted with the current culture
            // would fail the checks below.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string imagePath = ConversionHelper.GetTemporaryFilePath(".jpg", null);
            string nbPath = ConversionHelper.GetTemporaryFilePath(".notebook", null);
            // These bytes matter only for the byte-for-byte comparison after the round trip.
            byte[] imageBytes = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            File.WriteAllBytes(imagePath, imageBytes);
            try
            {
                ManagedXPSWrapper.Initialize();
                ManagedNBDoc doc = new ManagedNBDoc();
                for (uint page = 0; page < 2; page++)
                {
                    doc.AddPage(page);
                    // Each page gets its own height and name, so a mix-up between page entries
                    // would fail.
                    doc.SetPageHeight(page, 1035 + (int)page);
                    doc.SetPageName(page, "Page" + page);
                    // The bold, italic and underline flags change from page to page, so each
                    // switch is checked both on and off.
                    doc.AddText("Hello " + page, new ManagedFontInfo("Arial", 10.5, page == 0, page == 1, page == 0, new ManagedColor(255, 16, 0)),
                        12.25, 20.5, 100, 14, false, page);
                    doc.AddImage(10, 20, 30, 40, imagePath, page);
                    doc.AddPolygonFill(new double[,] { { 0, 0 }, { 1.5, 0 }, { 1.5, 2.5 } }, new ManagedColor(0, 128, 255), 0.5, page);
                    // A default ManagedColor is expected to come out as "#000000", and startCap 2
                    // as "round".
                    doc.AddPolygonStroke(new double[,] { { 3, 4 }, { 5.5, 6 } }, new ManagedColor(), 0, 2, 1, 1.25, 0.75, page);
                }
                Assert.True(doc.SaveNBFile(nbPath));
                doc.Dispose();
                ManagedXPSWrapper.Terminate();

                using (ZipArchive archive = ZipFile.OpenRead(nbPath))
                {
                    for (int page = 0; page < 2; page++)
                    {
                        XElement root;
                        using (Stream entry = archive.GetEntry("page" + page + ".svg").Open())
                        {
                            root = XElement.Load(entry);
                        }
                        Assert.Equal(svg + "svg", root.Name);
                        Assert.Equal("800", (string)root.Attribute("width"));
                        Assert.Equal((1035 + page).ToString(), (string)root.Attribute("height"));
                        Assert.Equal("Page" + page, (string)root.Element(svg + "title"));

                        // Skip(1) passes over the title element, which AddPage always puts first.
                        XElement[] elements = root.Elements().Skip(1).ToArray();
                        Assert.Equal(new[] { "text", "image", "polygon", "polyline" }, elements.Select(e => e.Name.LocalName));
                        AssertAttributes(elements[0], "x", "12.25", "y", "20.5", "font-family", "Arial", "font-size", "10.5pt",
                            "font-weight", page == 0 ? "bold" : "normal", "font-style", page == 1 ? "italic" : "normal",
                            "text-decoration", page == 0 ? "underline" : "none", "fill", "#ff1000");
                        Assert.Equal("Hello " + page, elements[0].Value);
                        AssertAttributes(elements[1], "x", "10", "y", "20", "width", "30", "height", "40");
                        // The href is the entry name, and it is used to find the copied image in
                        // the archive.
                        string href = (string)elements[1].Attribute(xlink + "href");
                        using (MemoryStream bytes = new MemoryStream())
                        {
                            archive.GetEntry(href).Open().CopyTo(bytes);
                            Assert.Equal(imageBytes, bytes.ToArray());
                        }
                        // The points must use dots for decimals even under de-DE.
                        AssertAttributes(elements[2], "points", "0,0 1.5,0 1.5,2.5", "fill", "#0080ff", "fill-opacity", "0.5");
                        AssertAttributes(elements[3], "points", "3,4 5.5,6", "fill", "none", "stroke", "#000000",
                            "stroke-width", "1.25", "stroke-opacity", "0.75", "stroke-linecap", "round");
                    }
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(imagePath);
                File.Delete(nbPath);
            }
        }

        [Fact]
        public void SaveNBFileReturnsFalseWhenTheFolderDoesNotExist()
        {
            ManagedXPSWrapper.Initialize();
            ManagedNBDoc doc = new ManagedNBDoc();
            doc.AddPage(0);
            // Per the other test, this path does not exist yet, so it serves as a folder name that
            // is missing.
            string folder = ConversionHelper.GetTemporaryFilePath("", null);

            Assert.False(doc.SaveNBFile(Path.Combine(folder, "out.notebook")));
            // The failed save must not create the folder.
            Assert.False(Directory.Exists(folder));
            ManagedXPSWrapper.Terminate();
        }

        /// <summary>
        /// The arguments come in name, value pairs. An odd count makes the last lookup throw
        /// IndexOutOfRangeException.
        /// </summary>
        private static void AssertAttributes(XElement element, params string[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                Assert.Equal(namesAndValues[i + 1], (string)element.Attribute(namesAndValues[i]));
            }
        }
    }
}
