using Bentley.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraviLia.Tests
{
    public class HostTests
    {
        [Fact]
        public void NewDesignFileHasActiveModel()
        {
            var file = Host.NewDesignFile();
            Assert.NotNull(file.ActiveModel);
        }
    }
}
