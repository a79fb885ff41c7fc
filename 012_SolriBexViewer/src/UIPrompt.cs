/*
 * A popup prompt with a title, a message and one or two buttons. Init shows it with the given text
 * and callbacks, and the second button appears only when its label is non-empty. Each button hides
 * the prompt before invoking its callback, so a callback that opens a new prompt on this same
 * object leaves that prompt visible.
 */
using System;
using TMPro;
using UnityEngine;

namespace SolriBex.Viewer
{
    public class UIPrompt : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI txtTitle;
        [SerializeField] private TextMeshProUGUI txtMessage;

        [SerializeField] private GameObject goBtn1;
        [SerializeField] private TextMeshProUGUI txtBtn1;

        [SerializeField] private GameObject goBtn2;
        [SerializeField] private TextMeshProUGUI txtBtn2;
        
        private Action onClosed;
        private Action onPressedBtn1;
        private Action onPressedBtn2;

        public void Init()
        {
            State(false);
        }

        /// <summary>
        /// The close callback also becomes the first button's action.
        /// </summary>
        public void Init(string title, string message, string btn1Label, Action onClosed)
        {
            this.onClosed += onClosed;
            Init(title, message, btn1Label, onClosed, null, null);
        }
        
        public void Init(string title, string message, string btn1Label, Action onPressedBtn1=null, string btn2Label=null, Action onPressedBtn2=null)
        {
            Debug.Log("UIPrompt.Init("+ title +", "+ message + ", "+ btn1Label + ", " + onPressedBtn1 + ", " + btn2Label + ", " + onPressedBtn2 + ")");
            txtTitle.text = title;
            txtMessage.text = message;
            this.onPressedBtn1 = onPressedBtn1;
            this.onPressedBtn2 = onPressedBtn2;

            txtBtn1.text = btn1Label;

            if (!string.IsNullOrEmpty(btn2Label))
            {
                txtBtn2.text = btn2Label;
            }
            // A null or empty label hides the second button. Its old label text is kept but not
            // shown.
            goBtn2.SetActive(!string.IsNullOrEmpty(btn2Label));


            State(true);

        }

        public void Btn1()
        {
            State(false);
            onPressedBtn1?.Invoke();
        }
        
        public void Btn2()
        {
            State(false);
            onPressedBtn2?.Invoke();
        }

        private void State(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}
