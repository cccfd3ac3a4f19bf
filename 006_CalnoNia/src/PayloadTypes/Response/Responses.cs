using Evritra.VantageService.Utilities.SerializeUtil;

namespace CalnoNia.PayloadTypes.Response
{
    /// <summary>
    /// Setup data shared with the companion apps as XML (UAPOOBEDataResponse.xml,
    /// OOBERegistationStatus.xml, uap.xml).
    /// </summary>
    public class UAPOOBEDataResponse
    {
        public SettingList[] List { get; set; }
    }

    /// <summary>
    /// Reply to GET-OOBESTATUS.
    /// </summary>
    public class OOBEDataResponse : Serialization<OOBEDataResponse>
    {
        public SettingList[] List { get; set; }
    }

    /// <summary>
    /// Reply to GET-REGISTRATIONSTATUS.
    /// </summary>
    public class SystemRegistrationResponse : Serialization<SystemRegistrationResponse>
    {
        public SettingList[] List { get; set; }
    }

    public class SettingList
    {
        public Setting[] Settings { get; set; }
    }

    public class Setting
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Reply to GET-CAPABILITY.
    /// </summary>
    public class CapabilityResponse : Serialization<CapabilityResponse>
    {
        public CapabilityList[] List { get; set; }
    }

    public class CapabilityList
    {
        public Capability[] Capabilities { get; set; }
    }

    public class Capability
    {
        public string Key { get; set; }

        public object Value { get; set; }
    }
}
