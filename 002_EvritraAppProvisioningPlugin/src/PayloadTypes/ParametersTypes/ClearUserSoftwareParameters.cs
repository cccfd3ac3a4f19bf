namespace Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes
{
    /// <summary>  
    /// Payload specific definition for the ClearUserSoftware command Parameters.
    /// </summary> 
    public class ClearUserSoftwareParameters : BaseParameter
    {
    }
}
