/*
 * Holds one language's update message; lists of these are stored as JSON in the update INI.
 */
namespace Sollano.Update
{
    public class Class_PoJo_PPMemo
    {
        public string language = "";
        public string language_code = "";
        public string memo = "";
    }
}
