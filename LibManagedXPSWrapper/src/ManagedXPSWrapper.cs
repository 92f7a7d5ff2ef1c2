/*
 * Wraps a native C runtime library with static startup and shutdown calls, and holds plain data
 * for RGB colors and font attributes. It also releases a native document on disposal and builds
 * unique temporary file paths. Initialize belongs before other native work and Terminate after it.
 */
using System;

namespace LibManagedXPSWrapper
{
    public class ManagedXPSWrapper
    {
        public static void Initialize()
        {
            Library.__crt_dll_initialize();
            // A RichTextBox is created and its text set once during startup; the instance is then
            // dropped.
            new System.Windows.Forms.RichTextBox().Text = string.Empty;
        }

        public static void Terminate()
        {
            Library.__crt_dll_terminate();
        }
    }

    public class ManagedColor
    {
        /// <summary>
        /// The channels are stored as given; nothing clamps them to a byte range.
        /// </summary>
        public uint nRed;
        public uint nGreen;
        public uint nBlue;

        public ManagedColor(uint r, uint g, uint b)
        {
            nRed = r;
            nGreen = g;
            nBlue = b;
        }

        public ManagedColor()
        {
            nRed = 0;
            nGreen = 0;
            nBlue = 0;
        }
    }
    
    public class ManagedFontInfo
    {
        public string fontName;
        public double fSize;
        
        public bool isBold;
        
        public bool isItalic;
        
        public bool isUnderline;

        public ManagedColor color;

        public ManagedFontInfo(string name, double size, bool bold, bool italic, bool underline, ManagedColor c)
        {
            fontName = name;
            fSize = size;
            isBold = bold;
            isItalic = italic;
            isUnderline = underline;
            color = c;
        }

        public ManagedFontInfo()
        {
            fontName = null;
            fSize = 0.0;
            isBold = false;
            isItalic = false;
            isUnderline = false;
            color = null;
        }
    }

    public partial class ManagedNBDoc
    {
        private uint m_token;

        public void Dispose()
        {
            // Suppressing finalization first means no finalizer for this object runs after the
            // native document is released here.
            GC.SuppressFinalize(this);
            ReleaseNativeDocument();
        }
    }

    public class ConversionHelper
    {
        public static string TempFilePrefix;

        /// <summary>
        /// A new path in the system's temporary folder: the prefix, which may be null, a new GUID
        /// and the extension with its dot. No file is created.
        /// </summary>
        public static string GetTemporaryFilePath(string extension, string prefix)
        {
            // The "N" format gives 32 hex digits without hyphens. With prefix "doc_" and extension
            // ".xps", the name is "doc_" plus those digits plus ".xps", combined with the
            // temporary folder. A null prefix adds nothing.
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + extension);
        }
    }
}
