namespace TransferJSONProtocolLibrary
{
    /// <summary>
    /// Configuration payload carried by ConfigurationTransferVM.ConfData; no member of it is read here.
    /// </summary>
    public class TransferJSONProtocol
    {
    }
}
