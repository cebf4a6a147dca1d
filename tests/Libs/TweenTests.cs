/*
 * Runs a FlyingProduct's move to (100, 50) on the engine loop's clock and checks it three times:
 * at 1 s it is midway and not yet fading, at 1.98 s it has arrived almost transparent, and at 2.03
 * s it has been destroyed.
 */
using Gallanix.LabSystem;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Game.Tests.Libs
{
    public class TweenTests
    {
        [Test]
        public void FlyingProductFliesToItsDestinationFadesAndIsDestroyed()
        {
            EngineLoop.Reset();
            var go = new GameObject("Product", typeof(RectTransform));
            var image = go.AddComponent<Image>();
            go.AddComponent<FlyingProduct>().AnimateTo(new Vector3(100f, 50f, 0f));

            EngineLoop.Run(1f);
            Assert.That(image.color.a, Is.EqualTo(1f), "the fade waits for its delay");
            Assert.That(go.transform.position.x, Is.GreaterThan(0f).And.LessThan(100f));

            EngineLoop.Run(0.98f);
            Assert.That(go.transform.position.x, Is.EqualTo(100f).Within(0.5f));
            Assert.That(go.transform.position.y, Is.EqualTo(50f).Within(0.5f));
            Assert.That(image.color.a, Is.GreaterThan(0f).And.LessThan(0.1f));

            EngineLoop.Run(0.05f);
            // Unity's overloaded == reports a destroyed object as null even though go still
            // references it.
            Assert.That(go == null, "OnComplete destroyed the product");
        }
    }
}
