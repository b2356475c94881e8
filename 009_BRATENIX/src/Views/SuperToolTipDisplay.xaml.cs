/*
 * Parses the static MyEvents.AppendTooltipText as XML and adds each child of its root to tbContent
 * as a WPF inline. ToInline recurses, so nested tags give nested formatting.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;

namespace BRATENIX
{
    /// <summary>
    /// Содержимое всплывающей подсказки: разметка из MyEvents.AppendTooltipText
    /// (&lt;root&gt; с &lt;Bold&gt;, &lt;Underline&gt;, &lt;LineBreak/&gt;) выводится в TextBlock
    /// </summary>
    public partial class SuperToolTipDisplay : UserControl
    {
        public SuperToolTipDisplay()
        {
            InitializeComponent();
            // PreserveWhitespace keeps spaces between tags, so "<Bold>A</Bold> b" still shows the
            // space before b.
            var root = XElement.Parse(MyEvents.AppendTooltipText, LoadOptions.PreserveWhitespace);
            foreach (var node in root.Nodes())
                tbContent.Inlines.Add(ToInline(node));
        }

        private static Inline ToInline(XNode node)
        {
            if (!(node is XElement el)) return new Run(((XText)node).Value);
            Span span;
            switch (el.Name.LocalName)
            {
                case "LineBreak": return new LineBreak();
                case "Bold": span = new Bold(); break;
                case "Underline": span = new Underline(); break;
                case "Italic": span = new Italic(); break;
                // An unknown tag becomes a plain Span, so its text still shows without formatting.
                default: span = new Span(); break;
            }
            foreach (var child in el.Nodes())
                span.Inlines.Add(ToInline(child));
            return span;
        }
    }
}
