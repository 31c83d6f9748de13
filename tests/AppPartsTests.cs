using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // The engine stand-in is one shared world, so these tests run one at a time with the other scene tests.
    [Collection("Engine")]
    public class AppPartsTests : IDisposable
    {
        public AppPartsTests() => EngineLoop.Reset();
        public void Dispose() => EngineLoop.Reset();

        static string SrcFolder([CallerFilePath] string here = "")
        {
            foreach (string start in new[] { Path.GetDirectoryName(here), Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (string d = start; !string.IsNullOrEmpty(d); d = Path.GetDirectoryName(d))
                    if (File.Exists(Path.Combine(d, "src", "SnapCrypt.cs"))) return Path.Combine(d, "src");
            throw new DirectoryNotFoundException("src folder not found");
        }

        [Fact]
        public void EveryTextKeyInTheCodeHasEnglishText()
        {
            // Every "L_..." literal, so keys chosen by an expression (Lang.Get(ok ? "L_A" : "L_B")) count too.
            var keys = new SortedSet<string>();
            foreach (string file in Directory.GetFiles(SrcFolder(), "*.cs", SearchOption.AllDirectories))
                foreach (Match m in Regex.Matches(File.ReadAllText(file), "\"(L_[A-Z0-9_]+)\""))
                    keys.Add(m.Groups[1].Value);

            Assert.Contains("L_ERRORNOSECRETFOUND", keys);
            Assert.Contains("L_SECRETSAVED", keys);
            foreach (string key in keys)
            {
                string text = Lang.Get(key);
                Assert.False(string.IsNullOrWhiteSpace(text) || text == key, "no text for " + key);
            }
        }

        [Fact]
        public void StoreAnswersUnpaidAndBuyCallsBackWithNull()
        {
            Purchaser purchaser = new GameObject("Purchaser").AddComponent<Purchaser>();
            Assert.True(purchaser.IsInitialized);
            Assert.False(purchaser.IsPurchasedFullVersion);

            bool called = false;
            Product bought = null;
            purchaser.Buy(p => { called = true; bought = p; });
            Assert.True(called);
            Assert.Null(bought);
            Assert.False(purchaser.IsPurchasedFullVersion);

            UnityPurchasing.StandInApprovesPurchases = true;
            try { purchaser.Buy(p => bought = p); }
            finally { UnityPurchasing.StandInApprovesPurchases = false; }
            Assert.NotNull(bought);
            Assert.True(purchaser.IsPurchasedFullVersion);
        }

        [Fact]
        public void TakePhotoCopiesTheCameraFrameAndSwitchCamerasMovesOn()
        {
            string dir = Path.Combine(Path.GetTempPath(), "appparts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string oldImage = Environment.GetEnvironmentVariable("WEBCAM_IMAGE");
            try
            {
                var frame = new Texture2D(40, 30, TextureFormat.RGBA32, false);
                var pixels = new Color32[40 * 30];
                for (int i = 0; i < pixels.Length; ++i) pixels[i] = new Color32((byte)(i % 40 * 6), (byte)(i / 40 * 8), 77, 255);
                frame.SetPixels32(pixels);
                frame.Apply();
                string png = Path.Combine(dir, "frame.png");
                File.WriteAllBytes(png, frame.EncodeToPNG());
                Environment.SetEnvironmentVariable("WEBCAM_IMAGE", png);

                RawImage image = new GameObject("CameraImage").AddComponent<FitToScreenRaw>().GetComponent<RawImage>();
                var go = new GameObject("Camera");
                go.SetActive(false);
                DeviceCameraController controller = go.AddComponent<DeviceCameraController>();
                controller.Image = image;
                go.SetActive(true);
                EngineLoop.RunFrame();

                // The 4:3 frame fills the 1920x1080 screen's height.
                Assert.Equal(new Vector2(1440, 1080), image.rectTransform.sizeDelta);
                Texture2D photo = null;
                controller.TakePhoto(t => photo = t);
                Assert.Equal((40, 30), (photo.width, photo.height));
                Assert.Equal(pixels, photo.GetPixels32());

                Assert.Equal("Back Camera", ((WebCamTexture)image.texture).deviceName);
                controller.SwitchCameras();
                Assert.Equal("Front Camera", ((WebCamTexture)image.texture).deviceName);
                Assert.True(((WebCamTexture)image.texture).isPlaying);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WEBCAM_IMAGE", oldImage);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void VideoTitleMovesItsMaskUnderJapaneseAndBackUnderEnglish()
        {
            string oldLang = Environment.GetEnvironmentVariable("LANG");
            try
            {
                Environment.SetEnvironmentVariable("LANG", "ja_JP.UTF-8");
                Lang.Update();

                var root = new GameObject("VideoTitle");
                root.SetActive(false);
                root.AddComponent<FixupVideoTitle>();
                var title = new GameObject("Title");
                title.transform.SetParent(root.transform);
                title.AddComponent<TextMeshProUGUI>();
                title.AddComponent<EnableTextOnVideoStart>();
                title.AddComponent<Mask>();
                var subMesh = new GameObject("SubMesh");
                subMesh.transform.SetParent(title.transform);
                subMesh.AddComponent<TMP_SubMeshUI>();
                var video = new GameObject("Video");
                video.transform.SetParent(title.transform);
                video.AddComponent<MediaPlayer>();
                root.SetActive(true);
                EngineLoop.RunUntilIdle(100);

                Assert.Null(title.GetComponent<Mask>());
                Assert.False(subMesh.GetComponent<Mask>().showMaskGraphic);
                Assert.Same(subMesh.transform, video.transform.parent);

                Environment.SetEnvironmentVariable("LANG", "en_GB.UTF-8");
                Lang.Update();
                root.SetActive(false);
                root.SetActive(true);
                EngineLoop.RunUntilIdle(100);

                Assert.NotNull(title.GetComponent<Mask>());
                Assert.Same(title.transform, video.transform.parent);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANG", oldLang);
                Lang.Update();
            }
        }
    }
}
