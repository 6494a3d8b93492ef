/*
 * Fetches a translation of a piece of text from the Baidu web translation endpoint and turns the
 * JSON reply into an HTML fragment for display. A caller first uses GetJsonString, which builds a
 * GET URL through ConstructQueryString from two language indices and the text, and returns the raw
 * reply body. DictionaryParse then picks a parser by language pair. Each parser deserializes the
 * reply with Json.NET into model classes, concatenates HTML strings, and encodes every value taken
 * from the reply with WebUtility.HtmlEncode. When a dictionary parse yields nothing, the single
 * sentence under trans_result is shown instead; the static m_LangMappingStr table, filled by the
 * constructor and shared by all instances, turns PPDefine language indices into the codes placed
 * in the URL.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace PPTranslationCSharp
{
    // OldBaiduTranslation 类
    internal class OldBaiduTranslation
    {
        // OldBaiduTranslation 构造函数
        public OldBaiduTranslation()
        {
            // Each PPDefine.BAIDU_* constant is used as an index into the 30-slot static array, so
            // each must be below 30 or construction throws IndexOutOfRangeException. Because the
            // table is static, constructing a second instance rewrites the same slots with the
            // same codes.
            m_LangMappingStr[PPDefine.BAIDU_ARA] = "ara";
            m_LangMappingStr[PPDefine.BAIDU_DE] = "de";
            m_LangMappingStr[PPDefine.BAIDU_RU] = "ru";
            m_LangMappingStr[PPDefine.BAIDU_FRA] = "fra";
            m_LangMappingStr[PPDefine.BAIDU_KOR] = "kor";
            m_LangMappingStr[PPDefine.BAIDU_PT] = "pt";
            m_LangMappingStr[PPDefine.BAIDU_JP] = "jp";
            m_LangMappingStr[PPDefine.BAIDU_TH] = "th";
            m_LangMappingStr[PPDefine.BAIDU_WYW] = "wyw";
            m_LangMappingStr[PPDefine.BAIDU_SPA] = "spa";
            m_LangMappingStr[PPDefine.BAIDU_IT] = "it";
            m_LangMappingStr[PPDefine.BAIDU_EN] = "en";
            m_LangMappingStr[PPDefine.BAIDU_CHT] = "cht";
            m_LangMappingStr[PPDefine.BAIDU_ZH] = "zh";
            m_LangMappingStr[PPDefine.BAIDU_NL] = "nl";
            m_LangMappingStr[PPDefine.BAIDU_EL] = "el";
            m_LangMappingStr[PPDefine.BAIDU_EST] = "est";
            m_LangMappingStr[PPDefine.BAIDU_BUL] = "bul";
            m_LangMappingStr[PPDefine.BAIDU_PL] = "pl";
            m_LangMappingStr[PPDefine.BAIDU_DAN] = "dan";
            m_LangMappingStr[PPDefine.BAIDU_FIN] = "fin";
            m_LangMappingStr[PPDefine.BAIDU_CS] = "cs";
            m_LangMappingStr[PPDefine.BAIDU_ROM] = "rom";
            m_LangMappingStr[PPDefine.BAIDU_SWE] = "swe";
            m_LangMappingStr[PPDefine.BAIDU_SLO] = "slo";
            m_LangMappingStr[PPDefine.BAIDU_HU] = "hu";
            m_LangMappingStr[PPDefine.BAIDU_VIE] = "vie";
            m_LangMappingStr[PPDefine.BAIDU_YUE] = "yue";
        }

        // Get the translation text and pronunciation, which is from baidu
        public long GetJsonString(int iSrcLang, int iDstLang, string pSrcText, ref string pJsonString)
        {
            // Returns a PPDefine status code and delivers the body through the ref parameter.
            // pJsonString is assigned only after the whole response has been read, so on every
            // failure path it keeps whatever value the caller passed in.
            MyTracer.WriteLine("GetJsonString...");
            // Null or empty text is rejected here with the parameter-invalid code, before any URL
            // is built; ConstructQueryString repeats the check but would report the general
            // failure code instead.
            if (pSrcText == null || pSrcText.Length == 0)
            {
                MyTracer.WriteLine("PPTRANSLATION_ERROR_PARAMETER_INVALID");
                return PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID;
            }

            string requestUrl = "";
            // ConstructQueryString returns false for language indices outside its accepted range,
            // which is reported as the general failure code.
            if (!ConstructQueryString(iSrcLang, iDstLang, pSrcText, ref requestUrl))
            {
                MyTracer.WriteLine("PPTRANSLATION_ERROR_FAIL");
                return PPDefine.PPTRANSLATION_ERROR_FAIL;
            }

            MyTracer.WriteLine("Get Response From Baidu");
            // The full request URL goes to the trace, including the percent-escaped source text.
            MyTracer.WriteLine(requestUrl);
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
            webRequest.Method = "GET";
            // The body is decoded with this explicit UTF-8 encoding rather than with any charset
            // the server declares in its headers.
            Encoding encoding = Encoding.GetEncoding("UTF-8");

            try
            {
                // Both using blocks dispose the response and its reader even when ReadToEnd
                // throws, before the catch below runs.
                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    using (StreamReader respStream = new StreamReader(webResponse.GetResponseStream(), encoding))
                    {
                        string result = respStream.ReadToEnd();
                        pJsonString = result;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from sending or reading is reported as network-unavailable,
                // including an HTTP error status, which GetResponse raises as a WebException.
                return PPDefine.PPTRANSLATION_ERROR_NETUNAVAILABLE;
            }

            MyTracer.WriteLine("Get Response From Baidu...done");
            MyTracer.WriteLine("GetJsonString...done");

            return PPDefine.PPTRANSLATION_ERROR_SUCCESS;
        }

        // 将百度返回的JSON字符串解析
        public long DictionaryParse(string lpJsonString, ref string lpResult, int iSrcLang, int iDstLang)
        {
            // A null or empty reply gives FAIL and leaves lpResult untouched; every other path
            // returns SUCCESS, even when the parsers end with an empty string.
            if (lpJsonString == null || lpJsonString.Length == 0)
            {
                return PPDefine.PPTRANSLATION_ERROR_FAIL;
            }

            // Japanese or Thai on either side wins over every other rule, so a Chinese-to-Japanese
            // request goes to DictParseJP, not to the Chinese chain. Otherwise only the source
            // language decides: Chinese source goes to DictParseSrc_ZH, and any other source, for
            // example English to Chinese, goes to DictParse.
            if (iSrcLang == PPDefine.BAIDU_JP || iDstLang == PPDefine.BAIDU_JP || iSrcLang == PPDefine.BAIDU_TH || iDstLang == PPDefine.BAIDU_TH)
            {
                DictParseJP(lpJsonString, ref lpResult); //日文
            }
            else if (iSrcLang == PPDefine.BAIDU_ZH)
            {
                DictParseSrc_ZH(lpJsonString, ref lpResult); //中文
            }
            else
            {
                DictParse(lpJsonString, ref lpResult);
            }

            // Each parser sets lpResult to an empty string when the reply has no usable dictionary
            // part, and that empty string is the signal to fall back to the plain translated
            // sentence.
            if (lpResult.Length == 0)
            {
                DictParseTranslatedResult(lpJsonString, ref lpResult);
            }

            return PPDefine.PPTRANSLATION_ERROR_SUCCESS;
        }

        //百度翻译中文JSON解析
        private void DictParseSrc_ZH_SIMPLE3(string lpJsonString, ref string lpResult)
        {
            //反序列化JSON字符串为对象
            PPTranslationCSharp_BaiduZH_SIMPLE3.RootObject jsonObj = new PPTranslationCSharp_BaiduZH_SIMPLE3.RootObject();
            // Last variant of the Chinese fallback chain, after DictParseSrc_ZH, SIMPLE and
            // SIMPLE2. Its meanings are objects carrying word_mean. A deserialization failure here
            // ends the chain with an empty result, which lets DictionaryParse use the plain
            // translation instead.
            try
            {
                jsonObj = JsonConvert.DeserializeObject<PPTranslationCSharp_BaiduZH_SIMPLE3.RootObject>(lpJsonString);
            }
            catch
            {
                lpResult = "";
                return;
            }

            //dict_result
            PPTranslationCSharp_BaiduZH_SIMPLE3.DictResult DictResultObj = jsonObj.dict_result;
            // Cleared before the null checks so that every early return below leaves an empty
            // result rather than a value written earlier.
            lpResult = "";
            if (DictResultObj == null)
            {
                lpResult = "";
                return;
            }

            //simple_means
            PPTranslationCSharp_BaiduZH_SIMPLE3.SimpleMeans SimpleMeansObj = DictResultObj.simple_means;
            if (SimpleMeansObj == null)
            {
                lpResult = "";
                return;
            }

            //翻译结果HTML代码串
            string phenthtml = "<div class=\"dictionary-spell\"><span class=\"phonetic-transcription\">";
            string comhtml = "<div class=\"dictionary-comment\"><div class=\"dictionary-comment\">";

            // The output is assembled from three pieces: TitleHtml for the word and its
            // pronunciation, comhtml for meanings and ExchangeHtml for word forms. This variant
            // adds no pronunciation spans, and ExchangeHtml stays an empty wrapper div.
            string TitleHtml = "";
            string ExchangeHtml = "";

            //<symbols>
            List<PPTranslationCSharp_BaiduZH_SIMPLE3.Symbol> symbols = SimpleMeansObj.symbols; //get JSON array "symbols"
            // Each part becomes one paragraph, and each non-empty word_mean inside it becomes a
            // span followed by a separator; two meanings a and b render as <span>a</span>;
            // &nbsp;<span>b</span>; &nbsp; inside one <p>.
            for (int i = 0; i < symbols.Count; i++)
            {
                PPTranslationCSharp_BaiduZH_SIMPLE3.Symbol symbolsJson = symbols[i]; //get JSON object
                //<parts>
                if (symbolsJson.parts != null)
                {
                    List<PPTranslationCSharp_BaiduZH_SIMPLE3.Part> parts = symbolsJson.parts; //get JSON array "parts"
                    for (int j = 0; j < parts.Count; j++)
                    {
                        comhtml += "<p>";
                        PPTranslationCSharp_BaiduZH_SIMPLE3.Part partsJson = parts[j]; //get JSON object
                        //<means>
                        if (partsJson.means != null)
                        {
                            List<PPTranslationCSharp_BaiduZH_SIMPLE3.Mean2> means = partsJson.means; //get JSON array "means"
                            for (int k = 0; k < means.Count; k++)
                            {
                                PPTranslationCSharp_BaiduZH_SIMPLE3.Mean2 meansJson = means[k]; //get JSON object

                                string word_mean = meansJson.word_mean;
                                if (word_mean != null && word_mean.Length > 0)
                                {
                                    comhtml += "<span>";
                                    comhtml += WebUtility.HtmlEncode(word_mean);
                                    comhtml += "</span>; &nbsp;";
                                }
                            }
                        }
                        comhtml += "</p>";
                    }
                }
            }


            //dictionary-comment
            comhtml += "</div>";

            //dictionary-spell
            phenthtml += "</div>";

            // word_name
            string str_word_name = SimpleMeansObj.word_name;
            string word_name;
            if (str_word_name != null)
            { word_name = str_word_name; }
            else
            { word_name = ""; }


            // phenthtml already holds its opening markup at this point, so its length is never
            // zero and the title block is always emitted, even when word_name is missing or empty.
            if (word_name.Length > 0 || phenthtml.Length > 0)
            {
                TitleHtml += "<div class=\"dictionary-title clearfix\"><h3 class=\"strong\">";
                TitleHtml += WebUtility.HtmlEncode(word_name);
                TitleHtml += "</h3>";
                TitleHtml += phenthtml;
                TitleHtml += "</div>";
            }

            ExchangeHtml += "<div class=\"dictionary-exchange\">";


            ExchangeHtml += "</div>";

            //Combine these three parts
            lpResult = "<head><meta content=\"text/html; charset=UTF-8\" http - equiv = \"content-type\" ></ head >";
            // Order matters here: the pieces are not balanced on their own. The closing div after
            // comhtml ends the comment block, and the footer string closes the output divs opened
            // by this wrapper string.
            lpResult += "<div class=\"output-mod dictionary-wrap\"><div class=\"simple-dict\"><div class=\"output-bd\"><div class=\"dictionary-output\">";
            lpResult += TitleHtml;
            lpResult += comhtml;
            lpResult += "</div>";
            lpResult += ExchangeHtml;

            // The footer adds a fixed attribution line with a link below the output.
            lpResult += "</div><div class=\"output-hd clearfix\"><div class=\"output-tip\">以上结果来自<a href=\"http://cp.iciba.com/\">金山词霸</a></div></div></div></div>";
        }

        //百度翻译中文JSON解析
        private void DictParseSrc_ZH_SIMPLE2(string lpJsonString, ref string lpResult)
        {
            //反序列化JSON字符串为对象
            PPTranslationCSharp_BaiduZH_SIMPLE2.RootObject jsonObj = new PPTranslationCSharp_BaiduZH_SIMPLE2.RootObject();
            // Third step of the Chinese fallback chain. When the reply does not deserialize into
            // this namespace's RootObject, it is passed on to DictParseSrc_ZH_SIMPLE3. Unlike that
            // variant, meanings are read here as plain strings.
            try
            {
                jsonObj = JsonConvert.DeserializeObject<PPTranslationCSharp_BaiduZH_SIMPLE2.RootObject>(lpJsonString);
            }
            catch
            {
                lpResult = "";
                // The result is cleared before the next variant runs. That variant overwrites it
                // on every path, including its own failure.
                DictParseSrc_ZH_SIMPLE3(lpJsonString, ref lpResult);
                return;
            }

            //dict_result
            PPTranslationCSharp_BaiduZH_SIMPLE2.DictResult DictResultObj = jsonObj.dict_result;
            lpResult = "";
            if (DictResultObj == null)
            {
                lpResult = "";
                return;
            }

            //simple_means
            PPTranslationCSharp_BaiduZH_SIMPLE2.SimpleMeans SimpleMeansObj = DictResultObj.simple_means;
            if (SimpleMeansObj == null)
            {
                lpResult = "";
                return;
            }

            //翻译结果HTML代码串
            string phenthtml = "<div class=\"dictionary-spell\"><span class=\"phonetic-transcription\">";
            string comhtml = "<div class=\"dictionary-comment\"><div class=\"dictionary-comment\">";

            string TitleHtml = "";
            string ExchangeHtml = "";

            //<symbols>
            List<PPTranslationCSharp_BaiduZH_SIMPLE2.Symbol> symbols = SimpleMeansObj.symbols; //get JSON array "symbols"
            // The layout is the same as in SIMPLE3, but each non-null string in means becomes a
            // span, so an empty string still gives an empty span. The separator here has no space
            // before &nbsp;.
            for (int i = 0; i < symbols.Count; i++)
            {
                PPTranslationCSharp_BaiduZH_SIMPLE2.Symbol symbolsJson = symbols[i]; //get JSON object
                //<parts>
                if (symbolsJson.parts != null)
                {
                    List<PPTranslationCSharp_BaiduZH_SIMPLE2.Part> parts = symbolsJson.parts; //get JSON array "parts"
                    for (int j = 0; j < parts.Count; j++)
                    {
                        comhtml += "<p>";
                        PPTranslationCSharp_BaiduZH_SIMPLE2.Part partsJson = parts[j]; //get JSON object
                        //<means>
                        if (partsJson.means != null)
                        {
                            List<string> means = partsJson.means; //get JSON array "means"
                            for (int k = 0; k < means.Count; k++)
                            {
                                string meansJson = means[k]; //get JSON object

                                if (meansJson != null)
                                {
                                    comhtml += "<span>";
                                    comhtml += WebUtility.HtmlEncode(meansJson);
                                    comhtml += "</span>;&nbsp;";
                                }
                            }
                        }
                        comhtml += "</p>";
                    }
                }
            }


            //dictionary-comment
            comhtml += "</div>";

            //dictionary-spell
            phenthtml += "</div>";

            // word_name
            string str_word_name = SimpleMeansObj.word_name;
            string word_name;
            if (str_word_name != null)
            { word_name = str_word_name; }
            else
            { word_name = ""; }


            if (word_name.Length > 0 || phenthtml.Length > 0)
            {
                TitleHtml += "<div class=\"dictionary-title clearfix\"><h3 class=\"strong\">";
                TitleHtml += WebUtility.HtmlEncode(word_name);
                TitleHtml += "</h3>";
                TitleHtml += phenthtml;
                TitleHtml += "</div>";
            }

            ExchangeHtml += "<div class=\"dictionary-exchange\">";


            ExchangeHtml += "</div>";

            //Combine these three parts
            lpResult = "<head><meta content=\"text/html; charset=UTF-8\" http - equiv = \"content-type\" ></ head >";
            lpResult += "<div class=\"output-mod dictionary-wrap\"><div class=\"simple-dict\"><div class=\"output-bd\"><div class=\"dictionary-output\">";
            lpResult += TitleHtml;
            lpResult += comhtml;
            lpResult += "</div>";
            lpResult += ExchangeHtml;

            lpResult += "</div><div class=\"output-hd clearfix\"><div class=\"output-tip\">以上结果来自<a href=\"http://cp.iciba.com/\">金山词霸</a></div></div></div></div>";
        }


        //百度翻译中文JSON解析(SIMPLE)
        private void DictParseSrc_ZH_SIMPLE(string lpJsonString, ref string lpResult)
        {
            //反序列化JSON字符串为对象
            PPTranslationCSharp_BaiduZH_SIMPLE.RootObject jsonObj = new PPTranslationCSharp_BaiduZH_SIMPLE.RootObject();
            // Second step of the chain, reached when the full Chinese model in DictParseSrc_ZH
            // throws. If this one throws as well, the reply goes to DictParseSrc_ZH_SIMPLE2. The
            // HTML building below matches SIMPLE2 step for step and differs only in the namespace
            // of the model used for deserialization.
            try
            {
                jsonObj = JsonConvert.DeserializeObject<PPTranslationCSharp_BaiduZH_SIMPLE.RootObject>(lpJsonString);
            }
            catch
            {
                lpResult = "";
                DictParseSrc_ZH_SIMPLE2(lpJsonString, ref lpResult);
                return;
            }

            //dict_result
            PPTranslationCSharp_BaiduZH_SIMPLE.DictResult DictResultObj = jsonObj.dict_result;
            // A null dict_result or simple_means ends the chain here with an empty result. Only a
            // deserialization exception moves the reply on to the next variant.
            lpResult = "";
            if (DictResultObj == null)
            {
                lpResult = "";
                return;
            }

            //simple_means
            PPTranslationCSharp_BaiduZH_SIMPLE.SimpleMeans SimpleMeansObj = DictResultObj.simple_means;
            if (SimpleMeansObj == null)
            {
                lpResult = "";
                return;
            }

            //翻译结果HTML代码串
            string phenthtml = "<div class=\"dictionary-spell\"><span class=\"phonetic-transcription\">";
            string comhtml = "<div class=\"dictionary-comment\"><div class=\"dictionary-comment\">";

            string TitleHtml = "";
            string ExchangeHtml = "";

            //<symbols>
            List<PPTranslationCSharp_BaiduZH_SIMPLE.Symbol> symbols = SimpleMeansObj.symbols; //get JSON array "symbols"
            for (int i = 0; i < symbols.Count; i++)
            {
                PPTranslationCSharp_BaiduZH_SIMPLE.Symbol symbolsJson = symbols[i]; //get JSON object
                //<parts>
                if (symbolsJson.parts != null)
                {
                    List<PPTranslationCSharp_BaiduZH_SIMPLE.Part> parts = symbolsJson.parts; //get JSON array "parts"
                    for (int j = 0; j < parts.Count; j++)
                    {
                        comhtml += "<p>";
                        PPTranslationCSharp_BaiduZH_SIMPLE.Part partsJson = parts[j]; //get JSON object
                        //<means>
                        if (partsJson.means != null)
                        {
                            List<string> means = partsJson.means; //get JSON array "means"
                            for (int k = 0; k < means.Count; k++)
                            {
                                string meansJson = means[k]; //get JSON object

                                if (meansJson != null)
                                {
                                    comhtml += "<span>";
                                    comhtml += WebUtility.HtmlEncode(meansJson);
                                    comhtml += "</span>;&nbsp;";
                                }
                            }
                        }
                        comhtml += "</p>";
                    }
                }
            }


            //dictionary-comment
            comhtml += "</div>";

            //dictionary-spell
            phenthtml += "</div>";

            // word_name
            string str_word_name = SimpleMeansObj.word_name;
            string word_name;
            if (str_word_name != null)
            { word_name = str_word_name; }
            else
            { word_name = ""; }


            if (word_name.Length > 0 || phenthtml.Length > 0)
            {
                TitleHtml += "<div class=\"dictionary-title clearfix\"><h3 class=\"strong\">";
                TitleHtml += WebUtility.HtmlEncode(word_name);
                TitleHtml += "</h3>";
                TitleHtml += phenthtml;
                TitleHtml += "</div>";
            }

            ExchangeHtml += "<div class=\"dictionary-exchange\">";


            ExchangeHtml += "</div>";

            //Combine these three parts
            lpResult = "<head><meta content=\"text/html; charset=UTF-8\" http - equiv = \"content-type\" ></ head >";
            lpResult += "<div class=\"output-mod dictionary-wrap\"><div class=\"simple-dict\"><div class=\"output-bd\"><div class=\"dictionary-output\">";
            lpResult += TitleHtml;
            lpResult += comhtml;
            lpResult += "</div>";
            lpResult += ExchangeHtml;

            lpResult += "</div><div class=\"output-hd clearfix\"><div class=\"output-tip\">以上结果来自<a href=\"http://cp.iciba.com/\">金山词霸</a></div></div></div></div>";
        }

        //百度翻译中文JSON解析
        private void DictParseSrc_ZH(string lpJsonString, ref string lpResult)
        {
            //反序列化JSON字符串为对象
            PPTranslationCSharp_BaiduZH.RootObject jsonObj = new PPTranslationCSharp_BaiduZH.RootObject();
            // Entry point of the chain for Chinese source text. Json.NET throws when the reply
            // does not fit this model, and each catch in the chain hands the same raw text to a
            // simpler model: SIMPLE, then SIMPLE2, then SIMPLE3. A reply that deserializes but has
            // no dict_result or simple_means stops at the first model that accepts it.
            try
            {
                jsonObj = JsonConvert.DeserializeObject<PPTranslationCSharp_BaiduZH.RootObject>(lpJsonString);
            }
            catch
            {
                lpResult = "";
                DictParseSrc_ZH_SIMPLE(lpJsonString, ref lpResult);
                return;
            }

            //dict_result
            PPTranslationCSharp_BaiduZH.DictResult DictResultObj = jsonObj.dict_result;
            lpResult = "";
            if (DictResultObj == null)
            {
                lpResult = "";
                return;
            }

            //simple_means
            PPTranslationCSharp_BaiduZH.SimpleMeans SimpleMeansObj = DictResultObj.simple_means;
            if (SimpleMeansObj == null)
            {
                lpResult = "";
                return;
            }

            //翻译结果HTML代码串
            string phenthtml = "<div class=\"dictionary-spell\"><span class=\"phonetic-transcription\">";
            string comhtml = "<div class=\"dictionary-comment\"><div class=\"dictionary-comment\">";

            string TitleHtml = "";
            string ExchangeHtml = "";

            //<symbols>
            List<PPTranslationCSharp_BaiduZH.Symbol> symbols = SimpleMeansObj.symbols; //get JSON array "symbols"
            for (int i = 0; i < symbols.Count; i++)
            {
                PPTranslationCSharp_BaiduZH.Symbol symbolsJson = symbols[i]; //get JSON object


                //ph_zh
                if (symbolsJson.word_symbol != null)
                {
                    // Every symbol's word_symbol is appended in bold brackets, so two symbols with
                    // x and y produce [x][y] one after the other in the spelling block.
                    phenthtml += "<span><b>[";
                    phenthtml += WebUtility.HtmlEncode(symbolsJson.word_symbol);
                    phenthtml += "]</b></span>";
                }



                //<parts>
                if (symbolsJson.parts != null)
                {
                    List<PPTranslationCSharp_BaiduZH.Part> parts = symbolsJson.parts; //get JSON array "parts"
                    for (int j = 0; j < parts.Count; j++)
                    {
                        comhtml += "<p>";
                        PPTranslationCSharp_BaiduZH.Part partsJson = parts[j]; //get JSON object
                        //<means>
                        if (partsJson.means != null)
                        {

                            // Each meaning can add up to two spans: first its word_mean if that is
                            // non-empty, then the first entry of its nested means list.
                            List<PPTranslationCSharp_BaiduZH.Mean3> means = partsJson.means; //get JSON array "means"
                            for (int k = 0; k < means.Count; k++)
                            {
                                PPTranslationCSharp_BaiduZH.Mean3 meansJson = means[k]; //get JSON object

                                string word_mean = meansJson.word_mean;
                                if (word_mean != null && word_mean.Length > 0)
                                {
                                    comhtml += "<span>";
                                    comhtml += WebUtility.HtmlEncode(word_mean);
                                    comhtml += "</span>; &nbsp;";
                                }

                                List<string> subwords;
                                subwords = meansJson.means;

                                if (subwords != null && subwords.Count > 0)
                                {
                                    // Only index 0 of the nested list is shown; any further
                                    // entries are ignored.
                                    string word_subword = subwords[0];
                                    comhtml += "<span>";
                                    comhtml += WebUtility.HtmlEncode(word_subword);
                                    comhtml += "</span>; &nbsp;";
                                }
                            }
                        }
                        comhtml += "</p>";
                    }
                }
            }


            //dictionary-comment
            comhtml += "</div>";

            //dictionary-spell
            phenthtml += "</div>";

            // word_name
            string str_word_name = SimpleMeansObj.word_name;
            string word_name;
            if (str_word_name != null)
            { word_name = str_word_name; }
            else
            { word_name = ""; }


            if (word_name.Length > 0 || phenthtml.Length > 0)
            {
                TitleHtml += "<div class=\"dictionary-title clearfix\"><h3 class=\"strong\">";
                TitleHtml += WebUtility.HtmlEncode(word_name);
                TitleHtml += "</h3>";
                TitleHtml += phenthtml;
                TitleHtml += "</div>";
            }

            ExchangeHtml += "<div class=\"dictionary-exchange\">";


            ExchangeHtml += "</div>";

            //Combine these three parts
            lpResult = "<head><meta content=\"text/html; charset=UTF-8\" http - equiv = \"content-type\" ></ head >";
            lpResult += "<div class=\"output-mod dictionary-wrap\"><div class=\"simple-dict\"><div class=\"output-bd\"><div class=\"dictionary-output\">";
            lpResult += TitleHtml;
            lpResult += comhtml;
            lpResult += "</div>";
            lpResult += ExchangeHtml;

            lpResult += "</div><div class=\"output-hd clearfix\"><div class=\"output-tip\">以上结果来自<a href=\"http://cp.iciba.com/\">金山词霸</a></div></div></div></div>";
        }

        //百度翻译日文JSON解析
        private void DictParseJP(string lpJsonString, ref string lpResult)
        {
            //反序列化JSON字符串为对象
            RootObjectJP jsonObj = new RootObjectJP();
            // Used for any pair with Japanese or Thai on either side. It reads src, voice and
            // content straight from dict_result, with no simple_means level. It builds s3 for the
            // phonetic spans, s2 for the headword with s3 nested inside it, and s1 for the
            // meanings. A deserialization failure yields an empty result, so DictionaryParse falls
            // back to the plain translation.
            try
            {
                jsonObj = JsonConvert.DeserializeObject<RootObjectJP>(lpJsonString);
            }
            catch
            {
                lpResult = "";
                return;
            }

            //dict_result
            DictResult DictResultObj = jsonObj.dict_result;
            // Cleared first so that a reply with no dict_result leaves an empty result and
            // triggers the fallback in DictionaryParse.
            lpResult = "";
            if (DictResultObj == null)
            {
                lpResult = "";
                return;
            }

            //翻译结果HTML代码串
            string s1 = "";
            string s2 = "";
            string s3 = "";

            //src
            string str_src = DictResultObj.src;
            // src is the headword shown in the title; a missing value gives an empty heading.
            string src;
            if (str_src != null)
            { src = str_src; }
            else
            { src = ""; }

            //s3
            s3 += "<div class=\"dictionary-spell\">";
            // Each voice entry can add two phonetic spans in a fixed order: en_phonic with the
            // British label, then us_phonic with the American label. A null field skips its span.
            List<Voice> voiceArray = DictResultObj.voice; //get JSON array "voice"

            for (int i = 0; i < voiceArray.Count; i++)
            {
                Voice voiceJson = voiceArray[i]; //get JSON object
                
                //en_phonic
                string str_en_phonic = voiceJson.en_phonic;
                if (str_en_phonic != null)
                {
                    string en_phonic = str_en_phonic;

                    s3 += "<span class=\"phonetic-transcription\"><span>[英]</span><b>";
                    s3 += WebUtility.HtmlEncode(en_phonic);
                    s3 += "</b></span>";
                }

                //us_phonic
                string str_us_phonic = voiceJson.us_phonic;
                if (str_us_phonic != null)
                {
                    string us_phonic = str_us_phonic;

                    s3 += "<span class=\"phonetic-transcription\"><span>[美]</span><b>";
                    s3 += WebUtility.HtmlEncode(us_phonic);
                    s3 += "</b></span>";
                }

            }

            //s3
            s3 += "</div>";

            // s3 is never empty after its opening tag, so this test always passes and the title
            // block is always built.
            if (src.Length > 0 || s3.Length > 0)
            {
                s2 += "<div class=\"dictionary-title clearfix\"><h3 class=\"strong\">";
                s2 += WebUtility.HtmlEncode(src);
                s2 += "</h3>";
                s2 += s3;
                s2 += "</div>";
            }

            //<content>
            s1 += "<div class=\"dictionary-comment\">";
            // Each content item becomes a paragraph, and each of its mean entries becomes a nested
            // paragraph that starts with pre in bold when pre is present.
            List<Content> contents = DictResultObj.content; //get JSON array "content"
            for (int i = 0; i < contents.Count; i++)
            {
                Content contentObj = contents[i]; //get JSON object
                s1 += "<p>";
                //<mean>
                if (contentObj.mean != null)
                {
                    List<Mean> means = contentObj.mean;
                    for (int j = 0; j < means.Count; j++)
                    {
                        Mean meanJson = means[j]; //get JSON object

                        s1 += "<p>";

                        //pre
                        string str_pre = meanJson.pre;
                        if (str_pre != null)
                        {
                            string pre = str_pre;

                            s1 += "<b>";
                            s1 += WebUtility.HtmlEncode(pre);
                            s1 += "</b>";
                        }
                        
                        //<cont>
                        if (meanJson.cont != null)
                        {
                            // Only the keys of cont are shown; its values are never read. The keys
                            // appear in the order the Dictionary enumerates them, each followed by
                            // the same separator as the other parsers use.
                            Dictionary<string, string> cont = meanJson.cont; //get JSON object
                            foreach (string key in cont.Keys)
                            {
                                string masd = key;
                                s1 += "<span>";
                                s1 += WebUtility.HtmlEncode(masd);
                                s1 += "</span>; &nbsp;";
                            }
                        }
                        
                        s1 += "</p>";
                    }
                }
                s1 += "</p>";
            }
            //</content>
            s1 += "</div>";

            //Combine these three parts
            lpResult = "<head><meta content=\"text/html; charset=UTF-8\" http - equiv = \"content-type\" ></ head >";
            lpResult += "<div class=\"output-mod dictionary-wrap\"><div class=\"simple-dict\"><div class=\"output-bd\"><div class=\"dictionary-output\">";
            lpResult += s2;
            lpResult += s1;
            // The Japanese layout has no exchange block, and an empty output-hd div stands where
            // the other parsers put the attribution footer.
            lpResult += "</div></div><div class=\"output-hd clearfix\"></div></div></div>";
        }

        //翻译只有句子的字符串
        public void BaiduParseTranslatedResult(string lpJsonString, ref string lpResult)
        {
            // Returns only the first translated sentence as plain text, with no HTML and no
            // encoding. Instead of deserializing the whole reply, it cuts the text from the
            // "trans_result" key up to the comma before "dict_result" and wraps that slice in
            // braces. For a reply {"trans_result":{"data":[{"dst":"Hi"}]},"dict_result":{}} the
            // slice becomes {"trans_result":{"data":[{"dst":"Hi"}]}}, and the result is Hi.
            int iIndexTrans_Start = lpJsonString.IndexOf("\"trans_result\"");
            if (iIndexTrans_Start == -1)
            {
                lpResult = "";
                return;
            }

            // Both markers must be present, and the first occurrence of each is used; a reply with
            // no dict_result key gives an empty result even when it contains a translation. The
            // slice assumes trans_result comes before dict_result in the text.
            int iIndexTrans_End = lpJsonString.IndexOf(",\"dict_result\"");
            if (iIndexTrans_End == -1)
            {
                lpResult = "";
                return;
            }

            //截取翻译结果
            RootObjectForTranslation jsonObj = new RootObjectForTranslation();
            string str1 = lpJsonString.Substring(iIndexTrans_Start, iIndexTrans_End - iIndexTrans_Start);
            str1 = "{" + str1 + "}";
            try
            {
                jsonObj = JsonConvert.DeserializeObject<RootObjectForTranslation>(str1);
            }
            catch
            {
                lpResult = "";
                return;
            }

            try
            {
                // The member checks sit inside their own try, so any exception while reading the
                // model also ends with an empty string.
                TransResult trans_resultObj = jsonObj.trans_result;
                if (trans_resultObj != null)
                { }
                else
                {
                    lpResult = "";
                    return;
                }

                List<Datum> dataList = trans_resultObj.data;
                if (dataList != null && dataList.Count >= 1)
                { }
                else
                {
                    lpResult = "";
                    return;
                }

                // Only the first data entry is used; any further entries are ignored.
                string dst = dataList[0].dst;

                lpResult = dst;
            }
            catch
            {
                lpResult = "";
            }

        }

        //翻译百度字典返回的翻译结果
        private void DictParseTranslatedResult(string lpJsonString, ref string lpResult)
        {

            //str中查找“trans_result”位置

            int iIndexTrans_Start = lpJsonString.IndexOf("\"trans_result\"");
            // Fallback for DictionaryParse when a dictionary parser produced nothing. It extracts
            // the first dst the same way BaiduParseTranslatedResult does, but wraps it in an HTML
            // head and a div and HTML-encodes the text.
            if (iIndexTrans_Start == -1)
            {
                lpResult = "";
                return;
            }

            //阿拉伯文结果右对齐
            bool OldFlag = false;
            // The raw reply is searched for the exact text "to":"ara" with no spaces. When it is
            // found, the result div is right-aligned instead of using the title class.
            if (lpJsonString.IndexOf("\"to\":\"ara\"") != -1)
            {
                OldFlag = true;
            }

            //str中查找“trans_result”结束位置
            int iIndexTrans_End = lpJsonString.IndexOf(",\"dict_result\"");
            if (iIndexTrans_End == -1)
            {
                lpResult = "";
                return;
            }

            //截取翻译结果
            RootObjectForTranslation jsonObj = new RootObjectForTranslation();
            // The length is end minus start, so the slice stops just before the comma that
            // precedes dict_result, and the added braces turn it into a standalone JSON object.
            string str1 = lpJsonString.Substring(iIndexTrans_Start, iIndexTrans_End - iIndexTrans_Start);
            str1 = "{" + str1 + "}";
            try
            {
                jsonObj = JsonConvert.DeserializeObject<RootObjectForTranslation>(str1);
            }
            catch
            {
                lpResult = "";
                return;
            }

            try
            {
                TransResult trans_resultObj = jsonObj.trans_result;
                if (trans_resultObj != null)
                { }
                else
                {
                    lpResult = "";
                    return;
                }

                List<Datum> dataList = trans_resultObj.data;
                if (dataList != null && dataList.Count >= 1)
                { }
                else
                {
                    lpResult = "";
                    return;
                }

                string dst = dataList[0].dst;

                lpResult = "<head><meta content=\"text/html; charset=UTF-8\" http - equiv = \"content-type\" ></ head >";
                if (OldFlag == true)
                { lpResult += "<div align=\"right\">"; }
                else
                { lpResult += "<div class=\"dictionary-title clearfix\">"; }

                // Unlike BaiduParseTranslatedResult, the sentence is HTML-encoded here because it
                // is embedded in markup.
                lpResult += WebUtility.HtmlEncode(dst);
                lpResult += "</div>";
            }
            catch
            {
                lpResult = "";
            }
        }

        // 将百度返回的JSON字符串解析
        private void DictParse(string lpJsonString, ref string lpResult)
        {
            //反序列化JSON字符串为对象
            RootObject jsonObj = new RootObject();
            // General parser for sources that are not Chinese when neither side is Japanese or
            // Thai. Besides meanings, it shows up to three pronunciations per symbol and a block
            // of word forms built from simple_means.exchange.
            try
            {
                jsonObj = JsonConvert.DeserializeObject<RootObject>(lpJsonString);
            }
            catch
            {
                lpResult = "";
                return;
            }

            //取出dict_result对象
            DictResult DictResultObj = jsonObj.dict_result;
            lpResult = "";
            if (DictResultObj == null)
            {
                lpResult = "";
                return;
            }

            //取出simple_means对象
            SimpleMeans SimpleMeansObj = DictResultObj.simple_means;
            if (SimpleMeansObj == null)
            {
                lpResult = "";
                return;
            }


            //翻译结果
            string phenthtml = "<div class=\"dictionary-spell\"><span class=\"phonetic-transcription\">";
            string comhtml = "<div class=\"dictionary-comment\"><div class=\"dictionary-comment\">";
            string TitleHtml = "";
            string ExchangeHtml = "";

            //symbols
            List<Symbol> symbols = SimpleMeansObj.symbols; //get JSON array "symbols"
            // For each symbol, phonetics are appended in a fixed order: word_symbol with no label,
            // then ph_en with the British label, then ph_am with the American label, each in bold
            // brackets. Null fields are skipped.
            for (int i = 0; i < symbols.Count; i++)
            {
                Symbol symbolsJson = symbols[i]; //get JSON object

                //word_symbol
                if (symbolsJson.word_symbol != null)
                {
                    string ph = symbolsJson.word_symbol;

                    phenthtml += "<span><b>[";
                    phenthtml += WebUtility.HtmlEncode(ph);
                    phenthtml += "]</b></span>";
                }
                
                //ph_en
                if (symbolsJson.ph_en != null)
                {
                    string ph_en = symbolsJson.ph_en;

                    phenthtml += "[英]<span><b>[";
                    phenthtml += WebUtility.HtmlEncode(ph_en);
                    phenthtml += "]</b></span>";
                }

                //ph_am
                if (symbolsJson.ph_am != null)
                {
                    string ph_am = symbolsJson.ph_am;

                    phenthtml += "[美]<span><b>[";
                    phenthtml += WebUtility.HtmlEncode(ph_am);
                    phenthtml += "]</b></span>";
                }

                //parts
                if (symbolsJson.parts != null)
                {
                    List<Part> parts = symbolsJson.parts; //get JSON array "parts"
                    for (int j = 0; j < parts.Count; j++)
                    {
                        comhtml += "<p>";
                        Part partsJson = parts[j]; //get JSON object
                        
                        // When present, the part string leads the paragraph in bold, before that
                        // part's meanings.
                        if (partsJson.part != null)
                        {
                            string part = partsJson.part;

                            comhtml += "<b>";
                            comhtml += WebUtility.HtmlEncode(part);
                            comhtml += "</b>";
                        }
                        
                        //means - list
                        if (partsJson.means != null)
                        {
                            List<string> means = partsJson.means; //get JSON array "means"
                            for (int k = 0; k < means.Count; k++)
                            {
                                string meansJson = means[k]; //get JSON object

                                if (meansJson != null)
                                {
                                    comhtml += "<span>";
                                    comhtml += WebUtility.HtmlEncode(meansJson);
                                    comhtml += "</span>;&nbsp;";
                                }
                            }
                        }

                        comhtml += "</p>";
                        
                    }
                }

            }

            comhtml += "</div>";
            phenthtml += "</div>";

            //word_name
            string str_word_name = SimpleMeansObj.word_name;
            string word_name;
            if (str_word_name != null)
            { word_name = str_word_name; }
            else
            { word_name = ""; }


            // phenthtml holds its opening tags, so this test always passes and the title block is
            // always built.
            if (word_name.Length > 0 || phenthtml.Length > 0)
            {
                TitleHtml += "<div class=\"dictionary-title clearfix\"><h3 class=\"strong\">";
                TitleHtml += WebUtility.HtmlEncode(word_name);
                TitleHtml += "</h3>";
                TitleHtml += phenthtml;
                TitleHtml += "</div>";
            }


            //exchange
            ExchangeHtml += "<div class=\"dictionary-exchange\">";
            // Each list of word forms adds only its first entry, with a Chinese label in front and
            // an ideographic space after it. The order is third person singular, past participle,
            // plural, superlative, present progressive, comparative, past tense. A null exchange,
            // or lists that are all empty, leave an empty wrapper div.
            Exchange ssy = SimpleMeansObj.exchange;
            if (ssy != null)
            {
                //word_third
                List<String> third_list = ssy.word_third;
                if (third_list != null && third_list.Count > 0)
                {
                    string word_third;
                    word_third = third_list[0];


                    ExchangeHtml += "<span>";
                    ExchangeHtml += "第三人称单数：";
                    ExchangeHtml += WebUtility.HtmlEncode(word_third);
                    ExchangeHtml += "　";
                    ExchangeHtml += "</span>";
                }


                //word_done
                List<String> done_list = ssy.word_done;
                if (done_list != null && done_list.Count > 0)
                {
                    string word_done;
                    word_done = done_list[0];


                    ExchangeHtml += "<span>";
                    ExchangeHtml += "过去分词：";
                    ExchangeHtml += WebUtility.HtmlEncode(word_done);
                    ExchangeHtml += "　";
                    ExchangeHtml += "</span>";
                }


                //word_pl
                List<String> pl_list = ssy.word_pl;
                if (pl_list != null && pl_list.Count > 0)
                {
                    string word_pl;
                    word_pl = pl_list[0];


                    ExchangeHtml += "<span>";
                    ExchangeHtml += "复数：";
                    ExchangeHtml += WebUtility.HtmlEncode(word_pl);
                    ExchangeHtml += "　";
                    ExchangeHtml += "</span>";
                }

                //word_est
                List<String> est_list = ssy.word_est;
                if (est_list != null && est_list.Count > 0)
                {
                    string word_est;
                    word_est = est_list[0];


                    ExchangeHtml += "<span>";
                    ExchangeHtml += "最高级：";
                    ExchangeHtml += WebUtility.HtmlEncode(word_est);
                    ExchangeHtml += "　";
                    ExchangeHtml += "</span>";
                }

                //word_ing
                List<String> ing_list = ssy.word_ing;
                if (ing_list != null && ing_list.Count > 0)
                {
                    string word_ing;
                    word_ing = ing_list[0];


                    ExchangeHtml += "<span>";
                    ExchangeHtml += "现在进行时：";
                    ExchangeHtml += WebUtility.HtmlEncode(word_ing);
                    ExchangeHtml += "　";
                    ExchangeHtml += "</span>";
                }

                //word_er
                List<String> er_list = ssy.word_er;
                if (er_list != null && er_list.Count > 0)
                {
                    string word_er;
                    word_er = er_list[0];


                    ExchangeHtml += "<span>";
                    ExchangeHtml += "比较级：";
                    ExchangeHtml += WebUtility.HtmlEncode(word_er);
                    ExchangeHtml += "　";
                    ExchangeHtml += "</span>";
                }

                //word_past
                List<String> past_list = ssy.word_past;
                if (past_list != null && past_list.Count > 0)
                {
                    string word_past;
                    word_past = past_list[0];


                    ExchangeHtml += "<span>";
                    ExchangeHtml += "过去式：";
                    ExchangeHtml += WebUtility.HtmlEncode(word_past);
                    ExchangeHtml += "　";
                    ExchangeHtml += "</span>";
                }
            }
            ExchangeHtml += "</div>";

            //Combine these three parts
            lpResult = "<head><meta content=\"text/html; charset=UTF-8\" http - equiv = \"content-type\" ></ head >";
            lpResult += "<div class=\"output-mod dictionary-wrap\"><div class=\"simple-dict\"><div class=\"output-bd\"><div class=\"dictionary-output\">";
            lpResult += TitleHtml;
            lpResult += comhtml;
            lpResult += "</div>";
            lpResult += ExchangeHtml;

            lpResult += "</div><div class=\"output-hd clearfix\"><div class=\"output-tip\">以上结果来自<a href=\"http://cp.iciba.com/\">金山词霸</a></div></div></div></div>";
        }

        // 用源文本构造查询字符串，以用于向百度发送HTTP GET请求  
        private bool ConstructQueryString(int iSrcLang, int iDstLang, string pQueryText, ref string pQueryString)
        {
            // Builds the GET URL for the service's v2transapi endpoint from the two mapped
            // language codes and the escaped text, with translatetype fixed to realtime.
            // pQueryString is written only when the method returns true.
            MyTracer.WriteLine("ConstructQueryString...");
            // 源文本是否有效，如果无效就直接返回false  
            if (pQueryText == null || pQueryText.Length == 0)
            {
                MyTracer.WriteLine("pQueryText == NULL || wcslen(pQueryText) == 0, return FALSE");
                return false;
            }

            // 构造查询字符串  
            if (iSrcLang < PPDefine.BAIDU_ARA || iSrcLang > PPDefine.BAIDU_VIE || iDstLang < PPDefine.BAIDU_ARA || iDstLang > PPDefine.BAIDU_VIE)
            {
                return false;
            }

            // Only indices from BAIDU_ARA to BAIDU_VIE inclusive reach this point. A slot in that
            // range that the constructor did not fill is null, and concatenating null adds
            // nothing, which leaves an empty from or to value in the URL.
            pQueryString = "http://fanyi.baidu.com/v2transapi?from=";
            pQueryString += m_LangMappingStr[iSrcLang];
            pQueryString += "&to=";
            pQueryString += m_LangMappingStr[iDstLang];
            pQueryString += "&query=";
            // EscapeDataString percent-encodes the text as UTF-8, so "a b&c" is sent as a%20b%26c
            // and cannot split into extra query parameters.
            pQueryString += Uri.EscapeDataString(pQueryText);
            pQueryString += "&translatetype=realtime";
            MyTracer.WriteLine("ConstructQueryString...done");

            return true;
        }

        // 语言中英文映射表（和语言索引一一对应）  
        internal static string[] m_LangMappingStr = new string[30];
    }
}
