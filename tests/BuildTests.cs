using Xunit;

namespace nsTests
{
  public class BuildTests
  {
    [Fact]
    public void LibraryLoads()
    {
      Assert.Equal("nsNorriRix", typeof(nsNorriRix.nsHardware.exALBoard).Assembly.GetName().Name);
    }
  }
}
