/*
 * Pins down Point2's direction arithmetic: quarter turns, alignment tests, the angle round trip
 * and rounded distances, compared as ToString text or to a fixed number of decimals.
 */
using System;
using SmackPack.RockEngine;
using Xunit;

namespace SmackPack.Tests
{
    public class Point2Tests
    {
        [Fact]
        public void TurnsFollowTheScreenWithYDownward()
        {
            Point2 right = new Point2(1, 0);
            // With y growing downward, turning (1, 0) right gives (0, 1), pointing down the
            // screen; Twist yields the same vector here.
            Assert.Equal("(0, 1)", right.RotateRight().ToString());
            Assert.Equal("(0, -1)", right.RotateLeft().ToString());
            Assert.Equal("(-1, 0)", right.Invert().ToString());
            Assert.Equal("(0, 1)", right.Twist().ToString());
            Assert.Equal("(1, 0)", right.RotateRight().RotateLeft().ToString());
        }

        [Fact]
        public void AlignedAndOppositeLookAtNonZeroComponents()
        {
            Point2 right = new Point2(1, 0);
            // Aligned needs a shared non-zero component of the same sign: (1, 0) and (1, 1) share
            // x, (1, 1) and (1, -1) share x, and the zero vector aligns with nothing.
            Assert.True(right.Aligned(new Point2(1, 1)));
            Assert.False(right.Aligned(new Point2(0, 1)));
            Assert.True(right.Opposite(new Point2(-1, 0)));
            Assert.False(right.Opposite(new Point2(0, -1)));
            Assert.True(new Point2(1, 1).Aligned(new Point2(1, -1)));
            Assert.False(new Point2().Aligned(right));
        }

        [Fact]
        public void AngleIsTheInverseOfTheFloatConstructor()
        {
            // Every entry of deltas must survive Angle followed by the float constructor, compared
            // as text to avoid float noise.
            foreach (Point2 direction in Point2.deltas)
                Assert.Equal(direction.ToString(), new Point2((float)direction.Angle()).ToString());
            // Angles are measured from (0, 1): 0 there and pi/2 at (1, 0).
            Assert.Equal(0, new Point2(0, 1).Angle(), 6);
            Assert.Equal(Math.PI / 2, new Point2(1, 0).Angle(), 6);
        }

        [Fact]
        public void DistanceRoundsUp()
        {
            // (0, 0) to (1, 1) is about 1.414 and rounds up to 2; (3, 4) is exactly 5; the
            // orthogonal distance 1 + 1 is 2.
            Assert.Equal(2, new Point2(0, 0).Distance(new Point2(1, 1)));
            Assert.Equal(5, new Point2(0, 0).Distance(new Point2(3, 4)));
            Assert.Equal(2, new Point2(0, 0).DistanceOrthogonal(new Point2(1, 1)));
        }
    }
}
