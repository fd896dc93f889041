/*
 * Keeps local video copies in a ".data" folder under persistent storage, named by id, an optional
 * quality suffix and ".mp4". CheckFile compares the server's size reply with the file's byte
 * length and writes the shared VideoControl status: "downloaded" on a match, "streamed" otherwise.
 * DownloadFile writes a URL straight to that path while WaitForResponse shows progress and acts on
 * CancelDownload. Afterwards it restores the pause menu; on success it also points the sphere
 * player at the file and shows the play and delete buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using UnityEngine.UI;
using UnityEngine.Video;

public class DownloadManager : MonoBehaviour
{
    /// <summary>
    /// Base URL of the server that tells a video file's size
    /// </summary>
    public static string urlVideos = "https://videos.example";

    public VideoControl videoControl;
    public Text downloadProgress;
    public GameObject pauseMenu;
    public GameObject downloadMenu;
    public VideoPlayer sphere;
    public GameObject PlayButton;
    public GameObject PlayButtonStream;
    public GameObject downloadButton;
    public GameObject deleteButton;
    /// <summary>
    /// Set by CancelDownload and cleared only by WaitForResponse after the abort it triggers.
    /// </summary>
    private bool shouldCancelDownload;
    public enum statuses {
        DOWNLOADED,
        DOWNLOADING,
        FAILED,
        DELETING
    }
    
    public void CreateTask(string id, string pathUrl, string hq = "") {
        StartCoroutine(DownloadFile(id, pathUrl, hq));
    }

    public IEnumerator CheckFile(string id, string hq) {

        string path = Path.Combine(Application.persistentDataPath + "/.data", id + hq + ".mp4");
        // hq is only tested for emptiness; any nonempty suffix adds hq=true to the query.
        UnityWebRequest www = UnityWebRequest.Get(urlVideos + "/api/get_video_size?video=" + id + (hq == "" ? "" : "&hq=true"));
        www.SendWebRequest();

        FileInfo fileInfo = new System.IO.FileInfo(path);

        // Polling in one-second steps makes every check take at least a second.
        while (!www.isDone) {
            yield return new WaitForSeconds(1f);
        }

        // File.Exists is tested first, so Length is never read for a missing file. The reply must
        // be the decimal byte count, e.g. "52428800".
        if (File.Exists(path) && www.downloadHandler.text == fileInfo.Length.ToString())
        {
            videoControl.videoStatus = "downloaded";
        } else {
            videoControl.videoStatus = "streamed";
        }
        www.Dispose();
        // Callers that yield on this coroutine also wait this extra second.
        yield return new WaitForSeconds(1f);
    }

    public IEnumerator DownloadFile(string id, string pathUrl, string hq = "") {
        pauseMenu.SetActive(false);
        downloadMenu.SetActive(true);

        string path = Path.Combine(Application.persistentDataPath + "/.data", id + hq + ".mp4");
        UnityWebRequest uwr = new UnityWebRequest(pathUrl);
        uwr.downloadHandler = new DownloadHandlerFile(path);
        // Progress runs in its own coroutine, started before the send, so it can abort the request
        // while this coroutine waits on it.
        StartCoroutine(WaitForResponse(uwr));

        yield return uwr.SendWebRequest();

        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.LogError(uwr.error);

            pauseMenu.SetActive(true);
            downloadMenu.SetActive(false);
        } else {
            pauseMenu.SetActive(true);
            downloadMenu.SetActive(false);
            sphere.url = Path.Combine(Application.persistentDataPath + "/.data", id + hq + ".mp4");

            PlayButton.SetActive(true);
            PlayButtonStream.SetActive(false);

            downloadButton.gameObject.SetActive(false);
            deleteButton.gameObject.SetActive(true);

            // Clearing first keeps repeated downloads from stacking several delete handlers on the
            // button.
            deleteButton.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            deleteButton.gameObject.GetComponent<Button>().onClick.AddListener(() => {
                videoControl.DeleteFile(id, pathUrl, hq);
            });
        }
    }

    IEnumerator WaitForResponse(UnityWebRequest request)
    {
        while(!request.isDone && !shouldCancelDownload)
        {
            // The cast truncates, so progress 0.457 shows "45%".
            downloadProgress.text = "" + (int)(request.downloadProgress * 100) + "%";
            yield return new WaitForSeconds(0.2f);
        }

        if (shouldCancelDownload)
        {
            request.Abort();
            shouldCancelDownload = false;
            yield break;
        }
    }

    public void DeleteFile(string id, string hq = "") {
        string path = Path.Combine(Application.persistentDataPath + "/.data", id + hq + ".mp4");
        File.Delete(path);
    }

    /// <summary>
    /// Only sets the flag; the abort happens at the progress loop's next check, up to 0.2 s later.
    /// </summary>
    public void CancelDownload() {
        shouldCancelDownload = true;
    }
}
