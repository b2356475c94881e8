using System;
using System.Collections.Generic;
using System.IO;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace WELLATIA.Models
{
    /// <summary>
    /// Параметры пользователя расчета резервного питания, хранятся в папке настроек проекта
    /// (SETTINGS\IveprUserParams.bin): общие параметры окна, параметры линий питания по ключу и
    /// токи редактируемых устройств по артикулу.
    /// </summary>
    [Serializable]
    public class UserParamsSerializer
    {
        public static UserParamsSerializer Current { get; private set; } = new UserParamsSerializer();

        public UserParams MainParams { get; set; } = new UserParams();

        public List<UserParams> LsParams { get; set; } = new List<UserParams>();

        public List<Device> DeviceParameters { get; set; } = new List<Device>();

        private static string FilePath => Path.Combine(GlobalNames.ProjectSettingsPath, "IveprUserParams.bin");

        /// <summary>
        /// Без файла или при ошибке чтения - параметры по умолчанию.
        /// </summary>
        public static void Load()
        {
            Current = new UserParamsSerializer();
            if (!File.Exists(FilePath))
                return;

            try
            {
                Current = BinarySerializer.Load<UserParamsSerializer>(FilePath);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка чтения параметров расчета резервного питания.");
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(GlobalNames.ProjectSettingsPath);
            BinarySerializer.Save(Current, FilePath);
        }
    }
}
