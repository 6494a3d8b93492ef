using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;


namespace PPTranslationCSharp
{
    class YahooTranslation
    {
        public YahooTranslation()
        {
            mLanguageCodeMapping[0] = "en";
            mLanguageCodeMapping[1] = "zh-TW";
            mLanguageCodeMapping[2] = "ja";

            mCopyrightString[PPDefine.PPTRANSLATION_UILANG_ENGLISH]			= "Translation from Yahoo.";
            mCopyrightString[PPDefine.PPTRANSLATION_UILANG_CHINESE_SIMPLIFIED]   = "字典内容来自Yahoo.";
            mCopyrightString[PPDefine.PPTRANSLATION_UILANG_CHINESE_TRADITIONAL]  = "字典內容來自Yahoo.";
            mCopyrightString[PPDefine.PPTRANSLATION_UILANG_JAPANESE]		       = "Yahoo による翻訳。";
            mCopyrightString[PPDefine.PPTRANSLATION_UILANG_KOREAN]			    = ("야후 번역");
            mCopyrightString[PPDefine.PPTRANSLATION_UILANG_FRENCH]		         = ("Traduction de Yahoo.");
            mCopyrightString[PPDefine.PPTRANSLATION_UILANG_GERMAN]			    = "Übersetzung mit Yahoo.";
            mCopyrightString[PPDefine.PPTRANSLATION_UILANG_ITALIAN]			    = "Traduzione da Yahoo.";
            mCopyrightString[PPDefine.PPTRANSLATION_UILANG_SPANISH]			    = "Búsqueda de Yahoo.";
        }

        /// <summary>
        /// Language codes by id: a code's index here is what PPTranslation passes on as the
        /// language id. Slots 3 to 9 stay null.
        /// </summary>
        internal static string[] mLanguageCodeMapping = new string[10];

        private string[] mCopyrightString = new string[20];

        /// <summary>
        /// Accepts only five pairs: Traditional Chinese and English either way, English and
        /// Japanese either way, and Japanese to Japanese. PPTranslation and GetDictionaryResult
        /// both refuse any other pair before a query is built.
        /// </summary>
        public Boolean IsValidDictionary(int srcLang, int dstLang)
        {
            if ((srcLang == PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL && dstLang == PPDefine.PPTRANSLATION_LANG_ENGLISH)
                || (srcLang == PPDefine.PPTRANSLATION_LANG_ENGLISH && dstLang == PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL)
                || (srcLang == PPDefine.PPTRANSLATION_LANG_ENGLISH && dstLang == PPDefine.PPTRANSLATION_LANG_JAPANESE)
                || (srcLang == PPDefine.PPTRANSLATION_LANG_JAPANESE && dstLang == PPDefine.PPTRANSLATION_LANG_ENGLISH)
                || (srcLang == PPDefine.PPTRANSLATION_LANG_JAPANESE && dstLang == PPDefine.PPTRANSLATION_LANG_JAPANESE)
                )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //捆绑 HttpWebRequest(). 
        public bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // A server certificate is accepted only when the platform's own checks report no SSL
            // policy error.
            return errors == SslPolicyErrors.None;
        }
        
        /// <summary>
        /// Leaves the search page address in pQueryString, or null when the text is empty or the
        /// pair has no page; PPTranslation tests for that null.
        /// </summary>
        public void GetYahooDictLink(string GoogleUICode, int srcLang, int dstLang, int uiLang, string pSrcText, ref string pQueryString)
        {
            if (!ConstructQueryString(srcLang, dstLang, pSrcText, ref pQueryString))
            {
                MyTracer.WriteLine("Failed because cannot construct queryString");
                if (pQueryString != null)
                {
                    pQueryString = null;
                }
            }
        }
        
