// Stand-in for the maker's localization (namespace uFdiUIP.Core.Localization): the plug-in's own strings, from the
// string table of its package assembly.
namespace uFdiUIP.Core.Localization
{
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using uFdiUIP.Core.Widget;

    public interface IResourceProvider
    {
        /// <summary>The string of the key in the current language; the key itself when there is none.</summary>
        string GetString(string key);

        /// <summary>Raised when the language of the strings changes.</summary>
        event LanguageChangedDelegate LanguageChanged;
    }

    /// <summary>The strings of a package assembly: resources &lt;PackageName&gt;.Resources.Strings (or its only string table).</summary>
    public class ResourceProvider : IResourceProvider
    {
        private readonly ResourceManager _ResourceManager;
        private readonly CultureInfo _Culture;

        public ResourceProvider(Assembly assembly, string packageName, CultureInfo culture)
        {
            _Culture = culture;
            string[] tables = assembly == null ? new string[0] : assembly.GetManifestResourceNames().Where(N => N.EndsWith(".resources") && !N.EndsWith(".g.resources")).ToArray();
            string table = tables.FirstOrDefault(N => N == packageName + ".Resources.Strings.resources") ?? tables.FirstOrDefault();
            if (table != null)
                _ResourceManager = new ResourceManager(table.Substring(0, table.Length - ".resources".Length), assembly);
        }

        public event LanguageChangedDelegate LanguageChanged;

        public string GetString(string key)
        {
            if (key == null)
                return null;
            try
            {
                return _ResourceManager?.GetString(key, _Culture) ?? key;
            }
            catch (MissingManifestResourceException)
            {
                return key;
            }
        }
    }
}
