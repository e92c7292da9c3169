// Stands in for the maker's library AbCommons: the feature switches of a program's edition.
namespace AbCommons.Models
{
    /// <summary>
    /// All switches are off by default. They only describe the edition: the services they name
    /// (registration, advertisements, tip screen, expiry) are not part of this build.
    /// </summary>
    public class AppFeatures
    {
        public bool LiteRegistration { get; set; }

        public bool Advertisements { get; set; }

        public bool TipScreen { get; set; }

        public bool Expires { get; set; }
    }
}
