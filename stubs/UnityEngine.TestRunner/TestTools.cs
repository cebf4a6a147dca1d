// Stand-in for the Unity engine (UnityEngine.TestTools): [UnityTest] over NUnit, IPrebuildSetup, [UnityPlatform].
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Builders;
using NUnit.Framework.Internal.Commands;
using UnityEngine.StandIn;

namespace UnityEngine.TestTools
{
    public interface IPrebuildSetup
    {
        void Setup();
    }

    // A test returning IEnumerator, run as an engine coroutine: one engine frame per `yield return null`,
    // and the engine's yield instructions (WaitForSeconds, WaitForFixedUpdate ...) wait in game time.
    [AttributeUsage(AttributeTargets.Method)]
    public class UnityTestAttribute : CombiningStrategyAttribute, ITestBuilder, ISimpleTestBuilder, IImplyFixture, IWrapTestMethod
    {
        readonly NUnitTestCaseBuilder builder = new NUnitTestCaseBuilder();
        public UnityTestAttribute() : base(new CombinatorialStrategy(), new ParameterDataSourceProvider()) { }

        IEnumerable<TestMethod> ITestBuilder.BuildFrom(IMethodInfo method, Test suite)
        {
            if (method.GetParameters().Length == 0) return new[] { Build(method, suite, new TestCaseParameters()) };
            var provider = new ParameterDataSourceProvider();
            var sources = method.GetParameters().Select(p => (IEnumerable)provider.GetDataFor(p).Cast<object>().ToArray()).ToArray();
            return new CombinatorialStrategy().GetTestCases(sources).Select(p => Build(method, suite, (TestCaseParameters)p)).ToList();
        }

        TestMethod ISimpleTestBuilder.BuildFrom(IMethodInfo method, Test suite) => Build(method, suite, new TestCaseParameters());

        TestMethod Build(IMethodInfo method, Test suite, TestCaseParameters parms)
        {
            parms.ExpectedResult = null;
            var test = builder.BuildTestMethod(method, suite, parms);
            if (test.RunState == RunState.Runnable && method.ReturnType.Type != typeof(IEnumerator))
                test.MakeInvalid("[UnityTest] method must return IEnumerator");
            return test;
        }

        public TestCommand Wrap(TestCommand command) => new EnumeratorCommand(command.Test);

        class EnumeratorCommand : TestCommand
        {
            public EnumeratorCommand(Test test) : base(test) { }
            public override TestResult Execute(TestExecutionContext context)
            {
                var test = (TestMethod)Test;
                try
                {
                    var routine = test.Method.MethodInfo.Invoke(context.TestObject, BindingFlags.DoNotWrapExceptions, null, test.Arguments, null);
                    if (routine is IEnumerator e) EngineLoop.RunCoroutine(e);
                    context.CurrentResult.SetResult(ResultState.Success);
                    if (context.CurrentResult.AssertionResults.Count > 0) context.CurrentResult.RecordTestCompletion();
                }
                catch (Exception ex) { context.CurrentResult.RecordException(ex); }
                return context.CurrentResult;
            }
        }
    }

    // Runs the test only on the listed platforms (the stand-in is a mobile Android player).
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class UnityPlatformAttribute : NUnitAttribute, IApplyToTest
    {
        public RuntimePlatform[] include { get; set; }
        public RuntimePlatform[] exclude { get; set; } = new RuntimePlatform[0];
        public UnityPlatformAttribute() { include = new RuntimePlatform[0]; }
        public UnityPlatformAttribute(params RuntimePlatform[] include) { this.include = include; }

        public void ApplyToTest(Test test)
        {
            var p = Application.platform;
            if (test.RunState == RunState.NotRunnable || (include.Length == 0 || include.Contains(p)) && !exclude.Contains(p)) return;
            test.RunState = RunState.Skipped;
            test.Properties.Add(PropertyNames.SkipReason, $"Only supported on {string.Join(", ", include)}; this player is {p}");
        }
    }

    // Put on the test assembly: before a fixture's first test, runs IPrebuildSetup.Setup() on a fresh instance of the
    // fixture (its objects stay in the scene, its fields do not carry over, as in Unity), then one engine frame, so that
    // what Setup() and [OneTimeSetUp] made has started and been rendered once; fails a test during which the
    // engine logged an exception; points Application.persistentDataPath at a temporary folder unless GAME_DATA_PATH is set.
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PlayModeTestsAttribute : NUnitAttribute, ITestAction
    {
        static readonly HashSet<Type> prepared = new HashSet<Type>();
        static int exceptionsBefore;
        public ActionTargets Targets => ActionTargets.Test;

        // Play-mode tests run uncapped in the editor: frames of 10 ms keep short waits (WaitForSeconds(0.01f)) near their length.
        static PlayModeTestsAttribute()
        {
            EngineLoop.FrameStep = 0.01f;
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DATA_PATH")))
                Environment.SetEnvironmentVariable("GAME_DATA_PATH", Directory.CreateTempSubdirectory("game-tests-").FullName);
        }

        public void BeforeTest(ITest test)
        {
            exceptionsBefore = EngineLoop.LoggedExceptions;
            var type = test.TypeInfo?.Type;
            if (type == null || !prepared.Add(type)) return;
            if (typeof(IPrebuildSetup).IsAssignableFrom(type)) ((IPrebuildSetup)Activator.CreateInstance(type)).Setup();
            EngineLoop.Step();
        }

        public void AfterTest(ITest test)
        {
            int n = EngineLoop.LoggedExceptions - exceptionsBefore;
            if (n > 0) Assert.Fail($"{n} exception(s) logged by the engine during the test (see output)");
        }
    }
}
