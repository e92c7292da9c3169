// Stands in for the maker's library AbLanguage: describes a display language.
namespace AbLanguage.Model
{
    public class LanguageMeta
    {
        public LanguageMeta(string languageName)
        {
            LanguageName = languageName;
        }

        public string LanguageName { get; }
    }
}
