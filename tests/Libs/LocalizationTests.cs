using Gallanix.BattleSystem;
using I2.Loc;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;

namespace Game.Tests.Libs
{
    public class LocalizationTests
    {
        [Test]
        public void ProductNameFollowsTheLanguage()
        {
            EngineLoop.Reset();
            var product = ScriptableObject.CreateInstance<ProductData>();
            product.ID = "PR_01";

            Assert.That(LocalizationManager.GetAllLanguagesCode(true, true), Is.EqualTo(new[] { "es", "en" }));
            Assert.That(LocalizationManager.CurrentLanguageCode, Is.EqualTo("es"));
            Assert.That(product.GetName(), Is.EqualTo("Salsa picante"));

            LocalizationManager.CurrentLanguageCode = "en";
            Assert.That(product.GetName(), Is.EqualTo("Hot sauce"));

            product.ID = "PR_999";
            Assert.That(product.GetName(), Is.EqualTo("Products/PR_999"));
        }
    }
}
