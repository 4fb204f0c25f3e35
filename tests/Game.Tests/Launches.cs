/*
 * Replaces xUnit's test framework so that every test method runs in a copy of the test assembly
 * loaded into a new collectible Launch context. Executor wraps each case in Launched. Its RunAsync
 * starts a CaseRunner, which makes a Runner, which makes an Invoker. Invoker.CallTestMethod then
 * loads a fresh Launch, finds the test class there by name and invokes the method on that copy.
 * Launch.Load gives fresh copies only of the assemblies named in Fresh. Any other assembly falls
 * back to the default context, which every launch shares. Host.Relaunch uses Launch.Tests the same
 * way within a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Threading.Tasks;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("Launches", "Game.Tests")]

// Each test is a launch of its own: the game, the stand-ins, the host and the tests are loaded afresh into a load context
// of the test's own, so that no static state of one launch carries over to the next, as each launch on a device is a
// new process (the game's singletons are made once per process).
public class Launches : XunitTestFramework
{
    /// <summary>
    /// Only these assembly names are reloaded per launch. Any assembly not listed resolves in the
    /// default context, so its statics are shared by all launches.
    /// </summary>
    static readonly string[] Fresh = { "Game.Tests", "Example", "Assembly-CSharp", "Stubs" };

    public Launches(IMessageSink sink) : base(sink)
    {
    }

    /// <summary>
    /// xUnit calls this to get the executor that runs the discovered cases; returning Executor puts
    /// every case through the wrapping below.
    /// </summary>
    protected override ITestFrameworkExecutor CreateExecutor(AssemblyName assemblyName)
    {
        return new Executor(assemblyName, SourceInformationProvider, DiagnosticMessageSink);
    }

    class Executor : XunitTestFrameworkExecutor
    {
        public Executor(AssemblyName name, ISourceInformationProvider info, IMessageSink sink) : base(name, info, sink)
        {
        }

        protected override void RunTestCases(IEnumerable<IXunitTestCase> testCases, IMessageSink sink, ITestFrameworkExecutionOptions options)
        {
            // Every case is wrapped before the base runs it, so no test reaches xUnit's default
            // runner chain.
            base.RunTestCases(System.Linq.Enumerable.Select(testCases, c => (IXunitTestCase)new Launched(c)), sink, options);
        }
    }

    // Made at run time only, never serialized.
#pragma warning disable xUnit3001
    class Launched : Xunit.LongLivedMarshalByRefObject, IXunitTestCase
    {
        /// <summary>
        /// The wrapped case; every member except RunAsync forwards to it, so names, traits, skip
        /// reasons and serialization stay unchanged.
        /// </summary>
        readonly IXunitTestCase c;

        public Launched(IXunitTestCase testCase) { c = testCase; }
        public string DisplayName => c.DisplayName;
        public string SkipReason => c.SkipReason;
        public ISourceInformation SourceInformation { get => c.SourceInformation; set => c.SourceInformation = value; }
        public ITestMethod TestMethod => c.TestMethod;
        public object[] TestMethodArguments => c.TestMethodArguments;
        public Dictionary<string, List<string>> Traits => c.Traits;
        public string UniqueID => c.UniqueID;
        public Exception InitializationException => c.InitializationException;
        public IMethodInfo Method => c.Method;
        public int Timeout => c.Timeout;
        public void Deserialize(IXunitSerializationInfo info) => c.Deserialize(info);
        public void Serialize(IXunitSerializationInfo info) => c.Serialize(info);

        public Task<RunSummary> RunAsync(IMessageSink sink, IMessageBus bus, object[] args, ExceptionAggregator aggregator, CancellationTokenSource cts)
        {
            // Builds the custom CaseRunner, passing this wrapper as the test case.
            return new CaseRunner(this, DisplayName, SkipReason, args, TestMethodArguments, bus, aggregator, cts).RunAsync();
        }
    }

#pragma warning restore xUnit3001

    class CaseRunner : XunitTestCaseRunner
    {
        public CaseRunner(IXunitTestCase c, string name, string skip, object[] args, object[] methodArgs, IMessageBus bus, ExceptionAggregator aggregator, CancellationTokenSource cts)
            : base(c, name, skip, args, methodArgs, bus, aggregator, cts)
        {
        }

        protected override XunitTestRunner CreateTestRunner(ITest test, IMessageBus bus, Type testClass, object[] args, MethodInfo testMethod, object[] methodArgs, string skip,
            IReadOnlyList<BeforeAfterTestAttribute> beforeAfter, ExceptionAggregator aggregator, CancellationTokenSource cts)
        {
            // Swaps in Runner so that the method call itself can be replaced further down.
            return new Runner(test, bus, testClass, args, testMethod, methodArgs, skip, beforeAfter, aggregator, cts);
        }
    }

    class Runner : XunitTestRunner
    {
        public Runner(ITest test, IMessageBus bus, Type testClass, object[] args, MethodInfo testMethod, object[] methodArgs, string skip,
            IReadOnlyList<BeforeAfterTestAttribute> beforeAfter, ExceptionAggregator aggregator, CancellationTokenSource cts)
            : base(test, bus, testClass, args, testMethod, methodArgs, skip, beforeAfter, aggregator, cts)
        {
        }

        protected override Task<decimal> InvokeTestMethodAsync(ExceptionAggregator aggregator)
        {
            // Swaps in Invoker; the rest of the test's run is left to the base classes.
            return new Invoker(Test, MessageBus, TestClass, ConstructorArguments, TestMethod, TestMethodArguments, BeforeAfterAttributes, aggregator, CancellationTokenSource).RunAsync();
        }
    }

    class Invoker : XunitTestInvoker
    {
        public Invoker(ITest test, IMessageBus bus, Type testClass, object[] args, MethodInfo testMethod, object[] methodArgs,
            IReadOnlyList<BeforeAfterTestAttribute> beforeAfter, ExceptionAggregator aggregator, CancellationTokenSource cts)
            : base(test, bus, testClass, args, testMethod, methodArgs, beforeAfter, aggregator, cts)
        {
        }

        // The test's class and method as the new launch's copy of this assembly has them.
        protected override object CallTestMethod(object testClassInstance)
        {
            // A new Launch for each call gives each test its own copies. Passing true makes
            // GetType fail the test when the class is missing. The testClassInstance argument,
            // built in the default context, is not used.
            var type = new Launch().Tests.GetType(TestClass.FullName, true);
            var instance = TestMethod.IsStatic ? null : Activator.CreateInstance(type, ConstructorArguments);
            // The copy's method is a distinct MethodInfo, so it is found by name and by the
            // original method's parameter types.
            return type.GetMethod(TestMethod.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                Array.ConvertAll(TestMethod.GetParameters(), p => p.ParameterType), null).Invoke(instance, TestMethodArguments);
        }
    }

    // Collectible: a launch's copies go once nothing of it runs any more.
    public class Launch : AssemblyLoadContext
    {
        public Launch() : base(isCollectible: true)
        {
        }

        public Assembly Tests
        {
            // "Game.Tests" is in Fresh, so resolving this assembly's name through the context
            // yields the copy loaded from disk, not the running one.
            get { return LoadFromAssemblyName(typeof(Launches).Assembly.GetName()); }
        }

        protected override Assembly Load(AssemblyName name)
        {
            // For example, "Stubs" loads BaseDirectory/Stubs.dll into this context. A name not in
            // Fresh returns null, and the default context resolves it.
            return Array.IndexOf(Fresh, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }
    }
}
