/*
 * Keeps chat history lists and renders them as bubble prefabs under a scroll view, including a
 * streamed AI reply typed out character by character. Streaming runs in Update: StartStream
 * empties the queue, AddMessage enqueues chunks and StartTyping lets dequeuing begin. While no
 * chunk is being typed, each frame takes the next one into a TypeText coroutine that appends to a
 * single AI bubble. EndStream lets Update close the stream once the queue is empty. DisableLog
 * makes most entry points return at once, and BuildChatHistoryOpenAI turns the current list into
 * role and content pairs.
 */
using System.Linq;
using DG.Tweening;
using MEC;
using ZalroVia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Serialization;

/// <summary>
/// Role and content pair shaped like an OpenAI chat message; role is set to user or assistant
/// below.
/// </summary>
[System.Serializable]
public class OpenAIChatCompletion
{
    public string role;

    public string content;
}
public class ChatLog : MonoBehaviour
{
    /// <summary>
    /// Text chunks awaiting typing; StartStream and ResetQueue replace the queue rather than
    /// clearing it.
    /// </summary>
    public Queue<string> messageQueue = new Queue<string>();
    public float typingSpeed = 0.03f;
    
    /// <summary>
    /// One list per conversation slot; ResetHistory creates maxIndex empty lists.
    /// </summary>
    List<List<ChatHistory>> chatHistories;
    public ScrollRect scroll;
    public Transform parent;
    public BubbleChat bubblePlayer;
    public BubbleChat bubbleAI;
    public BubbleSuggestion bubbleSuggestion;
    public BubbleChat bubbleAITyping;
    public BubbleChat bubbleTimeStamp;
    public int maxIndex;
    public List<ChatHistory> currentChatHistory;

    public bool DisableLog { get; set; }
    
    public List<List<ChatHistory>> ChatHistories {
        get
        {
            if (chatHistories is null)
            {
                chatHistories = new List<List<ChatHistory>>();
            }
            return chatHistories;
        }
        set => chatHistories = value;
    }
    private void OnEnable()
    {
        ResetPosition();
    }

    public void AddToCurrentHistory(ChatHistory history)
    {
        CurrentChatHistory.Add(history);
    }
    private void Awake()
    {
        ChatHistories = new List<List<ChatHistory>>();
        ResetHistory();
    }

    /// <summary>
    /// CurrentChatHistory is not changed here, so it keeps pointing at the old list until
    /// SetCurrentHistory is called.
    /// </summary>
    public void ResetHistory()
    {
        if (DisableLog)
        {
            return;
        }
        ChatHistories = new List<List<ChatHistory>>();
        
        for (int i = 0; i < maxIndex; i++)
        {
            ChatHistories.Add(new List<ChatHistory>());  
        }
        ZalroVia.Utilities.DestroyAllChild(parent);
        // Unity completes Destroy only at the end of the frame, so the scroll reset is postponed
        // by 0.25 s instead of running now.
        Invoke(nameof(ResetPosition), 0.25f);
    }
    
    public void RemoveHistory()
    {
        if (DisableLog)
        {
            return;
        }
        CurrentChatHistory.Clear();
        ZalroVia.Utilities.DestroyAllChild(parent);
    }

    public void RebuildCurrent()
    {
        if (DisableLog)
        {
            return;
        }
        Timing.RunCoroutine(RebuildRoutine());
    }
    
    /// <summary>
    /// The one-frame wait lets the deferred destroys finish so old bubbles are gone before new ones
    /// appear. A null or empty history leaves the log cleared with no timestamp.
    /// </summary>
    IEnumerator<float> RebuildRoutine()
    {
        ZalroVia.Utilities.DestroyAllChild(parent);
        if (CurrentChatHistory is null)
        {
            yield break;
        }
        
        if (CurrentChatHistory.Count == 0)
        {
            yield break;
        }
        yield return Timing.WaitForOneFrame;
        
        //Time Stamp
        AddTimestamp(true);
        
        foreach (var history in CurrentChatHistory)
        {
            BubbleChat bubble = null;
            if (history.isPlayer)
            {
                bubble = Instantiate(bubblePlayer, parent);
            }
            else
            {
                bubble = Instantiate(bubbleAI, parent);
            }
            bubble.SetText(history.chat);
        }
        
        ResetPosition();
    }

