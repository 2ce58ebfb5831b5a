using Xunit;
namespace CardReader.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Url() { Assert.EndsWith("/", Properties.Settings.Default.Url); }
    }
}
