using System.IO;

namespace LauncherLib.Old
{
	// Объект обратного вызова диалога "Доступно обновление": что показать и что выбрал пользователь
	public class UpdateAvailableCB
	{
		// Доступная версия
		public string AvailableVersion { get; set; }

		// Список изменений (RTF или простой текст)
		public MemoryStream ChangeLog { get; set; }

		// Пользователь выбрал "Обновить"
		public bool DownloadUpdate { get; set; }
	}
}
