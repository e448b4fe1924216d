// Stand-in for the maker's device type catalog contracts (DeviceTypeMgr.DataContracts): a package's catalog entry.
namespace DeviceTypeMgr.DataContracts
{
    using System.Runtime.Serialization;

    [DataContract]
    public class CatalogItem
    {
        [DataMember]
        public string PackageId { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string ManufacturerName { get; set; }

        [DataMember]
        public string Version { get; set; }

        public string GetDeviceName()
        {
            return this.DeviceName ?? string.Empty;
        }
    }
}
