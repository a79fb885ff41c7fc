/*
 * Debug panel that builds websocket events and passes them to DojoManager.QueueEvent as JSON
 * strings. Each handler wraps a payload in WebsocketEvent or WebsocketEvent<T> under an "app/..."
 * event name and serializes it with Newtonsoft.Json. Payloads come from inspector fields
 * (traitsJSON, requestSpeech, requestPosition, imageUri, hexColor, emotion, voice settings) or
 * from the panel's input fields. Button listeners are wired in Awake, so all buttons and
 * websocketManager must be assigned before it runs. The Load button first fetches traits from a
 * backend whose URL and slug come from EnvironmentManager.
 */
using System.Collections.Generic;
using SolriBex.DataManagement;
using SolriBex.DataManagement.Enum;
using SolriBex.Dojo;
using SolriBex.Dojo.Domain;
using SolriBex.EnvironmentManagement;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.WebRequestRest;
using Loyalty;

public class EventQueuer : MonoBehaviour
{
    /// <summary>
    /// Used as is as the middle path segment of the backend request.
    /// </summary>
    public TMP_InputField avatarID;
    /// <summary>
    /// Uppercased into an environment key, not sent directly.
    /// </summary>
    public TMP_InputField avatarSlug;
    public Button btnLoadBE;
    public TMP_InputField avatarText;
    public Button btnChange;
    public Button btnStart;
    public Button btnRandom;
    public Button btnStop;
    public Button btnNoResult;
    public Button btnChangeMode;

    public TMP_InputField inputText;
    public DojoManager websocketManager;

    public string character = "azuki";
    public string traitsJSON;
    public string imageUri;
    public int voicePitch = 0;
    public string voiceID;
    public float speed = 1;
    public string eventName;
    public string eventData;
    public string hexColor;
    public ChatbotVoiceRequest requestSpeech;

    public string requestPosition;

    private bool inited;

    public CamBasePositionType camBasePositionType;
    public DojoProductType DojoProductType;
    public bool disableUpdate;
    public StudioRecordVoiceRequest studioRequest;
    public NewEmotion studioEmotion;

    public EnvironmentConfig config;

