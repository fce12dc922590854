/*
 * Holds two string constants whose values equal their own names.
 */
namespace Braroro.Elvovia.TC.Omnia.ValviRen
{
    public static class Constants
    {
        public const string Neo = "Neo";
        public const string Mistic = "Mistic";
    }
}
