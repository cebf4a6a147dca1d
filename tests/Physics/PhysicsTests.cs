using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;

namespace Game.Tests.Physics
{
    // The rules the platformer rests on: CharacterController.Move stops on solid ground, triggers fire once per entry,
    // ignored layer pairs pass through while rays still see them.
    public class PhysicsTests
    {
        class Probe : MonoBehaviour
        {
            public List<string> log = new List<string>();
            void OnTriggerEnter(Collider other) => log.Add("Enter " + other.name);
            void OnTriggerExit(Collider other) => log.Add("Exit " + other.name);
        }

        [SetUp]
        public void Clean() => EngineLoop.Reset();

        static GameObject Box(string name, Vector3 position, Vector3 size, bool trigger = false)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            return go;
        }

        [Test]
        public void MoveStopsOnGroundAndWalls()
        {
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(20, 1, 1));
            Box("Wall", new Vector3(3, 1, 0), new Vector3(1, 4, 1));
            Box("Zone", new Vector3(0, 1, 0), new Vector3(4, 4, 4), trigger: true);
            var cc = new GameObject("Player").AddComponent<CharacterController>();
            cc.transform.position = new Vector3(0, 3, 0);

            Assert.That(cc.Move(new Vector3(0, -1, 0)), Is.EqualTo(CollisionFlags.None));
            Assert.That(cc.isGrounded, Is.False);
            Assert.That(cc.Move(new Vector3(0, -5, 0)), Is.EqualTo(CollisionFlags.Below));
            Assert.That(cc.isGrounded, Is.True);
            Assert.That(cc.transform.position.y, Is.EqualTo(1f).Within(1e-4f));
            Assert.That(cc.Move(new Vector3(5, -0.01f, 0)), Is.EqualTo(CollisionFlags.Sides | CollisionFlags.Below));
            Assert.That(cc.transform.position.x, Is.EqualTo(2f).Within(1e-4f));
        }

        [Test]
        public void TriggerEnterFiresOncePerEntry()
        {
            var zone = Box("Zone", new Vector3(5, 0, 0), new Vector3(2, 2, 2), trigger: true).AddComponent<Probe>();
            var cc = new GameObject("Player").AddComponent<CharacterController>();
            var player = cc.gameObject.AddComponent<Probe>();
            for (int i = 0; i < 100; i++) { cc.Move(new Vector3(0.1f, 0, 0)); EngineLoop.Step(); }

            Assert.That(player.log, Is.EqualTo(new[] { "Enter Zone", "Exit Zone" }));
            Assert.That(zone.log, Is.EqualTo(new[] { "Enter Player", "Exit Player" }));
            cc.enabled = false;
            cc.transform.position = new Vector3(5, 0, 0);
            EngineLoop.Run(0.2f);
            Assert.That(zone.log, Has.Count.EqualTo(2), "a disabled controller touches nothing");
        }

        [Test]
        public void IgnoredLayersPassThroughButRaysSeeThem()
        {
            int player = LayerMask.NameToLayer("Player"), oneWay = LayerMask.NameToLayer("OneWayPlatform");
            Box("Platform", new Vector3(0, 2f, 0), new Vector3(4, 1, 1)).layer = oneWay;
            var cc = new GameObject("Player").AddComponent<CharacterController>();
            cc.gameObject.layer = player;

            UnityEngine.Physics.IgnoreLayerCollision(player, oneWay, true);
            Assert.That(cc.Move(new Vector3(0, 3, 0)), Is.EqualTo(CollisionFlags.None));
            Assert.That(cc.transform.position.y, Is.EqualTo(3f));

            UnityEngine.Physics.IgnoreLayerCollision(player, oneWay, false);
            Assert.That(UnityEngine.Physics.Raycast(cc.transform.position, Vector3.down, out var hit, 3f), Is.True, "the ray starts inside the player and sees the platform");
            Assert.That(hit.transform.name, Is.EqualTo("Platform"));
            Assert.That(hit.point.y, Is.EqualTo(2.5f).Within(1e-4f));
            Assert.That(cc.Move(new Vector3(0, -1, 0)), Is.EqualTo(CollisionFlags.None), "still inside the platform: no block");
            cc.transform.position = new Vector3(0, 5, 0);
            Assert.That(cc.Move(new Vector3(0, -3, 0)), Is.EqualTo(CollisionFlags.Below));
            Assert.That(cc.transform.position.y, Is.EqualTo(3.5f).Within(1e-4f));
        }
    }
}
