/*
 * Builds a notebook in memory as one SVG element per page, keyed by page number, and writes it out
 * as a ZIP package. AddPage must come first for a page, since every other Add and Set method looks
 * the page up in m_pages and throws KeyNotFoundException when it is missing. AddImage only records
 * where each picture comes from; the picture files are read when SaveNBFile runs. SaveNBFile
 * writes the pages in ascending page order and then the images. ReleaseNativeDocument empties both
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace LibManagedXPSWrapper
{
    /// <summary>
    /// The notebook document. Each page is kept as an SVG element, 800 wide, and SaveNBFile writes
    /// them to a ZIP package as page0.svg, page1.svg, ... with the images stored beside them.
    /// </summary>
    public partial class ManagedNBDoc
    {
        /// <summary>
        /// Written as the width attribute of each page that AddPage creates.
        /// </summary>
        private const int nbPageWidth = 800;
        private static readonly XNamespace svg = "http://www.w3.org/2000/svg";
        private static readonly XNamespace xlink = "http://www.w3.org/1999/xlink";
        // SVG has one line cap per line; the index is the WPF PenLineCap number, and Triangle has
        // no SVG equivalent.
        private static readonly string[] lineCaps = { "butt", "square", "round", "butt" };

        /// <summary>
        /// Sorted by page number, so the package entries come out in page order whatever order the
        /// pages were added in.
        /// </summary>
        private SortedDictionary<uint, XElement> m_pages = new SortedDictionary<uint, XElement>();
        // Package entry name and the file it is copied from when the document is saved.
        private List<KeyValuePair<string, string>> m_images = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Calling this again with a page number that already exists replaces that page and drops
        /// everything already added to it.
        /// </summary>
        public void AddPage(uint page)
        {
            // Height stays 0 until SetPageHeight is called. The empty title element is the first
            // child, and SetPageName finds it by name.
            m_pages[page] = new XElement(svg + "svg",
                new XAttribute(XNamespace.Xmlns + "xlink", xlink),
                new XAttribute("width", nbPageWidth),
                new XAttribute("height", 0),
                new XElement(svg + "title", string.Empty));
        }

        public void SetPageHeight(uint page, int height)
        {
            m_pages[page].SetAttributeValue("height", height);
        }

        public void SetPageName(uint page, string name)
        {
            m_pages[page].Element(svg + "title").Value = name;
        }

        /// <summary>
        /// (x, y) is the top-left of the text's box. The size of the box is not written, since SVG
        /// text is never wrapped.
        /// </summary>
        public void AddText(string text, ManagedFontInfo font, double x, double y, double width, double height, bool reserved, uint page)
        {
            // text-before-edge makes y mark the top of the text rather than its baseline.
            // XAttribute formats double values in invariant XML form, and XmlConvert does the same
            // for the font size, so 10.5 becomes "10.5pt" under any culture.
            m_pages[page].Add(new XElement(svg + "text",
                new XAttribute("x", x),
                new XAttribute("y", y),
                new XAttribute("dominant-baseline", "text-before-edge"),
                new XAttribute("font-family", font.fontName),
                new XAttribute("font-size", XmlConvert.ToString(font.fSize) + "pt"),
                new XAttribute("font-weight", font.isBold ? "bold" : "normal"),
                new XAttribute("font-style", font.isItalic ? "italic" : "normal"),
                new XAttribute("text-decoration", font.isUnderline ? "underline" : "none"),
                new XAttribute("fill", ToSvgColor(font.color)),
                text));
        }

        public void AddImage(int x, int y, int width, int height, string imagePath, uint page)
        {
            // The name uses the count before the new entry is added, so the first image becomes
            // image0 and the next image1, each keeping its source extension. Adding the same
            // source path twice makes two entries, and the file is copied twice.
            string entryName = "image" + m_images.Count + Path.GetExtension(imagePath);
            m_images.Add(new KeyValuePair<string, string>(entryName, imagePath));
            // preserveAspectRatio none stretches the picture to fill the box exactly. The href is
            // the entry name inside the package, not the source path.
            m_pages[page].Add(new XElement(svg + "image",
                new XAttribute("x", x),
                new XAttribute("y", y),
                new XAttribute("width", width),
                new XAttribute("height", height),
                new XAttribute("preserveAspectRatio", "none"),
                new XAttribute(xlink + "href", entryName)));
        }

        public void AddPolygonFill(double[,] points, ManagedColor color, double opacity, uint page)
        {
            m_pages[page].Add(new XElement(svg + "polygon",
                new XAttribute("points", ToSvgPoints(points)),
                new XAttribute("fill", ToSvgColor(color)),
                new XAttribute("fill-opacity", opacity)));
        }

        public void AddPolygonStroke(double[,] points, ManagedColor color, int dashCap, int startCap, int endCap, double thickness, double opacity, uint page)
        {
            // A polyline, unlike a polygon, is left open between its last and first points. Only
            // startCap picks the SVG cap, so startCap 2 gives "round". Any value outside 0 to 3
            // throws IndexOutOfRangeException.
            m_pages[page].Add(new XElement(svg + "polyline",
                new XAttribute("points", ToSvgPoints(points)),
                new XAttribute("fill", "none"),
                new XAttribute("stroke", ToSvgColor(color)),
                new XAttribute("stroke-width", thickness),
                new XAttribute("stroke-opacity", opacity),
                new XAttribute("stroke-linecap", lineCaps[startCap])));
        }

        /// <summary>
        /// Writes the package; false when the file cannot be written.
        /// </summary>
        public Boolean SaveNBFile(string path)
        {
            // Only IOException and UnauthorizedAccessException are turned into false, and other
            // exceptions propagate. A missing folder raises DirectoryNotFoundException, which is
            // an IOException, so it also returns false.
            try
            {
                // FileMode.Create overwrites an existing file at the path.
                using (FileStream file = new FileStream(path, FileMode.Create))
                using (ZipArchive archive = new ZipArchive(file, ZipArchiveMode.Create))
                {
                    foreach (KeyValuePair<uint, XElement> page in m_pages)
                    {
                        // The entry name comes from the page key, so gaps in the numbering stay in
                        // the names, for example page0.svg and page5.svg.
                        using (Stream entry = archive.CreateEntry("page" + page.Key + ".svg").Open())
                        {
                            page.Value.Save(entry);
                        }
                    }
                    // The source files are first opened here, so each one must still exist when
                    // the package is saved.
                    foreach (KeyValuePair<string, string> image in m_images)
                    {
                        using (Stream entry = archive.CreateEntry(image.Key).Open())
                        using (FileStream source = File.OpenRead(image.Value))
                        {
                            source.CopyTo(entry);
                        }
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// After this, a save writes an archive with no entries.
        /// </summary>
        private void ReleaseNativeDocument()
        {
            m_pages.Clear();
            m_images.Clear();
        }

        private static string ToSvgColor(ManagedColor color)
        {
            // Each component is written as two lower-case hex digits, so (255, 16, 0) becomes
            // "#ff1000".
            return string.Format(CultureInfo.InvariantCulture, "#{0:x2}{1:x2}{2:x2}", color.nRed, color.nGreen, color.nBlue);
        }

        private static string ToSvgPoints(double[,] points)
        {
            StringBuilder builder = new StringBuilder();
            // Each row holds one point as x, y. For example, {{0,0},{1.5,0}} becomes "0,0 1.5,0",
            // and an array with no rows gives an empty string.
            for (int i = 0; i < points.GetLength(0); i++)
            {
                builder.Append(i == 0 ? "" : " ").Append(XmlConvert.ToString(points[i, 0])).Append(',').Append(XmlConvert.ToString(points[i, 1]));
            }
            return builder.ToString();
        }
    }
}