    private void AddTimestamp(bool force)
    {
        if (DisableLog)
        {
            return;
        }
        // The timestamp appears when forced, or when both the history and the bubble container are
        // empty. Example: the first message of an empty chat gets "Today" above it, while later
        // ones get none.
        if ((CurrentChatHistory.Count == 0 && parent.childCount == 0) | force)
        {
            BubbleChat bubble = Instantiate(bubbleTimeStamp, parent);
            bubble.SetText("Today");
        }
    }
    
    public List<ChatHistory> CurrentChatHistory
    {
        get
        {
            if (currentChatHistory is null)
            {
                currentChatHistory = new List<ChatHistory>();
            }
            return currentChatHistory;
        }
        set => currentChatHistory = value;
    }

    public void SetCurrentHistory(int index)
    {
        if (DisableLog)
        {
            return;
        }
        // ElementAtOrDefault gives null for an index outside 0..maxIndex-1, and the getter then
        // supplies a new list that is not in ChatHistories. Example: with maxIndex 3 and index 5,
        // entries added afterwards go to that separate list.
        CurrentChatHistory = ChatHistories.ElementAtOrDefault(index);
    }
    
    
    public void AddToHistory(ChatHistory chat)
    {
        if (DisableLog)
        {
            return;
        }
        // Runs before the typing bubble is removed, so a visible typing bubble counts as a child
        // and no timestamp is added.
        AddTimestamp(false);
        RemoveTyping();
        CurrentChatHistory.Add(chat);
        BubbleChat bubble = null;
        if (chat.isPlayer)
        {
            bubble = Instantiate(bubblePlayer, parent);
        }
        else
        {
            bubble = Instantiate(bubbleAI, parent);
        }
        bubble.SetText(chat.chat);
       Invoke(nameof(ResetPosition), 0.25f);
    }

    public void AddVoiceNote(AudioClip clip, string length)
    {
        if (DisableLog)
        {
            return;
        }
        AddTimestamp(false);
        RemoveTyping();
        
       Invoke(nameof(ResetPosition), 0.25f);
    }
    
    

    /// <summary>
    /// Only the most recent typing bubble is referenced, and RemoveTyping destroys just that one.
    /// </summary>
    BubbleChat currentTyping;

    public void Typing()
    {
        if (DisableLog)
        {
            return;
        }
        AddTimestamp(false);
        currentTyping = Instantiate(bubbleAITyping, parent);
        Invoke(nameof(ResetPosition), 0.25f);
    }
    public void RemoveTyping()
    {
        if (DisableLog)
        {
            return;
        }
        if (currentTyping != null)
        {
            Destroy(currentTyping.gameObject);
        }
    }

    /// <summary>
    /// Bubble that receives streamed or directly created AI text; Update trims it when the stream
    /// closes.
    /// </summary>
    BubbleChat currentAIChat;
    
    /// <summary>
    /// True while TypeText is running, which keeps Update from starting the next chunk.
    /// </summary>
    public bool isTyping;
    
    /// <summary>
    /// Set when the stream's bubble is created, so one stream reuses one bubble across all its
    /// chunks.
    /// </summary>
    public bool IsStreaming;
    
    /// <summary>
    /// Gate for dequeuing; chunks that arrive before StartTyping wait in the queue.
    /// </summary>
    public bool CanIStart;

    private CoroutineHandle handler;

    public void StartStream()
    {
        // The queue is replaced even when logging is disabled, before the DisableLog check.
        messageQueue = new Queue<string>();
        if (DisableLog)
        {
            return;
        }
        CanIStart = false;

    }
    
