using NUnit.Framework;
namespace LORRIRIA.Tests
{
    [TestFixture]
    public class SmokeTests
    {
        [Test]
        public void Runs() { Assert.AreEqual(2, 1 + 1); }
    }
}
