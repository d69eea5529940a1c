/*
 * Two values; Development comes first, so it is the zero default of a fresh value.
 */
namespace BraviLor.Scripts.Models
{
    public enum DevelopmentType
    {
        Development,
        DevelopmentGroup
    }
}
