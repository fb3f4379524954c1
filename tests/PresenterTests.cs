/*
 * Checks the value converters with worked inputs. A pin gets spaced digits, and a date gets
 * day.month.year or a blank mask. A password becomes one star per character, and a generic
 * converter applies its function. Each test also shows how the converter treats input it does not
 * accept: it returns false and gives the input back, returns null, or throws.
 */
using System;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Converters.Presenters;
using Xunit;

namespace Plugin.Sdk.Tests
{
    public class PresenterTests
    {
        [Fact]
        public void PinCodePresenter_SpacesDigitsAndEchoesNonStrings()
        {
            // One space goes between each pair of characters: "1234" becomes "1 2 3 4".
            Assert.Equal("1 2 3 4", new PinCodePresenter().Convert("1234"));
            Assert.Null(new PinCodePresenter().Convert(null));
        }

        [Fact]
        public void DatePresenter_FormatsDatesAndMasksTheRest()
        {
            var presenter = new DatePresenter();

            // An ISO date string comes out as day, month, year with dots: 2020-04-03 becomes
            // 03.04.2020.
            Assert.Equal("03.04.2020", presenter.Convert("2020-04-03"));
            Assert.Equal("__.__.____", presenter.Convert("not a date"));
            // A value that is not a string is refused, and the input itself comes back as the
            // result.
            Assert.False(presenter.TryConvert(5, typeof(string), null, out var result));
            Assert.Equal(5, result);
        }

        [Fact]
        public void PasswordPresenter_MasksEachCharacter()
        {
            Assert.Equal("****", new PasswordPresenter().Convert("pa55"));
            // Null is refused and gives a null result.
            Assert.False(new PasswordPresenter().TryConvert(null, typeof(string), null, out var result));
            Assert.Null(result);
        }

        [Fact]
        public void UniversalConverter_AppliesItsFunctionAndThrowsOnAnotherType()
        {
            var converter = new UniversalConverter<int, string>(value => (value * 2).ToString());

            Assert.True(converter.TryConvert(21, typeof(string), null, out var result));
            Assert.Equal("42", result);
            // An input of another type than the converter's source type throws
            // InvalidCastException instead of returning false.
            Assert.Throws<InvalidCastException>(() => converter.TryConvert("21", typeof(string), null, out _));
        }
    }
}
