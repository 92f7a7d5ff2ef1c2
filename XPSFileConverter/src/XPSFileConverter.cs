/*
 * Converts an XPS file into an NB document: each XPS page becomes an NB page 800 units wide, and
 * its paths, glyph runs and nested canvases become images, polygons and text. Main opens the
 * package and builds an XPSFileConverter, which first unpacks every embedded font to a temporary
 * file and records its family name. ConvertToNotebookDocument then walks documents, pages and
 * elements, passing each element to PathConversionHelper or GlyphsConversionHelper. Those helpers
 * read the shared ManagedNBDoc, the current page number and the static pageRatio from the
 * converter, so they must only run while a page is being read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;

using LibManagedXPSWrapper;

namespace XPSFileConverter
{
    /// <summary>
    /// Holds the conversion state for one XPS sequence; the managed wrapper is initialized in the
    /// constructor and terminated in the finalizer, so its lifetime follows this object's.
    /// </summary>
    class XPSFileConverter
    {
        /// <summary>
        /// Every NB page gets this width; XPS coordinates are scaled by 800 divided by the XPS page
        /// width.
        /// </summary>
        private const uint nbPageWidth = 800;       
        /// <summary>
        /// Zero-based index of the page being converted; starts at 0 and is advanced after each
        /// page, so helpers see the page the current element belongs to.
        /// </summary>
        private uint pageNum;
        private ManagedNBDoc nbDocument;

        private FixedDocumentSequence fixedDocumentSequence;
        private IXpsFixedDocumentSequenceReader fixedDocumentSequenceReader;
        /// <summary>
        /// Maps an upper-case font resource key (the font part's file name without extension) to
        /// the family name read from the unpacked file; static, so each new converter replaces the
        /// maps.
        /// </summary>
        private static Dictionary<string, string> fontNames;
        /// <summary>
        /// Maps the same upper-case key to the temporary path of the unpacked font file, which
        /// GlyphsConversionHelper loads to get the baseline.
        /// </summary>
        private static Dictionary<string, string> fontFiles;

        /// <summary>
        /// Type objects used by ConvertElement to choose a handler; a Path is tested before Glyphs
        /// and Canvas.
        /// </summary>
        Type typePath = typeof(System.Windows.Shapes.Path);
        Type typeGlyphs = typeof(System.Windows.Documents.Glyphs);
        Type typeCanvas = typeof(System.Windows.Controls.Canvas);

        // page ratio from xps -> NB
        public static double pageRatio;

        public XPSFileConverter(FixedDocumentSequence _fixedDocumentSequence, IXpsFixedDocumentSequenceReader _fixedDocumentSequenceReader)
        {
            this.fixedDocumentSequence = _fixedDocumentSequence;
            this.fixedDocumentSequenceReader = _fixedDocumentSequenceReader;
            ManagedXPSWrapper.Initialize();
            fontNames = new Dictionary<string, string>();
            fontFiles = new Dictionary<string, string>();

            this.nbDocument = new ManagedNBDoc();
            XPSFontHelper.GetObfuscatedFonts(this);
        }

        ~XPSFileConverter()
        {
            ManagedXPSWrapper.Terminate();
        }


        /// <summary>
        /// Converts every page of every referenced document in order; page numbers keep counting
        /// across documents, so the NB file gets one continuous page list.
        /// </summary>
        public Boolean ConvertToNotebookDocument()
        {
            
            foreach (DocumentReference docRef in this.fixedDocumentSequence.References)
            {
                ReadFixedDocument(docRef, false);
            }
            return true;
        }

        /// <summary>
        /// The NB page is added before its content is read, so helpers that add objects by page
        /// number find the page already there.
        /// </summary>
        private Boolean ReadFixedDocument(DocumentReference docRef, Boolean bForceReload)
        {
            FixedDocument fixedDocument = docRef.GetDocument(bForceReload);

            foreach (PageContent pageContent in fixedDocument.Pages)
            {
                this.nbDocument.AddPage(this.pageNum);
                ReadFixedPage(pageContent, bForceReload);
                this.pageNum++;
            }
            return true;
        }

        /// <summary>
        /// Sets the static pageRatio for this page before any element is converted. Example: an XPS
        /// page 816 wide and 1056 high gives a ratio of 800/816, about 0.980, and an NB height of
        /// (int)(1056 × 0.980) = 1035.
        /// </summary>
        private Boolean ReadFixedPage(PageContent page, Boolean bForceReload)
        {
            System.Windows.Documents.FixedPage fixedPage = page.GetPageRoot(bForceReload);
            // set page ratio
            pageRatio = nbPageWidth / fixedPage.Width;

            nbDocument.SetPageHeight(this.pageNum, ((int)(fixedPage.Height * pageRatio)));
            nbDocument.SetPageName(this.pageNum, fixedPage.Name);
            foreach (System.Windows.UIElement element in fixedPage.Children)
            {
                ConvertElement(element);
            }
            return true;
        }

        /// <summary>
        /// Canvases are walked recursively so that paths and glyphs nested at any depth are
        /// converted; any other element type is only logged and skipped.
        /// </summary>
        private Boolean ConvertElement(System.Windows.UIElement element)
        {
            if (typePath.IsInstanceOfType(element))
            {
                PathConversionHelper.ConvertPath(element as System.Windows.Shapes.Path, this);
            }
            else if(typeGlyphs.IsInstanceOfType(element))
            {
                GlyphsConversionHelper.ConvertGlyphs(element as System.Windows.Documents.Glyphs, this);
            }
            else if (typeCanvas.IsInstanceOfType(element))
            {
                System.Windows.Controls.Canvas canvas = element as System.Windows.Controls.Canvas;
                foreach (System.Windows.UIElement e in canvas.Children)
                {
                    ConvertElement(e);
                }
            }
            else
            {
                Console.WriteLine("Unknown Element : {0}", element.GetType());
            }
            return true;
        }

        /// <summary>
        /// Returns the NB library's own save result; Main prints an error when it is false.
        /// </summary>
        public Boolean SaveConvertedNotebookFile(String notebookFile)
        {
            return this.nbDocument.SaveNBFile(notebookFile);
        }

        public System.Windows.Documents.FixedDocumentSequence GetFixedDocumentSequence()
        {
            return fixedDocumentSequence;
        }

        public IXpsFixedDocumentSequenceReader GetIXpsFixedDocumentSequenceReader()
        {
            return fixedDocumentSequenceReader;
        }

        public ManagedNBDoc GetManagedNotebookDocument()
        {
            return this.nbDocument;
        }

        public uint GetCurrentDocumentPageNumber()
        {
            return pageNum;
        }

        public Dictionary<string, string> GetFontNames()
        {
            return fontNames;
        }

        public Dictionary<string, string> GetFontFiles()
        {
            return fontFiles;
        }

    }

    class XPSFileConversion
    {


        /// <summary>
        /// WPF objects such as FixedPage and Glyphs must be created on a single-threaded apartment
        /// thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Console.WriteLine("Version: 1");

            // Expects the XPS input path first and the NB output path second; extra arguments are
            // ignored.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("ERR : Incorrect number of arguments");
                return;
            }

            XpsDocument document;
            String XPSfile = args[0];
            String NBFile = args[1];
            // Only a missing file, denied access or a malformed package are caught; each prints a
            // message and ends without writing output.
            try
            {
                document = new XpsDocument(XPSfile, FileAccess.Read);
            }
            catch (System.IO.FileNotFoundException e)
            {
                Console.Error.WriteLine("ERR : FileNotFoundException\n {0}", e.Message);
                return;
            }
            catch (System.UnauthorizedAccessException e)
            {
                Console.Error.WriteLine("ERR : UnauthorizedAccessException, file {0}\nError message {1}", XPSfile, e.Message);
                return;
            }
            catch (FileFormatException e)
            {
                Console.Error.WriteLine("ERR: FileFormatException\n{0}", e.Message);
                return;
            }

            // Constructing the converter already unpacks all fonts, so a font failure surfaces
            // here before any page is read.
            XPSFileConverter xpsConverter = new XPSFileConverter(document.GetFixedDocumentSequence(), document.FixedDocumentSequenceReader);
            if (xpsConverter.ConvertToNotebookDocument())
            {
                if (xpsConverter.SaveConvertedNotebookFile(NBFile) == false)
                {
                    Console.Error.WriteLine("ERR : Could not write {0}", NBFile);
                }
            }
            return;
        }
    }

    class GlyphsConversionHelper
    {
        /// <summary>
        /// Adds one glyph run as an NB text object, positioned at the top-left of its text rather
        /// than at its baseline, scaled to NB units and moved by the run's render transform.
        /// </summary>
        public static Boolean ConvertGlyphs(System.Windows.Documents.Glyphs glyphs, XPSFileConverter converter)
        {
            // A run that is a single space adds no text object.
            if (glyphs.UnicodeString.Length == 1 &&
                glyphs.UnicodeString.Substring(0,1).CompareTo(" ") == 0) 
            {
                // Workaround for the space bug.
                return true;
            }

            ManagedNBDoc nbDocument = converter.GetManagedNotebookDocument();
            uint pageNum = converter.GetCurrentDocumentPageNumber();

            Dictionary<String, String> fontNames = converter.GetFontNames();
            Dictionary<String, String> fontFiles = converter.GetFontFiles();

            String resourceName = glyphs.FontUri.ToString();
            int startpoint = resourceName.LastIndexOf('/') + 1;
            int keyLength = resourceName.LastIndexOf('.') - startpoint;
            String resKey = resourceName.Substring(startpoint, keyLength).ToUpper();

            ManagedFontInfo fontInfo = new ManagedFontInfo();
            fontInfo.fontName = XPSFontHelper.GetDeobfuscatedFontName(resKey, converter);

            fontInfo.fSize = glyphs.FontRenderingEmSize;
            // XPS stores bold and italic as one StyleSimulations value, so the combined value has
            // to be mapped onto both flags.
            fontInfo.isBold = (glyphs.StyleSimulations == System.Windows.Media.StyleSimulations.BoldSimulation);
            fontInfo.isItalic = (glyphs.StyleSimulations == System.Windows.Media.StyleSimulations.ItalicSimulation);
            if (glyphs.StyleSimulations == System.Windows.Media.StyleSimulations.BoldItalicSimulation) 
            {
                fontInfo.isBold = true;
                fontInfo.isItalic = true;
            }
            fontInfo.isUnderline = false;

            System.Windows.Media.SolidColorBrush fontBrush = glyphs.Fill as System.Windows.Media.SolidColorBrush;
            // As for paths, only a solid fill is converted: a run with no fill or another brush
            // adds no text object.
            if (fontBrush == null)
            {
                return true;
            }
            fontInfo.color = new ManagedColor(fontBrush.Color.R, fontBrush.Color.G, fontBrush.Color.B);

            System.Uri fontUri = new System.Uri(fontFiles[resKey]);
            System.Windows.Media.GlyphTypeface glyphTypeface = new System.Windows.Media.GlyphTypeface(fontUri);            
            // The unscaled em size is kept because the positioning maths below works in pixels.
            double fontSize = fontInfo.fSize;
            // Convert the font size from pixels to points.
            fontInfo.fSize = Math.Ceiling((fontInfo.fSize*72/96));

            // Baseline is a fraction of the em size. Example: baseline 0.9, em size 20, ratio 1
            // gives an offset of 18, so the text box top is 18 above OriginY.
            double xStart = glyphs.OriginX * XPSFileConverter.pageRatio;
            double yStart = glyphs.OriginY * XPSFileConverter.pageRatio;
            double baselineOffset = glyphTypeface.Baseline * fontSize * XPSFileConverter.pageRatio;
            System.Windows.Media.GlyphRun run = glyphs.ToGlyphRun();
            System.Windows.Media.Geometry geometry = run.BuildGeometry();
            
            //convert the transformation
            // The translation is in page units, so it is scaled by the page ratio like the origin.
            System.Windows.Media.Matrix transform = glyphs.RenderTransform.Value;
            double xBefore = xStart;
            // Applies the 2×2 part of the render transform to the scaled origin; xBefore keeps the
            // old x because yStart needs it after xStart is overwritten. With an identity
            // transform both values are unchanged.
            xStart = xBefore * transform.M11 + yStart * transform.M21 + transform.OffsetX * XPSFileConverter.pageRatio;
            yStart = xBefore * transform.M12 + yStart * transform.M22 + transform.OffsetY * XPSFileConverter.pageRatio;
            baselineOffset = baselineOffset * transform.M22;

            // The width is widened by one em to leave room past the glyph outlines.
            double absWidth = geometry.Bounds.Width * XPSFileConverter.pageRatio + fontSize * XPSFileConverter.pageRatio;
            double absHeight = geometry.Bounds.Height * XPSFileConverter.pageRatio;

            double widthBefore = absWidth;
            // Width and height are passed through the same linear part as the origin, without the
            // translation, since they are lengths and not a position.
            absWidth = widthBefore * transform.M11 + absHeight * transform.M21;
            absHeight = widthBefore * transform.M12 + absHeight * transform.M22;
            // The final point size includes the horizontal scale. Example: em size 16 and M11 of
            // 1.5 give ceil(16 × 1.5 × 72 / 96) = 18 points.
            fontInfo.fSize = Math.Ceiling(fontSize * transform.M11 * 72/96);
            nbDocument.AddText(glyphs.UnicodeString, fontInfo, xStart, yStart - baselineOffset, absWidth, absHeight, false, pageNum);
            return true;
        }
    }

    class XPSFontHelper
    {
        /// <summary>
        /// Returns an empty string and prints an error when the key is not in the map, so the text
        /// is still added but with no font name.
        /// </summary>
        public static String GetDeobfuscatedFontName(String resName, XPSFileConverter converter)
        {
            Dictionary<String, String> fontNames = converter.GetFontNames();
            String retVal = "";
            if (fontNames.ContainsKey(resName))
            {
                retVal = fontNames[resName];
            }
            else
            {
                // This is very bad if you get here.
                // Check if IXpsFixedDocumentSequenceReader contains the fonts you expect to parse.
                Console.Error.WriteLine("ERR : No font associated with the obfuscated font.");
            }
            return retVal;
        }

        /// <summary>
        /// Runs once per converter, before any page is converted. Each embedded font is XORed over
        /// its first 32 bytes with the bytes of the GUID in its file name; this restores those
        /// bytes, copies the rest unchanged to a temporary file and reads the family name from it.
        /// Fonts shared by several pages are written only once, because the key is checked first.
        /// </summary>
        public static void GetObfuscatedFonts(XPSFileConverter converter)
        {
            IXpsFixedDocumentSequenceReader fixedDocumentSequenceReader = converter.GetIXpsFixedDocumentSequenceReader();
            Dictionary<String, String> fontNames = converter.GetFontNames();
            Dictionary<String, String> fontFiles = converter.GetFontFiles();

            foreach(IXpsFixedDocumentReader docReader in fixedDocumentSequenceReader.FixedDocuments)
            {
                foreach(IXpsFixedPageReader pageReader in docReader.FixedPages)
                {
                    foreach (System.Windows.Xps.Packaging.XpsFont font in pageReader.Fonts)
                    {
                        String fontResourceName = font.Uri.ToString();
                        int lastPos = fontResourceName.LastIndexOf('/');
                        String longFileName = fontResourceName.Substring(lastPos + 1);
                        int extPosition = longFileName.LastIndexOf('.');
                        String resourceKey = longFileName.Substring(0, extPosition);
                        String fontPrefix = ConversionHelper.TempFilePrefix + "-" + resourceKey;
                        String fontExtension = longFileName.Substring(extPosition);
                        // The temporary name carries the resource key, so each distinct font gets
                        // its own file.
                        String deobfuscatedFontFilePath = ConversionHelper.GetTemporaryFilePath(fontExtension, fontPrefix);

                        if (fontNames.ContainsKey(resourceKey.ToUpper()) == false)
                        {
                            // We never parsed this font file before.
                            // we deobfusate the file.

                            // Retrieve GUID byteArray from font name.
                            System.Guid fontGUID = new System.Guid(resourceKey);
                            // The "N" format is 32 hex digits with no dashes, so pairs at 2i give
                            // the 16 bytes in the order written in the name.
                            String guidString = fontGUID.ToString("N");

                            // convert GUID to byteArray
                            byte[] guidArray = new byte[16];

                            for (int i = 0;
                                i < guidArray.Length;
                                i++)
                            {

                                guidArray[i] = Convert.ToByte(
                                       guidString.Substring(i * 2, 2),
                                   16);
                            }

                            // Read the first 32 bytes of data that was used to obfuscate the file.
                            System.IO.Stream fontStream = font.GetStream();
                            byte[] deObfusBuffer = new byte[32];
                            // The first 32 bytes are the only altered part of the font; a single
                            // Read is relied on to fill all 32.
                            fontStream.Read(deObfusBuffer, 0, deObfusBuffer.Length);

                            // deobfuscate the first 32 bytes of the file.
                            for (int i = 0; i < deObfusBuffer.Length; ++i)
                            {
                                // Key bytes are used from the last to the first and repeat every
                                // 16. Example: i = 0 uses guidArray[15], i = 15 uses guidArray[0],
                                // i = 16 uses guidArray[15] again.
                                int index = (guidArray.Length - i % guidArray.Length - 1);
                                deObfusBuffer[i] ^= guidArray[index];
                            }

                            // Write deobfuscated font to temporary destination
                            System.IO.Stream fileStream = new System.IO.FileStream(deobfuscatedFontFilePath, System.IO.FileMode.CreateNew);
                            fileStream.Write(deObfusBuffer, 0, deObfusBuffer.Length);

                            // read and write the rest of the file.
                            byte[] buffer = new byte[4096 + 32 + 4];
                            int read = 0;
                            while ((read = fontStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fileStream.Write(buffer, 0, read);
                            }
                            fontStream.Close();
                            fileStream.Close();

                            // Now the deobfuscated file is obtained. Parse it.
                            if (fontNames.ContainsKey(resourceKey.ToUpper()) == false)
                            {
                                System.Drawing.Text.PrivateFontCollection pfc = new System.Drawing.Text.PrivateFontCollection();
                                pfc.AddFontFile(deobfuscatedFontFilePath);
                                fontNames.Add(resourceKey.ToUpper(), pfc.Families[0].Name);
                                fontFiles.Add(resourceKey.ToUpper(), deobfuscatedFontFilePath);
                                pfc.Dispose();
                            }
                        }
                    }
                }
            }
        }
    }

    class PathConversionHelper
    {
        static Type typeImageBrush = typeof(System.Windows.Media.ImageBrush);
        static Type typeSolidColorBrush = typeof(System.Windows.Media.SolidColorBrush);
        static Type typePolyLineSegment = typeof(System.Windows.Media.PolyLineSegment);
        static Type typeLineSegment = typeof(System.Windows.Media.LineSegment);

        /// <summary>
        /// Handles paths in one order: an image fill becomes an NB image, else a solid fill becomes
        /// filled polygons, else a solid stroke becomes stroked polylines. A path matching none of
        /// these adds nothing and still returns true.
        /// </summary>
        public static Boolean ConvertPath(System.Windows.Shapes.Path path, XPSFileConverter converter)
        {
            ManagedNBDoc nbDocument = converter.GetManagedNotebookDocument();
            uint pageNum = converter.GetCurrentDocumentPageNumber();
            
            if (typeImageBrush.IsInstanceOfType(path.Fill))
            {
                System.Windows.Media.ImageBrush bgImage = (System.Windows.Media.ImageBrush)path.Fill;
                // The image is placed at the bounds of the path's geometry, not at the brush's
                // viewport.
                System.Windows.Rect pathSize = path.Data.Bounds;

                // Compute the rectangle that we want to retrieve from the source image.
                System.Windows.Int32Rect cropRect = new System.Windows.Int32Rect((int)bgImage.Viewbox.Left, (int)bgImage.Viewbox.Top,

                                                           (int)bgImage.Viewbox.Width, (int)bgImage.Viewbox.Height);
                // Only create cropped bitmap if it is really cropped.
                // Save the cropped bitmap to a jpg file

                String imagePath = ConversionHelper.GetTemporaryFilePath(".jpg", ConversionHelper.TempFilePrefix);
                System.Windows.Media.ImageSource imageSource = bgImage.ImageSource;
                System.Windows.Rect imageSpace = new System.Windows.Rect(0, 0, Math.Floor(imageSource.Width), Math.Floor(imageSource.Height));
                System.Windows.Rect cropSpace = new System.Windows.Rect(cropRect.X, cropRect.Y, cropRect.Width, cropRect.Height);

                System.Windows.Media.Imaging.WriteableBitmap temp = null;

                // If the Viewbox is exactly the whole image it is used as is, if it lies inside
                // the image it is cropped to it, and otherwise the whole image is used.
                if (imageSpace.Equals(cropSpace) == true)
                {
                    temp = new System.Windows.Media.Imaging.WriteableBitmap(imageSource as System.Windows.Media.Imaging.BitmapSource);
                }
                else if (imageSpace.Contains(cropSpace))
                {
                    System.Windows.Media.Imaging.CroppedBitmap bitmap = new System.Windows.Media.Imaging.CroppedBitmap(imageSource as System.Windows.Media.Imaging.BitmapSource,
                                                                                    cropRect);
                    temp = new System.Windows.Media.Imaging.WriteableBitmap(bitmap);
                }
                else
                {
                    temp = new System.Windows.Media.Imaging.WriteableBitmap(imageSource as System.Windows.Media.Imaging.BitmapSource);
                }

                if (temp == null) { return false; }

                // The bitmap is saved as a JPEG in a new temporary file, and the NB document is
                // given that path.
                System.IO.FileStream stream = new System.IO.FileStream(imagePath, System.IO.FileMode.Create);
                System.Windows.Media.Imaging.JpegBitmapEncoder encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(temp));
                encoder.Save(stream);
                stream.Close();
                // Position and size are scaled to NB units and truncated to whole numbers.
                nbDocument.AddImage((int)(pathSize.Left * XPSFileConverter.pageRatio), (int)(pathSize.Top * XPSFileConverter.pageRatio), (int)(pathSize.Width * XPSFileConverter.pageRatio),
                    (int)(pathSize.Height * XPSFileConverter.pageRatio), imagePath, pageNum);
            }
            else if (typeSolidColorBrush.IsInstanceOfType(path.Fill))
            {
                System.Windows.Media.SolidColorBrush brush = (System.Windows.Media.SolidColorBrush)path.Fill;
                // Flattening turns curves into polyline segments, so each segment is read as
                // points.
                System.Windows.Media.PathGeometry pathGeo = path.Data.GetFlattenedPathGeometry();
                foreach (System.Windows.Media.PathFigure pathFigure in pathGeo.Figures)
                {
                    foreach (System.Windows.Media.PathSegment pathSegment in pathFigure.Segments)
                    {
                        System.Windows.Media.PolyLineSegment polyline = pathSegment as System.Windows.Media.PolyLineSegment;
                        // Each segment becomes one polygon whose first point is the figure's start
                        // point, followed by the segment's points. Example: a segment with three
                        // points gives a 4 × 2 array.
                        double[,] points = new double[polyline.Points.Count + 1, 2];
                        points[0, 0] = pathFigure.StartPoint.X * XPSFileConverter.pageRatio;
                        points[0, 1] = pathFigure.StartPoint.Y * XPSFileConverter.pageRatio;
                        int i = 0;
                        foreach (System.Windows.Point point in polyline.Points)
                        {
                            ++i;
                            points[i, 0] = point.X * XPSFileConverter.pageRatio;

                            points[i, 1] = point.Y * XPSFileConverter.pageRatio;
                        }

                        ManagedColor color = new ManagedColor(brush.Color.R, brush.Color.G, brush.Color.B);
                        // The path's opacity is passed on separately from the brush colour, which
                        // gives only R, G and B.
                        nbDocument.AddPolygonFill(points, color, path.Opacity, pageNum);
                        
                    }
                }
            }
            else if (typeSolidColorBrush.IsInstanceOfType(path.Stroke))
            {
                System.Windows.Media.SolidColorBrush brush = (System.Windows.Media.SolidColorBrush)path.Stroke;
                System.Windows.Media.PathGeometry pathGeo = path.Data.GetFlattenedPathGeometry();
                foreach (System.Windows.Media.PathFigure pathFigure in pathGeo.Figures)
                {
                    foreach (System.Windows.Media.PathSegment pathSegment in pathFigure.Segments)
                    {
                        double[,] points = null;
                        if (typePolyLineSegment.IsInstanceOfType(pathSegment))
                        {
                            System.Windows.Media.PolyLineSegment polyline = (System.Windows.Media.PolyLineSegment)pathSegment;
                            points = new double[polyline.Points.Count + 1, 2];
                            points[0, 0] = pathFigure.StartPoint.X * XPSFileConverter.pageRatio;
                            points[0, 1] = pathFigure.StartPoint.Y * XPSFileConverter.pageRatio;
                            int i = 0;
                            foreach (System.Windows.Point point in polyline.Points)
                            {
                                ++i;
                                points[i, 0] = point.X * XPSFileConverter.pageRatio;
                                points[i, 1] = point.Y * XPSFileConverter.pageRatio;
                            }
                        }
                        else if (typeLineSegment.IsInstanceOfType(pathSegment))
                        {
                            System.Windows.Media.LineSegment line = (System.Windows.Media.LineSegment)pathSegment;
                            // A line segment becomes a two-point stroke from the figure's start
                            // point to the line's end point.
                            points = new double[2, 2];
                            points[0, 0] = pathFigure.StartPoint.X * XPSFileConverter.pageRatio;
                            points[0, 1] = pathFigure.StartPoint.Y * XPSFileConverter.pageRatio;
                            points[1, 0] = line.Point.X * XPSFileConverter.pageRatio;
                            points[1, 1] = line.Point.Y * XPSFileConverter.pageRatio;
                        }

                        ManagedColor color = new ManagedColor(brush.Color.R, brush.Color.G, brush.Color.B);
                        if (points != null)
                        {
                            // Cap styles are passed as the integer values of the WPF enums, and
                            // the thickness is scaled to NB units like the points.
                            nbDocument.AddPolygonStroke(points, color, (int)path.StrokeDashCap, (int)path.StrokeStartLineCap, (int)path.StrokeEndLineCap,
                                        path.StrokeThickness * XPSFileConverter.pageRatio, path.Opacity, pageNum);
                            
                        }
                    }
                }
            }
            return true;
        }
    }
}
