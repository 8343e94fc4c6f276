/*
 * Checks EQPreset's constructor, indexer and Equals: a preset needs exactly ten gains, keeps its
 * own copy of the array, and compares band by band within a tolerance.
 */
using System;
using TaldaNix;
using Xunit;

namespace Tests
{
    public class EQPresetTests
    {
        private static double[] Gains(double first)
        {
            // Ten gains where only the first varies, so index 9 holds 9 and a test can shift band
            // 0 alone.
            return new double[] { first, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
        }

        [Fact]
        public void APresetTakesExactlyTenGains()
        {
            Assert.Throws<Exception>(() => new EQPreset("Rock", new double[9]));
            Assert.Throws<Exception>(() => new EQPreset("Rock", new double[11]));
            Assert.Equal(9, new EQPreset("Rock", Gains(0))[9]);
        }

        [Fact]
        public void TheGainsAreCopied()
        {
            double[] gains = Gains(0);
            EQPreset preset = new EQPreset("Rock", gains);

            gains[0] = 12;

            Assert.Equal(0, preset[0]);
        }

        [Fact]
        public void PresetsAreEqualWithinAThousandthABand()
        {
            EQPreset preset = new EQPreset("Rock", Gains(0));

            // The names differ yet the presets are equal, since the name is not part of the
            // comparison; 0.0009 apart is within the tolerance, 0.0011 is not.
            Assert.True(preset.Equals(new EQPreset("Pop", Gains(0.0009))));
            Assert.False(preset.Equals(new EQPreset("Rock", Gains(0.0011))));
            Assert.False(preset.Equals(null));
        }
    }
}
