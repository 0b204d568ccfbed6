/*
 * Two languages as enum values: Chinese is 0, English is 1.
 */
namespace CyneLor.Localization
{
    public enum Language
    {
        Chinese,
        English,
    }
}
