namespace WebSensorParserNetStd.SoapModel
{
    /// <summary>
    /// SOAP methods the devices call; the name is the element inside the SOAP Body.
    /// </summary>
    public enum SoapMethodEnum
    {
        CheckSnap,
        InsertTxData,
        StoreTxSample,
        InsertTxxxxData,
        InsertHxCO2Data,
        StoreHxCO2Sample,
        InsertTxxxxCO2Data,
        InsertP85xxData,
        InsertP8xxxData,
        InsertMSxData,
        InsertP2520Data,
        Insert3rdPtyDevData,
        InsertP8xxxBinInData
    }
}
