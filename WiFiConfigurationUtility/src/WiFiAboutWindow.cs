/*
 * About dialog that fills four text blocks from the executing assembly's metadata when it is
 * constructed. Each accessor reads one assembly attribute and returns an empty string when that
 * attribute is absent. The title instead falls back to the assembly's file name. Description and
 * product are available as accessors but are not shown.
 */
using System;
using System.Windows;
using System.Reflection;
using System.IO;

namespace WiFiConfigurationUtility
{
    /// <summary>
    /// Interaction logic for WiFiAboutWindow.xaml
    /// </summary>
    public partial class WiFiAboutWindow : Window
    {
        public WiFiAboutWindow()
        {
            InitializeComponent();
            txtProduct.Text = AssemblyTitle;
            txtVersion.Text = AssemblyVersion;
            txtCompany.Text = AssemblyCompany;
            txtCopyright.Text = AssemblyCopyright;
        }

        #region Assembly Attribute Accessors

        public string AssemblyTitle
        {
            get
            {
                // The inherit argument is false, and only the first attribute found is used.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // An empty title also falls through to the file-name fallback below.
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                // CodeBase is a file URI, but its last segment is still a file name. For example,
                // a path ending in Tool.exe gives Tool.
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                // Returns all four version components, major.minor.build.revision, with no
                // attribute lookup.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    // Returns an empty string rather than null, so a text block bound to this
                    // shows blank.
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion
    }
}
