/*
 * Exercises three UI components directly on hand-built hierarchies, with no scene loaded:
 * PaintTexture on a RawImage, the EP_DrawPadRT pad and an AvatarElement in a CustomizationPanel.
 * Input goes through the player's "drag" hook in screen pixels. Results are read back from texture
 * pixels, tool-button scales, coins, closet items and the serialized avatar features.
 */
using NUnit.Framework;
using System.Collections.Generic;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Game.Tests.Paint
{
    public class PaintAndClosetTests
    {
        [SetUp]
        public void Clean() { EngineLoop.Reset(); }

        static GameObject UI(string name, Transform parent, float width, float height) => SceneParts.Ui(name, parent, 0f, 0f, width, height).gameObject;

        // Freestyle: a drag paints the chosen colour along its line on the 1024x768 canvas shown in an 800x600
        // rect at the screen's centre; the eraser gives the blank canvas back.
        [Test]
        public void FreestyleCanvasPaintsAndErasesAlongADrag()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            var surface = UI("Surface", canvas.transform, 800, 600);
            var image = surface.AddComponent<RawImage>();
            var paint = surface.AddComponent<PaintTexture>();
            var colours = new List<Color32>();
            paint.OnColorChanged += colours.Add;

            // With no MainTex, InitializeData gives the blank white 1024x768 texture that the
            // pixel checks below expect.
            paint.MainTex = null;
            paint.InitializeData();
            // Setting PaintColor raises OnColorChanged; the list must end with only this colour,
            // so neither InitializeData nor the drag may raise it.
            paint.PaintColor = new Color32(200, 0, 0, 255);
            paint.ChangeCurrentBrushSize(16, 16);
            paint.AllowDirectInput = true;
            // Arguments are start x, start y, end x, end y. With the rect centred at screen (640,
            // 360), one screen pixel spans 1024/800 = 1.28 canvas pixels, so x 340..940 becomes
            // canvas 128..896 along y 384.
            PlayerHooks.Commands["drag"](surface, new[] { "340", "360", "940", "360" });

            var picture = (Texture2D)image.texture;
            Assert.That(colours, Is.EqualTo(new[] { new Color32(200, 0, 0, 255) }));
            Assert.That((picture.width, picture.height), Is.EqualTo((1024, 768)));
            Assert.That((Color32)picture.GetPixel(512, 384), Is.EqualTo(new Color32(200, 0, 0, 255)));
            Assert.That((Color32)picture.GetPixel(890, 384), Is.EqualTo(new Color32(200, 0, 0, 255)));
            // x 100 lies before the stroke's start at 128, and y 420 is 36 pixels off its line,
            // beyond a 16 brush, so both stay white.
            Assert.That((Color32)picture.GetPixel(100, 384), Is.EqualTo(new Color32(255, 255, 255, 255)));
            Assert.That((Color32)picture.GetPixel(512, 420), Is.EqualTo(new Color32(255, 255, 255, 255)));

            paint.SetDrawMode(PaintTexture.DrawMode.Eraser);
            // This drag maps to canvas x 512..518, so the 40 eraser clears the stroke's middle
            // while x 800 keeps its red.
            paint.ChangeCurrentEraserSize(40, 40);
            PlayerHooks.Commands["drag"](surface, new[] { "640", "360", "645", "360" });

            Assert.That((Color32)picture.GetPixel(512, 384), Is.EqualTo(new Color32(255, 255, 255, 255)));
            Assert.That((Color32)picture.GetPixel(800, 384), Is.EqualTo(new Color32(200, 0, 0, 255)));
        }

        // Level drawing pad: size, swatch colour and pen chosen, a drag inks the 800x600 picture; SaveMesh hands back
        // an independent copy (and gives it to SaveStateManager.SaveDrawing); clearing blanks the pad only.
        [Test]
        public void DrawingPadInksADragAndSavesAnIndependentPicture()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            var padObject = UI("Pad", canvas.transform, 800, 600);
            var shown = padObject.AddComponent<RawImage>();
            var pad = padObject.AddComponent<EP_DrawPadRT>();
            var swatch = new GameObject("Red");
            swatch.AddComponent<Image>().color = Color.red;
            var pen = (RectTransform)UI("Pen", canvas.transform, 40, 40).transform;
            var eraser = (RectTransform)UI("Eraser", canvas.transform, 40, 40).transform;
            pad.toolButtons = new List<RectTransform> { pen, eraser };
            pad.eraserTool = eraser;

            // Size, red swatch and pen are chosen before the history is cleared, so the pad starts
            // empty with those settings.
            pad.OnClickSize(1);
            pad.OnClickColor(swatch);
            pad.OnClickPen(pen);
            pad.ClearCanvasHistory();
            Assert.That(pad.HasDrawing(), Is.False);
            // Rect and texture are both 800x600, one pixel each; with the rect centred at screen
            // (640, 360) this stroke runs from pad x 100 to 700 along y 300.
            PlayerHooks.Commands["drag"](padObject, new[] { "340", "360", "940", "360" });

            Assert.That(pad.HasDrawing(), Is.True);
            // Choosing the pen scales its button to 1.2 and leaves the eraser's at 1.
            Assert.That((pen.localScale.x, eraser.localScale.x), Is.EqualTo((1.2f, 1f)));
            // Taken before the clear; the asserts below show the returned texture keeps the ink
            // while the pad's shown texture turns white, so the two do not share pixels.
            var picture = pad.SaveMesh();
            pad.ClearCanvasHistory();

            Assert.That(pad.HasDrawing(), Is.False);
            Assert.That((picture.width, picture.height), Is.EqualTo((800, 600)));
            Assert.That((Color32)picture.GetPixel(400, 300), Is.EqualTo(new Color32(255, 0, 0, 255)));
            Assert.That((Color32)picture.GetPixel(400, 330), Is.EqualTo(new Color32(255, 255, 255, 255)));
            Assert.That((Color32)((Texture2D)shown.texture).GetPixel(400, 300), Is.EqualTo(new Color32(255, 255, 255, 255)));
        }

        // Closet: choosing the next variation of a feature pays its price once, pages its scroll and is kept as the
        // feature's 1-based "w" in the player's avatar features; one too dear is refused.
        [Test]
        public void ClosetVariationIsBoughtOnceAndKeptInTheAvatarFeatures()
        {
            var player = MonoSingleton<PlayerDataManager>.Instance;
            player.AvatarSerializedFeatures = "{\"skinFeatures\":[{\"x\":1,\"y\":0.5,\"z\":0,\"w\":1},{\"x\":0,\"y\":0,\"z\":0,\"w\":3}]}";
            player.CurrencyAmount = 100;

            var root = new GameObject("Customization Panel", typeof(RectTransform));
            // Unity defers Awake and OnEnable on an inactive object until it is activated, so the
            // panel and element wake only after avatar, scroll, variations and element list are
            // assigned.
            root.SetActive(false);
            var panel = root.AddComponent<CustomizationPanel>();
            panel.avatar = new GameObject("Avatar").AddComponent<Spine.Unity.SpineAvatar>();
            var element = UI("Hair", root.transform, 200, 200).AddComponent<AvatarElement>();
            var scroll = UI("Scroll", element.transform, 200, 200).AddComponent<ScrollRect>();
            scroll.gameObject.AddComponent<ScrollSnapRect>();
            // Three 200-wide pages in 600 of content put pages 0, 1 and 2 at normalized positions
            // 0, 0.5 and 1.
            scroll.content = (RectTransform)UI("Content", scroll.transform, 600, 200).transform;
            for (int i = 0; i < 3; i++) UI("Page" + i, scroll.content, 200, 200);
            var dearPrice = UI("Price", element.transform, 50, 20).AddComponent<Text>();
            element.elementVariations = new List<AvatarElement.ElementVariation>
            {
                new AvatarElement.ElementVariation { price = 0 },
                new AvatarElement.ElementVariation { price = 30 },
                new AvatarElement.ElementVariation { price = 500, priceText = dearPrice },
            };
            panel.avatarElements = new List<AvatarElement> { element };
            root.SetActive(true);

            // The first call moves to index 1 and buys it, 100 - 30 = 70; the second reaches the
            // 500 one, which 70 coins cannot pay, so the index stays 1 and only its price label
            // shows.
            element.NextVariation();
            element.NextVariation();

            Assert.That(element.variationIndex, Is.EqualTo(1));
            Assert.That(player.CurrencyAmount, Is.EqualTo(70));
            // Element 0's entry holds the 1-based number of each bought variation: index 1 + 1 =
            // 2.
            Assert.That(player.ClosetItems[0], Is.EquivalentTo(new[] { 2 }));
            Assert.That(scroll.horizontalNormalizedPosition, Is.EqualTo(0.5f).Within(0.001f));
            Assert.That(panel.avatar.skin.featureData[0].vartiationIndex, Is.EqualTo(2));
            Assert.That(panel.avatar.skin.featureData[1].vartiationIndex, Is.EqualTo(3));
            Assert.That((dearPrice.text, dearPrice.gameObject.activeSelf), Is.EqualTo(("500", true)));

            // Going back to index 0 and forward again must not charge the 30 a second time, and w
            // stays 2.
            element.PreviousVariation();
            element.NextVariation();

            Assert.That(player.CurrencyAmount, Is.EqualTo(70));
            Assert.That(TelneRen.SimpleJSON.JSONNode.Parse(player.AvatarSerializedFeatures)["skinFeatures"][0]["w"].AsInt, Is.EqualTo(2));
        }
    }
}
