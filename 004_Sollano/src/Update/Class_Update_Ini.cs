/*
 * Loads and saves an update description held in the [Main] section of an INI file. It holds the
 * file size, MD5, version, an OK value and a JSON list of per-language messages. Get reads each
 * key through Class_Ini and Set writes the same keys back, so a file written by Set reads back
 * with Get.
 */
using System;

namespace Sollano.Update
{
    public class Class_Update_Ini
    {
        public long m_FileSize;
        public string m_MD5;
        public string m_Version;
        public string m_OK;
        public Class_PoJo_PPMemo_List m_MessageLst = null;

        public static Class_Update_Ini Get(string iniName)
        {
            Class_Update_Ini oneObj = new Class_Update_Ini();
            if (oneObj != null)
            {
                Class_Ini oneIni = new Class_Ini(iniName);
                try
                {
                    // A missing or non-numeric FileSize reads as text that Convert rejects, and it
                    // becomes 0 instead of throwing.
                    oneObj.m_FileSize = Convert.ToInt64(oneIni.IniReadValue("Main", "FileSize"));
                }
                catch (System.Exception)
                {
                    oneObj.m_FileSize = 0;
                }
				oneObj.m_MD5 = oneIni.IniReadValue("Main","MD5") ; 
                string sMessage = oneIni.IniReadValue("Main", "Message");
                try
                {
                    // An empty Message value deserializes to null without throwing, so
                    // m_MessageLst can be null even when no exception occurs.
                    oneObj.m_MessageLst = Class_PoJo_PPMemo_List.ToObject(sMessage);
                }
                catch (System.Exception)
                {
                    oneObj.m_MessageLst = null;
                }
                oneObj.m_Version = oneIni.IniReadValue("Main", "Version");
                oneObj.m_OK = oneIni.IniReadValue("Main", "OK");
            }
            return oneObj;
        }


        public static void Set(string iniName, Class_Update_Ini inIni)
        {
            if (inIni != null)
            {
                Class_Ini oneIni = new Class_Ini(iniName);
                if (oneIni != null)
                {
                    oneIni.IniWriteValue("Main", "FileSize", inIni.m_FileSize.ToString());
                    // A null field written here deletes that key, because the profile API treats a
                    // null value as a delete.
                    oneIni.IniWriteValue("Main", "MD5", inIni.m_MD5);
                    if (inIni.m_MessageLst != null)
                    {
                        oneIni.IniWriteValue("Main", "Message", Class_PoJo_PPMemo_List.ToJsonString(inIni.m_MessageLst));
                    }
                    else
                    {
                        // Writing "" keeps the key present, and Get then turns it back into a null
                        // list.
                        oneIni.IniWriteValue("Main", "Message", "");
                    }
                    oneIni.IniWriteValue("Main", "Version", inIni.m_Version);
                    oneIni.IniWriteValue("Main", "OK", inIni.m_OK);
                }
            }
        }
    }
}
