/*
 * Turns the video id field's end-edit and the start button's click into plain C# events, which
 * DesktopAppManager subscribes to. The listeners are attached in Awake.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex
{
    public class DesktopAppUIManager : MonoBehaviour
    {
        [SerializeField] TMP_InputField videoIdInputField;
        [SerializeField] Button startButton;


        public event Action<string> OnVideoInputEvent;
        public event Action OnStartEvent;


        void Awake()
        {
            // onEndEdit passes the final text when editing ends. That text is forwarded unchanged
            // as OnVideoInputEvent.
            videoIdInputField.onEndEdit.AddListener(OnVideoIdInputFieldEndEdit);
            startButton.onClick.AddListener(OnStartButtonClicked);
        }

        void OnVideoIdInputFieldEndEdit(string videoId)
        {
            OnVideoInputEvent?.Invoke(videoId);
        }

        void OnStartButtonClicked()
        {
            OnStartEvent?.Invoke();
        }
    }
}
