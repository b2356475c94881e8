using System;
using System.Xml.Linq;
using ModulesLibrary.Names;
using WELLATIA.Helpers;
using WELLATIA.ViewModels;

namespace WELLATIA.Models
{
    /// <summary>
    /// Низковольтное устройство библиотеки оборудования с токами потребления (А); в параметрах
    /// пользователя - токи, заданные пользователем для устройства с этим артикулом.
    /// </summary>
    [Serializable]
    public class Device
    {
        /// <summary>
        /// Устройство без токов потребления в библиотеке редактируемое: токи задает пользователь.
        /// </summary>
        public Device(XElement el)
        {
            Article = el.Attribute(XmlNames.AttrArticle)?.Value;
            Name = el.Attribute(XmlNames.AttrName)?.Value;
            Brand = el.Attribute(XmlNames.AttrBrand)?.Value;
            CurConsumpStandby = el.Attribute(XmlNames.AttrCurConsumpStandby)?.Value;
            CurConsumpAlarm = el.Attribute(XmlNames.AttrCurConsumpAlarm)?.Value;
            Voltage = el.Attribute(XmlNames.AttrVoltage)?.Value;
            IsEditable = CurConsumpStandby == null || CurConsumpAlarm == null;
        }

        public Device(DeviceViewModel device)
        {
            Article = device.Article;
            Name = device.Name;
            IsEditable = device.IsEditable;
            SetParams(device.OrderCurrent.ToSpecifiedString(), device.AlarmCurrent.ToSpecifiedString());
        }

        public string Article { get; set; }

        public string Name { get; set; }

        public string Brand { get; set; }

        /// <summary>
        /// Ток потребления в дежурном режиме, А
        /// </summary>
        public string CurConsumpStandby { get; set; }

        /// <summary>
        /// Ток потребления в режиме тревоги, А
        /// </summary>
        public string CurConsumpAlarm { get; set; }

        /// <summary>
        /// Напряжения питания через "/", например "12/24"
        /// </summary>
        public string Voltage { get; set; }

        public bool? IsEditable { get; set; }

        public void SetParams(string curConsumpStandby, string curConsumpAlarm)
        {
            CurConsumpStandby = curConsumpStandby;
            CurConsumpAlarm = curConsumpAlarm;
        }
    }
}
