/*
 * Checks that Formatter turns a package into bytes and back into an equal object. It also checks
 * that Formatter returns null for null, truncated, or unknown input.
 */
using NetPackage;
using Xunit;

namespace NetPackage.Tests
{
    public class FormatterTests
    {
        /// <summary>
        /// The static constructor runs Initialize once, before the first test in this class.
        /// </summary>
        static FormatterTests()
        {
            Formatter.Initialize();
        }

        [Fact]
        public void PackageRoundTripsThroughBytes()
        {
            var sent = new CreateBullet(12.5f, -3f, 4.25f, 0.5f, 7, true);

            IPackage received = Formatter.Deserialize(Formatter.Serialize(sent));

            Assert.Equal(sent, Assert.IsType<CreateBullet>(received));
        }

        [Fact]
        public void DeserializeGivesNullForEmptyShortOrUnknownData()
        {
            byte[] bytes = Formatter.Serialize(new PhysicsState(1, 2, 3, 4));

            Assert.Null(Formatter.Deserialize(null));
            // All but the last byte of a valid package. The five bytes led by 255 are expected to
            // match no package type.
            Assert.Null(Formatter.Deserialize(bytes[..^1]));
            Assert.Null(Formatter.Deserialize(new byte[] { 255, 0, 0, 0, 0 }));
        }
    }
}
