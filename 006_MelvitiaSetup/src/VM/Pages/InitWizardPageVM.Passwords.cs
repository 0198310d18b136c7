/*
 * Builds random passwords with a cryptographic generator. One character comes from each allowed
 * group, the rest come from all allowed groups together, and the array is then shuffled.
 */
using System;
using System.Security.Cryptography;

namespace Melvitia.Setup.VM.Pages
{
    public partial class InitWizardPageVM
    {
        private const string LowerCase = "abcdefghijkmnopqrstuvwxyz";
        private const string UpperCase = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string Digits = "23456789";
        private const string Symbols = "!#$%&()*+-./:;<=>?@[]^_{|}~";

        /// <summary>
        /// A random password of the length from the allowed character groups, with at least one
        /// character of each allowed group.
        /// </summary>
        public static string GenStrongPwd(int length, bool allowLowerCase, bool allowDigits, bool allowUpperCase, bool allowSymbols)
        {
            var groups = new System.Collections.Generic.List<string>();
            if (allowLowerCase) groups.Add(LowerCase);
            if (allowDigits) groups.Add(Digits);
            if (allowUpperCase) groups.Add(UpperCase);
            if (allowSymbols) groups.Add(Symbols);
            // Every allowed group needs a position of its own. With all four groups allowed, a
            // length of 3 throws, and so does allowing no group.
            if (groups.Count == 0 || length < groups.Count)
                throw new ArgumentOutOfRangeException(nameof(length));

            string all = string.Concat(groups);
            var pwd = new char[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < length; i++)
                {
                    // With four groups and length 8, positions 0 to 3 take a lower-case letter,
                    // digit, upper-case letter and symbol in that order, and positions 4 to 7 take
                    // any allowed character.
                    string from = i < groups.Count ? groups[i] : all;
                    pwd[i] = from[GetRandomInt32(rng, from.Length)];
                }
                // Shuffle, so the group characters do not stay in front.
                for (int i = length - 1; i > 0; i--)
                {
                    // j runs from 0 to i inclusive, so a character may stay where it is.
                    int j = GetRandomInt32(rng, i + 1);
                    char c = pwd[i];
                    pwd[i] = pwd[j];
                    pwd[j] = c;
                }
            }
            return new string(pwd);
        }
    }
}
