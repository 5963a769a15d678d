// Stand-in for eMPendium's CommonModule and eMPendium.Common libraries: only the members that the book module calls.
using System.ComponentModel;

namespace CommonModule
{
    public struct SCryptoDate
    {
    }

    public static class NativeMethods
    {
        public static readonly object SynchronisationObject = new object();
    }

    public static class InternaTypes
    {
        public enum ContentType
        {
            [Description("Rozdział")]
            Chapter,
            [Description("Tabela")]
            Table,
            [Description("Rycina")]
            Image,
            [Description("Film")]
            Movie
        }
    }
}

namespace CommonModule.Properties
{
    public static class Resources
    {
        public const string Chapter = "rozdzial";
        public const string Table = "tabela";
        public const string Image = "rycina";
        public const string Movie = "film";
        public const string MpInterna = "mpinterna:";
    }
}

namespace eMPendium.Common
{
    public static class Constants
    {
        public const string license = "eMPendium";
    }
}
