/*
 * Placeholder fixture for EventSystemExtensions that logs a warning saying mouse input cannot be
 * mocked, then passes unconditionally.
 */
using NUnit.Framework;
using UnityEngine;
using TelneRen.Extensions;

namespace TelneRen.Tests.Extensions
{
	[TestFixture]
	[TestOf(typeof(EventSystemExtensions))]
	[Author(name: "Sam Tester", email: "sam.tester@studio.example")]
	public class EventSystemExtensionsTests
	{
		[Test]
		public void NoTestsAvailable()
		{
			Debug.LogWarning("There is currently no way to mock the mouse input to be able to test the EventSystemExtensiosn.");
			Assert.That(true);
		}
	}
}
