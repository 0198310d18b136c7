/*
 * Collects the passwords for the sa, writer, reader and reader_extra accounts, either typed by the
 * user or generated, and stores them in the main window's InitPars when the wizard advances. The
 * constructor prefills the four password properties from command-line arguments. OnMoveNext then
 * validates or generates the values according to InitWizType, and in this class only a successful
 * OnMoveNext sets InitPars.IsSet.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Melvitia.Setup.Views.Pages;
using Melvitia.Setup.Common.MVVM;
using Melvitia.Setup.VM.Pages;
using Melvitia.Setup.VM.Dialogs;
using Melvitia.Setup.Startup;

namespace Melvitia.Setup.VM.Pages
{
    public partial class InitWizardPageVM : PageVMBase
    {
        public enum InitWizTypeEnum { GenPwdsAutomatically, EnterPasswords }

        private InitWizTypeEnum initWizType;

        private string saPwd = "";
        private string writerPwd = "";
        private string readerPwd = "";
        private string readerExtraPwd = "";

        public InitWizardPageVM(MainWindowVM mainWindowVM):base(mainWindowVM)
        {
            // Arguments after the program path are parsed. Any password not given becomes an empty
            // string, which fails the length check if the user chooses manual entry.
            var pwds = PasswordArguments.Read(Environment.GetCommandLineArgs().Skip(1));
            SaPwd = pwds.TryGetValue(PasswordArguments.Sa, out var sa) ? sa : "";
            WriterPwd = pwds.TryGetValue(PasswordArguments.Writer, out var writer) ? writer : "";
            ReaderPwd = pwds.TryGetValue(PasswordArguments.Reader, out var reader) ? reader : "";
            ReaderExtraPwd = pwds.TryGetValue(PasswordArguments.ReaderExtra, out var readerExtra) ? readerExtra : "";

            View = new InitWizardPageView();
            View.DataContext = this;
        }

        public override bool MoveBackBtnVisible { get { return true; } }
        public override bool StartBtnVisible { get { return true; } }
        /// <summary>
        /// The Next button is shown only when some command-line argument contains the text detail.
        /// </summary>
        public override bool MoveNextBtnVisible { get { return Environment.GetCommandLineArgs().Any(x => x.Contains("detail")); } }
        public override bool CanMoveNext { get { return true; } }
        public override bool QuitBtnVisible { get { return true; } }

        public override string PageTitle { get { return LocalStr.Passwords; } }

        public string SaPwd { get => saPwd; set { saPwd = value; OnPropertyChanged(nameof(SaPwd)); } }
        public string WriterPwd { get => writerPwd; set { writerPwd = value; OnPropertyChanged(nameof(WriterPwd)); } }
        public string ReaderPwd { get => readerPwd; set { readerPwd = value; OnPropertyChanged(nameof(ReaderPwd)); } }
        public string ReaderExtraPwd { get => readerExtraPwd; set { readerExtraPwd = value; OnPropertyChanged(nameof(ReaderExtraPwd)); } }

        public override bool OnMoveNext(bool success)
        {
            switch (InitWizType)
            {
                case InitWizTypeEnum.GenPwdsAutomatically:
                    // Generated passwords have 14 characters with symbols for sa and 10 characters
                    // without symbols for each of the three accounts. Values typed by the user are
                    // ignored in this mode.
                    mainWindowVM.InitPars.SaPwd = GenStrongPwd(14, allowLowerCase: true, allowDigits: true, allowUpperCase: true, allowSymbols: true);
                    mainWindowVM.InitPars.WriterPwd = GenStrongPwd(10, allowLowerCase: true, allowDigits: true, allowUpperCase: true, allowSymbols: false);
                    mainWindowVM.InitPars.ReaderPwd = GenStrongPwd(10, allowLowerCase: true, allowDigits: true, allowUpperCase: true, allowSymbols: false);
                    mainWindowVM.InitPars.ReaderExtraPwd = GenStrongPwd(10, allowLowerCase: true, allowDigits: true, allowUpperCase: true, allowSymbols: false);
                    mainWindowVM.InitPars.IsSet = true;
                    return true;

                case InitWizTypeEnum.EnterPasswords:
                    // Each password must have 4 to 128 characters inclusive. For example, a
                    // 3-character writer password shows the warning and returns false, leaving
                    // InitPars unchanged.
                    if (SaPwd.Length < 4 || SaPwd.Length > 128
                        || WriterPwd.Length < 4 || WriterPwd.Length > 128
                        || ReaderPwd.Length < 4 || ReaderPwd.Length > 128
                        || ReaderExtraPwd.Length < 4 || ReaderExtraPwd.Length > 128)
                    {
                        mainWindowVM.ShowDialogAsync(DlgTypeEnum.Warning, LocalStr.Passwordlengthmustbebetween4and128characters, "");
                        return false;
                    }
                    else
                    {
                        mainWindowVM.InitPars.SaPwd = SaPwd;
                        mainWindowVM.InitPars.WriterPwd = WriterPwd;
                        mainWindowVM.InitPars.ReaderPwd = ReaderPwd;
                        mainWindowVM.InitPars.ReaderExtraPwd = ReaderExtraPwd;
                        mainWindowVM.InitPars.IsSet = true;
                        return true;
                    }

                default: throw new InvalidOperationException("InitWizardPageVM.OnMoveNext()");
            }
        }

        /// <summary>
        /// Returns a uniform value from 0 to maxExclusive - 1 built from four random bytes, and
        /// throws for a bound of zero or less.
        /// </summary>
        private static int GetRandomInt32(RandomNumberGenerator rng, int maxExclusive)
        {
            if (maxExclusive <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxExclusive));

            byte[] buffer = new byte[4];
            // Rejection sampling to avoid modulo bias
            uint max = uint.MaxValue - (uint.MaxValue % (uint)maxExclusive);
            uint random;
            do
            {
                rng.GetBytes(buffer);
                random = BitConverter.ToUInt32(buffer, 0);
            } while (random >= max);

            return (int)(random % (uint)maxExclusive);
        }

        /// <summary>
        /// Chooses the branch OnMoveNext takes; a value outside the two enum members makes
        /// OnMoveNext throw.
        /// </summary>
        public InitWizTypeEnum InitWizType { get => initWizType; set { initWizType = value; OnPropertyChanged(nameof(InitWizType)); } }
    }
}