    public bool isEnded { get; set; } = false;
    public void EndStream()
    {
        isEnded = true;
    }

    public void StartTyping()
    {
        if (DisableLog)
        {
            return;
        }
        CanIStart = true;
    }
    
    public void CreateAIMessage(string msg)
    {
        if (DisableLog)
        {
            return;
        }
        RemoveTyping();
        currentAIChat = Instantiate(bubbleAI, parent);
        currentAIChat.SetText(msg);
    }

    /// <summary>
    /// Example: after StartTyping with chunks "Hel" and "lo" queued, the first frame creates the
    /// bubble and starts typing "Hel". Frames are skipped while isTyping holds, and once the third
    /// character is out a later frame dequeues "lo".
    /// </summary>
    private void Update()
    {
        if (DisableLog)
        {
            return;
        }
        if (CanIStart)
        {
            if (!isTyping)
            {
                if (messageQueue.Count > 0)
                {
                    if (!IsStreaming)
                    {
                        RemoveTyping();
                        currentAIChat = Instantiate(bubbleAI, parent);
                        currentAIChat.SetText(string.Empty);
                        IsStreaming = true;
                    }
                    string nextMessage = messageQueue.Dequeue();
                    Invoke(nameof(ResetPosition), 0.25f);
                    // The handle is kept so ResetQueue can stop the chunk being typed.
                    handler = Timing.RunCoroutine(TypeText(nextMessage));
                }
            }
        }

        // Resetting the flags means the next stream creates a new bubble; the trim strips
        // whitespace gathered at the ends across chunks.
        if (isEnded)
        {
            if (messageQueue.Count == 0)
            {
                IsStreaming = false;
                isEnded = false;
                CanIStart = false;
                if (currentAIChat)
                {
                    currentAIChat.text.text = currentAIChat.text.text.Trim();
                }
                
            }
        }
    }

    /// <summary>
    /// Stops typing partway and leaves the partial bubble in place; isEnded is not touched.
    /// </summary>
    public void ResetQueue()
    {
        messageQueue = new Queue<string>();
        IsStreaming = false;
        isTyping = false;
        CanIStart = false;
        Timing.KillCoroutines(handler);
    }
    
    /// <summary>
    /// Adds one character per typingSpeed seconds at the least; a 10-character chunk at 0.03 s
    /// takes about 0.3 s or more depending on frame timing.
    /// </summary>
    IEnumerator<float> TypeText(string message)
    {
        isTyping = true;
        for (int i = 0; i < message.Length; i++)
        {
            currentAIChat.text.text += message[i];
            yield return Timing.WaitForSeconds(typingSpeed);
        }

        isTyping = false;
    }
    
    public void AddMessage(string message)
    {
        if (DisableLog)
        {
            return;
        }
        messageQueue.Enqueue(message);
    }

    /// <summary>
    /// In a ScrollRect a vertical position of 0 is the bottom, where the newest bubble sits.
    /// </summary>
    public void ResetPosition()
    {
        DOTween.To(() => scroll.verticalNormalizedPosition, 
            val => scroll.verticalNormalizedPosition = val, 0f, 1f);
        scroll.verticalNormalizedPosition = 0;
    }
    
    /// <summary>
    /// Player entries map to user and all others to assistant, so event entries and speaker names
    /// are not distinguished; an empty history gives an empty list.
    /// </summary>
    public List<OpenAIChatCompletion> BuildChatHistoryOpenAI()
    {
        List<OpenAIChatCompletion> chatHistory = new List<OpenAIChatCompletion>();

        foreach (var chat in CurrentChatHistory)
        {
            chatHistory.Add(new OpenAIChatCompletion()
            {
                content = chat.chat, 
                role = chat.isPlayer ? "user" : "assistant"
            });
        }
        
        return chatHistory;
    }
}