        /// <summary>
        /// Returns PARAMETER_INVALID for a refused pair or an empty text, NETUNAVAILABLE when the
        /// request or the read throws, and PARSINGERROR when the page yields no dictionary part.
        /// Otherwise it returns SUCCESS with pResult set, and with pCopyright set for a known UI
        /// language.
        /// </summary>
        public long GetDictionaryResult(int srcLang, int dstLang, int uiLang, string pSrcText, ref string pResult, ref string pCopyright)
        {
            string PropertiesString = "";
            if (!IsValidDictionary(srcLang, dstLang))
                return PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID;

            //////////////////////////////
            // Construct query string
            //////////////////////////////
            string queryString = "";
            if (!ConstructQueryString(srcLang, dstLang, pSrcText, ref queryString))
                return PPDefine.PPTRANSLATION_ERROR_PARAMETER_INVALID;

            MyTracer.WriteLine("Get Response From Yahoo");
            MyTracer.WriteLine(queryString);

            try
            {
                //To support HTTPS
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // These settings are process-wide and stay in force after the call, so they apply
                // to every later request made through ServicePointManager. A failure to set them
                // is only traced, and the request goes ahead.
                ServicePointManager.ServerCertificateValidationCallback =
            new RemoteCertificateValidationCallback(CheckValidationResult);
            }
            catch (Exception e)
            {
                MyTracer.WriteLine(e.Message);
                MyTracer.WriteLine(e.StackTrace);
                // do nothing
            }

            // Created outside the try below, so a malformed address throws from here to the
            // caller; PPTranslation's Search catches that as FAIL.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(queryString);
            request.Method = "GET";

            // The page is decoded as UTF-8 whatever charset the response declares.
            Encoding encoding = Encoding.GetEncoding("UTF-8");

            String responseString = "";
            try
            {
                // Any exception here, including an HTTP error status that GetResponse throws as
                // WebException, becomes NETUNAVAILABLE, which PPTranslation routes to its NetWork
                // callback.
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), encoding))
                    {
                        string line = sr.ReadToEnd();
                        responseString = line;
                    }
                }
            }
            catch (Exception e)
            {
                MyTracer.WriteLine(e.Message);
                MyTracer.WriteLine(e.StackTrace);
                return PPDefine.PPTRANSLATION_ERROR_NETUNAVAILABLE;
            }
            
            request.KeepAlive = false;
            MyTracer.WriteLine("Get Response From Yahoo...done");
            MyTracer.WriteLine(responseString);

            //////////////////////////////
            // Parse Result
            //////////////////////////////
            if ((srcLang == PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL && dstLang == PPDefine.PPTRANSLATION_LANG_ENGLISH)
                || (srcLang == PPDefine.PPTRANSLATION_LANG_ENGLISH && dstLang == PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL)
                || (srcLang == PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL && dstLang == PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL)
                )
            {
                // Traditional Chinese pairs use the list cutter. A cut that contains the phrase
                // tested next also counts as a parsing error.
                if (!ParseResultTextForChineseTraditional_V2(responseString, ref PropertiesString))
                {
                    return PPDefine.PPDICTIONARY_ERROR_PARSINGERROR;
                }
                if (-1 != PropertiesString.IndexOf("無法找到符合"))
                {
                    return PPDefine.PPDICTIONARY_ERROR_PARSINGERROR;
                }
            }
            else if ((srcLang == PPDefine.PPTRANSLATION_LANG_ENGLISH && dstLang == PPDefine.PPTRANSLATION_LANG_JAPANESE)
                    || (srcLang == PPDefine.PPTRANSLATION_LANG_JAPANESE && dstLang == PPDefine.PPTRANSLATION_LANG_ENGLISH)
                    )
            {
                // English and Japanese, in either direction, take only the block the DS2m comments
                // enclose. That cutter returns true with an empty string when the block is
                // missing, hence the empty check below.
                if (!ParseResultTextForJapanese_V2_OnlyDSm3(responseString, ref PropertiesString))
                {
                    MyTracer.WriteLine("Japan - English");
                    return PPDefine.PPDICTIONARY_ERROR_PARSINGERROR;
                }
                if (null == PropertiesString || PropertiesString.Length == 0)
                {
                    return PPDefine.PPDICTIONARY_ERROR_PARSINGERROR;
                }
            }
            else if (srcLang == PPDefine.PPTRANSLATION_LANG_JAPANESE && dstLang == PPDefine.PPTRANSLATION_LANG_JAPANESE)
            {
                // Japanese to Japanese joins every DSm block found; it too can succeed with an
                // empty string.
                if (!ParseResultTextForJapanese_V2(responseString, ref PropertiesString))
                {
                    MyTracer.WriteLine("Japan - Japan");
                    return PPDefine.PPDICTIONARY_ERROR_PARSINGERROR;
                }
                if (null == PropertiesString || PropertiesString.Length == 0)
                {
                    return PPDefine.PPDICTIONARY_ERROR_PARSINGERROR;
                }
            }
            else
            {
                return PPDefine.PPDICTIONARY_ERROR_PARSINGERROR;
            }

            if (PropertiesString != null && PropertiesString.Length > 0)
            {
                // The cut is wrapped in a full HTML page whose head links a remote stylesheet and
                // adds inline styles, so the result can be shown as a page on its own.
                pResult = "<html lang=\"en\"><head><META content=\"text/html; charset=utf-8\" http-equiv=Content-Type><META content=text/css http-equiv=Content-Style-Type><META content=text/javascript http-equiv=Content-Script-Type><link rel=\"stylesheet\" type=\"text/css\" href=\"http://l.yimg.com/a/lib/s9/dictionary/tw_srp_dictionary_201106140240.css\"><style type=\"text/css\">.tabs,.tabs li a,.tabs li.on strong,#download,#sponsor,.msg p.ico,#east h3,#recent-searches .bd,#recent-searches h3 .help,#recent-searches .bd li .delete,#tools-download .bd a,#sbx-stroke,#sbx-shape,a.more,.summary em,.summary em span,#summary-card .related h4,#summary-card .related ul li,.quick-search .container-close,.quick-search .arrow,#result-nav li a,#result-nav li.on strong,#details-panel div.list div.clr .ask,#translation-results .hd h4,#textsearch-results .hd h4,#explore-module .hd h4,#online_resource_nav span,#fr-main .hd,#fr-main h3,#fr-main div.sponsor,#fr-tra h3,.tlt-box .bd form input.commit,.tlt-box .bd form span,#translate .bd div.point span,#ysch #hd,#ysch #hd .ft ul li a{background-image:url(http://l.yimg.com/f/i/tw/search/dic/srp_dic_20101209.png);}html{background-color:#fff;margin-left:5px;width:508px;};body,div,dl,dt,dd,ul,ol,li,h1,h2,h3,h4,h5,h6,pre,code,form,fieldset,legend,input,textarea,p,blockquote,th,td{margin:5px;padding:0;}#yui-main .yui-g{width:100%;}#summary-card .bd{background-image:none;background:#fff}#summary-card .summary,#disambiguate .summary{margin:0px;padding:5px;zoom:1}#summary-card .summary .synonyms,#summary-card .summary .antonym,#summary-card .summary .variation,#disambiguate .summary .synonyms,#disambiguate .summary .antonym,#disambiguate .summary .variation{height:50px;line-height:23px;padding-top: 23px;position: relative;}#summary-card .summary em,#disambiguate .summary em{position:absolute;float:left;width:75px;height:23px;margin-right:5px;padding:0 5 0 5px;left:0px;top:0px;/*background-position:-480px -75px*/}#details-panel div.list{margin-left:5px;zoom:1;margin-top:30px;}#details-panel div.caption{float:left;width:109px;margin-left:4px;position:relative;color:#de5b00;font-size:115.4%}#details-panel, #explore-module,#disambiguate {background: none repeat scroll 0 0 #F5F7F9;padding: 5px;}.quick-search {width: 100px;}</style></head><style type=\"text/css\">.searchCenterMiddle {list-style-type: none;}</style><body>";
                pResult += PropertiesString;
                pResult += "</body></html>";
            }

            // A UI id outside this range leaves pCopyright as the caller passed it.
            if (uiLang >= PPDefine.PPTRANSLATION_UILANG_ENGLISH && uiLang <= PPDefine.PPTRANSLATION_UILANG_SPANISH)
            {
                pCopyright = mCopyrightString[uiLang];
            }

            return PPDefine.PPTRANSLATION_ERROR_SUCCESS;
        }

        /// <summary>
        /// Builds the address from one base per pair group, then the escaped text, then a
        /// dictionary selector for English and Japanese. For example, English to Japanese with text
        /// "a b" ends in a%20b followed by the ejje selector. An empty or null text returns false
        /// and leaves pQueryString untouched; a pair with no base sets it to empty and returns
        /// false.
        /// </summary>
        private bool ConstructQueryString(int srcLang, int dstLang, string pSrcText, ref string pQueryString)
        {
            if (null == pSrcText || pSrcText.Length == 0)
            {
                return false;
            }

            if ((srcLang == PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL && dstLang == PPDefine.PPTRANSLATION_LANG_ENGLISH)
                || (srcLang == PPDefine.PPTRANSLATION_LANG_ENGLISH && dstLang == PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL)
                || (srcLang == PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL && dstLang == PPDefine.PPTRANSLATION_LANG_CHINESE_TRADITIONAL)
                )
            {
                pQueryString = "https://tw.dictionary.search.yahoo.com/search?p=";
            }
            else if ((srcLang == PPDefine.PPTRANSLATION_LANG_ENGLISH && dstLang == PPDefine.PPTRANSLATION_LANG_JAPANESE)
                    || (srcLang == PPDefine.PPTRANSLATION_LANG_JAPANESE && dstLang == PPDefine.PPTRANSLATION_LANG_ENGLISH)
                    )
            {
                pQueryString = "https://dic.yahoo.co.jp/search/dsearch?p=";
            }
            else if (srcLang == PPDefine.PPTRANSLATION_LANG_JAPANESE && dstLang == PPDefine.PPTRANSLATION_LANG_JAPANESE)
            {
                pQueryString = "http://dic.search.yahoo.co.jp/search?ei=UTF-8&p=";
            }
            else if ((srcLang == PPDefine.PPTRANSLATION_LANG_JAPANESE && dstLang == PPDefine.PPTRANSLATION_LANG_KOREAN)
                     || (srcLang == PPDefine.PPTRANSLATION_LANG_KOREAN && dstLang == PPDefine.PPTRANSLATION_LANG_JAPANESE))
            {
                pQueryString = "http://kr.dictionary.search.yahoo.com/search/dictionaryp?ei=UTF-8&subtype=jp&p=";
            }
            else
            {
                pQueryString = "";
                return false;
            }

            // The search text is appended URL-escaped.
            pQueryString += Uri.EscapeDataString(pSrcText);

            if ((srcLang == PPDefine.PPTRANSLATION_LANG_ENGLISH && dstLang == PPDefine.PPTRANSLATION_LANG_JAPANESE)
                || (srcLang == PPDefine.PPTRANSLATION_LANG_JAPANESE && dstLang == PPDefine.PPTRANSLATION_LANG_ENGLISH)
                )
            {
                pQueryString += "&dic_id=ejje";
            }

            System.Diagnostics.Debug.WriteLine(pQueryString);

            return true;
        }

        /// <summary>
        /// Fails when the no-result marker is present or when either bounding marker is missing.
        /// Otherwise it takes the text after the first start marker up to the first end marker
        /// after it, and rewraps that text in an ordered-list element with the same classes as the
        /// one the start marker closed.
        /// </summary>
        private bool ParseResultTextForChineseTraditional_V2(String pSrcString, ref String ppResultStringW)
        {
            string NoResultBeg = "class=\"msg zrpmsg\"";
            int pNoResultBegin = pSrcString.IndexOf(NoResultBeg);
            if (pNoResultBegin != -1)
            {
                MyTracer.WriteLine("pNoResultBegin != -1");
                return false;
            }

            string begtmp = "reg searchCenterMiddle\">";
            int pContextBeg = pSrcString.IndexOf(begtmp);
            if (pContextBeg == -1)
            {
                MyTracer.WriteLine("pContextBeg == -1");
                return false;
            }
            if (pContextBeg + begtmp.Length > pSrcString.Length)
            {
                MyTracer.WriteLine("(pContextBeg+begtmp.Length) > pSrcString.Length");
                return false;
            }
            // Steps past the marker so the cut begins right after it.
            pContextBeg += begtmp.Length;

            string pTmpString = pSrcString.Substring(pContextBeg);

            string endtmp = "<li   class=\"last\"><div class=\"dd cardDesign sys_dict_k_plus\"";
            int pContextEnd = pTmpString.IndexOf(endtmp);
            if (pContextEnd == -1)
            {
                MyTracer.WriteLine("pContextEnd==-1");
                return false;
            }

            // The end marker and the rest of the page are dropped.
            string pContextString = pTmpString.Substring(0, pContextEnd);

            pContextString = "<ol class=\"reg searchCenterMiddle\">" + pContextString + "</ol>";
            MyTracer.WriteLine("Modify content : \n" + pContextString);

            ppResultStringW = pContextString;

            return true;
        }

        /// <summary>
        /// Joins the blocks marked DSm1, DSm11, DSm12, DSm13 and DSm2 to DSm8, always in that
        /// order, each with its own opening and closing comments. A block whose start or end
        /// comment is missing is skipped, and only the first occurrence of each counts. It fails
        /// only on the no-result marker, so a page with no blocks yields true and an empty string.
        /// </summary>
        private bool ParseResultTextForJapanese_V2(String pSrcString, ref String ppResultStringW)
        {
            string NoResultBeg = "class=\"msg zrpmsg\"";
            int pNoResultBegin = pSrcString.IndexOf(NoResultBeg);
            if (pNoResultBegin != -1)
            {
                return false;
            }

            string ResultString = "";
            // The space before the closing dashes keeps this from matching DSm11, DSm12 or DSm13.
            int DSm1Beg = pSrcString.IndexOf("<!-- DSm1 -->");
            if (DSm1Beg != -1)
            {
                string DSm1End = "<!-- /DSm1 -->";
                string pDSm1String = pSrcString.Substring(DSm1Beg);
                // The end comment is searched from the start comment onward, so a closing comment
                // earlier in the page is never taken.
                int pDSm1EndContent = pDSm1String.IndexOf(DSm1End);
                if (pDSm1EndContent != -1)
                {
                    // Adding the end comment's length keeps the closing comment inside the cut.
                    string pContextString = pDSm1String.Substring(0, pDSm1EndContent + DSm1End.Length);
                    ResultString += pContextString;
                }
            }

            int DSm11Beg = pSrcString.IndexOf("<!-- DSm11 -->");
            if (DSm11Beg != -1)
            {
                string DSm11End = "<!-- /DSm11 -->";
                string pDSm11String = pSrcString.Substring(DSm11Beg);
                int pDSm11EndContent = pDSm11String.IndexOf(DSm11End);
                if (pDSm11EndContent != -1)
                {
                    string pContextString = pDSm11String.Substring(0, pDSm11EndContent + DSm11End.Length);
                    ResultString += pContextString;
                }
            }

            int DSm12Beg = pSrcString.IndexOf("<!-- DSm12 -->");
            if (DSm12Beg != -1)
            {
                string DSm12End = "<!-- /DSm12 -->";
                string pDSm12String = pSrcString.Substring(DSm12Beg);
                int pDSm12EndContent = pDSm12String.IndexOf(DSm12End);
                if (pDSm12EndContent != -1)
                {
                    string pContextString = pDSm12String.Substring(0, (pDSm12EndContent + DSm12End.Length));
                    ResultString += pContextString;
                }
            }

            int DSm13Beg = pSrcString.IndexOf("<!-- DSm13 -->");
            if (DSm13Beg != -1)
            {
                string DSm13End = "<!-- /DSm13 -->";
                string pDSm13String = pSrcString.Substring(DSm13Beg);
                int pDSm13EndContent = pDSm13String.IndexOf(DSm13End);

                if (pDSm13EndContent != -1)
                {
                    string pContextString = pDSm13String.Substring(0, pDSm13EndContent + DSm13End.Length);
                    ResultString += pContextString;
                }
            }

            int DSm2Beg = pSrcString.IndexOf("<!-- DSm2 -->");
            if (DSm2Beg != -1)
            {
                string DSm2End = "<!-- /DSm2 -->";
                string pDSm2String = pSrcString.Substring(DSm2Beg);
                int pDSm2EndContent = pDSm2String.IndexOf(DSm2End);

                if (pDSm2EndContent != -1)
                {
                    string pContextString = pDSm2String.Substring(0, pDSm2EndContent + DSm2End.Length);
                    ResultString += pContextString;
                }
            }

            int DSm3Beg = pSrcString.IndexOf("<!-- DSm3 -->");
            if (DSm3Beg != -1)
            {
                string DSm3End = "<!-- /DSm3 -->";
                string pDSm3String = pSrcString.Substring(DSm3Beg);
                int pDSm3EndContent = pDSm3String.IndexOf(DSm3End);
                if (pDSm3EndContent != -1)
                {
                    string pContextString = pDSm3String.Substring(0, pDSm3EndContent + DSm3End.Length);
                    ResultString += pContextString;
                }
            }

            int DSm4Beg = pSrcString.IndexOf("<!-- DSm4 -->");
            if (DSm4Beg != -1)
            {
                string DSm4End = "<!-- /DSm4 -->";
                string pDSm4String = pSrcString.Substring(DSm4Beg);
                int pDSm4EndContent = pDSm4String.IndexOf(DSm4End);
                if (pDSm4EndContent != -1)
                {
                    string pContextString = pDSm4String.Substring(0, (pDSm4EndContent + DSm4End.Length));
                    ResultString += pContextString;
                }
            }

            int DSm5Beg = pSrcString.IndexOf("<!-- DSm5 -->");
            if (DSm5Beg != -1)
            {
                string DSm5End = "<!-- /DSm5 -->";
                string pDSm5String = pSrcString.Substring(DSm5Beg);
                int pDSm5EndContent = pDSm5String.IndexOf(DSm5End);
                if (pDSm5EndContent != -1)
                {
                    string pContextString = pDSm5String.Substring(0, (pDSm5EndContent + DSm5End.Length));
                    ResultString += pContextString;
                }
            }

            int DSm6Beg = pSrcString.IndexOf("<!-- DSm6 -->");
            if (DSm6Beg != -1)
            {
                string DSm6End = "<!-- /DSm6 -->";
                string pDSm6String = pSrcString.Substring(DSm6Beg);
                int pDSm6EndContent = pDSm6String.IndexOf(DSm6End);
                if (pDSm6EndContent != -1)
                {
                    string pContextString = pDSm6String.Substring(0, (pDSm6EndContent + DSm6End.Length));
                    ResultString += pContextString;
                }
            }

            int DSm7Beg = pSrcString.IndexOf("<!-- DSm7 -->");
            if (DSm7Beg != -1)
            {
                string DSm7End = "<!-- /DSm7 -->";
                string pDSm7String = pSrcString.Substring(DSm7Beg);
                int pDSm7EndContent = pDSm7String.IndexOf(DSm7End);
                if (pDSm7EndContent != -1)
                {
                    string pContextString = pDSm7String.Substring(0, pDSm7EndContent + DSm7End.Length);
                    ResultString += pContextString;
                }
            }

            int DSm8Beg = pSrcString.IndexOf("<!-- DSm8 -->");
            if (DSm8Beg != -1)
            {
                string DSm8End = "<!-- /DSm8 -->";
                string pDSm8String = pSrcString.Substring(DSm8Beg);
                int pDSm8EndContent = pDSm8String.IndexOf(DSm8End);
                if (pDSm8EndContent != -1)
                {
                    string pContextString = pDSm8String.Substring(0, pDSm8EndContent + DSm8End.Length);
                    ResultString += pContextString;
                }
            }

            ppResultStringW = ResultString;
            return true;
        }

        /// <summary>
        /// Takes only the block between the DS2m comments, markers included. It fails when the
        /// no-result marker is present; without the block it returns true with an empty string.
        /// </summary>
        private bool ParseResultTextForJapanese_V2_OnlyDSm3(String pSrcString, ref String ppResultStringW)
        {
            string NoResultBeg = "class=\"msg zrpmsg\"";
            int pNoResultBegin = pSrcString.IndexOf(NoResultBeg);
            if (pNoResultBegin != -1)
            {
                return false;
            }
            string ResultString = "";

            int DSm1Beg = pSrcString.IndexOf("<!-- DS2m -->");
            if (DSm1Beg != -1)
            {
                string DSm1End = "<!-- /DS2m -->";
                string pDSm1String = pSrcString.Substring(DSm1Beg);
                int pDSm1EndContent = pDSm1String.IndexOf(DSm1End);
                if (pDSm1EndContent != -1)
                {
                    string pContextString = pDSm1String.Substring(0, pDSm1EndContent + DSm1End.Length);
                    ResultString += pContextString;
                }
            }

            ppResultStringW = ResultString;
            return true;
        }
    }
}
