using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the start's scene from typed sessions, as a user does, and checks what the screen shows.
    /// Each test gets its own folder as HOME (the app saves to $HOME/Pictures) and SNAPCRYPT_DATA.
    /// </summary>
    [Collection("Engine")]
    public class SceneTests : IDisposable
    {
        static readonly string[] Message = { "OnGotoScrollingInputPanel", "type m_InputFieldMainEntry Meet me at noon", "OnInputTaken" };

        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "snapcrypt-scene-" + Guid.NewGuid().ToString("N"));
        readonly string m_Home = Environment.GetEnvironmentVariable("HOME");
        readonly TextReader m_In = Console.In;
        readonly TextWriter m_Out = Console.Out;
        readonly TextWriter m_Err = Console.Error;

        public SceneTests()
        {
            // On Linux the Pictures and Documents folders are used only when they exist.
            Directory.CreateDirectory(Path.Combine(m_Dir, "Pictures"));
            Directory.CreateDirectory(Path.Combine(m_Dir, "Documents"));
            Environment.SetEnvironmentVariable("HOME", m_Dir);
            Environment.SetEnvironmentVariable("SNAPCRYPT_DATA", Path.Combine(m_Dir, "data"));
            File.WriteAllBytes(P("pic.png"), Noise(256, 256).EncodeToPNG());
            File.WriteAllBytes(P("pic.jpg"), Noise(256, 256).EncodeToJPG(95));
            File.WriteAllBytes(P("small.png"), Noise(24, 16).EncodeToPNG());
            File.WriteAllBytes(P("empty.png"), new byte[0]);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Console.SetIn(m_In);
            Console.SetOut(m_Out);
            Console.SetError(m_Err);
            Environment.SetEnvironmentVariable("HOME", m_Home);
            Environment.SetEnvironmentVariable("WEBCAM_IMAGE", null);
            Directory.Delete(m_Dir, true);
        }

        string P(string name) => Path.Combine(m_Dir, name);

        // Where the app saves a secret hidden in pic.*: the picture's name, as JPG, in Pictures.
        static string Saved => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "pic.jpg");

        static Texture2D Noise(int width, int height)
        {
            var random = new System.Random(width);
            var texture = new Texture2D(width, height);
            texture.SetPixels32(Enumerable.Range(0, width * height).Select(_ => new Color32((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256), 255)).ToArray());
            return texture;
        }

        /// <summary>Runs a session (file dialog paths included) through the start; returns all it printed and logged.</summary>
        string Run(params string[] lines)
        {
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            Scene.Build();
            Commands.Loop(Console.In, output, true);
            return output.ToString();
        }

        string[] Hide(string picture, params string[] secret) =>
            ["OnGotoMakeSecretPanel", "type m_EnterPasswordInputField[eCREATE] tulip42", .. secret, "OnGotoFileBrowser true", P(picture), "OnSavePressed"];

        static string[] Reveal(string password, string saved = null) =>
            ["OnGotoHome", "OnGotoFileBrowser true", saved ?? Saved, "type m_EnterPasswordInputField[eREVEAL] " + password, "OnRevealPasswordChosen"];

        static string Last(string output) => output.Substring(output.LastIndexOf("\n> ", StringComparison.Ordinal));

        // The topmost panel of a screen.
        static string Top(string screen)
        {
            int i = screen.LastIndexOf("[panel ", StringComparison.Ordinal) + 7;
            return screen.Substring(i, screen.IndexOf(']', i) - i);
        }

        [Fact]
        public void TypedMessageHiddenInPngIsSavedAndRevealed()
        {
            string output = Run([.. Hide("pic.png", Message), .. Reveal("tulip42")]);

            Assert.Contains("[panel m_MakeSecretCompletePanel] m_SaveResultTitleText: Secret saved | m_FinalImagePathText: pic.jpg", output);
            Assert.True(File.Exists(Saved));
            Assert.Contains("[panel m_TextViewerPanel] m_TextViewerPanelText: Meet me at noon", Last(output));
        }

        [Fact]
        public void CameraPhotoIsTheSecretOrThePicture()
        {
            // The stand-in camera shows a grey 640x480 frame.
            string secret = Run("OnGotoMakeSecretPanel", "OnGotoWebCamPanel", "TakePhoto", "OnGotoFileBrowser true", P("pic.png"));
            Assert.Contains("[panel CameraPanel] _cameraOrientation[Unknown]: 1440x1080", secret);
            Assert.Contains("m_SecretThumbnail: 400x300", Last(secret));
            Assert.Equal("m_SaveSecretCreatedPanel", Top(Last(secret)));

            Environment.SetEnvironmentVariable("WEBCAM_IMAGE", P("pic.png"));
            string picture = Run(["OnGotoMakeSecretPanel", .. Message, "OnGotoWebCamPanel", "TakePhoto"]);
            Assert.Equal("m_SaveSecretCreatedPanel", Top(Last(picture)));
            Assert.Contains("m_FinalImageThumbnail[eCREATE]: 400x400 | m_FilenameTitleText: File name (.jpg) | m_OutputFileNameInputField[eCREATE]: [IMG_", Last(picture));
        }

        [Fact]
        public void MessageHiddenInChosenJpgIsSaved()
        {
            string output = Run(Hide("pic.jpg", Message));

            Assert.Equal("m_MakeSecretCompletePanel", Top(Last(output)));
            Assert.True(File.Exists(Saved));
        }

        [Fact]
        public void RevealedPictureSecretShowsInImageViewer()
        {
            string output = Run([.. Hide("pic.png", "OnGotoFileBrowser true", P("small.png")), .. Reveal("tulip42"), "scroll 5"]);

            // 24x16 fitted to the 1920x1080 canvas, then zoomed halfway to twice that by the wheel.
            Assert.Contains("[panel m_ImageViewerPanel] _imageViewerOrientation[Unknown]: 1620x1080", output);
            Assert.Contains("[panel m_ImageViewerPanel] _imageViewerOrientation[Unknown]: 2430x1620", Last(output));
        }

        [Fact]
        public void AnotherPasswordFindsNoSecret()
        {
            string output = Run([.. Hide("pic.png", Message), .. Reveal("daisy7")]);

            Assert.Contains("[panel m_ErrorPanel] m_ErrorPanelTitleText: Could not reveal the secret | m_ErrorText: No secret found", Last(output));
        }

        [Fact]
        public void SecretTooLargeForThePictureIsSavedInALargerPng()
        {
            // A flat picture gives the JPG no coefficients to carry the secret, and 16x16 pixels are too few for the PNG.
            var flat = new Texture2D(16, 16);
            flat.SetPixels32(Enumerable.Repeat(new Color32(90, 140, 200, 255), 256).ToArray());
            File.WriteAllBytes(P("flat.png"), flat.EncodeToPNG());
            string saved = Path.Combine(Path.GetDirectoryName(Saved), "flat.png");

            string output = Run([.. Hide("flat.png", "OnGotoFileBrowser true", P("small.png")), .. Reveal("tulip42", saved)]);

            Assert.Contains("m_FilenameTitleText: File name (.png)", output);
            Assert.True(flat.LoadImage(File.ReadAllBytes(saved)));
            Assert.True(flat.width > 16);
            Assert.Contains("[panel m_ImageViewerPanel] _imageViewerOrientation[Unknown]: 1620x1080", Last(output));
        }

        [Fact]
        public void DialogOpensInTheRememberedFolder()
        {
            Run("OnGotoFileBrowser true", P("pic.png"));
            string output = Run("OnGotoFileBrowser true", "pic.png");

            Assert.Equal("m_RevealSecretPanel", Top(Last(output)));
        }

        [Fact]
        public void AdShowsFromTheTwelfthUseOnEveryThird()
        {
            OptionsData.SetInt("UsageCount", 11);
            string[] uses = Run([.. Hide("pic.png", Message), .. Reveal("tulip42")]).Split("> OnRevealPasswordChosen");

            Assert.DoesNotContain("Ad Completed", uses[0]);
            Assert.Contains("Unity Ads Rewarded Ad Completed", uses[1]);
        }

        [Fact]
        public void ZeroByteFileGivesItsError()
        {
            string output = Run("OnGotoFileBrowser true", P("empty.png"));

            Assert.Contains("[panel m_ErrorPanel] m_ErrorPanelTitleText: Could not reveal the secret | m_ErrorText: The file is empty", Last(output));
        }

        [Fact]
        public void FileSecretAndRevealedSaveNeedTheFullVersion()
        {
            string file = Run("OnGotoMakeSecretPanel", "OnGotoFileBrowser false", "OnBuyUpgrade");
            Assert.Contains("[panel m_BuyPanel] <OnBuyUpgrade>", file);
            Assert.Contains("[panel m_ErrorPanel] m_ErrorPanelTitleText: Purchase failed", Last(file));
            Assert.DoesNotContain("m_BuyPanel", Last(file));

            // The reveal's save opens the buy panel; Back to the home screen, where no save button is.
            string save = Run([.. Hide("pic.png", Message), .. Reveal("tulip42"), "key Escape", "OnSavePressed", "key Escape", "key Escape", "key Escape", "OnSavePressed"]);
            string[] saves = save.Split("> OnSavePressed");
            Assert.Equal("m_BuyPanel", Top(saves[2].Split("\n> ")[0]));
            Assert.Equal("HomePanel", Top(saves[3]));
            Assert.Contains("no button on the screen runs OnSavePressed", saves[3]);
            Assert.Empty(Directory.GetFiles(P("Documents")));
            Assert.Equal([Saved], Directory.GetFiles(P("Pictures")));
        }

        [Fact]
        public void SendEmailAttachesTheSavedPicture()
        {
            string output = Run([.. Hide("pic.png", Message), "OnSendEmail"]);

            Assert.Contains("Mail attachment: " + Saved, output);
        }

        [Fact]
        public void BackWalksToHomeAndQuitsThere()
        {
            string output = Run(["OnGotoMakeSecretPanel", .. Message, "OnGotoWebCamPanel", "key Escape", "key Escape", "key Escape", "key Escape", "key Escape", "OnGotoMakeSecretPanel"]);

            string[] screens = output.Split("> key Escape");
            Assert.Equal("CameraPanel", Top(screens[0]));
            Assert.Equal(["m_SecretChosenPanel", "m_ScrollingInputPanel", "m_CreateSecretPanel", "HomePanel", "HomePanel"], screens.Skip(1).Select(Top));
            Assert.True(Application.QuitRequested);
            Assert.Equal(2, output.Split("> OnGotoMakeSecretPanel").Length);
        }
    }
}
