using System.Linq;
using ELLocalization;
using Xunit;

namespace ElNotes.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void ShippedFileIsChosenAndAStringItLacksShowsItsKey()
        {
            var localization = new MyLocalization("ElNotes", true);

            Assert.Equal("en", localization.CurrentLanguage.Name);
            Assert.Equal(new[] { "en" }, localization.MyLangs.Select(c => c.Name));
            Assert.Equal("NewTextNoteCommandText", localization.Dict["NewTextNoteCommandText"]);
        }
    }
}
