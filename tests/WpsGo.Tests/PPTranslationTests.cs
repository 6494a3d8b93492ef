/*
 * Tests PPTranslationCSharp. PPTranslation.GetDictResult is checked in link-only mode, where each
 * dictionary page URL goes to the link callback. It is also checked in fetch mode, where the
 * parsed page goes to the result callback or a failure to the network callback.
 * OldBaiduTranslation's turning of Baidu JSON into HTML, and YahooTranslation's pair checks and
 * links, are called directly. Fetch tests route WebRequest through ThroughLoopbackProxy, so the
 * request line can be asserted and the answer is fixed. HTML is compared through Text to cancel
 * encoder differences between runtimes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PPTranslationCSharp;
using Xunit;

namespace WpsGo.Tests
{
    public class PPTranslationTests
    {
        /// <summary>
        /// The first GetDictResult argument picks the engines; the constants are named by the
        /// dictionaries they select in these tests.
        /// </summary>
        private const int GOOGLE = 1, BAIDU = 2, YAHOO_AND_GOOGLE = 7;

        // An English word as Baidu answers it: sentence translation first, then the dictionary.
        private const string AppleJson = "{\"trans_result\":{\"data\":[{\"dst\":\"苹果\",\"src\":\"apple\"}],\"from\":\"en\",\"to\":\"zh\"},"
            + "\"dict_result\":{\"simple_means\":{\"word_name\":\"apple\",\"symbols\":[{\"ph_en\":\"ˈæpl\",\"ph_am\":\"ˈæpəl\","
            + "\"parts\":[{\"part\":\"n.\",\"means\":[\"苹果\",\"苹果树\"]}]}],\"exchange\":{\"word_pl\":[\"apples\"]}}}}";

        [Fact]
        public void GetDictResult_LinkOnly_HandsEachDictionaryPageToLinkCallback()
        {
            var links = new List<string>();
            var translation = new PPTranslation(5);
            // In link-only mode (last argument true), each call hands one dictionary page URL to
            // this callback, in call order.
            translation.Register_Link_Callback(link => links.Add(link));

            // With the Yahoo-and-Google value, en→zh-TW yields only the Yahoo Taiwan link: three
            // calls, three links.
            Assert.Equal(PPDefine.PPTRANSLATION_ERROR_SUCCESS, translation.PPTranslation_GetDictResult(YAHOO_AND_GOOGLE, "en", "en", "zh-TW", 1, "apple", true));
            Assert.Equal(PPDefine.PPTRANSLATION_ERROR_SUCCESS, translation.PPTranslation_GetDictResult(GOOGLE, "ja", "en", "ja", 4, "apple", true));
            // Baidu's link puts the languages after '#' as zh/en and the text as UTF-8 percent
            // escapes.
            Assert.Equal(PPDefine.PPTRANSLATION_ERROR_SUCCESS, translation.PPTranslation_GetDictResult(BAIDU, "zh-CN", "zh-CN", "en", 2, "苹果", true));

            Assert.Equal(new[]
            {
                "https://tw.dictionary.search.yahoo.com/search?p=apple",
                "https://translate.google.com/?hl=ja&sl=en&tl=ja&text=apple&op=translate",
                "https://fanyi.baidu.com/#zh/en/%E8%8B%B9%E6%9E%9C",
            }, links);
        }

        [Fact]
        public void GetDictResult_EmptyTextOrUnsupportedPair_GivesParameterInvalidWithoutCallback()
        {
            // Both callbacks count into calls, so any invocation at all fails the final check.
            int calls = 0;
            var translation = new PPTranslation(5);
            translation.Register_Link_Callback(link => calls++);
            translation.Register_Result_Callback((dict, trans, copyright) => calls++);

            // A pair the engines lack (en→fr), a target Baidu lacks (uz, even in fetch mode) and
            // empty text are all rejected before any callback or request.
            Assert.Equal(PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID, translation.PPTranslation_GetDictResult(YAHOO_AND_GOOGLE, "en", "en", "fr", 1, "apple", true));
            Assert.Equal(PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID, translation.PPTranslation_GetDictResult(BAIDU, "en", "en", "uz", 1, "apple", false));
            Assert.Equal(PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID, translation.PPTranslation_GetDictResult(GOOGLE, "en", "en", "ja", 1, "", true));
            Assert.Equal(0, calls);
        }

        [Fact]
        public void GetDictResult_Fetch_HandsParsedBaiduPageToResultCallback()
        {
            string dict = null, trans = null;
            var done = new ManualResetEventSlim();
            var translation = new PPTranslation(5);
            translation.Register_Result_Callback((d, t, c) => { dict = d; trans = t; done.Set(); });

            // The wait runs inside the proxy scope, so the asynchronous request is answered before
            // the default proxy is put back.
            string request = ThroughLoopbackProxy(AppleJson, () =>
            {
                Assert.Equal(PPDefine.PPTRANSLATION_ERROR_SUCCESS, translation.PPTranslation_GetDictResult(BAIDU, "en", "en", "zh-CN", 1, "apple", false));
                Assert.True(done.Wait(10000));
            });

            // A request through a proxy carries the absolute URI. zh-CN is sent as "zh", with
            // translatetype=realtime.
            Assert.Equal("GET http://fanyi.baidu.com/v2transapi?from=en&to=zh&query=apple&translatetype=realtime HTTP/1.1", request);
            Assert.Contains("<b>n.</b><span>苹果</span>;&nbsp;<span>苹果树</span>", Text(dict));
            // The translation callback argument is the first dst of trans_result.
            Assert.Equal("苹果", trans);
        }

        [Fact]
        public void GetDictResult_Fetch_HandsNetworkFailureToNetWorkCallback()
        {
            string error = null;
            bool gotResult = false;
            var done = new ManualResetEventSlim();
            var translation = new PPTranslation(5);
            translation.Register_NetWork_Callback(msg => { error = msg; done.Set(); });
            translation.Register_Result_Callback((d, t, c) => { gotResult = true; done.Set(); });

            // A null body makes the proxy close without answering, so the request fails.
            string request = ThroughLoopbackProxy(null, () =>
            {
                // GetDictResult still returns success; the failure comes only through the network
                // callback, and the result callback stays silent.
                Assert.Equal(PPDefine.PPTRANSLATION_ERROR_SUCCESS, translation.PPTranslation_GetDictResult(BAIDU, "en", "en", "zh-CN", 1, "apple", false));
                Assert.True(done.Wait(10000));
            });

            Assert.StartsWith("GET http://fanyi.baidu.com/", request);
            Assert.False(gotResult);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void DictionaryParse_EnglishWord_GivesSymbolsPartsAndExchange()
        {
            string html = "";
            Assert.Equal(PPDefine.PPTRANSLATION_ERROR_SUCCESS, new OldBaiduTranslation().DictionaryParse(AppleJson, ref html, PPDefine.BAIDU_EN, PPDefine.BAIDU_ZH));

            html = Text(html);
            Assert.Contains("<h3 class=\"strong\">apple</h3>", html);
            // ph_en and ph_am become the British and American phonetic spans, in that order.
            Assert.Contains("[英]<span><b>[ˈæpl]</b></span>[美]<span><b>[ˈæpəl]</b></span>", html);
            Assert.Contains("<p><b>n.</b><span>苹果</span>;&nbsp;<span>苹果树</span>;&nbsp;</p>", html);
            // exchange.word_pl becomes a plural line, each form followed by an ideographic space.
            Assert.Contains("<span>复数：apples　</span>", html);
        }

        [Fact]
        public void DictionaryParse_ChineseWord_ReadsObjectMeans_AndFallsBackToStringMeans()
        {
            var baidu = new OldBaiduTranslation();
            string html = "";
            // Chinese entries carry pinyin in word_symbol, and means as objects holding word_mean
            // plus a nested means list.
            string objectMeans = "{\"dict_result\":{\"simple_means\":{\"word_name\":\"苹果\",\"symbols\":[{\"word_symbol\":\"píng guǒ\","
                + "\"parts\":[{\"means\":[{\"word_mean\":\"apple\",\"means\":[\"苹果\"]}]}]}]}}}";
            Assert.Equal(PPDefine.PPTRANSLATION_ERROR_SUCCESS, baidu.DictionaryParse(objectMeans, ref html, PPDefine.BAIDU_ZH, PPDefine.BAIDU_EN));
            Assert.Contains("<h3 class=\"strong\">苹果</h3><div class=\"dictionary-spell\"><span class=\"phonetic-transcription\"><span><b>[píng guǒ]</b></span>", Text(html));
            // Object means are separated by "; &nbsp;" with a space; string means below use
            // ";&nbsp;" with none.
            Assert.Contains("<p><span>apple</span>; &nbsp;<span>苹果</span>; &nbsp;</p>", Text(html));

            string stringMeans = "{\"dict_result\":{\"simple_means\":{\"word_name\":\"苹果\",\"symbols\":[{\"parts\":[{\"means\":[\"apple\",\"apple tree\"]}]}]}}}";
            baidu.DictionaryParse(stringMeans, ref html, PPDefine.BAIDU_ZH, PPDefine.BAIDU_EN);
            Assert.Contains("<p><span>apple</span>;&nbsp;<span>apple tree</span>;&nbsp;</p>", html);
        }

        [Fact]
        public void DictionaryParse_EmptyJsonFails_BadJsonGivesEmpty_SentenceFallsBackToTranslation()
        {
            var baidu = new OldBaiduTranslation();
            string html = "kept";
            // Empty input fails and leaves html as it was.
            Assert.Equal(PPDefine.PPTRANSLATION_ERROR_FAIL, baidu.DictionaryParse("", ref html, PPDefine.BAIDU_EN, PPDefine.BAIDU_ZH));
            Assert.Equal("kept", html);

            // Malformed JSON still reports success but empties html.
            Assert.Equal(PPDefine.PPTRANSLATION_ERROR_SUCCESS, baidu.DictionaryParse("{not json", ref html, PPDefine.BAIDU_EN, PPDefine.BAIDU_ZH));
            Assert.Equal("", html);

            // dict_result is an empty array, so the translation alone is shown as the title. The
            // raw html holds '&' encoded as &amp;, checked before decoding.
            string sentence = "{\"trans_result\":{\"data\":[{\"dst\":\"早上好 & 你好\"}],\"from\":\"en\",\"to\":\"zh\"},\"dict_result\":[]}";
            baidu.DictionaryParse(sentence, ref html, PPDefine.BAIDU_EN, PPDefine.BAIDU_ZH);
            Assert.Contains(" &amp; ", html);
            Assert.EndsWith("<div class=\"dictionary-title clearfix\">早上好 & 你好</div>", Text(html));
        }

        [Fact]
        public void BaiduParseTranslatedResult_GivesFirstDstRaw_AndEmptyWithoutDictResult()
        {
            var baidu = new OldBaiduTranslation();
            string text = "";
            // Only the first dst is taken, unencoded; the second is ignored.
            baidu.BaiduParseTranslatedResult("{\"trans_result\":{\"data\":[{\"dst\":\"<早上好>\"},{\"dst\":\"second\"}]},\"dict_result\":{}}", ref text);
            Assert.Equal("<早上好>", text);

            // Without a dict_result key the text comes back empty, even though a dst is present.
            baidu.BaiduParseTranslatedResult("{\"trans_result\":{\"data\":[{\"dst\":\"早上好\"}]}}", ref text);
            Assert.Equal("", text);
        }

        [Fact]
        public void Yahoo_IsValidDictionary_AndLinkBuilding()
        {
            var yahoo = new YahooTranslation();
            // Accepted pairs: en→zh-TW and ja→ja. Rejected: zh-TW→zh-TW and ja→ko.
            Assert.True(yahoo.IsValidDictionary(PPDefine.PPTRANSLATION_LANG_ENGLISH, PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL));
            Assert.True(yahoo.IsValidDictionary(PPDefine.PPTRANSLATION_LANG_JAPANESE, PPDefine.PPTRANSLATION_LANG_JAPANESE));
            Assert.False(yahoo.IsValidDictionary(PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL, PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL));
            Assert.False(yahoo.IsValidDictionary(PPDefine.PPTRANSLATION_LANG_JAPANESE, PPDefine.PPTRANSLATION_LANG_KOREAN));

            string link = null;
            // The text is UTF-8 percent-escaped. A Japanese/English pair and a Japanese-only pair
            // get different Yahoo Japan URLs.
            yahoo.GetYahooDictLink("en", PPDefine.PPTRANSLATION_LANG_JAPANESE, PPDefine.PPTRANSLATION_LANG_ENGLISH, 1, "りんご", ref link);
            Assert.Equal("https://dic.yahoo.co.jp/search/dsearch?p=%E3%82%8A%E3%82%93%E3%81%94&dic_id=ejje", link);
            yahoo.GetYahooDictLink("en", PPDefine.PPTRANSLATION_LANG_JAPANESE, PPDefine.PPTRANSLATION_LANG_JAPANESE, 1, "りんご", ref link);
            Assert.Equal("http://dic.search.yahoo.co.jp/search?ei=UTF-8&p=%E3%82%8A%E3%82%93%E3%81%94", link);
            // Empty text sets the link back to null, replacing the earlier value.
            yahoo.GetYahooDictLink("en", PPDefine.PPTRANSLATION_LANG_ENGLISH, PPDefine.PPTRANSLATION_LANG_JAPANESE, 1, "", ref link);
            Assert.Null(link);
        }

        // Mono's HtmlEncode writes every non-ASCII letter as &#N;, .NET Framework only Latin-1 ones:
        // compare the decoded text, keeping &nbsp; as written.
        private static string Text(string html)
        {
            // "&nbsp;" is first turned into "&amp;nbsp;" so decoding leaves it literal, while
            // numeric entities decode: "&#33529;" becomes 苹 on both runtimes.
            return WebUtility.HtmlDecode(html.Replace("&nbsp;", "&amp;nbsp;"));
        }

        // Points WebRequest at a one-request proxy on loopback while search runs, so no request
        // leaves the machine. The proxy answers with body as JSON, or closes at once when body is
        // null; it gives back the request line it got.
        private static string ThroughLoopbackProxy(string body, Action search)
        {
            // Port 0 lets the OS choose a free port, read back from LocalEndpoint for the proxy
            // address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // DefaultWebProxy is process-wide, so the old value is saved and put back in finally.
            IWebProxy saved = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/", true);
            try
            {
                Task<string> served = Task.Run(() =>
                {
                    // Accepts exactly one connection and stops listening at once, so a second
                    // request cannot connect.
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        listener.Stop();
                        NetworkStream stream = client.GetStream();
                        var request = new StringBuilder();
                        var buffer = new byte[4096];
                        int n;
                        // Reads until the blank line that ends the headers, or until the peer
                        // closes; a GET sends no body after it.
                        while (!request.ToString().Contains("\r\n\r\n") && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                            request.Append(Encoding.ASCII.GetString(buffer, 0, n));
                        // With a null body nothing is written, and leaving the using block closes
                        // the socket unanswered.
                        if (body != null)
                        {
                            byte[] content = Encoding.UTF8.GetBytes(body);
                            // Content-Length together with Connection: close lets the client read
                            // the body exactly and end the exchange.
                            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: "
                                + content.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(content, 0, content.Length);
                        }
                        // Only the request line, the text before the first CR, is handed back.
                        return request.ToString().Split('\r')[0];
                    }
                });
                search();
                // Waits for the server task, which ends after the single request is served.
                return served.Result;
            }
            finally
            {
                WebRequest.DefaultWebProxy = saved;
                listener.Stop();
            }
        }
    }

    /// <summary>
    /// StarDict is pointed at a throwaway config folder through XDG_CONFIG_HOME. The old value is
    /// saved, restored in Dispose, and the folder deleted.
    /// </summary>
    public class StarDictTests : IDisposable
    {
        private readonly string config = Path.Combine(Path.GetTempPath(), "stardict-" + Guid.NewGuid().ToString("N"));
        private readonly string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public StarDictTests()
        {
            // Mono takes the roaming AppData folder, under which StarDict keeps its root, from here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            Directory.Delete(config, true);
        }

        [Fact]
        public void ImportedDictionary_IsListed_Opened_AndSearched()
        {
            string source = Directory.CreateDirectory(Path.Combine(config, "download")).FullName;
            var idx = new List<byte>();
            // Each idx entry is the UTF-8 word, a NUL, then a 4-byte big-endian offset and size
            // into fruit.dict. apple is at offset 0, pear at 13, both 13 bytes long. Only the low
            // byte of the offset is set, which holds for offsets below 256.
            foreach (var (word, offset) in new[] { ("apple", 0), ("pear", 13) })
            {
                idx.AddRange(Encoding.UTF8.GetBytes(word + "\0"));
                idx.AddRange(new byte[] { 0, 0, 0, (byte)offset, 0, 0, 0, 13 });
            }
            File.WriteAllBytes(Path.Combine(source, "fruit.idx"), idx.ToArray());
            // The definitions are joined without separators: bytes 0–12 are "a round fruit" and
            // bytes 13–25 are "a sweet fruit".
            File.WriteAllText(Path.Combine(source, "fruit.dict"), "a round fruita sweet fruit");
            // idxfilesize must equal the idx length: apple entry 6+8 plus pear entry 5+8 gives 27.
            // sametypesequence=m marks plain-text definitions.
            File.WriteAllText(Path.Combine(source, "fruit.ifo"), "StarDict's dict ifo file\nversion=2.4.2\nwordcount=2\nidxfilesize=" + idx.Count
                + "\nbookname=Fruit\nsametypesequence=m\n");

            // Imported with one instance, destroyed, then listed by a new one, showing that the
            // import was stored in the config folder.
            var importer = new StarDict();
            Assert.True(importer.Initial());
            Assert.Equal(1, importer.ImportDict(IntPtr.Zero, Path.Combine(source, "fruit.ifo")));
            importer.Destroy();

            var dict = new StarDict();
            Assert.True(dict.Initial());
            var names = new List<string>();
            dict.GetDictList(ref names);
            Assert.Equal(new[] { "Fruit" }, names);
            // The list's first node, read as the library lays it out.
            var node = (PSTARDICT_LIST)System.Runtime.InteropServices.Marshal.PtrToStructure((IntPtr)typeof(StarDict).GetField("m_pStarDictList",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dict), typeof(PSTARDICT_LIST));
            // The GUID comes from the file name and the name from bookname; as the only node, it
            // has no previous or next link.
            Assert.Equal(("fruit", "Fruit", IntPtr.Zero, IntPtr.Zero), (node.wszGuid, node.wszDictName, node.pPrevDict, node.pNextDict));
            Assert.Equal(1, dict.OpenDict("Fruit"));
            string definition = null;
            Assert.True(dict.SearchOnDict("pear", ref definition));
            Assert.Equal("a sweet fruit", definition);
            // A leading space, other case and a trailing comma still find "apple".
            Assert.True(dict.SearchOnDict(" Apple,", ref definition));
            Assert.Equal("a round fruit", definition);
            // A word missing from the index returns false.
            Assert.False(dict.SearchOnDict("plum", ref definition));
            dict.Destroy();
        }
    }
}
