using System;
using System.Reflection;
using Xunit;

namespace NetBalancer.Tests
{
    public class LauncherTests
    {
        private static void Main(params string[] args)
        {
            Assembly.Load("NetHelper").GetType("Launcher").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        [Fact]
        public void PostInstallerRunsNothingWithoutArguments()
        {
            Main();
        }

        [Fact]
        public void PostInstallerWithAnArgumentFailsOnItsEmptyVerbTable()
        {
            // every verb of the table is a hidden string, empty here: the second one is a duplicate key
            var error = Assert.Throws<TargetInvocationException>(() => Main("/any"));
            Assert.IsType<ArgumentException>(error.InnerException);
        }
    }
}
