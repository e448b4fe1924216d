// Stand-in for the maker's package loading (namespace uFdiUIP.Core): a plug-in
// package is the assembly <PackageName>.dll in the package's location.
namespace uFdiUIP.Core
{
    using System.IO;
    using System.Reflection;
    using uFdiUIP.Core.Interfaces;
    using uFdiUIP.Core.Log;

    public class AssemblyPackageInformation
    {
        public AssemblyPackageInformation(string packageName, string version, string publicKeyToken, string location)
        {
            PackageName = packageName;
            Version = version;
            PublicKeyToken = publicKeyToken;
            Location = location;
        }

        public string PackageName { get; }
        public string Version { get; }
        public string PublicKeyToken { get; }

        /// <summary>Folder of the package assembly.</summary>
        public string Location { get; }
    }

    public class DPIPackage : IDPIPackage
    {
        public DPIPackage(AssemblyPackageInformation packageInformation, ILogger logger)
        {
            PackageInformation = packageInformation;
            string path = Path.Combine(packageInformation.Location ?? string.Empty, packageInformation.PackageName + ".dll");
            if (File.Exists(path))
            {
                Assembly = Assembly.LoadFrom(path);
            }
            else
            {
                logger?.Error("DPIPackage: package assembly not found: " + path);
            }
        }

        public AssemblyPackageInformation PackageInformation { get; }

        /// <summary>The package assembly, or null when it is not there.</summary>
        public Assembly Assembly { get; }

        public Stream GetFileStream(string fileName)
        {
            if (Assembly == null || string.IsNullOrEmpty(fileName))
                return null;
            string suffix = "." + fileName.Replace('/', '.').Replace('\\', '.');
            foreach (string name in Assembly.GetManifestResourceNames())
                if (name == fileName || name.EndsWith(suffix))
                    return Assembly.GetManifestResourceStream(name);
            return null;
        }
    }
}

namespace uFdiUIP.Core
{
    using System.IO;
    using System.Reflection;

    public interface IDPIPackage
    {
        AssemblyPackageInformation PackageInformation { get; }
        Assembly Assembly { get; }

        /// <summary>A file of the package (an embedded resource whose name ends with the file name), or null.</summary>
        Stream GetFileStream(string fileName);
    }
}
