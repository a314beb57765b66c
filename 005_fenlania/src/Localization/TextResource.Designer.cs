using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace fenlania.Localization
{
    [GeneratedCode ("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal class TextResource
    {
        private static ResourceManager resourceMan;
        private static CultureInfo      resourceCulture;

        internal TextResource()
        {
        }

        [EditorBrowsable (EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals (resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager ("fenlania.Localization.TextResource", typeof (TextResource).Assembly);
                    resourceMan = temp;
                }

                return resourceMan;
            }
        }

        [EditorBrowsable (EditorBrowsableState.Advanced)]
        internal static CultureInfo
            Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string
            firewall_message
        {
            get { return ResourceManager.GetString ("firewall_message", resourceCulture); }
        }

        internal static string
            noti_indexed_count_mobile
        {
            get { return ResourceManager.GetString ("noti_indexed_count_mobile", resourceCulture); }
        }

        internal static string
            noti_indexed_count_pc
        {
            get { return ResourceManager.GetString ("noti_indexed_count_pc", resourceCulture); }
        }

        internal static string
            noti_sub_install
        {
            get { return ResourceManager.GetString ("noti_sub_install", resourceCulture); }
        }

        internal static string
            noti_title_install
        {
            get { return ResourceManager.GetString ("noti_title_install", resourceCulture); }
        }

        internal static string
            suggest_signup
        {
            get { return ResourceManager.GetString ("suggest_signup", resourceCulture); }
        }

        internal static string
            tray_exit
        {
            get { return ResourceManager.GetString ("tray_exit", resourceCulture); }
        }

        internal static string
            tray_runbelsalor
        {
            get { return ResourceManager.GetString ("tray_runbelsalor", resourceCulture); }
        }

        internal static string
            tray_start
        {
            get { return ResourceManager.GetString ("tray_start", resourceCulture); }
        }

        internal static string
            tray_stop
        {
            get { return ResourceManager.GetString ("tray_stop", resourceCulture); }
        }
    }
}
