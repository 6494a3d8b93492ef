/*
 * Event data that Baidu's UrlCallback and ErrorCallback raise with one string.
 */
using System;

namespace WpsGo.Translate
{
	public class BaiduUrlArgs : EventArgs
	{
		/// <summary>
		/// For ErrorCallback this holds a network error message, not a link.
		/// </summary>
		public string URL;
	}
}
