/*
 * Defines the two Company values for the setup's rebranding code.
 */
namespace Melvitia.Setup.Rebranding
{
    public enum Company { Melvitia, Dalrozo }
}
