/*
 * Lists the two setup languages, English numbered 0, then Czech.
 */
using System.ComponentModel.Design;

namespace Melvitia.Setup.VM
{
    public enum LangType
    {
        English = 0,
        Czech
    };
}
