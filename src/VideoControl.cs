/*
 * Drives the video player on the child "Sphere" and its controls: preparing a source, play, pause,
 * stop, seek, switching to the HQ source, and the download and delete buttons. InitVideo and
 * ChangeQuality both wait on DownloadManager.CheckFile, which writes videoStatus. They then pick
 * the stream URL or the local ".data" file and wire the download or delete button to match.
 * currentSliderValue carries the position through stops, quality switches and reopening the same
 * video. Quality switches and button handlers reuse the URLs and formats InitVideo stores, so it
 * must have run for the current video.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Networking;
using System.IO;
using Random = System.Random;


public class VideoControl : MonoBehaviour
{
    /// <summary>
    /// Written by DownloadManager.CheckFile as "streamed" or "downloaded". The branches below act
    /// on those two values only, so "preparing" selects neither.
    /// </summary>
    public string videoStatus = "preparing";
    public bool videoIsPlaying;
    public bool videoOnPause;
    public Slider slider;
    public ActionController actionController;
    public GameObject HQButton;
    public GameObject PlayButton;
    public GameObject PlayButtonStream;
    public Sprite hqSprite;
    public Sprite hq_off;
    /// <summary>
    /// Both URLs are set by InitVideo; _url_hq is _url with "&amp;hq=true" appended.
    /// </summary>
    private string _url;
    private string _url_hq;
    public bool hqQuality;
    public Text TimeStart;
    public Text TimeEnd;
    public Material VR;
    public Material SIDE;
    public Material UNDER;
    public GameObject Loading;
    public GameObject EndVideo;
    private string _video_format;
    private string _video_format_hq;
    public DownloadManager downloadManager;
    private string _progressStatus;
    public GameObject downloadButton;
    public GameObject deleteButton;
    private GameObject _progressManager;
    private bool _videoInit;
    private string videoID;
    /// <summary>
    /// Playback position in seconds, kept across stops, quality changes and reopening the same
    /// video.
    /// </summary>
    private float currentSliderValue;

    public void Start() {
        _progressManager = new GameObject();
        // Keeps the player loop and coroutines running while the app is unfocused.
        Application.runInBackground = true;
    }

    /// <summary>
    /// Shows the streaming controls, deletes the local file, then repoints the player. Since
    /// videoStatus was just set to "streamed", the URL chosen is always the stream one.
    /// </summary>
    public void DeleteFile(string id, string url, string hq = "") {
        videoStatus = "streamed";
        PlayButton.SetActive(false);
        PlayButtonStream.SetActive(true);
        deleteButton.gameObject.SetActive(false);
        downloadButton.gameObject.SetActive(true);
        
        downloadButton.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        downloadButton.gameObject.GetComponent<Button>().onClick.AddListener(() => {
            // The lambda reads videoID, hqQuality and the URLs when clicked, so it downloads
            // whatever quality is current at that moment.
            DownloadFile(videoID, hqQuality ? _url_hq : _url, hqQuality ? "_hq" : "");
        });
        
        downloadManager.DeleteFile(id, hq);

        transform.Find("Sphere").GetComponent<VideoPlayer>().url = videoStatus == "streamed" ? (hqQuality ? _url_hq : _url) : Path.Combine(Application.persistentDataPath + "/.data", videoID + (hqQuality ? "_hq" : "") + ".mp4");
    }

    public void DownloadFile(string id, string url, string hq = "") {
        downloadManager.CreateTask(id, url, hq);
    }

    public IEnumerator InitVideo(string url, string id, string hq, string video_format, string video_format_hq) {
        Loading.SetActive(true);
        StopVideo();
        // After StopVideo clears both flags, this keeps Update from syncing the slider while the
        // new source prepares.
        videoOnPause = true;

        // Reopening the same id keeps the saved position; a different id starts at 0.
        if (videoID != id) {
            currentSliderValue = 0F;
        }
        
        videoID = id;
        hqQuality = VideoSettings.IsHQ(videoID);

        // hq "0" disables the HQ button and dims it to 40% alpha. Any other value enables it and
        // shows the current choice.
        if (hq == "0") {
            HQButton.GetComponent<Button>().enabled = false;
            HQButton.GetComponent<Image>().sprite = hq_off;
            HQButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, .4f);
        } else {
            HQButton.GetComponent<Button>().enabled = true;
            HQButton.GetComponent<Image>().sprite = hqQuality ? hqSprite : hq_off;
            HQButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
        }

        // Waits for CheckFile, so videoStatus reflects this video and quality before the buttons
        // and URL are picked.
        yield return StartCoroutine(downloadManager.CheckFile(id, hqQuality ? "_hq" : ""));

        if (videoStatus == "streamed") {
            PlayButton.SetActive(false);
            PlayButtonStream.SetActive(true);

            deleteButton.gameObject.SetActive(false);
            downloadButton.gameObject.SetActive(true);

            downloadButton.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            downloadButton.gameObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                DownloadFile(videoID, hqQuality ? _url_hq : _url, hqQuality ? "_hq" : "");
            });
        } else if (videoStatus == "downloaded") {
            PlayButton.SetActive(true);
            PlayButtonStream.SetActive(false);

            downloadButton.gameObject.SetActive(false);
            deleteButton.gameObject.SetActive(true);

            deleteButton.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            deleteButton.gameObject.GetComponent<Button>().onClick.AddListener(() => {
                DeleteFile(videoID, hqQuality ? _url_hq : _url, hqQuality ? "_hq" : "");
            });
        }

        // Stored after the button handlers are added. Those handlers read the fields on click, so
        // they still use these values.
        _video_format = video_format;
        _video_format_hq = video_format_hq;
         
        _url = url;
        _url_hq = url + "&hq=true";

        transform.Find("Sphere").GetComponent<VideoPlayer>().Pause();
        
        // Format codes select the sphere material; a code other than "0", "1" or "2" keeps the
        // current material.
        switch (hqQuality ? _video_format_hq : _video_format) {
            case "0":
                transform.Find("Sphere").GetComponent<Renderer>().material = SIDE;
                break;
            case "1":
                transform.Find("Sphere").GetComponent<Renderer>().material = UNDER;
                break;
            case "2":
                transform.Find("Sphere").GetComponent<Renderer>().material = VR;
                break;
        }

        // Example: id "42" with HQ on and a local copy gives persistentDataPath/.data/42_hq.mp4;
        // streaming gives _url_hq.
        transform.Find("Sphere").GetComponent<VideoPlayer>().url = videoStatus == "streamed" ? (hqQuality ? _url_hq : _url) : Path.Combine(Application.persistentDataPath + "/.data", videoID + (hqQuality ? "_hq" :  "") + ".mp4");

        transform.Find("Sphere").GetComponent<VideoPlayer>().Prepare();

        WaitForSeconds waitTime = new WaitForSeconds(0.5F);
 
        // Polls every half second; the timing and seek below need a prepared player.
        while (!transform.Find("Sphere").GetComponent<VideoPlayer> ().isPrepared) {
            yield return waitTime;
        }
        
        Loading.SetActive(false);
        transform.Find("Pause").gameObject.SetActive(true);
        
        // Duration from frames: 5400 frames at 30 fps is 180 s, shown "03:00". Only the minutes
        // and seconds parts are shown, so 65 minutes shows "05:00".
        TimeSpan span = TimeSpan.FromSeconds(transform.Find("Sphere").GetComponent<VideoPlayer>().frameCount / transform.Find("Sphere").GetComponent<VideoPlayer>().frameRate);
        string timeString = span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
        TimeEnd.text = timeString;

        slider.maxValue = (float)transform.Find("Sphere").GetComponent<VideoPlayer>().length;

        // Seeks to the saved position before play; ResumeVideo sets it again after Play if the
        // player time differs.
        transform.Find("Sphere").GetComponent<VideoPlayer>().time = currentSliderValue;
        slider.value = currentSliderValue;

        TimeSpan span1 = TimeSpan.FromSeconds((float)transform.Find("Sphere").GetComponent<VideoPlayer>().time);
        string timeString1 = span1.Minutes.ToString("00") + ":" + span1.Seconds.ToString("00");
        TimeStart.text = timeString1;
    }

    public void PlayVideo() {
        StartCoroutine(ResumeVideo());
    }

    public void Update() {
        if (Input.GetKeyDown("p")) {
            PauseVideo();
        }
        
        // While playing and not paused, the slider follows player time and the position is saved
        // each frame.
        if (videoIsPlaying && !videoOnPause) {
            slider.maxValue = (float)transform.Find("Sphere").GetComponent<VideoPlayer>().length;
            slider.value = (float)transform.Find("Sphere").GetComponent<VideoPlayer>().time;
            currentSliderValue = slider.value;

            TimeSpan span = TimeSpan.FromSeconds((float)transform.Find("Sphere").GetComponent<VideoPlayer>().time);
            string timeString = span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
            TimeStart.text = timeString;
        }

        // End is detected on whole seconds: a 180.4 s video ends once time reaches 180.0. A length
        // of 0 means nothing is loaded, and the EndVideo check keeps this from firing again.
        if ((int)transform.Find("Sphere").GetComponent<VideoPlayer>().length != 0 && (int)transform.Find("Sphere").GetComponent<VideoPlayer>().length == (int)transform.Find("Sphere").GetComponent<VideoPlayer>().time && !EndVideo.activeSelf) {
            StopVideo();

            // Resetting the position makes the next play start from the beginning.
            currentSliderValue = 0F;

            // Called with false here and with true in ResumeVideo.
            actionController.DisableTracking(false);

            EndVideo.SetActive(true);
        }
    }

    public void UpdateSlider() {
        // Seeks to the slider value in seconds and saves it; e.g. 75.3 shows "01:15" on the start
        // label.
        transform.Find("Sphere").GetComponent<VideoPlayer>().time = slider.value;
        currentSliderValue = slider.value;

        TimeSpan span = TimeSpan.FromSeconds(slider.value);
        string timeString = span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
        TimeStart.text = timeString;
    }

    public void ChangeQualityTask() {
        StartCoroutine(ChangeQuality());
    }

    private IEnumerator ChangeQuality() {
        Loading.SetActive(true);

        transform.Find("Pause").gameObject.SetActive(false);
        // The new choice is saved for this video before the file check.
        hqQuality = !hqQuality;
        VideoSettings.SetIsHQ(videoID, hqQuality);

        switch (hqQuality ? _video_format_hq : _video_format) {
            case "0":
                transform.Find("Sphere").GetComponent<Renderer>().material = SIDE;
                break;
            case "1":
                transform.Find("Sphere").GetComponent<Renderer>().material = UNDER;
                break;
            case "2":
                transform.Find("Sphere").GetComponent<Renderer>().material = VR;
                break;
        }

        HQButton.GetComponent<Image>().sprite = hqQuality ? hqSprite : hq_off;

        // currentSliderValue is not reset, so the next ResumeVideo continues at the same second in
        // the new source.
        transform.Find("Sphere").GetComponent<VideoPlayer>().Stop();

        // The check uses the new quality's suffix, so status, URL and buttons follow the toggled
        // quality.
        yield return StartCoroutine(downloadManager.CheckFile(videoID, hqQuality ? "_hq" : ""));
        
        // No Prepare here; Play in ResumeVideo prepares the new source and waits for it.
        transform.Find("Sphere").GetComponent<VideoPlayer>().url = videoStatus == "streamed" ? (hqQuality ? _url_hq : _url) : Path.Combine(Application.persistentDataPath + "/.data", videoID + (hqQuality ? "_hq" : "") + ".mp4");

        if (videoStatus == "streamed") {
            PlayButton.SetActive(false);
            PlayButtonStream.SetActive(true);

            deleteButton.gameObject.SetActive(false);
            downloadButton.gameObject.SetActive(true);

            downloadButton.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            downloadButton.gameObject.GetComponent<Button>().onClick.AddListener(() => {
                DownloadFile(videoID, hqQuality ? _url_hq : _url, hqQuality ? "_hq" : "");
            });
        } else if (videoStatus == "downloaded") {
            PlayButton.SetActive(true);
            PlayButtonStream.SetActive(false);

            downloadButton.gameObject.SetActive(false);
            deleteButton.gameObject.SetActive(true);

            deleteButton.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            deleteButton.gameObject.GetComponent<Button>().onClick.AddListener(() => {
                DeleteFile(videoID, hqQuality ? _url_hq : _url, hqQuality ? "_hq" : "");
            });
        }

        Loading.SetActive(false);
        transform.Find("Pause").gameObject.SetActive(true);
    }

    /// <summary>
    /// Clearing both flags stops Update's slider sync; the saved position is left for the caller to
    /// keep or reset.
    /// </summary>
    public void StopVideo() {
        videoIsPlaying = false;
        videoOnPause = false;
        transform.Find("Sphere").GetComponent<VideoPlayer>().Stop();
        transform.Find("Pause").gameObject.SetActive(false);
    }

    /// <summary>
    /// videoIsPlaying stays true; the pause flag alone stops Update from syncing the slider.
    /// </summary>
    public void PauseVideo() {
        videoOnPause = true;
        transform.Find("Pause").gameObject.SetActive(true);
        transform.Find("Sphere").GetComponent<VideoPlayer>().Pause();
    }

    public void ResumeVideoTask () {
        StartCoroutine(ResumeVideo());
    }

    public IEnumerator ResumeVideo() {
        var player = transform.Find("Sphere").GetComponent<VideoPlayer>();
        transform.Find("Pause").gameObject.SetActive(false);
        // Play prepares the source if needed, and the loop waits in 0.1 s steps before seeking.
        player.Play();

        while (!player.isPrepared)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Reapplies the saved position, so resuming after a stop, a quality change or a reopen
        // continues at that second.
        if (player.time != currentSliderValue) {
            player.time = currentSliderValue;
        }
        

        videoOnPause = false;
        videoIsPlaying = true;

        actionController.DisableTracking(true);
    }
}
