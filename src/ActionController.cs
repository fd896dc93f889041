/*
 * Runs a VR video catalog client: it pairs the device with a web API through a displayed code,
 * keeps the returned API key, fills the menu, collection and details screens from JSON lists, and
 * hands playback to the VideoControl on the video screen. Screen methods switch the shared screen
 * GameObjects and menu buttons and set state fields such as catalogType, isCollection,
 * collectionId, sortCurrent and shouldShowFeaturedVideo. They then call UpdateListData, which
 * reads those fields to build its request. lastData, filled by UpdateLocalStorage or
 * UpdateListData, is the list that next and previous navigation and the details screen index into.
 * Start takes either the pairing path (InitLogin, then InitToken) or the stored-key check, and
 * both end in InitMenu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using static System.Net.WebUtility;
using static ExtensionMethods;
using OVRSimpleJSON;

/// <summary>
/// Holds the inspector-assigned screens, prefabs and buttons, along with the catalog state that the
/// UI methods share. Requests are awaited inside async methods or yielded from coroutines, and
/// every result is applied on the object's own screens.
/// </summary>
public class ActionController: MonoBehaviour
{
    #region Singleton

    /// <summary>
    /// Base container URL
    /// </summary>
    public static string urlFiles = "https://videoportal.example";

    /// <summary>
    /// Base api URL
    /// </summary>
    public static string urlApi = urlFiles + "/api/";

    /// <summary>
    /// Background asset
    /// </summary>
    public GameObject Background;

    /// <summary>
    /// Set by the first Awake to run. A later copy destroys its own GameObject instead. Because it
    /// is static, other scripts can reach the controller without holding a reference.
    /// </summary>
    public static ActionController instance;

    /// <summary>
    /// Background interface arrows 
    /// </summary>
    public GameObject Arrows;
    #endregion Singleton

    /// <summary>
    /// Login asset
    /// </summary>
    public GameObject LoginScreen;

    #region Screens
    /// <summary>
    /// Menu asset
    /// </summary>
    public GameObject MenuScreen;

    /// <summary>
    /// Video iplayer screen
    /// </summary>
    public GameObject VideoScreen;

    /// <summary>
    /// Collections view screen
    /// </summary>
    public GameObject CollectionsScreen;

    /// <summary>
    /// Settings view screen
    /// </summary>
    public GameObject SettingsScreen;

    /// <summary>
    /// VR Player plane material without background
    /// </summary>
    public Material VideoMatNone;

    /// <summary>
    /// VR Player plane material with 180 degree plane background
    /// </summary>
    public Material VideoMatSide;

    /// <summary>
    /// VR Player plane material with 360 degree background
    /// </summary>
    public Material VideoMatOver;

    /// <summary>
    /// Video details screen
    /// </summary>
    public GameObject DetailsScreen;
    #endregion Screens

    #region VIDEO_LIST
    /// <summary>
    /// Video list container
    /// </summary>
    public GameObject content;

    /// <summary>
    /// Collection list container
    /// </summary>
    public GameObject collectionContent;

    /// <summary>
    /// Featured video container
    /// </summary>
    public GameObject featuredVideoContainer;

    /// <summary>
    /// Details screen container
    /// </summary>
    public GameObject detailsTabContainer;

    /// <summary>
    /// Container list title container
    /// </summary>
    public GameObject listTitleContainer;

    /// <summary>
    /// Right buttons to skip on next video
    /// </summary>
    public Button NextVideoButton;

    /// <summary>
    /// Left buttons to go back on previous video
    /// </summary>
    public Button PrevVideoButton;
    /// <summary>
    /// Hold the lambdas last attached to the next and previous buttons in OpenDetails. Each call
    /// removes all listeners first, so only the pair for the current video stays wired.
    /// </summary>
    private UnityEngine.Events.UnityAction buttonCallback;
    private UnityEngine.Events.UnityAction backButtonCallback;

    /// <summary>
    /// Details screen scroll interaction logic
    /// </summary>
    public ScrollingInteraction DetailsScrollingInteraction;

    /// <summary>
    /// Catalog list screen scroll interaction logic
    /// </summary>
    public ScrollingInteraction ListScrollinginteraction;

    /// <summary>
    /// Emptied at the start of every UpdateListData call.
    /// </summary>
    private List<GameObject> objectsList = new List<GameObject>();
    #endregion

    #region Controllers
    /// <summary>
    /// Left controller asset
    /// </summary>
    public GameObject LeftController;

    /// <summary>
    /// Right controller asset
    /// </summary>
    public GameObject RightController;
    #endregion Controllers

    #region LOGIN_VIEW
    /// <summary>
    /// Code field for quick api access
    /// </summary>
    public Text codeField;
    #endregion

    #region IMAGES
    /// <summary>
    /// Default 'No Image' asset
    /// </summary>
    public Sprite noImage;

    /// <summary>
    /// Details view image container
    /// </summary>
    public List<Image> detailsImagesList = new List<Image>();
    #endregion IMAGES

    /// <summary>
    /// Video sorting enumerator
    /// </summary>
    public enum videoSort
    {
        /// <summary>
        /// ChangeSort casts an int to this enum, so UI callers pass 0 to 5. In the request URL
        /// sortCurrent is concatenated by name, for example NAME_DESC rather than 3. An int outside
        /// 0 to 5 still casts, and it then prints as its number.
        /// </summary>
        DATE = 0,
        DATE_DESC = 1,
        NAME = 2,
        NAME_DESC = 3,
        PRICE = 4,
        PRICE_DESC = 5,
    };

    /// <summary>
    /// Method called on Awake event
    /// </summary>
    private void Awake()
    {
        // Application initalize
        LoginScreen.SetActive(false);

        // The first instance claims the static slot. A second controller, for example from a
        // reloaded scene, removes its own GameObject.
        if (instance == null)
            instance = this;
        else
            Destroy(gameObject);

        // Keeps the controller and its child objects across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Trigger buttons checkup call
    /// </summary>
    void Update()
    {
        // Polled every frame. While either index trigger is held, TryToCallMenu runs on each
        // frame, but it acts only while a video is playing and not paused, so a held trigger
        // pauses just once.
        if (OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger) || OVRInput.Get(OVRInput.Button.SecondaryIndexTrigger))
            TryToCallMenu();
    }

    /// <summary>
    /// Try to call in-palyer menu
    /// </summary>
    private void TryToCallMenu()
    {
        // Both flags are read from the VideoControl on VideoScreen, so a paused or stopped video
        // ignores the trigger.
        if (!VideoScreen.GetComponent<VideoControl>().videoOnPause && VideoScreen.GetComponent<VideoControl>().videoIsPlaying)
        {
            VideoScreen.GetComponent<VideoControl>().PauseVideo();
            // Passing false restores the OVR object's scale to one, so the menu layer can be used
            // over the paused video.
            DisableTracking(false);
        }
    }

    /// <summary>
    /// Switch in-player available tabs
    /// </summary>
    /// <param name="menu">Tab identifier</param>
    public async void menuControll(int menu)
    {
        #region ELEMENTS_CONTROLLER
        // menu serves both as an index into menuButtons and as the catalog type sent as &type=.
        // Indexes 4 and 5 are the collections and settings buttons, which ShowCollections and
        // OpenSettings highlight.
        MenuScreen.SetActive(true);
        DetailsScreen.SetActive(false);
        CollectionsScreen.SetActive(false);
        SettingsScreen.SetActive(false);
        // Every button is reset to white text with its marker hidden before the chosen one is
        // highlighted, so exactly one tab looks selected.
        foreach (GameObject menuButton in menuButtons)
        {
            menuButton.transform.Find("Image").gameObject.SetActive(false);
            menuButton.transform.Find("Text").GetComponent<Text>().color = new Color(255f, 255f, 255f);
        }
        menuButtons[menu].transform.Find("Text").GetComponent<Text>().color = Color.gray;
        menuButtons[menu].transform.Find("Image").gameObject.SetActive(true);
        #endregion 

        #region VALUE_CONTROLLER
        // Choosing a tab leaves collection mode, so UpdateListData requests video_list with this
        // type. Only tab 0 allows a featured video.
        catalogType = menu;
        isCollection = false;
        shouldShowFeaturedVideo = catalogType == 0;
        #endregion

        // Awaited so that the list refresh follows the screen switch. The menu stays visible while
        // the preloader runs.
        await UpdateListData(); // Update list of videos
    }

    /// <summary>
    /// Switch to collections tab
    /// </summary>
    public async void ShowCollections()
    {
        #region ELEMENTS_CONTROLLER
        // Only the collections screen stays visible. The menu list underneath is not rebuilt here.
        MenuScreen.SetActive(false);
        DetailsScreen.SetActive(false);
        SettingsScreen.SetActive(false);
        CollectionsScreen.SetActive(true);

        foreach (GameObject menuButton in menuButtons)
        {
            menuButton.transform.Find("Image").gameObject.SetActive(false);
            menuButton.transform.Find("Text").GetComponent<Text>().color = new Color(255f, 255f, 255f);
        }
        // Button 4 is the collections tab in the menuButtons array.
        menuButtons[4].transform.Find("Text").GetComponent<Text>().color = Color.gray;
        menuButtons[4].transform.Find("Image").gameObject.SetActive(true);
        #endregion

        #region VALUE_CONTROLLER
        shouldShowFeaturedVideo = false;
        #endregion

        // Shown for the whole fetch and hidden at the end, on every path, including when offline.
        preloader.SetActive(true);

        #region UPDATE_COLLECTION_LIST
        {
            // Old collection rows are removed before the request. Destroy takes effect at the end
            // of the frame, not immediately.
            foreach (Transform child in collectionContent.transform)
                Destroy(child.gameObject);

            // With no network the grid stays empty, and the layout and preloader are still reset
            // below.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                UnityWebRequest www;
                // The API key travels in the query string of a plain GET.
                www = new UnityWebRequest(urlApi + "get_collections?token=" + ApiKey.GetApiKey(), "GET");
                www.downloadHandler = new DownloadHandlerBuffer();
                www.SetRequestHeader("Content-Type", "application/json");
                www.SetRequestHeader("Accept", "application/json");
                await www.SendWebRequest(); // Await response
                if (!www.isNetworkError)
                    if (www.responseCode == 200)
                    {
                        // Collection parse and list generation block
                        CollectionsObject collectionsObject = JsonUtility.FromJson<CollectionsObject>("{\"collections\":" + www.downloadHandler.text + "}");
                        GameObject rowObject = null;
                        // i counts the tiles placed in the current row.
                        int i = 0;

                        foreach (CollectionObject collection in collectionsObject.collections) // Video list generation and management
                        {
                            // A new row is created whenever i is back at 0, which holds for the
                            // first collection and after every fourth.
                            if (i == 0)
                                rowObject = Instantiate(row, collectionContent.transform);

                            // Tiles are only added once a row exists.
                            if (rowObject)
                            {
                                GameObject newObject = Instantiate(collectionItem, rowObject.transform);

                                newObject.transform.Find("Title").GetComponent<Text>().text = collection.title;
                                newObject.transform.Find("Total").GetComponent<Text>().text = string.Format("{0} Videos", collection.video_count);

                                newObject.GetComponent<Button>().onClick.RemoveAllListeners();
                                // Each loop pass has its own collection variable, so every button
                                // opens its own collection, not the last one.
                                newObject.GetComponent<Button>().onClick.AddListener(() => OpenCollection(collection));

                                i += 1;

                                // Wraps at four, so each row holds up to four tiles. For example,
                                // 9 collections give rows of 4, 4 and 1.
                                if (i == 4)
                                    i = 0;
                            }
                        }
                    }
            }
            // The value is changed to 1 and back to 0 within one call. Each change marks the
            // layout for rebuild, so the grid height is recalculated for the new rows.
            collectionContent.GetComponent<LayoutElement>().flexibleHeight = 1;
            collectionContent.GetComponent<LayoutElement>().flexibleHeight = 0;
            preloader.SetActive(false);
        }
        #endregion UPDATE_COLLECTION_LIST
    }

    /// <summary>
    /// Open videos list of the selected collection
    /// </summary>
    /// <param name="collection">Collection item data</param>
    public async void OpenCollection(CollectionObject collection)
    {
        #region VALUE_CONTROLLER
        // The collection id and object are stored so that UpdateListData requests
        // get_collection_videos and shows the collection title above the grid.
        isCollection = true;
        collectionId = collection.id;
        shouldShowFeaturedVideo = false;
        selectedCollection = collection;
        #endregion

        #region ELEMENTS_CONTROLLER
        // The menu screen is reused to list the collection's videos. The highlighted tab is left
        // as it was.
        LoginScreen.SetActive(false);
        DetailsScreen.SetActive(false);
        MenuScreen.SetActive(true);
        CollectionsScreen.SetActive(false);
        SettingsScreen.SetActive(false);
        #endregion

        // Uses the current sortCurrent, so a sort chosen earlier also applies inside the
        // collection.
        await UpdateListData(); // Update list of videos
    }

    /// <summary>
    /// Switch to settings tab
    /// </summary>
    public void OpenSettings()
    {
        #region ELEMENTS_CONTROLLER
        // Switches screens only. Settings loads no data, and the catalog list is left in place
        // underneath.
        MenuScreen.SetActive(false);
        DetailsScreen.SetActive(false);
        CollectionsScreen.SetActive(false);
        SettingsScreen.SetActive(true);

        foreach (GameObject menuButton in menuButtons)
        {
            menuButton.transform.Find("Image").gameObject.SetActive(false);
            menuButton.transform.Find("Text").GetComponent<Text>().color = new Color(255f, 255f, 255f);
        }
        // Button 5 is the settings tab in menuButtons.
        menuButtons[5].transform.Find("Text").GetComponent<Text>().color = Color.gray;
        menuButtons[5].transform.Find("Image").gameObject.SetActive(true);
        #endregion
    }

    /// <summary>
    /// Switch to next video
    /// </summary>
    /// <param name="_id">Video ID</param>
    public void ClickNextVideo(int _id)
    {
        // Wraps around: from the last video it opens the first. With 3 videos, index 2 is not
        // below 2, so videos[0] opens. An id that is not found gives -1, which also opens
        // videos[0].
        int index = Array.FindIndex(lastData.videos, t => t.id == _id);
        OpenDetails(index < lastData.videos.Length - 1 ? lastData.videos[index + 1].id : lastData.videos[0].id);
    }

    /// <summary>
    /// Switch to previous video
    /// </summary>
    /// <param name="_id">Video ID</param>
    public void ClickPrevVideo(int _id)
    {
        int index = Array.FindIndex(lastData.videos, t => t.id == _id);
        // Wraps the other way: from index 0 it opens the last video in lastData.
        OpenDetails(index != 0 ? lastData.videos[index - 1].id : lastData.videos[lastData.videos.Length - 1].id);
    }

    /// <summary>
    /// Go to app menu from video player screen
    /// </summary>
    public async void ReturnMenu()
    {
        #region ELEMENTS_CONTROLLER
        // Playback stops before the menu returns, and the arrows and background hidden by
        // OpenVideoAsync are shown again.
        VideoScreen.GetComponent<VideoControl>().StopVideo();
        Arrows.SetActive(true);
        Background.SetActive(true);

        // Restores the OVR object to full scale.
        DisableTracking(false);

        VideoScreen.SetActive(false);
        MenuScreen.SetActive(true);
        DetailsScreen.SetActive(false);
        CollectionsScreen.SetActive(false);
        SettingsScreen.SetActive(false);

        foreach (GameObject menuButton in menuButtons)
        {
            menuButton.transform.Find("Image").gameObject.SetActive(false);
            menuButton.transform.Find("Text").GetComponent<Text>().color = new Color(255f, 255f, 255f);
        }
        // Highlights the last chosen tab from catalogType. isCollection is not reset, so after a
        // collection was open the refresh below reloads that collection, not the tab.
        menuButtons[catalogType].transform.Find("Text").GetComponent<Text>().color = Color.gray;
        menuButtons[catalogType].transform.Find("Image").gameObject.SetActive(true);
        #endregion

        // Rebuilds the grid, since lastData and the tiles may have changed while the player was
        // open.
        await UpdateListData();
    }

    public void Start()
    {
        // Runs after Awake. A stored key is checked with the server first, and without one pairing
        // starts at once.
        if (ApiKey.IssetApiKey()) // If user already authentificated
            InitLoginCheckAsync(); // Check api and load menu
        else // else
            InitLogin(); // Show "Login with code"
    }

    /// <summary>
    /// Init login with code method
    /// </summary>
    private async void InitLogin()
    {
        #region GUEST_SCREEN
        // Shows the screen with the pairing code.
        LoginScreen.SetActive(true);
        #endregion GUEST_SCREEN

        #region CODE_SCREEN
        // A new code is generated on each call, including after logout or a refused key.
        code = CodeGenerate.GetCode(); // Key generation

        // The code is displayed so that it can be entered elsewhere for this device.
        codeField.text = code; // Code assign to screen
        // Only registers the code. The key is not fetched here: InitToken must be called later to
        // ask for it.
        await GetToken(); // Code registration
        #endregion
    }

    /// <summary>
    /// Key check public fabric 
    /// </summary>
    public async void InitToken()
    {
        // As async void, it can be bound to a button or UnityEvent, but the caller cannot await
        // the result.
        await CheckAcess();
    }

    /// <summary>
    /// Generated key registration method
    /// </summary>
    private async Task GetToken()
    {
        UnityWebRequest www; // API Request

        WWWForm form = new WWWForm();
        // Uses the code set by InitLogin, so InitLogin must run first.
        form.AddField("code", code); // POST code over API call
        // The device identifier ties the code to this headset, and CheckAcess sends the same pair
        // back.
        form.AddField("serial_number", SystemInfo.deviceUniqueIdentifier); // POST device identifier over API call
        www = UnityWebRequest.Post(urlApi + "auth_devices/store", form);
        await www.SendWebRequest();

        // A failure is only printed, and the code on screen stays unregistered until InitLogin
        // runs again.
        if (www.isNetworkError || www.isHttpError) // Print API call error
            print(www.error);
    }

    /// <summary>
    /// Key access check public fabric
    /// </summary>
    private async Task CheckAcess()
    {
        UnityWebRequest www; // API Request

        WWWForm form = new WWWForm();
        form.AddField("code", code); // POST code over API call
        form.AddField("serial_number", SystemInfo.deviceUniqueIdentifier); // POST device identifier over API call
        // Sends the same code and device identifier that GetToken registered.
        www = UnityWebRequest.Post(urlApi + "auth_devices/get_api_key", form);
        await www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError) // Print API call error
            print(www.error);
        else
        {
            // The response is treated as a JSON array, and the first element's api_key is read.
            // ToString gives the JSON form with quotes, which are stripped before the key is
            // stored.
            if (JSON.Parse(www.downloadHandler.text)[0]["api_key"]) // Save API key
                ApiKey.SetApiKey(JSON.Parse(www.downloadHandler.text)[0]["api_key"].ToString().Replace("\"", String.Empty));

            // Moves on only if a key is now stored. Otherwise the login screen stays up, and
            // InitToken can be called again.
            if (ApiKey.IssetApiKey())
                InitMenu(); // If API key is assigned - init menu
        }
    }

    /// <summary>
    /// API key access check internal fabric
    /// </summary>
    private async Task CheckApiKeyAsync()
    {
        UnityWebRequest www; // API Request

        WWWForm form = new WWWForm();
        // Posts the stored key itself, not a pairing code.
        form.AddField("api_key", ApiKey.GetApiKey()); // POST API key over API call
        www = UnityWebRequest.Post(urlApi + "auth_devices/check_api_key", form);
        await www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError) // If request failed - InitLogin()
        {
            // A key the server refuses is discarded; after a network or server failure it is kept
            // for the next start. Either way pairing restarts with a new code.
            if (www.isHttpError && www.responseCode < 500)
                ApiKey.DeleteApiKey();
            InitLogin();
        }
        else
            InitMenu(); // InitMenu()
    }

    /// <summary>
    /// async void wrapper, so that Start can begin the check without awaiting it.
    /// </summary>
    private async void InitLoginCheckAsync()
    {
        await CheckApiKeyAsync();
    }

    /// <summary>
    /// Init main application interface
    /// </summary>
    private async void InitMenu()
    {
        // Runs first. Besides cleaning files, it sets lastData to the type 3 list, which the
        // catalog request below then replaces.
        await UpdateLocalStorage(); // Clean up locally stored videos

        #region ELEMENTS_CONTROLLER
        LoginScreen.SetActive(false);
        DetailsScreen.SetActive(false);
        MenuScreen.SetActive(true);
        CollectionsScreen.SetActive(false);
        SettingsScreen.SetActive(false);
        #endregion

        // The first catalog load may show a featured video.
        shouldShowFeaturedVideo = true;
        await UpdateListData(); // Update list of videos
    }

    /// <summary>
    /// Change catalog videos sort type
    /// </summary>
    /// <param name="type">Sort type int enumerator</param>
    public async void ChangeSort(int type)
    {
        #region VALUE_CONTROLLER
        // Collection and tab state stay as they were, so the same list reloads in the new order.
        sortCurrent = (videoSort)type;
        #endregion

        await UpdateListData();
    }

    /// <summary>
    /// Catalog List generator show catalog videos API call
    /// </summary>
    async private Task UpdateListData()
    {
        // A later call takes the list over: this one stops at its next await, so that only the
        // latest list fills the grid.
        int listRequest = ++listRequests;
        // Any early return below leaves the preloader on, and the newer call that caused the
        // return hides it when it ends.
        preloader.SetActive(true);

        #region GENERATE_LIST_CONTENT
        {
            #region STACK_CLEANUP
            // Runs before any request, so offline or failed loads still clear the previous list.
            objectsList.Clear(); // Clean game object stack

            foreach (Transform child in content.transform)
            {
                // Only images with a ReplacableImage component have their sprite texture
                // destroyed, which frees textures that setImage created at runtime. Destroying the
                // GameObject does not release those.
                foreach (Image img in child.GetComponentsInChildren<Image>(true))
                    if (img.sprite.texture && img.gameObject.GetComponent<ReplacableImage>())
                        Destroy(img.sprite.texture);

                Destroy(child.gameObject); // Clean references
            }
            #endregion

            #region CLEANUP_FEATURED_OBJECT
            // The featured tile is cleared the same way, since it is rebuilt from this response.
            foreach (Transform child in featuredVideoContainer.transform)
            {
                foreach (Image img in child.GetComponentsInChildren<Image>(true))
                    if (img.sprite.texture && img.gameObject.GetComponent<ReplacableImage>())
                        Destroy(img.sprite.texture);

                Destroy(child.gameObject); // Clean references
            }
            #endregion

            #region CLEANUP_LIST_TITLE
            // Removes the collection title header, which is recreated only in collection mode.
            foreach (Transform child in listTitleContainer.transform)
            {
                Destroy(child.gameObject); // Clean references
            }
            #endregion

            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                UnityWebRequest www;
                // Collection mode sends collection_id, and tab mode sends catalogType as type.
                // Both add sortCurrent by name.
                if (isCollection)
                    www = new UnityWebRequest(urlApi + "get_collection_videos?token=" + ApiKey.GetApiKey() + "&collection_id=" + collectionId + "&sort=" + sortCurrent, "GET");
                else
                    www = new UnityWebRequest(urlApi + "video_list?token=" + ApiKey.GetApiKey() + "&type=" + catalogType + "&sort=" + sortCurrent, "GET");

                www.downloadHandler = new DownloadHandlerBuffer();
                www.SetRequestHeader("Content-Type", "application/json");
                www.SetRequestHeader("Accept", "application/json");
                await www.SendWebRequest(); // Await response
                if (listRequest != listRequests)
                    return;
                // Network errors and non-200 codes leave the list empty, and lastData keeps its
                // previous value.
                if (!www.isNetworkError)
                    if (www.responseCode == 200)
                    {
                        #region LOCAL_DATA_STORAGE
                        // Replaces lastData, so next and previous navigation and the details index
                        // work over the list now shown, featured video included.
                        lastData = JsonUtility.FromJson<VideosObject>("{\"videos\":" + www.downloadHandler.text + "}"); // Unpack response json
                        #endregion

                        #region LIST_GENERATOR
                        {
                            // Position within the current row of four.
                            int j = 0;
                            // Set to the first instantiated row, since j starts at 0.
                            GameObject rowObject = null;
                            // Stays null unless a featured video is found while the flag is set.
                            VideoObject featuredVideo = null;

                            List<VideoObject> videosArray = new List<VideoObject>();

                            foreach (VideoObject video in lastData.videos) // Video list generation and management
                            {
                                // Only the first featured video is taken, and the flag is then
                                // cleared. After ChangeSort on tab 0 the flag is already false, so
                                // the featured video lands in the grid instead.
                                if (video.isFeatured && shouldShowFeaturedVideo)
                                {
                                    featuredVideo = video;
                                    shouldShowFeaturedVideo = false;
                                }
                                else
                                {
                                    videosArray.Add(video);
                                }
                            }

                            // With no ordinary videos nothing is built, so a response holding only
                            // the featured video shows an empty grid.
                            if (videosArray.Count > 0)
                            {
                                // A featured video replaces the collection title. Both containers
                                // are toggled so that only one is shown.
                                if (featuredVideo != null)
                                {
                                    featuredVideoContainer.SetActive(true);
                                    listTitleContainer.SetActive(false);

                                    // main_tab must have Title, Artist, Description, ButtonDetails
                                    // and Image children, because Find is used without null
                                    // checks.
                                    GameObject newObject = Instantiate(main_tab, featuredVideoContainer.transform);
                                    newObject.transform.Find("Title").GetComponent<Text>().text = featuredVideo.title;
                                    newObject.transform.Find("Artist").GetComponent<Text>().text = featuredVideo.artist_first_name + " " + featuredVideo.artist_second_name;
                                    newObject.transform.Find("Description").GetComponent<Text>().text = featuredVideo.description;

                                    newObject.transform.Find("ButtonDetails").GetComponent<Button>().onClick.RemoveAllListeners();
                                    // Clicks that land during a scroll are ignored, so dragging
                                    // the list does not open details.
                                    newObject.transform.Find("ButtonDetails").GetComponent<Button>().onClick.AddListener(() =>
                                    {
                                        if (!_isUserScrolling)
                                            OpenDetails(featuredVideo.id);
                                    });

                                    // photos holds a list encoded as a string, and its first entry
                                    // becomes the preview.
                                    if (featuredVideo.photos != "") // Get photo preview and assign it 
                                        await setImage(clearString(featuredVideo.photos)[0], newObject.transform.Find("Image").GetComponent<Image>(), false);
                                    else
                                        newObject.transform.Find("Image").GetComponent<Image>().sprite = noImage;
                                    // The image load awaited above may outlast a newer refresh, so
                                    // building stops here if it does.
                                    if (listRequest != listRequests)
                                        return;
                                }
                                else
                                {
                                    // In collection mode with no featured video, a title header
                                    // shows the chosen collection's name.
                                    if (isCollection && selectedCollection != null)
                                    {
                                        featuredVideoContainer.SetActive(false);
                                        listTitleContainer.SetActive(true);

                                        GameObject listTitleObj = Instantiate(listTitleObject, listTitleContainer.transform);
                                        listTitleObj.transform.Find("Title").GetComponent<Text>().text = selectedCollection.title;
                                    }
                                    else
                                    {
                                        // Plain tab lists without a featured video show neither
                                        // header.
                                        featuredVideoContainer.SetActive(false);
                                        listTitleContainer.SetActive(false);
                                    }
                                }

                                foreach (VideoObject video in videosArray)
                                {
                                    // Starts a new row for the first video and after every fourth.
                                    if (j == 0)
                                        rowObject = Instantiate(row, content.transform);

                                    if (rowObject)
                                    {
                                        // item must have Text, Artist and Image children and a
                                        // Button on its root.
                                        GameObject newObject = Instantiate(item, rowObject.transform);

                                        newObject.transform.Find("Text").GetComponent<Text>().text = video.title;
                                        newObject.transform.Find("Artist").GetComponent<Text>().text = video.artist_first_name + " " + video.artist_second_name;

                                        newObject.GetComponent<Button>().onClick.RemoveAllListeners();
                                        // The closure captures this loop pass's video, so each
                                        // tile opens its own details.
                                        newObject.GetComponent<Button>().onClick.AddListener(() =>
                                        {
                                            if (!_isUserScrolling)
                                                OpenDetails(video.id);
                                        });

                                        // Each preview load is awaited in turn, so tiles fill in
                                        // one by one.
                                        if (video.photos != "") // Get photo preview and assign it 
                                            await setImage(clearString(video.photos)[0], newObject.transform.Find("Image").GetComponent<Image>(), false);
                                        else
                                            newObject.transform.Find("Image").GetComponent<Image>().sprite = noImage;
                                        // Checked after each await, so a newer refresh stops this
                                        // one partway through the grid.
                                        if (listRequest != listRequests)
                                            return;

                                        j++;
                                        // Example: 6 videos give a row of 4 and a row of 2.
                                        if (j == 4)
                                            j = 0;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
            }
            // Same height nudge as in ShowCollections, so the scroll area fits the new rows.
            content.GetComponent<LayoutElement>().flexibleHeight = 1;
            content.GetComponent<LayoutElement>().flexibleHeight = 0;
            // Reached only by the latest call, or when offline or on a failed response.
            preloader.SetActive(false);
        }
        #endregion
    }

    /// <summary>
    /// Watcher track on view api call
    /// </summary>
    /// <param name="videoId">Video catalog identifier</param>
    IEnumerator TrackVideoView(int videoId)
    {
        // Started as a coroutine by OpenVideoAsync, so playback does not wait for it. The result
        // is only logged.
        WWWForm form = new WWWForm();
        form.AddField("token", ApiKey.GetApiKey());
        form.AddField("video_id", videoId);

        using (UnityWebRequest www = UnityWebRequest.Post(urlApi + "track_video_view", form))
        {
            yield return www.SendWebRequest();
            
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Form upload complete!");
            }
        }
    }

    /// <summary>
    /// Details screen video container generate logic
    /// </summary>
    /// <param name="id">Video catalog item identifier</param>
    async void OpenDetails(int id)
    {
        #region IN_DETAILS_SCREEN_INITIALIZE
        // Switches screens at once, before the request, so the previous list is hidden while
        // details load.
        MenuScreen.SetActive(false);
        DetailsScreen.SetActive(true);
        CollectionsScreen.SetActive(false);
        SettingsScreen.SetActive(false);

        preloader.SetActive(true);
        // All four action controls are hidden until the purchase state from the response decides
        // which to show.
        playVideoButton.SetActive(false);
        addAndPlayButton.SetActive(false);
        removeFromLibraryButton.SetActive(false);
        RentInfo.SetActive(false);

        #region STACK_CLEANUP
        // Gallery thumbnails are reset: their textures are destroyed, and each slot gets noImage,
        // is hidden and loses its listener, so no image from the previous video remains.
        foreach (Image img in detailsImagesList)
        {
            if (img.sprite.texture)
                Destroy(img.sprite.texture);

            img.sprite = noImage;
            img.gameObject.SetActive(false);
            img.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        }
        #endregion
        #endregion

        UnityWebRequest www;
        // The video is fetched by id. The list entry in lastData is not used for the details.
        www = new UnityWebRequest(urlApi + "get_video?token=" + ApiKey.GetApiKey() + "&id=" + id, "GET");
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");
        www.SetRequestHeader("Accept", "application/json");
        await www.SendWebRequest(); // Await response

        // The single-video response is parsed as a list and only its first element is used. A
        // failed request or an empty list gives no video, so the menu is shown again.
        VideosObject response = www.isNetworkError || www.responseCode != 200 ? null : JsonUtility.FromJson<VideosObject>("{\"videos\":" + www.downloadHandler.text + "}");
        // The preloader is hidden on this path as well, so a failed load does not leave the
        // spinner up.
        if (response == null || response.videos.Length == 0)
        {
            MenuScreen.SetActive(true);
            DetailsScreen.SetActive(false);
            preloader.SetActive(false);
            return;
        }
        VideoObject data = response.videos[0];

        #region DETAILS_TITLES_ASSIGNMENT
        // The credits block is shown by default and hidden just below when the text is empty.
        detailsTabContainer.transform.Find("Right/Credits").gameObject.SetActive(true);
        detailsTabContainer.transform.Find("Right/Credits Title").gameObject.SetActive(true);

        detailsTabContainer.transform.Find("Right/Title").GetComponent<Text>().text = data.title;
        detailsTabContainer.transform.Find("Right/Description").GetComponent<Text>().text = data.description;
        detailsTabContainer.transform.Find("Right/Author").GetComponent<Text>().text = "Artist: " + data.artist_first_name + " " + data.artist_second_name;
        detailsTabContainer.transform.Find("Right/Credits").GetComponent<Text>().text = data.credits;

        if (data.credits.Length == 0)
        {
            detailsTabContainer.transform.Find("Right/Credits").gameObject.SetActive(false);
            detailsTabContainer.transform.Find("Right/Credits Title").gameObject.SetActive(false);
        }
        #endregion

        #region DETAILS_BUTTONS_ASSIGNMENT
        // Statuses 1 and 2 always show Play and hide the rent notice. Remove is hidden only for
        // user_type 3 without unlock on a type 1 video.
        if (data.purchase_status == "1" || data.purchase_status == "2")
        {
            playVideoButton.SetActive(true);
            addAndPlayButton.SetActive(false);
            RentInfo.SetActive(false);
            if (data.user_type == 3 && !data.isUnlocked && data.type == 1)
            {
                removeFromLibraryButton.SetActive(false);
            }
            else
                removeFromLibraryButton.SetActive(true);
        }
        else if (data.purchase_status == "4" && data.type == 1)
        {
            if (data.user_type == 3 && !data.isUnlocked)
            {
                playVideoButton.SetActive(false);
                addAndPlayButton.SetActive(false);
                removeFromLibraryButton.SetActive(true);
                RentInfo.SetActive(true);
            }
            else
            {
                playVideoButton.SetActive(true);
                addAndPlayButton.SetActive(false);
                removeFromLibraryButton.SetActive(true);
                RentInfo.SetActive(false);
            }
        }
        else if (data.purchase_status == "4" && data.type == 2)
        {
            playVideoButton.SetActive(true);
            addAndPlayButton.SetActive(false);
            removeFromLibraryButton.SetActive(true);
            RentInfo.SetActive(false);
        }
        else if (data.type == 1)
        {
            if (data.user_type == 3 && !data.isUnlocked)
            {
                playVideoButton.SetActive(false);
                addAndPlayButton.SetActive(false);
                removeFromLibraryButton.SetActive(false);
                RentInfo.SetActive(true);
            }
            else
            {
                playVideoButton.SetActive(false);
                addAndPlayButton.SetActive(true);
                removeFromLibraryButton.SetActive(false);
                RentInfo.SetActive(false);
            }
        }
        else if (data.type == 2)
        {
            playVideoButton.SetActive(false);
            addAndPlayButton.SetActive(true);
            removeFromLibraryButton.SetActive(false);
            RentInfo.SetActive(false);
        }
            

        // Listeners are replaced on every open, so each button acts on the video now displayed.
        addAndPlayButton.GetComponent<Button>().onClick.RemoveAllListeners();
        addAndPlayButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            AddAndPlayAsync(data.id.ToString());
        });

        removeFromLibraryButton.GetComponent<Button>().onClick.RemoveAllListeners();
        removeFromLibraryButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            RemoveVideoFromLibrary(data.id.ToString());
        });

        playVideoButton.GetComponent<Button>().onClick.RemoveAllListeners();
        playVideoButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Passes the high-quality flag and both formats as strings to OpenVideoAsync, which
            // forwards them to VideoControl.InitVideo.
            OpenVideoAsync(data.id.ToString(), data.hq, data.video_format.ToString(), data.video_format_hq.ToString());
        });
        #endregion

        #region NEXT_PREV_BUTTONS
        // Finds the video's place in the last list loaded. With a non-empty list, an id that is
        // not found gives -1, which hides Previous and shows Next.
        int index = Array.FindIndex(lastData.videos, t => t.id == data.id);
        // Buttons are hidden at the ends of the list, although ClickNextVideo and ClickPrevVideo
        // would wrap.
        PrevVideoButton.gameObject.SetActive(index > 0); 
        NextVideoButton.gameObject.SetActive(index < lastData.videos.Length - 1);
        #endregion

        #region DETAIL_PHOTO
        if (data.photos != "")
        {
            // The first photo goes into the large view on the left.
            await setImage(clearString(data.photos)[0], detailsTabContainer.transform.Find("Left/Image").GetComponent<Image>(), false);

            int i = 0;

            // All photos, the first one included, also fill the gallery slots in order.
            string[] images = clearString(data.photos);

            foreach (string img in images)
            {
                // details set to true makes a click on the thumbnail copy its sprite into the
                // large view.
                await setImage(img, detailsImagesList[i], true);
                detailsImagesList[i].gameObject.SetActive(true);
                i += 1;
            }
        }
        else
        {
            // A video without photos shows noImage in the large view, and the gallery stays
            // hidden.
            detailsTabContainer.transform.Find("Left/Image").GetComponent<Image>().sprite = noImage;
        }
        #endregion

        #region BUTTONS_ASSIGN_NEXT_PREV
        // Wired after the images load, so the callbacks use this video's id.
        NextVideoButton.onClick.RemoveAllListeners();
        buttonCallback = () => ClickNextVideo(data.id);
        NextVideoButton.onClick.AddListener(buttonCallback);
        PrevVideoButton.onClick.RemoveAllListeners();
        backButtonCallback = () => ClickPrevVideo(data.id);
        PrevVideoButton.onClick.AddListener(backButtonCallback);
        #endregion

        #region CONTENT_SIZE_FITTER_UPDATE
        // Each fitter is disabled, then re-enabled after a short delay, from the Right column out
        // to the container's parent, so every level resizes after the one inside it.
        detailsTabContainer.transform.Find("Right").GetComponent<ContentSizeFitter>().enabled = false;
        // The delay resumes on Unity's main thread, so the fitter is re-enabled on a later frame.
        await Task.Delay(1);
        detailsTabContainer.transform.Find("Right").GetComponent<ContentSizeFitter>().enabled = true;

        detailsTabContainer.GetComponent<ContentSizeFitter>().enabled = false;
        await Task.Delay(1);
        detailsTabContainer.GetComponent<ContentSizeFitter>().enabled = true;

        detailsTabContainer.transform.parent.GetComponent<ContentSizeFitter>().enabled = false;
        await Task.Delay(1);
        detailsTabContainer.transform.parent.GetComponent<ContentSizeFitter>().enabled = true;
        #endregion

        // Hidden only after the layout pass, so the details appear already sized.
        preloader.SetActive(false);
    }

    /// <summary>
    /// Update video viewer status API call
    /// </summary>
    /// <param name="id">Video catalog item identifier</param>
    async Task UpdateVideoStatus(string id)
    {
        // Offline, nothing is sent, and OpenVideoAsync goes on to start the video.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            UnityWebRequest www;
            // Sends type 0 for the given id through a GET.
            www = new UnityWebRequest(urlApi + "change_video_status?token=" + ApiKey.GetApiKey() + "&type=0&id=" + id, "GET");
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");
            www.SetRequestHeader("Accept", "application/json");
            await www.SendWebRequest(); // Await response
            // Callers continue whatever the response.
            if (!www.isNetworkError)
                if (www.responseCode != 200)
                    return;
        }
    }

    /// <summary>
    /// Add video to library API call
    /// </summary>
    /// <param name="id">Video catalog item identifier</param>
    async void AddAndPlayAsync(string id)
    {
        // async void wrapper, so that a button listener can start the task.
        await AddAndPlayTask(id);
    }

    async Task AddAndPlayTask(string id)
    {
        UnityWebRequest www;

        WWWForm form = new WWWForm();
        form.AddField("token", ApiKey.GetApiKey());
        // The video id is part of the path, and the token goes in the form body.
        www = UnityWebRequest.Post(urlApi + "add_and_play/" + id, form);
        await www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
            print(www.error);
        else
        {
            // On success the details switch to Play and Remove. Playback itself still needs a Play
            // click, and the rent notice is left as it was.
            playVideoButton.SetActive(true);
            addAndPlayButton.SetActive(false);
            removeFromLibraryButton.SetActive(true);
        }
    }

    /// <summary>
    /// Details video item menu open details tab
    /// </summary>
    /// <param name="imageSet">Video preview image</param>
    public void DetailsChangeImage(Sprite imageSet)
    { 
        // Called from gallery thumbnails. The sprite is shared with the thumbnail, not copied.
        detailsTabContainer.transform.Find("Left/Image").GetComponent<Image>().sprite = imageSet;
    }

    /// <summary>
    /// Downloads a path relative to urlFiles as a texture and makes it the sprite of
    /// imageContainer. When details is true, the image also gets a click handler for the large
    /// view.
    /// </summary>
    async Task setImage(string url, Image imageContainer, bool details = false)
    {
        // The placeholder is sized from the container's current sprite, so the container must
        // already have one.
        Texture2D loadedTexture = new Texture2D((int)imageContainer.sprite.rect.width, (int)imageContainer.sprite.rect.height);
        // fullUrl decodes only %2C and %20, and only for the .gif test below. The request uses
        // urlFiles plus url as given.
        string fullUrl = urlFiles + url;
        fullUrl = fullUrl.Replace("%2C", ",");
        fullUrl = fullUrl.Replace("%20", " ");

        UnityWebRequest www = UnityWebRequestTexture.GetTexture(urlFiles + url);
        await www.SendWebRequest();
        // The placeholder is replaced by the downloaded texture or left unused.
        Destroy(loadedTexture);

        // GIF paths are downloaded but never applied, so noImage or the previous sprite stays. A
        // network error does the same.
        if (!www.isNetworkError && !fullUrl.Contains(".gif"))
        {
            loadedTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;

            Rect rec = new Rect(0, 0, loadedTexture.width, loadedTexture.height);
            // The old runtime texture is destroyed before it is replaced, so repeated loads do not
            // pile up textures.
            if (imageContainer && imageContainer.sprite.texture)
                Destroy(imageContainer.sprite.texture);
            // Builds the sprite from the whole texture, pivot centred, at 16 pixels per unit. A tile
            // destroyed while its image loaded gets none.
            if (imageContainer)
                imageContainer.sprite = Sprite.Create(loadedTexture, rec, new Vector2(0.5f, 0.5f), 16, 0, SpriteMeshType.FullRect);
        }
        // Set to opaque white even when no texture was applied.
        if (imageContainer)
            imageContainer.color = new Color(1f, 1f, 1f, 1f);
        // The handler reads imageContainer.sprite when clicked, so it shows whatever sprite the
        // slot holds at that moment.
        if (details)
        {
            imageContainer.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            imageContainer.gameObject.GetComponent<Button>().onClick.AddListener(() => DetailsChangeImage(imageContainer.sprite));
        }
    }

    /// <summary>
    /// Remove key access internal fabric
    /// </summary>
    /// <param name="id">Video catalog item identifier</param>
    private void RemoveVideoFromLibrary(string id)
    {
        // Runs as a coroutine, so the button handler returns at once.
        StartCoroutine(RemoveVideoFromLibraryCoroutine(id));
    }
    IEnumerator RemoveVideoFromLibraryCoroutine(string id)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", ApiKey.GetApiKey());
        // The id is sent as a string form field, while other endpoints take it in the path or
        // query.
        form.AddField("video_id", id);

        using (UnityWebRequest www = UnityWebRequest.Post(urlApi + "remove_video_from_library", form))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                // Reopens the same video, so the buttons are rebuilt from the server's new
                // purchase state. The id came from an int, so it parses.
                OpenDetails(int.Parse(id));
            }
        }
    }

    /// <summary>
    /// Open video player screen 
    /// </summary>
    /// <param name="id">Video catalog item identifier</param>
    /// <param name="hq">High-quality video available bool indicator</param>
    /// <param name="video_format">Video projection type enumerator</param>
    /// <param name="video_format_hq">High-quality video projection type enumerator</param>
    async void OpenVideoAsync(string id, string hq, string video_format, string video_format_hq)
    {
        // Stops any earlier playback before the player screen is reused.
        VideoScreen.GetComponent<VideoControl>().StopVideo();
        Background.SetActive(false);
        Arrows.SetActive(false);
        DetailsScreen.SetActive(false);
        VideoScreen.SetActive(true);

        // Stored so that CloseVideoAsync can reopen this video's details.
        lastPlayId = int.Parse(id);

        // Awaited, so the status call finishes before InitVideo starts.
        await UpdateVideoStatus(id);
        // VideoControl receives the endpoint that resolves the video URL, not a file address,
        // along with the quality and format values.
        StartCoroutine(VideoScreen.GetComponent<VideoControl>().InitVideo(urlApi + "get_video_url?token=" + ApiKey.GetApiKey() + "&video=" + id, id, hq, video_format, video_format_hq));
        // Runs alongside playback setup, and its result is only logged.
        StartCoroutine(TrackVideoView(lastPlayId));
    }

    /// <summary>
    /// Update locally downloaded videos API call
    /// </summary>
    async Task UpdateLocalStorage()
    {
        // Holds downloaded video files, and the folder is created if it does not exist.
        string path = Application.persistentDataPath + "/.data";

        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            UnityWebRequest www;
            // Requests the type 3 list, the same endpoint as the catalog with a fixed type.
            www = new UnityWebRequest(urlApi + "video_list?token=" + ApiKey.GetApiKey() + "&type=3", "GET");
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");
            www.SetRequestHeader("Accept", "application/json");
            await www.SendWebRequest(); 

            if (!www.isNetworkError)
                if (www.responseCode == 200)
                {
                    #region LOCAL_DATA_STORAGE
                    // Also sets lastData, which later catalog loads replace.
                    lastData = JsonUtility.FromJson<VideosObject>("{\"videos\":" + www.downloadHandler.text + "}"); 
                    #endregion

                    #region PERSISTENT_STORAGE_CLEANER
                    List<string> ids = new List<string>();
                    foreach (VideoObject video in lastData.videos)
                    {
                        ids.Add(video.id.ToString());
                    }

                    // Deletes every file not named {id}.mp4 or {id}_hq.mp4 for a listed video.
                    // With videos 7 and 12, 7.mp4, 7_hq.mp4 and 12.mp4 stay, while 9.mp4 or any
                    // other file is removed. When offline or on failure, nothing is deleted.
                    foreach (string filePath in Directory.GetFiles(path))
                    {
                        bool fileFound = false;

                        foreach (VideoObject video in lastData.videos)
                        {
                            if (video.id.ToString() + ".mp4" == Path.GetFileName(filePath) || video.id.ToString() + "_hq.mp4" == Path.GetFileName(filePath))
                            {
                                fileFound = true;
                            }
                        }

                        if (!fileFound)
                        {
                            File.Delete(filePath);
                        }
                    }
                    #endregion
                }
        }
    }

    /// <summary>
    /// Close video player screen
    /// </summary>
    public void CloseVideoAsync()
    {
        // Like ReturnMenu, but it goes back to the details of the video that just played.
        VideoScreen.GetComponent<VideoControl>().StopVideo();
        Arrows.SetActive(true);
        Background.SetActive(true);
        
        DisableTracking(false);

        VideoScreen.SetActive(false);
        // Not awaited. The details request runs while this method returns.
        OpenDetails(lastPlayId);
        DetailsScreen.SetActive(true);
    }

    /// <summary>
    /// Logout from user account
    /// </summary>
    public void Logout()
    {
        // Runs as a coroutine, so the settings button handler returns at once.
        StartCoroutine(TryLogout());
    }

    /// <summary>
    /// Quit player
    /// </summary>
    public void QuitApplication()
    {
        Application.Quit();
    }
    /// <summary>
    /// Asks the server to remove this device by token and device identifier.
    /// </summary>
    IEnumerator TryLogout()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", ApiKey.GetApiKey());
        form.AddField("device_serial_number", SystemInfo.deviceUniqueIdentifier);

        using (UnityWebRequest www = UnityWebRequest.Post(urlApi + "device_remove", form))
        {
            yield return www.SendWebRequest();

            // On failure the key stays stored, and the user remains signed in.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                // Only after the server accepts is the key deleted and pairing started again with
                // a new code.
                ApiKey.DeleteApiKey();
                SettingsScreen.SetActive(false);
                InitLogin();
            }
        }
    }

    /// <summary>
    /// Turns a JSON-like list string into paths. For example, ["a.jpg","b.jpg"] loses its
    /// backslashes, brackets and quotes to become a.jpg,b.jpg, then splits into two entries. An
    /// input of [] yields one empty string.
    /// </summary>
    private string[] clearString(string data)
    {
        data = data.Replace(@"\", String.Empty);
        data = data.Replace(@"[", String.Empty);
        data = data.Replace(@"]", String.Empty);
        data = data.Replace("\"", String.Empty);

        return data.Split(',');
    }

    /// <summary>
    /// Hide view interactions wall
    /// </summary>
    /// <param name="disable">Disable bool indicator</param>
    public void DisableTracking(bool disable)
    {
        // true shrinks the OVR object to zero scale, and false restores a scale of one. Every call
        // in this class passes false.
        OVR.transform.localScale = disable ? new Vector3(0f, 0f, 0f) : new Vector3(1f, 1f, 1f);
    }

    /// <summary>
    /// Check if any scroll active to avoid click intrusion.
    /// </summary>
    private bool _isUserScrolling
    {
        get
        {
            // Both scroll interactions must be assigned. While either reports scrolling, tile and
            // featured clicks are ignored.
            return DetailsScrollingInteraction.isScrolling || ListScrollinginteraction.isScrolling;
        }
    }

    /// <summary>
    /// Main menu buttons placeholder
    /// </summary>
    public GameObject[] menuButtons;

    /// <summary>
    /// Loader spinner placeholder
    /// </summary>
    public GameObject preloader;

    /// <summary>
    /// Play button placeholder
    /// </summary>
    public GameObject playVideoButton;

    /// <summary>
    /// Rent button placeholder
    /// </summary>
    public GameObject addAndPlayButton;

    /// <summary>
    /// Remove button placeholder
    /// </summary>
    public GameObject removeFromLibraryButton;

    /// <summary>
    /// Mention of rental placeholder
    /// </summary>
    public GameObject RentInfo;

    /// <summary>
    /// Internal login code
    /// </summary>
    private string code;

    /// <summary>
    /// Row container that UpdateListData and ShowCollections fill with up to four tiles.
    /// </summary>
    public GameObject row;
    /// <summary>
    /// Video tile, which needs Text, Artist and Image children and a Button.
    /// </summary>
    public GameObject item;
    /// <summary>
    /// Featured video tile placed in featuredVideoContainer.
    /// </summary>
    public GameObject main_tab;
    /// <summary>
    /// Collection tile, which needs Title and Total children and a Button.
    /// </summary>
    public GameObject collectionItem;
    /// <summary>
    /// Header that shows the selected collection's title.
    /// </summary>
    public GameObject listTitleObject;
    /// <summary>
    /// Object scaled by DisableTracking.
    /// </summary>
    public GameObject OVR;

    /// <summary>
    /// Last played video
    /// </summary>
    private int lastPlayId;

    /// <summary>
    /// Last response data storage
    /// </summary>
    private VideosObject lastData;

    /// <summary>
    /// Currently selected Catalog type indicator
    /// </summary>
    private int catalogType;

    /// <summary>
    /// Currently selected collection type indicator
    /// </summary>
    private bool isCollection;

    /// <summary>
    /// Collection identifier
    /// </summary>
    private int collectionId;

    /// <summary>
    /// Feature video indicator
    /// </summary>
    private bool shouldShowFeaturedVideo;

    /// <summary>
    /// Count of UpdateListData calls, the latest of which fills the list
    /// </summary>
    private int listRequests;

    /// <summary>
    /// Last used video sort enumerator
    /// </summary>
    public videoSort sortCurrent;

    /// <summary>
    /// Collection item data container
    /// </summary>
    private CollectionObject selectedCollection;
}
