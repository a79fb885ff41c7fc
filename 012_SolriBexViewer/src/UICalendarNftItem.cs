/*
 * Fills one calendar row from a PreOrderData record. Init stores the record, labels the id and
 * status buttons, tints the status button and wires the id and note buttons to the OnNftIdPressed
 * and OnPrompt callbacks. A scrolling owner calls CheckVisibility as the list moves. It shows or
 * hides only goRoot, so this component stays active and can be checked again. SetAsPast switches
 * between the past and upcoming markers.
 */
using System;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace SolriBex.Viewer
{
    public class UICalendarNftItem : MonoBehaviour
    {
        /// <summary>
        /// Raised with the record given to Init when the id button is pressed. It is invoked
        /// directly, so it must be assigned before the first press.
        /// </summary>
        public Action<PreOrderData> OnNftIdPressed;
        /// <summary>
        /// Receives a title and the note text. The title is the note kind, a newline and the id
        /// between dashes, so id 42 gives "QA Note\n-42-".
        /// </summary>
        public Action<string, string> OnPrompt;
        
        [Header("==== UI Settings ====")] 
        [SerializeField] private GameObject goRoot;
        [SerializeField] private UISettingButtonSub btnNftId;
        [SerializeField] private UISettingButtonSub btnStatus;
        [SerializeField] private UISettingButtonSub btnNoteStudio;
        [SerializeField] private UISettingButtonSub btnNoteQA;

        //PastUpComing
        [SerializeField] private GameObject goPast;
        [SerializeField] private GameObject goPresent;
        [SerializeField] private GameObject goUpComing;

        private RectTransform thisRect;
        private PreOrderData data;
        /// <summary>
        /// Margin, in the world units returned by GetWorldCorners, by which the viewport is widened
        /// on every side before the visibility test.
        /// </summary>
        private float bufferVisibilityZone = 100;
        
        
        public void Init(PreOrderData data)
        {
            this.data = data;
            
            // Cached here because CheckVisibility reads it, so Init must run before any visibility
            // check.
            thisRect = gameObject.GetComponent<RectTransform>();
            
            // Handlers are added with +=, so each further Init call on the same item adds another
            // subscription to each button.
            btnNftId.OnPressed += () =>
            {
                OnNftIdPressed.Invoke(data);
            };
            
            btnNftId.SetLabel(data.NftID.ToString());
            btnNftId.Enabled(true);

            btnStatus.SetLabel(data.StatusStr);
            btnStatus.Enabled(false);
            btnStatus.SetColor(StatusColor(data.Status));

            btnNoteStudio.Enabled(true);
            // State receives true only when the studio note has text. The button stays enabled
            // either way, so an empty note still opens a prompt.
            btnNoteStudio.State(!string.IsNullOrEmpty(data.NoteFromStudio));
            btnNoteStudio.OnPressed += () =>
            {
                OnPrompt.Invoke("Studio Note\n-" + data.NftID.ToString() + "-", data.NoteFromStudio);
            };
            
            btnNoteQA.Enabled(true);
            btnNoteQA.State(!string.IsNullOrEmpty(data.NotesFromQA));
            btnNoteQA.OnPressed += () =>
            {
                OnPrompt.Invoke("QA Note\n-" + data.NftID.ToString() + $"-", data.NotesFromQA);
            };
        }        
        
        public void SetAsPast(bool isPast)
        {
            // The two markers are always set to opposite states, so exactly one of them is active
            // after the call.
            goPast.SetActive(isPast);
            goUpComing.SetActive(!isPast);
        }
        
        public void SetPreOrderData(PreOrderData[] datas)
        {
            
        }
        
        /// <summary>
        /// Maps a status to a tint. The design-completed and studio-rejected statuses share one
        /// light red, and any status not listed falls back to gray.
        /// </summary>
        Color StatusColor(AssetStatus status)
        {
            switch (data.Status)
            {
                case AssetStatus.New:
                    return new UnityEngine.Color(1f, 0.78f, 0.66f, 1f);
                case AssetStatus.DesignCompleted:
                    return new UnityEngine.Color(1f, 0.5f, 0.5f, 1f);
                case AssetStatus.StudioRejected:
                    return new UnityEngine.Color(1f, 0.5f, 0.5f, 1f);
                case AssetStatus.Minting:
                    return UnityEngine.Color.blue;
                case AssetStatus.QA_Failed:
                    return UnityEngine.Color.red;
                case AssetStatus.QAApproved:
                    return UnityEngine.Color.green;
                default:
                    return UnityEngine.Color.gray;
            }
        }
        
        /// <summary>
        /// Hides the row's root when the row lies outside the viewport widened by
        /// bufferVisibilityZone, and returns without change if any argument is null. Vertically the
        /// row must lie wholly inside the widened band, while horizontally any overlap is enough.
        /// </summary>
        public void CheckVisibility(ScrollRect scrollRect, RectTransform contentPanel, RectTransform viewportRect)
        {
            if (scrollRect == null || viewportRect == null || contentPanel == null) return;

            // Get the corners of the item and the viewport
            Vector3[] itemCorners = new Vector3[4];
            thisRect.GetWorldCorners(itemCorners);

            Vector3[] viewportCorners = new Vector3[4];
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right. Take a
            // viewport from y 0 to 500 with a buffer of 100. A row spanning y 50 to 150 stays
            // shown. A row whose bottom is at -150 fails the first test, because -150 > -100 is
            // false, so its root is hidden.
            viewportRect.GetWorldCorners(viewportCorners);

            // Determine visibility
           bool isVisible = itemCorners[0].y > viewportCorners[0].y - bufferVisibilityZone &&
                           itemCorners[1].y < viewportCorners[1].y + bufferVisibilityZone &&
                           itemCorners[2].x > viewportCorners[0].x - bufferVisibilityZone &&
                           itemCorners[0].x < viewportCorners[2].x + bufferVisibilityZone;

            // Set the visibility based on the result
            goRoot.SetActive(isVisible);
        }
    }
}
