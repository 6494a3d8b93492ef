using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace PPTranslationCSharp
{
    /// <summary>
    /// Delegates by which hosts receive the credit line, result links, errors and completion.
    /// </summary>
    public delegate void CopyrightCallback(String result);
    public delegate void LinkCallback(String result);
    public delegate void ErrorCallback(String result);
    public delegate void CompleteCallback_ForGDict();

    public delegate void DictToTransCallback(int DictSource);
}
