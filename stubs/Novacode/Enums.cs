// Small stand-in for the DocX library (namespace Novacode), written for this project on
// DocumentFormat.OpenXml: the enums the project uses, with only the values it uses.
namespace Novacode
{
    /// <summary>Horizontal alignment of a paragraph or a table.</summary>
    public enum Alignment
    {
        left,
        center,
    }

    /// <summary>Vertical alignment of the content of a table cell.</summary>
    public enum VerticalAlignment
    {
        Center,
    }

    /// <summary>Underline of a text.</summary>
    public enum UnderlineStyle
    {
        singleLine,
    }
}
