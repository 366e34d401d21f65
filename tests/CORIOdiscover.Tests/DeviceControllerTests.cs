using CORIOdiscover.ViewModels;
using Xunit;

namespace CORIOdiscover.Tests
{
    public class DeviceControllerTests
    {
        [Fact]
        public void ReadsEventLinesWithQuotedValues()
        {
            var e = CMEvent.FromEventMessage("!Event system,name_changed,\"Lobby, north\",2\r\n");

            Assert.Equal(("SYSTEM", "NAME_CHANGED"), (e.Category, e.EventName));
            Assert.Equal(new[] { "\"Lobby, north\"", "2" }, e.Values);
        }
    }
}
