using System.Runtime.CompilerServices;
namespace WindowsFormsApplication2.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255")]
        public byte color1_R
        {
            get
            {
                return ((byte)(this["color1_R"]));
            }
            set
            {
                this["color1_R"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public byte color1_B
        {
            get
            {
                return ((byte)(this["color1_B"]));
            }
            set
            {
                this["color1_B"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public byte color1_G
        {
            get
            {
                return ((byte)(this["color1_G"]));
            }
            set
            {
                this["color1_G"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public byte color2_R
        {
            get
            {
                return ((byte)(this["color2_R"]));
            }
            set
            {
                this["color2_R"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255")]
        public byte color2_G
        {
            get
            {
                return ((byte)(this["color2_G"]));
            }
            set
            {
                this["color2_G"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public byte color2_B
        {
            get
            {
                return ((byte)(this["color2_B"]));
            }
            set
            {
                this["color2_B"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\")]
        public string loadpath
        {
            get
            {
                return ((string)(this["loadpath"]));
            }
            set
            {
                this["loadpath"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\")]
        public string savepath
        {
            get
            {
                return ((string)(this["savepath"]));
            }
            set
            {
                this["savepath"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int image_rate
        {
            get
            {
                return ((int)(this["image_rate"]));
            }
            set
            {
                this["image_rate"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("70")]
        public int permeability
        {
            get
            {
                return ((int)(this["permeability"]));
            }
            set
            {
                this["permeability"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int culcimagerate
        {
            get
            {
                return ((int)(this["culcimagerate"]));
            }
            set
            {
                this["culcimagerate"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public byte default_image
        {
            get
            {
                return ((byte)(this["default_image"]));
            }
            set
            {
                this["default_image"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public byte resize_image_alg
        {
            get
            {
                return ((byte)(this["resize_image_alg"]));
            }
            set
            {
                this["resize_image_alg"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int x_sta
        {
            get
            {
                return ((int)(this["x_sta"]));
            }
            set
            {
                this["x_sta"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int y_sta
        {
            get
            {
                return ((int)(this["y_sta"]));
            }
            set
            {
                this["y_sta"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public int x_mask
        {
            get
            {
                return ((int)(this["x_mask"]));
            }
            set
            {
                this["x_mask"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public int y_mask
        {
            get
            {
                return ((int)(this["y_mask"]));
            }
            set
            {
                this["y_mask"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("culc")]
        public string culcdir
        {
            get
            {
                return ((string)(this["culcdir"]));
            }
            set
            {
                this["culcdir"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("\\_culcfileA.tif")]
        public string culcpathA
        {
            get
            {
                return ((string)(this["culcpathA"]));
            }
            set
            {
                this["culcpathA"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("\\_culcfileB.tif")]
        public string culcpathB
        {
            get
            {
                return ((string)(this["culcpathB"]));
            }
            set
            {
                this["culcpathB"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string result_path
        {
            get
            {
                return ((string)(this["result_path"]));
            }
            set
            {
                this["result_path"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::OpenCvSharp.Mat result_image
        {
            get
            {
                return ((global::OpenCvSharp.Mat)(this["result_image"]));
            }
            set
            {
                this["result_image"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string filenameA
        {
            get
            {
                return ((string)(this["filenameA"]));
            }
            set
            {
                this["filenameA"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string filenameB
        {
            get
            {
                return ((string)(this["filenameB"]));
            }
            set
            {
                this["filenameB"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string XML_path
        {
            get
            {
                return ((string)(this["XML_path"]));
            }
            set
            {
                this["XML_path"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Act_info
        {
            get
            {
                return ((int)(this["Act_info"]));
            }
            set
            {
                this["Act_info"] = value;
            }
        }
    }
}
