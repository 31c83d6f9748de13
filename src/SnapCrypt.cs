/*
 * Runs the UI of a Unity app that hides a secret (typed text, a photo, an image or another file)
 * inside a carrier image and later pulls it back out with a password. The create path runs secret
 * choice, carrier choice, MakeEmbeddedSecret, then the embedder callback with its resize and PNG
 * retries, an ad, and the save panel. The reveal path runs image choice, password,
 * RevealEmbeddedSecret, then the extract callback that sorts the result into image, text or
 * binary, an ad, and a viewer or save panel. Most methods branch on which panels are active, so
 * the order of SetActive calls carries state from one step to the next. Error text is parked in
 * m_NewErrorMessage and m_NewErrorTitle and copied into the error panel by Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using KlerksSoft;
using System.IO;
using UnityEngine.Networking;

using Unity.Services.Analytics;
using Unity.Services.Core;
using Unity.Services.Core.Environments;

using UnityEngine.Advertisements;
using UnityEngine.Purchasing;

/// <summary>
/// Implements both Unity Ads listener interfaces so that ShowAd and LoadAd can pass this object,
/// and the load and show outcomes come back to the callbacks in the Ad region.
/// </summary>
public class SnapCrypt : MonoBehaviour, IUnityAdsLoadListener, IUnityAdsShowListener
{
    /// <summary>
    /// Records where the carrier image came from, so OnGotoLastSelectedEmbedOption can reopen the
    /// same source after Back or an error.
    /// </summary>
    private enum EmbedImageType
    { eTAKE_PHOTO
    ,eSELECT_IMAGE
       }
    /// <summary>
    /// Selects the MakeEmbeddedSecret_* coroutine in OnGotoMakeEmbeddedSecret and the page
    /// OnGotoLastSelectedSecretOption reopens; eSELECT_IMAGE and eSELECT_FILE both embed the raw
    /// file bytes.
    /// </summary>
    private enum SecretType
    { eWRITE_MESSAGE
    , eTAKE_PHOTO
    , eSELECT_IMAGE
    , eSELECT_FILE
    }
    /// <summary>
    /// The values are used as indexes into every per-flow array below (create is 0, reveal is 1).
    /// Those arrays are sized from the enum's name count, so a new value grows all of them.
    /// </summary>
    private enum UIPath
    { eCREATE
    , eREVEAL
    }

    /// <summary>
    /// Pairs a button with a lock icon that is shown exactly when the button is disabled.
    /// </summary>
    [Serializable]
    public class LockoutButton
    {
        public Button m_Button;
        public Image m_LockImage;

        /// <summary>
        /// Sets interactivity and lock visibility as opposites, so passing true disables the button
        /// and shows the lock.
        /// </summary>
        public void Update(bool locked)
        {
            m_Button.interactable = !locked;
            m_LockImage.gameObject.SetActive(locked);
        }
    }

    public Purchaser m_Purchaser;
    public CanvasScaler m_CanvasScaler;

    public GameObject m_CreateSecretPanel;
    public GameObject m_RevealSecretPanel;

    public GameObject m_ProcessingFilePanel;
    public GameObject m_SecretChosenPanel;

    public GameObject m_ProcessingSavePanel;
    public GameObject m_ProcessingRevealPanel;

    public GameObject m_ErrorPanel;
    public GameObject m_FailedAuthorisationPanel;

    public GameObject m_SaveSecretCreatedPanel;
    public GameObject m_SaveSecretRevealedPanel;

    public GameObject m_MakeSecretCompletePanel;
    public GameObject m_MakeSecretCompletePanel_1Button;
    public GameObject m_MakeSecretCompletePanel_2Buttons;

    public GameObject m_ImageViewerPanel;
    public GameObject m_TextViewerPanel;
    public TMP_Text m_TextViewerPanelText;

    public GameObject m_ScrollingInputPanel;

    public GameObject m_BuyPanel;

    /// <summary>
    /// Keyed by file path. When a path is present, FileChosen and RevealEmbeddedSecret take the
    /// bytes from its download handler instead of reading the disk. Reset clears it.
    /// </summary>
    Dictionary<string, UnityWebRequest> m_BrowserCache = new Dictionary<string, UnityWebRequest>();
    /// <summary>
    /// Folders the file browser opens in. They start from OptionsData via Utils.SetStoragePath and
    /// are overwritten by FileChosen with the folder of the last chosen file.
    /// </summary>
    string m_CreatePath = string.Empty;
    string m_RevealPath = string.Empty;
    /// <summary>
    /// Save folders chosen by BuildImagePathString: the first for created images, the second for
    /// revealed secrets.
    /// </summary>
    string m_SaveSecretPath = string.Empty;
    string m_SaveRevealPath = string.Empty;

    /// <summary>
    /// File name of the chosen carrier without its extension. When it is empty,
    /// OnGotoSaveSecretCreatedPanel builds a timestamp name instead.
    /// </summary>
    string m_BaseImageFileName = string.Empty;

    /// <summary>
    /// The two parts joined by BuildImagePathString. An empty extension gives a path with no dot.
    /// </summary>
    string m_OutputFileNameText = "";
    string m_OutputFileNameExtension = "";

    /// <summary>
    /// Last password typed in each flow. The panels copy it back into the field when they open, and
    /// OnPasswordEdit updates it.
    /// </summary>
    string m_CreatePassword = "P@@5w0rD";
    string m_RevealPassword = "P@@5w0rD";

    /// <summary>
    /// This and the other arrays sized from UIPath are indexed with (int)UIPath.eCREATE or
    /// (int)UIPath.eREVEAL.
    /// </summary>
    public InputField[] m_EnterPasswordInputField = new InputField[Enum.GetNames(typeof(UIPath)).Length];
    public InputField[] m_OutputFileNameInputField = new InputField[Enum.GetNames(typeof(UIPath)).Length];

    public TMP_InputField m_InputFieldMainEntry;

    public DeviceCameraController m_DeviceCameraController;
    /// <summary>
    /// Both arrays are indexed by (int)DeviceOrientation. Only _imageViewerOrientation's length is
    /// checked, so _cameraOrientation must be at least as long.
    /// </summary>
    public GameObject[] _imageViewerOrientation;
    public GameObject[] _cameraOrientation;

    public LoadingAnim m_LoadingAnim;

    public Button[] m_SaveImageButtons = new Button[Enum.GetNames(typeof(UIPath)).Length];
    public Button m_BuyButton;
    public Button m_WriteTextDoneButton;
    public Image m_SecretThumbnail;
    public Image[] m_FinalImageThumbnail = new Image[Enum.GetNames(typeof(UIPath)).Length];
    public TMP_Text m_FailedAuthorisationText;

    public Text m_FinalImagePathText;

    public Texture2D m_DataFileTexture;

    public TMP_Text[] m_FileNameValidationTexts = new TMP_Text[Enum.GetNames(typeof(UIPath)).Length];
    public TMP_Text m_ErrorPanelTitleText;
    public TMP_Text m_SaveResultTitleText;
    public Image m_CreateSecretFileButtonDefaultImage;
    public Image m_CreateSecretFileButtonLockImage;
    public Image m_SecretRevealedSaveButtonDefaultImage;
    public Image m_SecretRevealedSaveButtonLockImage;

    public TMP_Text m_FilenameTitleText;
    public TMP_Text m_FormatExplainedText;
    public TMP_Text m_ErrorText;
    public Text[] m_ExtensionText = new Text[Enum.GetNames(typeof(UIPath)).Length];

    /// <summary>
    /// Set by FileChosen and later read by OnRevealPasswordChosen as the image to extract from.
    /// </summary>
    string _lastFileChosen;

    /// <summary>
    /// Path of the chosen secret file, set in FileChosen and read by MakeEmbeddedSecret_File for
    /// its extension only.
    /// </summary>
    string m_FilePathToEmbed;
    /// <summary>
    /// Bytes that Save writes: the finished carrier image in the create flow, or the extracted
    /// secret in the reveal flow.
    /// </summary>
    byte[] m_FinalSaveData;
    string m_FinalImagePath;
    string _sendEmailPath;
    /// <summary>
    /// Secret payload kept between attempts, so the resize and PNG retries in
    /// OnEmbedBytesIntoImageDataFinished embed the same bytes again.
    /// </summary>
    byte[] m_SecretBytes;
    /// <summary>
    /// Passed by ref to Utils.LogError. A value of 0 means no code has been recorded yet.
    /// </summary>
    byte m_LogErrorCode;
    /// <summary>
    /// Captured in Awake, before anything sets NeverSleep, and restored when each long operation
    /// ends.
    /// </summary>
    int m_DefaultSleepTimeout;
    DeviceOrientation _deviceOrientation;

    private readonly IFileBrowser _fileBrowser = new WindowsFileBrowser();
    private readonly ISendMail _sendMail = new WindowsSendMail();

    Texture2D m_SaveSecretRevealedTexture;
    Texture2D m_SaveSecretIntoTexture;
    Texture2D m_SaveSecretCreatedTexture;
    Texture2D m_ImageAsSecretTexture;
    /// <summary>
    /// Untouched copy of the carrier pixels. Resize attempts and the PNG fallback start from it
    /// rather than from a texture an earlier attempt already changed.
    /// </summary>
    Texture2D _saveSecretIntoTexture_ORIG;
    Crypto m_Crypto = new Crypto();

    /// <summary>
    /// Most recent embedder. After each run its ErrorCode, ErrorMessage and concrete type are read,
    /// and the type decides whether the output is saved as jpg or png.
    /// </summary>
    Embedder _embedder;

    SecretType m_SecretTypeOption;
    EmbedImageType m_EmbedImageTypeOption;

    /// <summary>
    /// Written from coroutines and callbacks, then moved into the error panel texts and cleared by
    /// Update on the next frame.
    /// </summary>
    string m_NewErrorMessage;
    string m_NewErrorTitle;

    #region Ad

    string _adUnitId = "";
    /// <summary>
    /// Continuation run once the ad finishes, fails or is skipped. ShowAd sets it, and the
    /// completion callback clears it before invoking it.
    /// </summary>
    Action<ShowResult> m_onAdFinished;

    #endregion

    /// <summary>
    /// Puts the same sprite into every orientation layout, so rotating the device keeps the image.
    /// Null slots are skipped, and SetNativeSize sizes each Image to the sprite's pixel size.
    /// </summary>
    void SetImageViewerPanelImage(Sprite sprite)
    {
        foreach (GameObject o in _imageViewerOrientation)
        {
            if (o != null)
            {
                Image image = o.GetComponentInChildren<Image>();
                image.sprite = sprite;
                image.SetNativeSize();
            }
        }
    }

    void Awake()
    {
        _adUnitId = "dummy_windows_id";

        // On this first call _deviceOrientation still holds its default value, 0, so layout 0 is
        // the one switched off.
        OnDeviceOrientationChanged(Input.deviceOrientation);

        // Read before any method switches to NeverSleep, so this is the device's own setting.
        m_DefaultSleepTimeout = Screen.sleepTimeout;

        // DoNotVerify returns the folder path even when the folder does not exist yet. The
        // separator is appended because later paths are built by plain concatenation.
        string userFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.DoNotVerify) + Path.DirectorySeparatorChar;
        string userDownloads = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify) + Path.DirectorySeparatorChar;

        m_SaveSecretPath = userFolder;
        m_SaveRevealPath = userDownloads;

        // The keys match the ones FileChosen writes with OptionsData.SetString, so a folder
        // remembered on an earlier run is used instead of these defaults.
        Utils.SetStoragePath("CreateDirectory", userFolder, ref m_CreatePath);
        Utils.SetStoragePath("RevealDirectory", userDownloads, ref m_RevealPath);
    }

    void Start()
    {
        // The count is read before it is increased, so the first run reports 0.
        int runCount = OptionsData.GetInt("RunCount", 0);
        CustomAnalytics.AppStartedEvent appStartEvent = new()
        {
            StartTime = string.Format("{0:HH:mm:ss tt}", DateTime.Now),
            RunCount = runCount
        };
        AnalyticsService.Instance.RecordEvent(appStartEvent);
        OptionsData.SetInt("RunCount",runCount + 1);

        // UpdatePurchasingUI is deferred until the purchaser reports it is initialised.
        StartCoroutine(GetProduct());
    }
    void Update()
    {
        // Runs every frame before the orientation and error checks.
        Lang.Update();

        DeviceOrientation newDeviceOrientation = Input.deviceOrientation;
        // Orientation is polled each frame, and the layouts swap only when it differs from the
        // last value applied.
        if (newDeviceOrientation != _deviceOrientation) OnDeviceOrientationChanged(newDeviceOrientation);

        //Check if bg thread has made any new requests of the UI.  FIFO as it stands
        if (!string.IsNullOrEmpty(m_NewErrorMessage))
        {
            // Only non-empty values are copied, so a message posted once is shown once and then
            // consumed.
            m_ErrorText.text = m_NewErrorMessage;
            m_NewErrorMessage = null;
        }

        if (!string.IsNullOrEmpty(m_NewErrorTitle))
        {
            m_ErrorPanelTitleText.text = m_NewErrorTitle;
            m_NewErrorTitle = null;
        }

        // Escape, which is also the Android back key in Unity, shares the navigation of the
        // on-screen Back button.
        if (Input.GetKeyDown(KeyCode.Escape)) OnGoBack();
    }
    void OnDeviceOrientationChanged(DeviceOrientation newDeviceOrientation)
    {
        // The enum value is the array slot, so Portrait (1) activates element 1 of both arrays.
        // Values outside the array leave the current layout and _deviceOrientation untouched.
        int newIndex = (int)newDeviceOrientation;
        if (newIndex < 0 || newIndex >= _imageViewerOrientation.Length) return;
        int oldIndex = (int)_deviceOrientation;
        _deviceOrientation = newDeviceOrientation;

        GameObject uiGO_new = _imageViewerOrientation[newIndex];
        GameObject cameraGO_new = _cameraOrientation[newIndex];

        GameObject uiGO_old = _imageViewerOrientation[oldIndex];
        GameObject cameraGO_old = _cameraOrientation[oldIndex];

        // The old layout is switched off before the new one is switched on, so when both indexes
        // are the same the layout ends up active.
        uiGO_old.SetActive(false);
        uiGO_new.SetActive(true);

        cameraGO_old.SetActive(false);
        cameraGO_new.SetActive(true);

        m_DeviceCameraController.DeviceOrientation = newDeviceOrientation;
        // The camera controller is pointed at the RawImage inside the newly active camera layout,
        // so the preview draws into the visible one.
        m_DeviceCameraController.Image = cameraGO_new.GetComponentInChildren<RawImage>();
    }

    /// <summary>
    /// User has selected Back from keyboard or button
    /// </summary>
    public void OnGoBack()
    {
        // Back is ignored while an embed or extract is running. Otherwise the first active panel
        // in this chain is closed, overlays before the panels under them, and with nothing open
        // the app quits.
        if (m_ProcessingSavePanel.activeInHierarchy || m_ProcessingRevealPanel.activeInHierarchy)
        {
            //do nothing
        }
        else
        {
            if (m_ErrorPanel.activeInHierarchy)
            {
                OnGotoHome();
            }
            else
            if (m_ImageViewerPanel.activeInHierarchy)
            {
                m_ImageViewerPanel.SetActive(false);

                // Closing the viewer for a freshly revealed image, when no save panel is open,
                // moves on to the reveal save panel and records a reveal success.
                if (!m_SecretChosenPanel.activeInHierarchy
                    && !m_SaveSecretCreatedPanel.activeInHierarchy
                    && !m_SaveSecretRevealedPanel.activeInHierarchy)
                {
                        m_SaveSecretRevealedPanel.SetActive(true);

                        int revealCount = OptionsData.GetInt("RevealCount", 0);
                        CustomAnalytics.RevealSuccessEvent revealSuccessEvent = new()
                        {
                            ImageSize = m_FinalSaveData.Length.ToString(),
                            RevealCount = revealCount
                        };
                        AnalyticsService.Instance.RecordEvent(revealSuccessEvent);
                        OptionsData.SetInt("RevealCount", revealCount + 1);

                        OnSaveFileNameEdit();
                }   
            }
            else
            if (m_TextViewerPanel.activeInHierarchy)
            {
                // Under the create panel the text viewer is only a preview and just closes. In the
                // reveal flow, a screenshot of its visible area becomes the reveal thumbnail, and
                // TakeScreenshot then opens the save panel.
                if (m_CreateSecretPanel.activeInHierarchy)
                {
                    m_TextViewerPanel.SetActive(false);
                }
                else
                {
                    OnSaveFileNameEdit();
                    RectTransform rectTrans = m_TextViewerPanel.GetComponentInChildren<ScrollRectNoScale>().transform.GetComponent<RectTransform>();
                    Vector3[] corners = new Vector3[4];
                    rectTrans.GetWorldCorners(corners);
                    // corners[0] is bottom-left and corners[2] is top-right, so the difference is
                    // the size. For example, corners (100,200) and (500,800) give
                    // RectInt(100,200,400,600).
                    Vector3 scaleUpVec3 = corners[2] - corners[0];

                    RectInt rectInt = new RectInt((int)corners[0].x, (int)corners[0].y, (int)scaleUpVec3.x, (int)scaleUpVec3.y);
                    StartCoroutine(TakeScreenshot(rectInt, m_FinalImageThumbnail[(int)UIPath.eREVEAL]));
                }
            }
            else
            if (m_ScrollingInputPanel.activeInHierarchy)
            {
                m_ScrollingInputPanel.SetActive(false);
            }
            else
            if(m_DeviceCameraController.transform.parent.gameObject.activeInHierarchy)
            {
                    m_DeviceCameraController.transform.parent.gameObject.SetActive(false);
            }
            else
            if (m_MakeSecretCompletePanel.activeInHierarchy)
            {
                m_MakeSecretCompletePanel.SetActive(false);
            }
            else
            if (m_BuyPanel.activeInHierarchy)
            {
                m_BuyPanel.SetActive(false);
            }
            else
            if (m_SaveSecretRevealedPanel.activeInHierarchy)
            {
                m_SaveSecretRevealedPanel.SetActive(false);

                m_RevealSecretPanel.SetActive(true);
                m_ExtensionText[0].text = string.Empty;
            }
            else
            if (m_SaveSecretCreatedPanel.activeInHierarchy)
            {
                m_SaveSecretCreatedPanel.SetActive(false);
                OnGotoLastSelectedEmbedOption();
            }
            else
            if (m_SecretChosenPanel.activeInHierarchy)
            {
                // Leaving the carrier step discards the chosen secret and reopens the page that
                // produced it.
                m_SecretBytes = null;
                m_ImageAsSecretTexture = null;

                m_SecretChosenPanel.SetActive(false);
                OnGotoLastSelectedSecretOption();

                m_ExtensionText[(int)UIPath.eCREATE].text = string.Empty;
            }
            else
            if (m_CreateSecretPanel.activeInHierarchy)
            {
                // Leaving either top-level panel clears the whole session through Reset.
                m_CreateSecretPanel.SetActive(false);

                Reset();
            }
            else
            if (m_RevealSecretPanel.activeInHierarchy)
            {
                m_RevealSecretPanel.SetActive(false);

                Reset();
            }
            else
            {
                Quit();
            }
        }
    }

    void Quit()
    {
        AppExit();
    }

    void AppExit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Returns to the home state: every working panel is hidden and the inputs, file name, error
    /// code, secret, textures, embedder, cache and thumbnails are cleared.
    /// </summary>
    void Reset()
    {
        m_CreateSecretPanel.SetActive(false);
        m_RevealSecretPanel.SetActive(false);
        m_SecretChosenPanel.SetActive(false);
        m_ProcessingSavePanel.SetActive(false);
        m_ProcessingRevealPanel.SetActive(false);
        m_ErrorPanel.SetActive(false);
        m_FailedAuthorisationPanel.SetActive(false);
        m_SaveSecretCreatedPanel.SetActive(false);
        m_SaveSecretRevealedPanel.SetActive(false);
        m_MakeSecretCompletePanel.SetActive(false);
        m_ImageViewerPanel.SetActive(false);
        m_TextViewerPanel.SetActive(false);
        m_ScrollingInputPanel.SetActive(false);

        m_InputFieldMainEntry.text = string.Empty;

        m_BaseImageFileName = string.Empty;

        m_LogErrorCode = 0;

        m_SecretBytes = null;

        // Textures are destroyed to free their native memory, then their fields are nulled so
        // later null checks such as OnThumbnailPressed's see them as gone.
        Destroy(_saveSecretIntoTexture_ORIG);
        Destroy(m_SaveSecretIntoTexture);
        Destroy(m_SaveSecretCreatedTexture);
        Destroy(m_SaveSecretRevealedTexture);
        _saveSecretIntoTexture_ORIG = null;
        m_SaveSecretIntoTexture = null;
        m_SaveSecretCreatedTexture = null;
        m_SaveSecretRevealedTexture = null;
        m_ImageAsSecretTexture = null;
        _embedder = null;

        m_BrowserCache.Clear();

        m_TextViewerPanelText.text = string.Empty;

        int buttonCount = System.Enum.GetNames(typeof(UIPath)).Length;
        for (int i = 0; i < buttonCount; ++i)
        {
            // Thumbnail sprites are destroyed only when present. The extension labels and output
            // name fields are emptied for both flows.
            if (m_FinalImageThumbnail[i].sprite != null)
            {
                Destroy(m_FinalImageThumbnail[i].sprite);
                m_FinalImageThumbnail[i].sprite = null;
            }
            m_ExtensionText[i].text = string.Empty;
            m_ErrorText.text = string.Empty;
            m_OutputFileNameInputField[i].text = string.Empty;

            m_NewErrorMessage = string.Empty;
        }

        // Unloads assets that nothing references any more and forces a collection, because the
        // image buffers of a session can be large.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Sorts extracted bytes into binary or text by sampling about 1024 of them. With 10,240 bytes
    /// the step is 10, and a result is binary when more than 30% of the samples are invalid, for
    /// example 31 of 100.
    /// </summary>
    static bool IsBinary(byte[] bytes)
    {
        // Arrays shorter than 2048 bytes give a step of 1, so every byte is checked.
        int sampleRate = Math.Max(1, bytes.Length / 1024);

        int total = 0;
        int invalid = 0;
        for (int i = 0; i < bytes.Length; i += sampleRate)
        {
            // A zero counts as invalid only at the start or right after another zero. This lets
            // UTF-16 text of ASCII characters, with a zero in every other byte, pass as text.
            if (bytes[i] == 0)
            {
                if (i == 0 || bytes[i-1] == 0 || bytes[i] > 127) ++invalid;
            }
            else
                if (bytes[i] > 127) ++invalid;
            ++total;
        }

        // Callers only pass non-empty arrays. For an empty one total stays 0, 0/0 is NaN, and the
        // comparison returns false.
        return ((float)invalid / total) > 0.3f;
    }

    IEnumerator MakeEmbeddedSecret_Image()
    {
        // The work starts a frame later, after the processing panel the caller activated has been
        // drawn.
        yield return null;

        // Camera secrets are embedded as a JPEG at quality 90, labelled with the extension jpg.
        m_SecretBytes = m_ImageAsSecretTexture.EncodeToJPG(90);

        MakeEmbeddedSecret(m_SecretBytes, "jpg", false);
    }

    IEnumerator MakeEmbeddedSecret_Text()
    {
        yield return null;

        string text = m_InputFieldMainEntry.text;

        // The string's chars are copied as raw UTF-16 memory, two bytes per char, so "Hi" becomes
        // 4 bytes. The extract side decodes them with encoding detection.
        m_SecretBytes = new byte[text.Length * sizeof(char)];
        System.Buffer.BlockCopy(text.ToCharArray(), 0, m_SecretBytes, 0, m_SecretBytes.Length);

        MakeEmbeddedSecret(m_SecretBytes, "txt", false);
    }

    /// <summary>
    /// Embeds the raw bytes FileChosen read, labelled with the file's extension. For example,
    /// "photo.jpeg" gives ".jpeg", which becomes "jpeg", and a file without an extension passes an
    /// empty label.
    /// </summary>
    IEnumerator MakeEmbeddedSecret_File()
    {
        yield return null;

        try
        {
            string fileExtension = Path.GetExtension(m_FilePathToEmbed);
            // The extension is limited to 256 characters.
            fileExtension = fileExtension.Substring(0, Math.Min(256, fileExtension.Length));

            if (!string.IsNullOrEmpty(fileExtension) && fileExtension.Length > 1)
                if (fileExtension.StartsWith(".")) fileExtension = fileExtension.TrimStart('.');

            MakeEmbeddedSecret(m_SecretBytes, fileExtension, false);
        }
        catch
        {
            // Any failure is reported as a read failure, and the processing panel is replaced by
            // the error panel.
            m_NewErrorMessage = Lang.Get("L_ERRORFAILREAD");
            m_NewErrorTitle = Lang.Get("L_CREATEFAILED");
            m_ErrorPanel.SetActive(true);
            m_ProcessingSavePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Starts one embed attempt into the current carrier texture. The first attempt is JPEG, and
    /// PNG is used only when the retry path in OnEmbedBytesIntoImageDataFinished asks for it.
    /// </summary>
    void MakeEmbeddedSecret(byte[] secretBytes, string extension, bool usePng = false)
    {
        m_LoadingAnim.gameObject.SetActive(true);
        // The screen is kept awake until a completion path restores m_DefaultSleepTimeout.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        m_FinalSaveData = null;

        // The size is read from the working texture, which a retry may already have resized.
        Vector2Int textureSize = new(m_SaveSecretIntoTexture.width, m_SaveSecretIntoTexture.height);

        if (usePng)
        {
            _embedder = new EmbedderPNG(m_Crypto, m_LoadingAnim);
        }
        else
        {
            _embedder = new EmbedderJPG(m_Crypto, m_LoadingAnim);
        }

        // The create password field is read at this moment and passed along with the extension.
        // The embedder reports back through OnEmbedBytesIntoImageDataFinished.
        StartCoroutine(_embedder.Embed(m_SaveSecretIntoTexture, secretBytes, m_EnterPasswordInputField[(int)UIPath.eCREATE].text, extension, textureSize, OnEmbedBytesIntoImageDataFinished));

        System.GC.Collect();
    }

    /// <summary>
    /// Called when the embedder has finished writing the secret into the image
    /// </summary>
    /// <param name="sourceAssetBytes"></param> The generated image file we're trying to make
    /// <param name="extension"></param> The original file type of the data being embedded
    public void OnEmbedBytesIntoImageDataFinished(byte[] sourceAssetBytes, string extension)
    {
        // Clears the result of any earlier attempt, so an empty result leaves no stale preview.
        Destroy(m_SaveSecretCreatedTexture);
        m_SaveSecretCreatedTexture = null;

        m_LogErrorCode = _embedder.ErrorCode;
        m_NewErrorMessage = _embedder.ErrorMessage;
        m_FinalSaveData = sourceAssetBytes;

        // An empty result walks the retry ladder. If the embedder set a resize percentage and
        // TryResize changes the texture from the original, the same format is tried again;
        // otherwise a JPEG run falls back to PNG on the full original, and a PNG run fails as too
        // large.
        if (m_FinalSaveData == null || m_FinalSaveData.Length == 0)
        {
            if (_embedder.TryPercentageResizeAttempt != 0f)
            {
                // The whole list goes to the embedder's TryResize together with the original
                // texture. How the values are used is decided there.
                int[] resizeAttempts = new int[] { 100, 250, 500, 1000, 2000, 3000, 4000, 5000, 6000, 7000, 8000 };
                if (_embedder.TryResize(ref m_SaveSecretIntoTexture, resizeAttempts, _saveSecretIntoTexture_ORIG))
                {
                    MakeEmbeddedSecret(m_SecretBytes, extension, _embedder is EmbedderPNG);
                    return;
                }
                else if (_embedder is EmbedderJPG)
                {
                    // The working texture is rebuilt from the original pixels, so the PNG attempt
                    // starts from the unresized image.
                    m_SaveSecretIntoTexture = new Texture2D(_saveSecretIntoTexture_ORIG.width, _saveSecretIntoTexture_ORIG.height, TextureFormat.RGBA32, false);
                    m_SaveSecretIntoTexture.SetPixels(_saveSecretIntoTexture_ORIG.GetPixels());
                    m_SaveSecretIntoTexture.Apply();

                    MakeEmbeddedSecret(m_SecretBytes, extension, true);
                    return;
                }
                else
                {
                    m_NewErrorMessage = Lang.Get("L_ERRORSECRETTOOLARGE");
                    m_LogErrorCode = 39;
                }
            }
            // Code 12 is logged only when the embedder supplied no message of its own.
            if (string.IsNullOrEmpty(m_NewErrorMessage))
            {
                Utils.LogError(12, ref m_LogErrorCode);
            }
        }
        else
        {
            // The finished file is decoded once as a check and to build the create thumbnail.
            // LoadImage resizes the 2x2 placeholder to the image's size.
            m_SaveSecretCreatedTexture = new Texture2D(2, 2);

            if (m_SaveSecretCreatedTexture.LoadImage(m_FinalSaveData))
            {
                ApplyThumbnail(m_SaveSecretCreatedTexture, ref m_FinalImageThumbnail[(int)UIPath.eCREATE]);

                int createCount = OptionsData.GetInt("CreateCount", 0);
                CustomAnalytics.CreateSuccessEvent createSuccessEvent = new()
                {
                    ImageSize = m_FinalSaveData.Length.ToString(),
                    CreateCount = createCount
                };
                AnalyticsService.Instance.RecordEvent(createSuccessEvent);
                OptionsData.SetInt("CreateCount", createCount + 1);

                // After the ad, or right away when none is due, OnCreateAdFinished opens the save
                // panel.
                ShowAd(OnCreateAdFinished);
                return;
            }

            // Reached only when the produced bytes do not decode as an image.
            Utils.LogError(13, ref m_LogErrorCode);
        }

        if (string.IsNullOrEmpty(m_NewErrorMessage))
        {
            m_NewErrorMessage = Lang.Get("L_ERRORUNKNOWN");
        }

        // Shared failure ending: stops the loading animation, restores sleep, and swaps the
        // processing panel for the error panel.
        m_LoadingAnim.gameObject.SetActive(false);
        Screen.sleepTimeout = m_DefaultSleepTimeout;

        m_NewErrorTitle = Lang.Get("L_CREATEFAILED");
        m_ErrorPanel.SetActive(true);
        m_ProcessingSavePanel.SetActive(false);
    }

    IEnumerator RevealEmbeddedSecret(string filePath)
    {
        yield return null;

        try
        {
            // The extension is lowercased and its dots removed, so "Photo.PNG" gives "png". It
            // picks the embedder in the overload below.
            string extension = Path.GetExtension(filePath).ToLower().Replace(".", "");
            byte[] fileData;

            if (m_BrowserCache.ContainsKey(filePath))
            {
                fileData = m_BrowserCache[filePath].downloadHandler.data;
            }
            else
            {
                fileData = File.ReadAllBytes(filePath);
            }

            // Exceptions from reading the file, or from the synchronous start of extraction,
            // become a read failure.
            RevealEmbeddedSecret(fileData, extension);
        }
        catch
        {
            m_NewErrorMessage = Lang.Get("L_ERRORFAILREAD");
            m_NewErrorTitle = Lang.Get("L_REVEALFAILED");
            m_ErrorPanel.SetActive(true);
            m_ProcessingRevealPanel.SetActive(false);
        }
    }

    void RevealEmbeddedSecret(byte[] fileData, string extension)
    {
        // Cleared so no extension from a previous reveal survives a failed one.
        m_OutputFileNameExtension = "";

        m_LoadingAnim.gameObject.SetActive(true);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        m_FinalSaveData = null;

        // The collection runs before extraction begins, while the previous result has just been
        // released.
        System.GC.Collect();//Force garbage collection here, because we're using a lot of memory to store the image byte array

        // Only "png" selects the PNG embedder; every other extension is read as JPEG.
        if (extension == "png")
        {
            _embedder = new EmbedderPNG(m_Crypto, m_LoadingAnim);
        }
        else
        {
            _embedder = new EmbedderJPG(m_Crypto, m_LoadingAnim);
        }

        // The reveal password field is read now, and the result arrives in
        // OnExtractBytesFromEmbeddedImageDataFinished.
        StartCoroutine(_embedder.Extract(fileData, m_EnterPasswordInputField[(int)UIPath.eREVEAL].text, OnExtractBytesFromEmbeddedImageDataFinished));
    }

    /// <summary>
    /// Called when the embedder has finished extracting the secret from the image
    /// </summary>
    void OnExtractBytesFromEmbeddedImageDataFinished(byte[] embeddedBytes, string extension)
    {
        // The extension stored with the secret becomes the save extension and picks the display
        // path below: image, binary or text.
        m_OutputFileNameExtension = extension;

        m_LogErrorCode = _embedder.ErrorCode;
        m_NewErrorMessage = _embedder.ErrorMessage;

        // Also refreshes the save buttons through OnSaveFileNameEdit.
        UpdatePurchasingUI();

        if (embeddedBytes != null && embeddedBytes.Length > 0)
        {
            // jpg, png and jpeg are compared ignoring case and shown in the image viewer.
            if (string.Equals(m_OutputFileNameExtension, "jpg", System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(m_OutputFileNameExtension, "png", System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(m_OutputFileNameExtension, "jpeg", System.StringComparison.OrdinalIgnoreCase))
            {
                Destroy(m_SaveSecretRevealedTexture);
                m_SaveSecretRevealedTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);

                if (m_SaveSecretRevealedTexture != null && m_SaveSecretRevealedTexture.LoadImage(embeddedBytes))
                {
                    Texture2D copy = m_SaveSecretRevealedTexture;

                    // A texture in an unsupported format is copied into a new texture from its raw
                    // data and resized to at most 2048 pixels on a side. The copy replaces the
                    // revealed texture.
                    if (!Utils.IsTextureUnityCompatible(m_SaveSecretRevealedTexture))
                    {
                        m_LoadingAnim.Update();

                        copy = new Texture2D(m_SaveSecretRevealedTexture.width, m_SaveSecretRevealedTexture.height, m_SaveSecretRevealedTexture.format, (m_SaveSecretRevealedTexture.mipmapCount > 1));
                        copy.LoadRawTextureData(m_SaveSecretRevealedTexture.GetRawTextureData());
                        copy.Apply();

                        m_LoadingAnim.Update();

                        Utils.ResizeTextureToMaxDimension(copy, 2048);

                        m_LoadingAnim.Update();

                        m_SaveSecretRevealedTexture = copy;
                    }

                    Sprite sprite = Sprite.Create(copy, new Rect(0.0f, 0.0f, copy.width, copy.height), Vector2.zero);

                    m_LoadingAnim.Update();

                    if (sprite != null)
                    {
                        SetImageViewerPanelImage(sprite);
                        // The original embedded bytes are kept for saving, not the resized copy.
                        m_FinalSaveData = embeddedBytes;

                        ShowAd(OnRevealImageAdFinished);
                        return;
                    }
                }
            }
            else
            {
                // Binary secrets skip any viewer. They get the generic data thumbnail and the
                // extension label, and go straight to the save panel.
                if (IsBinary(embeddedBytes))
                {
                    m_FinalSaveData = embeddedBytes;

                    int revealCount = OptionsData.GetInt("RevealCount", 0);
                    CustomAnalytics.RevealSuccessEvent revealSuccessEvent = new()
                    {
                        ImageSize = m_FinalSaveData.Length.ToString(),
                        RevealCount = revealCount
                    };
                    AnalyticsService.Instance.RecordEvent(revealSuccessEvent);
                    OptionsData.SetInt("RevealCount", revealCount + 1);

                    OnSaveFileNameEdit();

                    ApplyThumbnail(m_DataFileTexture, ref m_FinalImageThumbnail[(int)UIPath.eREVEAL]);
                    m_ExtensionText[(int)UIPath.eREVEAL].text = m_OutputFileNameExtension;

                    ShowAd(OnRevealBinaryAdFinished);
                    return;
                }
                else
                {
                    char[] chars = null;
                    try
                    {
                        // The encoding is guessed from the bytes. Any decoding exception leaves
                        // chars null, and the secret is then reported as not found.
                        chars = TextFileEncodingDetector.DetectTextByteArrayEncoding(embeddedBytes).GetString(embeddedBytes).ToCharArray();
                    }
                    catch
                    {
                        chars = null;
                    }

                    string textOutput = chars != null ? new string(chars) : null;

                    if (!string.IsNullOrEmpty(textOutput))
                    {
                        m_TextViewerPanelText.text = textOutput;

                        m_FinalSaveData = embeddedBytes;

                        ShowAd(OnRevealTextAdFinished);
                        return;
                    }
                }
            }
        }

        // Every case that did not return above ends here, including an image that fails to decode
        // and empty text. The message is replaced with "no secret found", and the embedder's error
        // code is logged only if it is non-zero.
        m_ProcessingRevealPanel.SetActive(false);
        m_LoadingAnim.gameObject.SetActive(false);
        Screen.sleepTimeout = m_DefaultSleepTimeout;

        m_NewErrorMessage = Lang.Get("L_ERRORNOSECRETFOUND");
        if (m_LogErrorCode != 0)
        {
            Utils.LogError(m_LogErrorCode, ref m_LogErrorCode);
        }

        m_NewErrorTitle = Lang.Get("L_REVEALFAILED");
        m_ErrorPanel.SetActive(true);
        m_ProcessingRevealPanel.SetActive(false);
    }

    void OnGotoLastSelectedEmbedOption()
    {
        // eTAKE_PHOTO reopens the camera; eSELECT_IMAGE reopens the image browser.
        switch (m_EmbedImageTypeOption)
        {
            case EmbedImageType.eTAKE_PHOTO:
                OnGotoWebCamPanel();
                break;
            case EmbedImageType.eSELECT_IMAGE:
                OnGotoFileBrowser(true);
                break;
        }
    }

    void OnGotoLastSelectedSecretOption()
    {
        // eSELECT_FILE reopens the browser for any file type; the other cases reopen their own
        // input page.
        switch (m_SecretTypeOption)
        {
            case SecretType.eWRITE_MESSAGE:
                OnGotoScrollingInputPanel();
                break;
            case SecretType.eTAKE_PHOTO:
                OnGotoWebCamPanel();
                break;
            case SecretType.eSELECT_IMAGE:
                OnGotoFileBrowser(true);
                break;
            case SecretType.eSELECT_FILE:
                OnGotoFileBrowser(false);
                break;
        }
    }

    void OnGotoMakeEmbeddedSecret()
    {
        // Resets the resize percentage kept on the previous embedder before a new run starts.
        if(_embedder!=null) _embedder.TryPercentageResizeAttempt = 0f;
        try
        {
            // Each coroutine waits a frame before doing its work, so this catch only covers
            // starting it. Later failures are handled inside the coroutines and the embed
            // callback.
            switch (m_SecretTypeOption)
            {
                case SecretType.eWRITE_MESSAGE:
                    StartCoroutine(MakeEmbeddedSecret_Text());
                    break;
                case SecretType.eTAKE_PHOTO:
                    StartCoroutine(MakeEmbeddedSecret_Image());
                    break;
                case SecretType.eSELECT_IMAGE:
                    StartCoroutine(MakeEmbeddedSecret_File());
                    break;
                case SecretType.eSELECT_FILE:
                    StartCoroutine(MakeEmbeddedSecret_File());
                    break;
            }

            // The processing panel is shown while the coroutine waits for its first frame.
            if (!m_ProcessingSavePanel.activeInHierarchy)
                m_ProcessingSavePanel.SetActive(true);
        }
        catch
        {
            if (string.IsNullOrEmpty(m_NewErrorMessage))
            {
                Utils.LogError(14, ref m_LogErrorCode);
                m_NewErrorMessage = Lang.Get("L_ERRORUNKNOWN");
            }

            m_NewErrorTitle = Lang.Get("L_CREATEFAILED");
            m_ErrorPanel.SetActive(true);
            m_ProcessingSavePanel.SetActive(false);
        }
    }

    public void OnDebugButtonPress(int buttonIndex)
    {
    }

    public void OnGotoBuyPanel()
    {
        m_BuyPanel.SetActive(true);
    }

    public void OnGotoMakeSecretPanel()
    {
        // The panel is activated first so that OnPasswordEdit, which checks active panels, stores
        // the restored password as the create password.
        m_CreateSecretPanel.SetActive(true);

        UpdatePurchasingUI();

        m_EnterPasswordInputField[(int)UIPath.eCREATE].text = m_CreatePassword;
        OnPasswordEdit();
    }

    void OnGotoSaveSecretCreatedPanel()
    {
        m_ProcessingSavePanel.SetActive(false);
        m_SaveSecretCreatedPanel.SetActive(true);

        // The extension follows the embedder that produced the final bytes, so after the PNG
        // fallback the name and hint show png.
        bool isJPeg = _embedder is EmbedderJPG;
        string extension = isJPeg ? "(.jpg)" : "(.png)";

        m_FilenameTitleText.text = Lang.Get("L_FILENAME") + " " + extension;
        m_FormatExplainedText.text = isJPeg ? string.Empty : Lang.Get("L_FORMATEXPLAINED");

        string fileName;
        if (!string.IsNullOrEmpty(m_BaseImageFileName))
        {
            fileName = m_BaseImageFileName;
        }
        else
        {
            DateTime dateTime = DateTime.Now;
            // The fallback name follows the pattern IMG_yyyyMMdd_HHmmss, zero-padding every field
            // after the year.
            fileName = "IMG_" + dateTime.Year + dateTime.Month.ToString("d2") + dateTime.Day.ToString("d2") + "_" + dateTime.Hour.ToString("d2") + dateTime.Minute.ToString("d2") + dateTime.Second.ToString("d2");
        }

        int appender = 0;
        string uniqueName = fileName;
        // Collisions are checked in the create save folder, with the extension the picture is
        // saved with. Suffixes count up as _1, _2 and so on until the name is unused there.
        string fileExtension = isJPeg ? ".jpg" : ".png";
        // For example, if IMG_1.png and IMG_1_1.png both exist, the suggested name becomes
        // IMG_1_2.
        string candidatePath = m_SaveSecretPath + uniqueName + fileExtension;
        while(File.Exists(candidatePath))
        {
            ++appender;
            uniqueName = fileName + "_"+appender.ToString();
            candidatePath = m_SaveSecretPath + uniqueName + fileExtension;
        }

        // The panel was just activated, so the create field normally receives the name.
        if (m_SaveSecretCreatedPanel.activeInHierarchy)
        {
            m_OutputFileNameInputField[(int)UIPath.eCREATE].text = uniqueName;
        }
        else
        {
            m_OutputFileNameInputField[(int)UIPath.eREVEAL].text = uniqueName;
        }

        // Validates the suggested name right away, which enables or disables the save buttons.
        OnSaveFileNameEdit();
    }

    public void OnGotoScrollingInputPanel()
    {
        m_ScrollingInputPanel.SetActive(true);

        // Done is only clickable while the entry holds text. OnInputValueChanged keeps this up to
        // date as the user types.
        m_WriteTextDoneButton.interactable = !string.IsNullOrEmpty(m_InputFieldMainEntry.text);
    }

    public void OnGotoWebCamPanel()
    {
        m_DeviceCameraController.transform.parent.gameObject.SetActive(true);
    }

    /// <summary>
    /// The active panel decides what is being picked: a carrier image when the secret-chosen panel
    /// is up, a secret under the create panel, and otherwise an image to reveal from.
    /// </summary>
    public void OnGotoFileBrowser(bool imagesOnly)
    {
        // With this flag set, the image filter accepts jpg, png and jpeg. Otherwise it would
        // accept png only.
        bool hard_limit_input_files_only_for_now = true;

        string title, folder;

        if (m_SecretChosenPanel.activeInHierarchy == true)
        {
            m_BaseImageFileName = string.Empty;

            title = Lang.Get("L_CHOOSEBASEIMAGE");
            folder = m_CreatePath;
        }
        else if (m_CreateSecretPanel.activeInHierarchy == true)
        {
            // Non-image secrets require the full version. Without it, the buy panel opens instead
            // of the browser.
            if (!imagesOnly && !m_Purchaser.IsPurchasedFullVersion)
            {
                OnGotoBuyPanel();
                return;
            }

            title = Lang.Get("L_CHOOSESECRETFILE");
            folder = m_CreatePath;
        }
        else
        {
            title = Lang.Get("L_CHOOSEIMAGEWITHSECRET");
            folder = m_RevealPath;
        }

        string[] extensions;
        if (imagesOnly)
        {
            extensions = hard_limit_input_files_only_for_now ? new string[] { "jpg", "png", "jpeg" } : new string[] { "png" };
        }
        else
        {
            extensions = new string[] { "*" }; //we should be able to embed any file type - big/small/zero sized/etc
        }

        // The callback decides how FileChosen treats the pick, as an image or as an arbitrary
        // file.
        Action<string[]> method = imagesOnly ? OnImageFileChosen : OnFileChosen;

        _fileBrowser.Open(title, folder, extensions, method);
    }

    void OnImageFileChosen(string[] filePaths)
    {
        // Only the first selected path is used. An empty selection is reported as a file access
        // failure.
        if (filePaths.Length > 0)
        {
            StartCoroutine(FileChosen(filePaths[0], true));
        }
        else
        {
            m_FailedAuthorisationPanel.SetActive(true);
            m_FailedAuthorisationText.text = Lang.Get("L_FILEACCESSFAILED");
        }
    }

    void OnFileChosen(string[] filePaths)
    {
        if (filePaths.Length > 0)
        {
            StartCoroutine(FileChosen(filePaths[0], false));
        }
        else
        {
            m_FailedAuthorisationPanel.SetActive(true);
            m_FailedAuthorisationText.text = Lang.Get("L_FILEACCESSFAILED");
        }
    }
    public void TakePhoto()
    {
        m_DeviceCameraController.TakePhoto(OnPhotoTaken);
    }
    public void SwitchCameras()
    {
        m_DeviceCameraController.SwitchCameras();
    }
    void OnPhotoTaken(Texture2D texture)
    {
        // Shows the processing panel before the work starts when the photo is going to be the
        // carrier.
        if (m_SecretChosenPanel.activeInHierarchy)
        {
            m_ProcessingSavePanel.SetActive(true);
        }

        try
        {
            // The texture is adjusted before its pixels are read for either use.
            Utils.EnsureTextureIsUnityCompatible(texture);

            if (m_SecretChosenPanel.activeInHierarchy)
            {
                m_EmbedImageTypeOption = EmbedImageType.eTAKE_PHOTO;

                // The photo is copied into two RGBA32 textures, a working one and an untouched
                // original, and the embed starts at once.
                m_SaveSecretIntoTexture = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
                Color[] pix = texture.GetPixels();
                m_SaveSecretIntoTexture.SetPixels(pix);
                m_SaveSecretIntoTexture.Apply();

                _saveSecretIntoTexture_ORIG = new Texture2D(m_SaveSecretIntoTexture.width, m_SaveSecretIntoTexture.height, TextureFormat.RGBA32, false);
                _saveSecretIntoTexture_ORIG.SetPixels(pix);
                _saveSecretIntoTexture_ORIG.Apply();

                OnGotoMakeEmbeddedSecret();
            }
            else if (m_CreateSecretPanel.activeInHierarchy)
            {
                // Under the create panel the photo is the secret. It is kept as a texture and only
                // encoded to JPEG when embedding starts.
                m_SecretTypeOption = SecretType.eTAKE_PHOTO;

                ApplyThumbnail(texture, ref m_SecretThumbnail);

                m_ImageAsSecretTexture = texture;

                m_SecretChosenPanel.SetActive(true);
            }
            // The camera view closes on success and in the catch below.
            m_DeviceCameraController.transform.parent.gameObject.SetActive(false);
        }
        catch
        {
            if (m_ProcessingSavePanel.activeInHierarchy)
            {
                m_ProcessingSavePanel.SetActive(false);
            }

            m_DeviceCameraController.transform.parent.gameObject.SetActive(false);

            // Code 15 and a generic message are set only if nothing else has posted an error.
            if (string.IsNullOrEmpty(m_NewErrorMessage))
            {
                Utils.LogError(15, ref m_LogErrorCode);
                m_NewErrorMessage = Lang.Get("L_ERRORUNKNOWN");
            }
        }
    }

    /// <summary>
    /// User has pressed on the image preview
    /// </summary>
    public void OnThumbnailPressed()
    {
        // In the reveal flow, an image viewer opens if a revealed texture exists; otherwise the
        // text viewer opens when there is text to show.
        if(m_RevealSecretPanel.activeInHierarchy)
        {
            if (m_SaveSecretRevealedTexture != null)
            {
                m_ImageViewerPanel.SetActive(true);
            }
            else if (m_TextViewerPanelText.text!=string.Empty)
            {
                m_TextViewerPanel.SetActive(true);
            }
        }
        else 
        if(m_SecretChosenPanel.activeInHierarchy)
        {
            // A plain-file secret has no preview, so the viewer opens only when some texture
            // exists for it.
            if (m_SecretTypeOption != SecretType.eSELECT_FILE || (m_ImageAsSecretTexture != null || m_SaveSecretCreatedTexture != null))
            {
                // A typed secret is previewed as text, unless the created-image panel is up, in
                // which case the finished carrier image is shown instead.
                if (!m_SaveSecretCreatedPanel.activeInHierarchy && m_SecretTypeOption == SecretType.eWRITE_MESSAGE)
                {
                    m_TextViewerPanelText.text = m_InputFieldMainEntry.text;
                    m_TextViewerPanel.SetActive(true);
                }
                else
                {
                    Texture2D tex = m_SaveSecretCreatedPanel.activeInHierarchy ? m_SaveSecretCreatedTexture : m_ImageAsSecretTexture;

                    Sprite sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.zero);
                    if (sprite != null)
                    {
                        SetImageViewerPanelImage(sprite);
                        m_ImageViewerPanel.SetActive(true);
                    }
                }
            }
        }
    }

    //Called when a good input has been collected
    public void OnInputTaken()
    {
        // The text is encoded here as raw UTF-16 bytes, the same way MakeEmbeddedSecret_Text
        // encodes it again before embedding.
        m_SecretTypeOption = SecretType.eWRITE_MESSAGE;

        string text = m_InputFieldMainEntry.text;
        m_SecretBytes = new byte[text.Length * sizeof(char)];
        Buffer.BlockCopy(text.ToCharArray(), 0, m_SecretBytes, 0, m_SecretBytes.Length);

        RectTransform rectTrans = m_InputFieldMainEntry.transform.parent.GetComponent<RectTransform>();
        Vector3[] corners = new Vector3[4];
        rectTrans.GetWorldCorners(corners);
        Vector3 scaleUpVec3 = corners[2] - corners[0];

        // The input area's world corners give the screen rectangle to capture, in the same way as
        // the text-viewer capture in OnGoBack.
        RectInt rectInt = new RectInt((int)corners[0].x, (int)corners[0].y, (int)scaleUpVec3.x, (int)scaleUpVec3.y);
        // Because the scrolling input panel is still active, TakeScreenshot also stores the
        // capture as m_ImageAsSecretTexture and closes that panel.
        StartCoroutine(TakeScreenshot(rectInt, m_SecretThumbnail));

        if (m_CreateSecretPanel.activeInHierarchy == true)
        {
            m_SecretChosenPanel.SetActive(true);
        }
    }

    public void OnInputValueChanged()
    {
        m_WriteTextDoneButton.interactable = !string.IsNullOrEmpty(m_InputFieldMainEntry.text);
    }

    string BuildImagePathString()
    {
        // The reveal panel being active selects the reveal save folder. For example, name IMG_1
        // with extension png gives the folder followed by IMG_1.png.
        string saveFolder = m_RevealSecretPanel.activeInHierarchy ? m_SaveRevealPath : m_SaveSecretPath;

        if (string.IsNullOrEmpty(m_OutputFileNameExtension))
        {
            return saveFolder + m_OutputFileNameText;
        }
        else
        {
            return saveFolder + m_OutputFileNameText + "." + m_OutputFileNameExtension;
        }
    }

    /// <summary>
    /// Loads a chosen file and routes it by the active panel: carrier image, secret, or image to
    /// reveal from. Failures jump to L1 for the error panel, and both outcomes meet at L2, where
    /// sleep is restored.
    /// </summary>
    IEnumerator FileChosen(string filePath, bool imagesOnly)
    {
        //WRITE SECRET PANEL
        if (m_SecretChosenPanel.activeInHierarchy == true)
        {
            // Shows the processing panel right away when the file is going to be the carrier.
            m_ProcessingSavePanel.SetActive(true);
        }

        _lastFileChosen = filePath;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        yield return null;

        // Captured after the first frame wait. After an error, L1 uses it to pick a create or a
        // reveal failure title.
        bool isCreateFlow = m_SecretChosenPanel.activeInHierarchy == true || m_CreateSecretPanel.activeInHierarchy == true;

        FileInfo fileInfo = null;
        try
        {
            fileInfo = new FileInfo(filePath);
        }
        catch
        {
            fileInfo = null;
        }

        if (fileInfo != null)
        {
            // The folder of the chosen file becomes the new default for its flow and is persisted
            // to OptionsData.
            var directory = Path.GetDirectoryName(filePath) + "/";
            if (Directory.Exists(directory))
            {
                if (m_CreateSecretPanel.activeInHierarchy == true)
                {
                    OptionsData.SetString("CreateDirectory", directory);
                    m_CreatePath = directory;
                }
                else
                {
                    OptionsData.SetString("RevealDirectory", directory);
                    m_RevealPath = directory;
                }
            }

            bool isZero = fileInfo.Length == 0;
            // Files over 100 MiB (104,857,600 bytes) and empty files are rejected before any read.
            if (fileInfo.Length > 100 * 1024 * 1024 || isZero)
            {
                if (isZero)
                {
                    m_NewErrorMessage = Lang.Get("L_ERRORFILESIZEZERO");
                }
                else
                {
                    m_NewErrorMessage = Lang.Get("L_ERRORFILELIMIT");
                }

                if (m_SecretChosenPanel.activeInHierarchy == true)
                {
                    m_EmbedImageTypeOption = EmbedImageType.eSELECT_IMAGE;
                    goto L1;
                }
                else
                {
                    m_EmbedImageTypeOption = EmbedImageType.eSELECT_IMAGE;
                    goto L1;
                }
            }
        }

        byte[] fileData;

        try
        {
            // Cached download data takes precedence over reading from disk.
            if (m_BrowserCache.ContainsKey(filePath))
            {
                fileData = m_BrowserCache[filePath].downloadHandler.data;
            }
            else
            {
                fileData = File.ReadAllBytes(filePath);
            }
        }
        catch
        {
            m_NewErrorMessage = Lang.Get("L_ERRORFAILREAD");

            if (m_SecretChosenPanel.activeInHierarchy == true)
            {
                m_EmbedImageTypeOption = EmbedImageType.eSELECT_IMAGE;
                goto L1;
            }
            else
            {
                m_EmbedImageTypeOption = EmbedImageType.eSELECT_IMAGE;
                goto L1;
            }
        }

        yield return null;

        bool isValidImage = false;
        Texture2D rawTexture;

        try
        {
            rawTexture = new Texture2D(2, 2);
            bool imageLoadedSuccess = rawTexture.LoadImage(fileData);
            // A file counts as a valid image only if it decodes and neither dimension equals 8.
            isValidImage = imageLoadedSuccess && rawTexture.width != 8 && rawTexture.height != 8;
        }
        catch
        {
            Utils.LogError(16, ref m_LogErrorCode);
            m_NewErrorMessage = Lang.Get("L_ERRORINVALIDIMAGE");
            goto L1;            
        }

        yield return null;

        // Only files used for creating are adjusted. Reveal files are only checked for validity.
        if (isCreateFlow)
        {
            Utils.EnsureTextureIsUnityCompatible(rawTexture);
            yield return null;
        }

        try
        {
            if (m_SecretChosenPanel.activeInHierarchy == true)
            {
                m_EmbedImageTypeOption = EmbedImageType.eSELECT_IMAGE;

                // An invalid carrier is rejected before any texture copies are made.
                if (!isValidImage)
                {
                    m_NewErrorMessage = Lang.Get("L_ERRORINVALIDIMAGE");
                    Destroy(rawTexture);
                    goto L1;
                }

                m_SaveSecretIntoTexture = new Texture2D(rawTexture.width, rawTexture.height, TextureFormat.RGBA32, false);

                Color[] pix = rawTexture.GetPixels();

                m_SaveSecretIntoTexture.SetPixels(pix);
                m_SaveSecretIntoTexture.Apply();

                _saveSecretIntoTexture_ORIG = new Texture2D(m_SaveSecretIntoTexture.width, m_SaveSecretIntoTexture.height, TextureFormat.RGBA32, false);

                _saveSecretIntoTexture_ORIG.SetPixels(pix);
                _saveSecretIntoTexture_ORIG.Apply();

                // The carrier's name without extension becomes the suggested output name.
                m_BaseImageFileName = Path.GetFileNameWithoutExtension(filePath);

                OnGotoMakeEmbeddedSecret();
            }
            else if (m_CreateSecretPanel.activeInHierarchy == true)
            {
                // The kind of secret is set from the browser filter that produced the file.
                m_SecretTypeOption = imagesOnly ? SecretType.eSELECT_IMAGE : SecretType.eSELECT_FILE;

                m_FilePathToEmbed = filePath;

                string fileExtension = Path.GetExtension(filePath).ToLower().Replace(".", "");
                fileExtension = fileExtension.Substring(0, Math.Min(256, fileExtension.Length));

                // Image secrets get a thumbnail from an RGBA32 copy, kept as
                // m_ImageAsSecretTexture for the viewer. Other files show the generic data icon
                // and their extension.
                if (string.Equals(fileExtension, "jpg", System.StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(fileExtension, "png", System.StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(fileExtension, "jpeg", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (!isValidImage)
                    {
                        m_NewErrorMessage = Lang.Get("L_ERRORINVALIDIMAGE");
                        Destroy(rawTexture);
                        goto L1;
                    }

                    Texture2D textureNoAlpha = new Texture2D(rawTexture.width, rawTexture.height, TextureFormat.RGBA32, false);
                    textureNoAlpha.SetPixels(rawTexture.GetPixels());
                    textureNoAlpha.Apply();

                    ApplyThumbnail(textureNoAlpha, ref m_SecretThumbnail);

                    m_ImageAsSecretTexture = textureNoAlpha;
                }
                else
                {
                    ApplyThumbnail(m_DataFileTexture, ref m_SecretThumbnail);

                    m_ExtensionText[(int)UIPath.eCREATE].text = fileExtension;
                }

                // Secrets are stored as the raw file bytes, so image files are embedded unchanged,
                // not re-encoded.
                m_SecretBytes = fileData;

                m_SecretChosenPanel.SetActive(true);
            }
            else
            {
                // In the reveal flow the file is only checked for validity here. Its bytes are
                // read again when the password is submitted.
                if(!isValidImage)
                {
                    m_NewErrorMessage = Lang.Get("L_ERRORINVALIDIMAGE");
                    Destroy(rawTexture);
                    goto L1;
                }

                m_RevealSecretPanel.SetActive(true);

                // The last reveal password is restored and stored back through OnPasswordEdit.
                m_EnterPasswordInputField[(int)UIPath.eREVEAL].text = m_RevealPassword;
                OnPasswordEdit();
            }

            // The decoded texture was only needed for checks and copies, and is destroyed on
            // success.
            Destroy(rawTexture);

        }
        catch
        {
            // Code 17 is logged only if no earlier code was recorded.
            if (m_LogErrorCode == 0) Utils.LogError(17, ref m_LogErrorCode);

            goto L1;
        }

        goto L2;
    // Error exit: the processing panel is removed and the error panel shows a create or reveal
    // failure title.
    L1:

        if (m_ProcessingSavePanel.activeInHierarchy) m_ProcessingSavePanel.SetActive(false);

        if (isCreateFlow)
        {
            m_NewErrorTitle = Lang.Get("L_CREATEFAILED");
        }
        else
        {
            m_NewErrorTitle = Lang.Get("L_REVEALFAILED");
        }
        m_ErrorPanel.SetActive(true);

    // Reached by both the success and the error path, so the sleep timeout is always restored
    // here.
    L2:

        Screen.sleepTimeout = m_DefaultSleepTimeout;
    }
    
    public void OnPasswordEdit()
    {
        InputField inputField = null;

        // Only the flow whose panel is active stores the text. With neither panel active, nothing
        // is saved.
        if (m_CreateSecretPanel.activeInHierarchy)
        {
            inputField = m_EnterPasswordInputField[(int)UIPath.eCREATE];
            m_CreatePassword = inputField.text;
        }
        else if (m_RevealSecretPanel.activeInHierarchy)
        {
            inputField = m_EnterPasswordInputField[(int)UIPath.eREVEAL];
            m_RevealPassword = inputField.text;
        }

        if (inputField != null)
        {
            // The field's text is also copied into the first Text component found under the field.
            Text[] allText = inputField.GetComponentsInChildren<Text>();
            if (allText != null && allText.Length > 0)
            {
                allText[0].text = inputField.text;
            }
        }
    }

    public void OnRevealPasswordChosen()
    {
        // The coroutine waits a frame before reading, so the texture field below is cleared before
        // extraction starts.
        StartCoroutine(RevealEmbeddedSecret(_lastFileChosen));
        m_SaveSecretRevealedTexture = null;

        m_ProcessingRevealPanel.SetActive(true);
    }

    public void OnSaveFileNameEdit()
    {
        // The created file's extension comes from the embedder type. In the reveal flow, the
        // extension set by the extract callback is kept.
        if (m_SaveSecretCreatedPanel.activeInHierarchy)
        {
            string extension = _embedder is EmbedderJPG ? "jpg" : "png";

            m_OutputFileNameText = m_OutputFileNameInputField[(int)UIPath.eCREATE].text;
            m_OutputFileNameExtension = extension;
        }
        else
        {
            m_OutputFileNameText = m_OutputFileNameInputField[(int)UIPath.eREVEAL].text;
        }

        // Without the full version, the reveal save buttons stay clickable and no validation runs,
        // because OnSavePressed sends the user to the buy panel.
        if (m_RevealSecretPanel.activeInHierarchy && !m_Purchaser.IsPurchasedFullVersion)
        {
            foreach (Button button in m_SaveImageButtons)
            {
                button.interactable = true;
            }
            foreach (TMP_Text validationText in m_FileNameValidationTexts)
            {
                if (string.IsNullOrEmpty(m_OutputFileNameText))
                {
                    validationText.text = "";
                }
            }

            return;
        }

        // Saving is allowed only for a valid name that does not already exist in the target
        // folder. For example, secret.txt already present in the reveal folder disables the
        // buttons and shows the orange-red message.
        bool hasFileName = IsFileNameValid(m_OutputFileNameText + "." + m_OutputFileNameExtension);
        bool fileExists = File.Exists(BuildImagePathString());
        bool ok = hasFileName && !fileExists;

        foreach (Button button in m_SaveImageButtons)
        {
            button.interactable = ok;
        }

        foreach (TMP_Text validationText in m_FileNameValidationTexts)
        {
            if (string.IsNullOrEmpty(m_OutputFileNameText))
            {
                validationText.text = "";
            }
            else if (ok)
            {
                validationText.text = Lang.Get("L_OK");
                validationText.color = Color.white;
            }
            else
            {
                validationText.text = fileExists ? Lang.Get("L_VALIDATIONNOEXISTS") : Lang.Get("L_VALIDATIONNOFILENAME");
                validationText.color = new Color(0.98f, 0.267f, 0f);
            }
        }
    }

    /// <summary>
    /// User has pressed the save button
    /// </summary>
    public void OnSavePressed()
    {
        // Revealed secrets can only be saved with the full version.
        if (m_RevealSecretPanel.activeInHierarchy && !m_Purchaser.IsPurchasedFullVersion)
        {
            OnGotoBuyPanel();
            return;
        }

        m_FinalImagePath = BuildImagePathString();

        try
        {
            // The platform save dialog receives the suggested path and the bytes. Exceptions
            // thrown while opening it are shown as an access failure.
            _fileBrowser.Save(Lang.Get("L_SAVEFILE"), m_FinalImagePath, m_FinalSaveData, OnSavePressedCallback);
        }
        catch
        {
            m_FailedAuthorisationPanel.SetActive(true);
            m_FailedAuthorisationText.text = Lang.Get("L_FILEACCESSFAILED");
        }
    }

    void OnSavePressedCallback(bool result, string savedFilePath)
    {
        if (result == false)
        {
            m_FailedAuthorisationPanel.SetActive(true);
            m_FailedAuthorisationText.text = Lang.Get("L_FILEACCESSFAILED");
            return;
        }

        // The path actually written is remembered for OnSendEmail.
        _sendEmailPath = savedFilePath;

        m_SaveResultTitleText.text = Lang.Get(result ? "L_SECRETSAVED" : "L_SAVEFAILED");
        // The completion panel uses its two-button layout after creating and its one-button layout
        // after revealing.
        m_MakeSecretCompletePanel_1Button.SetActive (m_SaveSecretCreatedPanel.activeInHierarchy == false);
        m_MakeSecretCompletePanel_2Buttons.SetActive(m_SaveSecretCreatedPanel.activeInHierarchy == true);
        // Shows only the file name of the saved path, or the full requested path if the dialog
        // returned none.
        m_FinalImagePathText.text = savedFilePath != null ? Path.GetFileName(savedFilePath) : m_FinalImagePath;
        m_MakeSecretCompletePanel.SetActive(true);
    }

    public void OnBuyUpgrade()
    {
        m_Purchaser.Buy(OnBuyUpgradeFinished);
    }

    private void OnBuyUpgradeFinished(Product product)
    {
        // A null product means the purchase failed. The UI is refreshed and the buy panel closed
        // either way.
        if (product == null)
        {
            m_NewErrorMessage = Lang.Get("L_INAPPPURCHASINGFAILED");
            m_NewErrorTitle = Lang.Get("L_PURCHASEFAILED");
            m_ErrorPanel.SetActive(true);
        }

        UpdatePurchasingUI();
        m_BuyPanel.SetActive(false);
    }

    private IEnumerator GetProduct()
    {
        // WaitUntil checks the flag once per frame.
        yield return new WaitUntil(() => m_Purchaser.IsInitialized);

        UpdatePurchasingUI();
    }

    //Shows the buy button and the lock icons while the full version has not been bought
    private void UpdatePurchasingUI()
    {
        // Each lock icon and its default image are shown as opposites.
        bool showLock = !m_Purchaser.IsPurchasedFullVersion;
        m_BuyButton.gameObject.SetActive(showLock);
        m_CreateSecretFileButtonLockImage.gameObject.SetActive(showLock);
        m_CreateSecretFileButtonDefaultImage.gameObject.SetActive(!showLock);
        m_SecretRevealedSaveButtonLockImage.gameObject.SetActive(showLock);
        m_SecretRevealedSaveButtonDefaultImage.gameObject.SetActive(!showLock);

        //Also reset our save buttons
        OnSaveFileNameEdit();
    }

    public void OnGotoHome()
    {
        // Handled in priority order: close the access-failure overlay, reset when no error is
        // shown, reopen the carrier source after an error at the carrier step, or otherwise just
        // close the error.
        if (m_FailedAuthorisationPanel.activeInHierarchy == true)
        {
            m_FailedAuthorisationPanel.SetActive(false);
        }
        else
        if (m_ErrorPanel.activeInHierarchy == false)
        {
            Reset();
        }
        else if (m_SecretChosenPanel.activeInHierarchy)
        {
            m_ErrorPanel.SetActive(false);
            OnGotoLastSelectedEmbedOption();
        }
        else if(m_ErrorPanel.activeInHierarchy)
        {
            m_ErrorPanel.SetActive(false);
        }
    }
    public void OnSendEmail()
    {
        // Attaches the file from the last successful save.
        string path = _sendEmailPath;

        string storeLink = "https://play.google.com/store/apps/details?id=com.Melvotro.AESSafeSnap";
        // The body is the localised message, a newline, and the store link.
        string body = Lang.Get("L_EMAILBODY")
                       + "\n"
                       + storeLink;

        _sendMail.Send(Lang.Get("L_PHOTO"), body, path);
    }

    IEnumerator TakeScreenshot(RectInt rectInt, Image outImage)
    {
        // ReadPixels needs the finished frame, so the capture waits for the end of the frame.
        yield return new WaitForEndOfFrame();

        try
        {
            Texture2D screenshotTexture = new Texture2D( rectInt.width, rectInt.height, TextureFormat.RGB24, false );
            Rect region = new Rect( rectInt.x, rectInt.y, rectInt.width, rectInt.height );
            // Copies the given screen rectangle into an RGB24 texture of the same size.
            screenshotTexture.ReadPixels( region, 0, 0 );
            screenshotTexture.Apply();

            ApplyThumbnail( screenshotTexture, ref outImage );

            // After capturing typed input, the screenshot becomes the secret's image and the input
            // page closes.
            if (m_ScrollingInputPanel.activeInHierarchy == true)
            {
                m_ImageAsSecretTexture = screenshotTexture;
                m_ScrollingInputPanel.SetActive( false );
            }
            else
            if (m_RevealSecretPanel.activeInHierarchy == true)
            {
                // A reveal success is recorded only when the save panel was not already open, so
                // the text path counts once per reveal.
                if (!m_SaveSecretRevealedPanel.activeInHierarchy)
                {
                    int revealCount = OptionsData.GetInt("RevealCount", 0);
                    CustomAnalytics.RevealSuccessEvent revealSuccessEvent = new()
                    {
                        ImageSize = m_FinalSaveData.Length.ToString(),
                        RevealCount = revealCount
                    };
                    AnalyticsService.Instance.RecordEvent(revealSuccessEvent);
                    OptionsData.SetInt("RevealCount", revealCount + 1);
                }

                m_SaveSecretRevealedPanel.SetActive( true );
                m_TextViewerPanel.SetActive(false);
            }
        }
        catch
        {
            Utils.LogError(18, ref m_LogErrorCode);
        }
    }

    void GetThumbnailDimensions(Texture2D texture, Vector2 maxSize, out float thumbnailWidth, out float thumbnailHeight)
    {
        // The texture is scaled uniformly to fit the box. For example, 400x200 in a 100x100 box
        // gives scale min(0.25, 0.5) = 0.25, so 100x50.
        float scale = Mathf.Min(maxSize.x / texture.width, maxSize.y / texture.height);

        thumbnailWidth = texture.width * scale;
        thumbnailHeight = texture.height * scale;
    }

    void ApplyThumbnail(Texture2D screenshotTexture, ref Image imageToApplyTo)
    {
        // The box limit is the size of the Image's parent, and the Image itself is resized to the
        // fitted size.
        RectTransform imageRectTrans = imageToApplyTo.transform.parent.GetComponent<RectTransform>();

        Vector2 maxSize = new Vector2(imageRectTrans.rect.width, imageRectTrans.rect.height);

        float width, height;
        GetThumbnailDimensions(screenshotTexture, maxSize, out width, out height);

        try
        {
            // The sprite covers the whole texture with a bottom-left pivot. A failure logs code 19
            // and leaves the Image unchanged.
            Sprite sprite = Sprite.Create(screenshotTexture, new Rect(0.0f, 0.0f, screenshotTexture.width, screenshotTexture.height), Vector2.zero);
            if (sprite != null)
            {
                imageToApplyTo.sprite = sprite;
                imageToApplyTo.rectTransform.sizeDelta = new Vector2(width, height);
            }
        }
        catch
        {
            Utils.LogError(19, ref m_LogErrorCode);
        }
    }

    bool IsFileNameValid(string fileName)
    {
        FileInfo fileInfo = null;

        // The characters checked are those of m_OutputFileNameText, not the parameter. An empty
        // name is always invalid.
        if (!string.IsNullOrEmpty(m_OutputFileNameText))
        {
            char[] invalidPathChars = Path.GetInvalidPathChars();
            char[] invalidFilenameChars = Path.GetInvalidFileNameChars();

            bool hasInvalidPathChars = m_OutputFileNameText.IndexOfAny(invalidPathChars) != -1;
            bool hasInvalidFilenameChars = m_OutputFileNameText.IndexOfAny(invalidFilenameChars) != -1;

            if (!hasInvalidPathChars && !hasInvalidFilenameChars)
            {
                try
                {
                    // Building a FileInfo from the full name is the final check. Any of the three
                    // listed exceptions makes the name invalid.
                    fileInfo = new FileInfo(fileName);
                }
                catch (ArgumentException) { }
                catch (PathTooLongException) { }
                catch (NotSupportedException) { }
            }
        }

        if (fileInfo == null)
        {
            return false;
        }

        return true;
    }

    #region Ad

    public void LoadAd()
    {
        // Requests an ad for the stored unit. The outcome arrives in OnUnityAdsAdLoaded or
        // OnUnityAdsFailedToLoad.
        Debug.Log("Loading Ad: " + _adUnitId);
        Advertisement.Load(_adUnitId, this);
    }

    public void OnUnityAdsAdLoaded(string adUnitId)
    {
        Debug.Log("Ad Loaded: " + adUnitId);
    }

    void ShowAd(Action<ShowResult> onAdfinished)
    {
        // The continuation is stored before deciding, so the ad callbacks can run it later.
        m_onAdFinished = onAdfinished;

        // The count is read before it is increased. Ads show only without the full version, from a
        // count of 11, and on multiples of 3, so first at 12, then 15, 18 and so on.
        int usageCount = OptionsData.GetInt("UsageCount",0);
        OptionsData.SetInt("UsageCount", usageCount + 1);

        //show ad every 3 uses
        if (!(m_Purchaser.IsPurchasedFullVersion || usageCount < 11) && usageCount % 3 == 0)
        {
            Advertisement.Show(_adUnitId, this);
        }
        else
        {
            // When no ad is due, the continuation runs synchronously inside this call.
            onAdfinished(ShowResult.Finished);   
        }
    }
    public void OnUnityAdsShowComplete(string adUnitId, UnityAdsShowCompletionState showCompletionState)
    {
        // The finish callback is taken before another ad is loaded, so a failed load can't run
        // the finished flow again.
        Action<ShowResult> onAdFinished = m_onAdFinished;
        // The continuation runs whatever the completion state. Only a completed show of this unit
        // loads the next ad.
        m_onAdFinished = null;
        if (adUnitId.Equals(_adUnitId) && showCompletionState.Equals(UnityAdsShowCompletionState.COMPLETED))
        {
            Debug.Log("Unity Ads Rewarded Ad Completed");

            // Load another ad:
            Advertisement.Load(_adUnitId, this);
        }

        onAdFinished?.Invoke(ShowResult.Finished);
    }

    public void OnUnityAdsFailedToLoad(string adUnitId, UnityAdsLoadError error, string message)
    {
        Debug.Log($"Error loading Ad Unit {adUnitId}: {error.ToString()} - {message}");

        // A pending continuation still runs, so the flow continues without the ad.
        m_onAdFinished?.Invoke(ShowResult.Finished);
    }

    public void OnUnityAdsShowFailure(string adUnitId, UnityAdsShowError error, string message)
    {
        Debug.Log($"Error showing Ad Unit {adUnitId}: {error.ToString()} - {message}");

        // A show failure continues the flow in the same way as a finished ad.
        m_onAdFinished?.Invoke(ShowResult.Finished);
    }

    public void OnUnityAdsShowStart(string adUnitId)
    {
    }

    public void OnUnityAdsShowClick(string adUnitId)
    {

    }

    private void OnCreateAdFinished(ShowResult result)
    {
        // Create flow ending: stops the loading animation, restores sleep, then opens the save
        // panel with a suggested name.
        m_LoadingAnim.gameObject.SetActive(false);
        Screen.sleepTimeout = m_DefaultSleepTimeout;
        OnGotoSaveSecretCreatedPanel();
    }


    private void OnRevealTextAdFinished(ShowResult result)
    {
        m_LoadingAnim.gameObject.SetActive(false);
        Screen.sleepTimeout = m_DefaultSleepTimeout;
        // Ends the processing overlay and shows the decoded text in the text viewer.
        m_ProcessingRevealPanel.SetActive(false);
        m_TextViewerPanel.SetActive(true);
    }

    private void OnRevealBinaryAdFinished(ShowResult result)
    {
        m_LoadingAnim.gameObject.SetActive(false);
        Screen.sleepTimeout = m_DefaultSleepTimeout;
        m_ProcessingRevealPanel.SetActive(false);
        // Binary secrets go straight to the save panel. Thumbnail and analytics were set before
        // the ad.
        m_SaveSecretRevealedPanel.SetActive(true);
    }

    private void OnRevealImageAdFinished(ShowResult result)
    {
        // Thumbnail and viewer sprite are built from the revealed texture, which is the resized
        // copy when the format needed converting.
        ApplyThumbnail(m_SaveSecretRevealedTexture, ref m_FinalImageThumbnail[(int)UIPath.eREVEAL]);

        SetImageViewerPanelImage(Sprite.Create(m_SaveSecretRevealedTexture, new Rect(0.0f, 0.0f, m_SaveSecretRevealedTexture.width, m_SaveSecretRevealedTexture.height), Vector2.zero));

        m_LoadingAnim.gameObject.SetActive(false);
        Screen.sleepTimeout = m_DefaultSleepTimeout;
        m_ProcessingRevealPanel.SetActive(false);
        m_ImageViewerPanel.SetActive(true);
    }

    #endregion
}
