/*
 * Opens a link when one of the link tags in a TextMeshPro text is clicked, using either the
 * clicked tag's ID or the serialized url.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace SolriBex.Studio
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class UITextLinkHandler : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private bool useLinkInText = false;
        [SerializeField]
        string url;
        private TextMeshProUGUI _text;

        private void Awake()
        {
            _text = GetComponent<TextMeshProUGUI>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(_text, eventData.position, eventData.pressEventCamera);
            // A result of -1 means the click missed every link, so nothing opens; even when the
            // fixed url is used, the click must land on a link.
            if (linkIndex != -1)
            {
                TMP_LinkInfo linkInfo = _text.textInfo.linkInfo[linkIndex];
                string linkID = linkInfo.GetLinkID();

                Application.OpenURL(useLinkInText ? linkID : url);
            }
        }
    }
}
