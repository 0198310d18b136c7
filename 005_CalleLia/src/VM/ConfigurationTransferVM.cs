/*
 * A configuration transfer request: the transfer type, the payload as a TransferJSONProtocol, and
 * a Version that defaults to 1.
 */
using TransferJSONProtocolLibrary;
using CalleLia.Enums;

namespace CalleLia.VM
{
    public class ConfigurationTransferVM
    {
        public int Version { get; set; } = 1;

        public ConfigurationTransferEnum TransferType { get; set; }

        public TransferJSONProtocol ConfData { get; set; }
    }
}
