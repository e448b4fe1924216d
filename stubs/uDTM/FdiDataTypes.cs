// Stand-in for the maker's FDI data types (FdiDataTypes): the data of a package instance.
namespace FdiDataTypes
{
    using System.Runtime.Serialization;
    using uFdiDtm.Common;

    [DataContract]
    public class PackageInstanceInfo
    {
        [DataMember]
        public string InstanceId { get; set; }

        [DataMember]
        public LicenseType LicenseType { get; set; }
    }
}