    private int index;
    private void Awake()
    {
        index = -1;
        btnChange.onClick.AddListener(OnChange);
        btnStart.onClick.AddListener(OnStart);
        btnRandom.onClick.AddListener(OnRandom);
        btnStop.onClick.AddListener(OnStop);
        btnNoResult.onClick.AddListener(OnNoResult);
        btnChangeMode.onClick.AddListener(OnChangeMode);
        // The lambda is async, so the click handler returns at the await and the rest runs when
        // the GET completes.
        btnLoadBE.onClick.AddListener(async () =>
        {
            string url = EnvironmentManager.GetEnvironmentValue("NFT_METADATA_URL");
            // For example, typing "abc" looks up "SLUG_ABC". The value found there, not the typed
            // text, goes into the URL.
            string key = "SLUG_" + avatarSlug.text.ToString().ToUpper();
            string slug = EnvironmentManager.GetEnvironmentValue(key);
            Debug.Log(slug);
            Debug.Log(url);

            // If either environment value is missing, the handler logs and returns without sending
            // a request.
            if (string.IsNullOrEmpty(url) ||
                string.IsNullOrEmpty(slug))
            {
                Debug.Log(">> Backend URL / Slug empty");
                return;
            }

            var avatarId = avatarID.text;
            // Request path is url/avatarId/slug.
            Response result = await Rest.GetAsync(url + "/" + avatarId + "/" + slug);

            Rest.Validate(result);

            if (result.Successful)
            {
                var resString = result.Body;
                // The response's traits field is itself a JSON string, so it is parsed a second
                // time into TraitsData.
                var serverResponse = JsonConvert.DeserializeObject<ServerResponse>(resString);
                var traitsData = JsonConvert.DeserializeObject<TraitsData>(serverResponse.traits);

                // Sent under the same event name as OnEvent and OnChange, so the backend traits
                // drive the same character change.
                websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<TraitsData>
                {
                    eventName = "app/change-character-by-traits",
                    data = traitsData
                }));
            }
            else
            {
                Debug.Log("Failed to load");
            }
        });
    }

    /// <summary>
    /// Sends the inspector's eventName with eventData as a raw string payload, so any event can be
    /// tried by hand.
    /// </summary>
    void QueueEventTest()
    {
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<string>
        {
            eventName = eventName,
            data = eventData
        }));
    }

    void OnChangeImage()
    {
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<ChangeBackgroundImageRequest>
        {
            eventName = "app/change-background-image",
            data = new ChangeBackgroundImageRequest
            {
                imageUri = imageUri
            }
        }));
    }

    /// <summary>
    /// hexColor is passed on as typed, with no format check here.
    /// </summary>
    void OnChangeColor()
    {
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<ChangeBackgroundColorRequest>
        {
            eventName = "app/change-background-color",
            data = new ChangeBackgroundColorRequest
            {
                hexColor = hexColor
            }
        }));
    }

    /// <summary>
    /// Sends whatever JSON is in traitsJSON. The field must parse as TraitsData.
    /// </summary>
    void OnEvent()
    {
        // Malformed JSON makes DeserializeObject throw before anything is queued.
        var traitsData = JsonConvert.DeserializeObject<TraitsData>(traitsJSON);

        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<TraitsData>
        {
            eventName = "app/change-character-by-traits",
            data = traitsData
        }));
    }

    public void DebugSpeech()
    {
        var data = JsonConvert.SerializeObject(requestSpeech);
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<ChatbotVoiceRequest>
        {
            eventName = "app/chatbot-voice-speech",
            data = requestSpeech
        }));
    }

    /// <summary>
    /// The bool is serialized as JSON true or false for the data field.
    /// </summary>
    public void DebugSetSubtitleVisibility(bool val)
    {
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<bool>
        {
            eventName = "app/studio-set-subtitle-visibility",
            data = val
        }));
    }

    /// <summary>
    /// Uses the non-generic WebsocketEvent, which carries only the event name.
    /// </summary>
    public void DebugRequestPosition()
    {
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent
        {
            eventName = "app/studio-request-position",
        }));
    }

    public void DebugSetPosition()
    {
        // requestPosition must hold StudioPosition JSON; malformed text throws here.
        var data = JsonConvert.DeserializeObject<StudioPosition>(requestPosition);
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<StudioPosition>
        {
            eventName = "app/studio-set-position",
            data = data
        }));
    }

    public void DebugSetPosition(bool val)
    {
        var data = JsonConvert.DeserializeObject<StudioPosition>(requestPosition);
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<bool>
        {
            eventName = "app/studio-set-subtitle-visibility",
            data = val
        }));
    }

    void Update()
    {
        // Per frame update
    }

    /// <summary>
    /// Sends fixed traits (collection "PP", one "skin" attribute), so the change can be tested
    /// without the backend.
    /// </summary>
    public void OnChange()
    {
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<TraitsData>
        {
            eventName = "app/change-character-by-traits",
            data = new TraitsData
            {
                collectionID = "PP",
                attributes = new List<NFTAttribute>()
                {
                    new NFTAttribute()
                    {
                        trait_type = "skin",
                        value = "normal",
                    },
                }
            }
        }));
    }

    /// <summary>
    /// Pairs with OnStop, which queues the matching end-process event.
    /// </summary>
    public void OnStart()
    {
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent
        {
            eventName = "app/chatbot-start-process",
        }));
    }

    /// <summary>
    /// Reads the emotion field and inputText, plus voicePitch and voiceID from the inspector.
    /// </summary>
    public void OnRandom()
    {
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<ChatbotVoiceRequest>
        {
            eventName = "app/chatbot-voice-send",
            data = new ChatbotVoiceRequest
            {
                emotion = emotion.ToString(),
                voice = inputText.text,
                voicePitch = voicePitch,
                voiceID = voiceID,
            }
        }));
    }

    /// <summary>
    /// Unlike the parameterless overload, leaves voicePitch and voiceID unset in the request.
    /// </summary>
    public void OnRandom(NewEmotion emot, string text)
    {
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<ChatbotVoiceRequest>
        {
            eventName = "app/chatbot-voice-send",
            data = new ChatbotVoiceRequest
            {
                emotion = emot.ToString(),
                voice = text
            }
        }));
    }

    public void OnStop()
    {
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent
        {
            eventName = "app/chatbot-end-process",
        }));
    }

    public void OnNoResult()
    {
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent
        {
            eventName = "app/recording-no-result",
        }));
    }

    /// <summary>
    /// currentMode starts false, so the first press sends indexMode 0, the second 1, and so on
    /// alternately.
    /// </summary>
    public void OnChangeMode()
    {
        currentMode = !currentMode;
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<ChangeModeRequest>
        {
            eventName = "app/setting-change-mode",
            data = new ChangeModeRequest
            {
                indexMode = currentMode ? 0 : 1
            }
        }));
    }

    public void OnStopGenerate()
    {
        currentMode = !currentMode;
        websocketManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent
        {
            eventName = "app/stop-generate",
        }));
    }

    public NewEmotion emotion;
    public string text;

    bool currentMode;
}
