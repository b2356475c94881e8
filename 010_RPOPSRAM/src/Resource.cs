using System.Drawing;

namespace RP_OPS_RAM
{
	/// <summary>
	/// Images of the title-block dialog (blank placeholders of the picture boxes' size).
	/// </summary>
	internal static class Resource
	{
		// Боковая надпись
		internal static Bitmap _333 => new Bitmap(628, 86);

		// Основная надпись
		internal static Bitmap _222 => new Bitmap(762, 230);
	}
}
