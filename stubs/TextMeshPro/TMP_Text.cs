// Stand-in for TextMeshPro's text components (TMP_Text, TextMeshProUGUI, TMP_SelectionCaret): they hold their text and margin, and find the <link> tags in the text; nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        internal string linkId;

        public string GetLinkID() => linkId;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        private static readonly Regex LinkTag = new Regex("<link=\"?([^\">]*)\"?>(.*?)</link>", RegexOptions.Singleline);

        [SerializeField] protected string m_text = "";
        [SerializeField] protected Vector4 m_margin;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public virtual Vector4 margin { get => m_margin; set => m_margin = value; }

        /// <summary>The links in the text (<link="id">text</link>), in order.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                var links = new List<TMP_LinkInfo>();
                foreach (Match m in LinkTag.Matches(m_text)) links.Add(new TMP_LinkInfo { textComponent = this, linkId = m.Groups[1].Value });
                return new TMP_TextInfo { textComponent = this, linkInfo = links.ToArray() };
            }
        }

        public void SetText(string sourceText) => SetText(sourceText, true);

        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }

    public partial class TMP_SelectionCaret : MaskableGraphic
    {
    }
}
