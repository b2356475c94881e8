using System.Drawing;

namespace LauncherOld.Properties
{
	// Ресурсы сборки: значок окна (пустой значок-заполнитель)
	internal static class Resources
	{
		internal static Icon icon
		{
			get
			{
				using (Bitmap bitmap = new Bitmap(16, 16))
				{
					return Icon.FromHandle(bitmap.GetHicon());
				}
			}
		}
	}
}
