/*
 * Sends a description of the tic-tac-toe board to a chat HTTP endpoint, then shows and speaks the
 * reply while switching an avatar video between idle and speaking clips. TicMgr calls OnMoveAskBot
 * after each move request. It wraps the board text in a role-play prompt, and GetResponse builds a
 * chat completions request holding that one user message. MakeAPICall POSTs it as JSON through the
 * HttpClient created in Awake, and the body is deserialized into responseObject. Update checks the
 * audio source every frame, so the video follows whether speech is playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using com.studios.taprobana;
using Meta.WitAi.TTS.Utilities;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using Debug = UnityEngine.Debug;

public class AIChatBotMgr : MonoBehaviour
{
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private TicMgr tm;

    [SerializeField] private string role;
    [SerializeField] private string knowledgeBase;
    [SerializeField] private string MessagePostfix;
    private HttpClient httpClient;
    [SerializeField] private string apiUrl = "http://10.1.45.64/chat/";
    [SerializeField] private VideoClip floatingClipVideo;
    [SerializeField] private VideoClip speakingClipVideo;
    [SerializeField] private VideoPlayer _vp;
    [SerializeField] private TTSSpeaker _speaker;
    [SerializeField] private AudioSource _speakerSource;
    
    /// <summary>
    /// UpdateRequest puts this message first in the list, but only when its Content is not empty.
    /// </summary>
    private Message systemMessage = new Message(Roles.SYSTEM, "");
    /// <summary>
    /// Enumerating a Stack returns the most recently pushed item first, so UpdateRequest appends
    /// history newest first.
    /// </summary>
    private Stack<Message> chatHistory = new Stack<Message>();

    private void Awake()
    {
        // One client is created here and reused for every request, and the JSON Accept header is
        // set once for all of them.
        httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.Accept.Add(
            new MediaTypeWithQualityHeaderValue("application/json"));
        PlayTheVideo(floatingClipVideo);
    }

    private void Update()
    {
        // Runs every frame. PlayTheVideo reassigns the clip each time but calls Play only when the
        // player has stopped.
        if (_speakerSource.isPlaying)
        {
            transform.GetChild(0).gameObject.SetActive(true);
            PlayTheVideo(speakingClipVideo);
        }
        else
        {
            PlayTheVideo(floatingClipVideo);
        }
    }

    /// <summary>
    /// Awaits the raw body from MakeAPICall and deserializes it. A body that does not fit
    /// responseObject makes JsonConvert throw, and the exception reaches the caller.
    /// </summary>
    public async Task<responseObject> GetResponse(string input)
    {
        var request = new ChatCompletionsRequest();
        var message = new Message(Roles.USER, input);
        request.Model = "o1-mini-2024-09-12";
        request.AddMessage(message);
        var jsonData = JsonConvert.SerializeObject(request,Formatting.Indented);
    
        Debug.Log("message readied");
        
        Debug.Log(jsonData);
        var response = await MakeAPICall(apiUrl,jsonData);
        var result = JsonConvert.DeserializeObject<responseObject>(response);
        return result;
    }
    
    /// <summary>
    /// Returns the body whatever the status code, so an error body also reaches GetResponse for
    /// deserialization. A failure inside PostAsync is thrown out of this method.
    /// </summary>
    private async Task<string> MakeAPICall(string apiUrl, string jsonData)
    {
        var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
        using (HttpResponseMessage response = await httpClient.PostAsync(apiUrl, content))
        {
            var response_content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                var errorInfo = JsonConvert.DeserializeObject<ErrorInfo>(response_content);
                Debug.Log(response_content);
            }
            return response_content;
        }
    }
    
    /// <summary>
    /// Appends the history first and then inserts the system message at index 0, so it comes before
    /// every other message.
    /// </summary>
    private ChatCompletionsRequest UpdateRequest(ChatCompletionsRequest request)
    {
        foreach (var message in chatHistory)
        {
            request.Messages.Add(message);
        }

        if (systemMessage.Content != "") request.Messages.Insert(0, systemMessage);
        if (request.Functions.Count == 0) request.Functions = null;
        return request;
    }

    /// <summary>
    /// This is async void, so TicMgr calls it without waiting, and an exception here cannot be
    /// caught by that caller. The panel is shown before the await, so it stays visible while the
    /// reply is pending.
    /// </summary>
    public async void OnMoveAskBot(string currentConfig)
    {
        var processedString = PreProcessSendString(currentConfig);
        transform.GetChild(0).gameObject.SetActive(true);
        
        var response = await GetResponse(processedString);
        // The same reply text is both shown on the panel and passed to the TTS speaker.
        if (response != null)
        {
            showMessage(response.response);
            speakMessage(response.response);
            
        }
        else
        {
            Debug.LogError("Didn't receive response.");
        }
        
    }
    
    private string PreProcessSendString(string text)
    {
        var knowledge = "You only know " + knowledgeBase;
        var postfix = " We only play as O. Answer only as " + role + ". " + MessagePostfix;
        text = "Pretend to be " + role + ". " + knowledge 
            + ". I show you (" + text + "). " + postfix + ".";
        return text;
    }
        
    
    private void speakMessage(string content)
    {
        _speaker.Speak(content);
    }

    private void showMessage(string content)
    {
        messageText.text = content;
    }

    public void EmptyMessage()
    {
        messageText.text = "";
    }

    private void PlayTheVideo(VideoClip video)
    {
        this._vp.clip = video;
        if (!_vp.isPlaying)
        {
            this._vp.Play();
        }
    }

    /// <summary>
    /// Clears the text and hides child 0. Update shows child 0 again as soon as speech audio plays.
    /// </summary>
    public void HideChatPanel()
    {
        messageText.text = "";
        transform.GetChild(0).gameObject.SetActive(false);
    }
}
