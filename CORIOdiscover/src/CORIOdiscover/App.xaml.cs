using System.Reflection;

namespace CORIOdiscover
{
    /// <summary>
    /// The program. App.xaml makes it the WPF program's Application; what is here stays plain C#,
    /// so that the console program shares it.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// The running program's version.
        /// </summary>
        public static string Version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "";
    }
}
