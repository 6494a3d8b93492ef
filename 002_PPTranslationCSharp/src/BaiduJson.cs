/*
 * Plain property bags that a JSON deserializer fills from Baidu's dictionary and translation
 * answers. Each class mirrors one nested JSON object, so a reader walks from a RootObject through
 * dict_result, simple_means, symbols and parts down to the means. The same path is declared in
 * several namespaces because the means under a Chinese word come in different shapes. No property
 * has an initializer, so any level the answer lacks stays null, and a reader checks each level
 * before going deeper.
 */
using System.Collections.Generic;

// Shapes of Baidu's JSON answer that OldBaiduTranslation deserializes; member names are the
// JSON keys, and only the members it reads are declared.
namespace PPTranslationCSharp
{
    class RootObject
    {
        public DictResult dict_result { get; set; }
    }

    /// <summary>
    /// Declares exactly the same members as RootObject, but as a type of its own.
    /// </summary>
    class RootObjectJP
    {
        public DictResult dict_result { get; set; }
    }

    class DictResult
    {
        public string src { get; set; }
        /// <summary>
        /// A list, so an answer may carry any number of Voice entries, including none.
        /// </summary>
        public List<Voice> voice { get; set; }
        public List<Content> content { get; set; }
        public SimpleMeans simple_means { get; set; }
    }

    class Voice
    {
        public string en_phonic { get; set; }
        public string us_phonic { get; set; }
    }

    class Content
    {
        public List<Mean> mean { get; set; }
    }

    class Mean
    {
        public string pre { get; set; }
        /// <summary>
        /// Maps every key under cont to its string value, so keys need no member of their own.
        /// </summary>
        public Dictionary<string, string> cont { get; set; }
    }

    /// <summary>
    /// The translated text sits in trans_result.data, one Datum for each entry, with the text
    /// itself in dst.
    /// </summary>
    class RootObjectForTranslation
    {
        public TransResult trans_result { get; set; }
    }

    class TransResult
    {
        public List<Datum> data { get; set; }
    }

    class Datum
    {
        public string dst { get; set; }
    }

    class SimpleMeans
    {
        /// <summary>
        /// A word can have several symbols, and each symbol has its own parts.
        /// </summary>
        public List<Symbol> symbols { get; set; }
        public string word_name { get; set; }
        public Exchange exchange { get; set; }
    }

    class Symbol
    {
        public string word_symbol { get; set; }
        public string ph_en { get; set; }
        public string ph_am { get; set; }
        public List<Part> parts { get; set; }
    }

    class Part
    {
        public string part { get; set; }
        public List<string> means { get; set; }
    }

    /// <summary>
    /// Every key here is a list of strings. A key the answer omits stays null rather than becoming
    /// an empty list.
    /// </summary>
    class Exchange
    {
        public List<string> word_third { get; set; }
        public List<string> word_done { get; set; }
        public List<string> word_pl { get; set; }
        public List<string> word_est { get; set; }
        public List<string> word_ing { get; set; }
        public List<string> word_er { get; set; }
        public List<string> word_past { get; set; }
    }
}

// Chinese source word: each mean is an object with its word_mean and a list of strings
namespace PPTranslationCSharp_BaiduZH
{
    class RootObject
    {
        public DictResult dict_result { get; set; }
    }

    class DictResult
    {
        public SimpleMeans simple_means { get; set; }
    }

    class SimpleMeans
    {
        public List<Symbol> symbols { get; set; }
        public string word_name { get; set; }
    }

    class Symbol
    {
        public string word_symbol { get; set; }
        public List<Part> parts { get; set; }
    }

    class Part
    {
        /// <summary>
        /// Here means holds objects (Mean3), not the plain strings that Part in the first namespace
        /// holds.
        /// </summary>
        public List<Mean3> means { get; set; }
    }

    /// <summary>
    /// Nests a second list of strings under each word_mean.
    /// </summary>
    class Mean3
    {
        public string word_mean { get; set; }
        public List<string> means { get; set; }
    }
}

// Chinese source word: each mean is a plain string
namespace PPTranslationCSharp_BaiduZH_SIMPLE
{
    class RootObject
    {
        public DictResult dict_result { get; set; }
    }

    class DictResult
    {
        public SimpleMeans simple_means { get; set; }
    }

    class SimpleMeans
    {
        public List<Symbol> symbols { get; set; }
        public string word_name { get; set; }
    }

    class Symbol
    {
        /// <summary>
        /// Declares only parts, so any other keys of a symbol are not read.
        /// </summary>
        public List<Part> parts { get; set; }
    }

    class Part
    {
        public List<string> means { get; set; }
    }
}

namespace PPTranslationCSharp_BaiduZH_SIMPLE2
{
    /// <summary>
    /// Declares the same members as the PPTranslationCSharp_BaiduZH_SIMPLE types, under a namespace
    /// of its own.
    /// </summary>
    class RootObject
    {
        public DictResult dict_result { get; set; }
    }

    class DictResult
    {
        public SimpleMeans simple_means { get; set; }
    }

    class SimpleMeans
    {
        public List<Symbol> symbols { get; set; }
        public string word_name { get; set; }
    }

    class Symbol
    {
        public List<Part> parts { get; set; }
    }

    class Part
    {
        public List<string> means { get; set; }
    }
}

// Chinese source word: each mean is an object holding only its word_mean
namespace PPTranslationCSharp_BaiduZH_SIMPLE3
{
    class RootObject
    {
        public DictResult dict_result { get; set; }
    }

    class DictResult
    {
        public SimpleMeans simple_means { get; set; }
    }

    class SimpleMeans
    {
        public List<Symbol> symbols { get; set; }
        public string word_name { get; set; }
    }

    class Symbol
    {
        public List<Part> parts { get; set; }
    }

    class Part
    {
        public List<Mean2> means { get; set; }
    }

    /// <summary>
    /// Holds only word_mean, with no nested list, unlike Mean3.
    /// </summary>
    class Mean2
    {
        public string word_mean { get; set; }
    }
}
