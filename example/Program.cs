/*
 * Command-line example that builds a notebook of two pages. Each page gets a heading, the picture
 * named by the second argument, a filled triangle and a thick red line, and the notebook is saved
 * to the path in the first argument. Initialize runs before the document is created, and Terminate
 * runs after it is disposed.
 */
using System;

using LibManagedXPSWrapper;

namespace Example
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The first argument is the notebook file to write and the second is a JPEG picture.
            if (args.Length < 2)
            {
                // Nothing is initialized or written when an argument is missing.
                Console.Error.WriteLine("ERR : Incorrect number of arguments");
                return;
            }

            ManagedXPSWrapper.Initialize();
            ManagedNBDoc nbDocument = new ManagedNBDoc();
            for (uint pageNum = 0; pageNum < 2; pageNum++)
            {
                nbDocument.AddPage(pageNum);
                nbDocument.SetPageHeight(pageNum, 1035);
                nbDocument.SetPageName(pageNum, "Page " + (pageNum + 1));

                ManagedFontInfo fontInfo = new ManagedFontInfo("Arial", 18, true, false, false, new ManagedColor(0, 0, 128));
                nbDocument.AddText("Page " + (pageNum + 1), fontInfo, 40, 40, 300, 30, false, pageNum);
                // The same picture is added to both pages, so the package holds two copies of it,
                // image0 and image1.
                nbDocument.AddImage(40, 100, 320, 240, args[1], pageNum);
                nbDocument.AddPolygonFill(new double[,] { { 400, 100 }, { 700, 100 }, { 550, 340 } }, new ManagedColor(255, 200, 0), 0.8, pageNum);
                // startCap 2 selects the round SVG line cap.
                nbDocument.AddPolygonStroke(new double[,] { { 40, 400 }, { 400, 480 }, { 760, 400 } }, new ManagedColor(200, 0, 0),
                    0, 2, 2, 6, 1.0, pageNum);
            }

            // A write failure comes back as false rather than as an exception.
            if (nbDocument.SaveNBFile(args[0]))
            {
                Console.WriteLine("Saved {0}", args[0]);
            }
            else
            {
                Console.Error.WriteLine("ERR : Could not write {0}", args[0]);
            }
            nbDocument.Dispose();
            ManagedXPSWrapper.Terminate();
        }
    }
}
