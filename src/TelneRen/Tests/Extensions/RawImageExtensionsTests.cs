/*
 * Tests RawImage.SizeToParent on a RawImage nested under a panel inside a canvas, and on one with
 * no parent. The parameterized tests set the panel's sizeDelta and wait a frame, call the
 * extension and wait again, then compare the image's sizeDelta with a square. The square's side is
 * the smaller parent side minus any padding. The no-parent cases expect no exception and an
 * unchanged size.
 */
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.TestTools;
using TelneRen.Extensions;
using System.Collections;

namespace TelneRen.Tests.Extensions
{
    [TestFixture]
    [TestOf(typeof(RawImageExtensions))]
    [Author(name: "Sam Tester", email: "sam.tester@studio.example")]
    public class RawImageExtensionsTests
    {
        #region Privates

        GameObject canvas, panel, rawImage, rawImageNoParent;

        #endregion

        #region Setup

        [OneTimeSetUp]
        public void Init()
        {
            canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
            canvas.AddComponent<GraphicRaycaster>();

            panel = new GameObject("Panel");
            panel.transform.SetParent(canvas.transform);
            panel.AddComponent<RectTransform>();

            rawImage = new GameObject("RawImage");
            rawImage.transform.SetParent(panel.transform);
            rawImage.AddComponent<RectTransform>();
            rawImage.AddComponent<RawImage>();
            // Both images get 2x2 textures, so the source image is square.
            rawImage.GetComponent<RawImage>().texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);

            rawImageNoParent = new GameObject("RawImageNoParent");
            rawImageNoParent.AddComponent<RectTransform>();
            rawImageNoParent.AddComponent<RawImage>().texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        }

        [SetUp]
        public void Reset()
		{
            // Only the nested image is reset here; each test that reads the parentless image sets
            // its size at the start.
            rawImage.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        }

        [OneTimeTearDown]
        public void CleanUp()
        {
            // Children are destroyed before their parents.
            Object.DestroyImmediate(rawImageNoParent);
            Object.DestroyImmediate(rawImage);
            Object.DestroyImmediate(panel);
            Object.DestroyImmediate(canvas);
        }

        #endregion

        #region Tests

        [Test]
        public void SizeToParent_NoParentReturnsNoError()
        {
            Assert.DoesNotThrow(delegate
            {
                rawImageNoParent.GetComponent<RawImage>().SizeToParent();
            });
        }

        [UnityTest]
        public IEnumerator SizeToParent_NoParentReturnsSameSize([Range(0, 1000, 100)] int x, [Range(0, 1000, 100)] int y)
        {
            rawImageNoParent.GetComponent<RectTransform>().sizeDelta = new Vector2(x, y);
            // WaitForEndOfFrame lets the frame finish after each size change before the next step
            // reads or writes sizes.
            yield return new WaitForEndOfFrame();

            rawImageNoParent.GetComponent<RawImage>().SizeToParent();
            yield return new WaitForEndOfFrame();

            Assert.That(rawImageNoParent.GetComponent<RectTransform>().sizeDelta, Is.EqualTo(new Vector2(x, y)));
        }

        [UnityTest]
        public IEnumerator SizeToParent_AppliesSizeToParentCorrectly([Range(0, 1000, 100)] int x, [Range(0, 1000, 100)] int y)
        {
            panel.GetComponent<RectTransform>().sizeDelta = new Vector2(x, y);
            yield return new WaitForEndOfFrame();

            rawImage.GetComponent<RawImage>().SizeToParent();
            yield return new WaitForEndOfFrame();

            // For example, x=300 and y=700 expect (300, 300).
            var min = Mathf.Min(x, y);
            Assert.That(rawImage.GetComponent<RectTransform>().sizeDelta, Is.EqualTo(new Vector2(min, min)));
        }

        [UnityTest]
        public IEnumerator SizeToParent_AppliesPaddingCorrectly([Range(0, 1000, 500)] int x, [Range(0, 1000, 500)] int y, [Range(0, 50, 5)] int padding)
        {
            panel.GetComponent<RectTransform>().sizeDelta = new Vector2(x, y);
            yield return new WaitForEndOfFrame();

            rawImage.GetComponent<RawImage>().SizeToParent(padding);
            yield return new WaitForEndOfFrame();

            // Padding comes off both sides before the smaller one is taken: x=1000, y=500, padding
            // 10 gives min(990, 490) = 490. With x=0 and padding 50 the expected size is (-50,
            // -50).
            var min = Mathf.Min(x - padding, y - padding);
            Assert.That(rawImage.GetComponent<RectTransform>().sizeDelta, Is.EqualTo(new Vector2(min, min)));
        }

        #endregion
    }
}
