using Xunit;
namespace capit.Tests {
	public class SmokeTest {
		[Fact]
		public void Starts() {
			var f = new capit.frmCapIt();
			Assert.NotNull(f);
		}
	}
}
