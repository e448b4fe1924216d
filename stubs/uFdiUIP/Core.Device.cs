// Stand-in for the maker's device model (namespace uFdiUIP.Core.Device): the device model a plug-in creates
// through DeviceFactory; Initialize loads the plug-in package and its strings (ResourceProvider).
namespace uFdiUIP.Core.Device
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using uFdiUIP.Core.Communication;
    using uFdiUIP.Core.DataAccess;
    using uFdiUIP.Core.Interfaces;
    using uFdiUIP.Core.Localization;
    using uFdiUIP.Service;

    public partial interface IDeviceModel : IDisposable
    {
        IResourceProvider ResourceProvider { get; }
        IFDAConfiguration FDADeviceConfiguration { get; }
        bool Initialize();
        void EnableCommunication(IOnlineCommunicationChannel channel);
        void DisableCommunication();
    }

    public partial class DeviceModel : IDeviceModel, IDPIContainer
    {
        public DeviceModel(uint lcid, string applicationName, AssemblyPackageInformation packageInformation, IDPIContainer parentContainer, IFrameUiServices frameUiServices, IFdiDeviceModel deviceModelService)
        {
            Culture = new CultureInfo((int)lcid);
            ApplicationName = applicationName;
            PackageInformation = packageInformation;
            FrameUiServices = frameUiServices;
            FDADeviceConfiguration = parentContainer?.FDADeviceConfiguration ?? new FDAConfiguration();
        }

        public CultureInfo Culture { get; }
        public string ApplicationName { get; }
        public AssemblyPackageInformation PackageInformation { get; }
        public IFrameUiServices FrameUiServices { get; }
        public IFDAConfiguration FDADeviceConfiguration { get; }
        public IDPIPackage Package { get; private set; }
        public IResourceProvider ResourceProvider { get; private set; }

        /// <summary>The channel while communication is enabled, else null.</summary>
        public IOnlineCommunicationChannel CommunicationChannel { get; private set; }

        /// <summary>Loads the package and its strings.</summary>
        public bool Initialize()
        {
            Package = new DPIPackage(PackageInformation, null);
            ResourceProvider = new ResourceProvider(Package.Assembly, PackageInformation.PackageName, Culture);
            LoadConfiguration();
            return Package.Assembly != null;
        }

        public void EnableCommunication(IOnlineCommunicationChannel channel)
        {
            CommunicationChannel = channel;
            OnlineStateChangedEvent?.Invoke(true);
        }

        public void DisableCommunication()
        {
            CommunicationChannel = null;
            OnlineStateChangedEvent?.Invoke(false);
        }

        public void Dispose()
        {
            DisableCommunication();
        }
    }

    public static class DeviceFactory
    {
        public static IDeviceModel CreateDeviceModel(uint lcid, string applicationName, AssemblyPackageInformation packageInformation, IDPIContainer parentContainer, IFrameUiServices frameUiServices, IFdiDeviceModel deviceModelService)
        {
            return new DeviceModel(lcid, applicationName, packageInformation, parentContainer, frameUiServices, deviceModelService);
        }
    }
}
