/*
 * Wraps a VideoPlayer with start, play, pause, skip and seek controls, plus a time slider and time
 * labels. Start wires the buttons and prepares the clip. When preparation completes, the player
 * seeks to a chosen frame and pauses there so it shows as a thumbnail. Each Update mirrors
 * playback time into the slider and labels. While the pointer is over the player, it fades the
 * played-state controls in on mouse movement and out after a stretch of inactivity.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace SolriBex.Studio
{
    public class UIVideoPlayer : MonoBehaviour
    {
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private GameObject widgetNotPlayed;
        [SerializeField] private Button btnStart;
        [SerializeField] private GameObject widgetPlayed;
        [SerializeField] private Button btnPlay;
        [SerializeField] private Button btnPause;
        [SerializeField] private Button btnFastForward;
        [SerializeField] private Button btnBackward;
        [SerializeField] private Slider sliderTimer;
        [SerializeField] private TextMeshProUGUI sliderTimeLeft;
        [SerializeField] private TextMeshProUGUI sliderTimeTotal;
        [Header("Configuration")]
        [SerializeField] private float fadeOutTime = 3f; // Define o tempo de inatividade antes de ocultar
        [SerializeField] private float fadeDuration = 0.5f; // Duração do fade
        [SerializeField] private float secondsToAddSubtract = 5;
        [SerializeField] private int thumbnailFrame = 100;

        /// <summary>
        /// Read from widgetPlayed in Start, so that object needs a CanvasGroup for the fades to
        /// work.
        /// </summary>
        private CanvasGroup playedCanvasGroup;
        private bool isPointerInside = false;
        private Vector2 lastMousePosition;
        private float inactivityTimer = 0f;

        private void Start()
        {
            playedCanvasGroup = widgetPlayed.GetComponent<CanvasGroup>();
            btnStart?.onClick.AddListener(OnClickStartVideo);
            btnPlay?.onClick.AddListener(OnClickPlayVideo);
            btnPause?.onClick.AddListener(OnClickPauseVideo);
            btnFastForward?.onClick.AddListener(OnClickFastForward);
            btnBackward?.onClick.AddListener(OnClickBackward);
            
            if (videoPlayer != null)
            {
                // The slider works in normalized time (0..1) rather than seconds; OnSlideVideo
                // scales it back by clip length.
                sliderTimer.minValue = 0;
                sliderTimer.maxValue = 1;
                videoPlayer.Prepare();
                // Preparation ends in OnVideoPrepared, which seeks to the thumbnail frame and
                // pauses there.
                videoPlayer.prepareCompleted += OnVideoPrepared;
                sliderTimer.onValueChanged.AddListener(OnSlideVideo);
            }

            // Sets the first reference point for the movement check in Update.
            lastMousePosition = Input.mousePosition;
        }

        private void Update()
        {
            if (videoPlayer == null) return;
            
            // Length stays 0 until the clip is prepared, and this guard keeps the division below
            // from running before then.
            if (videoPlayer.length > 0)
            {
                // SetValueWithoutNotify keeps this per-frame update from firing OnSlideVideo,
                // which would otherwise seek the video every frame.
                sliderTimer.SetValueWithoutNotify((float) (videoPlayer.time / videoPlayer.length));
                
                // Example: time 125.4 s gives minutes 2 and seconds 5, shown as "2:05"; the total
                // uses the same split on the clip length.
                var minutes = Mathf.FloorToInt((float)videoPlayer.time / 60);
                var seconds = Mathf.FloorToInt((float)videoPlayer.time - minutes * 60);
                sliderTimeLeft.text = string.Format("{0:0}:{1:00}", minutes, seconds);
                
                minutes = Mathf.FloorToInt((float)videoPlayer.length / 60);
                seconds = Mathf.FloorToInt((float)videoPlayer.length - minutes * 60);
                sliderTimeTotal.text = string.Format("{0:0}:{1:00}", minutes, seconds);
            }
            
            if (isPointerInside)
            {
                // Motion over 0.1 pixels counts as activity: it resets the idle timer and fades
                // the controls back in if they are not fully visible.
                if (Vector2.Distance(lastMousePosition, Input.mousePosition) > 0.1f)
                {
                    inactivityTimer = 0f;
                    lastMousePosition = Input.mousePosition;
                    
                    if (playedCanvasGroup.alpha < 1f)
                    {
                        StartFadeIn();
                    }
                }
                else
                {
                    inactivityTimer += Time.deltaTime;
                    // Once idle time reaches fadeOutTime, StartFadeOut is called on each following
                    // frame until the mouse moves again.
                    if (inactivityTimer >= fadeOutTime)
                    {
                        StartFadeOut();
                    }
                }
            }
        }

        /// <summary>
        /// Public with no parameters so a UI event can call it; the idle tracking in Update only
        /// runs between this call and OnPointerExit.
        /// </summary>
        public void OnPointerEnter()
        {
            isPointerInside = true;
            inactivityTimer = 0f;
        }

        public void OnPointerExit()
        {
            // Leaving resets the timer but does not change alpha, so the controls keep whatever
            // visibility they had.
            isPointerInside = false;
            inactivityTimer = 0f;
        }

        #region Input Methods
        private void OnVideoPrepared(VideoPlayer vp)
        {
            // Play then Pause after seeking makes the player render the chosen frame, which serves
            // as a still preview before the user starts.
            videoPlayer.frame = thumbnailFrame;
            videoPlayer.Play();
            videoPlayer.Pause();
        }

        private void PlayVideo()
        {
            videoPlayer.Play();
            btnPlay.gameObject.SetActive(false);
            btnPause.gameObject.SetActive(true);
        }

        private void OnClickStartVideo()
        {
            // Start always plays from the beginning, whatever frame the thumbnail or the slider
            // left the player on.
            videoPlayer.time = 0;
            PlayVideo();
            // Swaps the start overlay for the played-state controls; from then on, play, pause and
            // the fades act on the played widget.
            widgetNotPlayed.SetActive(false);
            widgetPlayed.SetActive(true);
        }
        
        public void OnClickPauseVideo()
        {
            // Play and pause share one spot: exactly one of the two buttons is shown, matching the
            // current state.
            videoPlayer.Pause();
            btnPlay.gameObject.SetActive(true);
            btnPause.gameObject.SetActive(false);
        }

        private void OnClickPlayVideo()
        {
            PlayVideo();
        }

        private void OnClickFastForward()
        {
            var toAdd = videoPlayer.time + secondsToAddSubtract;
            // Clamped to the clip end: at 58 s in a 60 s clip, adding 5 gives 60, not 63.
            videoPlayer.time = Mathf.Min((float)toAdd, (float) videoPlayer.length);
        }

        private void OnClickBackward()
        {
            var toAdd = videoPlayer.time - secondsToAddSubtract;
            // Clamped at zero: at 3 s, going back 5 gives 0.
            videoPlayer.time = Mathf.Max((float)toAdd, 0);
        }

        private void OnSlideVideo(float sliderValue)
        {
            // Converts the normalized slider value back to seconds, so 0.5 on a 120 s clip seeks
            // to 60 s.
            videoPlayer.time = sliderValue * videoPlayer.length;
        }
        #endregion

        #region Fade
        private void StartFadeOut()
        {
            // Killing any running tween first stops a fade-in and a fade-out from fighting over
            // the alpha.
            playedCanvasGroup.DOKill();
            playedCanvasGroup.DOFade(0f, fadeDuration);
        }

        private void StartFadeIn()
        {
            playedCanvasGroup.DOKill();
            playedCanvasGroup.DOFade(1f, fadeDuration);
        }
        #endregion
        
        #region Debug Methods
        /// <summary>
        /// The Debug methods appear in the component's inspector context menu and call the same
        /// paths the buttons use.
        /// </summary>
        [ContextMenu(nameof(DebugPlay))]
        private void DebugPlay()
        {
            videoPlayer.Play();
        }

        [ContextMenu(nameof(DebugPause))]
        private void DebugPause()
        {
            videoPlayer.Pause();
        }

        [ContextMenu(nameof(DebugStop))]
        private void DebugStop()
        {
            videoPlayer.Stop();
        }

        [ContextMenu(nameof(DebugAddSeconds))]
        private void DebugAddSeconds()
        {
            OnClickFastForward();
        }

        [ContextMenu(nameof(DebugSubtractSeconds))]
        private void DebugSubtractSeconds()
        {
            OnClickBackward();
        }

        [ContextMenu(nameof(DebugSlideVideo))]
        private void DebugSlideVideo(float value)
        {
            OnSlideVideo(value);
        }

        [ContextMenu(nameof(DebugGenerateThumbnail))]
        private void DebugGenerateThumbnail(int frame)
        {
            // Only acts when a clip is assigned; setting the frame and calling Prepare again
            // starts another preparation round.
            if (videoPlayer.clip != null)
            {
                videoPlayer.frame = frame;
                videoPlayer.Prepare();
            }
        }
        #endregion
    }
}
