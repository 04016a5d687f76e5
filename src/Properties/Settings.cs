using System.Configuration;

namespace LED.Control.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int COM_port
        {
            get { return (int)this["COM_port"]; }
            set { this["COM_port"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SelectEffect
        {
            get { return (int)this["SelectEffect"]; }
            set { this["SelectEffect"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public double Brightness
        {
            get { return (double)this["Brightness"]; }
            set { this["Brightness"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public double Speed
        {
            get { return (double)this["Speed"]; }
            set { this["Speed"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("FFFFFF")]
        public string SetColor
        {
            get { return (string)this["SetColor"]; }
            set { this["SetColor"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool PowerSet
        {
            get { return (bool)this["PowerSet"]; }
            set { this["PowerSet"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("#FF5555")]
        public string PowerForeground
        {
            get { return (string)this["PowerForeground"]; }
            set { this["PowerForeground"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("125")]
        public int LastSettingBrightness
        {
            get { return (int)this["LastSettingBrightness"]; }
            set { this["LastSettingBrightness"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int MaxBrightness
        {
            get { return (int)this["MaxBrightness"]; }
            set { this["MaxBrightness"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int MaxSpeed
        {
            get { return (int)this["MaxSpeed"]; }
            set { this["MaxSpeed"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100000")]
        public int eeprom
        {
            get { return (int)this["eeprom"]; }
            set { this["eeprom"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("#58db00")]
        public string eepromColor
        {
            get { return (string)this["eepromColor"]; }
            set { this["eepromColor"] = value; }
        }
    }
}
