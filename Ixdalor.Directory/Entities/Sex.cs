/*
 * Two values for a person's sex: male and female.
 */
namespace Domain.Ixdalor.Directory.Entities
{
    public enum Sex
    {
        Male,
        Female
    }
}
