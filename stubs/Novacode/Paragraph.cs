// Small stand-in for the DocX library (namespace Novacode), written for this project on
// DocumentFormat.OpenXml: a paragraph, with only the members the project calls.
using System;
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Novacode
{
    /// <summary>
    /// A paragraph. Append adds text; Font, FontSize and UnderlineStyle format the text appended
    /// last.
    /// </summary>
    public class Paragraph
    {
        internal Paragraph(W.Paragraph xml)
        {
            Xml = xml;
        }

        internal W.Paragraph Xml { get; }

        /// <summary>Aligns the paragraph horizontally.</summary>
        public Alignment Alignment
        {
            set
            {
                var properties = Xml.GetFirstChild<W.ParagraphProperties>() ?? Xml.PrependChild(new W.ParagraphProperties());
                properties.Justification = new W.Justification
                {
                    Val = value == Alignment.center ? W.JustificationValues.Center : W.JustificationValues.Left,
                };
            }
        }

        /// <summary>Adds the text at the end of the paragraph.</summary>
        public Paragraph Append(string text)
        {
            Xml.AppendChild(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
            return this;
        }

        public Paragraph Font(FontFamily fontFamily)
        {
            LastRunProperties().RunFonts = new W.RunFonts
            {
                Ascii = fontFamily.Name,
                HighAnsi = fontFamily.Name,
                ComplexScript = fontFamily.Name,
            };
            return this;
        }

        /// <summary>Sets the size in points.</summary>
        public Paragraph FontSize(double fontSize)
        {
            var halfPoints = ((int)Math.Round(fontSize * 2)).ToString();
            var properties = LastRunProperties();
            properties.FontSize = new W.FontSize { Val = halfPoints };
            properties.FontSizeComplexScript = new W.FontSizeComplexScript { Val = halfPoints };
            return this;
        }

        /// <summary>Underlines the text (a single line, the one style used).</summary>
        public Paragraph UnderlineStyle(UnderlineStyle underlineStyle)
        {
            LastRunProperties().Underline = new W.Underline { Val = W.UnderlineValues.Single };
            return this;
        }

        private W.RunProperties LastRunProperties()
        {
            var run = Xml.Elements<W.Run>().Last();
            return run.GetFirstChild<W.RunProperties>() ?? run.PrependChild(new W.RunProperties());
        }
    }
}
