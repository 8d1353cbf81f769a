/*
 * Checks HofScore's certification, equality and name display, each test building fresh scores so
 * no state carries between them.
 */
using System;
using Xunit;

namespace SmackPack.Tests
{
    public class HofScoreTests
    {
        [Fact]
        public void CertifiedFalseAfterAnyFieldOfTheTextChanges()
        {
            // Each entry alters exactly one of the five fields behind the text form, and a new
            // score is built per entry so one change cannot mask another.
            Action<HofScore>[] changes =
            {
                s => s.game = 1, s => s.value = 101, s => s.name = "Bo",
                s => s.datetime = s.datetime.AddSeconds(1), s => s.platform = "other"
            };
            foreach (Action<HofScore> change in changes)
            {
                HofScore score = new HofScore(0, 100, "Ann");
                Assert.True(score.Certified());
                // Setting synchronized and local keeps Certified true, so neither flag takes part
                // in the check that the field changes below break.
                score.synchronized = true;
                score.local = false;
                Assert.True(score.Certified());
                change(score);
                Assert.False(score.Certified());
            }
        }

        [Fact]
        public void EqualsComparesTheTextFormOnly()
        {
            HofScore score = new HofScore(2, 50, "Ann");
            // Reusing score's datetime and platform makes the two agree on every field, so the
            // later name change alone decides the second result.
            HofScore copy = new HofScore(2, 50, "Ann", score.datetime, score.platform, 0, true, false);
            Assert.True(score.Equals(copy));
            copy.name = "Bob";
            Assert.False(score.Equals(copy));
        }

        [Fact]
        public void BlankNameShowsAsNoName()
        {
            // A name of only spaces is shown as the placeholder, while a real name is returned
            // unchanged.
            Assert.Equal("<no name>", new HofScore(0, 1, "  ").Name());
            Assert.Equal("Ann", new HofScore(0, 1, "Ann").Name());
        }
    }
}
