/*
 * Describes a language choice (name, code, orientation and whether it can be selected) and sorts
 * such choices. Sorting goes through Compare or CompareTo, which rank by a priority taken from a
 * fixed language list, then by code, then by orientation. IsSelectable raises PropertyChanged so
 * bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace WpsGo.Translate
{
    [DebuggerDisplay("{Name} {LanguageCode}")]
    public class LangModel : System.ComponentModel.INotifyPropertyChanged, ICloneable, IComparable, IComparer<LangModel>
    {
        /// <summary>
        /// Gets or sets the name of the language
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the language code
        /// (sign of the language) 
        /// </summary>
        public string LanguageCode { get; set; } = string.Empty;

        /// <summary>
        /// 是否支持翻译
        /// </summary>
        public bool IsSelectable
        {
            get => isSelectable;
            set
            {
                // The event is raised only on a real change, so setting the same value again
                // notifies nobody.
                if (isSelectable != value)
                {
                    isSelectable = value;
                    this.Notify("IsSelectable");
                }
            }
        }
        /// <summary>
        /// New instances start out selectable.
        /// </summary>
        private bool isSelectable = true;

        public Orientation Orientation { get; set; }

        /// <summary>
        /// List order sets the rank, from highest to lowest; any code not listed ranks lowest.
        /// </summary>
        private static readonly List<string> priorityLanguages = new List<string>() { "en", "ja", "ko", "zh-TW", "zh-CN", "zh-HK", "fr", "de", "it", "es", "nl", "pt" };

        /// <summary>
        /// 备用语言优先级 (越大优先级越高)
        /// </summary>
        public int Priority => GetPriority(LanguageCode);

        /// <summary>
        /// A null model sorts before any non-null one, and two nulls are equal.
        /// </summary>
        public int Compare(LangModel xModel, LangModel yModel)
        {
            if (xModel == null && yModel == null)
                return 0;

            if (xModel == null)
                return -1;

            if (yModel == null)
                return 1;

            return xModel.CompareTo(yModel);
        }

        public int CompareTo(object obj)
        {
            // Anything that is not a LangModel sorts after this one.
            if (!(obj is LangModel langModel))
                return -1;

            // A higher priority sorts first; ties compare codes ignoring case, then orientation.
            if (Priority == langModel.Priority)
            {
                int cmp = string.Compare(LanguageCode, langModel?.LanguageCode, StringComparison.InvariantCultureIgnoreCase);
                if (cmp == 0)
                {
                    return Orientation.CompareTo(langModel.Orientation);
                }
                return cmp;
            }
            else if (Priority > langModel.Priority)
                return -1;
            else
                return 1;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
                return LanguageCode;

            return Name;
        }

        public static int GetPriority(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
                return 0;

            // IndexOf matches exactly and is case-sensitive, so "EN" gets priority 0.
            int index = priorityLanguages.IndexOf(languageCode);
            if (index < 0)
                return 0;

            // Turns the position into a rank where higher means preferred: "en" at index 0 gives
            // 12 - 0 = 12, and "pt" at index 11 gives 1.
            index = priorityLanguages.Count - index;
            return index;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void Notify([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public object Clone()
        {
            // The copy is shallow and carries the same PropertyChanged subscribers.
            var model = (LangModel)MemberwiseClone();
            return model;
        }
    }
}
