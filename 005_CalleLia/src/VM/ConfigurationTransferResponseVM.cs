/*
 * The reply to a configuration transfer: a token, and a Version that defaults to 1.
 */
namespace CalleLia.VM
{
    public class ConfigurationTransferResponseVM
    {
        public int Version { get; set; } = 1;

        public string ConfigurationToken { get; set; }
    }
}
