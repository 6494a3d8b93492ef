/*
 * Builds mailto: links and hands them to the shell, so the default mail client opens a pre-filled
 * message. SendSupportMail builds a timestamped subject and a body from
 * SystemInfo.GetFullSystemInfo. It can append recent log lines from GetLastLogs, then passes one
 * fixed recipient to SendMailToURI. SendMailToURI escapes and joins the parts and starts the link.
 * An empty return string means success; otherwise it returns the exception text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Windows;
using Microsoft.Win32;
using WpsCommon;

namespace WpsGo.Tools
{
    /// <summary>
    /// 提供 mailto 連結來寄發信件
    /// </summary>
    static class MailToUtility
    {
        /// <summary>
        /// [EN/TC/JP/KR] 寄信至客服.
        /// [SC] 寄信至技术支援.
        /// </summary>
        public static string SendSupportMail(bool withLog)
        {
            // subject
            string subject = "WorldPenScan Go - Technology Support Request" + " (" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ")";

            // body
            string body = SystemInfo.GetFullSystemInfo();

            // GetLastLogs returns read errors as text instead of throwing, so any such message
            // also lands under the Error Logs header.
            if (withLog)
            {
                // 擷取部分記錄檔
                string logs = GetLastLogs();
                body = body + "\n\n[Error Logs]\n" + logs;
            }

            List<string> address = new List<string>()
            {
                "support@helpdesk.example",
            };

            // Null CC and BCC lists make SendMailToURI leave those fields out.
            return SendMailToURI(address, null, null, subject, body);
        }

        private static string GetLastLogs()
        {
            string logs = string.Empty;
            string logFolder = Logger.GetLogPath();
            try
            {
                // Udp log
                string udpLog = "Udp" + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
                // The name is the prefix, then today's date as yyyyMMdd in invariant culture, then
                // .log, so only today's file is read.
                udpLog = Path.Combine(logFolder, udpLog);
                
                if (File.Exists(udpLog))
                {
                    string[] read = File.ReadAllLines(udpLog);
                    if (read.Length > 0)
                    {
                        logs += "UDP:\n";
                        // Math.Min stops the loop at the file length, so a file under 10 lines is
                        // copied whole without indexing below zero.
                        for (int i = 0; i < Math.Min(read.Length, 10); i++)
                        {
                            // 最後10行，最新的在前
                            logs += read[read.Length - i - 1] + Environment.NewLine;
                        }
                    }
                }

                // Tcp log
                string tcpLog = "Tcp" + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
                tcpLog = Path.Combine(logFolder, tcpLog);
                if (File.Exists(tcpLog))
                {
                    string[] read = File.ReadAllLines(tcpLog);
                    if (read.Length > 0)
                    {
                        logs += "TCP:\n";
                        for (int i = 0; i < Math.Min(read.Length, 10); i++)
                        {
                            logs += read[read.Length - i - 1] + Environment.NewLine;
                        }
                    }
                }

                // Connection log
                string connectionLog = "Connect" + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
                connectionLog = Path.Combine(logFolder, connectionLog);
                if (File.Exists(connectionLog))
                {
                    string[] read = File.ReadAllLines(connectionLog);
                    if (read.Length > 0)
                    {
                        logs += "Connection:\n";
                        for (int i = 0; i < Math.Min(read.Length, 10); i++)
                        {
                            logs += read[read.Length - i - 1] + Environment.NewLine;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logs = logs + ex.Message;
            }

            return logs;
        }

        /// <summary>
        /// Returns a Locale section holding the current UI culture's English name, with two leading
        /// newlines for appending to a mail body.
        /// </summary>
        private static string GetRegionInfo()
        {
            string mailBody = "\n\n[Locale]\n";
            mailBody += CultureInfo.CurrentUICulture.EnglishName + "\n";
            
            return mailBody;
        }
        
        /// <summary>
        /// 透過 mailto 連結來寄發信件
        /// </summary>
        public static string SendMailToURI(List<string> vAddress, List<string> vCC,
                                    List<string> vBCC, string strSubject, string strBody)
        {
            string mailToURI = "mailto:";

            try
            {
                // 加入目的郵件信箱
                if (vAddress != null && vAddress.Count > 0)
                {
                    string strAddress = String.Join(";", vAddress);
                    if (!String.IsNullOrEmpty(strAddress)) mailToURI += Uri.EscapeUriString(strAddress);
                }

                // Subject and body go through EscapeDataString, so characters such as &, = and
                // newlines cannot break the query string. Null or empty parts are skipped, but the
                // ? is added even when no fields follow.
                mailToURI += "?";

                // 加入郵件 subject/cc/bcc/body
                List<string> vMailContent = new List<string>();
                if (!String.IsNullOrEmpty(strSubject)) vMailContent.Add("subject=" + Uri.EscapeDataString(strSubject));
                if (!String.IsNullOrEmpty(strBody)) vMailContent.Add("body=" + Uri.EscapeDataString(strBody));

                if (vCC != null && vCC.Count > 0) 
                {
                    string strCc = String.Join(";", vCC);
                    if (!String.IsNullOrEmpty(strCc)) vMailContent.Add("cc=" + Uri.EscapeUriString(strCc));
                }

                if (vBCC != null && vBCC.Count > 0)
                {
                    string strBcc = String.Join(";", vBCC);
                    if (!String.IsNullOrEmpty(strBcc)) vMailContent.Add("bcc=" + Uri.EscapeUriString(strBcc));
                }

                // 透過郵件傳送偵錯資訊連結至客服中心
                mailToURI += String.Join("&", vMailContent);

                // Starting a mailto: string makes the shell open the registered mail handler; a
                // failure is caught and returned as text.
                Process.Start(mailToURI);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

            return String.Empty;
        }
    }
}
