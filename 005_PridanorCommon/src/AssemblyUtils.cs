using System;
using System.Reflection;

namespace Pridanor.Common
{
    public static class AssemblyUtils
    {
        public static string Company
        {
            get
            {
                string company = string.Empty;
                // GetEntryAssembly can return null when the process was not started from a managed
                // executable, as under some hosts and test runners; the property then skips the
                // lookup and returns empty.
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    // Only the first matching attribute is read; if the assembly declares none,
                    // the array is empty and the company stays empty.
                    object[] attr = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    if ((attr != null) && (attr.Length > 0))
                    {
                        company = ((AssemblyCompanyAttribute)attr[0]).Company;
                    }
                    // An attribute declared with a null value would leave null here; resetting it
                    // keeps the promise that the getter never returns null.
                    if (string.IsNullOrEmpty(company))
                    {
                        company = string.Empty;
                    }
                }
                return company;
            }
        }

        public static string Product
        {
            get
            {
                string product = string.Empty;
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    // Same pattern as Company: first AssemblyProductAttribute wins, and absence
                    // yields an empty string rather than an exception.
                    object[] attr = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    if ((attr != null) && (attr.Length > 0))
                    {
                        product = ((AssemblyProductAttribute)attr[0]).Product;
                    }
                    if (string.IsNullOrEmpty(product))
                    {
                        product = string.Empty;
                    }
                }
                return product;
            }
        }

        public static string Copyright
        {
            get
            {
                string copyright = string.Empty;
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    object[] attr = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                    if( attr != null && attr.Length > 0 )
                    {
                        copyright = ((AssemblyCopyrightAttribute)attr[0]).Copyright;
                    }
                    if (string.IsNullOrEmpty(copyright))
                    {
                        copyright = string.Empty;
                    }
                }
                return copyright;
            }
        }

        public static string Title
        {
            get
            {
                string title = string.Empty;
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    object[] attr = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    if ((attr != null) && (attr.Length > 0))
                    {
                        title = ((AssemblyTitleAttribute)attr[0]).Title;
                    }
                    if (string.IsNullOrEmpty(title))
                    {
                        title = string.Empty;
                    }
                }
                return title;
            }
        }

        public static string Description
        {
            get
            {
                string description = string.Empty;
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    object[] attr = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                    if ((attr != null) && (attr.Length > 0))
                    {
                        description = ((AssemblyDescriptionAttribute)attr[0]).Description;
                    }
                    if (string.IsNullOrEmpty(description))
                    {
                        description = string.Empty;
                    }
                }
                return description;
            }
        }

        public static string Version
        {
            get
            {
                string version = string.Empty;
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    Version assemblyVersion = assembly.GetName().Version;
                    if (assemblyVersion != null)
                    {
                        version = assemblyVersion.ToString();
                    }
                    if (string.IsNullOrEmpty(version))
                    {
                        version = string.Empty;
                    }
                }
                return version;
            }
        }

        public static string FileVersion
        {
            get
            {
                string version = string.Empty;
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    // The file version attribute holds free text exactly as written in the source,
                    // for example "2.0.1", so it may differ in format and value from Version
                    // above.
                    object[] attr = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                    if ((attr != null) && (attr.Length > 0))
                    {
                        version = ((AssemblyFileVersionAttribute)attr[0]).Version;
                    }
                    if (string.IsNullOrEmpty(version))
                    {
                        version = string.Empty;
                    }
                }
                return version;
            }
        }

        public static string CallingAssemblyFileVersion
        {
            get
            {
                string version = string.Empty;
                // GetCallingAssembly returns the assembly whose code invoked this getter, so a
                // library reading it gets its own file version rather than the executable's; if
                // the JIT inlines the getter, the assembly reported can instead be the caller's
                // caller.
                Assembly assembly = Assembly.GetCallingAssembly();
                if (assembly != null)
                {
                    object[] attr = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                    if ((attr != null) && (attr.Length > 0))
                    {
                        version = ((AssemblyFileVersionAttribute)attr[0]).Version;
                    }
                    if (string.IsNullOrEmpty(version))
                    {
                        version = string.Empty;
                    }
                }
                return version;
            }
        }
    }
}
