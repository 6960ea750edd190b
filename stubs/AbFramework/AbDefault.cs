// Stand-in for the maker's AbDefault and AbLanguage libraries, which no registry serves: the members the
// program calls, no more.
using System;
using AbLanguage;
using AbLanguage.Model;
using AbLog.Commons.Interfaces;

namespace AbDefault
{
    public static class AbstractApplication
    {
        public static IAbLog Log { get; set; }
        public static LanguageSelection Language { get; set; }
        public static AppInformation AppInformation { get; set; }
    }

    public class AppInformation
    {
        public int Year { get; set; }
        public string Version { get; set; }
    }
}

namespace AbLanguage.Model
{
    public class LanguageMeta
    {
        public static readonly LanguageMeta English = new LanguageMeta("en");
        public static readonly LanguageMeta German = new LanguageMeta("de");

        public LanguageMeta(string code)
        {
            Code = code;
        }

        public string Code { get; }
    }
}

namespace AbLanguage
{
    public class LanguageSelection
    {
        public LanguageSelection(LanguageMeta selected)
        {
            Selected = selected;
        }

        public LanguageMeta Selected { get; private set; }

        public bool IsGermanSelected => Selected == LanguageMeta.German;

        public event Action<LanguageMeta> LanguageChanged;

        public void Select(LanguageMeta language)
        {
            Selected = language;
            LanguageChanged?.Invoke(language);
        }
    }
}
