/*
 * Holds one IP address as a plain string property, without validation.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melvitia.Setup.VM.Pages
{
    public class IPAddressEntity
    {
        public string Address { get; set; }
    }
}
