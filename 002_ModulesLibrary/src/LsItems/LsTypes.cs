/*
 * String identifiers for communication-line types. They are compared against a segment's LsType
 * and a port's SupportedLsTypes, so each value must match the strings stored in the project data.
 */
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Names;

namespace ModulesLibrary.LsItems
{
    public static class LsTypes
    {
        /// <summary>
        /// BaseFullEquipment.Delete checks for ports supporting this type before resetting image
        /// mates' position names.
        /// </summary>
        public const string Address = "address";
        public const string Interface485 = "interface_485";
        public const string InterfaceEth = "interface_eth";
        public const string InterfaceEthPoe = "interface_ethpoe";
        public const string InterfaceEthOptic = "interface_ethoptic";
        public const string InterfaceUsb = "interface_usb";
        public const string InterfaceWiegand = "interface_wiegand";
        /// <summary>
        /// The value is "interface_modbus". BaseFullEquipment uses this type to find a slave item's
        /// segment to its Akp master.
        /// </summary>
        public const string InterfaceModbusRtu = "interface_modbus";
        public const string Noaddress = "noaddress";
        public const string Power12 = "power12";
        public const string Power220 = "power220";
        public const string Power380 = "power380";
        public const string NotifSound = "notif_sound";
        public const string NotifLight = "notif_light";
        /// <summary>
        /// NotifVoiceHight maps to plain "notif_voice", while NotifVoiceLow takes the "_low"
        /// variant.
        /// </summary>
        public const string NotifVoiceHight = "notif_voice";
        public const string NotifVoiceLow = "notif_voice_low";
        public const string Control = "control";
        public const string Video = "video";
        public const string VgaHdmi = "vga_hdmi";
        public const string AudioRca = "audio_rca";
        public const string Microphone = "mic";
        public const string Feedback = "feedback";
        public const string None1 = "none1";
        public const string None2 = "none2";
        public const string None3 = "none3";
        public const string Autonom = "autonom";
    }
}
