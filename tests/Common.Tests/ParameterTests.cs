/*
 * Exercises ParameterInt validation through ValidateDelegate and ParameterRange parsing. Every
 * value change reruns the handler, but only Error entries count as errors. Messages are joined
 * with a newline.
 */
using Common.Parameters;
using ModulesLibrary.utils;
using Xunit;

namespace Common.Tests
{
    public class ParameterTests
    {
        [Fact]
        public void ValueChangeRunsValidationAndOnlyErrorsCount()
        {
            var parameter = new ParameterInt("CabReserve", 10);
            var max = 100;
            parameter.ValidateDelegate += (sender, e) =>
            {
                var p = (ParameterInt)sender;
                // The handler clears earlier results first, so messages from a previous value do
                // not pile up.
                p.ResetValidation();
                if (p.Value < 0 || p.Value > max)
                    p.SetErrInfo("от 0 до 100", Status.Error);
                if (p.Value > 200)
                    p.SetErrInfo("слишком много");
                if (p.Value == 50)
                    p.SetErrInfo("самое малое", Status.Rechecked, "");
            };

            // 300 fails both checks. The second SetErrInfo passes no status, yet the assertion
            // counts it as an error, giving two.
            parameter.Value = 300;
            Assert.Equal(2, parameter.ErrorCount);
            Assert.Equal("от 0 до 100\nслишком много", parameter.ErrorMessage);

            // 50 is in range, so only the Rechecked entry applies: it sets Status and the message
            // without counting as an error.
            parameter.Value = 50;
            Assert.False(parameter.HasErrors);
            Assert.Equal(Status.Rechecked, parameter.Status);
            Assert.Equal("самое малое", parameter.ErrorMessage);

            parameter.Value = 150;
            Assert.Equal(1, parameter.ErrorCount);
            // The handler reads max through its closure, so raising it and calling Update
            // revalidates 150 without changing Value, and 150 now passes.
            max = 200;
            parameter.Update();
            Assert.Equal(0, parameter.ErrorCount);
            Assert.Equal(string.Empty, parameter.ErrorMessage);
        }

        /// <summary>
        /// isFormat says whether the text parses as comma-separated numbers and ranges, and
        /// hasErrAddress flags an address outside the limits. Per the cases, 0 and 251 are out, a
        /// reversed range such as "20-1" is accepted, and text that fails to parse reports no
        /// address error.
        /// </summary>
        [Theory]
        [InlineData("1-20, 50, 100-120", true, false)]
        [InlineData("20-1", true, false)]
        [InlineData("1-251", false, true)]
        [InlineData("0, 5", false, true)]
        [InlineData("1-2-3", false, false)]
        [InlineData("1,,3", false, false)]
        [InlineData("a", false, false)]
        [InlineData("300, -5", false, false)]
        public void RangeFormatAndAddressLimits(string value, bool isFormat, bool hasErrAddress)
        {
            var range = new ParameterRange("AddressReserve", value);

            Assert.Equal(isFormat, range.IsFormatRange(out var hasErr));
            Assert.Equal(hasErrAddress, hasErr);
        }
    }
}
