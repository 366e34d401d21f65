using System;
using System.Threading.Tasks;
using Xunit;

namespace CORIOdiscover.Tests
{
    public class CliTests
    {
        [Theory]
        [InlineData]
        [InlineData("-h")]
        [InlineData("-x")]
        public async Task ShowsUsageForHelpAndUnknownActions(params string[] args)
        {
            var (exitCode, output) = await Cli.RunAsync(TimeSpan.FromMinutes(1), args);

            Assert.Equal(0, exitCode);
            Assert.Contains("Usage:", output);
            Assert.Contains("-u Update device firmware:", output);
            Assert.Contains("Returned exit code:", output);
        }
    }
}
