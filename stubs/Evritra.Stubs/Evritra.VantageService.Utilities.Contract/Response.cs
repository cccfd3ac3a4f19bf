// Stand-in for the host service's utility library: the reply of a contract command.
namespace Evritra.VantageService.Utilities.Contract
{
    /// <summary>
    /// A command's reply: the payload, or an error code (non-zero) with its description.
    /// </summary>
    public class Response
    {
        public object Payload { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorDesc { get; set; }
    }
}
