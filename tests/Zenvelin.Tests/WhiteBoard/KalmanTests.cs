/*
 * Checks KalmanFacade on one channel. A value alternating between 4 and 6 around 5 must, after the
 * first ten steps, stay within half of the input's worst deviation from 5. A filter built with a
 * third argument of 2.0 must follow a jump from 0 to 10 by more than 2 beyond one built without
 * it.
 */
using System;
using SimTransfer;
using Xunit;

namespace Zenvelin.Tests.WhiteBoard
{
    public class KalmanTests
    {
        [Fact]
        public void NoisyValuesAreSmoothed()
        {
            var kalman = new KalmanFacade(1);
            double[] output = new double[1];
            double worstInput = 0, worstOutput = 0;
            for (int i = 0; i < 60; i++)
            {
                // Even steps give 6 and odd steps give 4, so worstInput becomes 1 and the output
                // must stay within 0.5 of 5.
                double input = 5 + (i % 2 == 0 ? 1 : -1);
                Assert.True(kalman.GetValue(new[] { input }, ref output));
                // The first ten outputs are skipped while the filter settles.
                if (i >= 10)
                {
                    worstInput = Math.Max(worstInput, Math.Abs(input - 5));
                    worstOutput = Math.Max(worstOutput, Math.Abs(output[0] - 5));
                }
            }
            Assert.True(worstOutput < worstInput / 2, "output deviates " + worstOutput);
        }

        [Fact]
        public void AJumpBeyondTheDeviationResetsTowardTheInput()
        {
            var reset = new KalmanFacade(1, new[] { 0.0 }, new[] { 2.0 });
            var plain = new KalmanFacade(1, new[] { 0.0 });
            double[] withReset = new double[1], without = new double[1];
            // Twenty inputs of 0 settle both filters at 0 before the jump.
            for (int i = 0; i < 20; i++)
            {
                reset.GetValue(new[] { 0.0 }, ref withReset);
                plain.GetValue(new[] { 0.0 }, ref without);
            }
            reset.GetValue(new[] { 10.0 }, ref withReset);
            plain.GetValue(new[] { 10.0 }, ref without);
            Assert.True(withReset[0] > without[0] + 2, withReset[0] + " vs " + without[0]);
        }
    }
}
