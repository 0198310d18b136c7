namespace Melvitia.Setup.VM
{
    /// <summary>
    /// Passwords chosen on the first wizard page, generated or entered; IsSet once chosen.
    /// </summary>
    public class InitialParameters
    {
        public string SaPwd { get; set; }
        public string WriterPwd { get; set; }
        public string ReaderPwd { get; set; }
        public string ReaderExtraPwd { get; set; }
        public bool IsSet { get; set; }

        public void Clear()
        {
            SaPwd = WriterPwd = ReaderPwd = ReaderExtraPwd = null;
            IsSet = false;
        }
    }
}
