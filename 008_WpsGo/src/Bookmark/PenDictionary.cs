using System.Collections.Generic;

namespace WpsGo.Bookmark
{
    // The pen's dictionary entries, as a pen bookmark's Translation holds them in JSON; the member
    // names are the JSON keys.

    public class PenPronunciation
    {
        public string name { get; set; }
        public string phonics { get; set; }
    }

    public class PenSentence
    {
        public string sentence { get; set; }
        public string translate { get; set; }
    }

    /// <summary>
    /// A word of the pen's Japanese dictionary.
    /// </summary>
    public class PenJapaneseDictionary
    {
        public List<PenPronunciation> pronunciation { get; set; }
        public List<PenJapaneseDefinition> dictionary { get; set; }
    }

    public class PenJapaneseDefinition
    {
        public string pos { get; set; }
        public string def { get; set; }
        public List<PenSentence> sentenceList { get; set; }
    }

    /// <summary>
    /// One part of speech of a Chinese word in the pen's English dictionary; a word is a list of
    /// them.
    /// </summary>
    public class PenEnglishDictionary
    {
        public string category { get; set; }
        public string phonogram { get; set; }
        public List<PenEnglishExplain> sentenceList { get; set; }
    }

    public class PenEnglishExplain
    {
        public string explain { get; set; }
        public List<PenSentence> sentenceList { get; set; }
    }

    /// <summary>
    /// A word of the pen's other dictionaries.
    /// </summary>
    public class PenDictionary
    {
        public List<PenPronunciation> audio { get; set; }
        public List<PenDefinition> def { get; set; }
        public List<PenSentence> example { get; set; }
    }

    public class PenDefinition
    {
        public string pos { get; set; }
        public string def { get; set; }
    }
}
