namespace Melvitia.Setup
{
    /// <summary>
    /// The wizard's texts: the strings of Properties.Resources under the name the pages use.
    /// </summary>
    internal class LocalStr : Properties.Resources
    {
    }
}
