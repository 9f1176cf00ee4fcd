/*
 * Supplies fonts to PdfSharpCore from an embedded resource. ResolveTypeface maps the family
 * OpenSans, compared case-insensitively, to one face whatever bold or italic is asked, and returns
 * null for other families. GetFont ignores faceName and returns the embedded OpenSans-Regular.ttf
 * bytes.
 */
using System.Reflection;
using PdfSharpCore.Fonts;

namespace MideTra.Helpers
{
    public class CustomFontResolver : IFontResolver
    {
        public static readonly CustomFontResolver Instance = new CustomFontResolver();

        public string DefaultFontName => "OpenSans";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (familyName.Equals("OpenSans", StringComparison.OrdinalIgnoreCase))
            {
                return new FontResolverInfo("OpenSans-Regular");
            }

            return null;
        }

        public byte[] GetFont(string faceName)
        {
            // OpenSans fontunu embedded resource olarak okur
            string fontName = "MideTra.Resources.Fonts.OpenSans-Regular.ttf";
            // The resource name must match the assembly's manifest name exactly; otherwise the
            // stream is null and FileNotFoundException is raised.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fontName))
            {
                if (stream == null)
                    throw new FileNotFoundException("Font dosyası bulunamadı.", fontName);

                byte[] fontData = new byte[stream.Length];
                stream.Read(fontData, 0, fontData.Length);
                return fontData;
            }
        }
    }
}
